/*
 * Factory the host uses to build this assembly's activity by class name. GFClassList reports the
 * one supported name, and CreateObject returns a new activity for that name or null for any other.
 */
using NovelGeneralCreatorNS;
using NovelGeneralActivity;

namespace NovelQCDetSystemSpatialResolutionActivityNS
{
    /// <summary>
    /// 这是你自己的生成器
    /// </summary>
    class NovelGFCreator : INovelGeneralCreator
    {
        /// <summary>
        /// 生成器可以生成的对象类
        /// </summary>
        public string[] GFClassList
        {
            get { return SupportClassNames; }
            // Assignments are ignored, so the list always stays SupportClassNames.
            set { }
        }
        /// <summary>
        /// 创建类
        /// </summary>
        /// <param name="strClassName"></param>
        /// <returns></returns>
        public object CreateObject(string strClassName)
        {
            object objCreated = null;
            // The name must match exactly, including case.
            switch (strClassName)
            {
                //在这里需要new你自己的Activity出来
                case "NovelQCDetSystemSpatialResolutionActivity":
                    objCreated = new NovelQCDetSystemSpatialResolutionActivity();
                    break;
                default:
                    break;
            }
            return objCreated;
        }

        /// <summary>
        /// 生成器支持的类
        /// </summary>
        private string[] SupportClassNames = new[] { "NovelQCDetSystemSpatialResolutionActivity" };
    }
}
