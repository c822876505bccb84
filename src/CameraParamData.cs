/*
 * Holds camera calibration records. CameraParamData is exported as an IParameter and owns a list
 * of CameraParamDataItem records, which are found by Id. Each item setter, except those of
 * IsPruductCalib and TempaltePath, stores the value and then calls RaisePropertyChanged with its
 * own name. There is no equality check, so assigning the same value again still notifies. Copy
 * hands the whole container to ReflectionExtension.Copy.
 */
using ZalmeFen.ManagerService;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// The Export attribute lets a MEF composition container discover this class when it gathers
    /// IParameter parts.
    /// </summary>
    [Export(typeof(IParameter))]
    public class CameraParamData : CalibParameterBase
    {
        private List<CameraParamDataItem> datas = new List<CameraParamDataItem>();

        public List<CameraParamDataItem> Datas
        {
            get { return datas; }
            // Only replacing the whole list raises Datas. Calling Add or Remove on the existing
            // List sends listeners nothing.
            set { datas = value; RaisePropertyChanged("Datas"); }
        }
        public CameraParamData()
        {

        }
        /// <summary>
        /// 根据对象属性ID获取单条标定数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public CameraParamDataItem GetCameraParaUISingleData(string id)
        {
            // SingleOrDefault returns null when no item has this Id and throws
            // InvalidOperationException when two or more items share it, so Ids must be unique
            // within Datas. The comparison is ordinal string equality, so "Cam1" does not match
            // "cam1".
            return Datas.SingleOrDefault(p => p.Id == id);
        }
        public override void Copy(IParameter source)
        {
            // The as cast yields null when source is not a CameraParamData, and that null is what
            // gets passed on.
            ReflectionExtension.Copy(this, source as CameraParamData);
        }
    }
    public class CameraParamDataItem : BaseViewModel
    {
        private string id;
        private string name;
        /// <summary>
        /// Null in these nullable fields means the value has not been entered. isDataNull tests
        /// HasValue on six of the fields.
        /// </summary>
        private double? xDegSpace;
        private double? xDirSpace;
        private double? yDirSpace;
        private int cameraWidth;
        private int cameraHeight;
        private double cameraZPos;
        private double? xDeg;
        private double? xDegMaxError;
        private double? pixelX;
        private double? pixelErrorX;
        private double? pixelY;
        private double? pixelErrorY;
        private bool isPruductCalib = false;

        public CameraParamDataItem()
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

        #region X行程
        /// <summary>
        /// X行程
        /// </summary>
        public double? XDegSpace
        {
            get { return xDegSpace; }
            set { xDegSpace = value; RaisePropertyChanged("XDegSpace"); }
        }
        #endregion

        #region X方向间距
        public double? XDirSpace
        {
            get { return xDirSpace; }
            set { xDirSpace = value; RaisePropertyChanged("XDirSpace"); }
        }
        #endregion

        #region Y方向间距
        public double? YDirSpace
        {
            get { return yDirSpace; }
            set { yDirSpace = value; RaisePropertyChanged("YDirSpace"); }
        }
        #endregion

        #region 相机宽
        /// <summary>
        /// 相机宽
        /// </summary>
        public int CameraWidth
        {
            get { return cameraWidth; }
            set { cameraWidth = value; RaisePropertyChanged("CameraWidth"); }
        }
        #endregion

        #region 相机高
        /// <summary>
        /// 相机高
        /// </summary>
        public int CameraHeight
        {
            get { return cameraHeight; }
            set { cameraHeight = value; RaisePropertyChanged("CameraHeight"); }
        }
        #endregion

        #region 相机Z向位置
        public double CameraZPos
        {
            get { return cameraZPos; }
            set { cameraZPos = value; RaisePropertyChanged("CameraZPos"); }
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

        #region 电机最大误差
        /// <summary>
        /// 电机最大误差
        /// </summary>
        public double? XDegMaxError
        {
            get { return xDegMaxError; }
            set { xDegMaxError = value; RaisePropertyChanged("XDegMaxError"); }
        }
        #endregion

        #region PixelX
        /// <summary>
        /// PixelX
        /// </summary>
        public double? PixelX
        {
            get { return pixelX; }
            set { pixelX = value; RaisePropertyChanged("PixelX"); }
        }
        #endregion

        #region PixelErrorX
        /// <summary>
        /// PixelErrorX
        /// </summary>
        public double? PixelErrorX
        {
            get { return pixelErrorX; }
            set { pixelErrorX = value; RaisePropertyChanged("PixelErrorX"); }
        }
        #endregion

        #region PixelY
        /// <summary>
        /// PixelY
        /// </summary>
        public double? PixelY
        {
            get { return pixelY; }
            set { pixelY = value; RaisePropertyChanged("PixelY"); }
        }
        #endregion

        #region PixelErrorY
        /// <summary>
        /// PixelErrorY
        /// </summary>
        public double? PixelErrorY
        {
            get { return pixelErrorY; }
            set { pixelErrorY = value; RaisePropertyChanged("PixelErrorY"); }
        }
        #endregion
        #region 是否为产品标定
        /// <summary>
        /// 是否为产品标定
        /// </summary>
        public bool IsPruductCalib
        {
            get { return isPruductCalib; }
            // This setter raises no change notification, and neither does TempaltePath's, so bound
            // views do not refresh when either is changed in code.
            set { isPruductCalib = value; }
        }
        string _tempaltePath = "";
        public string TempaltePath
        {
            get { return _tempaltePath; }
            set { _tempaltePath = value; }
        }
        #endregion
        /// <summary>
        /// 判断数据是否为空
        /// </summary>
        /// <returns>true-数据为空，false数据不为空</returns>
        public bool isDataNull()
        {
            // Returns true only when all six of XDegSpace, XDeg, XDirSpace, YDirSpace, PixelX and
            // PixelY are null. The error fields, camera size and Z position are not checked.
            // Example: an item with only PixelErrorX = 0.2 still counts as empty.
            return !XDegSpace.HasValue && !XDeg.HasValue && !XDirSpace.HasValue && !YDirSpace.HasValue &&
                !PixelX.HasValue && !PixelY.HasValue;
        }
    }
}
