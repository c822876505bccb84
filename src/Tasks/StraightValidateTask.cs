/*
 * Check runs on the calling thread and refuses to start, with a message, unless the camera is
 * grabbing and all seven inputs are set. Do then moves Z to CameraZPos, and for each pass and row
 * visits every column position relative to where X and Y stood at the start, pairing the axes'
 * actual position with the circle centre found in the image. Only when every point yields a centre
 * are the lines fitted by CalibLines; the outcome is shown on the dispatcher captured when the
 * task was created.
 */
using ZallavoControl.Language;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static ZallavoControl.Controls.MessageBox;
using static ZalmeFen.Controls.SystemCalib.UIDataManager;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// Straightness check: scans a rows x columns grid of circle targets "times" times from the
    /// current XY position; each row of a pass is one measured line for CalibLines.
    /// </summary>
    public class StraightValidateTask : DelegateBase
    {
        public override bool Check(object state)
        {
            // state must be a TaskRunState<StraightnessData>; any other object makes this null and
            // the next line throws.
            var runState = state as TaskRunState<StraightnessData>;
            var camera = runState.CameraWrapper.Camera;
            var uiData = runState.Extend;
            if (camera == null || !camera.IsGrabbing)
            {
                Show(LangGet.GetMessage("StraightValidateTaskStartContinuousCollectionFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (!uiData.Rows.HasValue || !uiData.RowStep.HasValue || !uiData.Columns.HasValue || !uiData.ColumnStep.HasValue || !uiData.Speed.HasValue || !uiData.Times.HasValue || !uiData.CameraZPos.HasValue)
            {
                Show(LangGet.GetMessage("StraightValidateTaskParametersAreNotSetCorrectly"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops at the first grid position where no circle is found; nothing is passed to
        /// CalibLines in that case.
        /// </summary>
        public override void Do(object state)
        {
            var runState = state as TaskRunState<StraightnessData>;
            var cameraWrapper = runState.CameraWrapper;
            var AxisX = runState.AxisX;
            var AxisY = runState.AxisY;
            var AxisZ = runState.AxisZ;
            var uiData = runState.Extend;
            // Read once before any move, so the whole grid is offset from the current stage
            // position rather than from a fixed origin.
            var startX = AxisX.State.ActualPos;
            var startY = AxisY.State.ActualPos;

            AxisX.Param.Velocity = uiData.Speed.Value;
            AxisY.Param.Velocity = uiData.Speed.Value;
            AxisZ.Param.Velocity = 1;
            AxisZ.SafeAbsoluteMove(uiData.CameraZPos.Value, false);
            // Z is waited on before X and Y start, so every image is taken at CameraZPos.
            SystemCallHelper.WaitStop(AxisZ);

            var rulerLines = new List<List<Point>>();
            var pixLines = new List<List<Point>>();
            bool findCircleCenter = true;
            // The outer loops also test findCircleCenter because the break below only leaves the
            // column loop; one missed circle ends all passes.
            for (int times_index = 0; times_index < uiData.Times.Value && findCircleCenter; times_index++)
            {
                for (int row_index = 0; row_index < uiData.Rows.Value && findCircleCenter; row_index++)
                {
                    var rulerLine = new List<Point>();
                    var pixLine = new List<Point>();
                    for (int col_index = 0; col_index < uiData.Columns.Value; col_index++)
                    {
                        // Checked before each point, so a cancel takes effect between moves and
                        // skips the dialogs below, while Finish still runs.
                        CheckCancel();
                        AxisX.SafeAbsoluteMove(startX + col_index * uiData.ColumnStep.Value, false);
                        AxisY.SafeAbsoluteMove(startY + row_index * uiData.RowStep.Value, false);
                        SystemCallHelper.WaitStop(AxisX, AxisY);
                        findCircleCenter = SystemCallHelper.FindSingleCircleCenter(cameraWrapper, out _, out var circleCenter, null);
                        if (!findCircleCenter)
                        {
                            break;
                        }
                        // The ruler point is the measured position after stopping, not the
                        // commanded one.
                        rulerLine.Add(new Point(AxisX.State.ActualPos, AxisY.State.ActualPos));
                        pixLine.Add(circleCenter);
                    }
                    // Each row becomes one line, so Times 2 and Rows 3 give six lines of Columns
                    // points each.
                    rulerLines.Add(rulerLine);
                    pixLines.Add(pixLine);
                }
            }

            bool calibResult = false;
            List<double> meanOffsets = null;
            List<double> maxOffsets = null;
            if (findCircleCenter)
            {
                calibResult = ZalsaLiaHelper.Instance.CalibLines(cameraWrapper.Id, rulerLines, pixLines, out _, out meanOffsets, out maxOffsets, out _, CalibDataDir);
            }

            // Invoke runs the block on the dispatcher thread and waits for it to return.
            workerDispatcher.Invoke(() =>
            {
                if (!findCircleCenter)
                {
                    Show(LangGet.GetMessage("StraightValidateTaskCollectionFailedBecauseTheCenterOfTheCircleCouldNotBeFound"));
                }
                else if (calibResult)
                {
                    // Converted by 1000 and rounded to four decimals, as the repeatability check does.
                    uiData.Mean_offset = double.Parse((meanOffsets.Average() * 1000).ToString("0.####"));
                    // For example, a largest offset of 0.0123456 becomes 12.3456 and an average of
                    // 0.00123456 becomes 1.2346.
                    uiData.Max_offset = double.Parse((maxOffsets.Max() * 1000).ToString("0.####"));
                    Show(LangGet.GetMessage("StraightValidateTaskCollectionCompletion"));
                }
                else
                {
                    Show(LangGet.GetMessage("StraightValidateTaskCollectionFailure"));
                }
            });
        }
    }
}
