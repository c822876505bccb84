/*
 * Holds the settings and results of distortion correction calibration. The exported
 * DistortionCorrectionData container keeps a list of DistortionCorrectionDataItem records, which
 * are looked up by Id, and Copy delegates the container to ReflectionExtension.Copy. Each item
 * stores grid layout, start coordinates, motor direction and mode flags, a threshold and the
 * resulting Rms. The YOffset setter also derives BtnStartEnable from the entered offset, so the
 * start flag follows the offset. isDataNull judges emptiness from seven grid and motion fields
 * only.
 */
using ZalmeFen.ManagerService;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace ZalmeFen.Controls.SystemCalib
{
    [Export(typeof(IParameter))]
    public class DistortionCorrectionData : CalibParameterBase
    {
        private List<DistortionCorrectionDataItem> datas = new List<DistortionCorrectionDataItem>();

        /// <summary>
        /// UI标定数据列表
        /// </summary>
        public List<DistortionCorrectionDataItem> Datas
        {
            get { return datas; }
            // Only a new list raises Datas; changes to the list's contents are not announced.
            set { datas = value; RaisePropertyChanged("Datas"); }
        }

        /// <summary>
        /// 构造
        /// </summary>
        public DistortionCorrectionData()
        {

        }
        /// <summary>
        /// 根据对象属性ID获取单条标定数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DistortionCorrectionDataItem GetDistortionCorrectionUISingleData(string id)
        {
            // Returns null for an unknown Id and throws InvalidOperationException if the Id
            // appears more than once.
            return Datas.SingleOrDefault(p => p.Id == id);
        }
        public override void Copy(IParameter source)
        {
            // The as cast passes null on when source is not a DistortionCorrectionData.
            ReflectionExtension.Copy(this, source as DistortionCorrectionData);
        }
    }
    /// <summary>
    /// 标定数据结构体
    /// </summary>
    public class DistortionCorrectionDataItem : BaseViewModel
    {
        private string id;
        private string name;
        private double? xDirSpace;
        private double? xDeg;
        private double? rotateDeg;
        private double? startAxisX;
        private double? startAxisY;
        private int? rows;
        private int? columns;
        private double? step;
        /// <summary>
        /// This is a public field, so assigning yOffset directly skips the YOffset setter:
        /// BtnStartEnable is not recomputed and nothing is raised. The initial 0 agrees with
        /// BtnStartEnable's initial false, since 0 is outside the enabling range.
        /// </summary>
        public double? yOffset = 0;
        bool _btnStartEnable = false;
        /// <summary>
        /// The adjusted start coordinates begin at 0 rather than null, so they already have values
        /// before anything is entered.
        /// </summary>
        private double? startRealX = 0;
        private double? startRealY = 0;
        private double? rms;
        private string distortionType = "0";//畸变类型 0-所有，1-中心，2-左下，3-左上，4-右上，5-右下

        private bool xPositiveDir = true;
        private bool yPositiveDir = true;
        private bool xyChange = false;
        private bool isBigFov = false;
        private bool isClockwise= false;
        /// <summary>
        /// A new item starts in calibration mode, with verification off.
        /// </summary>
        private bool isCalib = true;
        private bool isVerify = false;
        /// <summary>
        /// This is also a public field, and writing it directly bypasses the Threshold setter's
        /// notification. It defaults to 1.
        /// </summary>
        public double? threshold = 1;

        public double? Threshold { get => threshold; set { threshold = value; RaisePropertyChanged("Threshold"); } }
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
        #region X方向间距

        /// <summary>
        /// X方向间距
        /// </summary>
        public double? XDirSpace
        {
            get { return xDirSpace; }
            set { xDirSpace = value; RaisePropertyChanged("XDirSpace"); }
        }
        #endregion

        #region Y方向偏移值

        /// <summary>
        /// Y方向偏移值
        /// </summary>
        public double? YOffset
        {
            get { return yOffset; }
            set
            {
                yOffset = value;
                //检查数据
                if(value.HasValue&&Math.Abs((float)value.Value)>0&&Math.Abs((float)value.Value)<0.001)
                {
                    BtnStartEnable = true;
                }else
                {
                    BtnStartEnable = false;
                }
                // BtnStartEnable is raised before YOffset, so a YOffset handler that reads
                // BtnStartEnable already sees the new state.
                RaisePropertyChanged("YOffset");
            }
        }
        public bool BtnStartEnable
        {
            get { return _btnStartEnable; }
            set { _btnStartEnable = value; RaisePropertyChanged("BtnStartEnable"); }
        }
        #endregion

        #region 电机行程

        /// <summary>
        /// 电机行程
        /// </summary>
        public double? XDeg
        {
            get { return xDeg; }
            set { xDeg = value; RaisePropertyChanged("XDeg"); }
        }

        #endregion
        #region X电机旋转角度（电机标识）

        /// <summary>
        /// X电机旋转角度（电机标识）
        /// </summary>
        public double? RotateDeg
        {
            get { return rotateDeg; }
            set { rotateDeg = value; RaisePropertyChanged("RotateDeg"); }
        }
        #endregion

        #region 起始坐标X

        /// <summary>
        /// 起始坐标X
        /// </summary>
        public double? StartAxisX
        {
            get { return startAxisX; }
            set { startAxisX = value; RaisePropertyChanged("StartAxisX"); }
        }

        #endregion
        #region 起始坐标Y

        /// <summary>
        /// 起始坐标Y
        /// </summary>
        public double? StartAxisY
        {
            get { return startAxisY; }
            set { startAxisY = value; RaisePropertyChanged("StartAxisY"); }
        }
        #endregion
        #region 调整后起始坐标X

        /// <summary>
        /// 调整后起始坐标X
        /// </summary>
        public double? StartRealX
        {
            get { return startRealX; }
            set { startRealX = value; RaisePropertyChanged("StartRealX"); }
        }

        #endregion
        #region 调整后起始坐标Y

        /// <summary>
        /// 调整后起始坐标Y
        /// </summary>
        public double? StartRealY
        {
            get { return startRealY; }
            set { startRealY = value; RaisePropertyChanged("StartRealY"); }
        }

        #endregion
        #region 行数

        /// <summary>
        /// 行数
        /// </summary>
        public int? Rows
        {
            get { return rows; }
            set { rows = value; RaisePropertyChanged("Rows"); }
        }

        #endregion
        #region 列数

        /// <summary>
        /// 列数
        /// </summary>
        public int? Columns
        {
            get { return columns; }
            set { columns = value; RaisePropertyChanged("Columns"); }
        }

        #endregion
        #region 步长

        /// <summary>
        /// 步长
        /// </summary>
        public double? Step
        {
            get { return step; }
            set { step = value; RaisePropertyChanged("Step"); }
        }

        #endregion
        #region 畸变类型

        /// <summary>
        /// 畸变类型 0-所有，1-中心，2-左下，3-左上，4-右上，5-右下
        /// </summary>
        public string DistortionType
        {
            get { return distortionType; }
            set { distortionType = value; RaisePropertyChanged("DistortionType"); }
        }
        #endregion
        #region X电机方向
        /// <summary>
        /// X电机方向
        /// </summary>
        public bool XPositiveDir
        {
            get { return xPositiveDir; }
            set { xPositiveDir = value; RaisePropertyChanged("XPositiveDir"); }
        }
        #endregion
        #region Y电机方向
        /// <summary>
        /// Y电机方向
        /// </summary>
        public bool YPositiveDir
        {
            get { return yPositiveDir; }
            set { yPositiveDir = value; RaisePropertyChanged("YPositiveDir"); }
        }
        #endregion
        #region XY方向电机变换
        /// <summary>
        /// XY方向电机变换
        /// </summary>
        public bool XYChange
        {
            get { return xyChange; }
            set { xyChange = value; RaisePropertyChanged("XYChange"); }
        }
        #endregion
        #region 是否为大视场
        /// <summary>
        /// 是否为大视场
        /// </summary>
        public bool IsBigFov
        {
            get { return isBigFov; }
            set { isBigFov = value; RaisePropertyChanged("IsBigFov"); }
        }
        #endregion

        #region 是否为标定
        /// <summary>
        /// 是否为标定
        /// </summary>
        public bool IsCalib
        {
            get { return isCalib; }
            set { isCalib = value; RaisePropertyChanged("IsCalib"); }
        }
        #endregion
        #region 是否为验证
        /// <summary>
        /// 是否为验证
        /// </summary>
        public bool IsVerify
        {
            get { return isVerify; }
            set { isVerify = value; RaisePropertyChanged("IsVerify"); }
        }
        #endregion

        #region Rms
        /// <summary>
        /// Rms
        /// </summary>
        public double? Rms
        {
            get { return rms; }
            set { rms = value; RaisePropertyChanged("Rms"); }
        }
        /// <summary>
        /// This is an auto-property with no change notification, like CameraId.
        /// </summary>
        public SemiconductorVisionAlgorithm.SemiCalib.SensorPix SensorPix { get; set; }
        #endregion

        public bool IsClockwise { get => isClockwise; set{ isClockwise = value; RaisePropertyChanged("IsClockwise"); } }
        /// <summary>
        /// 判断数据是否为空
        /// </summary>
        /// <returns>true-数据为空，false数据不为空</returns>
        public bool isDataNull()
        {
            // Returns true only when all seven of XDirSpace, XDeg, StartAxisX, StartAxisY, Rows,
            // Columns and Step are null. YOffset, RotateDeg, the adjusted start coordinates, Rms,
            // Threshold and the flags are ignored. As a result, a fresh item counts as empty even
            // though StartRealX and StartRealY hold 0.
            return !XDirSpace.HasValue && !XDeg.HasValue && !StartAxisX.HasValue && !StartAxisY.HasValue
               && !Rows.HasValue && !Columns.HasValue && !Step.HasValue;
        }
    }
}
