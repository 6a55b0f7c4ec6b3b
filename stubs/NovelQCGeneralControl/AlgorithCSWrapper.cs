// Stand-in for the AlgorithCSWrapper library and its algorithm DLL: loads an algorithm by name, runs it on a
// .par file and hands out its results. Only SystemSpatialResolution is known.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace AlgorithCSWrapper
{
    public struct St_AlgorithType
    {
        public string strDllName;
        public string strAlgorith;
        public string strParamName;
        public int nFinshCode;

        public St_AlgorithType(string strDllName, string strAlgorith, string strParamName, int nFinshCode)
        {
            this.strDllName = strDllName;
            this.strAlgorith = strAlgorith;
            this.strParamName = strParamName;
            this.nFinshCode = nFinshCode;
        }

        /// <summary>
        /// A writable folder for parameter and data files, ending with a separator.
        /// </summary>
        public static string GetParamPath()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "AlgorithmParam")).FullName + Path.DirectorySeparatorChar;
        }
    }

    public static class AlgorithWrapper
    {
        private const int Finished = 0;
        private const int ErrorHandle = 1;
        private const int ErrorParam = 2;
        private const int ErrorRawData = 3;
        private const int ErrorProfile = 4;

        /// <summary>
        /// Each handle is the memory of its output (FWHM, FWTM); the value is how many bytes of it hold results.
        /// </summary>
        private static readonly Dictionary<IntPtr, int> s_outputSize = new Dictionary<IntPtr, int>();

        /// <returns>the algorithm's handle, Zero for an unknown algorithm</returns>
        public static IntPtr InitAlgorith(string strAlgorith, string strConfig, string strDllName)
        {
            if (strAlgorith != "SystemSpatialResolution")
                return IntPtr.Zero;
            IntPtr handle = Marshal.AllocHGlobal(2 * sizeof(float));
            s_outputSize[handle] = 0;
            return handle;
        }

        /// <returns>Finished, else an error code</returns>
        public static int Calculate(IntPtr handle, string strInput, string strOutput)
        {
            if (!s_outputSize.ContainsKey(handle))
                return ErrorHandle;
            Dictionary<string, string> param;
            int nWidth, nHeight;
            long nOffset;
            float fPixelSizeX, fPixelSizeY, fUFOVX, fUFOVY;
            try
            {
                param = File.ReadLines(strInput).Where(line => line.Contains(":="))
                    .Select(line => line.Split(new[] { ":=" }, 2, StringSplitOptions.None))
                    .ToDictionary(kv => kv[0].Trim(), kv => kv[1].Trim().TrimEnd(';').Trim());
                nWidth = int.Parse(param["ImageXSize"], CultureInfo.InvariantCulture);
                nHeight = int.Parse(param["ImageYSize"], CultureInfo.InvariantCulture);
                fPixelSizeX = float.Parse(param["PixelSizeX"], CultureInfo.InvariantCulture);
                fPixelSizeY = float.Parse(param["PixelSizeY"], CultureInfo.InvariantCulture);
                fUFOVX = float.Parse(param["UFOVX"], CultureInfo.InvariantCulture);
                fUFOVY = float.Parse(param["UFOVY"], CultureInfo.InvariantCulture);
                nOffset = long.Parse(param["RawFrameDataOffset"], CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return ErrorParam;
            }
            float[] fXImage = ReadRawImage(param["RawFrameDataXPath"], nOffset, nWidth * nHeight);
            float[] fYImage = ReadRawImage(param["RawFrameDataYPath"], nOffset, nWidth * nHeight);
            if (fXImage == null || fYImage == null)
                return ErrorRawData;

            // The UFOV is centred in the image; a UFOV larger than the image takes the whole image.
            int nCols = Math.Min(nWidth, (int)fUFOVX), nRows = Math.Min(nHeight, (int)fUFOVY);
            int nCol0 = (nWidth - nCols) / 2, nRow0 = (nHeight - nRows) / 2;
            // X image: a line perpendicular to the X axis; summing the UFOV rows gives its profile along x.
            double[] dProfileX = new double[nCols];
            double[] dProfileY = new double[nRows];
            for (int r = 0; r < nRows; r++)
            {
                for (int c = 0; c < nCols; c++)
                {
                    int nIndex = (nRow0 + r) * nWidth + nCol0 + c;
                    dProfileX[c] += fXImage[nIndex];
                    dProfileY[r] += fYImage[nIndex];
                }
            }
            double dFWHMX = Width(dProfileX, 0.5), dFWTMX = Width(dProfileX, 0.1);
            double dFWHMY = Width(dProfileY, 0.5), dFWTMY = Width(dProfileY, 0.1);
            if (double.IsNaN(dFWHMX + dFWTMX + dFWHMY + dFWTMY))
                return ErrorProfile;

            float[] fResult =
            {
                (float)((dFWHMX * fPixelSizeX + dFWHMY * fPixelSizeY) / 2),
                (float)((dFWTMX * fPixelSizeX + dFWTMY * fPixelSizeY) / 2),
            };
            Marshal.Copy(fResult, 0, handle, 2);
            s_outputSize[handle] = 2 * sizeof(float);
            return Finished;
        }

        /// <summary>
        /// The last results, FWHM then FWTM in mm, in memory that the handle owns.
        /// </summary>
        public static int GetOutput(IntPtr handle, ref IntPtr ptrOutput, ref int nSize)
        {
            if (!s_outputSize.TryGetValue(handle, out nSize))
                return ErrorHandle;
            ptrOutput = handle;
            return Finished;
        }

        public static bool UnloadAlgorith(IntPtr handle)
        {
            if (!s_outputSize.Remove(handle))
                return false;
            Marshal.FreeHGlobal(handle);
            return true;
        }

        public static void UnloadDll()
        {
            foreach (IntPtr handle in s_outputSize.Keys.ToList())
                UnloadAlgorith(handle);
        }

        /// <returns>nCount float32 pixels from nOffset, or null when the file is missing or short</returns>
        private static float[] ReadRawImage(string strPath, long nOffset, int nCount)
        {
            if (!File.Exists(strPath))
                return null;
            byte[] btData = File.ReadAllBytes(strPath);
            if (nOffset < 0 || btData.Length - nOffset < (long)nCount * sizeof(float))
                return null;
            float[] fImage = new float[nCount];
            Buffer.BlockCopy(btData, (int)nOffset, fImage, 0, nCount * sizeof(float));
            return fImage;
        }

        /// <summary>
        /// The profile's width, in pixels, at dFraction of its peak, each side interpolated linearly;
        /// NaN when the profile has no peak or does not fall to that level on both sides.
        /// </summary>
        private static double Width(double[] dProfile, double dFraction)
        {
            if (dProfile.Length == 0)
                return double.NaN;
            int nPeak = Array.IndexOf(dProfile, dProfile.Max());
            double dLevel = dProfile[nPeak] * dFraction;
            if (dLevel <= 0)
                return double.NaN;
            int nLeft = nPeak, nRight = nPeak;
            while (nLeft > 0 && dProfile[nLeft] >= dLevel)
                nLeft--;
            while (nRight < dProfile.Length - 1 && dProfile[nRight] >= dLevel)
                nRight++;
            if (dProfile[nLeft] >= dLevel || dProfile[nRight] >= dLevel)
                return double.NaN;
            double dLeft = nLeft + (dLevel - dProfile[nLeft]) / (dProfile[nLeft + 1] - dProfile[nLeft]);
            double dRight = nRight - (dLevel - dProfile[nRight]) / (dProfile[nRight - 1] - dProfile[nRight]);
            return dRight - dLeft;
        }
    }
}
