/*
 * Finds the row and column counts of a circle grid inside one drawn rectangle. Check validates the
 * camera, the region and Step. It then also grabs a hardware-triggered frame, runs
 * edge_circles_caliper over the rectangle and stores the found pixel points in listSortedPixelPts.
 * Do passes those points and Step to CalculateRowColByPixPts and, on success, writes Rows and
 * Columns on the dispatcher thread. ChangeCameraMode switches the trigger mode around the snap.
 */
using ZallavoControl.Controls;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System.Collections.Generic;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class DistoritionAutoGetRowColTask : DelegateBase
    {
        /// <summary>
        /// Filled by Check and read by Do, so Check must run on the same instance before Do;
        /// otherwise Do sees null or points from an earlier run.
        /// </summary>
        public List<Point> listSortedPixelPts;
        public override bool Check(object state)
        {
            var taskRunState = state as TaskRunState<DistortionCorrectionDataItem>;
            var wrapper = taskRunState.CameraWrapper;
            var camera = wrapper.Camera;
            var selectedSingleUIData = taskRunState.Extend;
            if (camera == null)
            {
                MessageBox.Show("相机未启动", "", "提示");
                return false;
            }
            if (taskRunState.Regions.Count == 0)
            {
                MessageBox.Show("请添加矩形框", "", "提示");
                return false;
            }
            // The region list must hold exactly one RectRegion. GetType is compared exactly, so a
            // subclass of RectRegion is refused.
            if (taskRunState.Regions.Count > 1 || taskRunState.Regions[0].Region.GetType() != typeof(RectRegion))
            {
                MessageBox.Show("只能添加一个矩形框", "", "提示");
                return false;
            }
            // Step must be set and nonzero because it is passed to CalculateRowColByPixPts;
            // negative values pass this check.
            if (selectedSingleUIData.Step == null || selectedSingleUIData.Step.Value == 0)
            {
                MessageBox.Show("圆间距不能为0", "", "提示");
                return false;
            }
            var shapeRect = taskRunState.Regions[0].Region as RectRegion;
            var x = shapeRect.CenterPoint.X - shapeRect.Width / 2;
            var y = shapeRect.CenterPoint.Y - shapeRect.Height / 2;
            var width = shapeRect.Width;
            var height = shapeRect.Height;
            // The corners are built row first, as Point(y, x). With centre (200, 100), width 60
            // and height 40 they are (80, 170) and (120, 230).
            Point[] pts = new Point[2] { new Point(y, x), new Point(y + height, x + width) };
            // The frame is taken with the camera in triggered mode on Line1 through
            // SnapImageByHard. The trigger is switched back off before the circle search.
            ChangeCameraMode(camera, Device.CameraTriggerMode.On);
            var cameraData = MwCameraE.SnapImageByHard(camera);
            var ptr = SystemCallHelper.GetImageHandle(cameraData);
            SemiconductorVisionAlgorithm.SemiParams.Camera cam = new SemiconductorVisionAlgorithm.SemiParams.Camera()
            {
                Ptr = ptr,
                Width = (int)cameraData.Width,
                Height = (int)cameraData.Height
            };
            ChangeCameraMode(camera, Device.CameraTriggerMode.Off);
            // edge_circles_caliper returns parallel column and row arrays. The loop runs over
            // dataPixelCol's length, reads dataPixelRow at the same index, and builds Point(col,
            // row), the reverse of the corner order above.
            ZalsaLiaHelper.Instance.edge_circles_caliper(cam, wrapper.Id, 0, pts, UIDataManager.CalibDataDir, out double[] dataPixelCol, out double[] dataPixelRow, false);
            listSortedPixelPts = new List<Point>();
            for (var i = 0; i < dataPixelCol.Length; i++)
            {
                listSortedPixelPts.Add(new Point(dataPixelCol[i], dataPixelRow[i]));
            }
            // Check returns true once the points are stored, even when the list is empty.
            return true;
        }
        public override void Do(object state)
        {
            int colsSearch;
            int rowsSearch;
            var taskRunState = state as TaskRunState<DistortionCorrectionDataItem>;
            ZalmeFen.ManagerService.MwCameraExtend wrapper = taskRunState.CameraWrapper;
            DistortionCorrectionDataItem selectedSingleUIData = taskRunState.Extend;
            // Rows and columns come back through out parameters; the UI item changes only on
            // success.
            bool calculateResult = ZalsaLiaHelper.Instance.CalculateRowColByPixPts(wrapper.Id, listSortedPixelPts, selectedSingleUIData.Step.Value, out rowsSearch, out colsSearch);
            workerDispatcher.Invoke(() =>
            {
                if (calculateResult)
                {
                    selectedSingleUIData.Columns = colsSearch;
                    selectedSingleUIData.Rows = rowsSearch;
                    MessageBox.Show("自动获取行列数成功", "", "提示");
                }
                else
                {
                    MessageBox.Show("自动获取行列数失败", "", "提示");
                }
            });
        }
        /// <summary>
        /// Grabbing is stopped before the trigger source and mode change and is always restarted
        /// afterwards, so the camera ends up grabbing even if it was idle before.
        /// </summary>
        public void ChangeCameraMode(MwCamera mwCamera, CameraTriggerMode mode)
        {
            if (mwCamera.IsGrabbing)
            {
                mwCamera.StopGrabbing();
            }
            mwCamera.SetTriggerSource(CameraTriggerSource.Line1);
            mwCamera.SetTriggerMode(mode);
            mwCamera.StartGrabbing();
        }
    }
}
