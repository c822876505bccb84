/*
 * Runs a repeatability test on a grid of stage positions and passes the measurements to a
 * calibration routine. Check confirms that the camera is grabbing and that every grid, speed,
 * repeat-count and Z field is set. Do then moves Z to the camera height and scans rows × columns
 * positions, repeating the scan Times times from the same starting XY. At each position it
 * searches for one circle and records the actual axis position together with the nominal grid
 * offset. The largest distance that CalibRepts returns is scaled by 1000, rounded and written back
 * to the UI data on the dispatcher.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using static ZallavoControl.Controls.MessageBox;
using static ZalmeFen.Controls.SystemCalib.UIDataManager;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class RepetitiveValidateTask : DelegateBase
    {
        /// <summary>
        /// Refuses to run unless the camera exists, is grabbing continuously, and all six grid and
        /// motion fields and the camera Z height are set.
        /// </summary>
        public override bool Check(object state)
        {
            // The state must be a TaskRunState<RepetitivenessData>; any other type makes the
            // as-cast yield null, and the next line throws.
            TaskRunState<RepetitivenessData> runState = state as TaskRunState<RepetitivenessData>;
            MwCameraExtend cameraWrapper = runState.CameraWrapper;
            var camera = cameraWrapper.Camera;
            var uiData = runState.Extend;

            if (camera == null)
            {
                Show(LangGet.GetMessage("RepetitiveValidateTaskCameraNotStarted"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (!camera.IsGrabbing)
            {
                Show(LangGet.GetMessage("RepetitiveValidateTaskStartContinuousCollectionFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (!uiData.Rows.HasValue || !uiData.RowStep.HasValue || !uiData.Columns.HasValue || !uiData.ColumnStep.HasValue || !uiData.Speed.HasValue || !uiData.Times.HasValue)
            {
                Show(LangGet.GetMessage("RepetitiveValidateTaskNumberOfRowsRowsIntervalNumberOfRowsIntervalSpeedTimesAreNotSetCorrectly"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            else if (!uiData.CameraZPos.HasValue)
            {
                Show(LangGet.GetMessage("RepetitiveValidateTaskCameraZPositionIsNotSet"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        public override void Do(object state)
        {
            TaskRunState<RepetitivenessData> newState = state as TaskRunState<RepetitivenessData>;
            MwCameraExtend cameraWrapper = newState.CameraWrapper;
            var AxisX = newState.AxisX;
            var AxisY = newState.AxisY;
            var AxisZ = newState.AxisZ;
            var uiData = newState.Extend;

            // The start XY is read once, before Z moves, and every repetition begins its first row
            // at this same point.
            var curPosX = AxisX.State.ActualPos;
            var curPosY = AxisY.State.ActualPos;

            int rows = uiData.Rows.Value;
            var rowStep = uiData.RowStep.Value;
            int columns = uiData.Columns.Value;
            var columnStep = uiData.ColumnStep.Value;
            var speed = uiData.Speed.Value;
            var times = uiData.Times.Value;

            // X and Y run at the user speed, while Z runs at a fixed velocity of 1. Z settles at
            // the camera height before any XY motion starts.
            AxisX.Param.Velocity = speed;
            AxisY.Param.Velocity = speed;
            AxisZ.Param.Velocity = 1;
            AxisZ.SafeAbsoluteMove(uiData.CameraZPos.Value, false);
            SystemCallHelper.WaitStop(AxisZ);

            bool isFirstPos = true;
            bool isFirstCol = true;
            double initPosX = 0;
            double initPosY = 0;
            double lastRowY = 0;
            double lastColX = 0;
            // Each inner list holds one complete pass. axisPoints2s[i] and pixPoints2s[i] belong
            // to the same pass, and their entries pair up by index.
            List<List<Point>> axisPoints2s = new List<List<Point>>();
            List<List<Point>> pixPoints2s = new List<List<Point>>();

            // Starts as true and is only ever set to false, never back. A single failed search
            // makes the column, row and repetition loops each break in turn.
            bool findCircleCenter = true;

            for (int times_index = 0; times_index < times; times_index++)
            {
                CheckCancel();
                List<Point> axisPointAll = new List<Point>();
                List<Point> pixPoints = new List<Point>();
                // Resetting this makes row 0 of every pass move back to the captured start instead
                // of stepping on from the previous pass.
                isFirstPos = true;

                // These hold only the offsets of the most recent hit. They are rewritten for each
                // point and do not carry over between passes.
                lastRowY = 0;
                lastColX = 0;

                for (int row_index = 0; row_index < rows; row_index++)
                {
                    CheckCancel();

                    isFirstCol = true;
                    // On the first row of a pass the stage moves absolutely to the captured start.
                    // Both axes must stop before the first circle search.
                    if (isFirstPos)
                    {
                        initPosX = curPosX;
                        initPosY = curPosY;

                        AxisX.SafeAbsoluteMove(initPosX, false);
                        AxisY.SafeAbsoluteMove(initPosY, false);
                        SystemCallHelper.WaitStop(AxisX);
                        SystemCallHelper.WaitStop(AxisY);
                        isFirstPos = false;
                    }
                    else
                    {
                        AxisX.SafeAbsoluteMove(initPosX, false);
                        // initPosY here is the actual Y that the previous row's first column
                        // reached, so each row lands rowStep beyond where the last row really
                        // started, not beyond a computed target. X returns to that row's
                        // first-column X.
                        AxisY.SafeAbsoluteMove(initPosY + rowStep, false);
                        SystemCallHelper.WaitStop(AxisX);
                        SystemCallHelper.WaitStop(AxisY);
                    }

                    for (int col_index = 0; col_index < columns; col_index++)
                    {
                        CheckCancel();

                        if (!isFirstCol)
                        {
                            // Every column after the first steps relatively from wherever X
                            // stopped. A 100 ms pause follows these column steps only; row-start
                            // moves have no pause.
                            AxisX.SafeRelativeMove(columnStep, false);
                            SystemCallHelper.WaitStop(AxisX);
                            Thread.Sleep(100);
                        }
                        // A failed search stops the whole run. The partial pass is never added to
                        // the result lists, and the calibration step is skipped.
                        if (SystemCallHelper.FindSingleCircleCenter(cameraWrapper, out _, out var circleCenter, null))
                        {
                            var AxisX_actual_pos = AxisX.State.ActualPos;
                            var AxisY_actual_pos = AxisY.State.ActualPos;
                            var axisPoint = new SemiconductorVisionAlgorithm.SemiParams.Point(AxisX_actual_pos, AxisY_actual_pos);
                            axisPointAll.Add(axisPoint);

                            // The pixel-side point holds nominal grid offsets, row offset first
                            // and column offset second. For example, row_index 1 and col_index 2
                            // with rowStep 0.5 and columnStep 1 give (0.5, 2).
                            lastRowY = row_index * rowStep;
                            lastColX = col_index * columnStep;
                            var pixPoint = new SemiconductorVisionAlgorithm.SemiParams.Point(lastRowY, lastColX);
                            pixPoints.Add(pixPoint);

                            // The actual position at the first hit of each row becomes the base
                            // that the next row's absolute move steps from.
                            if (isFirstCol)
                            {
                                initPosX = AxisX.State.ActualPos;
                                initPosY = AxisY.State.ActualPos;
                                isFirstCol = false;
                            }
                        }
                        else
                        {
                            findCircleCenter = false;
                            break;
                        }
                    }
                    if (!findCircleCenter)
                    {
                        break;
                    }
                }
                if (!findCircleCenter)
                {
                    break;
                }
                // Only passes in which every position found a circle are appended.
                axisPoints2s.Add(axisPointAll);
                pixPoints2s.Add(pixPoints);
            }


            bool calibResult = false;
            double max_dis_all = 0;

            if (findCircleCenter)
            {
                List<List<Point>> new_points2s = new List<List<SemiconductorVisionAlgorithm.SemiParams.Point>>();
                List<SemiconductorVisionAlgorithm.SemiParams.Point> retPoints = new List<SemiconductorVisionAlgorithm.SemiParams.Point>();
                List<double> retDisMax = new List<double>();
                List<double> retDisStdev = new List<double>();
                // CalibRepts receives every pass together and writes its results into the
                // CalibDataDir location. Only retDisMax is used afterwards.
                calibResult = ZalsaLiaHelper.Instance.CalibRepts(cameraWrapper.Id, axisPoints2s, pixPoints2s, out new_points2s, out retPoints, out retDisMax, out retDisStdev, CalibDataDir);
                // max_dis_all is the largest entry of retDisMax. If the list is empty or has no
                // positive value, it stays 0.
                foreach (var dis in retDisMax)
                {
                    if (dis > max_dis_all)
                        max_dis_all = dis;
                }
            }

            // The UI data and the message boxes are updated through workerDispatcher, while the
            // motion and vision work above runs in Do's own context.
            workerDispatcher.Invoke(() =>
            {
                if (findCircleCenter)
                {
                    if (calibResult)
                    {
                        // Scales by 1000 and keeps at most four decimals through a
                        // format-and-parse round trip. For example, 0.00123456 becomes 1.23456 and
                        // is stored as 1.2346.
                        string res = (max_dis_all * 1000).ToString("0.####");
                        uiData.Max_dis = double.Parse(res);
                        Show(LangGet.GetMessage("RepetitiveValidateTaskCollectionCompletion"));
                    }
                    else
                    {
                        Show(LangGet.GetMessage("RepetitiveValidateTaskCollectionFailure"));
                    }
                }
                else
                {
                    Show(LangGet.GetMessage("RepetitiveValidateTaskCollectionFailedBecauseTheCenterOfTheCircleCouldNotBeFound"));
                }
            });

        }

    }
}
