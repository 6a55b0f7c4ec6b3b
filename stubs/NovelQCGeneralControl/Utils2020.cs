// Stand-in for the Utils2020 library: the acquisition date and time of an instance.
using System;
using System.Globalization;
using NovelImageObjectNS;

namespace Utils2020
{
    public static class utils
    {
        /// <summary>
        /// Acquisition date (yyyyMMdd) and time (HHmmss, fraction optional) as one DateTime; MinValue when unreadable.
        /// </summary>
        public static DateTime getAcquisitionDateTime(NovelInstance inst)
        {
            string strTime = inst.AcquisitionTime.Split('.')[0].PadRight(6, '0');
            DateTime.TryParseExact(inst.AcquisitionDate + strTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt);
            return dt;
        }
    }
}
