/*
 * Describes one entry of MotionSysData.Datas as a set of properties that report changes through
 * RaisePropertyChanged. These cover camera identifiers, a grid of start point, rows, columns and
 * steps, angle and offset inputs, offset statistics and circle values. The only setter with logic
 * is YOffset, which recomputes BtnStartEnable on every assignment, so that flag follows the
 * offset. Members marked XmlIgnore, including CalibId, the two result point lists and PItem, are
 * skipped by XmlSerializer. isDataNull reports whether none of the eight grid and direction inputs
 * has been set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Xml.Serialization;
using SemiconductorVisionAlgorithm.SemiParams;
using ZalmeFen.ManagerService;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// Not exported through MEF, unlike the parameter classes; instances are held in
    /// MotionSysData.Datas and found there by Id.
    /// </summary>
    public class MotionSysDataItem : BaseViewModel
    {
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
        /// <summary>
        /// Skipped by XmlSerializer, so after deserialization it stays null until code assigns it;
        /// it also raises no change notification.
        /// </summary>
        [XmlIgnore]
        public string CalibId { get; set; }
        /// <summary>
        /// CameraId and UserDefineCameraId are plain auto-properties: they are not marked
        /// XmlIgnore, but unlike UseUserDefineCameraId between them they raise no change
        /// notification.
        /// </summary>
        public string CameraId { get; set; }
        private bool _useUserDefineCameraId = false;
        public bool UseUserDefineCameraId
        {
            get
            {
                return _useUserDefineCameraId;
            }
            set
            {
                _useUserDefineCameraId = value;
                RaisePropertyChanged("UseUserDefineCameraId");
            }
        }
        public string UserDefineCameraId { get; set; }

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

        private double? xDirSpace;

        public double? XDirSpace
        {
            get { return xDirSpace; }
            set
            {
                xDirSpace = value;
                RaisePropertyChanged("XDirSpace");
            }
        }

        private double? xDeg;

        public double? XDeg
        {
            get { return xDeg; }
            set
            {
                xDeg = value;
                RaisePropertyChanged("XDeg");
            }
        }

        /// <summary>
        /// A public field starting at 0. Writing it directly bypasses the YOffset setter, so
        /// BtnStartEnable is not recomputed. The starting 0 agrees with BtnStartEnable's initial
        /// false under the setter's rule.
        /// </summary>
        public double? yOffset = 0;

        public double? YOffset
        {
            get
            {
                return yOffset;
            }
            set
            {
                // The field is stored before BtnStartEnable is recomputed and before the YOffset
                // notification, so handlers of either notification see the new offset. HasValue is
                // tested first because && short-circuits, and casting a null double? to float
                // would throw InvalidOperationException. After the cast the comparison runs in
                // single precision.
                yOffset = value;
                // The start button is enabled only for a nonzero magnitude below 0.001: 0.0005
                // enables it, while null, 0 and 0.002 disable it.
                if (value.HasValue && 0 < Math.Abs((float)value) && Math.Abs((float)value) < 0.001)
                {
                    BtnStartEnable = true;
                }
                else
                {
                    BtnStartEnable = false;
                }
                RaisePropertyChanged("YOffset");
            }
        }

        /// <summary>
        /// Starts false and its own setter has no logic. The YOffset setter overwrites it on every
        /// assignment, so a value set here directly lasts only until YOffset is set again.
        /// </summary>
        private bool _btnStartEnable = false;
        public bool BtnStartEnable
        {
            get
            {
                return _btnStartEnable;
            }
            set
            {
                _btnStartEnable = value;
                RaisePropertyChanged("BtnStartEnable");
            }
        }

        private double? rotateDeg;

        public double? RotateDeg
        {
            get { return rotateDeg; }
            set
            {
                rotateDeg = value;
                RaisePropertyChanged("RotateDeg");
            }
        }

        /// <summary>
        /// Both result point lists start null and are skipped by XmlSerializer. Their setters raise
        /// no change notification, so replacing a list is not reported to listeners.
        /// </summary>
        private List<Point> resultAxisPoints;
        [XmlIgnore]
        public List<Point> ResultAxisPoints
        {
            get { return resultAxisPoints; }
            set { resultAxisPoints = value; }
        }

        private List<Point> resultRealPoints;
        [XmlIgnore]
        public List<Point> ResultRealPoints
        {
            get { return resultRealPoints; }
            set { resultRealPoints = value; }
        }

        private double? startAxisX;

        public double? StartAxisX
        {
            get { return startAxisX; }
            set
            {
                startAxisX = value;
                RaisePropertyChanged("StartAxisX");
            }
        }

        private double? startAxisY;

        public double? StartAxisY
        {
            get { return startAxisY; }
            set
            {
                startAxisY = value;
                RaisePropertyChanged("StartAxisY");
            }
        }

        /// <summary>
        /// StartRealX and StartRealY start at 0 while StartAxisX and StartAxisY start null; only
        /// the axis pair is read by isDataNull.
        /// </summary>
        private double? startRealX = 0;

        public double? StartRealX
        {
            get { return startRealX; }
            set
            {
                startRealX = value;
                RaisePropertyChanged("StartRealX");
            }
        }

        private double? startRealY = 0;

        public double? StartRealY
        {
            get { return startRealY; }
            set
            {
                startRealY = value;
                RaisePropertyChanged("StartRealY");
            }
        }

        /// <summary>
        /// Rows and Columns are nullable ints and their steps are nullable doubles. All four start
        /// null and all four are checked by isDataNull.
        /// </summary>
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
        /// IsCalib starts true and IsVerify false. The two setters are independent, so nothing here
        /// stops both being true or both false.
        /// </summary>
        private bool isCalib = true;
        public bool IsCalib
        {
            get
            {
                return isCalib;
            }
            set
            {
                isCalib = value;
                RaisePropertyChanged("IsCalib");
            }
        }

        private bool isVerify = false;
        public bool IsVerify
        {
            get
            {
                return isVerify;
            }
            set
            {
                isVerify = value;
                RaisePropertyChanged("IsVerify");
            }
        }
        /// <summary>
        /// Created along with the item, so it is non-null unless replaced with null. Because
        /// XmlSerializer skips it, a deserialized item gets a fresh default MotionMoveParameterItem
        /// from this initializer.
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
        /// Starts at 3.63, the same starting value RepetitivenessData gives its CameraZPos.
        /// </summary>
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
        /// The mean, deviation and maximum offsets for X and Y all start null and have no setter
        /// logic; no member of this class computes them.
        /// </summary>
        private double? x_mean_offset;

        public double? X_mean_offset
        {
            get { return x_mean_offset; }
            set
            {
                x_mean_offset = value;
                RaisePropertyChanged("X_mean_offset");
            }
        }
        private double? x_deviation;

        public double? X_deviation
        {
            get { return x_deviation; }
            set
            {
                x_deviation = value;
                RaisePropertyChanged("X_deviation");
            }
        }


        private double? x_max_offset;

        public double? X_max_offset
        {
            get { return x_max_offset; }
            set
            {
                x_max_offset = value;
                RaisePropertyChanged("X_max_offset");
            }
        }
        private double? y_mean_offset;

        public double? Y_mean_offset
        {
            get { return y_mean_offset; }
            set
            {
                y_mean_offset = value;
                RaisePropertyChanged("Y_mean_offset");
            }
        }
        private double? y_deviation;

        public double? Y_deviation
        {
            get { return y_deviation; }
            set
            {
                y_deviation = value;
                RaisePropertyChanged("Y_deviation");
            }
        }


        private double? y_max_offset;

        public double? Y_max_offset
        {
            get { return y_max_offset; }
            set
            {
                y_max_offset = value;
                RaisePropertyChanged("Y_max_offset");
            }
        }
        private bool isClockwise;

        public bool IsClockwise
        {
            get
            {
                return isClockwise;
            }
            set
            {
                isClockwise = value;
                RaisePropertyChanged("IsClockwise");
            }
        }

        /// <summary>
        /// A public field starting at 1. Unlike yOffset, assigning it directly only skips the
        /// Threshold notification, since this setter has no other logic.
        /// </summary>
        public double? threshold = 1;
        public double? Threshold
        {
            get
            {
                return threshold;
            }
            set
            {
                threshold = value;
                RaisePropertyChanged("Threshold");
            }
        }

        /// <summary>
        /// CenterX, CenterY and Radius are non-nullable and start at 0, so a value never set reads
        /// as 0. isDataNull ignores them.
        /// </summary>
        private double _centerX;
        public double CenterX
        {
            get
            {
                return _centerX;
            }
            set
            {
                _centerX = value;
                RaisePropertyChanged("CenterX");
            }
        }

        private double _centerY;
        public double CenterY
        {
            get
            {
                return _centerY;
            }
            set
            {
                _centerY = value;
                RaisePropertyChanged("CenterY");
            }
        }

        private double _radius;
        public double Radius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
                RaisePropertyChanged("Radius");
            }
        }
        /// <summary>
        /// 判断数据为空
        /// </summary>
        /// <returns></returns>
        public bool isDataNull()
        {
            // Returns true only when all eight of XDirSpace, XDeg, StartAxisX, StartAxisY, Rows,
            // RowStep, Columns and ColumnStep are null. A fresh item returns true because all
            // eight start null. Offsets, RotateDeg, start real positions and results are not
            // considered.
            if (XDirSpace == null && XDeg == null && StartAxisX == null && StartAxisY == null
                && Rows == null && RowStep == null && Columns == null && ColumnStep == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
