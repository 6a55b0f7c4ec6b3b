/*
 * Holds the inputs and results of the system spatial resolution calculation, and turns the inputs
 * into the text parameter file that the native algorithm reads. DssrParam carries the raw data
 * paths, image geometry, pixel sizes, useful field of view and the rotation angles.
 * DssrResultsParam receives the detector number, isotope, times, collimator and the FWHM/FWTM
 * values. DssrParam_InputFile.SaveDssr_InputFile copies a template .par file line by line. Each
 * line that contains a known key is replaced by that key and the matching DssrParam value, so the
 * key table and the Dssr_Setting enum must stay in the same order.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using ShareLibraryWPF;

namespace NovelQCDetSystemSpatialResolutionActivityNS
{
    /// <summary>
    /// DSSR计算参数，对应输入文件参数 (解决Dll部署环境下不能用new DssrSetting()使用实例的问题)
    /// </summary>
    public class DssrParam
    {
		// General Setting
		public string strRawFrameDataXPath = "";			//X图像数据 Path
		/// <summary>
		/// Like the X path, PrepareParam fills this with a timestamped .dat file name under the
		/// algorithm's parameter folder.
		/// </summary>
		public string strRawFrameDataYPath = "";			//Y图像数据 Path
		/// <summary>
		/// Written as a plain integer under RawFrameDataOffset; PrepareParam sets it to 0.
		/// </summary>
		public int nRawFrameDataOffset = 0;				            //图像数据偏移量
        /// <summary>
        /// PrepareParam replaces the 2048 defaults with the X image's Width and Height.
        /// </summary>
        public int nImageXSize = 2048;     //图像数据列，图像宽度
        public int nImageYSize = 2048; //图像数据行，图像高度
		/// <summary>
		/// Written with four decimals (F4), so the default 1f appears as 1.0000 in the .par file;
		/// PrepareParam fills it from the DICOM PixelSpacing of the X image.
		/// </summary>
		public float fPixelSizeX = 1f;					//x方向像素大小
		public float fPixelSizeY = 1f;					//y方向像素大小
		/// <summary>
		/// Written with two decimals (F2), so 520 appears as 520.00; PrepareParam replaces the
		/// default with the UFOV width and height from DcmFun.
		/// </summary>
		public float fUFOVX = 520f;    		//有效视野x方向的像素数目，需要根据需求进行调整
		public float fUFOVY = 400f;  			//有效视野y方向的像素数目，需要根据需求进行调整

		/// <summary>
		/// Written as an integer under the OutputSelection key; PrepareParam sets it to 0.
		/// </summary>
		public int nOutputSelection = 0;
        //用于在X、Y轴图像旋转
        public RotateParam rotateParam = new RotateParam();
    }
    /// <summary>
    /// SetSpatialResolutionData fills detector, isotope, QC time and collimator, and Calculate
    /// fills FWHM and FWTM; the panel reads the object through DSSRProcessUnit.DssrResults.
    /// </summary>
    public class DssrResultsParam
    {
        public DateTime dtQC;
        public DateTime dtAcq;
        public int nDetectorSn = 1;
        public string strIsotope = "";
        public string strCollType = "LEGP"; //准直器类型
        /// <summary>
        /// 系统空间分辨率FWHM
        /// </summary>
        public float fFWHM = 0;
        /// <summary>
        /// 系统空间分辨率FWTM
        /// </summary>
        public float fFWTM = 0;

    }
    /// <summary>
    /// Angles are in degrees; RotateFrameData converts them to radians before it builds the
    /// rotation matrix.
    /// </summary>
    public class RotateParam
    {
        /// <summary>
        /// X图像偏转角度
        /// </summary>
        public float fRotateAngleX = 0.0f;
        /// <summary>
        /// Y图像偏转角度
        /// </summary>
        public float fRotateAngleY = 0.0f;
    }

    /// <summary>
    /// DssrParam的输入文件操作函数类
    /// </summary>
    internal class DssrParam_InputFile
    {
        /// <summary>
        /// Keys searched for in each template line. Their order must match Dssr_Setting, because
        /// the index found here is cast to that enum. Each key already ends with the ':= '
        /// separator, so the value is written right after it.
        /// </summary>
        public static readonly string[] Dssr_Setting_String = new string[]
        {
            "RawFrameDataXPath:= ",			            //X图像数据 Path
			"RawFrameDataYPath:= ",			            //Y图像数据 Path
			"RawFrameDataOffset:= ",			        //图像数据偏移量
			"ImageXSize:= ",                 //图像数据列，图像宽度
            "ImageYSize:= ",                 //图像数据行，图像高度
            "PixelSizeX:= ",			                //x方向像素大小
			"PixelSizeY:= ",			                //y方向像素大小
			"UFOVX:= ",    		            //有效视野x方向的像素数目，需要根据需求进行调整
			"UFOVY:= ",  			        //有效视野y方向的像素数目，需要根据需求进行调整
			"OutputSelection:= ",	        //result file和log file
        };

        /// <summary>
        /// 参数枚举
        /// </summary>
        private enum Dssr_Setting
        {
            Dssr_RawFrameDataXPath = 0,
            Dssr_RawFrameDataYPath,
            Dssr_RawFrameDataOffset,
            Dssr_ImageXSize,
            Dssr_ImageYSize,
            Dssr_PixelSizeX,
            Dssr_PixelSizeY,
            Dssr_UFOVX,
            Dssr_UFOVY,
            Dssr_OutputSelection, 
            /// <summary>
            /// Count sentinel, equal to the number of keys (10); no key index maps to it.
            /// </summary>
            Dssr_Total_Number,
        }
        /// <summary>
        /// 应用程序DPU的参数转换存入文件
        /// </summary>
        /// <param name="strFilePath">输出文件路径</param>
        /// <param name="param">DPU参数</param>
        public static bool SaveDssr_InputFile(string strFilePath, DssrParam param)
        {
            //模板文件路径
            string strTemplatePath = NovelPathHelper.AlgorithmHelper.AlgorithmNEMA_TemplatesPath + @"\SystemSpatialResolution_Template.par"; //different algorithm has diff template path
            // Without the template nothing is written, and the caller gets false after a message
            // box.
            if ( !File.Exists(strTemplatePath) )
            {
                MessageBox.Show("系统空间分辨率模板参数文件不存在");
                return false;
            }
            // Write parameters into ".par" file
            try
            {
                // The template is decoded with Encoding.Default; any existing file at strFilePath
                // is overwritten by the writer below.
                using (StreamReader template_file = new StreamReader(strTemplatePath, Encoding.Default))
                {
                    using (StreamWriter output_file = new StreamWriter(strFilePath))
                    {
                        string strOriginalString;
                        while (!template_file.EndOfStream)
                        {
                            //Fetch oringal string line by line
                            bool isSettingString = false;
                            strOriginalString = template_file.ReadLine();//一行字符串作为一个单位
                            string strbuffer;
                            strbuffer = strOriginalString.Trim(' ');
                            // Takes the first key, in table order, that appears anywhere in the
                            // line; -1 means the line is copied unchanged. For example, a template
                            // line 'UFOVX:= 0;' gives index 7, which is Dssr_UFOVX.
                            int currentWord = Array.FindIndex(Dssr_Setting_String, 0, str => strbuffer.Contains(str));

                            if (currentWord != -1)
                            {
                                isSettingString = true;
                                // The matched line is rebuilt from key, value and ';'. Any text
                                // before the key, or after the old value on that template line, is
                                // dropped.
                                output_file.Write(Dssr_Setting_String[currentWord]);
                                switch ((Dssr_Setting)currentWord)
                                {
                                    case Dssr_Setting.Dssr_RawFrameDataXPath:
                                        output_file.Write(param.strRawFrameDataXPath);
                                        break;
                                    case Dssr_Setting.Dssr_RawFrameDataYPath:
                                        output_file.Write(param.strRawFrameDataYPath);
                                        break;
                                    case Dssr_Setting.Dssr_RawFrameDataOffset:
                                        output_file.Write(param.nRawFrameDataOffset);
                                        break;
                                    case Dssr_Setting.Dssr_ImageXSize:
                                        output_file.Write(param.nImageXSize);
                                        break;
                                    case Dssr_Setting.Dssr_ImageYSize:
                                        output_file.Write(param.nImageYSize);
                                        break;
                                    case Dssr_Setting.Dssr_PixelSizeX:
                                        output_file.Write(string.Format("{0:F4}", param.fPixelSizeX));
                                        break;
                                    case Dssr_Setting.Dssr_PixelSizeY:
                                        output_file.Write(string.Format("{0:F4}", param.fPixelSizeY));
                                        break;
                                    case Dssr_Setting.Dssr_UFOVX:
                                        output_file.Write(string.Format("{0:F2}", param.fUFOVX));
                                        break;
                                    case Dssr_Setting.Dssr_UFOVY:
                                        output_file.Write(string.Format("{0:F2}", param.fUFOVY));
                                        break;
                                    case Dssr_Setting.Dssr_OutputSelection:
                                        output_file.Write(param.nOutputSelection);
                                        break;
                                    default:
                                        break;
                                }
                                output_file.Write(";\n");
                            }
                            if (!isSettingString)
                            {
                                // Lines without a key, such as comments and blank lines, are
                                // copied as read.
                                output_file.WriteLine(strOriginalString);
                            }
                        }
                        // Close every file
                        output_file.Flush();
                        output_file.Close();
                        template_file.Close();
                    }
                }
            }
            catch (Exception exp)
            {
                // Any read or write error, such as a missing output folder, is shown to the user
                // and turned into false.
                MessageBox.Show($"系统空间分辨率参数文件读写异常，{exp.Message}");
                return false;
            }
            return true;
        }
    }
}
