/*
 * Computes the platform rotation center from five recorded points. Check requires all five axis
 * positions to be set. Do gathers the five axis positions and the five pixel centers in point
 * order and passes both lists with the camera id to CalibPlatformRotateCentre. On success it
 * rounds the returned center to four decimals and writes it into RotateCenterX and RotateCenterY,
 * which the rotation verify task then requires.
 */
using ZallavoControl.Controls;
using ZalmeFen.Device;
using ZallavoControl.Language;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System.Collections.Generic;
using System.Windows;
using static ZallavoControl.Controls.MessageBox;
using static ZalmeFen.Controls.SystemCalib.UIDataManager;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class RotateCenterCaculateTask : DelegateBase
    {
        public override bool Check(object state)
        {
            TaskRunState<RotateCenterObj> runState = state as TaskRunState<RotateCenterObj>;
            var uiData = runState.Extend.Data;
            // Only the axis coordinates are tested here. Do also reads all ten pixel coordinates
            // with .Value, so each of them must be set as well, or Nullable throws
            // InvalidOperationException.
            if (uiData.AxisPoint1X == null || uiData.AxisPoint1Y == null)
            {
                Show(LangGet.GetMessage("RotateCenterCaculateTaskPoint1IsEmpty"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (uiData.AxisPoint2X == null || uiData.AxisPoint2Y == null)
            {
                Show(LangGet.GetMessage("RotateCenterCaculateTaskPoint2IsEmpty"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (uiData.AxisPoint3X == null || uiData.AxisPoint3Y == null)
            {
                Show(LangGet.GetMessage("RotateCenterCaculateTaskPoint3IsEmpty"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (uiData.AxisPoint4X == null || uiData.AxisPoint4Y == null)
            {
                Show(LangGet.GetMessage("RotateCenterCaculateTaskPoint4IsEmpty"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (uiData.AxisPoint5X == null || uiData.AxisPoint5Y == null)
            {
                Show(LangGet.GetMessage("RotateCenterCaculateTaskPoint5IsEmpty"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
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

            // Both lists are built in point order 1 to 5, so entry i of the axis list pairs with
            // entry i of the pixel list.
            List<SemiconductorVisionAlgorithm.SemiParams.Point> axisPointAll = new List<SemiconductorVisionAlgorithm.SemiParams.Point>();

            var point = new SemiconductorVisionAlgorithm.SemiParams.Point(uiData.AxisPoint1X.Value, uiData.AxisPoint1Y.Value);
            axisPointAll.Add(point);
            point = new SemiconductorVisionAlgorithm.SemiParams.Point(uiData.AxisPoint2X.Value, uiData.AxisPoint2Y.Value);
            axisPointAll.Add(point);
            point = new SemiconductorVisionAlgorithm.SemiParams.Point(uiData.AxisPoint3X.Value, uiData.AxisPoint3Y.Value);
            axisPointAll.Add(point);
            point = new SemiconductorVisionAlgorithm.SemiParams.Point(uiData.AxisPoint4X.Value, uiData.AxisPoint4Y.Value);
            axisPointAll.Add(point);
            point = new SemiconductorVisionAlgorithm.SemiParams.Point(uiData.AxisPoint5X.Value, uiData.AxisPoint5Y.Value);
            axisPointAll.Add(point);

            List < SemiconductorVisionAlgorithm.SemiParams.Point> pixPoints = new List<SemiconductorVisionAlgorithm.SemiParams.Point>();
            pixPoints.Add(new SemiconductorVisionAlgorithm.SemiParams.Point(uiData.PixPoint1X.Value, uiData.PixPoint1Y.Value));
            pixPoints.Add(new SemiconductorVisionAlgorithm.SemiParams.Point(uiData.PixPoint2X.Value, uiData.PixPoint2Y.Value));
            pixPoints.Add(new SemiconductorVisionAlgorithm.SemiParams.Point(uiData.PixPoint3X.Value, uiData.PixPoint3Y.Value));
            pixPoints.Add(new SemiconductorVisionAlgorithm.SemiParams.Point(uiData.PixPoint4X.Value, uiData.PixPoint4Y.Value));
            pixPoints.Add(new SemiconductorVisionAlgorithm.SemiParams.Point(uiData.PixPoint5X.Value, uiData.PixPoint5Y.Value));

            // Besides returning success, the call receives CalibDataDir as its data directory and
            // outputs the rotation center.
            var result = ZalsaLiaHelper.Instance.CalibPlatformRotateCentre(cameraWrapper.Id, axisPointAll, pixPoints, CalibDataDir, out var rotateCenter);
            if (result)
            {
                // Rounds through a string. With format "0.####", 12.345678 becomes "12.3457" and
                // is stored as 12.3457.
                string res = rotateCenter.X.ToString("0.####");
                uiData.RotateCenterX = double.Parse(res);
                res = rotateCenter.Y.ToString("0.####");
                uiData.RotateCenterY = double.Parse(res);
                // In this task the UI data and the message box are updated directly in Do, not
                // through workerDispatcher.
                Show(LangGet.GetMessage("RotateCenterCaculateTaskSuccessfulCalculation"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                Show(LangGet.GetMessage("RotateCenterCaculateTaskCalculationFailure"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

        }
    }
}
