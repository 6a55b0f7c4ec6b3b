/*
 * WPF panel that holds two detector sub-panels and relays activity commands to them. Setting
 * Activity hands the same activity to both sub-panels and binds each sub-panel to its detector's
 * DSSRProcessUnit. UpdatePanel then maps each command string to one of these actions: loading the
 * four images, stamping detector names and the time, or copying one detector's results into its
 * sub-panel. The activity reads back which detectors are ticked through IsFirstDetSelected and
 * IsSecondDetSelected. Show switches visibility on the UI thread whichever thread calls it.
 */
using NovelImageInterface;
using NovelProtocolInterface;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace NovelQCDetSystemSpatialResolutionActivityNS
{
    /// <summary>
    /// NovelDSSRPanel.xaml 的交互逻辑
    /// </summary>
    public partial class NovelDSSRPanel : UserControl, INovelActivityDisplayWidget
    {
        private INovelActivity _activity = null;
        public NovelDSSRPanel()
        {
            InitializeComponent();
            NovelQCDSSRDet1Panel.DetectorName = "探测器1";
            NovelQCDSSRDet2Panel.DetectorName = "探测器2";
            ShareLibraryWPF.StyleChange.TextTextBlock(this);
        }

        public INovelActivity Activity
        {
            get { return _activity; }
            set
            {
                _activity = value;
                NovelQCDSSRDet1Panel.Activity = _activity;
                NovelQCDSSRDet2Panel.Activity = _activity;
                // Rebinds the sub-panels to the activity's process units each time Activity is
                // set.
                UpdateProcessUnit();
            }
        }
        public string Title
        {
            get;
            set;
        }
        public void Show(bool bShow)
        {
            // Visibility may only change on the dispatcher thread. From any other thread the
            // change is queued with BeginInvoke and may apply after Show returns.
            if ( Thread.CurrentThread != Dispatcher.Thread )
            {
                if ( bShow )
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.Visibility = Visibility.Visible;
                    }));
                else
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.Visibility = Visibility.Collapsed;
                    }));
            }
            else
            {
                if ( bShow )
                    this.Visibility = Visibility.Visible;
                else
                    this.Visibility = Visibility.Collapsed;
            }
        }

        public void UpdatePanel(string updateContent = "")
        {
            // Command IDs not listed here do nothing.
            switch ( updateContent )
            {
                case NovelQCDetSystemSpatialResolutionActivity.ActivityCommandDefine.UpdateImage:
                    LoadImage();
                    break;
                case NovelQCDetSystemSpatialResolutionActivity.ActivityCommandDefine.UpdateQCResult:
                    UpdateQCResult();
                    break;
                case NovelQCDetSystemSpatialResolutionActivity.ActivityCommandDefine.UpdateDet1QCResult:
                    UpdateDet1QCResults();
                    break;
                case NovelQCDetSystemSpatialResolutionActivity.ActivityCommandDefine.UpdateDet2QCResult:
                    UpdateDet2QCResults();
                    break;
            }
        }
        private void LoadImage()
        {
            NovelQCDetSystemSpatialResolutionActivity? action = Activity as NovelQCDetSystemSpatialResolutionActivity;
            if ( action is null )
            {
                return;
            }
            // This order fixes the mapping to ListOriImageInst: images 0 and 1 go to detector 1's
            // Y view and then its X view, and images 2 and 3 go to detector 2's Y and X views. The
            // activity list must therefore hold at least four instances.
            INovelGeneralImageViewController[] AllImageViewControllers = { NovelQCDSSRDet1Panel.QCYImagePanel.ImageViewController,NovelQCDSSRDet1Panel.QCXImagePanel.ImageViewController,NovelQCDSSRDet2Panel.QCYImagePanel.ImageViewController,NovelQCDSSRDet2Panel.QCXImagePanel.ImageViewController
            };
            for ( int i = 0; i < AllImageViewControllers.Length; i++ )
            {
                // Clears each view first, so reloading replaces the image instead of adding
                // another.
                AllImageViewControllers[i].ClearImageContainers();
                AllImageViewControllers[i].AddImageContainer(action.ListOriImageInst[i]);
            }
        }

        private void UpdateAcqParamTable()
        {

        }
        private void UpdateQCResult()
        {
            NovelQCDetSystemSpatialResolutionActivity? action = Activity as NovelQCDetSystemSpatialResolutionActivity;
            if ( action is null )
            {
                return;
            }
            NovelQCDSSRDet[] Dets = { NovelQCDSSRDet1Panel, NovelQCDSSRDet2Panel };
            for ( int i = 0; i < Dets.Length; i++ )
            {
                Dets[i].QCValueTable.SetValueData("DetectorName", $"探测器{i + 1}");
                // The QC time shown is the current local time, not a value taken from the images.
                Dets[i].QCValueTable.SetValueData("QCTime", DateTime.Now.ToString());
            }

        }
        private void UpdateDet1QCResults()
        {
            // Reads the unit bound by UpdateProcessUnit; the same results object is updated in
            // place by every calculation.
            DssrResultsParam instResults = NovelQCDSSRDet1Panel.CurrentProcessUnit.DssrResults;
            NovelQCDSSRDet1Panel.UpdateResultsWidget(instResults);
        }
        private void UpdateDet2QCResults()
        {
            DssrResultsParam instResults = NovelQCDSSRDet2Panel.CurrentProcessUnit.DssrResults;
            NovelQCDSSRDet2Panel.UpdateResultsWidget(instResults);
        }

        /// <summary>
        /// Returns the sub-panel's CalcDetector flag; the activity checks it in step 1 to decide
        /// which detector to calculate.
        /// </summary>
        public bool IsFirstDetSelected()
        {
            return NovelQCDSSRDet1Panel.CalcDetector;
        }
        public bool IsSecondDetSelected()
        {
            return NovelQCDSSRDet2Panel.CalcDetector;
        }
        public void UpdateDet1CollType(string strCollType)
        {
            NovelQCDSSRDet1Panel.UpdateCollType(strCollType);
        }
        public void UpdateDet2CollType(string strCollType)
        {
            NovelQCDSSRDet2Panel.UpdateCollType(strCollType);
        }
        private void UpdateProcessUnit()
        {
            // Only this activity type carries the two process units; any other activity leaves the
            // bindings unchanged.
            NovelQCDetSystemSpatialResolutionActivity? action = Activity as NovelQCDetSystemSpatialResolutionActivity;
            if ( action is null )
            {
                return;
            }
            NovelQCDSSRDet1Panel.CurrentProcessUnit = action.Det1DSSRProcessUnit;
            NovelQCDSSRDet2Panel.CurrentProcessUnit = action.Det2DSSRProcessUnit;
        }
    }
}
