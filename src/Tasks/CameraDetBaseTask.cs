/*
 * Shared procedure for measuring pixel size along one axis. Do locates a feature by template match
 * or circle centre and records the X and Y actual positions. It then lets the subclass move the
 * stage, locates the feature again and records the new positions. Both image centres and both
 * stage positions go to CalibManager.calib_ccd_size, which yields the size per pixel. Subclasses
 * supply the move, the axis being calibrated, where SetSensor stores the result and how updateUI
 * shows it. Any failed grab, match or find shows a message and returns without calling SetSensor
 * or updateUI.
 */
using ZallavoControl.Language;
using ZalmeFen.Device;
using ZalmeFen.Device.Model;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm;
using SemiconductorVisionAlgorithm.SemiParams;
using SemiconductorVisionAlgorithm.SemiWaferRecip;
using System;
using System.Threading;
using SemiconductorVisionAlgorithm.SemiCalib;
using ZalmeFen.Controls.SystemCalib;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// 相机视野像元当量计算任务
    /// </summary>
    public abstract class CameraDetBaseTask : DelegateBase
    {
        /// <summary>
        /// 移动位置
        /// </summary>
        /// <param name="state"></param>
        protected abstract void MovePosition(TaskRunState<CameraParaObj> state);

        /// <summary>
        /// 设置传感器参数
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="value"></param>
        protected abstract void SetSensor(SensorPix sensor, double value);

        /// <summary>
        /// 获取当前校准类型
        /// </summary>
        /// <returns></returns>
        protected abstract CaliEnum getCaliType();

        /// <summary>
        ///  更新界面
        /// </summary>
        /// <param name="selectedSingleUIData"></param>
        /// <param name="value">double?</param>
        protected abstract void updateUI(CameraParamDataItem selectedSingleUIData, double? value);

        /// <summary>
        /// Each stage position must belong to the image taken at it. The start position is read
        /// after the first image and before MovePosition. The end position is read after
        /// MovePosition, the 500 ms pause and the second image.
        /// </summary>
        public override void Do(object state)
        {
            TaskRunState<CameraParaObj> s = state as TaskRunState<CameraParaObj>;
            CameraParaObj cameraPara = s.Extend;
            CameraParamDataItem para = cameraPara.Parameter;
            MwCameraExtend cameraWrapper = s.CameraWrapper;
            IAxis xAxis = s.AxisX;
            IAxis yAxis = s.AxisY;
            var imageData = cameraWrapper.SnapImage();
            if (imageData == null)
            {
                SystemCallHelper.MessageBox(LangGet.GetMessage("CameraDetBaseTaskImageAcquisitionFailure"), workerDispatcher);
                return;
            }

            // Built the same way as in CameraAngleTask, with the order top, left, bottom, right.
            // Only the circle branch passes it on.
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
            IntPtr img = SystemCallHelper.GetImageHandle(imageData);
            if (para.IsPruductCalib)
            {
                // Matching covers the whole frame, and the first matched point is used as the
                // feature centre.
                if (WaferRecips.Instance.match_image(new Camera((int)imageData.Height, (int)imageData.Width, "byte", img), new Rectangle1(0, 0, (int)imageData.Height, (int)imageData.Width), para.TempaltePath, out Template template, out Point[] points, out double angle, out double score, out Rectangle1 searchRegion, out Point tempCenter))
                {
                    var center1 = points[0];
                    SystemCallHelper.DisposeImage(imageData, img);
                    var sPoint = new Point();
                    // Both axes are read even though one may not move, so calib_ccd_size receives
                    // the full stage displacement between the two images.
                    sPoint.X = xAxis.State.ActualPos;
                    sPoint.Y = yAxis.State.ActualPos;
                    // Everything read after this call is treated as the end state, so the move
                    // should be complete when the override returns. The helper MovePosition(axis,
                    // step) ensures this by calling WaitStop.
                    MovePosition(s);
                    Thread.Sleep(500);
                    imageData = cameraWrapper.SnapImage();
                    if (imageData == null)
                    {
                        SystemCallHelper.MessageBox(LangGet.GetMessage("CameraDetBaseTaskImageAcquisitionFailure"), workerDispatcher);
                        return;
                    }
                    img = SystemCallHelper.GetImageHandle(imageData);
                    if (WaferRecips.Instance.match_image(new Camera((int)imageData.Height, (int)imageData.Width, "byte", img), new Rectangle1(0, 0, (int)imageData.Height, (int)imageData.Width), para.TempaltePath, out template, out points, out angle, out score, out searchRegion, out tempCenter))
                    {
                        var center2 = points[0];
                        SystemCallHelper.DisposeImage(imageData, img);
                        var ePoint = new Point();
                        ePoint.X = xAxis.State.ActualPos;
                        ePoint.Y = yAxis.State.ActualPos;
                        var caliType = getCaliType();
                        double res = 0;
                        // The axis flag is true only for CalibX. res is filled through ref and
                        // handed unscaled to SetSensor.
                        var bRet = CalibManager.Instance.calib_ccd_size(para.Id, 0, caliType == CaliEnum.CalibX, center1, sPoint, center2, ePoint, ref res);
                        if (bRet)
                        {
                            SetSensor(cameraPara.SensorPix, res);
                            // The result is scaled by 1000 for display and rounded to 3 decimals,
                            // so 0.0012345 shows as 1.235.
                            double size = res * 1000;
                            string tmp = size.ToString("0.###");
                            updateUI(para, double.Parse(tmp));
                        }
                        else
                        {
                            // A null value tells the subclass that calibration failed, so it can
                            // clear its display or field.
                            updateUI(para, null);
                        }
                    }
                    else
                    {
                        // The second match failed after the stage had already moved. The image is
                        // released and the run ends without updateUI.
                        SystemCallHelper.DisposeImage(imageData, img);
                        SystemCallHelper.MessageBox(LangGet.GetMessage("MatchingFailed"), workerDispatcher);
                        return;
                    }
                }
                else
                {
                    // The first match failed, so the run ends before MovePosition is called.
                    SystemCallHelper.DisposeImage(imageData, img);
                    SystemCallHelper.MessageBox(LangGet.GetMessage("MatchingFailed"), workerDispatcher);
                    return;
                }
            }
            else
            {
                // A failed circle find stops the run before the move.
                bool found = ZalsaLiaHelper.Instance.CaptureCircleCenter(para.Id, imageData.Width, imageData.Height, img, out Point center1, 0, rect);
                // The image is released before the found test because center1 has already been
                // copied out.
                SystemCallHelper.DisposeImage(imageData, img);
                if (!found)
                {
                    SystemCallHelper.MessageBox(LangGet.GetMessage("SystemCallHelperFailedToCaptureTheCenterOfTheCircle"), workerDispatcher);
                    return;
                }
                var sPoint = new Point();
                sPoint.X = xAxis.State.ActualPos;
                sPoint.Y = yAxis.State.ActualPos;
                MovePosition(s);
                Thread.Sleep(500);
                imageData = cameraWrapper.SnapImage();
                if (imageData == null)
                {
                    SystemCallHelper.MessageBox(LangGet.GetMessage("CameraDetBaseTaskImageAcquisitionFailure"), workerDispatcher);
                    return;
                }
                img = SystemCallHelper.GetImageHandle(imageData);
                // The same rect limits both finds, so the feature must stay inside the drawn box
                // after the move.
                found = ZalsaLiaHelper.Instance.CaptureCircleCenter(para.Id, imageData.Width, imageData.Height, img, out Point center2, 0, rect);
                SystemCallHelper.DisposeImage(imageData, img);
                if (!found)
                {
                    SystemCallHelper.MessageBox(LangGet.GetMessage("SystemCallHelperFailedToCaptureTheCenterOfTheCircle"), workerDispatcher);
                    return;
                }
                var ePoint = new Point();
                ePoint.X = xAxis.State.ActualPos;
                ePoint.Y = yAxis.State.ActualPos;
                var caliType = getCaliType();
                double res = 0;
                // The same calibration call and result handling as in the template branch.
                var bRet = CalibManager.Instance.calib_ccd_size(para.Id, 0, caliType == CaliEnum.CalibX, center1, sPoint, center2, ePoint, ref res);
                if (bRet)
                {
                    SetSensor(cameraPara.SensorPix, res);
                    double size = res * 1000;
                    string tmp = size.ToString("0.###");
                    updateUI(para, double.Parse(tmp));
                }
                else
                {
                    updateUI(para, null);
                }
            }
        }

        /// <summary>
        /// 安全相对移动
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="step"></param>
        protected void MovePosition(IAxis axis, double step)
        {
            // This relative move returns only after WaitStop, which is the property the abstract
            // MovePosition(state) needs.
            MortorMotion.SafeRelativeMove(axis, step, false);
            SystemCallHelper.WaitStop(axis);
        }

        /// <summary>
        /// 校准类型
        /// </summary>
        public enum CaliEnum
        {
            /// <summary>
            /// getCaliType's result is compared only with CalibX. Any other value, including
            /// CalibY, makes calib_ccd_size treat the run as the other axis.
            /// </summary>
            CalibX = 1,
            CalibY = 2
        }
    }
}
