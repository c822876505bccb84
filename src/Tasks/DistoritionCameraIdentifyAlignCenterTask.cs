/*
 * Finds a single circle in the camera image and moves axes X and Y to centre it, as a step of
 * distortion correction. Check only needs a grabbing camera. Do can limit the search to a drawn
 * rectangle. It first confirms with FindSingleCircleCenter that a circle is visible, and only then
 * calls AlignCircleCenter with the same rectangle. Success or the returned error is shown on the
 * dispatcher thread.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class DistoritionCameraIdentifyAlignCenterTask : DelegateBase
    {
        public override bool Check(object state)
        {
            var taskRunState = state as TaskRunState<DistortionCorrectionDataItem>;

            var selectedSingleUIData = taskRunState.Extend;
            var wrapper = taskRunState.CameraWrapper;
            var camera = wrapper.Camera;
            if (camera == null || !camera.IsGrabbing)
            {
                MessageBox.Show(LangGet.GetMessage("CameraIdentifyAlignCenterTaskStartCollection"));
                return false;
            }
            return true;
        }
        public override void Do(object state)
        {
            bool result;
            string errInfo;
            var taskRunState = state as TaskRunState<DistortionCorrectionDataItem>;

            // Without a drawn rectangle the search runs with r1 left null; only the first region is
            // used.
            SemiconductorVisionAlgorithm.SemiParams.Rectangle1 r1 = null;
            if (taskRunState.Regions != null && taskRunState.Regions.Count > 0 && taskRunState.Regions[0].Region is RectRegion)
            {
                var shapeRect = taskRunState.Regions[0].Region as RectRegion;

                // The centre minus half the size gives the top-left corner, and Rectangle1 takes
                // (row1, col1, row2, col2).
                var x = shapeRect.CenterPoint.X - shapeRect.Width / 2;
                var y = shapeRect.CenterPoint.Y - shapeRect.Height / 2;
                var width = shapeRect.Width;
                var height = shapeRect.Height;

                r1 = new SemiconductorVisionAlgorithm.SemiParams.Rectangle1(y, x, y + height, x + width);
            }
            string findErrInfo;
            Point center;
            // This search only decides whether to go on: its centre is not used, and a miss ends
            // the run with a message before any axis moves.
            bool ret = SystemCallHelper.FindSingleCircleCenter(taskRunState.CameraWrapper, out findErrInfo, out center, r1);
            if (!ret)
            {
                SystemCallHelper.MessageBox(LangGet.GetMessage("CameraIdentifyAlignCenterTaskcenterTheCircleIsNotInTheImage"), workerDispatcher);
                return;
            }
            // The same r1, possibly null, limits the alignment search.
            result = SystemCallHelper.AlignCircleCenter(taskRunState.CameraWrapper, r1, taskRunState.AxisX, taskRunState.AxisY, out errInfo, 1, 1000, true);

            workerDispatcher.Invoke(() =>
            {
                if (result)
                {
                    MessageBox.Show(LangGet.GetMessage("CameraIdentifyAlignCenterTaskAlignToCenterSuccessful"));
                }
                else
                {
                    // On failure the error text from AlignCircleCenter is shown, or an empty
                    // message if it is null.
                    MessageBox.Show(errInfo ?? "", "", " ", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, System.Windows.MessageBoxResult.None);
                }
            });
        }
    }
}
