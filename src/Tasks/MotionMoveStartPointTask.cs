/*
 * Moves X and Y to the stored start point for either a motion calibration state or a distortion
 * correction state. Check and Do each try TaskRunState<MotionSysDataItem> first and
 * TaskRunState<DistortionCorrectionDataItem> second. The two branches differ only in data type and
 * message text. State of any other type passes Check, and Do then does nothing.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class MotionMoveStartPointTask : DelegateBase
    {
        public override bool Check(object state)
        {
            var taskObj = state as TaskRunState<MotionSysDataItem>;
            if (taskObj != null)
            {
                var cameraWrapper = taskObj.CameraWrapper;
                var axisX = taskObj.AxisX;
                var axisY = taskObj.AxisY;
                var selectedSingleUIData = taskObj.Extend;

                // Only the axis coordinates are required here; the real-coordinate start values
                // are not checked.
                if (!selectedSingleUIData.StartAxisX.HasValue || !selectedSingleUIData.StartAxisY.HasValue)
                {
                    MessageBox.Show("还未设置起点", "", "提示");
                    return false;
                }
            }
            else
            {
                var taskObj2 = state as TaskRunState<DistortionCorrectionDataItem>;
                if (taskObj2 != null)
                {
                    var cameraWrapper = taskObj2.CameraWrapper;
                    var axisX = taskObj2.AxisX;
                    var axisY = taskObj2.AxisY;
                    var selectedSingleUIData = taskObj2.Extend;

                    if (!selectedSingleUIData.StartAxisX.HasValue || !selectedSingleUIData.StartAxisY.HasValue)
                    {
                        MessageBox.Show(LangGet.GetMessage("MotionMoveStartPointTaskTheStartingPointHasNotBeenSet"), "", "");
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
                var axisX = taskObj.AxisX;
                var axisY = taskObj.AxisY;
                var selectedSingleUIData = taskObj.Extend;
                // The casts rely on Check having found both start values set. Both moves are
                // issued before the waits, and the confirmation is shown through workerDispatcher
                // only after X and then Y have stopped.
                MortorMotion.SafeAbsoluteMove(axisX, (double)selectedSingleUIData.StartAxisX);
                MortorMotion.SafeAbsoluteMove(axisY, (double)selectedSingleUIData.StartAxisY);
                SystemCallHelper.WaitStop(axisX);
                SystemCallHelper.WaitStop(axisY);
                workerDispatcher.Invoke(() =>
                {
                    MessageBox.Show("已移动到起点", "", "提示");
                });
            }
            else
            {
                var taskObj2 = state as TaskRunState<DistortionCorrectionDataItem>;
                if (taskObj2 != null)
                {
                    var cameraWrapper = taskObj2.CameraWrapper;
                    var axisX = taskObj2.AxisX;
                    var axisY = taskObj2.AxisY;
                    var selectedSingleUIData = taskObj2.Extend;
                    // This is the same move-and-wait sequence for the distortion correction state.
                    // The confirmation text comes from LangGet here, not from fixed text.
                    MortorMotion.SafeAbsoluteMove(axisX, (double)selectedSingleUIData.StartAxisX);
                    MortorMotion.SafeAbsoluteMove(axisY, (double)selectedSingleUIData.StartAxisY);
                    SystemCallHelper.WaitStop(axisX);
                    SystemCallHelper.WaitStop(axisY);
                    workerDispatcher.Invoke(() =>
                    {
                        MessageBox.Show(LangGet.GetMessage("MotionMoveStartPointTaskMovedToTheStartingPoint"),"","");
                    });
                }
            }

        }

    }


}
