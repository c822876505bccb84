/*
 * Holds large field-of-view calibration results. These are a flat RelationMatrix array, a list of
 * LargeFieldDataItem records, four nullable verification values, a list of computed values and an
 * XY conversion flag. Each property raises a change event with its own name when reassigned. Copy
 * delegates to ReflectionExtension.Copy.
 */
using ZalmeFen.Controls.SystemCalib.CalibData;
using ZalmeFen.ManagerService;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace ZalmeFen.Controls.SystemCalib
{
    [Export(typeof(IParameter))]
    public class LargeFieldData : CalibParameterBase
    {
        //大视场标定矩阵
        private double[] relationMatrix;
        private List<LargeFieldDataItem> datas = new List<LargeFieldDataItem>();
        private double? verifyPixX;
        private double? verifyPixY;
        private double? verifyCamX;
        private double? verifyCamY;
        /// <summary>
        /// Starts as null, unlike datas, so code reading CaculateValue must check for null before
        /// iterating.
        /// </summary>
        private List<double> caculateValue;
        private bool isXYNeedConvert;
        /// <summary>
        /// 大视场标定数据
        /// </summary>
        public List<LargeFieldDataItem> Datas
        {
            get { return datas; }
            set { datas = value; RaisePropertyChanged("Datas"); }
        }
        /// <summary>
        /// 大视场标定矩阵
        /// </summary>
        public double[] RelationMatrix
        {
            get { return relationMatrix; }
            // Assigning a new array notifies, but writing its elements in place does not.
            set { relationMatrix = value; RaisePropertyChanged("RelationMatrix"); }
        }
        /// <summary>
        /// 大视场验证Pix宽度 只作用于畸变校正的工作流
        /// </summary>
        public double? VerifyPixX
        {
            get { return verifyPixX; }
            set { verifyPixX = value; RaisePropertyChanged("VerifyPixX"); }
        }
        /// <summary>
        /// 大视场验证Pix高度 只作用于畸变校正的工作流
        /// </summary>
        public double? VerifyPixY
        {
            get { return verifyPixY; }
            set { verifyPixY = value; RaisePropertyChanged("VerifyPixY"); }
        }
        /// <summary>
        /// 大视场验证平台X 只作用于畸变校正的工作流
        /// </summary>
        public double? VerifyCamX
        {
            get { return verifyCamX; }
            set { verifyCamX = value; RaisePropertyChanged("VerifyCamX"); }
        }
        /// <summary>
        /// 大视场验证平台Y 只作用于畸变校正的工作流
        /// </summary>
        public double? VerifyCamY
        {
            get { return verifyCamY; }
            set { verifyCamY = value; RaisePropertyChanged("VerifyCamY"); }
        }
        public List<double> CaculateValue { get => caculateValue; set { caculateValue = value; RaisePropertyChanged("CaculateValue"); } }
        public bool IsXYNeedConvert { get => isXYNeedConvert; set { isXYNeedConvert = value; RaisePropertyChanged("IsXYNeedConvert"); } }

        public override void Copy(IParameter source)
        {
            // The as cast passes null on when source is not a LargeFieldData.
            ReflectionExtension.Copy(this, source as LargeFieldData);
        }
    }
}
