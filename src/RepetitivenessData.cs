/*
 * Holds grid settings (rows and columns with their steps), a repeat count, a speed, a camera Z
 * position, a move-parameter object and a Max_dis value. It is exported to MEF as an IParameter.
 * Setters store the value and call RaisePropertyChanged without validation. isDataNull looks at
 * six of these inputs, and Copy passes the transfer to SystemCallHelper.Copy.
 */
using System.ComponentModel.Composition;
using System.Xml.Serialization;
using ZalmeFen.ManagerService;

namespace ZalmeFen.Controls.SystemCalib
{
    [Export(typeof(IParameter))]
    public class RepetitivenessData : CalibParameterBase
    {
        /// <summary>
        /// Id and Name are not part of isDataNull.
        /// </summary>
        private string id;

        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                RaisePropertyChanged("Id");
            }
        }

        private string name;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        private int? rows;

        public int? Rows
        {
            get { return rows; }
            set
            {
                rows = value;
                RaisePropertyChanged("Rows");
            }
        }

        private double? rowStep;

        public double? RowStep
        {
            get { return rowStep; }
            set
            {
                rowStep = value;
                RaisePropertyChanged("RowStep");
            }
        }

        private int? columns;

        public int? Columns
        {
            get { return columns; }
            set
            {
                columns = value;
                RaisePropertyChanged("Columns");
            }
        }

        private double? columnStep;

        public double? ColumnStep
        {
            get { return columnStep; }
            set
            {
                columnStep = value;
                RaisePropertyChanged("ColumnStep");
            }
        }

        /// <summary>
        /// Times starts at 1 and Speed at 0.1, and both are among the values isDataNull checks,
        /// which changes how that check behaves on a new instance.
        /// </summary>
        private int? times = 1;

        public int? Times
        {
            get { return times; }
            set
            {
                times = value;
                RaisePropertyChanged("Times");
            }
        }

        private double? speed = 0.1;

        public double? Speed
        {
            get { return speed; }
            set
            {
                speed = value;
                RaisePropertyChanged("Speed");
            }
        }

        private double? cameraZPos = 3.63;

        public double? CameraZPos
        {
            get { return cameraZPos; }
            set
            {
                cameraZPos = value;
                RaisePropertyChanged("CameraZPos");
            }
        }
        /// <summary>
        /// Created with the instance and skipped by XmlSerializer, so a deserialized object carries
        /// a new default MotionMoveParameterItem.
        /// </summary>
        private MotionMoveParameterItem _pItem = new MotionMoveParameterItem();
        [XmlIgnore]
        public MotionMoveParameterItem PItem
        {
            get { return _pItem; }
            set
            {
                _pItem = value;
                RaisePropertyChanged("PItem");
            }
        }

        /// <summary>
        /// Has no default and is not read by isDataNull, so it stays null until assigned.
        /// </summary>
        private double? max_dis;
        public double? Max_dis
        {
            get { return max_dis; }
            set
            {
                max_dis = value;
                RaisePropertyChanged("Max_dis");
            }
        }

        /// <summary>
        /// 判断数据为空
        /// </summary>
        /// <returns></returns>
        public bool isDataNull()
        {
            // True only when all six of Rows, RowStep, Columns, ColumnStep, Times and Speed are
            // null. Because Times starts at 1 and Speed at 0.1, a freshly created instance returns
            // false; both must be set to null before this can be true.
            if (Rows == null && RowStep == null && Columns == null && ColumnStep == null && Times == null && Speed == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void Copy(IParameter source)
        {
            // A source that is not a RepetitivenessData becomes null through the as cast before it
            // reaches SystemCallHelper.Copy.
            SystemCallHelper.Copy<RepetitivenessData>(this, source as RepetitivenessData);
        }
    }
}
