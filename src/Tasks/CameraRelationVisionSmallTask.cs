/*
 * Centres a single circle in the live image by moving axes X and Y, then records the circle
 * centre's pixel position on the selected parameter. Check only requires a started, grabbing
 * camera; no region is needed. Do runs the test or the real single-circle alignment from
 * SystemCallHelper. On success it snaps one more image, finds the centre with
 * CaptureSingleCircleCenter and stores it in PixPoint.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Model;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    internal class CameraRelationVisionSmallTask : DelegateBase
    {
        public override bool Check(object state)
        {
            var taskRunState = state as TaskRunState<CameraRelationObj>;

            var wrapper = taskRunState.CameraWrapper;
            var camera = wrapper.Camera;
            if (camera == null)
            {
                MessageBox.Show(LangGet.GetMessage("CameraRelationVisionSmallTaskCameraNotStarted"));
                return false;
            }
            if (!camera.IsGrabbing)
            {
                MessageBox.Show(LangGet.GetMessage("CameraRelationVisionSmallTaskStartContinuousCollectionFirst"));
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            var taskRunState = state as TaskRunState<CameraRelationObj>;

            var wrapper = taskRunState.CameraWrapper;
            var selectedSingleUIData = taskRunState.Extend.Parameter;
            ZalmeFen.Device.IAxis axisX = taskRunState.AxisX;
            ZalmeFen.Device.IAxis axisY = taskRunState.AxisY;
            ZalmeFen.Device.IAxis axisZ = taskRunState.AxisZ;

            MwCamera camera = wrapper.Camera;
            string camId = (wrapper.Camera.ConnectId as CameraPO).ID;

            bool result = false;
            if (taskRunState.Extend.TestCalculate)
            {
                string data;
                // The test path reads Parameters.Datas[1], so at least two entries must exist.
                result = SystemCallHelper.TestAlignSingleCircleCenter(wrapper, camId, taskRunState.Extend.Parameters.Datas[1].Id, axisX, axisY, out data);
            }
            else
            {
                string errmsg;
                result = SystemCallHelper.AlignSingleCircleCenter(wrapper, axisX, axisY, out errmsg);
            }


            if (result)
            {
                // A new frame is taken after the move, so the stored centre comes from the aligned
                // position. A null frame ends the run with a message and leaves PixPoint
                // unchanged.
                CameraData cameraData = camera.SnapImage(2000);
                if (cameraData == null)
                {
                    SystemCallHelper.MessageBox(LangGet.GetMessage("CameraRelationVisionSmallTaskImageAcquisitionFailure"), workerDispatcher);
                    return;
                }

                // The handle from GetImageHandle is released with DisposeImage right after the
                // centre is read, and is not used again.
                IntPtr ptr = SystemCallHelper.GetImageHandle(cameraData);

                Point point;
                ZalsaLiaHelper.Instance.CaptureSingleCircleCenter(camId, cameraData.Width, cameraData.Height, ptr, out point);
                SystemCallHelper.DisposeImage(cameraData, ptr);

                // PixPoint is set on the worker thread, before the dispatcher call below.
                selectedSingleUIData.PixPoint = point;
            }


            // Only success is reported; a failed alignment returns without a message.
            workerDispatcher.Invoke(() =>
            {
                if (result)
                {
                    MessageBox.Show(LangGet.GetMessage("CameraRelationVisionSmallTaskAlignedCenter"));
                }
            });

        }
    }
}
