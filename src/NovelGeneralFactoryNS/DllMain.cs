using NovelGeneralCreatorNS;
using NovelQCDetSystemSpatialResolutionActivityNS;

namespace NovelGeneralFactoryNS
{
    /// <summary>
    /// Dll的进入点
    /// </summary>
    public class DllMain
    {
        /// <summary>
        /// 创建生成器的对象
        /// </summary>
        public INovelGeneralCreator CreateGFCreator()
        {
            //这里需要new出在你自己的生成器对象(继承自INovelGeneralCreator)
            // The returned creator is the only way the host reaches this assembly's activity;
            // CreateObject builds it by class name.
            return new NovelGFCreator();
        }
    }
}
