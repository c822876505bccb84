/*
 * Holds camera relation calibration data. The exported CameraRelationData container keeps a
 * set-wide AxisPosXDiff, a flat RelationMatrix array and a list of CameraRelationDataItem records,
 * which are looked up by Id. Each item carries five numbered X/Y axis point pairs plus ruler and
 * real positions. Both item checks read only the five numbered pairs: isDataNull asks whether none
 * is filled, and isDataNotComplete asks whether any is missing. Copy passes the whole container to
 * ReflectionExtension.Copy.
 */
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace ZalmeFen.Controls.SystemCalib
{
    [Export(typeof(IParameter))]
    public class CameraRelationData : CalibParameterBase
    {
        private double? axisPosXDiff;

        public double? AxisPosXDiff
        {
            get { return axisPosXDiff; }
            set { axisPosXDiff = value; RaisePropertyChanged("AxisPosXDiff"); }
        }
        //上视标定矩阵
        private double[] relationMatrix;

        public double[] RelationMatrix
        {
            get { return relationMatrix; }
            // Only assigning a new array notifies. Writing RelationMatrix[i] in place changes the
            // values without raising RelationMatrix.
            set { relationMatrix = value; RaisePropertyChanged("RelationMatrix"); }
        }
        private List<CameraRelationDataItem> datas = new List<CameraRelationDataItem>();
        public List<CameraRelationDataItem> Datas
        {
            get { return datas; }
            // Replacing the list notifies, but adding or removing items does not.
            set { datas = value; RaisePropertyChanged("Datas"); }
        }
        public CameraRelationData()
        {

        }

        /// <summary>
        /// 根据对象属性ID获取单条标定数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public CameraRelationDataItem GetCameraRelationUISingleData(string id)
        {
            // Returns null when no item matches. Throws InvalidOperationException when several
            // items share the Id, so Ids must stay unique.
            return Datas.SingleOrDefault(p => p.Id == id);
        }
        public override void Copy(IParameter source)
        {
            // The as cast passes null on when source is not a CameraRelationData.
            ReflectionExtension.Copy(this, source as CameraRelationData);
        }
    }
    public class CameraRelationDataItem : BaseViewModel
    {
        private string id;
        private string name;
        /// <summary>
        /// Each point is an X/Y pair in which null means not captured. Points 1 to 5 feed
        /// isDataNull and isDataNotComplete; the ruler and real pairs feed neither check.
        /// </summary>
        private double? axisPosX;
        private double? axisPosY;
        private double? axisPosX2;
        private double? axisPosY2;
        private double? axisPosX3;
        private double? axisPosY3;
        private double? axisPosX4;
        private double? axisPosY4;
        private double? axisPosX5;
        private double? axisPosY5;
        private double? axisPosXRuler;
        private double? axisPosYRuler;
        private double? axis2PosXRuler;
        private double? axis2PosYRuler;
        private double? axisPosXReal;
        private double? axisPosYReal;
        private Point pixPoint = new Point();
        public CameraRelationDataItem()
        {

        }

        #region 对象ID

        /// <summary>
        /// 对象ID
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; RaisePropertyChanged("Id"); }
        }

        #endregion
        #region 相机ID
        /// <summary>
        /// 相机ID
        /// </summary>
        public string CameraId
        {
            // This is an auto-property, so, unlike its neighbours, setting CameraId raises no
            // change notification.
            get;
            set;
        }
        #endregion

        #region 名称

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; RaisePropertyChanged("Name"); }
        }

        #endregion
        #region 位置点X

        /// <summary>
        /// 位置点X
        /// </summary>
        public double? AxisPosX
        {
            get { return axisPosX; }
            set { axisPosX = value; RaisePropertyChanged("AxisPosX"); }
        }

        #endregion
        #region 位置点Y

        /// <summary>
        /// 位置点Y
        /// </summary>
        public double? AxisPosY
        {
            get { return axisPosY; }
            set { axisPosY = value; RaisePropertyChanged("AxisPosY"); }
        }

        #endregion
        #region 位置点2X

        /// <summary>
        /// 位置点2X
        /// </summary>
        public double? AxisPosX2
        {
            get { return axisPosX2; }
            set { axisPosX2 = value; RaisePropertyChanged("AxisPosX2"); }
        }

        #endregion
        #region 位置点2Y

        /// <summary>
        /// 位置点2Y
        /// </summary>
        public double? AxisPosY2
        {
            get { return axisPosY2; }
            set { axisPosY2 = value; RaisePropertyChanged("AxisPosY2"); }
        }

        #endregion
        #region 位置点3X

        /// <summary>
        /// 位置点3X
        /// </summary>
        public double? AxisPosX3
        {
            get { return axisPosX3; }
            set { axisPosX3 = value; RaisePropertyChanged("AxisPosX3"); }
        }

        #endregion
        #region 位置点3Y

        /// <summary>
        /// 位置点3Y
        /// </summary>
        public double? AxisPosY3
        {
            get { return axisPosY3; }
            set { axisPosY3 = value; RaisePropertyChanged("AxisPosY3"); }
        }

        #endregion
        #region 位置点4X

        /// <summary>
        /// 位置点4X
        /// </summary>
        public double? AxisPosX4
        {
            get { return axisPosX4; }
            set { axisPosX4 = value; RaisePropertyChanged("AxisPosX4"); }
        }

        #endregion
        #region 位置点4Y

        /// <summary>
        /// 位置点4Y
        /// </summary>
        public double? AxisPosY4
        {
            get { return axisPosY4; }
            set { axisPosY4 = value; RaisePropertyChanged("AxisPosY4"); }
        }

        #endregion
        #region 位置点5X

        /// <summary>
        /// 位置点5X
        /// </summary>
        public double? AxisPosX5
        {
            get { return axisPosX5; }
            set { axisPosX5 = value; RaisePropertyChanged("AxisPosX5"); }
        }

        #endregion
        #region 位置点5Y

        /// <summary>
        /// 位置点5Y
        /// </summary>
        public double? AxisPosY5
        {
            get { return axisPosY5; }
            set { axisPosY5 = value; RaisePropertyChanged("AxisPosY5"); }
        }

        #endregion
        #region 位置点标尺X

        /// <summary>
        /// 位置点标尺X
        /// </summary>
        public double? AxisPosXRuler
        {
            get { return axisPosXRuler; }
            set { axisPosXRuler = value; RaisePropertyChanged("AxisPosXRuler"); }
        }

        #endregion
        #region 位置点标尺Y

        /// <summary>
        /// 位置点标尺Y
        /// </summary>
        public double? AxisPosYRuler
        {
            get { return axisPosYRuler; }
            set { axisPosYRuler = value; RaisePropertyChanged("AxisPosYRuler"); }
        }

        #endregion
        #region 位置点2标尺X

        /// <summary>
        /// 位置点2标尺X
        /// </summary>
        public double? Axis2PosXRuler
        {
            get { return axis2PosXRuler; }
            set { axis2PosXRuler = value; RaisePropertyChanged("Axis2PosXRuler"); }
        }

        #endregion
        #region 位置点2标尺Y

        /// <summary>
        /// 位置点2标尺Y
        /// </summary>
        public double? Axis2PosYRuler
        {
            get { return axis2PosYRuler; }
            set { axis2PosYRuler = value; RaisePropertyChanged("Axis2PosYRuler"); }
        }

        #endregion
        #region 位置实际点X

        /// <summary>
        /// 位置实际点X
        /// </summary>
        public double? AxisPosXReal
        {
            get { return axisPosXReal; }
            set { axisPosXReal = value; RaisePropertyChanged("AxisPosXReal"); }
        }

        #endregion
        #region 位置实际点Y

        /// <summary>
        /// 位置实际点Y
        /// </summary>
        public double? AxisPosYReal
        {
            get { return axisPosYReal; }
            set { axisPosYReal = value; RaisePropertyChanged("AxisPosYReal"); }
        }

        #endregion
        /// <summary>
        /// 判断数据是否为空
        /// </summary>
        /// <returns>true-数据为空，false数据不为空</returns>
        public bool isDataNull()
        {
            // Returns true only when all ten numbered point coordinates are null. Because only
            // those points are tested, an item with just AxisPosXRuler filled is still reported as
            // empty.
            return !AxisPosX.HasValue && !AxisPosY.HasValue && !AxisPosX2.HasValue && !AxisPosY2.HasValue
                && !AxisPosX3.HasValue && !AxisPosY3.HasValue && !AxisPosX4.HasValue && !AxisPosY4.HasValue
                && !AxisPosX5.HasValue && !AxisPosY5.HasValue;
        }
        /// <summary>
        /// 判断数据是否非完整
        /// </summary>
        /// <returns></returns>
        public bool isDataNotComplete()
        {
            // The ternary is the negation of the conjunction, so it returns false only when all
            // ten coordinates are set. Example: with nine set and AxisPosY5 null, it returns true.
            // An all-null item also returns true, so that item is both empty and incomplete.
            return AxisPosX.HasValue && AxisPosY.HasValue && AxisPosX2.HasValue &&
                AxisPosY2.HasValue && AxisPosX3.HasValue && AxisPosY3.HasValue && AxisPosX4.HasValue
                && AxisPosY4.HasValue && AxisPosX5.HasValue && AxisPosY5.HasValue ? false : true;
        }

        /// <summary>
        /// PixPoint starts as a default-constructed Point rather than null, and its setter raises
        /// no change notification.
        /// </summary>
        public Point PixPoint { get => pixPoint; set => pixPoint = value; }
    }
}
