/*
 * Holds one camera's entry for large-field calibration: an id and a name, the camera's width and
 * height, and five X/Y point coordinates. Every setter stores the value and then raises
 * PropertyChanged through BaseViewModel with the property's name, even when the value is
 * unchanged, so bound views refresh on each assignment.
 */
using ZalmeFen.ManagerService;

namespace ZalmeFen.Controls.SystemCalib.CalibData
{
    /// <summary>
    /// 大视场标定：一台相机的五个标定点
    /// </summary>
    public class LargeFieldDataItem : BaseViewModel
    {
        private string id;
        private string name;
        /// <summary>
        /// Plain ints, so an unset width or height reads as 0 rather than as missing.
        /// </summary>
        private int cameraWidth;
        private int cameraHeight;
        /// <summary>
        /// Nullable, so a coordinate can stay null until it is given, which a plain 0 could not
        /// tell apart from a real coordinate at zero.
        /// </summary>
        private double? point1X;
        private double? point1Y;
        private double? point2X;
        private double? point2Y;
        private double? point3X;
        private double? point3Y;
        private double? point4X;
        private double? point4Y;
        private double? point5X;
        private double? point5Y;

        public string Id
        {
            get { return id; }
            // The event name is a literal string, so renaming a property without renaming its
            // string leaves bindings to the new name without updates.
            set { id = value; RaisePropertyChanged("Id"); }
        }

        public string Name
        {
            get { return name; }
            set { name = value; RaisePropertyChanged("Name"); }
        }

        public int CameraWidth
        {
            get { return cameraWidth; }
            set { cameraWidth = value; RaisePropertyChanged("CameraWidth"); }
        }

        public int CameraHeight
        {
            get { return cameraHeight; }
            set { cameraHeight = value; RaisePropertyChanged("CameraHeight"); }
        }

        public double? Point1X
        {
            get { return point1X; }
            set { point1X = value; RaisePropertyChanged("Point1X"); }
        }

        public double? Point1Y
        {
            get { return point1Y; }
            set { point1Y = value; RaisePropertyChanged("Point1Y"); }
        }

        public double? Point2X
        {
            get { return point2X; }
            set { point2X = value; RaisePropertyChanged("Point2X"); }
        }

        public double? Point2Y
        {
            get { return point2Y; }
            set { point2Y = value; RaisePropertyChanged("Point2Y"); }
        }

        public double? Point3X
        {
            get { return point3X; }
            set { point3X = value; RaisePropertyChanged("Point3X"); }
        }

        public double? Point3Y
        {
            get { return point3Y; }
            set { point3Y = value; RaisePropertyChanged("Point3Y"); }
        }

        public double? Point4X
        {
            get { return point4X; }
            set { point4X = value; RaisePropertyChanged("Point4X"); }
        }

        public double? Point4Y
        {
            get { return point4Y; }
            set { point4Y = value; RaisePropertyChanged("Point4Y"); }
        }

        public double? Point5X
        {
            get { return point5X; }
            set { point5X = value; RaisePropertyChanged("Point5X"); }
        }

        public double? Point5Y
        {
            get { return point5Y; }
            set { point5Y = value; RaisePropertyChanged("Point5Y"); }
        }
    }
}
