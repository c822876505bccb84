/*
 * Check refuses to move until PixX and PixY both have values. Do then drives X and Y there and
 * confirms on workerDispatcher, reading every state member through dynamic binding.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// Moves X and Y to the point stored as PixX/PixY on the large-field camera or camera relation state.
    /// </summary>
    public class MoveToPoint : DelegateBase
    {
        public override bool Check(object state)
        {
            // Members are resolved at run time, so a state without PixX or PixY throws
            // RuntimeBinderException rather than returning false.
            dynamic taskObj = state;
            double? pixX = taskObj.PixX;
            double? pixY = taskObj.PixY;
            if (pixX == null || pixY == null)
            {
                MessageBox.Show(LangGet.GetMessage("MoveToPointThePointPositionMustBeDetermined"), "", " ");
                return false;
            }
            return true;
        }
        public override void Do(object state)
        {
            dynamic taskObj = state;
            var axisX = taskObj.AxisX;
            var axisY = taskObj.AxisY;
            var axisZ = taskObj.AxisZ;
            var pixX = taskObj.PixX;
            var pixY = taskObj.PixY;
            // PixX and PixY are used directly as absolute axis targets. Both moves are issued
            // before one wait on both axes.
            MortorMotion.SafeAbsoluteMove(axisX, pixX);
            MortorMotion.SafeAbsoluteMove(axisY, pixY);
            SystemCallHelper.WaitStop(axisX, axisY);
            workerDispatcher.Invoke(() =>
            {
                MessageBox.Show(LangGet.GetMessage("MoveToPointAlreadyInPlace"), "", " ");
            });
        }

    }
}
