/*
 * Y-direction counterpart of CameraXDetTask on the same CameraDetBaseTask: it moves AxisY by
 * YDirSpace, writes the result to Ydet and PixelY, and reports CalibY. Check requires a started,
 * grabbing camera, the X angle (XDeg) and a Y distance. Unlike the X task, it has no
 * template-folder check.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiCalib;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class CameraYDetTask : CameraDetBaseTask
    {
        public override bool Check(object state)
        {
            var taskRunState = state as TaskRunState<CameraParaObj>;

            var selectedSingleUIData = taskRunState.Extend.Parameter;
            var wrapper = taskRunState.CameraWrapper;
            if (wrapper.Camera == null)
            {
                MessageBox.Show(LangGet.GetMessage("CameraYDetTaskCameraNotStarted"));
                return false;
            }
            if (!wrapper.Camera.IsGrabbing)
            {
                MessageBox.Show(LangGet.GetMessage("CameraYDetTaskStartCollection"));
                return false;
            }
            // The angle tested here is XDeg; there is no separate Y angle check.
            if (!selectedSingleUIData.XDeg.HasValue)
            {
                MessageBox.Show(LangGet.GetMessage("CameraYDetTaskCalculateXAngleFirst"));
                return false;
            }
            if (!selectedSingleUIData.YDirSpace.HasValue)
            {
                MessageBox.Show(LangGet.GetMessage("CameraYDetTaskSetYDistanceFirst"));
                return false;
            }
            return true;
        }

        protected override void MovePosition(TaskRunState<CameraParaObj> state)
        {
            // YDirSpace.Value relies on Check having refused a missing Y distance.
            MovePosition(state.AxisY, state.Extend.Parameter.YDirSpace.Value);
        }

        protected override void SetSensor(SensorPix sensor, double value)
        {
            sensor.Ydet = value;
        }
        protected override void updateUI(CameraParamDataItem selectedSingleUIData, double? value)
        {
            // A null value clears PixelY.
            selectedSingleUIData.PixelY = value;
        }

        protected override CaliEnum getCaliType()
        {
            return CaliEnum.CalibY;
        }
    }
}
