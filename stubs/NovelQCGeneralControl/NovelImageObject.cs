// Stand-in for the host's NovelImageObject library: an NM image instance, its frames and the header values the plug-in reads.
using System.Collections.Generic;
using System.Linq;

namespace NovelImageObjectNS
{
    public class NovelFrame
    {
        private readonly System.Array m_pixelData;

        /// <param name="pixelData">Width * Height pixels, row by row</param>
        /// <param name="nDetector">detector number, from 1</param>
        public NovelFrame(System.Array pixelData, int nDetector, int nEnergyWindow = 1)
        {
            m_pixelData = pixelData;
            Detector = nDetector;
            EnergyWindow = nEnergyWindow;
        }

        public int Detector { get; }
        public int EnergyWindow { get; }

        /// <returns>the pixels, or null when they are not of type T</returns>
        public T[] GetPixelData<T>()
        {
            return m_pixelData as T[];
        }
    }

    public class NMDetectorItem
    {
    }

    public class NMDetectorModule
    {
        /// <summary>
        /// One item a detector.
        /// </summary>
        public List<NMDetectorItem> listDetectorInfoSQ = new List<NMDetectorItem>();
    }

    public class NovelInstance
    {
        public ushort Width { get; set; }
        public ushort Height { get; set; }
        /// <summary>
        /// Row spacing, then column spacing, in mm.
        /// </summary>
        public double[] PixelSpacing { get; set; } = { 1, 1 };
        public NMDetectorModule nMDetectorModule { get; } = new NMDetectorModule();
        public List<NovelFrame> Frames { get; } = new List<NovelFrame>();

        // Header values, as DICOM writes them.
        /// <summary>Radionuclide, e.g. "Tc-99m".</summary>
        public string Radionuclide { get; set; } = "";
        /// <summary>Radionuclide half-life in seconds.</summary>
        public double RadionuclideHalfLife { get; set; }
        /// <summary>Collimator/grid name, e.g. "LEHR".</summary>
        public string CollimatorGridName { get; set; } = "";
        /// <summary>Acquisition date, yyyyMMdd.</summary>
        public string AcquisitionDate { get; set; } = "";
        /// <summary>Acquisition time, HHmmss with optional fraction.</summary>
        public string AcquisitionTime { get; set; } = "";

        public int GetFrameCount()
        {
            return Frames.Count;
        }

        /// <param name="nEnergyWindow">-1 for all</param>
        /// <param name="nDetector">from 1</param>
        public List<NovelFrame> GetFrame_NM(int nEnergyWindow, int nDetector)
        {
            return Frames.Where(f => f.Detector == nDetector && (nEnergyWindow == -1 || f.EnergyWindow == nEnergyWindow)).ToList();
        }
    }
}
