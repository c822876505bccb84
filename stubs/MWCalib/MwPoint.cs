// Stand-in for the vision and calibration library, namespace MWCalibDataStruct (MwPoint).
// Written for this project. For pixels an MwPoint is (column, row).
namespace MWCalibDataStruct
{
    public struct MwPoint
    {
        public MwPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}
