// Stand-in for the host's NovelGeneralCreator library: the creator interface that a plug-in's DllMain hands to the host.
namespace NovelGeneralCreatorNS
{
    public interface INovelGeneralCreator
    {
        string[] GFClassList { get; set; }
        object CreateObject(string strClassName);
    }
}
