// Stand-in for the host's NovelPathHelper library: where the algorithm templates lie, beside the host's folder.
using System.IO;

namespace NovelPathHelper
{
    public static class AlgorithmHelper
    {
        /// <summary>
        /// The template folder, without a trailing separator: ..\Config\AlgorithmNEMA from the working directory.
        /// </summary>
        public static string AlgorithmNEMA_TemplatesPath => Path.GetFullPath(Path.Combine("..", "Config", "AlgorithmNEMA"));
    }
}
