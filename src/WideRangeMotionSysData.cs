/*
 * Keeps the list of WideRangeMotionDataItem entries as one MEF-exported IParameter, with lookup by
 * Id and reflection-based copying.
 */
using ZalmeFen.ManagerService;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace ZalmeFen.Controls.SystemCalib
{
    [Export(typeof(IParameter))]
    public class WideRangeMotionSysData : CalibParameterBase
    {
        private List<WideRangeMotionDataItem> datas = new List<WideRangeMotionDataItem>();

        public List<WideRangeMotionDataItem> Datas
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
        /// Gives null when no item has the id; throws InvalidOperationException when more than one
        /// does, so ids must be unique.
        /// </summary>
        public WideRangeMotionDataItem GetMotionSysUISingleData(string id)
        {
            return Datas.SingleOrDefault(p => p.Id == id);
        }

        public override void Copy(IParameter source)
        {
           // A source of another type casts to null before it reaches ReflectionExtension.Copy.
           ReflectionExtension.Copy<WideRangeMotionSysData>(this, source as WideRangeMotionSysData);
        }
    }
}
