/*
 * A WPF panel for the system spatial resolution QC item: it shows a result table plus X and Y
 * image views, and keeps visible only the FWHM/FWTM rows for the current collimator type and
 * scatter mode. UpdateResultsWidget is the entry point for results: it fills the header fields,
 * stores the collimator type, reapplies row visibility, and then writes the two values into the
 * matching rows. The scatter checkbox, detector checkbox and rotation inputs all end in
 * RestartProcess, which asks the owning activity to recalculate. m_strCollType is the shared state
 * that both the visibility logic and the result routing read.
 */
using NovelImageInterface;
using NovelProtocolInterface;
using NovelQCGeneralControl;
using ShareLibraryWPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NovelQCDetSystemSpatialResolutionActivityNS
{
    public partial class NovelQCDSSRDet : UserControl
    {
        /// <summary>
        /// Owning activity. Recalculation requests reach it only when it is a NovelGeneralActivity.
        /// </summary>
        public NovelProtocolInterface.INovelActivity Activity
        {
            get;
            set;
        }

        /// <summary>
        /// Target of the rotation updates. While it is null, the rotation handlers return early and
        /// trigger no recalculation.
        /// </summary>
        public DSSRProcessUnit CurrentProcessUnit { get; set; }

        public bool CalcDetector { get; set; } = true;   // 计算探测器本身的系统空间分辨率

        public bool CalcWithScatter { get; set; } = false;  // 计算探测器加准直器的系统空间分辨率

        public string DetectorName { get; set; } = "";

        public NovelQCDSSRDet()
        {
            InitializeComponent();

            // Bindings declared in the markup resolve against this control's own properties.
            DataContext = this;

            // 初始化结果表格和图像的显示名称
            this.QCValueTable.QCValueTableDisplayName = "系统空间分辨率的QC结果";
            // The relative path is resolved against the process's current working directory, not
            // against this assembly's location.
            this.QCValueTable.LoadTableDataTemplateFile(@"..\Config\QCConfig\DetSystemSpatialResolution\DSSRValue.xml");

            this.QCXImagePanel.ImageViewTitle = "平行X轴的图像";
            this.QCYImagePanel.ImageViewTitle = "垂直X轴的图像";

            // 更新UI显示
            ShowOrHideItem(m_strCollType, CalcWithScatter);

            ShareLibraryWPF.StyleChange.TextTextBlock(this);
        }

        #region 根据准直器的类型和是否包含准直器来进行显示，这样可以只用一套模板完成QC项目  2022-08-25

        /// <summary>
        /// Shows at most one row family, chosen by the type string. The named type gets bHide false
        /// and the other two are hidden. For example, "LEHR" with scatter off shows only FWHM_LEHR
        /// and FWTM_LEHR. Any string other than "LEHR" or "LEGP", including an empty one, is
        /// treated as HEGP. CompareTo is called on the argument, so a null type throws.
        /// </summary>
        private void ShowOrHideItem(string strCollType, bool IsScatter)
        {
            if (strCollType.CompareTo("LEHR") == 0)
            {
                ShowOrHideLEHRItem(false, IsScatter);

                ShowOrHideLEGPItem(true, IsScatter);
                ShowOrHideHEGPItem(true, IsScatter);
            }
            else if (strCollType.CompareTo("LEGP") == 0)
            {
                ShowOrHideLEHRItem(true, IsScatter);

                ShowOrHideLEGPItem(false, IsScatter);
                ShowOrHideHEGPItem(true, IsScatter);
            }
            else
            {
                ShowOrHideLEHRItem(true, IsScatter);
                ShowOrHideLEGPItem(true, IsScatter);

                ShowOrHideHEGPItem(false, IsScatter);
            }
        }
        private void ShowOrHideLEHRItem(bool bHide, bool bScatter)
        {
            // For a visible family, exactly one of the two pairs is shown: the scatter pair when
            // bScatter is true, the plain pair otherwise. When bHide is true, both flags are false
            // and all four rows are hidden.
            bool bScatterData = (false == bHide) && (bScatter);
            bool bNotScatterData = (false == bHide) && (false == bScatter);

            QCValueTable.HideValueData("FWHM_LEHR", !bNotScatterData);
            QCValueTable.HideValueData("FWTM_LEHR", !bNotScatterData);

            QCValueTable.HideValueData("FWHM_LEHR_SCATTER", !bScatterData);
            QCValueTable.HideValueData("FWTM_LEHR_SCATTER", !bScatterData);
        }
        private void ShowOrHideLEGPItem(bool bHide, bool bScatter)
        {
            bool bScatterData = (false == bHide) && (bScatter);
            bool bNotScatterData = (false == bHide) && (false == bScatter);
            QCValueTable.HideValueData("FWHM_LEGP", !bNotScatterData);
            QCValueTable.HideValueData("FWTM_LEGP", !bNotScatterData);

            QCValueTable.HideValueData("FWHM_LEGP_SCATTER", !bScatterData);
            QCValueTable.HideValueData("FWTM_LEGP_SCATTER", !bScatterData);
        }
        private void ShowOrHideHEGPItem(bool bHide, bool bScatter)
        {
            bool bScatterData = (false == bHide) && (bScatter);
            bool bNotScatterData = (false == bHide) && (false == bScatter);

            QCValueTable.HideValueData("FWHM_HEGP", !bNotScatterData);
            QCValueTable.HideValueData("FWTM_HEGP", !bNotScatterData);

            QCValueTable.HideValueData("FWHM_HEGP_SCATTER", !bScatterData);
            QCValueTable.HideValueData("FWTM_HEGP_SCATTER", !bScatterData);
        }
        #endregion

        #region 按钮消息
        // 单击是否计算散射
        private void ScatterCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Visibility is reapplied from the current CalcWithScatter before the recalculation,
            // so the new results have a visible row to land in.
            ShowOrHideItem(this.m_strCollType, CalcWithScatter);

            RestartProcess();
        }
        // 单击是否计算探测器本身的空间分辨率
        private void CalcDetCheckBox_Click(object sender, RoutedEventArgs e)
        {
            RestartProcess();
        }

        // 修改图像偏转参数 - Y轴
        private void onRotateYChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The rotation value is dropped when no process unit is set.
            if (null == CurrentProcessUnit)
                return;

            // decimal转换为浮点
            CurrentProcessUnit.UpdateRotateY(Convert.ToSingle(e.NewValue));

            RestartProcess();
        }
        // 修改图像偏转参数 - X轴
        private void onRotateXChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (null == CurrentProcessUnit)
                return;
            // decimal转换为浮点
            CurrentProcessUnit.UpdateRotateX(Convert.ToSingle(e.NewValue));

            RestartProcess();
        }
        #endregion

        #region 准直器类型 
        private string m_strCollType = "LEGP";
        /// <summary>
        /// Only changes which rows are visible. Values already written into the table stay as they
        /// are.
        /// </summary>
        public void UpdateCollType(string strCollType)
        {
            m_strCollType = strCollType;
            ShowOrHideItem(m_strCollType, CalcWithScatter);
        }
        #endregion

        #region 下边是对外部开放的接口
        // 计算框重新计算
        private void RestartProcess()
        {
            // If Activity is null or is a different type, the cast yields null and the request is
            // silently skipped.
            NovelGeneralActivity.NovelGeneralActivity ga = this.Activity as NovelGeneralActivity.NovelGeneralActivity;

            if (null == ga)
                return;

            ga.OnCustomPanelCommand(NovelQCDetSystemSpatialResolutionActivity.ActivityCommandDefine.ReCalc_Command, null);
        }

        // 加载参数
        public void UpdateResultsWidget(DssrResultsParam results)
        {
            // The shown label is the fixed prefix followed by the serial number, for example
            // serial 2 gives the prefix plus "2".
            string strDetName = "探测器" + results.nDetectorSn.ToString();

            QCValueTable.SetValueData("DetectorName", strDetName);
            QCValueTable.SetValueData("IsotopeName", results.strIsotope);
            // The default DateTime.ToString() output follows the current culture.
            QCValueTable.SetValueData("QCTime", results.dtQC.ToString());
            QCValueTable.SetValueData("CollType", results.strCollType);

            // This must run before UpdateResults, because UpdateResults picks its row keys from
            // m_strCollType.
            UpdateCollType(results.strCollType);

            // @2020-02-27 - 计算得到的数据，显示FWHM和FWTM
            UpdateResults(results.fFWHM, results.fFWTM);
        }

        // 更新分辨率计算结果
        private void UpdateResults(float fFWHM, float fFWTM)
        {
            // Routes the pair to the same key family that ShowOrHideItem made visible. For
            // example, "LEGP" with scatter on and fFWHM 3.456 writes "3.46" to FWHM_LEGP_SCATTER.
            // The decimal separator follows the current culture.
            if (CalcWithScatter)
            {
                if (m_strCollType.CompareTo("LEHR") == 0)
                {
                    QCValueTable.SetValueData("FWHM_LEHR_SCATTER", fFWHM.ToString("0.00"));
                    QCValueTable.SetValueData("FWTM_LEHR_SCATTER", fFWTM.ToString("0.00"));
                }
                else if (m_strCollType.CompareTo("LEGP") == 0)
                {
                    QCValueTable.SetValueData("FWHM_LEGP_SCATTER", fFWHM.ToString("0.00"));
                    QCValueTable.SetValueData("FWTM_LEGP_SCATTER", fFWTM.ToString("0.00"));
                }
                else
                {
                    QCValueTable.SetValueData("FWHM_HEGP_SCATTER", fFWHM.ToString("0.00"));
                    QCValueTable.SetValueData("FWTM_HEGP_SCATTER", fFWTM.ToString("0.00"));
                }
            }
            else
            {
                if (m_strCollType.CompareTo("LEHR") == 0)
                {
                    QCValueTable.SetValueData("FWHM_LEHR", fFWHM.ToString("0.00"));
                    QCValueTable.SetValueData("FWTM_LEHR", fFWTM.ToString("0.00"));
                }
                else if (m_strCollType.CompareTo("LEGP") == 0)
                {
                    QCValueTable.SetValueData("FWHM_LEGP", fFWHM.ToString("0.00"));
                    QCValueTable.SetValueData("FWTM_LEGP", fFWTM.ToString("0.00"));
                }
                else
                {
                    QCValueTable.SetValueData("FWHM_HEGP", fFWHM.ToString("0.00"));
                    QCValueTable.SetValueData("FWTM_HEGP", fFWTM.ToString("0.00"));
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs a DICOM header tag with the name of the QC table field it corresponds to.
    /// </summary>
    public struct DicomTagParamPair
    {
        //DICOM 文件头参数名称
        public Dicom.DicomTag tag;
        //对应QC 表格参数名称
        public string param;
    }
}
