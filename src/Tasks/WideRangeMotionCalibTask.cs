/*
 * state is an ArrayList holding the run state at index 0 and an
 * IProgress<WideRangeCalibInfoProgress> at index 1. Do optionally turns the first drawn region
 * into a search rectangle, then for each remaining point moves X and Y, waits for position and a
 * settle delay, looks for a circle, and reports a VisionCalibDataItem with the read-back axis
 * positions whether or not a circle was found. After the last point it raises CalibSucessEvent on
 * the dispatcher captured at creation.
 */
using ZallavoControl.Language;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using static ZallavoControl.Controls.MessageBox;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// Wide-range grid calibration: walks the Rows x Columns grid from the start point, resuming
    /// at CurrentCalibPointIndex, and reports the circle found at each point; the view model fits
    /// the plate once CalibSucessEvent is raised.
    /// </summary>
    public class WideRangeMotionCalibTask : DelegateBase
    {
        public event Action CalibSucessEvent;
        public event Action<double, double> PointMoveEvent;

        public override bool Check(object state)
        {
            var runState = (state as ArrayList)[0] as TaskRunState<WideRangeMotionDataItem>;
            var camera = runState.CameraWrapper.Camera;
            var uiData = runState.Extend;
            if (camera == null || !camera.IsGrabbing)
            {
                Show(LangGet.GetMessage("WideRangeMotionCalibTaskStartContinuousCollectionFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (!uiData.StartAxisX.HasValue || !uiData.StartAxisY.HasValue || !uiData.Rows.HasValue || !uiData.RowStep.HasValue || !uiData.Columns.HasValue || !uiData.ColumnStep.HasValue)
            {
                Show(LangGet.GetMessage("WideRangeMotionCalibTaskParametersAreNotSetCorrectly"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            var runState = (state as ArrayList)[0] as TaskRunState<WideRangeMotionDataItem>;
            var progress = (state as ArrayList)[1] as IProgress<WideRangeCalibInfoProgress>;
            var uiData = runState.Extend;
            var axisX = runState.AxisX;
            var axisY = runState.AxisY;
            Rectangle1 rectangle = null;
            if (runState.Regions != null && runState.Regions.Count > 0)
            {
                // The first region must be a RectRegion; otherwise this is null and the next line
                // throws.
                var rectRegion = runState.Regions[0].Region as ControlCanvas.Model.RectRegion;
                var top = rectRegion.CenterPoint.Y - rectRegion.Height / 2;
                var left = rectRegion.CenterPoint.X - rectRegion.Width / 2;
                // Passed as top, left, bottom, right: centre (320, 240) with width 100 and height
                // 60 gives 210, 270, 270, 370.
                rectangle = new Rectangle1(top, left, top + rectRegion.Height, left + rectRegion.Width);
            }
            int columns = uiData.Columns.Value;
            int count = uiData.Rows.Value * columns;
            // The grid is walked as one row-major index: with 3 rows and 4 columns count is 12,
            // and resuming at index 5 visits row 1, column 1 first; a start index at or past count
            // visits nothing but still raises the event.
            for (int index = uiData.CurrentCalibPointIndex; index < count; index++)
            {
                CheckCancel();
                int row = index / columns;
                int col = index % columns;
                double x = uiData.StartAxisX.Value + col * uiData.ColumnStep.Value;
                double y = uiData.StartAxisY.Value + row * uiData.RowStep.Value;
                var item = new VisionCalibDataItem() { IsUse = false };
                MortorMotion.SafeAbsoluteMove(axisX, x, false);
                MortorMotion.SafeAbsoluteMove(axisY, y, false);
                if (uiData.EnableMoveEvent)
                {
                    PointMoveEvent?.Invoke(x, y);
                }
                // CancellationToken.None means Cancel does not cut this wait short; it is seen at
                // the next CheckCancel.
                SystemCallHelper.WaitAxisPosition(uiData.WaitAxisPositionTimeOut, CancellationToken.None, axisX, axisY);
                Thread.Sleep(uiData.SleepTime);
                if (SystemCallHelper.GetCircleCenter(runState.CameraWrapper, rectangle, out _, out var pixel))
                {
                    item.IsUse = true;
                    // Assigned crosswise, PixelX from the returned Y and PixelY from X; keep this
                    // order in step with whatever reads these items.
                    item.PixelX = pixel.Y;
                    item.PixelY = pixel.X;
                }
                item.RulerX = axisX.GetPositionImmediate();
                item.RulerY = axisY.GetPositionImmediate();
                // Index counts points done from 1 while Row and Col are zero-based; a point
                // without a circle is reported with Result false.
                progress.Report(new WideRangeCalibInfoProgress() { Row = row, Col = col, Index = index + 1, VisionCalibDataItem = item, Result = item.IsUse });
            }
            // Background priority lets the progress reports already queued reach the view model first.
            workerDispatcher.Invoke(() => CalibSucessEvent?.Invoke(), DispatcherPriority.Background);
        }
    }
}
