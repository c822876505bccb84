/*
 * Moves the X and Y axes to one of five stored points of Datas[1], chosen by Extend.PointIndex,
 * and reports once both axes have stopped. Check reads the chosen point by building its property
 * name from the index. Do relies on Check running first, because Do casts the same nullable values
 * directly.
 */
using ZallavoControl.Language;
using ZallavoFramework.Core.Common;
using ZalmeFen.Device;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using System.Windows;
using static ZalmeFen.Controls.SystemCalib.LargeFieldCameraCalibViewModel;
using MessageBox = ZallavoControl.Controls.MessageBox;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class LargeMoveToPointByIndex : DelegateBase
    {
        /// <summary>
        /// For example, PointIndex 3 reads Point3X and Point3Y. A missing value, or one that is not
        /// a double (which "as double?" turns into null), shows a message and blocks Do.
        /// </summary>
        public override bool Check(object state)
        {
            var task = state as TaskRunState<LargeFieldCameraObj>;
            int pointIndex = task.Extend.PointIndex;
            var data = task.Extend.Data.Datas[1];
            var pointX = SystemCallHelper.GetPropertyValue(data, $"Point{pointIndex}X") as double?;
            var pointY = SystemCallHelper.GetPropertyValue(data, $"Point{pointIndex}Y") as double?;
            if (!pointX.HasValue || !pointY.HasValue)
            {
                MessageBox.Show(LangGet.GetMessage("LargeMoveToPointByIndexThePointPositionMustBeDetermined"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            var task = state as TaskRunState<LargeFieldCameraObj>;
            var camera = task.CameraWrapper;
            var axisX = task.AxisX;
            var axisY = task.AxisY;
            var axisZ = task.AxisZ;
            int pointIndex = task.Extend.PointIndex;
            var data = task.Extend.Data.Datas[1];
            double X = 0;
            double Y = 0;
            // Each cast throws InvalidOperationException if the chosen coordinate is null, which
            // Check rules out. An index outside 1 to 5 falls to default and leaves X and Y at 0,
            // so the axes are sent to 0.
            switch (pointIndex)
            {
                case 1:
                    X = (double)data.Point1X;
                    Y = (double)data.Point1Y;
                    break;
                case 2:
                    X = (double)data.Point2X;
                    Y = (double)data.Point2Y;
                    break;
                case 3:
                    X = (double)data.Point3X;
                    Y = (double)data.Point3Y;
                    break;
                case 4:
                    X = (double)data.Point4X;
                    Y = (double)data.Point4Y;
                    break;
                case 5:
                    X = (double)data.Point5X;
                    Y = (double)data.Point5Y;
                    break;
                default:
                    break;
            }

            // WaitStop is called once, after both moves are issued, so the in-place message
            // appears only after both axes report stopped.
            MortorMotion.SafeAbsoluteMove(axisX, X);
            MortorMotion.SafeAbsoluteMove(axisY, Y);
            SystemCallHelper.WaitStop(axisX, axisY);

            workerDispatcher.Invoke(() =>
            {
                MessageBox.Show(LangGet.GetMessage("LargeMoveToPointByIndexAlreadyInPlace"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            });
        }
    }
}
