/*
 * Moves the X/Y stage back to one of the five recorded rotation-calibration points. Check looks up
 * the point's coordinates by building the property name from PointIndex. Do reads the same
 * coordinates through a switch, starts both axes and waits for both to stop before reporting on
 * the dispatcher.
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
    public class RotateCenterMoveToPointByIndex : DelegateBase
    {
        public override bool Check(object state)
        {
            TaskRunState<RotateCenterObj> runState = state as TaskRunState<RotateCenterObj>;
            var PointIndex = runState.Extend.PointIndex;
            var uiData = runState.Extend.Data;
            // Builds the property name from the index; PointIndex 3 reads AxisPoint3X and
            // AxisPoint3Y. Each result is cast to double?, so the property must hold a double or
            // null.
            var xPos = (double?)SystemCallHelper.GetPropertyValue(uiData, $"AxisPoint{PointIndex}X");
            var yPos = (double?)SystemCallHelper.GetPropertyValue(uiData, $"AxisPoint{PointIndex}Y");
            if (xPos == null || yPos == null)
            {
                Show(LangGet.GetMessage("RotateCenterMoveToPointByIndexAlignmentMustBeIdentifiedFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            TaskRunState<RotateCenterObj> newState = state as TaskRunState<RotateCenterObj>;
            MwCameraExtend cameraWrapper = newState.CameraWrapper;
            IAxis AxisX = newState.AxisX;
            IAxis AxisY = newState.AxisY;
            IAxis AxisZ = newState.AxisZ;
            var PointIndex = newState.Extend.PointIndex;
            var uiData = newState.Extend.Data;

            double xPos = 0;
            double yPos = 0;
            // For an index outside 1 to 5 no case matches, and xPos and yPos stay 0.
            switch (PointIndex)
            {
                case 1:
                    xPos = uiData.AxisPoint1X.Value;
                    yPos = uiData.AxisPoint1Y.Value;
                    break;
                case 2:
                    xPos = uiData.AxisPoint2X.Value;
                    yPos = uiData.AxisPoint2Y.Value;
                    break;
                case 3:
                    xPos = uiData.AxisPoint3X.Value;
                    yPos = uiData.AxisPoint3Y.Value;
                    break;
                case 4:
                    xPos = uiData.AxisPoint4X.Value;
                    yPos = uiData.AxisPoint4Y.Value;
                    break;
                case 5:
                    xPos = uiData.AxisPoint5X.Value;
                    yPos = uiData.AxisPoint5Y.Value;
                    break;
            }
            // Both axes are started before either is awaited, so X and Y travel together.
            AxisX.SafeAbsoluteMove(xPos, false);
            AxisY.SafeAbsoluteMove(yPos, false);
            // This single call waits for both axes, so the message appears only after X and Y have
            // stopped.
            SystemCallHelper.WaitStop(AxisX, AxisY);
            workerDispatcher.Invoke(() =>
            {
                Show(LangGet.GetMessage("RotateCenterMoveToPointByIndexAlreadyInPlace"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            });
        }
    }
}
