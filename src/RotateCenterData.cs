/*
 * Holds a start angle and angle step, five axis points and five pixel points, two pairs of
 * rotation-centre coordinates, a verification angle, current and rotated real positions, and two
 * deviations. Every value is a property that calls RaisePropertyChanged after storing, and no
 * member is marked XmlIgnore. The class is exported to MEF as an IParameter. isDataNull looks only
 * at the start angle, the step and the axis points. Copy passes the transfer to
 * SystemCallHelper.Copy.
 */
using System.ComponentModel.Composition;
using ZalmeFen.ManagerService;

namespace ZalmeFen.Controls.SystemCalib
{
    [Export(typeof(IParameter))]
    public class RotateCenterData : CalibParameterBase
    {
        /// <summary>
        /// Id and Name take no part in isDataNull.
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
                // Every setter in this class stores first and then notifies with the property name
                // as a literal, so listeners read the new value; a rename must update the literal
                // too.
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
        /// IsForwardRotate, IsProductCalib and IsClockwise all start false, and none of their
        /// setters touches the others.
        /// </summary>
        private bool isForwardRotate;
        public bool IsForwardRotate
        {
            get { return isForwardRotate; }
            set { isForwardRotate = value; RaisePropertyChanged("IsForwardRotate"); }
        }

        private bool isProductCalib;
        public bool IsProductCalib
        {
            get
            {
                return isProductCalib;
            }
            set
            {
                isProductCalib = value;
                RaisePropertyChanged("IsProductCalib");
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

        #region 启动标定点位

        /// <summary>
        /// StartDeg and DegSpace are both nullable and both checked by isDataNull, so setting
        /// either one makes that check return false.
        /// </summary>
        private double? startDeg;

        public double? StartDeg
        {
            get { return startDeg; }
            set
            {
                startDeg = value;
                RaisePropertyChanged("StartDeg");
            }
        }

        private double? degSpace;

        public double? DegSpace//角度间隔
        {
            get { return degSpace; }
            set
            {
                degSpace = value;
                RaisePropertyChanged("DegSpace");
            }
        }

        /// <summary>
        /// Axis point 1 is declared before the pixel points and axis points 2 to 5 after them.
        /// isDataNull names each member, so this order does not affect it.
        /// </summary>
        private double? axisPoint1X;

        public double? AxisPoint1X
        {
            get { return axisPoint1X; }
            set
            {
                axisPoint1X = value;
                RaisePropertyChanged("AxisPoint1X");
            }
        }

        private double? axisPoint1Y;

        public double? AxisPoint1Y
        {
            get { return axisPoint1Y; }
            set
            {
                axisPoint1Y = value;
                RaisePropertyChanged("AxisPoint1Y");
            }
        }
        /// <summary>
        /// None of the ten pixel coordinates is read by isDataNull, so an instance with only pixel
        /// points set still counts as empty.
        /// </summary>
        private double? pixPoint1X;

        public double? PixPoint1X
        {
            get { return pixPoint1X; }
            set
            {
                pixPoint1X = value;
                RaisePropertyChanged("PixPoint1X");
            }
        }

        private double? pixPoint1Y;

        public double? PixPoint1Y
        {
            get { return pixPoint1Y; }
            set
            {
                pixPoint1Y = value;
                RaisePropertyChanged("PixPoint1Y");
            }
        }

        private double? pixPoint2X;

        public double? PixPoint2X
        {
            get { return pixPoint2X; }
            set
            {
                pixPoint2X = value;
                RaisePropertyChanged("PixPoint2X");
            }
        }

        private double? pixPoint2Y;

        public double? PixPoint2Y
        {
            get { return pixPoint2Y; }
            set
            {
                pixPoint2Y = value;
                RaisePropertyChanged("PixPoint2Y");
            }
        }

        private double? pixPoint3X;

        public double? PixPoint3X
        {
            get { return pixPoint3X; }
            set
            {
                pixPoint3X = value;
                RaisePropertyChanged("PixPoint3X");
            }
        }

        private double? pixPoint3Y;

        public double? PixPoint3Y
        {
            get { return pixPoint3Y; }
            set
            {
                pixPoint3Y = value;
                RaisePropertyChanged("PixPoint3Y");
            }
        }

        private double? pixPoint4X;

        public double? PixPoint4X
        {
            get { return pixPoint4X; }
            set
            {
                pixPoint4X = value;
                RaisePropertyChanged("PixPoint4X");
            }
        }

        private double? pixPoint4Y;

        public double? PixPoint4Y
        {
            get { return pixPoint4Y; }
            set
            {
                pixPoint4Y = value;
                RaisePropertyChanged("PixPoint4Y");
            }
        }

        private double? pixPoint5X;

        public double? PixPoint5X
        {
            get { return pixPoint5X; }
            set
            {
                pixPoint5X = value;
                RaisePropertyChanged("PixPoint5X");
            }
        }

        private double? pixPoint5Y;

        public double? PixPoint5Y
        {
            get { return pixPoint5Y; }
            set
            {
                pixPoint5Y = value;
                RaisePropertyChanged("PixPoint5Y");
            }
        }

        /// <summary>
        /// AxisPoint2X through AxisPoint5Y complete the five axis pairs begun by AxisPoint1X and
        /// AxisPoint1Y; all ten are checked by isDataNull.
        /// </summary>
        private double? axisPoint2X;

        public double? AxisPoint2X
        {
            get { return axisPoint2X; }
            set
            {
                axisPoint2X = value;
                RaisePropertyChanged("AxisPoint2X");
            }
        }

        private double? axisPoint2Y;

        public double? AxisPoint2Y
        {
            get { return axisPoint2Y; }
            set
            {
                axisPoint2Y = value;
                RaisePropertyChanged("AxisPoint2Y");
            }
        }

        private double? axisPoint3X;

        public double? AxisPoint3X
        {
            get { return axisPoint3X; }
            set
            {
                axisPoint3X = value;
                RaisePropertyChanged("AxisPoint3X");
            }
        }

        private double? axisPoint3Y;

        public double? AxisPoint3Y
        {
            get { return axisPoint3Y; }
            set
            {
                axisPoint3Y = value;
                RaisePropertyChanged("AxisPoint3Y");
            }
        }

        private double? axisPoint4X;

        public double? AxisPoint4X
        {
            get { return axisPoint4X; }
            set
            {
                axisPoint4X = value;
                RaisePropertyChanged("AxisPoint4X");
            }
        }

        private double? axisPoint4Y;

        public double? AxisPoint4Y
        {
            get { return axisPoint4Y; }
            set
            {
                axisPoint4Y = value;
                RaisePropertyChanged("AxisPoint4Y");
            }
        }

        private double? axisPoint5X;

        public double? AxisPoint5X
        {
            get { return axisPoint5X; }
            set
            {
                axisPoint5X = value;
                RaisePropertyChanged("AxisPoint5X");
            }
        }

        private double? axisPoint5Y;

        public double? AxisPoint5Y
        {
            get { return axisPoint5Y; }
            set
            {
                axisPoint5Y = value;
                RaisePropertyChanged("AxisPoint5Y");
            }
        }

        /// <summary>
        /// RotateCenterX/Y and RotateCenterRulerX/Y are two separate nullable pairs. No setter here
        /// derives one from the other, and neither pair affects isDataNull.
        /// </summary>
        private double? rotateCenterX;

        public double? RotateCenterX
        {
            get { return rotateCenterX; }
            set
            {
                rotateCenterX = value;
                RaisePropertyChanged("RotateCenterX");
            }
        }

        private double? rotateCenterY;

        public double? RotateCenterY
        {
            get { return rotateCenterY; }
            set
            {
                rotateCenterY = value;
                RaisePropertyChanged("RotateCenterY");
            }
        }

        private double? rotateCenterRulerX;

        public double? RotateCenterRulerX
        {
            get { return rotateCenterRulerX; }
            set
            {
                rotateCenterRulerX = value;
                RaisePropertyChanged("RotateCenterRulerX");
            }
        }

        private double? rotateCenterRulerY;

        public double? RotateCenterRulerY
        {
            get { return rotateCenterRulerY; }
            set
            {
                rotateCenterRulerY = value;
                RaisePropertyChanged("RotateCenterRulerY");
            }
        }

        /// <summary>
        /// VerifyRotateDeg and the CurrentReal and RotateReal pairs are nullable, have no defaults
        /// and no setter logic, and lie outside isDataNull.
        /// </summary>
        private double? verifyRotateDeg;

        public double? VerifyRotateDeg
        {
            get { return verifyRotateDeg; }
            set
            {
                verifyRotateDeg = value;
                RaisePropertyChanged("VerifyRotateDeg");
            }
        }

        private double? currentRealX;
        public double? CurrentRealX
        {
            get { return currentRealX; }
            set
            {
                currentRealX = value;
                RaisePropertyChanged("CurrentRealX");
            }
        }
        private double? currentRealY;
        public double? CurrentRealY
        {
            get { return currentRealY; }
            set
            {
                currentRealY = value;
                RaisePropertyChanged("CurrentRealY");
            }
        }

        private double? rotateRealX;
        public double? RotateRealX
        {
            get { return rotateRealX; }
            set
            {
                rotateRealX = value;
                RaisePropertyChanged("RotateRealX");
            }
        }
        private double? rotateRealY;

        public double? RotateRealY
        {
            get { return rotateRealY; }
            set
            {
                rotateRealY = value;
                RaisePropertyChanged("RotateRealY");
            }
        }

        /// <summary>
        /// DeviationX and DeviationY are non-nullable and start at 0, so an unset deviation reads
        /// as 0 rather than null.
        /// </summary>
        private double deviationX;
        public double DeviationX
        {
            get { return deviationX; }
            set
            {
                deviationX = value;
                RaisePropertyChanged("DeviationX");
            }
        }
        private double deviationY;

        public double DeviationY
        {
            get { return deviationY; }
            set
            {
                deviationY = value;
                RaisePropertyChanged("DeviationY");
            }
        }
        #endregion


        /// <summary>
        /// 判断数据为空
        /// </summary>
        /// <returns></returns>
        public bool isDataNull()
        {
            // True only when all twelve of StartDeg, DegSpace and the five AxisPoint X/Y pairs are
            // null, so a fresh instance returns true. Example: setting only AxisPoint5Y = 0 makes
            // it false, while setting every PixPoint value leaves it true.
            if (StartDeg == null && DegSpace == null && AxisPoint1X == null && AxisPoint1Y == null
                && AxisPoint2X == null && AxisPoint2Y == null && AxisPoint3X == null && AxisPoint3Y == null
                && AxisPoint4X == null && AxisPoint4Y == null && AxisPoint5X == null && AxisPoint5Y == null)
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
            // The as cast turns a source of another parameter type into null before
            // SystemCallHelper.Copy receives it, with RotateCenterData as the generic argument.
            SystemCallHelper.Copy<RotateCenterData>(this, source as RotateCenterData);
        }
    }
}
