using System;
using System.IO;
using System.Windows;
using NovelGeneralActivity;
using NovelGeneralCreatorNS;
using NovelGeneralFactoryNS;
using NovelImageObjectNS;

/// <summary>
/// Loads the plug-in as the workstation does, with two detectors' line-source images made here.
/// </summary>
static class Program
{
    [STAThread]
    static void Main()
    {
        // The plug-in reads ..\Config from the working directory, beside the host's folder.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);

        INovelGeneralCreator creator = new DllMain().CreateGFCreator();
        NovelGeneralActivity.NovelGeneralActivity activity = (NovelGeneralActivity.NovelGeneralActivity)creator.CreateObject(creator.GFClassList[0]);
        activity.Init();
        foreach (NovelInstance instance in new[] { LineSource(true, "LEHR"), LineSource(false, "LEHR"), LineSource(true, "LEGP"), LineSource(false, "LEGP") })
        {
            ActivityInputer inputer = new ActivityInputer();
            inputer.DataSource.DataBody = instance;
            activity.Inputers.Add(inputer);
        }

        Window window = new Window { Title = activity.ActivityName, Width = 1400, Height = 800, Content = activity.ActivityDisplayWidget };
        window.Loaded += (s, e) => activity.RunProcessingSteps();
        window.Closed += (s, e) => activity.Uninit();
        new Application().Run(window);
    }

    /// <summary>
    /// A 256 x 256 frame of a line source with a Gaussian profile, FWHM 4 pixels of 1.5 mm: perpendicular to the X axis
    /// when bPerpendicularToX, else to the Y axis.
    /// </summary>
    static NovelInstance LineSource(bool bPerpendicularToX, string strCollimator)
    {
        const int nSize = 256;
        const double dFWHM = 4;
        ushort[] pixels = new ushort[nSize * nSize];
        for (int y = 0; y < nSize; y++)
        {
            for (int x = 0; x < nSize; x++)
            {
                double d = (bPerpendicularToX ? x : y) - (nSize - 1) / 2.0;
                pixels[y * nSize + x] = (ushort)Math.Round(1000 * Math.Exp(-4 * Math.Log(2) * d * d / (dFWHM * dFWHM)));
            }
        }
        NovelInstance instance = new NovelInstance
        {
            Width = nSize,
            Height = nSize,
            PixelSpacing = new[] { 1.5, 1.5 },
            Radionuclide = "Tc-99m",
            RadionuclideHalfLife = 21624,
            CollimatorGridName = strCollimator,
            AcquisitionDate = DateTime.Now.ToString("yyyyMMdd"),
            AcquisitionTime = DateTime.Now.ToString("HHmmss"),
        };
        instance.nMDetectorModule.listDetectorInfoSQ.Add(new NMDetectorItem());
        instance.Frames.Add(new NovelFrame(pixels, 1));
        return instance;
    }
}
