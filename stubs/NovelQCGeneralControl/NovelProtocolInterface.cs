// Stand-in for the host's NovelProtocolInterface library: an activity, and the panel that shows it.
namespace NovelProtocolInterface
{
    public interface INovelActivity
    {
    }

    public interface INovelActivityDisplayWidget
    {
        INovelActivity Activity { get; set; }
        string Title { get; set; }
        void Show(bool bShow);
        void UpdatePanel(string updateContent = "");
    }
}
