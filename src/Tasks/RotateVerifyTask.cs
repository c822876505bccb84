/*
 * Checks a computed rotation center by rotating the stage and predicting where a feature should
 * land. Do records the current X/Y position, rotates by the verify angle and passes the position,
 * the saved rotation center and the signed angle to Rotate_centre_verify. On success it moves X
 * and Y to the returned target and stores the other returned point in RotateRealX and RotateRealY.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Device;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System.Windows;
using static ZallavoControl.Controls.MessageBox;
using static ZalmeFen.Controls.SystemCalib.UIDataManager;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class RotateVerifyTask : DelegateBase
    {
        public override bool Check(object state)
        {
            TaskRunState<RotateCenterObj> runState = state as TaskRunState<RotateCenterObj>;
            var uiData = runState.Extend.Data;
            if (uiData.VerifyRotateDeg == null)
            {
                Show(LangGet.GetMessage("RotateVerifyTaskSetTheAngleYouWantToValidateFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (uiData.RotateCenterX == null || uiData.RotateCenterY == null)
            {
                Show(LangGet.GetMessage("RotateVerifyTaskPleaseCalculateTheAngleFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            TaskRunState<RotateCenterObj> newState = state as TaskRunState<RotateCenterObj>;
            MwCameraExtend cameraWrapper = newState.CameraWrapper;
            IAxis AxisRotate = newState.AxisRotate;
            var AxisX = newState.AxisX;
            var AxisY = newState.AxisY;
            var uiData = newState.Extend.Data;

            Point realOut;
            var rotateDeg = uiData.VerifyRotateDeg.Value;
            // The position is captured before the rotation, so the prediction starts from the
            // pre-rotation XY.
            var posX = AxisX.State.ActualPos;
            var posY = AxisY.State.ActualPos;
            // The axis always turns by the unsigned value, and only the angle passed to the
            // calculation is negated when IsClockwise is set. For example, 5 degrees clockwise
            // moves the axis +5 while the calculation uses −5.
            AxisRotate.SafeRelativeMove(uiData.VerifyRotateDeg.Value, false);
            if (uiData.IsClockwise)
            {
                rotateDeg = -rotateDeg;
            }
            SystemCallHelper.WaitStop(AxisRotate);
            // The same uiData.Id is passed as both of the first two arguments.
            var res = ZalsaLiaHelper.Instance.Rotate_centre_verify(uiData.Id, uiData.Id,
                new Point(posX, posY), new Point(uiData.RotateCenterX.Value, uiData.RotateCenterY.Value),
                rotateDeg, out var rulerOut,out realOut);

            if(res)
            {
                // These moves pass true and have no WaitStop after them. The dispatcher message
                // follows once both calls return.
                AxisX.SafeAbsoluteMove(rulerOut.X, true);
                AxisY.SafeAbsoluteMove(rulerOut.Y, true);
            }

            workerDispatcher.Invoke(() =>
            {
                if (res)
                {
                    // realOut is set by the verify call before the callback runs, and it is stored
                    // only when that call succeeds.
                    uiData.RotateRealX = realOut.X;
                    uiData.RotateRealY = realOut.Y;
                    Show(LangGet.GetMessage("RotateVerifyTaskHaveMovedIntoPlace"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    Show(LangGet.GetMessage("RotateVerifyTaskValidationCalculationFailure"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            });
        }
    }
}
