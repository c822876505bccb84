/*
 * Holds the settings and results of one measurement pass over a grid of rows and columns, exported
 * through MEF as an IParameter. The settings are grid size and steps, repeat count, speed and
 * camera Z position; the results are mean and max offsets. Every setter stores its value and
 * raises a change notice with the property name. isDataNull tests only the setting fields, and
 * Copy hands field copying to SystemCallHelper.
 */
using System;
using System.ComponentModel.Composition;
using System.Xml.Serialization;
using ZalmeFen.ManagerService;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// MEF export under the IParameter contract lets composition collect this type with the other
    /// calibration parameters.
    /// </summary>
    [Export(typeof(IParameter))]
    public class StraightnessData : CalibParameterBase
    {
        private string id;
        private string name;
        /// <summary>
        /// Rows, Times, Speed and CameraZPos start non-null, so a new instance never counts as
        /// empty in isDataNull; the other fields start null.
        /// </summary>
        private Nullable<int> rows = 1;
        private Nullable<double> rowStep;
        private Nullable<int> columns;
        private Nullable<double> columnStep;
        private Nullable<int> times = 1;
        private Nullable<double> speed = 0.1;
        private Nullable<double> cameraZPos = 3.63;
        /// <summary>
        /// These two hold results and are not checked by isDataNull.
        /// </summary>
        private Nullable<double> mean_offset;
        private Nullable<double> max_offset;

        /// <summary>
        /// Created eagerly so PItem is non-null unless a caller assigns null.
        /// </summary>
        MotionMoveParameterItem _pItem = new MotionMoveParameterItem();


        public StraightnessData()
        {

        }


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

        public Nullable<int> Rows
        {
            get
            {
                return rows;
            }

            set
            {
                rows = value;
                RaisePropertyChanged("Rows");
            }
        }

        public Nullable<double> RowStep
        {
            get
            {
                return rowStep;
            }

            set
            {
                rowStep = value;
                RaisePropertyChanged("RowStep");
            }
        }

        public Nullable<int> Columns
        {
            get
            {
                return columns;
            }

            set
            {
                columns = value;
                RaisePropertyChanged("Columns");
            }
        }

        public Nullable<double> ColumnStep
        {
            get
            {
                return columnStep;
            }

            set
            {
                columnStep = value;
                RaisePropertyChanged("ColumnStep");
            }
        }

        public Nullable<int> Times
        {
            get
            {
                return times;
            }

            set
            {
                times = value;
                RaisePropertyChanged("Times");
            }
        }

        public Nullable<double> Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
                RaisePropertyChanged("Speed");
            }
        }

        public Nullable<double> CameraZPos
        {
            get { return cameraZPos; }
            set
            {
                cameraZPos = value;
                RaisePropertyChanged("CameraZPos");
            }
        }


        /// <summary>
        /// XmlSerializer skips this property, so a deserialized instance keeps the fresh
        /// MotionMoveParameterItem from the field initializer.
        /// </summary>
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

      

        public Nullable<double> Mean_offset
        {
            get { return mean_offset; }
            set
            {
                mean_offset = value;
                RaisePropertyChanged("Mean_offset");
            }
        }

        public Nullable<double> Max_offset
        {
            get { return max_offset; }
            set
            {
                max_offset = value;
                RaisePropertyChanged("Max_offset");
            }
        }

        /// <summary>
        /// True only when all seven setting fields are null; Id, Name and both offsets are ignored.
        /// For a new instance it returns false because Rows starts at 1.
        /// </summary>
        public bool isDataNull()
        {
            return (Rows == null && RowStep == null && Columns == null &&
                       ColumnStep == null && Times == null && Speed == null &&
                       CameraZPos == null);
        }

        /// <summary>
        /// A source of another type casts to null before it reaches the helper.
        /// </summary>
        public override void Copy(IParameter source)
        {
            SystemCallHelper.Copy<StraightnessData>(this, source as StraightnessData);


        }

    }
}
