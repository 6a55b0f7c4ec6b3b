// Stand-in for the host's NovelImageInterface library: the controller of an image view.
using NovelImageObjectNS;

namespace NovelImageInterface
{
    public interface INovelGeneralImageViewController
    {
        void ClearImageContainers();
        void AddImageContainer(NovelInstance instance);
    }
}
