/*
 * Aligns on a single small circle without a drawn region. Check only requires a grabbing camera.
 * Do calls SystemCallHelper.AlignSingleCircleCenter with the X and Y axes. After a successful
 * align it grabs one more frame and runs the single-circle finder on it. It then reports success
 * or the returned error through the worker dispatcher.
 */
using ZallavoControl.Language;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.Device;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm;
using SemiconductorVisionAlgorithm.SemiParams;
using SemiParams = SemiconductorVisionAlgorithm.SemiParams;
using System.Windows;
using ZalmeFen.Device.Model;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// 相机大视野小圆拼接
    /// </summary>
    internal class CameraLargeFieldSmallTask : DelegateBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CameraLargeFieldSmallTask()
        {
        }

        public override bool Check(object state)
        {
            var s = state as TaskRunState<LargerFieldLinkerObj>;
            var cameraWrapper = s.CameraWrapper;
            // A missing camera and a stopped grab share one message.
            if (cameraWrapper.Camera == null || !cameraWrapper.Camera.IsGrabbing)
            {
                MessageBox.Show( LangGet.GetMessage("CameraLargeFieldSmallTaskStartContinuousCollectionFirst"), " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            var s = state as TaskRunState<LargerFieldLinkerObj>;
            var cameraWrapper = s.CameraWrapper;
            var xAxis = s.AxisX;
            var yAxis = s.AxisY;
            var zAxis = s.AxisZ;
            var camera = cameraWrapper.Camera;
            // No rectangle is passed, so the circle search is left entirely to the helper.
            bool ret = SystemCallHelper.AlignSingleCircleCenter(cameraWrapper, xAxis, yAxis, out string ErrInfo);
            if (ret)
            {
                // Grabbed directly from the camera rather than through the wrapper's SnapImage. A
                // failed grab returns before the success message is shown.
                var imageData = camera.SnapImage(2 * 1000);
                if (imageData == null)
                {
                    SystemCallHelper.MessageBox(LangGet.GetMessage("CameraLargeFieldSmallTaskImageAcquisitionFailure"), workerDispatcher);
                    return;
                }
                var img = SystemCallHelper.GetImageHandle(imageData);
                ZalsaLiaHelper.Instance.CaptureSingleCircleCenter(cameraWrapper.Id, imageData.Width, imageData.Height, img, out SemiParams.Point center, 0);
                // The handle and image are released together once the finder has run.
                SystemCallHelper.DisposeImage(imageData, img);
            }
            workerDispatcher.Invoke(() =>
            {
                if (ret)
                {
                    MessageBox.Show(LangGet.GetMessage("CameraLargeFieldSmallTaskAlignedCenter"), " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // On failure only the helper's error text is shown.
                    MessageBox.Show(ErrInfo);
                }
            });
        }
    }
}
