/*
 * Calibrates lens distortion from one circle-grid image taken while the camera keeps grabbing
 * continuously. Check validates the grid settings and the single rectangle, and builds the
 * expected real grid into listRealPts. It then finds circle centres inside the rectangle and sorts
 * them into listSortedPixelPts; Check returns whether that sort succeeded. Do reads both lists, so
 * it needs a successful Check on the same instance first. When calibration is chosen, Do sets the
 * lens type, computes the lens, saves on success, and reports RMS and the outcome through
 * workerDispatcher.
 */
using ZallavoControl.Controls;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.Device;
using ZalmeFen.Device.Model;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections.Generic;
using MWCalibDataStruct;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class DistortionCorrectionCalibMTTask: DelegateBase
    {
        /// <summary>
        /// Expected real-world circle centres, written by Check through SortRealPts and read by Do
        /// at the same index as listSortedPixelPts.
        /// </summary>
        public List<Point> listRealPts;
        /// <summary>
        /// Detected circle centres as (row, column) points in the order SortPixelPts returns them,
        /// so entry i pairs with listRealPts[i]; only Check fills it.
        /// </summary>
        public List<Point> listSortedPixelPts;


        public bool IsEnableDistortion { get; set; }

        public override bool Check(object state)
        {
            // state must be a TaskRunState<DistortionCorrectionDataItem>; with any other type the
            // as-cast gives null and the next line throws NullReferenceException.
            var taskRunState = state as TaskRunState<DistortionCorrectionDataItem>;
            var cameraWrapper = taskRunState.CameraWrapper;
            var camera = cameraWrapper.Camera;
            var selectedSingleUIData = taskRunState.Extend;

            if (camera == null)
            {
                MessageBox.Show("相机未启动");
                return false;
            }
            if (!camera.IsGrabbing)
            {
                MessageBox.Show("先开启连续采集");
                return false;
            }
            // Step is the grid spacing, so it must be set and non-zero; every value here is later
            // read with .Value, so none may be null.
            if (selectedSingleUIData.Rows == null || selectedSingleUIData.Columns == null || selectedSingleUIData.Step == null || selectedSingleUIData.Step == 0
                || selectedSingleUIData.StartRealX == null || selectedSingleUIData.StartRealY == null)
            {
                MessageBox.Show("行数 列数 圆间隔 起始坐标 没有设置正确");
                return false;
            }

            if (!selectedSingleUIData.IsCalib && !selectedSingleUIData.IsVerify)
            {
                MessageBox.Show("请选择需要标定或者验证");
                return false;
            }

            if (taskRunState.Regions.Count == 0)
            {
                MessageBox.Show("请添加矩形框");
                return false;
            }
            // The runtime type must be exactly RectRegion, so a type derived from it fails this
            // test; Regions[0] is read only after the empty check above.
            if (taskRunState.Regions.Count > 1 || taskRunState.Regions[0].Region.GetType() != typeof(RectRegion))
            {
                MessageBox.Show("只能添加一个矩形框");
                return false;
            }

            // Builds listRealPts from the start point, spacing, grid size and both axis directions
            // before any image is taken, so the list is replaced even if a later step fails.
            ZalsaLiaHelper.Instance.SortRealPts(
                selectedSingleUIData.StartRealX.Value,
                selectedSingleUIData.StartRealY.Value,
                selectedSingleUIData.Step.Value,
                selectedSingleUIData.Rows.Value,
                selectedSingleUIData.Columns.Value,
                out listRealPts,
                selectedSingleUIData.XPositiveDir,
                selectedSingleUIData.YPositiveDir);



            var rectRegion = (taskRunState.Regions[0].Region as RectRegion);


            // Converts the centre-based rectangle into top-left and bottom-right corners stored as
            // (Y, X): centre (100, 50), width 40, height 20 give x1 = 80 and y1 = 40, so ptsReg
            // holds (40, 80) and (60, 120).
            var x1 = rectRegion.CenterPoint.X - rectRegion.Width / 2;
            var y1 = rectRegion.CenterPoint.Y - rectRegion.Height / 2;
            var width = rectRegion.Width;
            var height = rectRegion.Height;
            Point[] ptsReg = new Point[2];
            ptsReg[0] = new Point(y1, x1);
            ptsReg[1] = new Point(y1 + height, x1 + width);




            // Takes one frame from the running acquisition with 2000 as the SnapImage argument,
            // then wraps its handle and size as a Camera for the circle search.
            ZalmeFen.Device.Model.CameraData imageData = camera.SnapImage(2000);
            var image_ptr = SystemCallHelper.GetImageHandle(imageData);
            var cam = new Camera
            {
                Ptr = image_ptr,
                Width = (int)imageData.Width,
                Height = (int)imageData.Height,
            };
            // Finds circle centres inside ptsReg and returns their rows and columns as parallel
            // arrays; the last argument is fixed to false here, while
            // DistortionCorrectionCalibTask passes IsBigFov.
            var isFind = ZalsaLiaHelper.Instance.edge_circles_caliper(
                cam,
                cameraWrapper.Id,
                0,
                ptsReg,
                UIDataManager.CalibDataDir,
                out double[] rows,
                out double[] columns,
                false);


            #region 获取像素坐标系 坐标排序


            // Detection must find exactly Rows × Columns circles in both arrays, for example 7 × 9
            // = 63; any other count ends Check before sorting.
            if (selectedSingleUIData.Rows * selectedSingleUIData.Columns != rows.Length ||
                selectedSingleUIData.Rows * selectedSingleUIData.Columns != columns.Length)
            {
                MessageBox.Show("行列数量与输出坐标集合数量不一致");
                return false;
            }


            // Pairs rows[i] with columns[i] as (row, column) points, the same axis order used for
            // ptsReg.
            List<Point> pixelsPts = new List<Point>();
            for (int i = 0; i < rows.Length; i++)
            {
                pixelsPts.Add(new Point(rows[i], columns[i]));
            }
            #endregion

            // Check passes only if sorting succeeds, and the sorted output becomes
            // listSortedPixelPts for Do.
            return ZalsaLiaHelper.Instance.SortPixelPts(pixelsPts, selectedSingleUIData.Rows.Value, selectedSingleUIData.Columns.Value, out listSortedPixelPts);
        }

        public override void Do(object state)
        {
            var taskRunState = state as TaskRunState<DistortionCorrectionDataItem>;
            var cameraWrapper = taskRunState.CameraWrapper;

            var selectedSingleUIData = taskRunState.Extend;

            var calibResult = false;


            // Both arrays take their length from listSortedPixelPts, and the loop reads
            // listRealPts with the same i, so the real list needs at least that many entries.
            // Pixel points are swapped to (column, row), so Point(120, 40) becomes MwPoint(40,
            // 120), while real points keep (X, Y).
            var sortedMwPoint = new MwPoint[listSortedPixelPts.Count];
            var realMwPoint = new MwPoint[listSortedPixelPts.Count];
            for (int i = 0; i < listSortedPixelPts.Count; i++)
            {
                sortedMwPoint[i] = new MwPoint(listSortedPixelPts[i].Y, listSortedPixelPts[i].X);
                realMwPoint[i] = new MwPoint(listRealPts[i].X, listRealPts[i].Y);
            }

            // The lens is computed, and so replaced, only when calibration was chosen.
            if (selectedSingleUIData.IsCalib)
            {
                // Sets the lens model from DistortionType before the calculation; int.Parse throws
                // FormatException if that text is not an integer.
                MWCalib.Manager.CalibManager.Instance.SetCamLens(cameraWrapper.Id, int.Parse(taskRunState.Extend.DistortionType));
                calibResult = ZalsaLiaHelper.Instance
                    .Calculatelens(cameraWrapper.Id, sortedMwPoint, realMwPoint, out double rms);
                // Calibration data is saved only when the calculation succeeded, so a failed one
                // leaves the saved calibration as it was.
                if (calibResult)
                {
                    ZalsaLiaHelper.Instance.SaveCalibData();
                }

                // Rounds RMS to at most four decimals through a string, so 0.123456 becomes
                // "0.1235" and then 0.1235, and stores it on the item inside
                // workerDispatcher.Invoke.
                workerDispatcher.Invoke(() =>
                {
                    string str = rms.ToString("0.####");
                    selectedSingleUIData.Rms = Convert.ToDouble(str);
                });
            }

            bool verifyResult = false;

            // steps first names the steps that succeeded; when both were chosen and either failed,
            // it is rebuilt from the failed ones only. A single chosen step that fails shows fixed
            // text instead.
            workerDispatcher.Invoke(() =>
            {
                string steps = string.Empty;
                if (calibResult)
                {
                    steps += "标定";
                }
                if (verifyResult)
                {
                    steps += "验证";
                }

                if (selectedSingleUIData.IsCalib && selectedSingleUIData.IsVerify)
                {
                    if (calibResult && verifyResult)
                    {
                        MessageBox.Show($"{steps}成功");

                    }
                    else
                    {
                        steps = string.Empty;
                        if (!calibResult)
                        {
                            steps += "标定";
                        }
                        if (!verifyResult)
                        {
                            steps += "验证";
                        }
                        MessageBox.Show($"{steps}失败");
                    }
                }
                else if (selectedSingleUIData.IsCalib)
                {
                    if (calibResult)
                    {
                        MessageBox.Show($"{steps}成功");

                    }
                    else
                    {
                        MessageBox.Show("标定失败");
                    }
                }
                else if (selectedSingleUIData.IsVerify)
                {
                    if (verifyResult)
                    {
                        MessageBox.Show($"{steps}成功");

                    }
                    else
                    {
                        MessageBox.Show("验证失败");
                    }
                }
            });

        }
    }
}
