/*
 * Computes the relation matrix between two cameras from up to five pairs of recorded axis
 * positions and stores it. Check makes sure both selected entries, Index0 and Index1, exist in
 * Parameters.Datas and hold data. Do first clears the camera's saved matrix. It then converts each
 * complete position pair through Get_real_by_ruler into a destination list (entry Index0) and a
 * source list (entry Index1), and passes both lists to CalibCameraRelation. On success the matrix
 * is written to Parameters and saved under CalibDataDir on the dispatcher thread.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections.Generic;

namespace ZalmeFen.Controls.SystemCalib.Tasks
{
    public class CameraRelationCaculateDiffTask : DelegateBase
    {
        public override bool Check(object state)
        {
            var taskRunState = state as TaskRunState<CameraRelationObj>;

            var wrapper = taskRunState.CameraWrapper;
            var selectedSingleUIData = taskRunState.Extend.Parameter;
            var uiData = taskRunState.Extend.Parameters;
            // An index equal to or past Count is refused here, so Do can index Datas without a
            // range check. For example, Count 2 with Index1 2 fails.
            if (taskRunState.Extend.Parameters.Datas.Count <= taskRunState.Extend.Index0
                || taskRunState.Extend.Parameters.Datas.Count <= taskRunState.Extend.Index1)
                return false;

            var uiData1 = uiData.Datas[taskRunState.Extend.Index0];
            var uiData2 = uiData.Datas[taskRunState.Extend.Index1];
            // If isDataNull holds for either entry, the run stops with a message before any stored
            // matrix is cleared.
            if (uiData1.isDataNull() || uiData2.isDataNull())
            {
                MessageBox.Show(LangGet.GetMessage("CameraRelationCaculateDiffTaskTheDataIsEmptyCollectCompleteDataAndCalculate"));
                return false;
            }

            return true;
        }
        public override void Do(object state)
        {
            double[] relationMatrix;
            var taskRunState = state as TaskRunState<CameraRelationObj>;

            var wrapper = taskRunState.CameraWrapper;
            var selectedSingleUIData = taskRunState.Extend.Parameter;
            var uiData = taskRunState.Extend.Parameters;
            var uiData1 = uiData.Datas[taskRunState.Extend.Index0];
            var uiData2 = uiData.Datas[taskRunState.Extend.Index1];

            // The stored matrix for the wrapper's camera is cleared before the new one is
            // computed. If Do returns early or CalibCameraRelation fails, no matrix stays saved
            // for that camera.
            ZalsaLiaHelper.Instance.clearCameraRelationMatrix((wrapper.Camera.ConnectId as CameraPO).ID, UIDataManager.CalibDataDir);
            // ptDest0 and ptSrc0 stay index-aligned: each block below adds exactly one point to
            // each list, so both lists always have the same count.
            List<Point> ptDest0 = new List<Point>();
            List<Point> ptSrc0 = new List<Point>();
            // A slot counts only when all four coordinates (X and Y in both entries) are present;
            // a partly filled slot is skipped without a message. The first point is converted with
            // the camera-id pair (uiData1, uiData2), the second with (uiData2, uiData2).
            if (uiData1.AxisPosX != null && uiData1.AxisPosY != null && uiData2.AxisPosX != null && uiData2.AxisPosY != null)
            {

                Point ptmm = new Point((double)uiData1.AxisPosX, (double)uiData1.AxisPosY);
                Point ptmm0;
                ZalsaLiaHelper.Instance.Get_real_by_ruler(uiData1.CameraId, uiData2.CameraId, ptmm, out ptmm0);

                ptDest0.Add(ptmm0);
                ptmm = new Point((double)uiData2.AxisPosX, (double)uiData2.AxisPosY);
                ZalsaLiaHelper.Instance.Get_real_by_ruler(uiData2.CameraId, uiData2.CameraId, ptmm, out ptmm0);
                ptSrc0.Add(ptmm0);
            }
            if (uiData1.AxisPosX2 != null && uiData1.AxisPosY2 != null && uiData2.AxisPosX2 != null && uiData2.AxisPosY2 != null)
            {
                Point ptmm = new Point((double)uiData1.AxisPosX2, (double)uiData1.AxisPosY2);
                Point ptmm0;
                ZalsaLiaHelper.Instance.Get_real_by_ruler(uiData1.CameraId, uiData2.CameraId, ptmm, out ptmm0);
                ptDest0.Add(ptmm0);
                ptmm = new Point((double)uiData2.AxisPosX2, (double)uiData2.AxisPosY2);
                ZalsaLiaHelper.Instance.Get_real_by_ruler(uiData2.CameraId, uiData2.CameraId, ptmm, out ptmm0);
                ptSrc0.Add(ptmm0);
            }
            if (uiData1.AxisPosX3 != null && uiData1.AxisPosY3 != null && uiData2.AxisPosX3 != null && uiData2.AxisPosY3 != null)
            {
                Point ptmm = new Point((double)uiData1.AxisPosX3, (double)uiData1.AxisPosY3);
                Point ptmm0;
                ZalsaLiaHelper.Instance.Get_real_by_ruler(uiData1.CameraId, uiData2.CameraId, ptmm, out ptmm0);
                ptDest0.Add(ptmm0);
                ptmm = new Point((double)uiData2.AxisPosX3, (double)uiData2.AxisPosY3);
                ZalsaLiaHelper.Instance.Get_real_by_ruler(uiData2.CameraId, uiData2.CameraId, ptmm, out ptmm0);
                ptSrc0.Add(ptmm0);
            }
            if (uiData1.AxisPosX4 != null && uiData1.AxisPosY4 != null && uiData2.AxisPosX4 != null && uiData2.AxisPosY4 != null)
            {
                Point ptmm = new Point((double)uiData1.AxisPosX4, (double)uiData1.AxisPosY4);
                Point ptmm0;
                ZalsaLiaHelper.Instance.Get_real_by_ruler(uiData1.CameraId, uiData2.CameraId, ptmm, out ptmm0);
                ptDest0.Add(ptmm0);
                ptmm = new Point((double)uiData2.AxisPosX4, (double)uiData2.AxisPosY4);
                ZalsaLiaHelper.Instance.Get_real_by_ruler(uiData2.CameraId, uiData2.CameraId, ptmm, out ptmm0);
                ptSrc0.Add(ptmm0);
            }
            if (uiData1.AxisPosX5 != null && uiData1.AxisPosY5 != null && uiData2.AxisPosX5 != null && uiData2.AxisPosY5 != null)
            {
                // This slot reads the nullable values with .Value instead of a cast; after the
                // null test above, both give the same result.
                Point ptmm = new Point(uiData1.AxisPosX5.Value, uiData1.AxisPosY5.Value);
                Point ptmm0;
                ZalsaLiaHelper.Instance.Get_real_by_ruler(uiData1.CameraId, uiData2.CameraId, ptmm, out ptmm0);
                ptDest0.Add(ptmm0);
                ptmm = new Point(uiData2.AxisPosX5.Value, uiData2.AxisPosY5.Value);
                ZalsaLiaHelper.Instance.Get_real_by_ruler(uiData2.CameraId, uiData2.CameraId, ptmm, out ptmm0);
                ptSrc0.Add(ptmm0);
            }
            // Exactly two pairs is refused; any other count, including zero or one, goes on to
            // CalibCameraRelation. For example, filling slots 1, 2 and 4 gives three pairs and
            // goes on, while slots 1 and 3 alone give two and stop here.
            if (ptDest0.Count == 2 || ptSrc0.Count == 2)
            {
                workerDispatcher.Invoke(() => MessageBox.Show("请勿设置为两个点", "", "提示"));
                return;
            }
            // relationMatrix is only used when result is true.
            var result = ZalsaLiaHelper.Instance.CalibCameraRelation(ptDest0, ptSrc0, out relationMatrix);

            if (result)
            {
                // The matrix is assigned to Parameters and saved on the dispatcher thread, keyed
                // by entry Index0's CameraId; the clear above used the wrapper camera's ID.
                workerDispatcher.Invoke(() =>
                {
                    uiData.RelationMatrix = relationMatrix;
                    ZalsaLiaHelper.Instance.saveCameraRelationMatrix(uiData1.CameraId, uiData.RelationMatrix, UIDataManager.CalibDataDir);
                    MessageBox.Show(LangGet.GetMessage("CameraRelationCaculateDiffTaskSuccessfulCalculation"));
                }
                );
            }
        }
    }
}
