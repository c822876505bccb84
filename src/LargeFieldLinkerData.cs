/*
 * Holds an identifier, a name, five pairs of nullable axis coordinates and five pairs of nullable
 * real coordinates. It is exported through MEF under the IParameter contract. Every setter stores
 * its value and then calls RaisePropertyChanged, with no validation and no derived values. Two
 * checks report whether none, or not all, of the twenty coordinates have been set. Copy passes the
 * transfer of values from another instance to SystemCallHelper.
 */
using System.ComponentModel.Composition;
using System.Xml.Serialization;
using ZalmeFen.ManagerService;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// The Export attribute registers the class under the IParameter contract rather than its own
    /// type, so MEF imports that ask for IParameter receive an instance of this class among the
    /// others exported that way.
    /// </summary>
    [Export(typeof(IParameter))]
    public class LargeFieldLinkerData : CalibParameterBase
    {
        /// <summary>
        /// Id and Name are not examined by either completeness check below; only the twenty
        /// coordinates are.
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
                // Storing before notifying means listeners read the new value. The literal must
                // match the property name exactly, so a rename has to update this string as well.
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

        /// <summary>
        /// Nullable, so an unset coordinate can be told apart from one set to 0; both checks below
        /// rely on null meaning "not set".
        /// </summary>
        private double? axisPosX;
        public double? AxisPosX
        {
            get { return axisPosX; }
            set
            {
                axisPosX = value;
                RaisePropertyChanged("AxisPosX");
            }
        }

        private double? axisPosY;
        public double? AxisPosY
        {
            get { return axisPosY; }
            set
            {
                axisPosY = value;
                RaisePropertyChanged("AxisPosY");
            }
        }

        /// <summary>
        /// The numbered suffixes 2 to 5 continue the first pair, which has no suffix, giving five
        /// axis X/Y pairs in all.
        /// </summary>
        private double? axisPosX2;
        public double? AxisPosX2
        {
            get { return axisPosX2; }
            set
            {
                axisPosX2 = value;
                RaisePropertyChanged("AxisPosX2");
            }
        }

        private double? axisPosY2;
        public double? AxisPosY2
        {
            get { return axisPosY2; }
            set
            {
                axisPosY2 = value;
                RaisePropertyChanged("AxisPosY2");
            }
        }

        private double? axisPosX3;
        public double? AxisPosX3
        {
            get { return axisPosX3; }
            set
            {
                axisPosX3 = value;
                RaisePropertyChanged("AxisPosX3");
            }
        }

        private double? axisPosY3;
        public double? AxisPosY3
        {
            get { return axisPosY3; }
            set
            {
                axisPosY3 = value;
                RaisePropertyChanged("AxisPosY3");
            }
        }

        private double? axisPosX4;
        public double? AxisPosX4
        {
            get { return axisPosX4; }
            set
            {
                axisPosX4 = value;
                RaisePropertyChanged("AxisPosX4");
            }
        }

        private double? axisPosY4;
        public double? AxisPosY4
        {
            get { return axisPosY4; }
            set
            {
                axisPosY4 = value;
                RaisePropertyChanged("AxisPosY4");
            }
        }

        private double? axisPosX5;
        public double? AxisPosX5
        {
            get { return axisPosX5; }
            set
            {
                axisPosX5 = value;
                RaisePropertyChanged("AxisPosX5");
            }
        }

        private double? axisPosY5;
        public double? AxisPosY5
        {
            get { return axisPosY5; }
            set
            {
                axisPosY5 = value;
                RaisePropertyChanged("AxisPosY5");
            }
        }

        /// <summary>
        /// The real coordinates follow the same numbering as the axis ones: an unsuffixed pair
        /// first, then suffixes 2 to 5.
        /// </summary>
        private double? realPosX;
        public double? RealPosX
        {
            get { return realPosX; }
            set
            {
                realPosX = value;
                RaisePropertyChanged("RealPosX");
            }
        }

        private double? realPosY;
        public double? RealPosY
        {
            get { return realPosY; }
            set
            {
                realPosY = value;
                RaisePropertyChanged("RealPosY");
            }
        }

        private double? realPosX2;
        public double? RealPosX2
        {
            get { return realPosX2; }
            set
            {
                realPosX2 = value;
                RaisePropertyChanged("RealPosX2");
            }
        }

        private double? realPosY2;
        public double? RealPosY2
        {
            get { return realPosY2; }
            set
            {
                realPosY2 = value;
                RaisePropertyChanged("RealPosY2");
            }
        }

        private double? realPosX3;
        public double? RealPosX3
        {
            get { return realPosX3; }
            set
            {
                realPosX3 = value;
                RaisePropertyChanged("RealPosX3");
            }
        }

        private double? realPosY3;
        public double? RealPosY3
        {
            get { return realPosY3; }
            set
            {
                realPosY3 = value;
                RaisePropertyChanged("RealPosY3");
            }
        }

        private double? realPosX4;
        public double? RealPosX4
        {
            get { return realPosX4; }
            set
            {
                realPosX4 = value;
                RaisePropertyChanged("RealPosX4");
            }
        }

        private double? realPosY4;
        public double? RealPosY4
        {
            get { return realPosY4; }
            set
            {
                realPosY4 = value;
                RaisePropertyChanged("RealPosY4");
            }
        }

        private double? realPosX5;
        public double? RealPosX5
        {
            get { return realPosX5; }
            set
            {
                realPosX5 = value;
                RaisePropertyChanged("RealPosX5");
            }
        }

        private double? realPosY5;
        public double? RealPosY5
        {
            get { return realPosY5; }
            set
            {
                realPosY5 = value;
                RaisePropertyChanged("RealPosY5");
            }
        }

        /// <summary>
        /// 判断数据为空
        /// </summary>
        /// <returns></returns>
        public bool isDataNull()
        {
            // Returns true only when all twenty coordinates are null; a single value set, even 0,
            // makes it false. Example: setting only RealPosY5 = 0 gives false here while
            // isDataNotComplete still gives true.
            if (AxisPosX == null && AxisPosY == null
                && AxisPosX2 == null && AxisPosY2 == null
                && AxisPosX3 == null && AxisPosY3 == null
                && AxisPosX4 == null && AxisPosY4 == null
                && AxisPosX5 == null && AxisPosY5 == null
                && RealPosX == null && RealPosY == null
                && RealPosX2 == null && RealPosY2 == null
                && RealPosX3 == null && RealPosY3 == null
                && RealPosX4 == null && RealPosY4 == null
                && RealPosX5 == null && RealPosY5 == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 判断数据不完整
        /// </summary>
        /// <returns></returns>
        public bool isDataNotComplete()
        {
            // Returns false only when all twenty coordinates hold a value, and true if any one is
            // null. With isDataNull this gives three states: all null (both true), partly set
            // (isDataNull false, this true) and fully set (both false). The pair isDataNull true
            // with this false cannot occur.
            if (AxisPosX != null && AxisPosY != null
                && AxisPosX2 != null && AxisPosY2 != null
                && AxisPosX3 != null && AxisPosY3 != null
                && AxisPosX4 != null && AxisPosY4 != null
                && AxisPosX5 != null && AxisPosY5 != null
                && RealPosX != null && RealPosY != null
                && RealPosX2 != null && RealPosY2 != null
                && RealPosX3 != null && RealPosY3 != null
                && RealPosX4 != null && RealPosY4 != null
                && RealPosX5 != null && RealPosY5 != null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public override void Copy(IParameter source)
        {
            // The source is cast with as, so a source that is not a LargeFieldLinkerData reaches
            // SystemCallHelper.Copy as null; what happens then is decided inside that helper.
            SystemCallHelper.Copy<LargeFieldLinkerData>(this, source as LargeFieldLinkerData);
        }

    }

}
