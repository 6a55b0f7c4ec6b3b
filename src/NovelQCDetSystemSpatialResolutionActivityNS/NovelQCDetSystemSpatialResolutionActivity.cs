/*
 * Quality-control activity that measures system spatial resolution for two detectors, driving two
 * DSSRProcessUnit instances and one NovelDSSRPanel. Its two processing steps run in order. Step 0
 * collects exactly four input images, gives images 0 and 1 to the first detector's unit and images
 * 2 and 3 to the second's, then asks the panel to show them. Step 1 runs Calculate for each
 * detector ticked on the panel and pushes that detector's results to the panel. Panel commands
 * come back through OnCustomPanelCommand. Init builds the panel and links the units; Uninit
 * releases both algorithm handles and then unloads the native library.
 */
using DicomFileAPI;
using NovelImageInterface;
using NovelImageObjectNS;
using NovelPathHelper;
using NovelProtocolInterface;
using ShareLibraryWPF;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Linq;
using Utils2020;

namespace NovelQCDetSystemSpatialResolutionActivityNS
{
    class NovelQCDetSystemSpatialResolutionActivity : NovelGeneralActivity.NovelGeneralActivity
    {
        public override string ActivityName
        {
            get { return "NovelQCDetSystemSpatialResolutionActivity"; }
        }

        /// <summary>
        /// Command strings shared with NovelDSSRPanel.UpdatePanel; ReCalc is handled in this class
        /// and is not forwarded to the panel.
        /// </summary>
        internal class ActivityCommandDefine
        {
            /// <summary>
            /// 在UI面板上显示多通道探测器下frame图像
            /// </summary>
            public const string UpdateImage = "Update_Image";
            /// <summary>
            /// 显示质控第2步相关结果
            /// </summary>
            public const string UpdateQCResult = "Update_QCResult";
            /// <summary>
            /// 显示质控第1个探测器质控结果
            /// </summary>
            public const string UpdateDet1QCResult = "Update_Det1QCResult";
            /// <summary>
            /// 显示质控第2个探测器质控结果
            /// </summary>
            public const string UpdateDet2QCResult = "Update_Det2QCResult";
            /// <summary>
            /// 按界面上的X方向和Y方向的选择按钮后，进行不同组合下的系统空间分辨率计算和显示
            /// </summary>
            public const string ReCalc_Command = "ReCalc";
        };

        /// <summary>
        /// Filled in step 0 from the four inputers, in inputer order; the panel's LoadImage indexes
        /// it from 0 to 3.
        /// </summary>
        private List<NovelInstance> m_listOriImageInst = new List<NovelInstance>();
        public List<NovelInstance> ListOriImageInst => m_listOriImageInst;
        /// <summary>
        /// Each unit loads its own native algorithm handle when constructed, so both handles exist
        /// from activity construction until Uninit.
        /// </summary>
        private DSSRProcessUnit m_dssrFirstDetProcessUnit = new DSSRProcessUnit();
        private DSSRProcessUnit m_dssrSecondDetProcessUnit = new DSSRProcessUnit();
        public DSSRProcessUnit Det1DSSRProcessUnit => m_dssrFirstDetProcessUnit;
        public DSSRProcessUnit Det2DSSRProcessUnit => m_dssrSecondDetProcessUnit;

        public NovelQCDetSystemSpatialResolutionActivity()
        {
            Debug.WriteLine("NovelQCDetSystemSpatialResolutionActivity Begin");
            // Step order matters: index 0 loads the images and index 1 calculates, matching the
            // cases in DataProcessingStep.
            _activityProcessingStep.Add(new NovelGeneralActivity.ActivityProcessingStep("LoadImage"));
            _activityProcessingStep.Add(new NovelGeneralActivity.ActivityProcessingStep("Calc"));
            Debug.WriteLine("NovelQCDetSystemSpatialResolutionActivity End");
        }
        /// <summary>
        /// Activity初始化函数，在函数中初始化你自己需要的变量
        /// </summary>
        /// <returns></returns>
        public override int Init()
        {
            int subInit = base.Init();
            // The panel and the unit links are set only when the base init returns 0; any other
            // value is passed back without them.
            if ( subInit == 0 )
            {
                _ActivityDisplayWidget = new NovelDSSRPanel();
                _ActivityDisplayWidget.Activity = this;
                m_dssrFirstDetProcessUnit.Activity = this;
                m_dssrSecondDetProcessUnit.Activity = this;
            }
            return subInit;
        }
        /// <summary>
        /// 释放Activity的组件
        /// </summary>
        public override void Uninit()
        {
            if ( m_dssrFirstDetProcessUnit != null )
                m_dssrFirstDetProcessUnit.Release();
            if ( m_dssrSecondDetProcessUnit != null )
                m_dssrSecondDetProcessUnit.Release();
            // Runs after both units have released their handles.
            AlgorithCSWrapper.AlgorithWrapper.UnloadDll();
        }
        /// <summary>
        /// 该步工作状态：LoadImageData-》Calc
        /// </summary>
        protected override int DataProcessingStep()
        {
            switch ( _currentProcessingStepIndex )
            {
                case 0:
                    #region LoadImageData
                    // With any count other than four, no images are taken and control falls
                    // through to the base class.
                    if ( Inputers.Count != 4 )
                    {
                        break;
                    }
                    //接收图像数据
                    if ( m_listOriImageInst.Count != Inputers.Count )
                    {
                        // Appends only when the counts differ, so once four instances are stored
                        // they are reused on later runs.
                        for ( int i = 0; i < Inputers.Count; i++ )
                        {
                            m_listOriImageInst.Add(Inputers[i].DataSource.DataBody as NovelInstance);
                        }
                    }
                    // The first instance of each pair is passed as the X image and the second as
                    // the Y image.
                    m_dssrFirstDetProcessUnit.SetSpatialResolutionData(m_listOriImageInst[0], m_listOriImageInst[1], 1);
                    m_dssrSecondDetProcessUnit.SetSpatialResolutionData(m_listOriImageInst[2], m_listOriImageInst[3], 2);
                    // Routed back through OnCustomPanelCommand, which passes it on to the panel's
                    // LoadImage.
                    OnCustomPanelCommand(ActivityCommandDefine.UpdateImage, null);
                    break;
                #endregion
                case 1://系统空间分辨率的多个ComboBox选择不同选项组合导致多次计算与显示
                    #region Calc
                    NovelDSSRPanel? panel = _ActivityDisplayWidget as NovelDSSRPanel;
                    if ( panel is null )
                    {
                        break;
                    }
                    // A detector that is not ticked keeps its previous results.
                    if ( panel.IsFirstDetSelected() )
                    {
                        WriteLog(" m_dssrFirstDetProcessUnit.Calculate() begin()");
                        // The panel is refreshed after this call whatever Calculate returns,
                        // showing whatever the unit's results object holds.
                        m_dssrFirstDetProcessUnit.Calculate();
                        WriteLog(" m_dssrFirstDetProcessUnit.Calculate() end()");
                        OnCustomPanelCommand(ActivityCommandDefine.UpdateDet1QCResult, null);
                        WriteLog(" OnCustomPanelCommand  UpdateDet1QCResult() end()");
                    }
                    if ( panel.IsSecondDetSelected() )
                    {
                        WriteLog(" m_dssrSecondDetProcessUnit.Calculate() begin()");
                        m_dssrSecondDetProcessUnit.Calculate();
                        WriteLog(" m_dssrSecondDetProcessUnit.Calculate() end()");
                        OnCustomPanelCommand(ActivityCommandDefine.UpdateDet2QCResult, null);
                        WriteLog(" OnCustomPanelCommand  UpdateDet2QCResult() end()");
                    }
                    break;
                    #endregion
            }
            return base.DataProcessingStep();
        }
        /// <summary>
        /// 重写Activity界面上面的Panel上命令实现函数
        /// </summary>
        /// <param name="strCommandID"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override int OnCustomPanelCommand(string strCommandID, object value)
        {
            // ReCalc reruns step 1 only, reusing the loaded images; any other ID goes to the
            // panel, and every ID also reaches the base handler.
            if ( strCommandID == ActivityCommandDefine.ReCalc_Command )
            {
                RestartStep(1);
            }
            else
                _ActivityDisplayWidget.UpdatePanel(strCommandID);
            return base.OnCustomPanelCommand(strCommandID, value);
        }
        /// <summary>
        /// 显示log信息
        /// </summary>
        /// <param name="strLog"></param>
        public void WriteLog(string strLog)
        {
            // One log file per day in a Log folder under the application base directory, named
            // from the yyyyMMdd pattern. Each call opens the file, appends one timestamped line
            // and closes it.
            string path = AppDomain.CurrentDomain.BaseDirectory + "Log"; //日志存储文件夹路径
            string strLogFile = DateTime.Now.ToString("yyyyMMdd") + ".txt"; //日志存储文件名
            strLogFile = path + "\\" + strLogFile;
            if ( !Directory.Exists(path) )
            {
                Directory.CreateDirectory(path);
            }
            FileStream fs;
            if ( File.Exists(strLogFile) )
            {
                fs = new FileStream(strLogFile, FileMode.Append, FileAccess.Write);
            }
            else
            {
                fs = new FileStream(strLogFile, FileMode.Create, FileAccess.Write);
            }
            StreamWriter streamWriter = new StreamWriter(fs);
            streamWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " --- " + strLog);
            streamWriter.Close();
            fs.Close();
        }

    }
}
