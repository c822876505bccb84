/*
 * Aligns the stage to the centre of a circle that was picked with a rectangle in a live camera
 * image. Check requires a started, grabbing camera and at least one drawn region. Do turns the
 * first region into a Rectangle1 and calls either the test or the real circle-centre alignment in
 * SystemCallHelper, moving axes X and Y. It then reports success on the dispatcher thread.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    internal class CameraRelationVisionBigTask : DelegateBase
    {
        public override bool Check(object state)
        {
            var taskRunState = state as TaskRunState<CameraRelationObj>;
            var wrapper = taskRunState.CameraWrapper;
            var camera = wrapper.Camera;
            if (camera == null)
            {
                MessageBox.Show(LangGet.GetMessage("CameraRelationVisionBigTaskCameraNotStarted"));
                return false;
            }
            if (!camera.IsGrabbing)
            {
                MessageBox.Show(LangGet.GetMessage("CameraRelationVisionBigTaskStartContinuousCollectionFirst"));
                return false;
            }
            if (taskRunState.Extend.Regions.Count == 0)
            {
                MessageBox.Show(LangGet.GetMessage("CameraRelationVisionBigTaskSelectTheCircleUsingTheRectangleBoxFirst"));
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            var taskRunState = state as TaskRunState<CameraRelationObj>;

            var wrapper = taskRunState.CameraWrapper;
            var selectedSingleUIData = taskRunState.Extend.Parameter;
            // Only Regions[0] is used. It is cast with as, so a region of another type gives null
            // here.
            var shapeRect = taskRunState.Extend.Regions[0].Region as RectRegion;

            // RectRegion holds a centre point and a size; the top-left corner is the centre minus
            // half the size. For example, centre (100, 50), width 40 and height 20 give x 80 and y
            // 40.
            var x = shapeRect.CenterPoint.X - shapeRect.Width / 2;
            var y = shapeRect.CenterPoint.Y - shapeRect.Height / 2;
            var width = shapeRect.Width;
            var height = shapeRect.Height;

            var axisX = taskRunState.AxisX;
            var axisY = taskRunState.AxisY;
            var axisZ = taskRunState.AxisZ;

            // Rectangle1 takes its corners row first (y, x, y2, x2); the example gives (40, 80,
            // 60, 120).
            Rectangle1 rect1 = new Rectangle1(y, x, y + height, x + width);

            bool result = false;
            if (taskRunState.Extend.TestCalculate)
            {
                string data;
                // The test path reads Parameters.Datas[1], so it needs at least two entries there.
                result = SystemCallHelper.TestAlignCircleCenter(wrapper, (wrapper.Camera.ConnectId as CameraPO).ID
                    , taskRunState.Extend.Parameters.Datas[1].Id, rect1, axisX, axisY, out data);
            }
            else
            {
                string errInfo;
                result = SystemCallHelper.AlignCircleCenter(wrapper, rect1, axisX, axisY, out errInfo);
            }

            // Only success is reported; a false result shows nothing, and errInfo or data is not
            // displayed.
            workerDispatcher.Invoke(() =>
            {
                if (result)
                {
                    MessageBox.Show(LangGet.GetMessage("CameraRelationVisionBigTaskAlignedCenter"));
                }
            });

        }
    }
}
