// Stand-in for the vision and calibration library, namespace SemiconductorVisionAlgorithm.SemiComAlgorithm
// (ComAlgorithm). Written for this project.
using System;
using SemiconductorVisionAlgorithm.SemiParams;

namespace SemiconductorVisionAlgorithm.SemiComAlgorithm
{
    /// <summary>Small geometry helpers.</summary>
    public class ComAlgorithm
    {
        /// <summary>
        /// Orientation of the line from (r1, c1) to (r2, c2), in radians, measured from the column
        /// axis with rows counting downwards, folded into (-pi/2, pi/2]. False for two equal points.
        /// </summary>
        public bool CalculateLineOrientation(double r1, double c1, double r2, double c2, out double phi)
        {
            phi = 0;
            double dr = r2 - r1, dc = c2 - c1;
            if (Math.Abs(dr) < 1e-12 && Math.Abs(dc) < 1e-12)
            {
                return false;
            }
            phi = Math.Atan2(-dr, dc);
            if (phi > Math.PI / 2)
            {
                phi -= Math.PI;
            }
            else if (phi <= -Math.PI / 2)
            {
                phi += Math.PI;
            }
            return true;
        }

        /// <summary>Radians to degrees.</summary>
        public bool CalculateLineDeg(double phi, out double deg)
        {
            deg = phi * 180.0 / Math.PI;
            return !double.IsNaN(deg);
        }

        /// <summary>Rotates src about centre by deg degrees (counter-clockwise for positive deg).</summary>
        public bool CalculateCentreRotation(Point src, Point centre, double deg, ref Point dst)
        {
            if (src == null || centre == null)
            {
                return false;
            }
            double a = deg * Math.PI / 180.0, cos = Math.Cos(a), sin = Math.Sin(a);
            double dx = src.X - centre.X, dy = src.Y - centre.Y;
            dst = new Point(centre.X + dx * cos - dy * sin, centre.Y + dx * sin + dy * cos);
            return true;
        }
    }
}
