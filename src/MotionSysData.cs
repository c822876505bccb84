/*
 * Keeps a list of MotionSysDataItem entries, exported to MEF as an IParameter, and looks up one
 * entry by its Id. Copy uses ReflectionExtension.Copy rather than the SystemCallHelper used by the
 * sibling parameter classes.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ZalmeFen.ManagerService;

namespace ZalmeFen.Controls.SystemCalib
{
    [Export(typeof(IParameter))]
    public class MotionSysData : CalibParameterBase
    {
        /// <summary>
        /// The list starts empty, not null, but the Datas setter accepts null.
        /// </summary>
        private List<MotionSysDataItem> datas = new List<MotionSysDataItem>();

        public List<MotionSysDataItem> Datas
        {
            get
            {
                return datas;
            }
            set
            {
                datas = value;
                RaisePropertyChanged("Datas");
            }
        }

        /// <summary>
        /// 单条数据获取
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public MotionSysDataItem GetMotionSysUISingleData(string id)
        {
            // SingleOrDefault returns null when no item has this Id and throws
            // InvalidOperationException when two or more share it, so Ids must stay unique within
            // Datas. The match is an ordinal, case-sensitive string comparison.
            return Datas.SingleOrDefault(p => p.Id == id);
        }

        public override void Copy(IParameter source)
        {
            ReflectionExtension.Copy(this, source as MotionSysData);
        }
    }
}
