/*
 * Supplies the X-direction settings for the camera pixel calibration built on CameraDetBaseTask:
 * which axis moves and by how far, where the measured value goes on SensorPix and on the UI item,
 * and the CalibX type. Check adds the preconditions: a started, grabbing camera, an X angle, an X
 * distance, and a template folder when product calibration is on.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiCalib;
using System.IO;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class CameraXDetTask : CameraDetBaseTask
    {
        public CameraXDetTask() : base()
        {
        }

        public override bool Check(object state)
        {
            var taskRunState = state as TaskRunState<CameraParaObj>;

            var selectedSingleUIData = taskRunState.Extend.Parameter;
            var wrapper = taskRunState.CameraWrapper;
            if (wrapper.Camera == null)
            {
                MessageBox.Show(LangGet.GetMessage("CameraXDetTaskCameraNotStarted"));
                return false;
            }
            if (!wrapper.Camera.IsGrabbing)
            {
                MessageBox.Show(LangGet.GetMessage("CameraXDetTaskStartCollection"));
                return false;
            }
            if (!selectedSingleUIData.XDeg.HasValue)
            {
                MessageBox.Show(LangGet.GetMessage("CameraXDetTaskCalculateXAngleFirst"));
                return false;
            }
            if (!selectedSingleUIData.XDirSpace.HasValue)
            {
                MessageBox.Show(LangGet.GetMessage("CameraXDetTaskSetXDistanceFirst"));
                return false;
            }
            // With IsPruductCalib set, an empty TempaltePath, or one that is not an existing
            // directory, is refused. Directory.Exists returns false for null, so a null path is
            // refused too.
            if (taskRunState.Extend.Parameter.IsPruductCalib && (taskRunState.Extend.Parameter.TempaltePath == "" || !Directory.Exists(taskRunState.Extend.Parameter.TempaltePath)))
            {
                MessageBox.Show(LangGet.GetMessage("UseTempalteMatchButNoTempalte"));
                return false;
            }
            return true;
        }

        protected override void MovePosition(TaskRunState<CameraParaObj> state)
        {
            // Moves AxisX by XDirSpace; Check refuses a missing value, which .Value here needs.
            MovePosition(state.AxisX, state.Extend.Parameter.XDirSpace.Value);
        }

        protected override void SetSensor(SensorPix sensor, double value)
        {
            // The measured value goes to Xdet; the Y task writes Ydet instead.
            sensor.Xdet = value;
        }

        protected override void updateUI(CameraParamDataItem selectedSingleUIData, double? value)
        {
            // value may be null and is copied to PixelX unchanged.
            selectedSingleUIData.PixelX = value;
        }

        protected override CaliEnum getCaliType()
        {
            return CaliEnum.CalibX;
        }
    }
}
