/*
 * Walks a grid of stage positions row by row in alternating directions and centres a circle at
 * each one. The aligned positions feed the calibration data, the verification data, or both. Check
 * and Do read the state as an object array whose first item is a TaskRunState of
 * MotionSysDataItem, and Do also takes the ruler grid and the real grid from indexes 1 and 2.
 * CircleCalib moves Z, visits every point, runs the chosen modes, and shows one summary prompt
 * through workerDispatcher.
 */
using ZallavoControl.Language;
using ZalmeFen.Device;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;
using System.Collections.Generic;
using System.Windows;
using System;
using ZalmeFen.ManagerService;
using ZalmeFen.Device.Motion;
using MessageBox = ZallavoControl.Controls.MessageBox;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// Visits a grid of stage positions, centres the circle at each one, and passes the collected
    /// points to affine calibration, to verification, or to both when both modes are ticked.
    /// </summary>
    public class MotionCalibCircleTask : DelegateBase
    {
        /// <summary>
        /// X轴移动事件
        /// </summary>
        public event Action<double> AxisXMoveEvent;
        public event Action<double, double> VeryColumsStartMoveEvent;
        public event Action<double, double> CloumStartMoveEvent;

        // 启用X轴移动事件
        public bool IsEnbleAxisXMoveEvent = false;

        /// <summary>
        /// Each failed rule shows its own prompt and returns false at the first failure. Zero steps
        /// are rejected. Rows, Columns and the start point are only tested for presence, while the
        /// positions CircleCalib visits come from the point lists in the state array.
        /// </summary>
        public override bool Check(object state)
        {

            object[] taskArgValue = state as object[];
            var taskObj = taskArgValue[0] as TaskRunState<MotionSysDataItem>;
            var cameraWrapper = taskObj.CameraWrapper;
            var camera = cameraWrapper.Camera;
            var selectedSingleUIData = taskObj.Extend;

            // 判断是否启用连续采集
            if (camera == null)
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskCameraNotStarted"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                return false;
            }

            if (!camera.IsGrabbing)
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskStartContinuousCollectionFirst"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                return false;
            }

            // 判断起点是否设置
            if (!selectedSingleUIData.StartAxisX.HasValue || !selectedSingleUIData.StartAxisY.HasValue)
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskTheStartingPointHasNotBeenSet"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                return false;
            }

            // 判断设置项是否合法
            if (!selectedSingleUIData.Rows.HasValue || !selectedSingleUIData.RowStep.HasValue || !selectedSingleUIData.Columns.HasValue || !selectedSingleUIData.ColumnStep.HasValue || selectedSingleUIData.RowStep == 0 || selectedSingleUIData.ColumnStep == 0)
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskNumberOfRowsRowIntervalNumberOfColumnsTheColumnIntervalIsNotSetCorrectly"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                return false;
            }

            // CameraZPos is required only when a Z axis is present, just as CircleCalib moves Z
            // only in that case.
            if (!selectedSingleUIData.Threshold.HasValue || (taskObj.AxisZ != null && !selectedSingleUIData.CameraZPos.HasValue))
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskThresholdOrCameraZPositionIsNotSetCorrectly"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                return false;
            }

            if (!selectedSingleUIData.IsCalib && !selectedSingleUIData.IsVerify)
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskPleaseSelectCalibrationOrValidation"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Index 2 must hold a real grid of the same shape as the ruler grid at index 1, because
        /// CircleCalib reads realPoints[i][index] for every ruler point it visits.
        /// </summary>
        public override void Do(object state)
        {
            object[] taskArgValue = state as object[];
            var taskObj = taskArgValue[0] as TaskRunState<MotionSysDataItem>;
            var rulerPoints = taskArgValue[1] as List<List<Point>>;
            var realPoints = taskArgValue[2] as List<List<Point>>;

            CircleCalib(taskObj, rulerPoints, realPoints);
        }

        /// <summary>
        /// 执行圆心对齐校准
        /// </summary>
        /// <param name="rulerPoints">直角坐标系点位</param>
        /// <param name="realPoints">校准图Mark点坐标点位</param>
        /// <exception cref="Exception"></exception>
        private void CircleCalib(TaskRunState<MotionSysDataItem> taskObj, List<List<Point>> rulerPoints, List<List<Point>> realPoints)
        {
            var cameraWrapper = taskObj.CameraWrapper;
            bool calibResult = false;
            bool verifyResult = false;

            var axisX = taskObj.AxisX;
            var axisY = taskObj.AxisY;
            var axisZ = taskObj.AxisZ;
            var selectedSingleUIData = taskObj.Extend;

            // The row and column steps go to CalibMotionAffine, and the threshold goes to every
            // alignment.
            var rowGrid = selectedSingleUIData.RowStep.Value;
            var colGrid = selectedSingleUIData.ColumnStep.Value;
            var threshold = selectedSingleUIData.Threshold.Value;


            // 计算ROI区域
            Rectangle1 rectangle1 = null;
            // Same ROI conversion as the other tasks: centre and size become top-left Y, top-left
            // X, bottom Y and right X, and the rectangle stays null when no region is drawn.
            if (taskObj.Regions != null && taskObj.Regions.Count > 0)
            {
                var rectRegion = taskObj.Regions[0].Region as ZalmeFen.Controls.ControlCanvas.Model.RectRegion;
                var topleftX = rectRegion.CenterPoint.X - rectRegion.Width / 2;
                var topleftY = rectRegion.CenterPoint.Y - rectRegion.Height / 2;
                var width = rectRegion.Width;
                var height = rectRegion.Height;

                rectangle1 = new Rectangle1(topleftY, topleftX, topleftY + height, topleftX + width);
            }

            // 移动Z到合适位置
            if (axisZ != null)
            {
                // Sets the Z velocity before the move, and the value is not restored after this
                // task.
                axisZ.Param.Velocity = 1.0;
                MortorMotion.SafeAbsoluteMove(axisZ, selectedSingleUIData.CameraZPos.Value);
                SystemCallHelper.WaitStop(axisZ);
            }

            //开启校准,移动到选定位置
            List<List<TruthTableItem>> listListTableItems = new List<List<TruthTableItem>>();
            List<Point> listRealPoints = new List<Point>();
            List<Point> listRealCalculatedPoints = new List<Point>();
            List<Point> listRulerPoints = new List<Point>();

            for (var i = 0; i < rulerPoints.Count; i++)
            {
                CheckCancel();
                List<TruthTableItem> listTableItems = new List<TruthTableItem>();
                var temp = rulerPoints[i];

                // 判断单行还是双行
                bool isForward = i % 2 == 0;
                for (var p = 0; p < temp.Count; p++)
                {
                    CheckCancel();
                    // 单行从左到右，双行从右到左
                    int index = isForward ? p : temp.Count - 1 - p;
                    // Moves to the grid point and then re-centres, so the point recorded below is
                    // the stage position after centring, not the grid point.
                    MoveAndWait(axisX, axisY, temp[index]);
                    bool aligned = SystemCallHelper.AlignCircleCenter(cameraWrapper, rectangle1, axisX, axisY, out string msg, 5, threshold);
                    if (aligned)
                    {
                        Point currentPoint = new Point(axisX.State.ActualPos, axisY.State.ActualPos);
                        // Each selected mode gets the point: IsVerify the three verification lists,
                        // IsCalib the calibration rows.
                        if (selectedSingleUIData.IsVerify)
                        {
                            // Converts the aligned ruler position into a computed real point,
                            // passing the camera Id for both Id arguments.
                            ZalsaLiaHelper.Instance.Get_real_by_ruler(cameraWrapper.Id, cameraWrapper.Id, currentPoint, out Point realCalculatedPoint);
                            // The expected real point is copied from the real grid at the same row
                            // and index.
                            listRealPoints.Add(new Point(realPoints[i][index].X, realPoints[i][index].Y));
                            listRealCalculatedPoints.Add(realCalculatedPoint);
                            listRulerPoints.Add(currentPoint);
                        }
                        if (selectedSingleUIData.IsCalib)
                        {
                            // Each calibration item pairs the grid's real point with the aligned
                            // ruler position. Odd rows are stored in reversed order, as they were
                            // visited.
                            listTableItems.Add(new TruthTableItem(0, 0, 0, 0)
                            {
                                RealX = realPoints[i][index].X,
                                RealY = realPoints[i][index].Y,
                                RulerX = currentPoint.X,
                                RulerY = currentPoint.Y
                            });
                        }
                    }
                    else
                    {
                        // The prompt runs through workerDispatcher. A result of No throws and ends
                        // the run with no calibration or verification. Any other result goes on to
                        // the next point, leaving this point out of every list.
                        MessageBoxResult resultFlag = workerDispatcher.Invoke(() => MessageBox.Show("当前位置识别圆异常,是否跳过该点", "Yes 跳过 No 流程停止", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question));
                        if (resultFlag == MessageBoxResult.OK)
                        {
                            continue;
                        }
                        else if (resultFlag == MessageBoxResult.No)
                        {
                            throw new Exception("识别失败,流程停止");
                        }
                    }
                }

                // A row is added even when every point in it was skipped, so the outer list has
                // one entry per row reached.
                listListTableItems.Add(listTableItems);
            }

            // Each selected mode runs, calibration first; a mode not selected keeps its false
            // result.
            if (selectedSingleUIData.IsCalib)
            {
                // Calibration receives the per-row items together with the row and column steps.
                calibResult = ZalsaLiaHelper.Instance.CalibMotionAffine(cameraWrapper.Id, listListTableItems, rowGrid, colGrid);
            }
            if (selectedSingleUIData.IsVerify)
            {
                // Verification receives the three flat lists and the calibration data directory
                // from UIDataManager.
                verifyResult = ZalsaLiaHelper.Instance.MotionVerify(cameraWrapper.Id, listRulerPoints, listRealPoints, listRealCalculatedPoints, UIDataManager.CalibDataDir);
            }

            // failType first lists the modes that succeeded. When both modes ran and either
            // failed, it is rebuilt from the failed ones; e.g. calibration passing and
            // verification failing gives the failure prompt with only the verification text. In a
            // single mode, a failure leaves failType empty.
            workerDispatcher.Invoke(() =>
            {
                string failType = string.Empty;
                if (calibResult)
                {
                    failType += LangGet.GetMessage("MotionCalibTaskMark");
                }
                if (verifyResult)
                {
                    failType += LangGet.GetMessage("MotionCalibTaskVerification");
                }
                if (selectedSingleUIData.IsCalib && selectedSingleUIData.IsVerify)
                {
                    if (calibResult & verifyResult)
                    {
                        MessageBox.Show(LangGet.GetMessage("MotionCalibTaskSuccess", failType), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                    }
                    else
                    {
                        failType = string.Empty;
                        if (!calibResult)
                        {
                            failType += LangGet.GetMessage("MotionCalibTaskMark");
                        }
                        if (!verifyResult)
                        {
                            failType += LangGet.GetMessage("MotionCalibTaskVerification");
                        }
                        MessageBox.Show(LangGet.GetMessage("MotionCalibTaskFailure", failType), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                    }
                }
                else if (selectedSingleUIData.IsCalib)
                {
                    if (calibResult)
                    {
                        MessageBox.Show(LangGet.GetMessage("MotionCalibTaskSuccess", failType), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                    }
                    else
                    {
                        MessageBox.Show(LangGet.GetMessage("MotionCalibTaskFailure", failType), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                    }
                }
                else if (selectedSingleUIData.IsVerify)
                {
                    if (verifyResult)
                    {
                        MessageBox.Show(LangGet.GetMessage("MotionCalibTaskSuccess", failType), "", "", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                    }
                    else
                    {
                        MessageBox.Show(LangGet.GetMessage("MotionCalibTaskFailure", failType), "", "", MessageBoxButton.OK, MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.None);
                    }
                }
            });
        }

        /// <summary>
        /// Issues both absolute moves before waiting, so X and Y travel at once, and returns only
        /// after WaitStop for both axes.
        /// </summary>
        private void MoveAndWait(IAxis axisX, IAxis axisY, Point point)
        {
            MortorMotion.SafeAbsoluteMove(axisX, point.X);
            MortorMotion.SafeAbsoluteMove(axisY, point.Y);
            SystemCallHelper.WaitStop(axisX, axisY);
        }
    }
}
