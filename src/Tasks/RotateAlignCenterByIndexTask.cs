/*
 * Centers a circle in the camera view for one of five rotation-calibration points and records
 * where it ended up. Check requires a grabbing camera and at least one drawn region. Do turns the
 * first region into a rectangle, asks SystemCallHelper to align the circle center by moving X and
 * Y, and then searches for the circle once more inside that rectangle. If the search succeeds, the
 * current axis position and the pixel center are stored under the point number given by
 * PointIndex. Those stored points later feed the rotation-center calculation.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System.Windows;
using static ZallavoControl.Controls.MessageBox;
using static ZalmeFen.Controls.SystemCalib.UIDataManager;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class RotateAlignCenterByIndexTask : DelegateBase
    {
        public override bool Check(object state)
        {
            TaskRunState<RotateCenterObj> runState = state as TaskRunState<RotateCenterObj>;
            MwCameraExtend cameraWrapper = runState.CameraWrapper;
            var camera = cameraWrapper.Camera;
            var uiData = runState.Extend.Data;
            // A null camera and a camera that is not grabbing both show the same message.
            if (camera == null || !camera.IsGrabbing)
            {
                Show(LangGet.GetMessage("RotateAlignCenterByIndexTaskStartContinuousCollectionFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (runState.Regions == null || runState.Regions.Count == 0)
            {
                Show(LangGet.GetMessage("RotateAlignCenterByIndexTaskAlignmentToCenterFailedRegionsEqualTo0"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            TaskRunState<RotateCenterObj> newState = state as TaskRunState<RotateCenterObj>;
            MwCameraExtend cameraWrapper = newState.CameraWrapper;
            var AxisX = newState.AxisX;
            var AxisY = newState.AxisY;
            var AxisZ = newState.AxisZ;
            var PointIndex = newState.Extend.PointIndex;
            var uiData = newState.Extend.Data;
            Rectangle1 rectangle1 = null;
            // Check already rejects an empty region list. Only the first region is used, and it
            // must be a RectRegion; otherwise the as-cast yields null and the next line throws.
            if (newState.Regions != null && newState.Regions.Count > 0)
            {
                var rectangle = newState.Regions[0].Region as ZalmeFen.Controls.ControlCanvas.Model.RectRegion;
                // Converts the center and size to the top-left corner. For example, center (100,
                // 50), width 40 and height 20 give x1 80 and y1 40.
                var x1 = rectangle.CenterPoint.X - rectangle.Width / 2;
                var y1 = rectangle.CenterPoint.Y - rectangle.Height / 2;
                var width = rectangle.Width;
                var height = rectangle.Height;

                // Rectangle1 takes row/column order, y before x. The example above becomes (40,
                // 80, 60, 120).
                rectangle1 = new Rectangle1(y1, x1, y1 + height, x1 + width);
            }
            // The alignment moves X and Y. Its return value is then replaced, so success depends
            // only on the circle search that follows, whose center is the one recorded.
            var result = SystemCallHelper.AlignCircleCenter(cameraWrapper, rectangle1, AxisX, AxisY, out _, 1, 1000, false);
            result = SystemCallHelper.FindSingleCircleCenter(cameraWrapper, out _, out var pointCenter, rectangle1);
            workerDispatcher.Invoke(() =>
            {
                if (result)
                {
                    // Axis positions are read inside the dispatcher callback, after the alignment
                    // motion, so they reflect where the stage stopped.
                    double actualPosX = AxisX.State.ActualPos;
                    double actualPosY = AxisY.State.ActualPos;
                    // PointIndex selects which of the five axis/pixel pairs to fill. A value
                    // outside 1 to 5 stores nothing but still shows the success message.
                    switch (PointIndex)
                    {
                        case 1:
                            uiData.AxisPoint1X = actualPosX;
                            uiData.AxisPoint1Y = actualPosY;
                            uiData.PixPoint1X = pointCenter.X;
                            uiData.PixPoint1Y = pointCenter.Y;
                            break;
                        case 2:
                            uiData.AxisPoint2X = actualPosX;
                            uiData.AxisPoint2Y = actualPosY;
                            uiData.PixPoint2X = pointCenter.X;
                            uiData.PixPoint2Y = pointCenter.Y;
                            break;
                        case 3:
                            uiData.AxisPoint3X = actualPosX;
                            uiData.AxisPoint3Y = actualPosY;
                            uiData.PixPoint3X = pointCenter.X;
                            uiData.PixPoint3Y = pointCenter.Y;
                            break;
                        case 4:
                            uiData.AxisPoint4X = actualPosX;
                            uiData.AxisPoint4Y = actualPosY;
                            uiData.PixPoint4X = pointCenter.X;
                            uiData.PixPoint4Y = pointCenter.Y;
                            break;
                        case 5:
                            uiData.AxisPoint5X = actualPosX;
                            uiData.AxisPoint5Y = actualPosY;
                            uiData.PixPoint5X = pointCenter.X;
                            uiData.PixPoint5Y = pointCenter.Y;
                            break;
                    }
                    Show(LangGet.GetMessage("RotateAlignCenterByIndexTaskAlignedCenter"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    Show(LangGet.GetMessage("RotateAlignCenterByIndexTaskAlignmentToCenterFailed"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            });
        }
    }
}
