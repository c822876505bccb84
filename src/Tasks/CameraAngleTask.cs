/*
 * Calibrates the camera's rotation against the X axis. Check refuses to run unless the camera
 * exists and is grabbing, an X step is set, and, in template mode, the template folder exists. Do
 * finds a feature in one image, moves the X axis by that step, finds the feature again and passes
 * both centres to CalibManager.calib_ccd_deg. IsPruductCalib chooses whether the feature is a
 * template match or a circle centre. A successful calibration writes the angle to SensorPix.Deg
 * and a four-decimal copy to XDeg; a failed one clears XDeg, and every other failure shows a
 * message and ends the run.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.Device;
using ZalmeFen.Device.Model;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;
using SemiconductorVisionAlgorithm.SemiWaferRecip;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using MessageBox = ZallavoControl.Controls.MessageBox;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;
using SemiParams = SemiconductorVisionAlgorithm.SemiParams;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// 世界坐标系相机角度计算
    /// </summary>
    public class CameraAngleTask : DelegateBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CameraAngleTask()
        {
        }

        /// <summary>
        /// Validates what Do relies on. Each failed test shows its own message and returns false,
        /// so only the first missing precondition in this order is reported.
        /// </summary>
        public override bool Check(object state)
        {
            TaskRunState<CameraParaObj> s = state as TaskRunState<CameraParaObj>;
            MwCameraExtend cameraWrapper = s.CameraWrapper;
            CameraParamDataItem para = s.Extend.Parameter;
            if (cameraWrapper.Camera == null)
            {
                MessageBox.Show(LangGet.GetMessage("CameraAngleTaskCameraNotStarted"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                return false;
            }

            if (cameraWrapper.Camera.IsGrabbing == false)
            {
                MessageBox.Show(LangGet.GetMessage("CameraAngleTaskStartContinuousCollectionFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                return false;
            }

            // XDegSpace is nullable and is the relative X distance that Do casts to double, so
            // null means no step has been configured.
            if (para.XDegSpace == null)
            {
                MessageBox.Show(LangGet.GetMessage("CameraAngleTaskSetXDistanceFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                return false;
            }
            // In template mode the path must name an existing directory, because Do hands it
            // straight to match_image.
            if (para.IsPruductCalib && (para.TempaltePath == "" || !Directory.Exists(para.TempaltePath)))
            {
                MessageBox.Show(LangGet.GetMessage("UseTempalteMatchButNoTempalte"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            TaskRunState<CameraParaObj> s = state as TaskRunState<CameraParaObj>;
            CameraParamDataItem para = s.Extend.Parameter;
            MwCameraExtend cameraWrapper = s.CameraWrapper;
            // The cast is safe only because Check rejected a null XDegSpace. The X axis moves by
            // this relative amount between the two images.
            double step = (double)para.XDegSpace;
            var imageData = cameraWrapper.SnapImage();
            if (imageData == null)
            {
                SystemCallHelper.MessageBox(LangGet.GetMessage("CameraAngleTaskImageAcquisitionFailure"), workerDispatcher);
                return;
            }
            // The handle and imageData are released together through DisposeImage, and every
            // branch below does this before moving or returning.
            IntPtr img = SystemCallHelper.GetImageHandle(imageData);
            Rectangle1 rect = null;
            // Only a rectangle drawn as the first region limits the search; any other shape, or no
            // region, leaves rect null. Only the circle branch uses rect.
            if (s.Regions != null && s.Regions.Count > 0 && s.Regions[0].Region is RectRegion)
            {
                RectRegion rectRegion = s.Regions[0].Region as RectRegion;

                // Converts the centre-based region to corners. Centre (100, 80), width 40 and
                // height 20 give left 80 and top 70. Rectangle1 takes (top, left, bottom, right),
                // so the result is (70, 80, 90, 120).
                var left = rectRegion.CenterPoint.X - rectRegion.Width / 2;
                var top = rectRegion.CenterPoint.Y - rectRegion.Height / 2;
                var width = rectRegion.Width;
                var height = rectRegion.Height;

                rect = new Rectangle1(top, left, top + height, left + width);
            }

            if (para.IsPruductCalib)
            {
                // Matching searches the whole frame, rows 0 to Height and columns 0 to Width, and
                // the first matched point is taken as the feature position.
                if (WaferRecips.Instance.match_image(new Camera((int)imageData.Height, (int)imageData.Width, "byte", img), new Rectangle1(0, 0, (int)imageData.Height, (int)imageData.Width), para.TempaltePath, out Template template, out Point[] points, out double angle, out double score, out Rectangle1 searchRegion, out Point tempCenter))
                {
                    SemiParams.Point center1 = points[0];
                    SystemCallHelper.DisposeImage(imageData, img);
                    // A relative move of step on X, followed by a wait for the axis to stop and a
                    // further 500 ms pause before the second grab.
                    MortorMotion.SafeRelativeMove(s.AxisX, step, false);
                    SystemCallHelper.WaitStop(s.AxisX);
                    Thread.Sleep(500);
                    imageData = cameraWrapper.SnapImage();
                    if (imageData == null)
                    {
                        SystemCallHelper.MessageBox(LangGet.GetMessage("CameraAngleTaskImageAcquisitionFailure"), workerDispatcher);
                        return;
                    }
                    // Only the post-move image is saved. It goes to the Images folder under the
                    // application base directory, named by the current time down to four
                    // fractional-second digits.
                    SystemCallHelper.SaveImage(imageData, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".bmp"));
                    img = SystemCallHelper.GetImageHandle(imageData);

                    if (WaferRecips.Instance.match_image(new Camera((int)imageData.Height, (int)imageData.Width, "byte", img), new Rectangle1(0, 0, (int)imageData.Height, (int)imageData.Width), para.TempaltePath, out template, out points, out angle, out score, out searchRegion, out tempCenter))
                    {
                        SemiParams.Point center2 = points[0];
                        // The dimensions are copied into locals before the image is disposed, then
                        // stored in SensorPix.
                        int imgWidth = (int)imageData.Width;
                        int imgHeight = (int)imageData.Height;
                        SystemCallHelper.DisposeImage(imageData, img);
                        s.Extend.SensorPix.Width = imgWidth;
                        s.Extend.SensorPix.Height = imgHeight;
                        double deg = 0;
                        // The two centres come from before and after a pure X move, and the
                        // calibration is keyed by the camera parameter Id. deg is filled only
                        // through the ref argument.
                        bool calibrated = CalibManager.Instance.calib_ccd_deg(para.Id, 0, center1, center2, ref deg);
                        if (calibrated)
                        {
                            s.Extend.SensorPix.Deg = deg;
                            // Rounds through a string: 0.123456 formats as "0.1235" and parses
                            // back to 0.1235. SensorPix.Deg keeps the unrounded value.
                            string tmp = deg.ToString("0.####");
                            para.XDeg = double.Parse(tmp);
                        }
                        else
                        {
                            // A failed calibration clears XDeg, which
                            // CameraIdentifyAlignCenterTask.Check requires to be set.
                            para.XDeg = null;
                        }
                    }
                    else
                    {
                        // The second match failed. The post-move image is released, the failure is
                        // reported, and XDeg and SensorPix stay unchanged even though the axis has
                        // already moved.
                        SystemCallHelper.DisposeImage(imageData, img);
                        SystemCallHelper.MessageBox(LangGet.GetMessage("MatchingFailed"), workerDispatcher);
                        return;
                    }
                }
                else
                {
                    // The first match failed, so the run ends before any motion.
                    SystemCallHelper.DisposeImage(imageData, img);
                    SystemCallHelper.MessageBox(LangGet.GetMessage("MatchingFailed"), workerDispatcher);
                    return;
                }
            }
            else
            {
                // The circle centre is searched inside the drawn rectangle when there is one. A
                // failed find stops the run before the move.
                bool found = ZalsaLiaHelper.Instance.CaptureCircleCenter(para.Id, imageData.Width, imageData.Height, img, out SemiParams.Point center1, 0, rect);
                // The image is released right after the find because center1 has already been
                // copied out. A failed find is still reported afterwards.
                SystemCallHelper.DisposeImage(imageData, img);
                if (!found)
                {
                    SystemCallHelper.MessageBox(LangGet.GetMessage("SystemCallHelperFailedToCaptureTheCenterOfTheCircle"), workerDispatcher);
                    return;
                }
                // The same move, wait-for-stop and 500 ms pause as in the template branch.
                MortorMotion.SafeRelativeMove(s.AxisX, step, false);
                SystemCallHelper.WaitStop(s.AxisX);
                Thread.Sleep(500);
                imageData = cameraWrapper.SnapImage();
                if (imageData == null)
                {
                    SystemCallHelper.MessageBox(LangGet.GetMessage("CameraAngleTaskImageAcquisitionFailure"), workerDispatcher);
                    return;
                }
                // As in the template branch, only the post-move image is saved.
                SystemCallHelper.SaveImage(imageData, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".bmp"));
                img = SystemCallHelper.GetImageHandle(imageData);
                // The same rect is used for both finds, so the circle must still lie inside the
                // drawn box after the X move.
                found = ZalsaLiaHelper.Instance.CaptureCircleCenter(para.Id, imageData.Width, imageData.Height, img, out SemiParams.Point center2, 0, rect);
                int imgWidth = (int)imageData.Width;
                int imgHeight = (int)imageData.Height;
                SystemCallHelper.DisposeImage(imageData, img);
                if (!found)
                {
                    SystemCallHelper.MessageBox(LangGet.GetMessage("SystemCallHelperFailedToCaptureTheCenterOfTheCircle"), workerDispatcher);
                    return;
                }
                // The sensor size is written only after both finds have succeeded.
                s.Extend.SensorPix.Width = imgWidth;
                s.Extend.SensorPix.Height = imgHeight;
                double deg = 0;
                bool calibrated = CalibManager.Instance.calib_ccd_deg(para.Id, 0, center1, center2, ref deg);
                if (calibrated)
                {
                    s.Extend.SensorPix.Deg = deg;
                    string tmp = deg.ToString("0.####");
                    para.XDeg = double.Parse(tmp);
                }
                else
                {
                    para.XDeg = null;
                }
            }
        }

        /// <summary>
        /// Holds no resources to release, so nothing is done here.
        /// </summary>
        public override void Finish()
        {

        }
    }
}
