// Stand-in for the DicomFileAPI library: the header values of an NM instance, and the detector's UFOV.
using System;
using NovelImageObjectNS;

namespace DicomFileAPI
{
    public static class DcmFun
    {
        /// <summary>
        /// Half-life in seconds; sets strIsotope to the radionuclide's name.
        /// </summary>
        public static double GetIsotopHalfLifeToS(NovelInstance inst, ref string strIsotope)
        {
            strIsotope = inst.Radionuclide;
            return inst.RadionuclideHalfLife;
        }

        public static string GetCollimatorName(NovelInstance inst)
        {
            return inst.CollimatorGridName;
        }

        /// <summary>
        /// The detector's UFOV width in pixels: setting UFOVWidth, else 520.
        /// </summary>
        public static float getUFOVWidth()
        {
            return Setting("UFOVWidth", 520f);
        }

        /// <summary>
        /// The detector's UFOV height in pixels: setting UFOVHeight, else 400.
        /// </summary>
        public static float getUFOVHeight()
        {
            return Setting("UFOVHeight", 400f);
        }

        private static float Setting(string strName, float fDefault)
        {
            string strValue = Environment.GetEnvironmentVariable(strName);
            return float.TryParse(strValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float fValue) ? fValue : fDefault;
        }
    }
}
