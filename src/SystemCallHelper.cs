/*
 * Static helpers that link a camera, vision algorithms and two motion axes for system calibration.
 * They snap an image, find a circle or a template in it, turn that pixel position into stage
 * coordinates through a calibration manager, and drive the X and Y axes there. Every capture takes
 * the same path: SnapImage, then GetImageHandle copies the frame into unmanaged memory, a detector
 * reads it, and DisposeImage frees both before any result is used. AlignSingleCircleCenter,
 * AlignCircleCenter, AlignTemplateCenter and AlignCircleCenterWideRange repeat that cycle up to a
 * pass count and stop once the correction they applied is under a threshold; the Test variants
 * accept the first completed move, and the Find and Get routines move nothing. The public static
 * UseCameraExtendId flag decides which camera id most camera routines pass on. Smaller members
 * wait for axes, show message boxes on a dispatcher, save images, copy properties by reflection
 * and forward plate calibration data.
 */
using ZallavoControl;
using ZallavoControl.Controls;
using ZallavoControl.Language;
using MWCalib.Manager;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Model;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// Holds no instance state; the only shared state is the public static flag further down, which
    /// any caller can change at run time and which every later call then sees.
    /// </summary>
    public static class SystemCallHelper
    {
        /// <summary>
        /// Allocates an unmanaged block exactly as long as the frame's byte buffer and copies the
        /// bytes in, so native vision calls get a pointer that stays put; the caller owns the block
        /// and must pass it to DisposeImage once, after the native call has returned.
        /// </summary>
        public static IntPtr GetImageHandle(CameraData cameraData)
        {
            var len = cameraData.BufferData.Length;
            var imgHandle = Marshal.AllocHGlobal(len);
            Marshal.Copy(cameraData.BufferData, 0, imgHandle, len);
            return imgHandle;
        }
        /// <summary>
        /// Releases both the managed frame and the unmanaged copy made by GetImageHandle, so it
        /// must be called exactly once per pointer; it always reports true.
        /// </summary>
        public static bool DisposeImage(CameraData cameraData, IntPtr imgHandle)
        {
            cameraData.Dispose();
            Marshal.FreeHGlobal(imgHandle);
            return true;
        }

        /// <summary>
        /// Creates the target folder first when the path has a directory part that does not exist
        /// yet; a bare file name has no directory part and is saved relative to the current
        /// directory. Returns true whenever no exception is thrown.
        /// </summary>
        public static bool SaveImage(CameraData cameraData, string fileName)
        {
            var dir = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            var bitmap = DriverLibCommon.GetBitmap(cameraData);
            bitmap.Save(fileName);
            return true;
        }

        /// <summary>
        /// Blocks the calling thread until the axis reports it is in position, passing a fixed
        /// limit of 10000000 to WaitPosition and discarding its result.
        /// </summary>
        public static void WaitStop(IAxis axis)
        {
            axis.WaitPosition(10000000);
        }
        
        /// <summary>
        /// Waits on both axes concurrently, so the total wait is that of the slower axis rather
        /// than the sum; Parallel.Invoke returns only after both actions finish and wraps any
        /// exception in an AggregateException.
        /// </summary>
        public static void WaitStop(IAxis axis1, IAxis axis2)
        {
            Parallel.Invoke(
               new Action(() =>
                {

                    axis1.WaitPosition(10000000);
               }),
               new Action(() =>
               {
                   axis2.WaitPosition(10000000);
               })
                );
        }

        /// <summary>
        /// Starts one waiting task per axis, all sharing timeOut and token, and reports in
        /// axisResult each axis's outcome in the same order as the axis array. Returns false when
        /// any axis reports false; a null or empty list throws before any task starts.
        /// </summary>
        public static bool WaitStop(int timeOut, CancellationToken token, out bool[] axisResult,params IAxis[] axis)
        {
            if (axis == null || axis.Length == 0) throw new ArgumentNullException("axis", "轴列表不能为空");
            axisResult = new bool[axis.Length];
            var tasks = new Task<bool>[axis.Length];
            for (var i = 0; i < axis.Length; i++)
            {
                var currentAxis = axis[i];
                // Copying axis[i] into a local gives each lambda its own axis; a for loop has a
                // single i, so capturing it directly would read whatever value it holds when the
                // task runs.
                tasks[i] = Task.Run(() => currentAxis.WaitPosition(timeOut, token));
            }

            var axisTask = Task.WhenAll(tasks);
            // The combined task is waited on with the same timeOut again; a cancelled token makes
            // Wait throw OperationCanceledException instead of returning.
            if (!axisTask.Wait(timeOut, token) || axisTask.Result.Any(p=>p == false))
            {
                axisResult = axisTask.Result;
                return false;
            }

            axisResult = axisTask.Result;
            return true;
        }

        /// <summary>
        /// Re-runs WaitStop until every axis reports success or the operator chooses Cancel, and
        /// each retry waits the full timeOut again. It returns nothing either way, so callers
        /// cannot tell a completed wait from a cancelled one.
        /// </summary>
        public static void WaitAxisPosition(int timeOut, CancellationToken token, params IAxis[] axis)
        {

            while (true)
            {
                if (!WaitStop(timeOut, token, out var result, axis))
                {
                    var value = string.Empty;
                    // Adds one line per axis whose result is false, using its Name; for results
                    // [true, false, false] on axes X, Y, Z the prompt names only Y and Z.
                    for (var i = 0; i < result.Length; i++)
                    {
                        if (!result[i]) value += axis[i].Name + "到位超时\r\n";
                    }
                    // OK falls through and the loop waits again; Cancel breaks out.
                    if (ZallavoControl.Controls.MessageBox.Show(value, "OK 继续等待 Cancel 取消等待", "提示", MessageBoxButton.OKCancel,
                            System.Windows.MessageBoxImage.Hand) == MessageBoxResult.Cancel)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Shows the box on the dispatcher's thread, and because Invoke is synchronous the calling
        /// worker blocks until the box is closed.
        /// </summary>
        public static void MessageBox(string info, Dispatcher workerDispatcher)
        {
            workerDispatcher.Invoke(() =>
            {
                System.Windows.MessageBox.Show(info, " ", MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            });
        }

        /// <summary>
        /// Looks the property up by exact, case-sensitive name among the public properties of t's
        /// runtime type, not of T, and reads it from t; the name must match a public property.
        /// </summary>
        public static object GetPropertyValue<T>(T t, string propertyName)
        {
            var properties = t.GetType().GetProperties();
            var currentProperty = properties.SingleOrDefault(p => p.Name == propertyName);
            return currentProperty.GetValue(t);
        }
        
        /// <summary>
        /// Copies the value of each public writable property from other into me through reflection,
        /// assigning values as they are, so reference-typed members end up shared by both objects.
        /// The property list comes from me's runtime type, so other must have those properties too.
        /// </summary>
        public static void Copy<T>(this T me, T other)
        {
            if (other == null)
            {
                me = other;
            }
            else
            {
                var properties = me.GetType().GetProperties();
                foreach (var property in properties)
                {
                    if (property.CanWrite)
                    {
                        property.SetValue(me, property.GetValue(other));
                    }
                }
            }
        }


        /// <summary>
        /// Process-wide switch: when true the camera routines pass camera.Id to the vision and
        /// calibration calls, otherwise the ID of the camera's ConnectId as a CameraPO.
        /// </summary>
        public static bool UseCameraExtendId = true;

        /// <summary>
        /// Centres the stage on a single circle: each pass waits, snaps, finds the circle centre,
        /// converts it to stage coordinates from the current actual positions and moves both axes
        /// there. Returns true once the move made on a pass was shorter than threshold on both
        /// axes; a failed snap ends the call at once, while a failed detection or conversion only
        /// uses up a pass.
        /// </summary>
        public static bool AlignSingleCircleCenter(MwCameraExtend camera, IAxis axisX,IAxis axisY, out string errorInfo, int times = 1,double threshold = 1000)
        {
            // The cast runs before the flag is checked, so ConnectId must be a CameraPO even when
            // camera.Id is used in the end.
            var cameraId = ((camera.Camera.ConnectId as CameraPO).ID);
            if (UseCameraExtendId)
            {
                cameraId = camera.Id;
            }

            for (int i = 0; i < times; i++)
            {
                // Pause before each snap; the settle-time comment in AlignCircleCenter gives the
                // reason.
                Thread.Sleep(1000);
                var image = camera.SnapImage();
                if (image == null)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperTheCameraFailedToCaptureTheImage");
                    return false;
                }
                var imagePointer = GetImageHandle(image);
                Point piexlPoint;
                var result = ZalsaLiaHelper.Instance.CaptureSingleCircleCenter(cameraId, image.Width, image.Height,
                    imagePointer, out piexlPoint);
                DisposeImage(image, imagePointer);
                if (!result)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperFailedToCaptureTheCenterOfTheCircle");
                    continue;
                }
                var pixelPoint = new Point(piexlPoint.X, piexlPoint.Y);
                var ruler = new Point(axisX.State.ActualPos, axisY.State.ActualPos);
                // Converts the pixel position into an absolute stage target, using the axes'
                // actual positions at snap time as the reference.
                result = SemiconductorVisionAlgorithm.SemiCalib.CalibManager.Instance.get_real_by_pixel(cameraId, ByTech.E_PFMethod, ruler, pixelPoint, out Point realPoint);
                // A failed conversion leaves no target, so the stage stays where it is.
                if (!result)
                {
                    continue;
                }
                // Both axes are commanded before either wait, and the two WaitStop calls then
                // block on each axis in turn.
                MortorMotion.SafeAbsoluteMove(axisX, realPoint.X);
                MortorMotion.SafeAbsoluteMove(axisY, realPoint.Y);
                WaitStop(axisX);
                WaitStop(axisY);
                // Success means the correction just applied was small. With threshold 1000, a
                // start of X 20000, Y 5000 and a target of X 20400, Y 4300 gives differences 400
                // and 700, so it returns true; a target X of 21500 still moves but goes on to
                // another pass, and with times = 1 it returns false after that move.
                if (result && Math.Abs(realPoint.X - ruler.X) < threshold && Math.Abs(realPoint.Y - ruler.Y) < threshold)
                {
                    errorInfo = string.Empty;
                    return true;
                }
            }

            errorInfo = LangGet.GetMessage("SystemCallHelperMarkFailedMoveToImageCenter");
            return false;
        }

        /// <summary>
        /// Accepts the first move that completes and checks no threshold; unlike
        /// AlignSingleCircleCenter, a failed detection ends the call at once. It also asks the
        /// calibration manager for a ruler-based value from bigId and SmallID using the same pixel
        /// and position.
        /// </summary>
        public static bool TestAlignSingleCircleCenter(MwCameraExtend camera, string bigId,string SmallID, IAxis axisX,IAxis axisY, out string errorInfo, int times = 1)
        {
            var cameraId = ((camera.Camera.ConnectId as CameraPO).ID);
            if (UseCameraExtendId)
            {
                cameraId = camera.Id;
            }

            for (var i = 0; i < times; i++)
            {
                var image = camera.SnapImage();
                if (image == null)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperTheCameraFailedToCaptureTheImage");
                    return false;
                }

                var imagePointer = GetImageHandle(image);
                Point piexlPoint;
                var result = ZalsaLiaHelper.Instance.CaptureSingleCircleCenter(cameraId, image.Width, image.Height,
                    imagePointer, out piexlPoint);
                DisposeImage(image, imagePointer);
                if (!result)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperFailedToCaptureTheCenterOfTheCircle");
                    return false;
                }

                var pixelPoint = new Point(piexlPoint.X, piexlPoint.Y);
                var ruler = new Point(axisX.State.ActualPos, axisY.State.ActualPos);
                result =
                    SemiconductorVisionAlgorithm.SemiCalib.CalibManager.Instance.get_real_by_pixel(cameraId, ByTech.E_PFMethod,
                        ruler, pixelPoint, out var realPoint);
                SemiconductorVisionAlgorithm.SemiCalib.CalibManager.Instance.get_real_by_ruler(bigId, SmallID, ruler, pixelPoint, out var value);
                if (!result)
                {
                    continue;
                }
                MortorMotion.SafeAbsoluteMove(axisX, realPoint.X);
                MortorMotion.SafeAbsoluteMove(axisY, realPoint.Y);
                WaitStop(axisX);
                WaitStop(axisY);
                Thread.Sleep(100);
                if (result)
                {
                    errorInfo = string.Empty;
                    return true;
                }
            }

            errorInfo = LangGet.GetMessage("SystemCallHelperMarkFailedMoveToImageCenter");
            return false;
        }

        /// <summary>
        /// Like AlignSingleCircleCenter, but it searches for the circle inside rectangle and passes
        /// isDistortion to the pixel conversion. With isDistortion the conversion result is treated
        /// as an offset from the current position; without it, as an absolute target.
        /// </summary>
        public static bool AlignCircleCenter(MwCameraExtend camera, Rectangle1 rectangle, IAxis axisX, IAxis axisY, out string errorInfo, int times = 1,double threshold = 1000,bool isDistortion = false)
        {
            var cameraId = ((camera.Camera.ConnectId as CameraPO).ID);
            if (UseCameraExtendId)
            {
                cameraId = camera.Id;
            }

            for (int i = 0; i < times; i++)
            {
                // The one-second pause before each snap gives the stage time to settle after the
                // previous move, so the image is taken at rest.
                Thread.Sleep(1000);
                var image = camera.SnapImage();
                if (image == null)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperTheCameraFailedToCaptureTheImage");
                    return false;
                }
                var imagePointer = GetImageHandle(image);
                Point piexlPoint;
                var result = ZalsaLiaHelper.Instance.CaptureCircleCenter(cameraId, image.Width, image.Height,
                    imagePointer, out piexlPoint, 0, rectangle);
                DisposeImage(image, imagePointer);
                if (!result)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperFailedToCaptureTheCenterOfTheCircle");
                    continue;
                }
                var pixelPoint = new Point(piexlPoint.X, piexlPoint.Y);
                var ruler = new Point(axisX.State.ActualPos, axisY.State.ActualPos);
                result = SemiconductorVisionAlgorithm.SemiCalib.CalibManager.Instance.get_real_by_pixel(cameraId, ByTech.E_PFMethod, ruler, pixelPoint, out Point realPoint, isDistortion);
                if (!result)
                {
                    continue;
                }
                // With isDistortion, a start at X 10000 and a result of X 250 moves to 10250 and
                // passes a threshold of 1000 because 250 is below it; without isDistortion a
                // result of 10250 is the target itself and the check uses 10250 minus 10000.
                if (isDistortion)
                {
                    MortorMotion.SafeAbsoluteMove(axisX, realPoint.X + ruler.X);
                    MortorMotion.SafeAbsoluteMove(axisY, realPoint.Y + ruler.Y);
                }
                else
                {
                    MortorMotion.SafeAbsoluteMove(axisX, realPoint.X);
                    MortorMotion.SafeAbsoluteMove(axisY, realPoint.Y);
                }
                WaitStop(axisX);
                WaitStop(axisY);
                Thread.Sleep(1000);
                if ((result && Math.Abs(realPoint.X) < threshold && Math.Abs(realPoint.Y) < threshold && isDistortion) || (result && Math.Abs(realPoint.X - ruler.X) < threshold && Math.Abs(realPoint.Y - ruler.Y) < threshold && !isDistortion))
                {
                    errorInfo = string.Empty;
                    return true;
                }
            }

            errorInfo = LangGet.GetMessage("SystemCallHelperMarkFailedMoveToImageCenter");
            return false;
        }

        /// <summary>
        /// The same loop as AlignCircleCenter, except that the feature is found by matching the
        /// template file at templatePath and the first match point is used. A null rectangle is
        /// replaced by one spanning the whole image.
        /// </summary>
        public static bool AlignTemplateCenter(MwCameraExtend camera, Rectangle1 rectangle, IAxis axisX, IAxis axisY, string templatePath, out string errorInfo, int times = 1, double threshold = 1000, bool isDistortion = false)
        {
            var cameraId = ((camera.Camera.ConnectId as CameraPO).ID);
            if (UseCameraExtendId)
            {
                cameraId = camera.Id;
            }

            for (int i = 0; i < times; i++)
            {
                Thread.Sleep(1000);
                var image = camera.SnapImage();
                if (image == null)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperTheCameraFailedToCaptureTheImage");
                    return false;
                }

                // The fallback rectangle starts at zero and takes the image's Height then Width,
                // the same order in which the Camera wrapper below receives them.
                var rect = rectangle ?? new Rectangle1(0, 0, image.Height, image.Width);

                var imagePointer = GetImageHandle(image);
                // Wraps the unmanaged copy as byte data of Height by Width, so the copy must stay
                // allocated until match_image returns.
                var ret = SemiconductorVisionAlgorithm.SemiWaferRecip.WaferRecips.Instance.match_image(new Camera((int)image.Height,(int)image.Width,"byte",imagePointer),
                    rect, templatePath, out Template template,
                    out Point[] point, out var phi, out var score, out var bottomMost, out var horizontalMirrorCoord);
                DisposeImage(image, imagePointer);
                if (!ret)
                {
                    errorInfo = LangGet.GetMessage("MatchingFailed");
                    continue;
                }
                // Only the first entry of the match array is used to drive the stage.
                var pixelPoint = new Point(point[0].X, point[0].Y);
                var ruler = new Point(axisX.State.ActualPos, axisY.State.ActualPos);
                ret = SemiconductorVisionAlgorithm.SemiCalib.CalibManager.Instance.get_real_by_pixel(cameraId, ByTech.E_PFMethod, ruler, pixelPoint, out var realPoint, isDistortion);
                if (!ret)
                {
                    continue;
                }
                if (isDistortion)
                {
                    MortorMotion.SafeAbsoluteMove(axisX, realPoint.X + ruler.X);
                    MortorMotion.SafeAbsoluteMove(axisY, realPoint.Y + ruler.Y);
                }
                else
                {
                    MortorMotion.SafeAbsoluteMove(axisX, realPoint.X);
                    MortorMotion.SafeAbsoluteMove(axisY, realPoint.Y);
                }
                WaitStop(axisX);
                WaitStop(axisY);
                Thread.Sleep(1000);
                if ((ret && Math.Abs(realPoint.X) < threshold && Math.Abs(realPoint.Y) < threshold && isDistortion) || (ret && Math.Abs(realPoint.X - ruler.X) < threshold && Math.Abs(realPoint.Y - ruler.Y) < threshold && !isDistortion))
                {
                    errorInfo = string.Empty;
                    return true;
                }
            }

            errorInfo = LangGet.GetMessage("SystemCallHelperMarkFailedMoveToImageCenter");
            return false;
        }

        /// <summary>
        /// Test variant of AlignCircleCenter: it waits five seconds before each snap, ends at once
        /// on a failed detection, ignores any threshold and returns true after the first completed
        /// move. It also requests a ruler-based value from bigId and SmallID.
        /// </summary>
        public static bool TestAlignCircleCenter(MwCameraExtend camera, string bigId, string SmallID, Rectangle1 rectangle, IAxis axisX,IAxis axisY, out string errorInfo, int times = 1)
        {
            var cameraId = ((camera.Camera.ConnectId as CameraPO).ID);
            if (UseCameraExtendId)
            {
                cameraId = camera.Id;
            }

            for (int i = 0; i < times; i++)
            {
                Thread.Sleep(5000);
                var image = camera.SnapImage();
                if (image == null)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperTheCameraFailedToCaptureTheImage");
                    return false;
                }

                var imagePointer = GetImageHandle(image);
                Point piexlPoint;
                var result = ZalsaLiaHelper.Instance.CaptureCircleCenter(cameraId, image.Width, image.Height,
                    imagePointer, out piexlPoint, 0, rectangle);
                DisposeImage(image, imagePointer);
                if (!result)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperFailedToCaptureTheCenterOfTheCircle");
                    return false;
                }
                var pixelPoint = new Point(piexlPoint.X, piexlPoint.Y);
                var ruler = new Point(axisX.State.ActualPos, axisY.State.ActualPos);
                result =
                    SemiconductorVisionAlgorithm.SemiCalib.CalibManager.Instance.get_real_by_pixel(cameraId,
                        ByTech.E_PFMethod,
                        ruler, pixelPoint, out var realPoint);
                SemiconductorVisionAlgorithm.SemiCalib.CalibManager.Instance.get_real_by_ruler(bigId, SmallID, ruler, pixelPoint, out var value);
                if (!result)
                {
                    continue;
                }
                MortorMotion.SafeAbsoluteMove(axisX, realPoint.X);
                MortorMotion.SafeAbsoluteMove(axisY, realPoint.Y);
                WaitStop(axisX);
                WaitStop(axisY);
                Thread.Sleep(100);
                if (result)
                {
                    errorInfo = string.Empty;
                    return true;
                }
            }

            errorInfo = LangGet.GetMessage("SystemCallHelperMarkFailedMoveToImageCenter");
            return false;
        }

        /// <summary>
        /// Detects a circle centre in pixel coordinates from a single snap without moving anything;
        /// a null rectangle is passed straight to the detector.
        /// </summary>
        public static bool FindSingleCircleCenter(MwCameraExtend camera, out string errorInfo, out Point pointCenter,Rectangle1  rectangle = null)
        {
           

            var image = camera.SnapImage();
            if (image == null)
            {
                errorInfo = LangGet.GetMessage("SystemCallHelperTheCameraFailedToCaptureTheImage");
                pointCenter = null;
                return false;
            }

            var cameraId = ((camera.Camera.ConnectId as CameraPO).ID);
            if (UseCameraExtendId)
            {
                cameraId = camera.Id;
            }
            var imagePointer = GetImageHandle(image);
            Point piexlPoint;
            var result = ZalsaLiaHelper.Instance.CaptureCircleCenter(cameraId, image.Width, image.Height,
                    imagePointer, out piexlPoint, 0, rectangle);
            DisposeImage(image, imagePointer);
            if (result)
            {
                errorInfo = String.Empty; 
            }
            else
            {
                errorInfo = LangGet.GetMessage("SystemCallHelperFailedToCaptureTheCenterOfTheCircle"); 
            }
            // pointCenter gets whatever the detector wrote even when result is false, so callers
            // must check the return value before using it.
            pointCenter = piexlPoint;
            return result;
        }

        /// <summary>
        /// pointCenter is the first match, and null when the snap or the match fails.
        /// </summary>
        public static bool FindTemplateCenter(MwCameraExtend camera, string templatePath, out string errorInfo, out Point pointCenter, Rectangle1 rectangle = null)
        {
            var image = camera.SnapImage();
            if (image == null)
            {
                errorInfo = LangGet.GetMessage("SystemCallHelperTheCameraFailedToCaptureTheImage");
                pointCenter = null;
                return false;
            }

            var cameraId = ((camera.Camera.ConnectId as CameraPO).ID);
            if (UseCameraExtendId)
            {
                cameraId = camera.Id;
            }
            var imagePointer = GetImageHandle(image);

            // A null rectangle falls back to a rectangle covering the whole image.
            var rect = rectangle ?? new Rectangle1(0, 0, image.Height, image.Width);

            var ret = SemiconductorVisionAlgorithm.SemiWaferRecip.WaferRecips.Instance.match_image(new Camera((int)image.Height, (int)image.Width, "byte", imagePointer),
                rect, templatePath, out Template template,
                out Point[] point, out var phi, out var score, out var bottomMost, out var horizontalMirrorCoord);
            DisposeImage(image, imagePointer);
            if (ret)
            {
                errorInfo = string.Empty;
            }
            else
            {
                errorInfo = LangGet.GetMessage("MatchingFailed");
            }
            pointCenter = ret ? point[0] : null;
            return ret;
        }

        /// <summary>
        /// Centres the circle through the other calibration manager, which returns an absolute
        /// ruler position from the immediate axis positions and the pixel point. waitTime sets both
        /// the pause before each snap and the pause after each move, and piexlPoint holds the last
        /// value the detector wrote.
        /// </summary>
        public static bool AlignCircleCenterWideRange(MwCameraExtend camera, Rectangle1 rectangle, IAxis axisX,
            IAxis axisY, out string errorInfo, out Point piexlPoint, int times = 1, double threshold = 1000,int waitTime = 1000)
        {
            piexlPoint = new Point();
            var cameraId = ((camera.Camera.ConnectId as CameraPO).ID);
            if (UseCameraExtendId)
            {
                cameraId = camera.Id;
            }

            for (int i = 0; i < times; i++)
            {
                Thread.Sleep(waitTime);
                var image = camera.SnapImage();
                if (image == null)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperTheCameraFailedToCaptureTheImage");
                    return false;
                }
                var imagePointer = GetImageHandle(image);
                var result = ZalsaLiaHelper.Instance.CaptureCircleCenter(cameraId, image.Width, image.Height,
                    imagePointer, out piexlPoint, 0, rectangle);
                DisposeImage(image, imagePointer);
                if (!result)
                {
                    continue;
                }
                // Reads positions with GetPositionImmediate rather than State.ActualPos, which the
                // other Align routines use.
                var ruler = new Point(axisX.GetPositionImmediate(),axisY.GetPositionImmediate());
                // The pixel point is passed with its Y first and its X second.
                result = MWCalib.Manager.CalibManager.Instance.GetRuler(cameraId, ConvertPointToMwPoint(ruler),
                    ConvertPointToMwPoint(new Point(piexlPoint.Y, piexlPoint.X)), out var rulerPoint);
                if (!result)
                {
                    continue;
                }
                MortorMotion.SafeAbsoluteMove(axisX, rulerPoint.X);
                MortorMotion.SafeAbsoluteMove(axisY, rulerPoint.Y);
                // Both axes are waited on concurrently here.
                WaitStop(axisX, axisY);
                Thread.Sleep(waitTime);
                // The differences are divided by 1000 before they are compared. With threshold 1,
                // a start at X 50000 and a target of 50800 gives 800 / 1000 = 0.8, which is below
                // 1, so if Y is also close it returns true.
                if (result && Math.Abs(rulerPoint.X - ruler.X) / 1000 < threshold && Math.Abs(rulerPoint.Y - ruler.Y) / 1000 < threshold)
                {
                    errorInfo = string.Empty;
                    return true;
                }
            }

            errorInfo = LangGet.GetMessage("SystemCallHelperMarkFailedMoveToImageCenter");
            return false;
        }

        /// <summary>
        /// Copies X and Y into the calibration library's point type without scaling or swapping.
        /// </summary>
        private static MWCalibDataStruct.MwPoint ConvertPointToMwPoint(SemiconductorVisionAlgorithm.SemiParams.Point point)
        {
            return new MWCalibDataStruct.MwPoint(point.X, point.Y);
        }
        /// <summary>
        /// XY平台标定 
        /// </summary>
        public static bool CalibPlatXY(string cameraId, int gridX, int gridY, double gridLengthX, double gridLengthY, Point minRuler, Point maxRuler, List<VisionCalibDataItem> visionCalibs, bool isMerge)
        {
            // Builds both arrays in the order of visionCalibs, so index i of the pixel array and
            // of the ruler array always describe the same sample; an empty list gives empty
            // arrays, and the outcome is left to the calibration manager.
            var visionPoint = new MWCalibDataStruct.MwPoint[visionCalibs.Count];
            var rulerPoint = new MWCalibDataStruct.MwPoint[visionCalibs.Count];
            for (int i = 0; i < visionCalibs.Count; i++)
            {
                var item = visionCalibs[i];
                visionPoint[i] = new MWCalibDataStruct.MwPoint(item.PixelX, item.PixelY);
                rulerPoint[i] = new MWCalibDataStruct.MwPoint(item.RulerX, item.RulerY);
            }
            // Ruler points go before vision points in this call; minRuler and maxRuler are
            // converted but not checked.
            return MWCalib.Manager.CalibManager.Instance.CalibPlatXY(cameraId, gridX, gridY, gridLengthX, gridLengthY, rulerPoint,
                visionPoint, ConvertPointToMwPoint(minRuler), ConvertPointToMwPoint(maxRuler), isMerge);
        }
        /// <summary>
        /// 畸变检查
        /// </summary>
        public static bool ExCalib(string cameraId, out double result)
        {
            // Returns the calibration manager's result and value unchanged.
            return MWCalib.Manager.CalibManager.Instance.ExCalib(cameraId, out result);
        }

        /// <summary>
        /// Single capture with no motion and a half-second pause before the snap. Any exception,
        /// including the one thrown when ConnectId is not a CameraPO, is caught and turned into
        /// false with its message in errorInfo.
        /// </summary>
        public static bool GetCircleCenter(MwCameraExtend camera, Rectangle1 rectangle, out string errorInfo, out Point piexlPoint)
        {
            // Both outs are assigned up front, so the early return and the catch block leave them
            // set.
            piexlPoint = new Point();
            errorInfo = string.Empty;
            try
            {
                var cameraId = ((camera.Camera.ConnectId as CameraPO).ID);
                if (UseCameraExtendId)
                {
                    cameraId = camera.Id;
                }
                Thread.Sleep(500);
                var image = camera.SnapImage();
                if (image == null)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperTheCameraFailedToCaptureTheImage");
                    return false;
                }

                var imagePointer = GetImageHandle(image);
                var result = ZalsaLiaHelper.Instance.CaptureCircleCenter(cameraId, image.Width, image.Height,
                    imagePointer, out piexlPoint, 0, rectangle);
                DisposeImage(image, imagePointer);
                if (!result)
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperFailedToCaptureTheCenterOfTheCircle");
                }
                return result;
            }
            catch (Exception exception)
            {
                errorInfo = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns false with GetCircleCenter's message when detection fails, or with the
        /// mark-failed message when the ruler conversion fails.
        /// </summary>
        public static bool VerifyCalibResult(MwCameraExtend camera, IAxis axisX, IAxis axisY,Rectangle1  rectangle, out string errorInfo)
        {
            errorInfo = string.Empty;

            // Moves the stage so the detected circle lands where the calibration says it should;
            // a failed conversion moves nothing and returns false.
            if (GetCircleCenter(camera, rectangle, out errorInfo, out var point))
            {
                // Uses camera.Id directly whatever UseCameraExtendId holds, while GetCircleCenter
                // above follows the flag.
                var xy = new MWCalibDataStruct.MwPoint(axisX.GetPositionImmediate(), axisY.GetPositionImmediate());
                // As in AlignCircleCenterWideRange, the pixel point is passed Y first.
                if (!MWCalib.Manager.CalibManager.Instance.GetRuler(camera.Id, xy, ConvertPointToMwPoint(new Point(point.Y, point.X)), out var rulerPoint))
                {
                    errorInfo = LangGet.GetMessage("SystemCallHelperMarkFailedMoveToImageCenter");
                    return false;
                }
                MortorMotion.SafeAbsoluteMove(axisX, rulerPoint.X);
                MortorMotion.SafeAbsoluteMove(axisY, rulerPoint.Y);
                WaitStop(axisX, axisY);
                // Returns true once both axes have stopped; the new position is not compared with
                // anything.
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
