/*
 * Aligns on a large circle marked by a drawn rectangle. Check requires a grabbing camera and at
 * least one region. Do converts the first region to a Rectangle1 and calls
 * SystemCallHelper.AlignCircleCenter with the X and Y axes. The result is reported through the
 * worker dispatcher.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.Device;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System.Windows;
using MessageBox = ZallavoControl.Controls.MessageBox;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// 相机大视野大圆拼接
    /// </summary>
    internal class CameraLargeFieldBigTask : DelegateBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CameraLargeFieldBigTask()
        {
        }

        public override bool Check(object state)
        {
            var s = state as TaskRunState<LargerFieldLinkerObj>;
            var cameraWrapper = s.CameraWrapper;
            if (cameraWrapper.Camera == null || !cameraWrapper.Camera.IsGrabbing)
            {
                MessageBox.Show(LangGet.GetMessage("CameraLargeFieldBigTaskStartContinuousCollectionFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                return false;
            }
            // Regions here are read from Extend, the LargerFieldLinkerObj, and not from the run
            // state as in the CameraParaObj tasks.
            if (s.Extend.Regions.Count == 0)
            {
                MessageBox.Show(LangGet.GetMessage("CameraLargeFieldBigTaskSelectTheCircleUsingTheRectangleBoxFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            var s = state as TaskRunState<LargerFieldLinkerObj>;
            var cameraWrapper = s.CameraWrapper;
            // The first region is read as a RectRegion and converted from centre and size to (top,
            // left, bottom, right).
            var rectRegion = s.Extend.Regions[0].Region as ControlCanvas.Model.RectRegion;

            var left = rectRegion.CenterPoint.X - rectRegion.Width / 2;
            var top = rectRegion.CenterPoint.Y - rectRegion.Height / 2;
            var width = rectRegion.Width;
            var height = rectRegion.Height;

            var xAxis = s.AxisX;
            var yAxis = s.AxisY;
            var zAxis = s.AxisZ;
            var rect = new Rectangle1(top, left, top + height, left + width);
            // Called without the extra arguments that the identify task passes, so only rect, both
            // axes and ErrInfo are supplied.
            bool ret = SystemCallHelper.AlignCircleCenter(cameraWrapper, rect, xAxis, yAxis, out string ErrInfo);
            workerDispatcher.Invoke(() =>
            {
                if (ret)
                {
                    MessageBox.Show(LangGet.GetMessage("CameraLargeFieldBigTaskAlignedCenter"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                }
                else
                {
                    // On failure the helper's ErrInfo is shown with a null title and no icon.
                    MessageBox.Show(ErrInfo, null, null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
                }
            });
        }
    }
}
