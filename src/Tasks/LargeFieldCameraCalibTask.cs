/*
 * Computes the relation matrix between two cameras from up to five paired calibration points, then
 * measures the residual error of that fit. Check confirms that point 1 is set in both Datas
 * entries before Do runs. Do filters the five point slots by one rule into three lists: the raw
 * small-field positions, the same positions mapped through the small camera's ruler calibration,
 * and the Datas[0] positions, optionally with X and Y swapped. The mapped list and the Datas[0]
 * list go to CalibRelationCamera, and its matrix is stored on success. Verification then runs
 * whether or not the fit succeeded, and its distances are stored only when it reports success.
 */
using ZallavoControl.Language;
using ZallavoFramework.Core;
using ZallavoFramework.Core.Common;
using ZalmeFen.Controls.ControlCanvas;
using ZalmeFen.Controls.SystemCalib.CalibData;
using ZalmeFen.Device;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;
using System.Collections.Generic;
using System.Windows;
using static ZalmeFen.Controls.SystemCalib.LargeFieldCameraCalibViewModel;
using MessageBox = ZallavoControl.Controls.MessageBox;
using Point = SemiconductorVisionAlgorithm.SemiParams.Point;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    /// <summary>
    /// The state passed to Check and Do is cast to TaskRunState&lt;LargeFieldCameraObj&gt;, and
    /// both methods read the same Extend.Data.
    /// </summary>
    public class LargeFieldCameraCalibTask : DelegateBase
    {
        public LargeFieldCameraCalibTask() { }


        /// <summary>
        /// Only point 1 is required here, and points 2 to 5 are optional. A coordinate of exactly 0
        /// passes this check, but Do drops that slot, so Do can still run with fewer pairs than the
        /// user entered.
        /// </summary>
        public override bool Check(object state)
        {
            var task = state as TaskRunState<LargeFieldCameraObj>;
            var data = task.Extend.Data;
            // Datas[1] is the entry Do reads as smallCamera. It is checked first, so if both
            // entries are empty only its message appears.
            if (!data.Datas[1].Point1X.HasValue || !data.Datas[1].Point1Y.HasValue)
            {
                MessageBox.Show(LangGet.GetMessage("LargeFieldCameraCalibTaskPoint1IsEmpty"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            if (!data.Datas[0].Point1X.HasValue || !data.Datas[0].Point1Y.HasValue)
            {
                MessageBox.Show(LangGet.GetMessage("LargeFieldCameraCalibTaskWide-angleCameraPoint1CoordinateIsEmpty"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every message box is raised through workerDispatcher.Invoke, which runs the call
        /// synchronously on the dispatcher's thread, so verification starts only after the
        /// fit-result message call has returned.
        /// </summary>
        public override void Do(object state)
        {
            // This list is filled only by the verification call through ref. If verification fails
            // it stays null, and CaculateValue is then left unchanged.
            List<double> dists = null;
            var task = state as TaskRunState<LargeFieldCameraObj>;
            var camera = task.CameraWrapper;
            var data = task.Extend.Data;
            var axisX = task.AxisX;
            var axisY = task.AxisY;
            var axisZ = task.AxisZ;
            LargeFieldDataItem smallCamera = data.Datas[1];
            string regId = task.Extend.SmallCameraId;

            // Small-field points in stage coordinates, kept for the error check; a point counts
            // only when both cameras' X and Y are non-null and non-zero, so a real coordinate of
            // exactly 0 is dropped.
            List<Point> camera0objs = new List<Point>();

            // The same filter as the paired lists below, so entry i here pairs with entry i of
            // camera1coords in the error check.
            if (data.Datas[1].Point1X != null && data.Datas[1].Point1X != 0 && data.Datas[1].Point1Y != null && data.Datas[1].Point1Y != 0
                && data.Datas[0].Point1X != null && data.Datas[0].Point1Y != null && data.Datas[0].Point1X != 0 && data.Datas[0].Point1Y != 0)
                camera0objs.Add(new Point((double)data.Datas[1].Point1X, (double)data.Datas[1].Point1Y));

            // Slots 2 to 5 use the same rule. For example, if Datas[0] point 2 has X = 0, slot 2
            // is skipped here and in the matching block below, so with the other four slots set
            // every list holds 4 points in slot order.
            if (data.Datas[1].Point2X != null && data.Datas[1].Point2X != 0 && data.Datas[1].Point2Y != null && data.Datas[1].Point2Y != 0
                && data.Datas[0].Point2X != null && data.Datas[0].Point2Y != null && data.Datas[0].Point2X != 0 && data.Datas[0].Point2Y != 0)
                camera0objs.Add(new Point((double)data.Datas[1].Point2X, (double)data.Datas[1].Point2Y));

            if (data.Datas[1].Point3X != null && data.Datas[1].Point3X != 0 && data.Datas[1].Point3Y != null && data.Datas[1].Point3Y != 0
                && data.Datas[0].Point3X != null && data.Datas[0].Point3Y != null && data.Datas[0].Point3X != 0 && data.Datas[0].Point3Y != 0)
                camera0objs.Add(new Point((double)data.Datas[1].Point3X, (double)data.Datas[1].Point3Y));

            if (data.Datas[1].Point4X != null && data.Datas[1].Point4X != 0 && data.Datas[1].Point4Y != null && data.Datas[1].Point4Y != 0
                && data.Datas[0].Point4X != null && data.Datas[0].Point4Y != null && data.Datas[0].Point4X != 0 && data.Datas[0].Point4Y != 0)
                camera0objs.Add(new Point((double)data.Datas[1].Point4X, (double)data.Datas[1].Point4Y));

            if (data.Datas[1].Point5X != null && data.Datas[1].Point5X != 0 && data.Datas[1].Point5Y != null && data.Datas[1].Point5Y != 0
                && data.Datas[0].Point5X != null && data.Datas[0].Point5Y != null && data.Datas[0].Point5X != 0 && data.Datas[0].Point5Y != 0)
                camera0objs.Add(new Point((double)data.Datas[1].Point5X, (double)data.Datas[1].Point5Y));

            // Each slot that passes the filter adds exactly one entry to both lists, so index i in
            // one pairs with index i in the other, as CalibRelationCamera expects.
            List<Point> camera0coords = new List<Point>();
            List<Point> camera1coords = new List<Point>();

            if (smallCamera.Point1X != null && smallCamera.Point1X != 0 && smallCamera.Point1Y != null && smallCamera.Point1Y != 0
                && data.Datas[0].Point1X != null && data.Datas[0].Point1Y != null && data.Datas[0].Point1X != 0 && data.Datas[0].Point1Y != 0)
            {
                var point = new Point((double)smallCamera.Point1X, (double)smallCamera.Point1Y);
                Point realPt;
                // This converts the small-field point with the ruler calibration held under
                // Datas[1].Id and SmallCameraId. Only realPt is used, and it is what enters the
                // fit, while camera0objs keeps the unconverted point.
                ZalsaLiaHelper.Instance.Get_real_by_ruler(task.Extend.Data.Datas[1].Id, task.Extend.SmallCameraId, point, out realPt);
                camera0coords.Add(realPt);
                //X和Y是相反的情况
                if (data.IsXYNeedConvert)
                {
                    // For example, with IsXYNeedConvert set, a Datas[0] point (10, 20) is stored
                    // as (20, 10). The swap touches only this list, not the small-camera points.
                    camera1coords.Add(new Point((double)data.Datas[0].Point1Y, (double)data.Datas[0].Point1X));
                }
                else
                {
                    camera1coords.Add(new Point((double)data.Datas[0].Point1X, (double)data.Datas[0].Point1Y));
                }
            }

            if (smallCamera.Point2X != null && smallCamera.Point2X != 0 && smallCamera.Point2Y != null && smallCamera.Point2Y != 0
                && data.Datas[0].Point2X != null && data.Datas[0].Point2Y != null && data.Datas[0].Point2X != 0 && data.Datas[0].Point2Y != 0)
            {
                var point = new Point((double)smallCamera.Point2X, (double)smallCamera.Point2Y);
                Point realPt;
                ZalsaLiaHelper.Instance.Get_real_by_ruler(task.Extend.Data.Datas[1].Id, task.Extend.SmallCameraId, point, out realPt);
                camera0coords.Add(realPt);
                //X和Y是相反的情况
                if (data.IsXYNeedConvert)
                {
                    camera1coords.Add(new Point((double)data.Datas[0].Point2Y, (double)data.Datas[0].Point2X));
                }
                else
                {
                    camera1coords.Add(new Point((double)data.Datas[0].Point2X, (double)data.Datas[0].Point2Y));
                }
            }

            if (smallCamera.Point3X != null && smallCamera.Point3X != 0 && smallCamera.Point3Y != null && smallCamera.Point3Y != 0
                && data.Datas[0].Point3X != null && data.Datas[0].Point3Y != null && data.Datas[0].Point3X != 0 && data.Datas[0].Point3Y != 0)
            {

                var point = new Point((double)smallCamera.Point3X, (double)smallCamera.Point3Y);
                Point realPt;
                ZalsaLiaHelper.Instance.Get_real_by_ruler(task.Extend.Data.Datas[1].Id, task.Extend.SmallCameraId, point, out realPt);
                camera0coords.Add(realPt);
                //X和Y是相反的情况
                if (data.IsXYNeedConvert)
                {
                    camera1coords.Add(new Point((double)data.Datas[0].Point3Y, (double)data.Datas[0].Point3X));
                }
                else
                {
                    camera1coords.Add(new Point((double)data.Datas[0].Point3X, (double)data.Datas[0].Point3Y));
                }

            }

            if (smallCamera.Point4X != null && smallCamera.Point4X != 0 && smallCamera.Point4Y != null && smallCamera.Point4Y != 0
                && data.Datas[0].Point4X != null && data.Datas[0].Point4Y != null && data.Datas[0].Point4X != 0 && data.Datas[0].Point4Y != 0)
            {
                var point = new Point((double)smallCamera.Point4X, (double)smallCamera.Point4Y);
                Point realPt;
                ZalsaLiaHelper.Instance.Get_real_by_ruler(task.Extend.Data.Datas[1].Id, task.Extend.SmallCameraId, point, out realPt);
                camera0coords.Add(realPt);
                //X和Y是相反的情况
                if (data.IsXYNeedConvert)
                {
                    camera1coords.Add(new Point((double)data.Datas[0].Point4Y, (double)data.Datas[0].Point4X));
                }
                else
                {
                    camera1coords.Add(new Point((double)data.Datas[0].Point4X, (double)data.Datas[0].Point4Y));
                }
            }

            if (smallCamera.Point5X != null && smallCamera.Point5X != 0 && smallCamera.Point5Y != null && smallCamera.Point5Y != 0
                && data.Datas[0].Point5X != null && data.Datas[0].Point5Y != null && data.Datas[0].Point5X != 0 && data.Datas[0].Point5Y != 0)
            {
                var point = new Point((double)smallCamera.Point5X, (double)smallCamera.Point5Y);
                Point realPt;
                ZalsaLiaHelper.Instance.Get_real_by_ruler(task.Extend.Data.Datas[1].Id, task.Extend.SmallCameraId, point, out realPt);
                camera0coords.Add(realPt);
                //X和Y是相反的情况
                if (data.IsXYNeedConvert)
                {
                    camera1coords.Add(new Point((double)data.Datas[0].Point5Y, (double)data.Datas[0].Point5X));
                }
                else
                {
                    camera1coords.Add(new Point((double)data.Datas[0].Point5X, (double)data.Datas[0].Point5Y));
                }
            }

            // This solves the relation between the ruler-mapped small-camera points and the
            // Datas[0] points, in matching order, for the calibration identified by Datas[0].Id
            // and given UIDataManager.CalibDataDir. m is read only when the call returns true.
            bool calibSuccess = ZalsaLiaHelper.Instance.CalibRelationCamera(task.Extend.Data.Datas[0].Id, camera0coords, camera1coords,
                UIDataManager.CalibDataDir, out double[] m);

            // On failure RelationMatrix keeps its previous value, and the verification below still
            // runs.
            if (calibSuccess)
            {
                //标定系数写入参数值
                task.Extend.Data.RelationMatrix = m;
                workerDispatcher.Invoke(() => MessageBox.Show(LangGet.GetMessage("LargeFieldCameraCalibTaskSuccessfulCalculation"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk));
            }
            else
            {
                workerDispatcher.Invoke(() => MessageBox.Show(LangGet.GetMessage("LargeFieldCameraCalibTaskCalculationFailure"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk));
            }
            // Verification takes the possibly swapped Datas[0] points and the raw small-field
            // points. Their entries line up by index because both lists use the same slot filter.
            bool calibErrsVerified = CalibManager.Instance.verify_calibErrs_in_wideAngle_and_smallfov(task.Extend.Data.Datas[0].Id,
                            task.Extend.Data.Datas[1].Id, task.Extend.SmallCameraId, camera1coords, camera0objs, ref dists);
            if (calibErrsVerified)
            {
                // CaculateValue is replaced only when verification reports success, and it then
                // holds the distances that verification produced.
                task.Extend.Data.CaculateValue = dists;
            }
        }
    }
}
