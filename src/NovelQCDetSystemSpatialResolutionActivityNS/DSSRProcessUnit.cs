/*
 * Runs the native system spatial resolution algorithm for one detector. It writes the X and Y
 * images as raw float files, writes a matching .par file, calls the algorithm and reads back FWHM
 * and FWTM. The constructor loads an algorithm handle and Release unloads it, so every Calculate
 * between them uses that one handle. SetSpatialResolutionData must come before Calculate.
 * Calculate then runs, in order, PrepareParam, SaveInputDataFile for each image (rotated through
 * the native ImageTransform), the algorithm itself and GetOutput. The rotation angles persist in
 * m_dssrParam across calls and are changed through UpdateRotateX and UpdateRotateY.
 */
using DicomFileAPI;
using NovelImageObjectNS;
using NovelPathHelper;
using ShareLibraryWPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Utils2020;

namespace NovelQCDetSystemSpatialResolutionActivityNS
{
    /// <summary>
    /// DSSR算法处理单元
    /// </summary>
    public class DSSRProcessUnit
    {
        /// <summary>
        /// 算法所在Activity
        /// </summary>
        public NovelProtocolInterface.INovelActivity Activity { get; set; }
        /// <summary>
        /// 探测器数
        /// </summary>
        private int m_nDetNum = 1;
        /// <summary>
        /// 原始Inputer图像句柄，包含旋转角度
        /// </summary>
        private NovelInstance? m_instInputX = null;
        /// <summary>
        /// 原始Inputer图像句柄，包含旋转角度
        /// </summary>
        private NovelInstance? m_instInputY = null;
        /// <summary>
        /// DSSR计算参数(解决部署环境下不能new DssrSetting()使用实例)
        /// </summary>
        private DssrParam m_dssrParam = new DssrParam();
        /// <summary>
        /// DSSR计算结果
        /// </summary>
        private DssrResultsParam m_dssrResults = new DssrResultsParam();
        /// <summary>
        /// The same object lasts for the unit's lifetime. SetSpatialResolutionData and Calculate
        /// update its fields in place, so the panel sees new values without rebinding.
        /// </summary>
        public DssrResultsParam DssrResults => m_dssrResults;
        #region 算法相关变量

        /// <summary>
        /// Names the algorithm category, the algorithm and the template .par file passed to the
        /// wrapper; its nFinshCode is the return code that Calculate accepts as success.
        /// </summary>
        private AlgorithCSWrapper.St_AlgorithType st_AlgorithType//系统空间分辨率算法
            = new AlgorithCSWrapper.St_AlgorithType("QualityControlIndex", "SystemSpatialResolution", "SystemSpatialResolution.par", 0); //param是系统空间分辨率的模板文件参数名称
        /// <summary>
        /// Native algorithm handle from InitAlgorith; Release sets it back to zero.
        /// </summary>
        private IntPtr m_Algorithm = IntPtr.Zero;
        /// <summary>
        /// Native affine transform used by RotateFrameData; the image type argument is passed the
        /// pixel size in bytes, which is 2 for ushort.
        /// </summary>
        [DllImport("NovelImageAlgorithmd.dll", EntryPoint = "ImageTransform", CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool ImageTransform(IntPtr srcImage, int srcWidth, int srcHeight, int imageType, IntPtr dstImage, int dstWidth, int dstHeight, IntPtr transformMatrix);
        #endregion

        public DSSRProcessUnit()
        {
            Debug.WriteLine("DSSRProcessUnit Begin");
            // Each unit loads its own handle, so the activity's two units hold two separate
            // handles.
            m_Algorithm = AlgorithCSWrapper.AlgorithWrapper.InitAlgorith(st_AlgorithType.strAlgorith, "", st_AlgorithType.strDllName);
            Debug.WriteLine("DSSRProcessUnit end");
        }
        public void Release()
        {
            AlgorithCSWrapper.AlgorithWrapper.UnloadAlgorith(m_Algorithm);
            m_Algorithm = IntPtr.Zero;
        }
        /// <summary>
        /// 设置系统空间分辨率计算数据
        /// </summary>
        /// <param name="instInputX">处理图像数据</param>
        /// <param name="instInputY">处理图像数据</param>
        /// <param name="nDetNum">探测器序号（从1开始）</param>
        public void SetSpatialResolutionData(NovelInstance instInputX, NovelInstance instInputY, int nDetNum)
        {
            Debug.WriteLine("SetSpatialResolutionData Begin");
            // Only stores the references; the images are read and written to disk later, in
            // Calculate.
            m_instInputX = instInputX;
            m_instInputY = instInputY;
            m_nDetNum = nDetNum;
            DssrResults.nDetectorSn = m_nDetNum;
            string strIsotope = string.Empty;
            // Isotope, acquisition time (stored as dtQC) and collimator name are all taken from
            // the X image.
            DcmFun.GetIsotopHalfLifeToS(instInputX, ref strIsotope);
            DssrResults.strIsotope = strIsotope;
            DssrResults.dtQC = utils.getAcquisitionDateTime(instInputX);
            DssrResults.strCollType = DcmFun.GetCollimatorName(instInputX);
            Debug.WriteLine("SetSpatialResolutionData End");
        }
        /// <summary>
        /// 执行系统空间分辨率质控算法计算
        /// </summary>
        /// <returns></returns>
        public bool Calculate()
        {
            string strParFilePath = "";
            // PrepareParam fills the raw data paths in m_dssrParam that the two SaveInputDataFile
            // calls below use, so it must run first.
            if ( !PrepareParam(ref m_dssrParam, ref strParFilePath) )
                return false;
            // 保存原始图像
            if ( !SaveInputDataFile(m_dssrParam.strRawFrameDataXPath, m_instInputX, m_dssrParam.rotateParam.fRotateAngleX) )
                return false;
            if ( !SaveInputDataFile(m_dssrParam.strRawFrameDataYPath, m_instInputY, m_dssrParam.rotateParam.fRotateAngleY) )
                return false;
            // The algorithm reads the .par file, which names both raw data files, so all three
            // files must exist before this call.
            int nRes = AlgorithCSWrapper.AlgorithWrapper.Calculate(m_Algorithm, strParFilePath, "");
            if ( nRes != st_AlgorithType.nFinshCode )//计算失败
            {
                return false;
            }
            //返回计算结果SystemSpatialResolutionValue算法已经写入到内存中
            float[] fResult = new float[2];//存储计算好的系统空间分辨率
            // Expected output size is 2 floats × 4 bytes = 8 bytes, with FWHM first and FWTM
            // second.
            int nLength = Marshal.SizeOf(fResult[0]) * fResult.Length;	//float是4个字节，存储输出结果的
            IntPtr ptrParam = IntPtr.Zero;
            int nSize = 0;//返回 内存字节长度
            AlgorithCSWrapper.AlgorithWrapper.GetOutput(m_Algorithm, ref ptrParam, ref nSize);
            bool bCalculateSpatialResolution = false;
            // For any other size, the results keep their previous values and Calculate returns
            // false.
            if ( nSize == nLength )
            {
                bCalculateSpatialResolution = true;
                Marshal.Copy(ptrParam, fResult, 0, fResult.Length);
                DssrResults.fFWHM = fResult[0];
                DssrResults.fFWTM = fResult[1];
            }

            return bCalculateSpatialResolution;
        }

        /// <summary>
        ///转换数据图片类型+转换+储存计算参数文件
        /// </summary>
        public bool PrepareParam(ref DssrParam param, ref string strParFilePath)
        {
            // Both images must have been set by SetSpatialResolutionData; otherwise no files are
            // written.
            if ( m_instInputX is null || m_instInputY is null )
            {
                return false;
            }
            string strParamPath = AlgorithCSWrapper.St_AlgorithType.GetParamPath();
            // A 17-digit timestamp down to milliseconds; it gives the .par file and both .dat
            // files names that differ from call to call.
            string strTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");//为求不同计算使用的名称不同
            string strRawFileX = strParamPath + strTimeStamp + "InputX.dat";
            string strRawFileY = strParamPath + strTimeStamp + "InputY.dat";

            param.strRawFrameDataXPath = strRawFileY;
            param.strRawFrameDataYPath = strRawFileX;
            param.nRawFrameDataOffset = 0;
            // Geometry and pixel size are taken from the X image only.
            param.nImageXSize = m_instInputX.Width;
            param.nImageYSize = m_instInputX.Height;
            // DICOM PixelSpacing lists row spacing first and column spacing second, so index 1
            // (column spacing) gives the x size and index 0 gives the y size.
            param.fPixelSizeX = Convert.ToSingle(m_instInputX.PixelSpacing[1]);
            param.fPixelSizeY = Convert.ToSingle(m_instInputX.PixelSpacing[0]);
            param.fUFOVX = DcmFun.getUFOVWidth();        //有效视野 x方向像素数目
            param.fUFOVY = DcmFun.getUFOVHeight();       //有效视野 y方向像素数目
            param.nOutputSelection = 0;

            strParFilePath = strParamPath + strTimeStamp + ".par";
            // The result is the template writer's; the .par file is written here, before the raw
            // data files it names.
            return DssrParam_InputFile.SaveDssr_InputFile(strParFilePath, param);
        }

        /// <summary>
        /// 保存输入数据文件，失败返回false
        /// </summary>
        /// <returns></returns>
        private bool SaveInputDataFile(string strFilePath, NovelInstance inst, float fRotateAngle)
        {
            // An empty path writes nothing and makes Calculate stop.
            if ( strFilePath.Length == 0 )
            {
                return false;
            }
            // The per-detector frame split below divides by the number of entries in this list.
            List<NMDetectorItem> lsDetectors = inst.nMDetectorModule.listDetectorInfoSQ;
            int nDetectNum = m_nDetNum;
            if ( 1 == lsDetectors.Count)
            {
                nDetectNum = 1;//只有1个探测器时计算但实际探测器序号为2，不匹配导致图像为黑
            }
            ushort nWidth = inst.Width;
            ushort nHeight = inst.Height;
            // Frames per detector; e.g. 4 frames with 2 detectors gives 2 frames, each
            // nWidth*nHeight pixels.
            long nLength = inst.GetFrameCount() / lsDetectors.Count;//每个探测器数据长度 = 总长度 / 探测器数量
            // Pixels for one detector; for example, 128×128 with 2 frames gives 32768.
            // Convert.ToInt32 throws OverflowException if the product exceeds the int range.
            int nSingleDetGrayNum = Convert.ToInt32(nWidth * nHeight * nLength);
            // Frames are requested for detector nDetectNum; a null or empty result stops the save
            // with false.
            List<NovelFrame> lsFrame = inst.GetFrame_NM(-1, nDetectNum);
            if ( lsFrame == null || lsFrame.Count == 0 )
            {
                return false;
            }
            ushort[] array = new ushort[nSingleDetGrayNum];
            // Frames are packed back to back, with frame j starting at j*nWidth*nHeight.
            for ( int j = 0; j < nLength; j++ )
            {
                ushort[] grayData = lsFrame[j].GetPixelData<ushort>();
                if ( grayData is null )
                    return false;
                for ( int i = 0; i < nWidth * nHeight; ++i )
                {
                    array[j * nWidth * nHeight + i] = grayData[i];
                }
            }

            // Stored as float because the raw file holds 4-byte floats; a gray value of 300
            // becomes 300.0f.
            float[] fArrRotatedData = new float[nSingleDetGrayNum];
            ushort[] rotatedArray = new ushort[nSingleDetGrayNum];
            // Rotation uses only the first nWidth*nHeight pixels, so a multi-frame detector keeps
            // its other frames unrotated and zero in the output.
            RotateFrameData(ref rotatedArray, array, nWidth, nHeight, fRotateAngle);
            for ( int i = 0; i < nSingleDetGrayNum; ++i )
            {
                fArrRotatedData[i] = rotatedArray[i];
            }
            //判断文件是否存在
            if ( !File.Exists(strFilePath) )
            {
                // Writes only when the file is absent, which the timestamped name from
                // PrepareParam normally ensures. The file holds nSingleDetGrayNum floats in native
                // byte order with no header.
                using var buffer
                    = new BinaryWriter(File.Open(strFilePath, FileMode.Create));
                byte[] btToSave = new byte[nSingleDetGrayNum * 4];
                Buffer.BlockCopy(fArrRotatedData, 0, btToSave, 0, btToSave.Length);
                buffer.Write(btToSave);
            }
            return true;
        }

        /// <summary>
        /// 旋转过程
        /// </summary>
        /// <param name="rotatedImageData">旋转后frame</param>
        /// <param name="OriImageData">原始数据</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nHeight">图像高度</param>
        /// <param name="fAngle">旋转角度</param>        
        /// <returns></returns>
        private bool RotateFrameData(ref ushort[] rotatedImageData, ushort[] OriImageData, int nWidth, int nHeight, float fAngle)
        {
            if ( rotatedImageData == null || OriImageData == null )
            {
                return false;
            }
            // Row-major 3×3 rotation matrix [cos, -sin, 0; sin, cos, 0; 0, 0, 1] with the angle
            // converted from degrees; for example, 90° gives ct≈0 and st=1.
            double[] affineMatrix = new double[9];
            //旋转仿射矩阵
            double ct = Math.Cos(fAngle * Math.PI / 180);
            double st = Math.Sin(fAngle * Math.PI / 180);
            affineMatrix[0] = ct;
            affineMatrix[1] = -st;
            affineMatrix[2] = 0;
            affineMatrix[3] = st;
            affineMatrix[4] = ct;
            affineMatrix[5] = 0;
            affineMatrix[6] = 0;
            affineMatrix[7] = 0;
            affineMatrix[8] = 1;

            // Pixels go through unmanaged memory because the native transform takes raw pointers;
            // each image buffer holds nWidth*nHeight ushorts, which is one frame.
            IntPtr origBuffer = Marshal.AllocHGlobal(nHeight * nWidth * sizeof(ushort));
            byte[] origArray = new byte[nHeight * nWidth * sizeof(ushort)];
            Buffer.BlockCopy(OriImageData, 0, origArray, 0, origArray.Length);
            Marshal.Copy(origArray, 0, origBuffer, nHeight * nWidth * sizeof(ushort));

            IntPtr runBuffer = Marshal.AllocHGlobal(nHeight * nWidth * sizeof(ushort));
            IntPtr affineMatrixBuffer = Marshal.AllocHGlobal(affineMatrix.Length * sizeof(double));
            Marshal.Copy(affineMatrix, 0, affineMatrixBuffer, affineMatrix.Length);
            // The destination has the same width and height as the source.
            ImageTransform(origBuffer, nWidth, nHeight, sizeof(ushort), runBuffer, nWidth, nHeight, affineMatrixBuffer);

            byte[] runArray = new byte[nHeight * nWidth * sizeof(ushort)];
            Marshal.Copy(runBuffer, runArray, 0, nHeight * nWidth * sizeof(ushort));//如果从runArray拷贝会报错
            // Copies one frame's worth of bytes back into the start of rotatedImageData.
            Buffer.BlockCopy(runArray, 0, rotatedImageData, 0, runArray.Length);

            // Frees all three unmanaged blocks allocated above.
            Marshal.FreeHGlobal(runBuffer);
            Marshal.FreeHGlobal(origBuffer);
            Marshal.FreeHGlobal(affineMatrixBuffer);

            return true;
        }

        /// <summary>
        /// 更新图像X方向旋转角度
        /// </summary>
        /// <param name="fValue"></param>
        public void UpdateRotateX(float fValue)
        {
            // Takes effect on the next Calculate, which rotates the X image by this many degrees.
            m_dssrParam.rotateParam.fRotateAngleX = fValue;
        }
        /// <summary>
        /// 更新图像Y方向旋转角度
        /// </summary>
        /// <param name="fValue"></param>
        public void UpdateRotateY(float fValue)
        {
            m_dssrParam.rotateParam.fRotateAngleY = fValue;
        }
    }
}
