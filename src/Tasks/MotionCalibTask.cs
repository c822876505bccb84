/*
 * Runs a grid motion calibration. Check validates the task state. Do lowers the camera on Z if
 * there is one, then walks X and Y over a rows-by-columns grid and centres a circle at each point
 * by image alignment. Each aligned axis position is paired with its ruler-converted position and
 * its nominal grid coordinate. If a point fails, the user may retry from that point, and the
 * points already collected are kept. Once the grid is complete, the pairs feed calibration,
 * verification or both, the outcome is shown on workerDispatcher, and Finish publishes a
 * completion event.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using Stylet;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class MotionCalibTask : DelegateBase
    {
        /// <summary>
        /// 开启软件左右轴是否需要触发事件
        /// </summary>
        public bool IsEnbleAxisXMoveEvent = false;

        /// <summary>
        /// 软件左右移动请求事件
        /// </summary>
        public event Action<double> AxisXMoveEvent;
        /// <summary>
        /// 大视野标定新列的首次运动
        /// </summary>
        public event Action<double, double> VeryColumsStartMoveEvent;
        /// <summary>
        /// 大视野标定同列下一点的运动
        /// </summary>
        public event Action<double,double> CloumStartMoveEvent;

        

        /// <summary>
        /// Rejects the run before any motion when the camera is absent or not grabbing, the start
        /// point (axis or real) is unset, the grid size or steps are unset or zero, the threshold or
        /// (with a Z axis) the camera height is unset, or neither calibration nor verification is
        /// selected.
        /// </summary>
        public override bool Check(object state)
        {
            // Check assumes state is a TaskRunState<MotionSysDataItem>. The tests run in the order
            // below, and only the first one that fails is reported.
            var taskObj = state as TaskRunState<MotionSysDataItem>;
            var cameraWrapper = taskObj.CameraWrapper;
            var camera = cameraWrapper.Camera;
            var selectedSingleUIData = taskObj.Extend;

            if (camera == null)
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskCameraNotStarted"),""," ");
                return false;
            }
            else if (!camera.IsGrabbing)
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskStartContinuousCollectionFirst"),""," ");
                return false;
            }
            else if(selectedSingleUIData.StartAxisX==null|| selectedSingleUIData.StartAxisY == null || selectedSingleUIData.StartRealX == null || selectedSingleUIData.StartRealY == null)
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskTheStartingPointHasNotBeenSet"), "", " ");
                return false;
            }
            else if(selectedSingleUIData.Rows==null || selectedSingleUIData.RowStep== null || 
                selectedSingleUIData.Columns==null || selectedSingleUIData.ColumnStep==null || 
                selectedSingleUIData.RowStep==0 || selectedSingleUIData.ColumnStep == 0)
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskNumberOfRowsRowIntervalNumberOfColumnsTheColumnIntervalIsNotSetCorrectly"), "", " ");
                return false;
            }
            else if(selectedSingleUIData.Threshold == null || (taskObj.AxisZ != null && selectedSingleUIData.CameraZPos == null))
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskThresholdOrCameraZPositionIsNotSetCorrectly"), "", " ");
                return false;
            }
            else if(!selectedSingleUIData.IsCalib && !selectedSingleUIData.IsVerify)
            {
                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskPleaseSelectCalibrationOrValidation"), "", " ");
                return false;
            }

            // Rows and Columns are only null-checked, so a zero count gets here. Do then aligns no
            // points in that dimension, and any selected calibration or verification still runs on
            // what was collected.
            return true;
        }

        public override void Do(object state)
        {
            var taskObj = state as TaskRunState<MotionSysDataItem>;
            var cameraWrapper = taskObj.CameraWrapper;
            var axisX = taskObj.AxisX;
            var axisY = taskObj.AxisY;
            var axisZ = taskObj.AxisZ;
            var selectedSingleUIData = taskObj.Extend;

            // These casts from nullable values rely on Check having rejected nulls. On a null they
            // throw InvalidOperationException.
            var rows = (int)selectedSingleUIData.Rows;
            var rowStep = (double)selectedSingleUIData.RowStep;
            var columns = (int)selectedSingleUIData.Columns;
            var columnStep = (double)selectedSingleUIData.ColumnStep;
            var threshold = (double)selectedSingleUIData.Threshold;
            var realStartX = (double)selectedSingleUIData.StartRealX;
            var realStartY = (double)selectedSingleUIData.StartRealY;

            //设置相机下沉
            if (axisZ != null)
            {
                // Z is set to velocity 1 before the absolute move to CameraZPos, and nothing here
                // restores that setting. The wait keeps X/Y motion and imaging from starting until
                // the camera is at height.
                axisZ.Param.Velocity = 1;
                MortorMotion.SafeAbsoluteMove(axisZ, (double)selectedSingleUIData.CameraZPos);
                SystemCallHelper.WaitStop(axisZ);
            }

            bool forceStart = true;
            // isStart skips the row move for the first row, since the axes are already at the start
            // point, and for the row a retry resumes, since the retry has moved the axes.
            bool isStart = true;
            //于起点的轴的坐标
            double axisStartX = (double)selectedSingleUIData.StartAxisX;
            // axisStartX/axisStartY are overwritten with the aligned position of each row's first
            // point. Each new row is therefore placed one rowStep in Y from that point, using its
            // X. For example, start (10, 20), rowStep 5 and a first point aligned at (10.02,
            // 19.98) send row 1 to (10.02, 24.98).
            double axisStartY = (double)selectedSingleUIData.StartAxisY;
            //每点的标定值
            double realX = 0, realY = 0;
            //每一次移动的轴的值
            List<Point> axisList = new List<Point>();
            //轴运动到每一点下对应的真实值
            List<Point> realMotionPoints = new List<Point>();
            //每一次
            List<Point> measurePoints = new List<Point>();

            // findSuc goes false when a point fails to align and ends both loops. After the loops
            // it chooses between the retry prompt and the final calculation.
            bool findSuc = true;


            //移动到起点
            if(IsEnbleAxisXMoveEvent)
            {
                // On the event path the handler performs the move and no WaitStop follows. The
                // first alignment therefore starts as soon as the handler returns.
                CloumStartMoveEvent?.Invoke(axisStartX,axisStartY);
            }
            else
            {
                // Both absolute moves are issued, then a single wait covers both axes.
                MortorMotion.SafeAbsoluteMove(axisX, axisStartX);
                MortorMotion.SafeAbsoluteMove(axisY, axisStartY);
                SystemCallHelper.WaitStop(axisX, axisY);
            }
            

            // r0/c0 are where a failed grid resumes; they start at zero and are set when a circle is
            // not found, and c0 goes back to zero once a row is complete.
            int r0=0, c0 = 0;

            // A clean pass runs this loop once. Only an accepted retry reaches continue; every
            // other path ends at the final break.
            while (true)
            {
                // Points are appended row by row, and a retry resumes exactly at the failed point.
                // The three lists therefore stay in grid order across retries.
                for (int y = r0; y < rows; y++)
                {
                    CheckCancel();
                    // A row resumed after its first point keeps the reference it already has.
                    forceStart = c0 == 0;
                    if (isStart)
                    {
                        isStart = false;
                    }
                    else
                    {
                        //当非动作左右的时候
                        if (IsEnbleAxisXMoveEvent)
                        {
                            // The row event gets an absolute target: the row reference X, and one
                            // rowStep beyond the reference Y.
                            VeryColumsStartMoveEvent?.Invoke(axisStartX, axisStartY + rowStep);
                        }
                        else
                        {
                            // X goes back to the reference column because each point in the
                            // previous row advanced X by columnStep.
                            MortorMotion.SafeAbsoluteMove(axisX, axisStartX);
                            MortorMotion.SafeAbsoluteMove(axisY, axisStartY + rowStep);
                            SystemCallHelper.WaitStop(axisX, axisY);
                        }
                    }
                    // After a retry the resumed row starts at column c0; later rows start at zero.
                    for (int x = c0; x < columns; x++)
                    {
                        CheckCancel();
                        // The first point of a row is aligned where the row move left the axes.
                        // Each later point is one relative columnStep in X from where the previous
                        // alignment left them, so alignment corrections carry forward along the
                        // row.
                        if (!forceStart)
                        {
                            if (IsEnbleAxisXMoveEvent)
                            {
                                // AxisXMoveEvent receives a relative distance, not an absolute
                                // target.
                                AxisXMoveEvent?.Invoke(columnStep);
                            }
                            else
                            {
                                MortorMotion.SafeRelativeMove(axisX, columnStep);
                                SystemCallHelper.WaitStop(axisX);
                            }
                            
                        }
                        Rectangle1 rect = null;
                        // Only the first region is used, and it is read as a rectangle. Its centre
                        // and size become corners passed row-first: centre (100, 50), width 40 and
                        // height 20 give Rectangle1(40, 80, 60, 120). With no region, rect stays
                        // null.
                        if (taskObj.Regions != null && taskObj.Regions.Count > 0)
                        {
                            var region = taskObj.Regions[0].Region as ZalmeFen.Controls.ControlCanvas.Model.RectRegion;
                            double xx = region.CenterPoint.X - region.Width / 2;
                            double yy = region.CenterPoint.Y - region.Height / 2;
                            double width = region.Width;
                            double height = region.Height;
                            rect = new Rectangle1(yy, xx, yy + height, xx + width);

                        }
                        bool correctRes = SystemCallHelper.AlignCircleCenter(cameraWrapper, rect, axisX, axisY, out string errMsg, 5, threshold);
                        if (correctRes)
                        {
                            // After a successful alignment, the axes' actual positions are taken
                            // as the point. The three lists grow together, one entry per aligned
                            // point: the axis position, its conversion through the ruler
                            // calibration of calibId, and the nominal grid coordinate.
                            var axisPointX = axisX.State.ActualPos;
                            var axisPointY = axisY.State.ActualPos;

                            var axisPoint = new Point(axisPointX, axisPointY);
                            Point realPoint;
                            // The user-defined id is used when UseUserDefineCameraId is set,
                            // otherwise the camera wrapper's id. Calibration and verification
                            // below make the same choice.
                            var calibId = selectedSingleUIData.UseUserDefineCameraId ? selectedSingleUIData.UserDefineCameraId : cameraWrapper.Id;
                            ZalsaLiaHelper.Instance.Get_real_by_ruler(calibId, calibId, axisPoint, out realPoint);
                            realMotionPoints.Add(realPoint);
                            axisList.Add(axisPoint);
                            //计算每点的真实值
                            realX = realStartX + x * columnStep;
                            realY = realStartY + y * rowStep;
                            var realPoint2 = new Point(realX, realY);
                            measurePoints.Add(realPoint2);
                            if (forceStart)
                            {
                                // Only a row's first aligned point sets the reference. Clearing
                                // forceStart makes the following points step in X.
                                axisStartX = axisX.State.ActualPos;
                                axisStartY = axisY.State.ActualPos;
                                forceStart = false;
                            }
                        }
                        else//对 图形提取失败的地方进行下一次任务的起始处理
                        {
                            // Nothing was added for the failed point, so the lists end at the
                            // previous point and a retry aligns this same column again.
                            r0 = y;
                            c0 = x;
                            findSuc = false;
                            break;
                        }
                    }
                    if (!findSuc)
                    {
                        break;
                    }
                    c0 = 0;
                }
                if (!findSuc)
                {
                    bool needTryAgain = false;
                    using AutoResetEvent _waitResetEvent = new AutoResetEvent(false);
                    // The prompt runs through workerDispatcher. The event is set in both branches
                    // only after needTryAgain is written, so needTryAgain is read only once the
                    // answer is known.
                    _waitResetEvent.Reset();
                    workerDispatcher.Invoke(() =>
                    {
                        var result = MessageBox.Show(LangGet.GetMessage("MotionCalibTaskCenterNotFoundRetry"), "", " ", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);
                        if (result == System.Windows.MessageBoxResult.OK)
                        {
                            needTryAgain = true;
                            _waitResetEvent.Set();

                        }
                        else
                        {
                            needTryAgain = false;
                            _waitResetEvent.Set();
                        }
                    });
                    if (!_waitResetEvent.WaitOne())
                    {
                        break;
                    }
                    if (needTryAgain)
                    {
                        // OK restarts the loop from r0/c0; Cancel drops to the final break without
                        // calibrating or verifying. The axes first go back to the row's last aligned
                        // point (the column step follows), else to the start point or one row step
                        // on from the last row's reference.
                        findSuc = true;
                        isStart = true;
                        // Example: row 2 fails at column 0 after row 1's reference was set at
                        // (10.02, 24.98) with rowStep 5, so the axes resume at (10.02, 29.98). A
                        // failure at column 3 resumes at the column-2 aligned point instead.
                        var resume = c0 > 0 ? axisList[axisList.Count - 1] : new Point(axisStartX, axisStartY + (r0 > 0 ? rowStep : 0));
                        if (IsEnbleAxisXMoveEvent)
                        {
                            CloumStartMoveEvent?.Invoke(resume.X, resume.Y);
                        }
                        else
                        {
                            MortorMotion.SafeAbsoluteMove(axisX, resume.X);
                            MortorMotion.SafeAbsoluteMove(axisY, resume.Y);
                            SystemCallHelper.WaitStop(axisX, axisY);
                        }
                        continue;
                    }
                }
                else
                {
                    #region 计算
                    // Calibration receives the axis positions and nominal points, with the grid
                    // shape and steps, plus UIDataManager.CalibDataDir. Verification also receives
                    // the ruler-converted positions. Either result stays false when its option is
                    // unchecked.
                    bool resMaritex = false;
                    if (selectedSingleUIData.IsCalib)
                    {
                        //执行矫正
                        resMaritex = ZalsaLiaHelper.Instance.RulerToRealMaritex(selectedSingleUIData.UseUserDefineCameraId ? selectedSingleUIData.UserDefineCameraId : cameraWrapper.Id, axisList, measurePoints, rows, columns, rowStep, columnStep, UIDataManager.CalibDataDir);
                    }
                    bool resVerify = false;
                    if (selectedSingleUIData.IsVerify)
                    {

                        //执行验证
                        resVerify = ZalsaLiaHelper.Instance.MotionVerify(selectedSingleUIData.UseUserDefineCameraId ? selectedSingleUIData.UserDefineCameraId : cameraWrapper.Id, axisList, measurePoints, realMotionPoints, UIDataManager.CalibDataDir);
                    }

                    // The result properties receive the same list instances that were filled
                    // above.
                    selectedSingleUIData.ResultAxisPoints = axisList;
                    selectedSingleUIData.ResultRealPoints = measurePoints;
                    #endregion

                    #region 提示标定结果
                    workerDispatcher.Invoke(() =>
                    {
                        // msg first names the parts that succeeded. If both were requested and
                        // either failed, it is rebuilt at the failure branch to name the failed
                        // parts instead.
                        string msg = string.Empty;
                        if (resMaritex)
                        {
                            msg += LangGet.GetMessage("MotionCalibTaskMark");
                        }
                        if (resVerify)
                        {
                            msg += LangGet.GetMessage("MotionCalibTaskVerification");

                        }

                        // The message depends on what was selected. With both selected, success
                        // needs both results to be true.
                        if (selectedSingleUIData.IsCalib && selectedSingleUIData.IsVerify)
                        {
                            if (resMaritex && resVerify)
                            {
                                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskSuccess", msg), "", " ");
                            }
                            else
                            {
                                msg = string.Empty;
                                if (!resMaritex)
                                {
                                    msg += LangGet.GetMessage("MotionCalibTaskMark");
                                }
                                if (!resVerify)
                                {
                                    msg += LangGet.GetMessage("MotionCalibTaskVerification");
                                }
                                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskFailure", msg), "", " ");
                            }
                        }
                        else if (selectedSingleUIData.IsCalib)
                        {
                            if (resMaritex)
                            {
                                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskSuccess", msg), "", " ");
                            }
                            else
                            {
                                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskFailure", msg), "", " ");
                            }
                        }
                        else if (selectedSingleUIData.IsVerify)
                        {
                            if (resVerify)
                            {
                                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskSuccess", msg), "", "");
                            }
                            else
                            {
                                MessageBox.Show(LangGet.GetMessage("MotionCalibTaskFailure", msg), "", "");
                            }
                        }
                    });

                    #endregion
                }


                break;
            }

        }
        /// <summary>
        /// 处理结束
        /// </summary>
        public override void Finish()
        {
            // The base Finish runs first. A MotionCalibFinishEventArgs is then published through
            // the Stylet event aggregator resolved from IoC.
            base.Finish();
            IEventAggregator events = IoC.Get<IEventAggregator>();
            events.Publish(new MotionCalibFinishEventArgs());
        }

    }

}
