/*
 * Sets the start point for the same two task types the start-point move handles, by centring a
 * circle in the camera view and storing the resulting X/Y axis positions. Check requires a camera
 * that is continuously grabbing. Do builds an optional search rectangle from the first region,
 * runs AlignCircleCenter with the fixed arguments 1 and 1000, and applies the outcome on
 * workerDispatcher. The branches differ only in state type and in the source of the Check message.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class MotionSetStartPointTask : DelegateBase
    {
        public override bool Check(object state)
        {
            var taskObj = state as TaskRunState<MotionSysDataItem>;
            if (taskObj != null)
            {
                var cameraWrapper = taskObj.CameraWrapper;
                // A missing camera and a camera that is not grabbing get the same message. A state
                // of neither type passes Check.
                if (cameraWrapper.Camera == null || !cameraWrapper.Camera.IsGrabbing)
                {
                    MessageBox.Show("先开启连续采集", "", "提示");
                    return false;
                }
            }
            else
            {
                var taskObj2 = state as TaskRunState<DistortionCorrectionDataItem>;
                if (taskObj2 != null)
                {
                    var cameraWrapper = taskObj2.CameraWrapper;
                    if (cameraWrapper.Camera == null || !cameraWrapper.Camera.IsGrabbing)
                    {
                        MessageBox.Show(LangGet.GetMessage("MotionSetStartPointTaskStartContinuousCollectionFirst"), "", "");
                        return false;
                    }
                }

            }
            return true;
        }
        public override void Do(object state)
        {
            var taskObj = state as TaskRunState<MotionSysDataItem>;
            if (taskObj != null)
            {
                var cameraWrapper = taskObj.CameraWrapper;
                var selectedSingleUIData = taskObj.Extend;
                Rectangle1 rect = null;
                if (taskObj.Regions != null && taskObj.Regions.Count > 0)
                {
                    // The first region's centre and size become corners passed row-first. Centre
                    // (200, 120), width 60 and height 40 give Rectangle1(100, 170, 140, 230). With
                    // no region, rect stays null.
                    RectRegion rectangle = taskObj.Regions[0].Region as RectRegion;

                    double startX = rectangle.CenterPoint.X - (rectangle.Width / 2);
                    double startY = rectangle.CenterPoint.Y - (rectangle.Height / 2);
                    double width = rectangle.Width;
                    double height = rectangle.Height;
                    rect = new Rectangle1(startY, startX, startY + height, startX + width);

                }
                // The grid calibration passes 5 and the user threshold to this call; here it gets
                // the fixed values 1 and 1000.
                bool result = SystemCallHelper.AlignCircleCenter(cameraWrapper, rect, taskObj.AxisX, taskObj.AxisY, out string errMsg, 1, 1000);
                workerDispatcher.Invoke(() =>
                {
                    if (result)
                    {
                        // The start axis values are written on the dispatcher, and only on
                        // success; a failure leaves any earlier start point in place.
                        // StartRealX/StartRealY are not set here.
                        selectedSingleUIData.StartAxisX = taskObj.AxisX.State.ActualPos;
                        selectedSingleUIData.StartAxisY = taskObj.AxisY.State.ActualPos;
                        MessageBox.Show("对齐圆心成功", "", "提示");
                    }
                    else
                    {
                        MessageBox.Show("对齐圆心失败", "", "提示");
                    }
                });
            }
            else
            {
                var taskObj2 = state as TaskRunState<DistortionCorrectionDataItem>;
                if (taskObj2 != null)
                {
                    var cameraWrapper = taskObj2.CameraWrapper;
                    var selectedSingleUIData = taskObj2.Extend;
                    Rectangle1 rect = null;
                    if (taskObj2.Regions != null && taskObj2.Regions.Count > 0)
                    {
                        RectRegion rectangle = taskObj2.Regions[0].Region as RectRegion;

                        double startX = rectangle.CenterPoint.X - (rectangle.Width / 2);
                        double startY = rectangle.CenterPoint.Y - (rectangle.Height / 2);
                        double width = rectangle.Width;
                        double height = rectangle.Height;
                        rect = new Rectangle1(startY, startX, startY + height, startX + width);

                    }
                    // This is the same alignment and start-point update for the distortion
                    // correction state.
                    bool result = SystemCallHelper.AlignCircleCenter(cameraWrapper, rect, taskObj2.AxisX, taskObj2.AxisY, out string errMsg, 1, 1000);
                    workerDispatcher.Invoke(() =>
                    {
                        if (result)
                        {
                            selectedSingleUIData.StartAxisX = taskObj2.AxisX.State.ActualPos;
                            selectedSingleUIData.StartAxisY = taskObj2.AxisY.State.ActualPos;
                            MessageBox.Show("对齐圆心成功", "", "提示");
                        }
                        else
                        {
                            MessageBox.Show("对齐圆心失败", "", "提示");
                        }
                    });
                }
            }
        }

    }
}
