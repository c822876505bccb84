/*
 * Measures how far a circle target drifts in Y when the stage steps along X, and turns that into a
 * relative move of the rotate axis. Check and Do each handle a TaskRunState of MotionSysDataItem
 * or of DistortionCorrectionDataItem, and the two branches run the same steps. Do centres the
 * circle, measures its real centre, steps X by the set spacing and measures again, drives X and Y
 * to that second real centre, and then measures a third time. The first and third real centres
 * give the angle. Do reads the spacing without a null test, so Check must pass first, and the
 * distortion branch also stores a Y offset.
 */
using ZallavoControl.Language;
using ZalmeFen.Device;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiComAlgorithm;
using SemiconductorVisionAlgorithm.SemiParams;
using System.Threading;
using System.Windows;
using System; 
using MessageBox = ZallavoControl.Controls.MessageBox;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// x方向标靶矫平
    /// </summary>
    public class MotionAxisXFlatTask : DelegateBase
    {
        /// <summary>
        /// Shows a prompt and returns false when the camera is missing or not grabbing, or when
        /// XDirSpace has no value. A state of any type other than the two handled TaskRunState
        /// kinds passes straight through as true.
        /// </summary>
        public override bool Check(object state)
        {

            if (state is TaskRunState<MotionSysDataItem>)
            {
                var taskObj = state as TaskRunState<MotionSysDataItem>;
                var selectedSingleUIData = taskObj.Extend;
                var cameraWrapper = taskObj.CameraWrapper;
                var camera = cameraWrapper.Camera;

                // 判断此时相机是否开启了连续采集
                if (camera == null || !camera.IsGrabbing)
                {
                    MessageBox.Show(LangGet.GetMessage("CameraXDetTaskStartContinuousCollectionFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                // 判断x向间距是否已经设置
                if (!selectedSingleUIData.XDirSpace.HasValue)
                {
                    MessageBox.Show("先设置X方向间距", "", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            else if(state is TaskRunState<DistortionCorrectionDataItem>)
            {
                var taskObj = state as TaskRunState<DistortionCorrectionDataItem>;
                var selectedSingleUIData = taskObj.Extend;
                var cameraWrapper = taskObj.CameraWrapper;
                var camera = cameraWrapper.Camera;

                // 判断此时相机是否开启了连续采集
                if (camera == null || !camera.IsGrabbing)
                {
                    MessageBox.Show("先开启连续采集", "", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                // 判断x向间距是否已经设置
                if (!selectedSingleUIData.XDirSpace.HasValue)
                {
                    MessageBox.Show("先设置X方向间距", "", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Any other state type does nothing. Each early return leaves the stage where the last
        /// move put it and writes no result to the item.
        /// </summary>
        public override void Do(object state)
        {
            if (state is TaskRunState<MotionSysDataItem>)
            {
                var taskObj = state as TaskRunState<MotionSysDataItem>;
                var selectedSingleUIData = taskObj.Extend;
                var cameraWrapper = taskObj.CameraWrapper;
                var axisX = taskObj.AxisX;
                var axisY = taskObj.AxisY;
                var axisZ = taskObj.AxisZ;
                var axisRotate = taskObj.AxisRotate;

                // Read without a HasValue test, so this relies on Check having already rejected a
                // missing spacing.
                var xDirSpace = selectedSingleUIData.XDirSpace.Value;
                // Only the magnitude is bounded, so a negative spacing steps X the other way: -5
                // passes and moves X by -5, while 0.005 or -0.005 is rejected.
                if (Math.Abs(xDirSpace) < 0.01)
                {
                    MessageBox.Show(LangGet.GetMessage("MotionAxisXFlatTaskTheSpacingInTheXDirectionIsTooSmallSetTheSpacingInTheXDirectionFirst"));
                    return;
                }

                // 先对齐圆心
                Rectangle1 rectangle1 = null;
                // Only the first region is used. The canvas gives a centre and size, and
                // Rectangle1 takes top-left Y, top-left X, bottom Y and right X; e.g. centre (100,
                // 50), width 40 and height 20 give Rectangle1(40, 80, 60, 120). With no regions
                // the rectangle stays null and is passed on as is.
                if (taskObj.Regions != null && taskObj.Regions.Count > 0)
                {
                    var rectRegion = taskObj.Regions[0].Region as ZalmeFen.Controls.ControlCanvas.Model.RectRegion;
                    var topleftX = rectRegion.CenterPoint.X - rectRegion.Width / 2;
                    var topleftY = rectRegion.CenterPoint.Y - rectRegion.Height / 2;
                    var width = rectRegion.Width;
                    var height = rectRegion.Height;

                    rectangle1 = new Rectangle1(topleftY, topleftX, topleftY + height, topleftX + width);

                }

                // The measurement starts from a centred circle, so the first real centre is taken
                // at the aligned stage position.
                bool result = SystemCallHelper.AlignCircleCenter(cameraWrapper, rectangle1, axisX, axisY, out string msg,5);
                if (!result)
                {
                    MessageBox.Show("对齐圆心失败");
                    return;
                }

                // A one-second pause after motion comes before every snap in this method.
                Thread.Sleep(1000);
                var cameraData = cameraWrapper.SnapImage();
                if (cameraData == null)
                {
                    MessageBox.Show("采集图像失败");
                    return;
                }

                // 记录第一个位置的点
                var pointOld = new Point();
                // The stage position is read after the snap and paired with the pixel centre found
                // in that same frame.
                pointOld.X = axisX.State.ActualPos;
                pointOld.Y = axisY.State.ActualPos;
                var ptr = SystemCallHelper.GetImageHandle(cameraData);

                // Finds the circle centre in pixels within the ROI. The frame handle is released
                // right after, so each snap is paired with one DisposeImage.
                ZalsaLiaHelper.Instance.CaptureCircleCenter(selectedSingleUIData.Id, cameraData.Width, cameraData.Height, ptr, out Point ptSrcCenter1, 0, rectangle1);
                SystemCallHelper.DisposeImage(cameraData, ptr);

                // Combines the stage position and the pixel centre into real coordinates under
                // this item's Id. realCenter1 is one end of the line used for the angle.
                CalibManager.Instance.get_real_by_pixel(selectedSingleUIData.Id, 0, pointOld, ptSrcCenter1, out Point realCenter1);

                // 再移动到x方向第二个点
                MortorMotion.SafeRelativeMove(axisX, xDirSpace);
                // Waits for X to stop and then pauses before the second snap, so the image and the
                // positions read after it come from a halted axis.
                SystemCallHelper.WaitStop(axisX);
                Thread.Sleep(1000);
                cameraData = cameraWrapper.SnapImage();
                if (cameraData == null)
                {
                    MessageBox.Show("采集图像失败");
                    return;
                }

                // 记录第二个位置相对于第一个位置的x向差值
                var pointNew = new Point();
                pointNew.X = axisX.State.ActualPos;
                pointNew.Y = axisY.State.ActualPos;
                ptr = SystemCallHelper.GetImageHandle(cameraData);
                ZalsaLiaHelper.Instance.CaptureCircleCenter(selectedSingleUIData.Id, cameraData.Width, cameraData.Height, ptr, out Point ptSrcCenter2, 0, rectangle1);
                SystemCallHelper.DisposeImage(cameraData, ptr);

                // realCenter2 is the real position of the circle after the X step, and X and Y are
                // driven to it below.
                CalibManager.Instance.get_real_by_pixel(selectedSingleUIData.Id, 0, pointNew, ptSrcCenter2, out Point realCenter2);

                // 移动到原来位置（平台p90纠正过，移动时原来位置的y坐标不用加程序移动的y偏差）
                MortorMotion.SafeAbsoluteMove(axisX, realCenter2.X);
                // Y is commanded before waiting on X, so both axes travel at once. Both are then
                // waited on before the pause.
                MortorMotion.SafeAbsoluteMove(axisY, realCenter2.Y);
                SystemCallHelper.WaitStop(axisX);
                SystemCallHelper.WaitStop(axisY);
                Thread.Sleep(1000);

                // 采集图像获取中心点偏差
                cameraData = cameraWrapper.SnapImage();
                if (cameraData == null)
                {
                    MessageBox.Show("采集图像失败");
                    return;
                }

                // 记录第一个位置的点
                pointOld = new Point();
                // Position is read again at the new stage location, replacing the first reading
                // held in this variable.
                pointOld.X = axisX.State.ActualPos;
                pointOld.Y = axisY.State.ActualPos;
                ptr = SystemCallHelper.GetImageHandle(cameraData);

                // ptSrcCenter3 receives the pixel centre here; realCenter4 below is its
                // real-coordinate counterpart.
                ZalsaLiaHelper.Instance.CaptureCircleCenter(selectedSingleUIData.Id, cameraData.Width, cameraData.Height, ptr, out Point ptSrcCenter3, 0, rectangle1);
                SystemCallHelper.DisposeImage(cameraData, ptr);

                CalibManager.Instance.get_real_by_pixel(selectedSingleUIData.Id, 0, pointOld, ptSrcCenter3, out Point realCenter4);


                // 求出两次识别的相对于像素原点的实际坐标
                ComAlgorithm com = new ComAlgorithm();
                // The angle comes from the first and third real centres, each passed Y before X.
                // realCenter2 served only as the move target.
                com.CalculateLineOrientation(realCenter1.Y, realCenter1.X, realCenter4.Y, realCenter4.X, out double roateDeg);
                com.CalculateLineDeg(roateDeg, out double roateDegNumerical);


                // IsClockwise flips the sign, e.g. a computed 0.25 becomes a move of -0.25, so the
                // item's rotation sense sets the direction.
                if (selectedSingleUIData.IsClockwise)
                {
                    roateDegNumerical = -roateDegNumerical;
                }

                // The rotation is relative to the rotate axis's current position, and no WaitStop
                // follows it here.
                MortorMotion.SafeRelativeMove(axisRotate, roateDegNumerical, isAlgorithm: true);

                // Rounds to at most six decimals through a string round trip, e.g. 0.123456789
                // gives "0.123457" and then 0.123457. RotateDeg holds the sign-adjusted value that
                // was moved.
                var computeStr = roateDegNumerical.ToString("0.######");
                selectedSingleUIData.RotateDeg = double.Parse(computeStr);
            }
            else if (state is TaskRunState<DistortionCorrectionDataItem>)
            {
                // Same sequence as the MotionSysDataItem branch. It differs only in some prompts
                // and in also storing YOffset at the end.
                var taskObj = state as TaskRunState<DistortionCorrectionDataItem>;
                var selectedSingleUIData = taskObj.Extend;
                var cameraWrapper = taskObj.CameraWrapper;
                var axisX = taskObj.AxisX;
                var axisY = taskObj.AxisY;
                var axisZ = taskObj.AxisZ;
                var axisRotate = taskObj.AxisRotate;

                var xDirSpace = selectedSingleUIData.XDirSpace.Value;
                if (Math.Abs(xDirSpace) < 0.01)
                {
                    MessageBox.Show("X方向间距太小，先设置X方向间距");
                    return;
                }

                // 先对齐圆心
                Rectangle1 rectangle1 = null;
                if (taskObj.Regions != null && taskObj.Regions.Count > 0)
                {
                    var rectRegion = taskObj.Regions[0].Region as ZalmeFen.Controls.ControlCanvas.Model.RectRegion;
                    var topleftX = rectRegion.CenterPoint.X - rectRegion.Width / 2;
                    var topleftY = rectRegion.CenterPoint.Y - rectRegion.Height / 2;
                    var width = rectRegion.Width;
                    var height = rectRegion.Height;

                    rectangle1 = new Rectangle1(topleftY, topleftX, topleftY + height, topleftX + width);

                }

                bool result = SystemCallHelper.AlignCircleCenter(cameraWrapper, rectangle1, axisX, axisY, out string msg,5);
                if (!result)
                {
                    MessageBox.Show("对齐圆心失败");
                    return;
                }

                Thread.Sleep(1000);
                var cameraData = cameraWrapper.SnapImage();
                if (cameraData == null)
                {
                    MessageBox.Show(LangGet.GetMessage("MotionAxisXFlatTaskImageAcquisitionFailure"));
                    return;
                }

                // 记录第一个位置的点
                var pointOld = new Point();
                pointOld.X = axisX.State.ActualPos;
                pointOld.Y = axisY.State.ActualPos;
                var ptr = SystemCallHelper.GetImageHandle(cameraData);

                ZalsaLiaHelper.Instance.CaptureCircleCenter(selectedSingleUIData.Id, cameraData.Width, cameraData.Height, ptr, out Point ptSrcCenter1, 0, rectangle1);
                SystemCallHelper.DisposeImage(cameraData, ptr);

                CalibManager.Instance.get_real_by_pixel(selectedSingleUIData.Id, 0, pointOld, ptSrcCenter1, out Point realCenter1);

                // 再移动到x方向第二个点
                MortorMotion.SafeRelativeMove(axisX, xDirSpace);
                SystemCallHelper.WaitStop(axisX);
                Thread.Sleep(1000);
                cameraData = cameraWrapper.SnapImage();
                if (cameraData == null)
                {
                    MessageBox.Show(LangGet.GetMessage("MotionAxisXFlatTaskImageAcquisitionFailure"));
                    return;
                }

                // 记录第二个位置相对于第一个位置的x向差值
                var pointNew = new Point();
                pointNew.X = axisX.State.ActualPos;
                pointNew.Y = axisY.State.ActualPos;
                ptr = SystemCallHelper.GetImageHandle(cameraData);
                ZalsaLiaHelper.Instance.CaptureCircleCenter(selectedSingleUIData.Id, cameraData.Width, cameraData.Height, ptr, out Point ptSrcCenter2, 0, rectangle1);
                SystemCallHelper.DisposeImage(cameraData, ptr);

                CalibManager.Instance.get_real_by_pixel(selectedSingleUIData.Id, 0, pointNew, ptSrcCenter2, out Point realCenter2);

                // 移动到原来位置（平台p90纠正过，移动时原来位置的y坐标不用加程序移动的y偏差）
                MortorMotion.SafeAbsoluteMove(axisX, realCenter2.X);
                MortorMotion.SafeAbsoluteMove(axisY, realCenter2.Y);
                SystemCallHelper.WaitStop(axisX);
                SystemCallHelper.WaitStop(axisY);
                Thread.Sleep(1000);

                // 采集图像获取中心点偏差
                cameraData = cameraWrapper.SnapImage();
                if (cameraData == null)
                {
                    MessageBox.Show(LangGet.GetMessage("MotionAxisXFlatTaskImageAcquisitionFailure"));
                    return;
                }

                // 记录第一个位置的点
                pointOld = new Point();
                pointOld.X = axisX.State.ActualPos;
                pointOld.Y = axisY.State.ActualPos;
                ptr = SystemCallHelper.GetImageHandle(cameraData);

                ZalsaLiaHelper.Instance.CaptureCircleCenter(selectedSingleUIData.Id, cameraData.Width, cameraData.Height, ptr, out Point ptSrcCenter3, 0, rectangle1);
                SystemCallHelper.DisposeImage(cameraData, ptr);

                // As in the first branch, realCenter4 is measured after moving to the second
                // centre's real position.
                CalibManager.Instance.get_real_by_pixel(selectedSingleUIData.Id, 0, pointOld, ptSrcCenter3, out Point realCenter4);


                // 求出两次识别的相对于像素原点的实际坐标
                ComAlgorithm com = new ComAlgorithm();
                com.CalculateLineOrientation(realCenter1.Y, realCenter1.X, realCenter4.Y, realCenter4.X, out double roateDeg);
                com.CalculateLineDeg(roateDeg, out double roateDegNumerical);


                if (selectedSingleUIData.IsClockwise)
                {
                    roateDegNumerical = -roateDegNumerical;
                }

                MortorMotion.SafeRelativeMove(axisRotate, roateDegNumerical, isAlgorithm: true);

                var computeStr = roateDegNumerical.ToString("0.######");
                // RotateDeg is stored rounded as above. The next statement records the Y
                // difference between the third and first real centres, e.g. 10.02 - 10.00 gives
                // 0.02.
                selectedSingleUIData.RotateDeg = double.Parse(computeStr);

                // 旋转轴偏移
                selectedSingleUIData.YOffset = realCenter4.Y - realCenter1.Y;
            }

        }
    }
}
