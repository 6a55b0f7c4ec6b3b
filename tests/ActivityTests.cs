/*
 * Checks the plug-in's entry point and its processing unit. The creator must list exactly one
 * class name, build the activity from it and give null for any other name.
 * SetSpatialResolutionData must keep the detector number it is given and take the isotope,
 * acquisition time and collimator from the first instance, not the second.
 */
using System;
using NovelGeneralCreatorNS;
using NovelGeneralFactoryNS;
using NovelImageObjectNS;
using NovelQCDetSystemSpatialResolutionActivityNS;
using Xunit;

public class ActivityTests
{
    [Fact]
    public void HostCreatesTheActivityByTheNameTheCreatorLists()
    {
        INovelGeneralCreator creator = new DllMain().CreateGFCreator();

        string strName = Assert.Single(creator.GFClassList);
        NovelGeneralActivity.NovelGeneralActivity activity = Assert.IsAssignableFrom<NovelGeneralActivity.NovelGeneralActivity>(creator.CreateObject(strName));
        Assert.Equal("NovelQCDetSystemSpatialResolutionActivity", activity.ActivityName);
        Assert.Null(creator.CreateObject("UnknownActivity"));
    }

    [Fact]
    public void SpatialResolutionDataComesFromTheXImage()
    {
        NovelInstance instX = new NovelInstance { Radionuclide = "Tc-99m", RadionuclideHalfLife = 21624, CollimatorGridName = "LEHR", AcquisitionDate = "20240315", AcquisitionTime = "093015.25" };
        NovelInstance instY = new NovelInstance { Radionuclide = "I-131", CollimatorGridName = "HEGP", AcquisitionDate = "20240316", AcquisitionTime = "100000" };
        DSSRProcessUnit unit = new DSSRProcessUnit();

        unit.SetSpatialResolutionData(instX, instY, 2);

        Assert.Equal(2, unit.DssrResults.nDetectorSn);
        Assert.Equal("Tc-99m", unit.DssrResults.strIsotope);
        // The .25 fractional seconds of instX's acquisition time are expected to be dropped,
        // giving 09:30:15 exactly.
        Assert.Equal(new DateTime(2024, 3, 15, 9, 30, 15), unit.DssrResults.dtQC);
        Assert.Equal("LEHR", unit.DssrResults.strCollType);
        unit.Release();
    }
}
