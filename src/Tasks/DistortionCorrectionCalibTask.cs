/*
 * Calibrates or verifies lens distortion from one circle-grid image taken as a single
 * software-triggered frame. Check validates the grid settings and the single rectangle, and builds
 * the expected real grid into listRealPts. It then switches the camera to trigger mode for one
 * frame and back, finds circle centres in the rectangle, and sorts them into listSortedPixelPts.
 * Do uses those lists from a prior successful Check on the same instance. It computes the lens
 * when calibration is chosen and verifies against UIDataManager.CalibDataDir when verification is
 * chosen, reporting RMS and the outcome through workerDispatcher.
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
using System.Linq;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// Calibration task that switches the camera to software trigger to take one frame. Do runs
    /// calibration, verification or both, as chosen.
    /// </summary>
    public class DistortionCorrectionCalibTask : DelegateBase
    {
        /// <summary>
        /// Expected real-world circle centres filled by Check through SortRealPts; Do pairs entry i
        /// with listSortedPixelPts[i].
        /// </summary>
        public List<Point> listRealPts;
        /// <summary>
        /// Detected circle centres as (row, column) points in sorted grid order, written only by a
        /// successful Check.
        /// </summary>
        public List<Point> listSortedPixelPts;

        public override bool Check(object state)
        {
            // The as-cast yields null for any other state type, and the next line would then throw
            // NullReferenceException.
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

            // Every grid value is later read with .Value, so none may be null, and the spacing
            // passed to SortRealPts must be non-zero.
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
            // The region's runtime type must equal RectRegion exactly, and Regions[0] is safe to
            // index only after the empty check above.
            if (taskRunState.Regions.Count > 1 || taskRunState.Regions[0].Region.GetType() != typeof(RectRegion))
            {
                MessageBox.Show("只能添加一个矩形框");
                return false;
            }



            // Replaces listRealPts before the camera is touched, using the start point, spacing,
            // grid size and the chosen axis directions.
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


            // Corners are stored as (Y, X): centre (200, 100), width 60, height 30 give x1 = 170
            // and y1 = 85, so ptsReg holds (85, 170) and (115, 230).
            var x1 = rectRegion.CenterPoint.X - rectRegion.Width / 2;
            var y1 = rectRegion.CenterPoint.Y - rectRegion.Height / 2;
            var width = rectRegion.Width;
            var height = rectRegion.Height;
            Point[] ptsReg = new Point[2];
            ptsReg[0] = new Point(y1, x1);
            ptsReg[1] = new Point(y1 + height, x1 + width);

            // Check has already required IsGrabbing, so ChangeCameraMode stops acquisition,
            // enables software trigger and restarts before MwCameraE.SnapImageByHard takes the
            // frame.
            ChangeCameraMode(camera, CameraTriggerMode.On);
            ZalmeFen.Device.Model.CameraData imageData = MwCameraE.SnapImageByHard(camera);
            var image_ptr = SystemCallHelper.GetImageHandle(imageData);
            var cam = new Camera
            {
                Ptr = image_ptr,
                Width = (int)imageData.Width,
                Height = (int)imageData.Height,
            };
            // The image handle and size are read before this switch, which leaves the camera
            // grabbing with trigger mode off.
            ChangeCameraMode(camera, CameraTriggerMode.Off);

            // The last argument follows the item's IsBigFov setting, and rows and columns come
            // back as parallel arrays of centre coordinates.
            var isFind = ZalsaLiaHelper.Instance.edge_circles_caliper(
                cam,
                cameraWrapper.Id,
                0,
                ptsReg,
                UIDataManager.CalibDataDir,
                out double[] rows,
                out double[] columns,
                 selectedSingleUIData.IsBigFov);


            #region 获取像素坐标系 坐标排序


            // Both arrays must hold exactly Rows × Columns entries, for example 5 × 5 = 25;
            // otherwise Check stops before sorting.
            if (selectedSingleUIData.Rows * selectedSingleUIData.Columns != rows.Length ||
                selectedSingleUIData.Rows * selectedSingleUIData.Columns != columns.Length)
            {
                MessageBox.Show("行列数量与输出坐标集合数量不一致");
                return false;
            }


            // Builds (row, column) points by pairing rows[i] with columns[i].
            List<Point> pixelsPts = new List<Point>();
            for (int i = 0; i < rows.Length; i++)
            {
                pixelsPts.Add(new Point(rows[i], columns[i]));
            }
            #endregion

            // Check's result is the sort result, and the sorted output becomes listSortedPixelPts
            // for Do.
            return ZalsaLiaHelper.Instance.SortPixelPts(pixelsPts, selectedSingleUIData.Rows.Value, selectedSingleUIData.Columns.Value, out listSortedPixelPts);
        }




        public override void Do(object state)
        {
            var taskRunState = state as TaskRunState<DistortionCorrectionDataItem>;
            var cameraWrapper = taskRunState.CameraWrapper;

            var selectedSingleUIData = taskRunState.Extend;

            var calibResult = false;
            // The lens is computed, and so replaced, only when calibration was chosen. The sorted
            // lists are passed unchanged, so pixel points stay in (row, column) order.
            if (selectedSingleUIData.IsCalib)
            {
                // ToArray passes both lists as arrays in the same index order, so the counts
                // checked in Check must still match; rms receives the fit error.
                calibResult = ZalsaLiaHelper.Instance
                    .calculate_lens_distort(cameraWrapper.Id, listSortedPixelPts.ToArray(), listRealPts.ToArray(), out double rms);

                // Rounds RMS to at most four decimals through a string, so 1.000049 becomes "1"
                // and then 1, and stores it on the item inside workerDispatcher.Invoke.
                workerDispatcher.Invoke(() =>
                {
                    string str = rms.ToString("0.####");
                    selectedSingleUIData.Rms = Convert.ToDouble(str);
                });
            }

            bool verifyResult = false;
            if (selectedSingleUIData.IsVerify)
            {
                // Verification runs only when it was chosen, and then even if calibration failed.
                verifyResult = ZalsaLiaHelper.Instance
                    .verify_lens_distort(cameraWrapper.Id, UIDataManager.CalibDataDir, listSortedPixelPts.ToArray(), listRealPts.ToArray());
            }

            // steps lists the steps that succeeded; when both were chosen and either failed, it is
            // rebuilt from the failures, so a failed calibration with a passed verification
            // reports calibration only.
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


        /// <summary>
        /// Stops grabbing only if it is running, so the trigger source and mode are applied while
        /// acquisition is stopped, then always restarts grabbing. The source is set to Software for
        /// both On and Off.
        /// </summary>
        public void ChangeCameraMode(MwCamera mwCamera, CameraTriggerMode mode)
        {
            if (mwCamera.IsGrabbing)
            {
                mwCamera.StopGrabbing();
            }

            mwCamera.SetTriggerSource(CameraTriggerSource.Software);
            mwCamera.SetTriggerMode(mode);
            mwCamera.StartGrabbing();
        }
    }
}
