/*
 * Aligns the stage on a feature through SystemCallHelper's align routines. Check requires a
 * grabbing camera, an angle and pixel sizes in X and Y, and, in template mode, an existing
 * template folder. Do first confirms that the feature can be found in the current image, then runs
 * the matching align routine with the X and Y axes. IsPruductCalib chooses template or single
 * circle, and the first drawn rectangle, if any, is passed to both the find and the align. The
 * outcome is shown through the worker dispatcher.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.Device;
using ZalmeFen.Device.Model;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm;
using SemiconductorVisionAlgorithm.SemiParams;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using SemiconductorVisionAlgorithm.SemiWaferRecip;
using MessageBox = ZallavoControl.Controls.MessageBox;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// 相机识别工装中点
    /// </summary>
    public class CameraIdentifyAlignCenterTask : DelegateBase
    {
        /// <summary>
        /// Passed unchanged to whichever align routine runs; it stays false unless a caller sets it
        /// before Do.
        /// </summary>
        public bool isDistortion = false;
        /// <summary>
        /// 构造函数
        /// </summary>
        public CameraIdentifyAlignCenterTask()
        {
        }

        public override bool Check(object state)
        {
            TaskRunState<CameraParaObj> s = state as TaskRunState<CameraParaObj>;
            CameraParamDataItem para = s.Extend.Parameter;
            MwCameraExtend cameraWrapper = s.CameraWrapper;
            MwCamera camera = cameraWrapper.Camera;
            // A missing camera and a stopped grab share one message.
            if (camera == null || !camera.IsGrabbing)
            {
                MessageBox.Show(LangGet.GetMessage("CameraIdentifyAlignCenterTaskStartCollection"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                return false;
            }
            // XDeg is written by the angle task, and PixelX and PixelY are the per-axis pixel
            // sizes. All three must be set before alignment.
            if (para.XDeg == null || para.PixelX == null || para.PixelY == null)
            {
                MessageBox.Show(LangGet.GetMessage("CameraIdentifyAlignCenterTaskMustBeCalibratedFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                return false;
            }
            if (para.IsPruductCalib && (para.TempaltePath == "" || !Directory.Exists(para.TempaltePath)))
            {
                MessageBox.Show(LangGet.GetMessage("UseTempalteMatchButNoTempalte"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            var s = state as TaskRunState<CameraParaObj>;
            Rectangle1 rect = null;
            if (s.Regions != null && s.Regions.Count > 0 && s.Regions[0].Region is ControlCanvas.Model.RectRegion)
            {
                var rectRegion = s.Regions[0].Region as ControlCanvas.Model.RectRegion;

                var left = rectRegion.CenterPoint.X - rectRegion.Width / 2;
                var top = rectRegion.CenterPoint.Y - rectRegion.Height / 2;
                var width = rectRegion.Width;
                var height = rectRegion.Height;

                rect = new Rectangle1(top, left, top + height, left + width);
            }
            // The find acts as a pre-check. A failure ends the run before alignment starts and
            // shows the helper's ErrInfo.
            bool bRet = false;
            string ErrInfo;
            if (s.Extend.Parameter.IsPruductCalib)
            {
                // 产品配方
                bRet = SystemCallHelper.FindTemplateCenter(s.CameraWrapper, s.Extend.Parameter.TempaltePath, out ErrInfo, out Point tempCenter, rect);
            }
            else
            {
                // 单圆
                bRet = SystemCallHelper.FindSingleCircleCenter(s.CameraWrapper, out ErrInfo, out Point tempCenter, rect);
            }
            if (bRet == false)
            {
                SystemCallHelper.MessageBox(ErrInfo, workerDispatcher);
                return;
            }
            bool ret;
            // Both routines receive the same rect, the values 1 and 1000, and isDistortion. Only
            // the template path differs.
            if (s.Extend.Parameter.IsPruductCalib)
            {
                // 产品配方
                ret = SystemCallHelper.AlignTemplateCenter(s.CameraWrapper, rect, s.AxisX, s.AxisY, s.Extend.Parameter.TempaltePath, out ErrInfo, 1, 1000, isDistortion);
            }
            else
            {
                // 单圆
                ret = SystemCallHelper.AlignCircleCenter(s.CameraWrapper, rect, s.AxisX, s.AxisY, out ErrInfo, 1, 1000, isDistortion);
            }
            // The result is shown through workerDispatcher.Invoke. ErrInfo ?? "" makes a null
            // error text still produce a box.
            workerDispatcher.Invoke(() =>
            {
                if (ret)
                {
                    MessageBox.Show(LangGet.GetMessage("CameraIdentifyAlignCenterTaskAlignToCenterSuccessful"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                }
                else
                {
                    MessageBox.Show(ErrInfo ?? "", "", " ", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
                }
            });
        }
    }
}
