/*
 * Extends the motion calibration item with progress counters for multi-plate runs, move delay and
 * axis wait timeout, ruler bounds and a calibration error. Each added property raises a change
 * notice when set. ClearData resets the base geometry and result fields and the counters, but
 * leaves the ruler bounds, CalibError and EnableMoveEvent as they are.
 */
namespace ZalmeFen.Controls.SystemCalib
{
    public class WideRangeMotionDataItem : MotionSysDataItem
    {
        /// <summary>
        /// These initial values are the same ones ClearData restores, so both must change together.
        /// </summary>
        private int _currentCalibPlate = 1; //当前点位板的序号
        private int _calibPlateTotalNumber = 1; //需要做的点位下的总数
        private int _currentCalibPointIndex = 0;//当前点位板所对应的位置点位
        private int _sleepTime = 500; //当前位置移动延时
        private int _waitAxisPositionTimeOut = 10000;     //轮询运动平台当前位置，是否在目标位置的超时时间   
        private bool _enableMoveEvent; //--- 是否开启移动数据到界面的通知机制
        /// <summary>
        /// ClearData leaves the four ruler bounds and the calibration error unchanged.
        /// </summary>
        private double _minRulerX;  //--- X光栅最小值
        private double _minRulerY;  //--- Y光栅最小值
        private double _maxRulerX; //--- X光栅最大值
        private double _maxRulerY; //--- Y光栅最大值
        private double _calibError; //--- 标定误差 单位mm

        public int CurrentCalibPlate
        {
            get
            {
                return _currentCalibPlate;
            }

            set
            {
                _currentCalibPlate = value;

                this.RaisePropertyChanged("CurrentCalibPlate");
            }
        }

        public int CalibPlateTotalNumber
        {
            get
            {
                return _calibPlateTotalNumber;
            }

            set
            {
                _calibPlateTotalNumber = value;

                this.RaisePropertyChanged("CalibPlateTotalNumber");
            }
        }

        public int CurrentCalibPointIndex
        {
            get
            {
                return _currentCalibPointIndex;
            }

            set
            {
                _currentCalibPointIndex = value;

                this.RaisePropertyChanged("CurrentCalibPointIndex");
            }
        }

        public int SleepTime
        {
            get
            {
                return _sleepTime;
            }

            set
            {
                _sleepTime = value;

                this.RaisePropertyChanged("SleepTime");
            }
        }

        public int WaitAxisPositionTimeOut
        {
            get
            {
                return _waitAxisPositionTimeOut;
            }

            set
            {
                _waitAxisPositionTimeOut = value;

                this.RaisePropertyChanged("WaitAxisPositionTimeOut");
            }
        }

        public bool EnableMoveEvent
        {
            get
            {
                return _enableMoveEvent;
            }

            set
            {
                _enableMoveEvent = value;

                this.RaisePropertyChanged("EnableMoveEvent");
            }
        }

        public double MinRulerX
        {
            get
            {
                return _minRulerX;
            }

            set
            {
                _minRulerX = value;

                this.RaisePropertyChanged("MinRulerX");
            }
        }

        public double MinRulerY
        {
            get
            {
                return _minRulerY;
            }

            set
            {
                _minRulerY = value;

                this.RaisePropertyChanged("MinRulerY");
            }
        }

        public double MaxRulerX
        {
            get
            {
                return _maxRulerX;
            }

            set
            {
                _maxRulerX = value;

                this.RaisePropertyChanged("MaxRulerX");
            }
        }

        public double MaxRulerY
        {
            get
            {
                return _maxRulerY;
            }

            set
            {
                _maxRulerY = value;

                this.RaisePropertyChanged("MaxRulerY");
            }
        }

        public double CalibError
        {
            get
            {
                return _calibError;
            }

            set
            {
                _calibError = value;

                this.RaisePropertyChanged("CalibError");
            }
        }

        /// <summary>
        /// Nulls the base grid, start position, Z, threshold and both axes' offset and deviation
        /// results, then puts the flags back in calibration mode: IsCalib true, IsVerify false,
        /// IsClockwise false.
        /// </summary>
        public void ClearData()
        {
            base.XDirSpace = null;
            base.XDeg = null;
            base.RotateDeg = null;
            base.StartAxisX = null;
            base.StartAxisY = null;
            base.Rows = null;
            base.RowStep = null;
            base.Columns = null;
            base.ColumnStep = null;
            base.IsCalib = true;
            base.IsVerify = false;
            base.IsClockwise = false;
            base.CameraZPos = null;
            base.Threshold = null;
            base.X_max_offset = null;
            base.X_deviation = null;
            base.X_mean_offset = null;
            base.Y_max_offset = null;
            base.Y_deviation = null;
            base.Y_mean_offset = null;

            // Uses the setters rather than the fields so bound views get a change notice; values
            // match the field initializers.
            CurrentCalibPlate = 1;
            CurrentCalibPointIndex = 0;
            CalibPlateTotalNumber = 1;
            SleepTime = 500;
            WaitAxisPositionTimeOut = 10000;
        }

    }

}
