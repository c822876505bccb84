// Stand-in for the vision and calibration library, namespace SemiconductorVisionAlgorithm.SemiCalib:
// the calibration data types (CalibBase, SensorPix, CalibXY, CalibXYT, CalibSensorDistort,
// TruthTableItem, ByTech). Written for this project.
using System.Text.Json.Serialization;

namespace SemiconductorVisionAlgorithm.SemiCalib
{
    /// <summary>Method ids passed where a calibration id is expected.</summary>
    public static class ByTech
    {
        /// <summary>Pixel-to-stage conversion through the sensor calibration (calibration id 0).</summary>
        public const int E_PFMethod = 0;
    }

    /// <summary>Base of the per-camera calibration objects: camera id and calibration id.</summary>
    public class CalibBase
    {
        public string Serial_number { get; set; }
        public int Moudel_id { get; set; }
    }

    /// <summary>
    /// Calibration id 0 of a camera: image size, camera angle Deg (degrees), pixel sizes Xdet/Ydet
    /// (stage units per pixel), direction signs Xdir/Ydir (sign of the column / row change when the
    /// stage moves along +X / +Y; -1 for a camera that is not mirrored), and the camera-relation
    /// affine matrix (6 numbers, null when none).
    /// </summary>
    public class SensorPix : CalibBase
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Xdir { get; set; } = -1;
        public int Ydir { get; set; } = -1;
        public double Deg { get; set; }
        public double Xdet { get; set; }
        public double Ydet { get; set; }
        public double[] AffineMatrix { get; set; }
    }

    /// <summary>Calibration id 1 of a camera: the ruler-to-real affine matrix of the XY stage (6 numbers).</summary>
    public class CalibXY : CalibBase
    {
        public double[] Matrix { get; set; }
    }

    /// <summary>Calibration id 2 of a camera: the rotation centre (X, Y) of the rotary stage.</summary>
    public class CalibXYT : CalibBase
    {
        [JsonConstructor]
        internal CalibXYT()
        {
        }

        public CalibXYT(string id, int calibId, double x, double y, double deg)
        {
            Serial_number = id;
            Moudel_id = calibId;
            X = x;
            Y = y;
            Deg = deg;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Deg { get; set; }
    }

    /// <summary>Camera model values of the plate-description calibration.</summary>
    public class CalibSensorDistort
    {
        public CalibSensorDistort(string id, int calibId, string type, double focus, double kappa, double sx, double sy,
            int cx, int cy, int width, int height)
        {
            Type = type;
            Focus = focus;
            Kappa = kappa;
            Sx = sx;
            Sy = sy;
            Cx = cx;
            Cy = cy;
            ImageWidth = width;
            ImageHeight = height;
        }

        public string Type { get; set; }
        public double Focus { get; set; }
        public double Kappa { get; set; }
        public double Sx { get; set; }
        public double Sy { get; set; }
        public double Cx { get; set; }
        public double Cy { get; set; }
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }
    }

    /// <summary>One row of the XY truth table: nominal (real) position and measured stage (ruler) position.</summary>
    public class TruthTableItem
    {
        public TruthTableItem(double realX, double realY, double rulerX, double rulerY)
        {
            RealX = realX;
            RealY = realY;
            RulerX = rulerX;
            RulerY = rulerY;
        }

        public double RealX { get; set; }
        public double RealY { get; set; }
        public double RulerX { get; set; }
        public double RulerY { get; set; }
    }
}
