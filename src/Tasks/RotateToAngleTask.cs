/*
 * Rotates the rotation axis to the angle for the current point number. The angles are evenly
 * spaced from a start angle, and Do waits for the rotation to stop before reporting.
 */
using ZallavoControl.Controls;
using ZalmeFen.Device;
using ZallavoControl.Language;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System.Windows;
using static ZallavoControl.Controls.MessageBox;
using static ZalmeFen.Controls.SystemCalib.UIDataManager;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class RotateToAngleTask : DelegateBase
    {
        public override bool Check(object state)
        {
            TaskRunState<RotateCenterObj> runState = state as TaskRunState<RotateCenterObj>;
            var uiData = runState.Extend.Data;
            if (uiData.StartDeg == null || uiData.DegSpace == null)
            {
                Show(LangGet.GetMessage("RotateToAngleTaskPleaseSetTheStartingAngleAndRotationIntervalFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            TaskRunState<RotateCenterObj> newState = state as TaskRunState<RotateCenterObj>;
            MwCameraExtend cameraWrapper = newState.CameraWrapper;
            IAxis AxisRotate = newState.AxisRotate;
            var PointIndex = newState.Extend.PointIndex;
            var uiData = newState.Extend.Data;
            // Point 1 sits at StartDeg, and each later point adds one DegSpace. For example,
            // StartDeg 10, DegSpace 15 and PointIndex 3 give 10 + 2 × 15 = 40.
            var angle = uiData.StartDeg.Value + (PointIndex - 1) * uiData.DegSpace.Value;
            AxisRotate.SafeAbsoluteMove(angle, false);
            SystemCallHelper.WaitStop(AxisRotate);
            workerDispatcher.Invoke(() =>
            {
                Show(LangGet.GetMessage("RotateToAngleTaskRotatedInPlace"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            });
        }
    }
}
