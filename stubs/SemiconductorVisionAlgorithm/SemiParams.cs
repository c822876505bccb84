// Stand-in for the vision and calibration library, namespace SemiconductorVisionAlgorithm.SemiParams
// (Point, Rectangle1, Camera, Circle, Template). Written for this project; plain .NET only.
using System;

namespace SemiconductorVisionAlgorithm.SemiParams
{
    /// <summary>A 2D point. For pixels X is the row and Y the column; for the stage X and Y are the axes.</summary>
    public class Point
    {
        public Point()
        {
        }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>An axis-parallel pixel rectangle given by its top-left (row1, col1) and bottom-right (row2, col2) corners.</summary>
    public class Rectangle1
    {
        public Rectangle1(double row1, double col1, double row2, double col2)
        {
            Row1 = row1;
            Col1 = col1;
            Row2 = row2;
            Col2 = col2;
        }

        public double Row1 { get; set; }
        public double Col1 { get; set; }
        public double Row2 { get; set; }
        public double Col2 { get; set; }
    }

    /// <summary>An image handed to the algorithms: Ptr points to Height rows of Width 8-bit grey pixels, row-major, no padding.</summary>
    public class Camera
    {
        public Camera()
        {
        }

        public Camera(int height, int width, string type, IntPtr data)
        {
            Height = height;
            Width = width;
            Type = type;
            Ptr = data;
        }

        public IntPtr Ptr { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Type { get; set; }
    }

    /// <summary>A circle in stage coordinates: centre (X, Y) and radius.</summary>
    public class Circle
    {
        public Circle(double x, double y, double r)
        {
            X = x;
            Y = y;
            Radius = r;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Radius { get; set; }
    }

    /// <summary>The template a match was made with (its size in pixels).</summary>
    public class Template
    {
        internal Template(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}
