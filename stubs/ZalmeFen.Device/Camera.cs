// Stand-in for the camera drivers (ZalmeFen.Device cameras, CameraData, CameraPO,
// DriverLibCommon): devices that can't be had here. A simulated camera that, while grabbing,
// renders an 8-bit grey frame of a light plate with dark discs at stage coordinates, seen at the
// current X/Y axis positions through its pixel size, angle and mirroring; discs on the rotary
// table turn about the table's centre by the R axis position.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Model;

namespace ZalmeFen.Device
{
    public enum CameraTriggerMode
    {
        Off,
        On
    }

    public enum CameraTriggerSource
    {
        Software,
        Line1
    }

    /// <summary>
    /// A dark disc on the plate, or on the rotary table (at R = 0), in stage coordinates.
    /// </summary>
    public class SceneDisc
    {
        public SceneDisc(double x, double y, double radius, bool onTable = false)
        {
            X = x;
            Y = y;
            Radius = radius;
            OnTable = onTable;
        }

        public double X { get; }
        public double Y { get; }
        public double Radius { get; }
        public bool OnTable { get; }
    }

    /// <summary>
    /// With the axes at A, the camera sees stage point S = A + (OffsetX, OffsetY) at the image
    /// centre; a stage point P lies at d = P - S, u = (d.x cos a + d.y sin a) / PixelSize,
    /// v = (-d.x sin a + d.y cos a) / PixelSize, negated by MirrorX / MirrorY, column = W/2 + u,
    /// row = H/2 + v. A disc on the table is first turned counter-clockwise about (TableX, TableY)
    /// by the R axis position in degrees.
    /// </summary>
    public class MwCamera
    {
        public MwCamera(CameraPO connectId, IAxis axisX, IAxis axisY, List<SceneDisc> scene, IAxis axisR = null)
        {
            ConnectId = connectId;
            AxisX = axisX;
            AxisY = axisY;
            Scene = scene;
            AxisR = axisR;
        }

        public object ConnectId { get; }
        public IAxis AxisX { get; }
        public IAxis AxisY { get; }
        public IAxis AxisR { get; }
        public List<SceneDisc> Scene { get; }
        public double TableX { get; set; }
        public double TableY { get; set; }
        public double PixelSize { get; set; } = 0.01;
        public double Angle { get; set; }
        public bool MirrorX { get; set; }
        public bool MirrorY { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public bool IsGrabbing { get; private set; }

        public void StartGrabbing()
        {
            IsGrabbing = true;
        }

        public void StopGrabbing()
        {
            IsGrabbing = false;
        }

        public void SetTriggerSource(CameraTriggerSource source)
        {
        }

        public void SetTriggerMode(CameraTriggerMode mode)
        {
        }

        public CameraData SnapImage(int timeOut)
        {
            if (!IsGrabbing)
            {
                return null;
            }
            var po = (CameraPO)ConnectId;
            int width = po.PixWidth, height = po.PixHeight;
            var buffer = new byte[width * height];
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = 200;
            }
            double a = Angle * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a);
            double sx = AxisX.State.ActualPos + OffsetX, sy = AxisY.State.ActualPos + OffsetY;
            double t = (AxisR?.State.ActualPos ?? 0) * Math.PI / 180, tcos = Math.Cos(t), tsin = Math.Sin(t);
            foreach (var disc in Scene)
            {
                double px = disc.X, py = disc.Y;
                if (disc.OnTable)
                {
                    px = TableX + (disc.X - TableX) * tcos - (disc.Y - TableY) * tsin;
                    py = TableY + (disc.X - TableX) * tsin + (disc.Y - TableY) * tcos;
                }
                double dx = px - sx, dy = py - sy;
                double u = (dx * cos + dy * sin) / PixelSize, v = (-dx * sin + dy * cos) / PixelSize;
                double col = width / 2.0 + (MirrorX ? -u : u), row = height / 2.0 + (MirrorY ? -v : v);
                double r = disc.Radius / PixelSize;
                for (int y = Math.Max(0, (int)(row - r)); y <= Math.Min(height - 1, (int)(row + r) + 1); y++)
                {
                    for (int x = Math.Max(0, (int)(col - r)); x <= Math.Min(width - 1, (int)(col + r) + 1); x++)
                    {
                        if ((y - row) * (y - row) + (x - col) * (x - col) <= r * r)
                        {
                            buffer[y * width + x] = 20;
                        }
                    }
                }
            }
            return new CameraData { BufferData = buffer, Width = (uint)width, Height = (uint)height, Bit = 1 };
        }
    }

    public static class MwCameraE
    {
        public static CameraData SnapImageByHard(MwCamera camera)
        {
            return camera.SnapImage(2000);
        }
    }
}

namespace ZalmeFen.Device.Model
{
    public class CameraData : IDisposable
    {
        public byte[] BufferData { get; set; }
        public uint Width { get; set; }
        public uint Height { get; set; }
        public int Bit { get; set; }

        public void Dispose()
        {
            BufferData = null;
        }
    }
}

namespace ZalmeFen.Device.Drivers
{
    public class CameraPO
    {
        public string ID { get; set; }
        public int PixWidth { get; set; }
        public int PixHeight { get; set; }
    }

    public static class DriverLibCommon
    {
        public static BitmapSource GetBitmap(CameraData cameraData)
        {
            return BitmapSource.Create((int)cameraData.Width, (int)cameraData.Height, 96, 96, PixelFormats.Gray8, null, cameraData.BufferData, (int)cameraData.Width);
        }

        /// <summary>
        /// Saves the frame as a bitmap file.
        /// </summary>
        public static void Save(this BitmapSource bitmap, string path)
        {
            var encoder = new BmpBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
    }
}
