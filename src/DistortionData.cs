/*
 * Holds one set of distortion parameters directly rather than in a list. These are an image path,
 * a file path, a type string, and nullable values for focus, kappa, Sx, Sy, the centre and the
 * image size. isDataNull and isDataNotComplete read overlapping fields with different rules. Copy
 * goes through SystemCallHelper.Copy rather than the ReflectionExtension.Copy used by the other
 * calibration classes.
 */
using ZalmeFen.ManagerService;
using System;
using System.ComponentModel.Composition;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// 畸变数据
    /// </summary>
    [Export(typeof(IParameter))]
    public class DistortionData : CalibParameterBase
    {
        private string id;
        /// <summary>
        /// 对象ID
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; RaisePropertyChanged("Id"); }
        }

        private string name;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; RaisePropertyChanged("Name"); }
        }

        private string imagePath;

        public string ImagePath
        {
            get { return imagePath; }
            set { imagePath = value; RaisePropertyChanged("ImagePath"); }
        }

        private string filePath;

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; RaisePropertyChanged("FilePath"); }
        }

        /// <summary>
        /// Type has a non-null default, so isDataNull cannot return true for an object until Type
        /// is explicitly set to null.
        /// </summary>
        private string type = "area_scan_division";

        /// <summary>
        /// 畸变类型
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; RaisePropertyChanged("Type"); }
        }

        /// <summary>
        /// Null in the numeric fields means the value has not been entered; both checks test these
        /// fields with HasValue.
        /// </summary>
        private double? focus;

        /// <summary>
        /// 焦距
        /// </summary>
        public double? Focus
        {
            get { return focus; }
            set { focus = value; RaisePropertyChanged("Focus"); }
        }

        private double? kappa;

        /// <summary>
        /// 径向
        /// </summary>
        public double? Kappa
        {
            get { return kappa; }
            set { kappa = value; RaisePropertyChanged("Kappa"); }
        }

        private double? sx;

        /// <summary>
        /// 组件的间距
        /// </summary>
        public double? Sx
        {
            get { return sx; }
            set { sx = value; RaisePropertyChanged("Sx"); }
        }

        private double? sy;

        /// <summary>
        /// 组件的间距
        /// </summary>
        public double? Sy
        {
            get { return sy; }
            set { sy = value; RaisePropertyChanged("Sy"); }
        }

        private double? cx;
        /// <summary>
        /// 图像中心坐标
        /// </summary>
        public double? Cx
        {
            get { return cx; }
            set { cx = value; RaisePropertyChanged("Cx"); }
        }

        private double? cy;

        /// <summary>
        /// 图像中心坐标
        /// </summary>
        public double? Cy
        {
            get { return cy; }
            set { cy = value; RaisePropertyChanged("Cy"); }
        }

        private double? width;

        /// <summary>
        /// 图像宽度
        /// </summary>
        public double? Width
        {
            get { return width; }
            set { width = value; RaisePropertyChanged("Width"); }
        }

        private double? height;

        /// <summary>
        /// 图像高度
        /// </summary>
        public double? Height
        {
            get { return height; }
            set { height = value; RaisePropertyChanged("Height"); }
        }

        /// <summary>
        /// 是否数据为空
        /// </summary>
        /// <returns></returns>
        public bool isDataNull()
        {
            // Returns true only when all eleven fields are null, including the two paths and Type.
            // Example: a fresh instance with nothing entered returns false, because Type still
            // holds its default string.
            return (ImagePath == null && FilePath == null && Type == null && !Focus.HasValue && !Kappa.HasValue &&
                !Sx.HasValue && !Sy.HasValue && !Cx.HasValue && !Cy.HasValue && !Width.HasValue && !Height.HasValue);
        }
        /// <summary>
        /// 是否数据不完整
        /// </summary>
        /// <returns></returns>
        public bool isDataNotComplete()
        {
            // Returns true when any required field is missing: Type, Focus,
            // Kappa, Sx, Sy, Cx, Cy, Width or Height. ImagePath and FilePath are not required.
            return !(Type != null && Focus.HasValue && Kappa.HasValue &&
                       Sx.HasValue && Sy.HasValue && Cx.HasValue && Cy.HasValue && Width.HasValue && Height.HasValue);
        }

        public override void Copy(IParameter source)
        {
            // The as cast passes null on when source is not a DistortionData.
            SystemCallHelper.Copy(this, source as DistortionData);
        }
    }
}
