// Stand-in for the vision and calibration library, type SemiconductorVisionAlgorithm.SemiCalib.CalibManager.
// Written for this project: a small working replacement computing everything with plain math.
//
// Conventions (shared with the camera simulation in stubs/ZalmeFen.Device):
// - A pixel Point is X = row, Y = column, as Rectangle1(row1, col1, row2, col2); pixel coordinates are
//   pixel indices. An image is Width x Height; its centre is (row Height/2, column Width/2).
// - MWCalib's MwPoint takes (column, row).
// - With the axes at stage position A the camera sees the stage point S = A + O at the image centre
//   (O: the camera's fixed offset). A stage point P appears at d = P - S,
//   u = ( d.x cos t + d.y sin t) / p, v = (-d.x sin t + d.y cos t) / p, u negated when mirrored in X,
//   v negated when mirrored in Y; column = W/2 + u, row = H/2 + v (t the camera angle in degrees, p the
//   pixel size in stage units per pixel).
// - Hence moving the axes by d brings a mark seen at that offset to the centre. The SensorPix holds
//   the calibrated Deg (= t), Xdet, Ydet (pixel sizes) and Xdir, Ydir (sign of the column / row
//   change for a +X / +Y stage move: -1 for an unmirrored camera), and
//   d = R(Deg) * (-Xdir * Xdet * (column - W/2), -Ydir * Ydet * (row - H/2)).
// - get_real_by_pixel(id, calibId, ruler, pix) returns ruler + d (the stage position that centres
//   pix); with distortion = true it returns d alone (its callers add the current position), after
//   undistorting pix through the camera's lens model when there is one.
// - Calibration ids: 0 = sensor (SensorPix, also holding the camera-relation affine), 1 = XY motion
//   (CalibXY: ruler -> real affine), 2 = XYT (CalibXYT: rotation centre). Kept in memory per camera
//   and saved as JSON files "<camera>.sensor.json", ".xy.json", ".xyt.json", ".lens.json" in the
//   directory given to save_calib_params / init_calib_params.
// - Affine matrices are 6 numbers {a, b, c, d, e, f}: x' = a x + b y + c, y' = d x + e y + f.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using SemiconductorVisionAlgorithm.SemiParams;

namespace SemiconductorVisionAlgorithm.SemiCalib
{
    /// <summary>One camera's radial lens model (pixel coordinates: Cx = centre row, Cy = centre column).</summary>
    internal sealed class LensModel
    {
        public string Id { get; set; }
        public double Cx { get; set; }
        public double Cy { get; set; }
        public double Norm { get; set; }
        public double K1 { get; set; }
        public double[] Affine { get; set; }
        public double Rms { get; set; }
    }

    public class CalibManager
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<(string, int), CalibBase> Objects = new Dictionary<(string, int), CalibBase>();
        private static readonly Dictionary<string, LensModel> Lenses = new Dictionary<string, LensModel>();
        private static readonly Dictionary<string, (int W, int H)> SeenSizes = new Dictionary<string, (int W, int H)>();
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { WriteIndented = true };
        private static (int W, int H) lastSize;
        private static string dataDir;

        public static CalibManager Instance { get; } = new CalibManager();

        /// <summary>The in-memory calibration object of a camera (0 sensor, 1 XY, 2 XYT), or null.</summary>
        public static CalibBase Get_Calib_Object(string id, int calibId)
        {
            lock (Sync)
            {
                return id != null && Objects.TryGetValue((id, calibId), out var o) ? o : null;
            }
        }

        #region shared helpers (also used by WaferRecips and the MWCalib stand-in)

        /// <summary>Remembers the size of an image seen for a camera (id may be null: only "last seen").</summary>
        internal static void NoteImageSize(string id, int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                return;
            }
            lock (Sync)
            {
                lastSize = (width, height);
                if (id != null)
                {
                    SeenSizes[id] = (width, height);
                }
            }
        }

        /// <summary>Image size of a camera: its SensorPix, else the last image seen for it, else the last image seen at all.</summary>
        internal static bool TryGetImageSize(string id, out int width, out int height)
        {
            if (TryGetOwnImageSize(id, out width, out height))
            {
                return true;
            }
            lock (Sync)
            {
                (width, height) = lastSize;
            }
            return width > 0 && height > 0;
        }

        /// <summary>Image size of a camera from its SensorPix, else from the last image seen for that camera id.</summary>
        internal static bool TryGetOwnImageSize(string id, out int width, out int height)
        {
            width = height = 0;
            if (id == null)
            {
                return false;
            }
            lock (Sync)
            {
                var s = Get(id, 0) as SensorPix;
                if (s != null && s.Width > 0 && s.Height > 0)
                {
                    (width, height) = (s.Width, s.Height);
                }
                else if (SeenSizes.TryGetValue(id, out var seen))
                {
                    (width, height) = seen;
                }
            }
            return width > 0 && height > 0;
        }

        /// <summary>
        /// The 2x2 matrix {a00, a01, a10, a11} taking a pixel offset (column - W/2, row - H/2) to the
        /// stage move that centres it, from the camera's SensorPix; false when it is not calibrated.
        /// </summary>
        internal static bool TryGetSensorMatrix(string id, out double[] a)
        {
            SensorPix s;
            lock (Sync)
            {
                s = id == null ? null : Get(id, 0) as SensorPix;
            }
            return SensorMatrix(s, out a);
        }

        internal static string SafeName(string id)
        {
            var chars = id.ToCharArray();
            var bad = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (bad.Contains(chars[i]))
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>Writes a small text report: to path itself, or to "&lt;camera&gt;_&lt;name&gt;.txt" when path is a directory.</summary>
        internal static void WriteReport(string path, string id, string name, IEnumerable<string> lines)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }
            try
            {
                bool isDir = Directory.Exists(path) || Path.GetExtension(path) == string.Empty;
                string file = isDir ? Path.Combine(path, SafeName(id ?? "camera") + "_" + name + ".txt") : path;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                File.WriteAllLines(file, lines);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static CalibBase Get(string id, int slot)
        {
            return Objects.TryGetValue((id, slot), out var o) ? o : null;
        }

        private static int Dir(int v) => v > 0 ? 1 : -1;

        private static bool SensorMatrix(SensorPix s, out double[] a)
        {
            a = null;
            if (s == null || !(s.Xdet > 0) || !(s.Ydet > 0))
            {
                return false;
            }
            double t = s.Deg * Math.PI / 180, cos = Math.Cos(t), sin = Math.Sin(t);
            double sx = -Dir(s.Xdir) * s.Xdet, sy = -Dir(s.Ydir) * s.Ydet;
            a = new[] { cos * sx, -sin * sy, sin * sx, cos * sy };
            return true;
        }

        /// <summary>The camera's SensorPix, created (unmirrored defaults, seen image size) when missing. Call under Sync.</summary>
        private static SensorPix SensorFor(string id)
        {
            if (!(Get(id, 0) is SensorPix s))
            {
                s = new SensorPix { Serial_number = id, Moudel_id = 0, Xdir = -1, Ydir = -1 };
                Objects[(id, 0)] = s;
            }
            if ((s.Width <= 0 || s.Height <= 0) && (SeenSizes.TryGetValue(id, out var size) || (size = lastSize).W > 0))
            {
                s.Width = size.W;
                s.Height = size.H;
            }
            return s;
        }

        private static double[] Relation(string id)
        {
            lock (Sync)
            {
                var m = id == null ? null : (Get(id, 0) as SensorPix)?.AffineMatrix;
                return m != null && m.Length >= 6 ? m : null;
            }
        }

        private static double[] Motion(string id1, string id2)
        {
            lock (Sync)
            {
                foreach (var id in new[] { id1, id2 })
                {
                    var m = id == null ? null : (Get(id, 1) as CalibXY)?.Matrix;
                    if (m != null && m.Length >= 6)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        /// <summary>Stage move (dx, dy) that brings pixel pix (row, column) of camera id to the image centre.</summary>
        private static bool PixelOffset(string id, Point pix, bool lens, out double dx, out double dy)
        {
            dx = dy = 0;
            if (id == null || pix == null || !TryGetSensorMatrix(id, out var a) || !TryGetImageSize(id, out int w, out int h))
            {
                return false;
            }
            double row = pix.X, col = pix.Y;
            LensModel l = null;
            if (lens)
            {
                lock (Sync)
                {
                    Lenses.TryGetValue(id, out l);
                }
            }
            if (l != null)
            {
                CalibMath.Undistort(l.K1, l.Cx, l.Cy, l.Norm, row, col, out row, out col);
            }
            double u = col - w / 2.0, v = row - h / 2.0;
            dx = a[0] * u + a[1] * v;
            dy = a[2] * u + a[3] * v;
            return true;
        }

        #endregion

        #region storage

        /// <summary>Loads every calibration file found in dir into memory.</summary>
        public bool init_calib_params(string dir)
        {
            if (string.IsNullOrEmpty(dir))
            {
                return false;
            }
            lock (Sync)
            {
                dataDir = dir;
            }
            if (!Directory.Exists(dir))
            {
                return false;
            }
            foreach (var file in Directory.GetFiles(dir, "*.json"))
            {
                try
                {
                    string text = File.ReadAllText(file);
                    CalibBase obj = null;
                    if (file.EndsWith(".sensor.json", StringComparison.Ordinal))
                    {
                        obj = JsonSerializer.Deserialize<SensorPix>(text, Json);
                    }
                    else if (file.EndsWith(".xy.json", StringComparison.Ordinal))
                    {
                        obj = JsonSerializer.Deserialize<CalibXY>(text, Json);
                    }
                    else if (file.EndsWith(".xyt.json", StringComparison.Ordinal))
                    {
                        obj = JsonSerializer.Deserialize<CalibXYT>(text, Json);
                    }
                    else if (file.EndsWith(".lens.json", StringComparison.Ordinal))
                    {
                        var lens = JsonSerializer.Deserialize<LensModel>(text, Json);
                        if (lens?.Id != null && lens.Norm > 0)
                        {
                            lock (Sync)
                            {
                                Lenses[lens.Id] = lens;
                            }
                        }
                    }
                    if (obj?.Serial_number != null)
                    {
                        lock (Sync)
                        {
                            Objects[(obj.Serial_number, SlotOf(obj))] = obj;
                        }
                    }
                }
                catch (JsonException)
                {
                }
                catch (IOException)
                {
                }
            }
            return true;
        }

        /// <summary>Puts the object in memory (replacing the camera's one of the same kind) and writes it under dir.</summary>
        public bool save_calib_params(string dir, CalibBase calib)
        {
            if (calib == null || string.IsNullOrEmpty(calib.Serial_number) || KindOf(calib) == null)
            {
                return false;
            }
            lock (Sync)
            {
                Objects[(calib.Serial_number, SlotOf(calib))] = calib;
                if (!string.IsNullOrEmpty(dir))
                {
                    dataDir = dir;
                }
            }
            return WriteJson(dir, calib.Serial_number, KindOf(calib), calib);
        }

        private static string KindOf(CalibBase o) => o is SensorPix ? "sensor" : o is CalibXY ? "xy" : o is CalibXYT ? "xyt" : null;

        private static int SlotOf(CalibBase o) => o is SensorPix ? 0 : o is CalibXY ? 1 : 2;

        private static bool WriteJson(string dir, string id, string kind, object value)
        {
            if (string.IsNullOrEmpty(dir))
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, SafeName(id) + "." + kind + ".json"), JsonSerializer.Serialize(value, value.GetType(), Json));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        #endregion

        #region circles and grids

        /// <summary>Centre {row, column} of the dark pixels of the whole image; false when there are none.</summary>
        public bool calib_edge_circle(Camera image, string id, int calibId, string dir, out double[] pt)
        {
            return FindCircle(image, id, null, out pt);
        }

        /// <summary>Centre {row, column} of the dark pixels inside roi; false when there are none.</summary>
        public bool calib_edge_circle_by_roi(Camera image, string id, int calibId, Rectangle1 roi, string dir, out double[] pt)
        {
            return FindCircle(image, id, roi, out pt);
        }

        private static bool FindCircle(Camera image, string id, Rectangle1 roi, out double[] pt)
        {
            pt = new double[2];
            var img = GreyImage.From(image);
            if (img == null)
            {
                return false;
            }
            NoteImageSize(id, img.Width, img.Height);
            var r = roi ?? new Rectangle1(0, 0, img.Height, img.Width);
            if (!img.Clip(r.Row1, r.Col1, r.Row2, r.Col2, out int r1, out int c1, out int r2, out int c2)
                || !img.DarkCentroid(r1, c1, r2, c2, out double row, out double col))
            {
                return false;
            }
            pt[0] = row;
            pt[1] = col;
            return true;
        }

        /// <summary>
        /// Centres of all dark discs in the region whose corners are region[0] (top-left) and
        /// region[1] (bottom-right), X = row, Y = column (whole image when not given).
        /// </summary>
        public bool edge_circles_caliper(Camera image, string id, int calibId, Point[] region, string file, ref double[] rows, ref double[] cols)
        {
            return FindCircles(image, id, region, ref rows, ref cols);
        }

        /// <summary>Same search as edge_circles_caliper (for large field-of-view images).</summary>
        public bool bigfov_edge_circles(Camera image, string id, int calibId, Point[] region, string file, ref double[] rows, ref double[] cols)
        {
            return FindCircles(image, id, region, ref rows, ref cols);
        }

        private static bool FindCircles(Camera image, string id, Point[] region, ref double[] rows, ref double[] cols)
        {
            rows = new double[0];
            cols = new double[0];
            var img = GreyImage.From(image);
            if (img == null)
            {
                return false;
            }
            NoteImageSize(id, img.Width, img.Height);
            double ra = 0, ca = 0, rb = img.Height, cb = img.Width;
            if (region != null && region.Length >= 2 && region[0] != null && region[1] != null)
            {
                (ra, ca, rb, cb) = (region[0].X, region[0].Y, region[1].X, region[1].Y);
            }
            if (!img.Clip(ra, ca, rb, cb, out int r1, out int c1, out int r2, out int c2))
            {
                return false;
            }
            var blobs = img.DarkBlobs(r1, c1, r2, c2);
            rows = blobs.Select(b => b.Row).ToArray();
            cols = blobs.Select(b => b.Col).ToArray();
            return blobs.Count > 0;
        }

        /// <summary>
        /// Counts the grid rows and columns of the pixel points (X = row, Y = column): points whose rows
        /// (columns) differ by less than half the typical neighbour spacing share a grid row (column).
        /// True when rows x cols equals the number of points.
        /// </summary>
        public bool GetPixelRowCol(string id, List<Point> pixelPts, double step, out int rows, out int cols)
        {
            rows = cols = 0;
            if (pixelPts == null || pixelPts.Count == 0 || pixelPts.Any(p => p == null) || !(step > 0))
            {
                return false;
            }
            if (pixelPts.Count == 1)
            {
                rows = cols = 1;
                return true;
            }
            var nearest = new List<double>();
            foreach (var p in pixelPts)
            {
                nearest.Add(pixelPts.Where(q => !ReferenceEquals(q, p)).Min(q => Math.Sqrt((p.X - q.X) * (p.X - q.X) + (p.Y - q.Y) * (p.Y - q.Y))));
            }
            nearest.Sort();
            double gap = nearest[nearest.Count / 2] / 2;
            rows = Groups(pixelPts.Select(p => p.X), gap);
            cols = Groups(pixelPts.Select(p => p.Y), gap);
            return rows * cols == pixelPts.Count;
        }

        private static int Groups(IEnumerable<double> values, double gap)
        {
            var v = values.OrderBy(x => x).ToList();
            int n = 1;
            for (int i = 1; i < v.Count; i++)
            {
                if (v[i] - v[i - 1] > gap)
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Nominal grid, row by row: point (r, c) = (base_x +/- c*step, base_y +/- r*step), the sign
        /// chosen by xPositiveDir / yPositiveDir. Index r*colNum + c, matching SortPixelPts.
        /// </summary>
        public void SortRealPts(double base_x, double base_y, double step, int rowNum, int colNum, out List<Point> listRealPts,
            bool xPositiveDir = true, bool yPositiveDir = true)
        {
            listRealPts = new List<Point>();
            double sx = xPositiveDir ? step : -step, sy = yPositiveDir ? step : -step;
            for (int r = 0; r < rowNum; r++)
            {
                for (int c = 0; c < colNum; c++)
                {
                    listRealPts.Add(new Point(base_x + c * sx, base_y + r * sy));
                }
            }
        }

        /// <summary>
        /// Puts rowNum x colNum pixel points (X = row, Y = column) into grid order: index
        /// r*colNum + c, rows top to bottom, columns left to right. isXorY = true splits the points
        /// into rows by X first; false splits them into columns by Y first.
        /// </summary>
        public bool SortPixelPts(List<Point> pixelPts, int rowNum, int colNum, out List<Point> sortedPixelPts, bool isXorY = false)
        {
            sortedPixelPts = new List<Point>();
            if (pixelPts == null || rowNum <= 0 || colNum <= 0 || pixelPts.Count != rowNum * colNum || pixelPts.Any(p => p == null))
            {
                return false;
            }
            var grid = new Point[pixelPts.Count];
            if (isXorY)
            {
                var byRow = pixelPts.OrderBy(p => p.X).ToList();
                for (int r = 0; r < rowNum; r++)
                {
                    var line = byRow.Skip(r * colNum).Take(colNum).OrderBy(p => p.Y).ToList();
                    for (int c = 0; c < colNum; c++)
                    {
                        grid[r * colNum + c] = line[c];
                    }
                }
            }
            else
            {
                var byCol = pixelPts.OrderBy(p => p.Y).ToList();
                for (int c = 0; c < colNum; c++)
                {
                    var line = byCol.Skip(c * rowNum).Take(rowNum).OrderBy(p => p.X).ToList();
                    for (int r = 0; r < rowNum; r++)
                    {
                        grid[r * colNum + c] = line[r];
                    }
                }
            }
            sortedPixelPts = grid.Select(p => new Point(p.X, p.Y)).ToList();
            return true;
        }

        #endregion

        #region camera angle, pixel size, pixel <-> stage

        /// <summary>
        /// Camera angle (degrees) from the pixel centres c1, c2 of one mark before and after a pure X
        /// move of the stage; stored in the camera's SensorPix.Deg.
        /// </summary>
        public bool calib_ccd_deg(string id, int calibId, Point c1, Point c2, ref double deg)
        {
            if (id == null || c1 == null || c2 == null)
            {
                return false;
            }
            double dRow = c2.X - c1.X, dCol = c2.Y - c1.Y;
            if (Math.Abs(dCol) < 0.5)
            {
                return false;
            }
            lock (Sync)
            {
                var s = SensorFor(id);
                // For a +X move the column changes by Xdir and the row by -Ydir times sin(t) / p.
                deg = Math.Atan(-dRow / dCol) * 180 / Math.PI * Dir(s.Xdir) * Dir(s.Ydir);
                s.Deg = deg;
            }
            return true;
        }

        /// <summary>
        /// Pixel size (stage units per pixel) along X (isX) or Y, from the stage move stage1 -> stage2
        /// and the pixel move c1 -> c2 of one mark; also sets the direction sign Xdir / Ydir.
        /// </summary>
        public bool calib_ccd_size(string id, int calibId, bool isX, Point c1, Point stage1, Point c2, Point stage2, ref double size)
        {
            if (id == null || c1 == null || c2 == null || stage1 == null || stage2 == null)
            {
                return false;
            }
            double ds = isX ? stage2.X - stage1.X : stage2.Y - stage1.Y;
            double dRow = c2.X - c1.X, dCol = c2.Y - c1.Y, dist = Math.Sqrt(dRow * dRow + dCol * dCol);
            if (Math.Abs(ds) < 1e-12 || dist < 0.5)
            {
                return false;
            }
            size = Math.Abs(ds) / dist;
            double along = isX ? dCol : dRow;
            lock (Sync)
            {
                var s = SensorFor(id);
                int old = Dir(isX ? s.Xdir : s.Ydir);
                int dir = Math.Abs(along) < 1e-9 ? old : (along / ds > 0 ? 1 : -1);
                if (dir != old)
                {
                    // Deg was derived with the old sign; a mirrored axis turns the angle the other way.
                    s.Deg = -s.Deg;
                }
                if (isX)
                {
                    s.Xdir = dir;
                    s.Xdet = size;
                }
                else
                {
                    s.Ydir = dir;
                    s.Ydet = size;
                }
            }
            return true;
        }

        /// <summary>
        /// Stage position that brings pixel pix (row, column) to the image centre: ruler + d. With
        /// distortion = true the offset d alone (pix undistorted first when the camera has a lens model).
        /// </summary>
        public bool get_real_by_pixel(string id, int calibId, Point ruler, Point pix, out Point real, bool distortion = false)
        {
            bool ok = PixelOffset(id, pix, distortion, out double dx, out double dy);
            if (distortion)
            {
                real = new Point(dx, dy);
                return ok;
            }
            real = new Point((ruler?.X ?? 0) + dx, (ruler?.Y ?? 0) + dy);
            return ok && ruler != null;
        }

        /// <summary>The stage position that brings pix to the image centre (as get_real_by_pixel).</summary>
        public bool approch_image_centre(string id, int calibId, Point pix, Point ruler, out Point centre)
        {
            return get_real_by_pixel(id, calibId, ruler, pix, out centre);
        }

        /// <summary>Real position of a ruler (stage) position through the XY motion affine of id1 (else id2; identity when none).</summary>
        public bool get_real_by_ruler(string id1, string id2, Point ruler, out Point real)
        {
            real = null;
            if (ruler == null)
            {
                return false;
            }
            var m = Motion(id1, id2);
            if (m == null)
            {
                real = new Point(ruler.X, ruler.Y);
                return true;
            }
            CalibMath.Apply(m, ruler.X, ruler.Y, out double x, out double y);
            real = new Point(x, y);
            return true;
        }

        /// <summary>Real position of the stage position that centres pixel pix seen from ruler (camera id1, else id2).</summary>
        public bool get_real_by_ruler(string id1, string id2, Point ruler, Point pix, out Point real, bool lens = false)
        {
            real = null;
            if (ruler == null)
            {
                return false;
            }
            bool ok = PixelOffset(id1, pix, lens, out double dx, out double dy) || PixelOffset(id2, pix, lens, out dx, out dy);
            get_real_by_ruler(id1, id2, new Point(ruler.X + dx, ruler.Y + dy), out real);
            return ok;
        }

        /// <summary>Maps a point through the camera-relation affine of camId; false (real = the point) when there is none.</summary>
        public bool get_real_by_ruler(string camId, Point ruler, ref Point real)
        {
            if (ruler == null)
            {
                return false;
            }
            var m = Relation(camId);
            if (m == null)
            {
                real = new Point(ruler.X, ruler.Y);
                return false;
            }
            CalibMath.Apply(m, ruler.X, ruler.Y, out double x, out double y);
            real = new Point(x, y);
            return true;
        }

        /// <summary>Inverse of get_real_by_ruler(id1, id2, ruler, out real).</summary>
        public bool get_ruler_by_real(string id1, string id2, Point real, out Point ruler)
        {
            ruler = null;
            if (real == null)
            {
                return false;
            }
            var m = Motion(id1, id2);
            if (m == null)
            {
                ruler = new Point(real.X, real.Y);
                return true;
            }
            if (!CalibMath.Invert(m, out var inv))
            {
                return false;
            }
            CalibMath.Apply(inv, real.X, real.Y, out double x, out double y);
            ruler = new Point(x, y);
            return true;
        }

        /// <summary>
        /// Maps a point through the camera-relation affine stored for id1 (low2high), or through its
        /// inverse (!low2high). False when id1 has no relation matrix.
        /// </summary>
        public bool sensor_convert_sensor(string id1, string id2, bool low2high, Point pt, out Point result)
        {
            result = pt == null ? null : new Point(pt.X, pt.Y);
            var m = Relation(id1);
            if (pt == null || m == null)
            {
                return false;
            }
            if (!low2high && !CalibMath.Invert(m, out m))
            {
                return false;
            }
            CalibMath.Apply(m, pt.X, pt.Y, out double x, out double y);
            result = new Point(x, y);
            return true;
        }

        /// <summary>Least-squares affine (6 numbers) mapping src onto dst.</summary>
        public bool calculate_sensor_affine(List<Point> src, List<Point> dst, out double[] matrix)
        {
            matrix = null;
            if (src == null || dst == null || src.Count != dst.Count || src.Any(p => p == null) || dst.Any(p => p == null))
            {
                return false;
            }
            return CalibMath.FitAffine(src.Select(p => p.X).ToList(), src.Select(p => p.Y).ToList(),
                dst.Select(p => p.X).ToList(), dst.Select(p => p.Y).ToList(), out matrix, out _);
        }

        /// <summary>Stores the camera-relation affine in the camera's SensorPix (created when missing).</summary>
        public bool set_affine_matrix(string id, int calibId, double[] matrix)
        {
            if (id == null || matrix == null || matrix.Length < 6)
            {
                return false;
            }
            lock (Sync)
            {
                SensorFor(id).AffineMatrix = matrix.Take(6).ToArray();
            }
            return true;
        }

        /// <summary>Removes the camera-relation affine; false when the camera has no SensorPix.</summary>
        public bool clear_affine_maritex(string id, int calibId)
        {
            lock (Sync)
            {
                if (id == null || !(Get(id, 0) is SensorPix s))
                {
                    return false;
                }
                s.AffineMatrix = null;
            }
            return true;
        }

        #endregion

        #region XY, XYT fits and verification statistics

        /// <summary>
        /// Fits the XY motion affine ruler -> real and stores it (calibration id 1). When real does not
        /// match ruler, the nominal grid (rows x cols, row-major, colInterval along X, rowInterval along
        /// Y) is used instead.
        /// </summary>
        public bool calib_motion_affine(string id, int calibId, List<Point> ruler, List<Point> real, int rows, int cols,
            double rowInterval, double colInterval, out CalibXY motion)
        {
            motion = null;
            if (id == null || ruler == null || ruler.Any(p => p == null))
            {
                return false;
            }
            var nominal = real;
            if ((nominal == null || nominal.Count != ruler.Count) && rows * cols == ruler.Count)
            {
                nominal = new List<Point>();
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < cols; c++)
                    {
                        nominal.Add(new Point(c * colInterval, r * rowInterval));
                    }
                }
            }
            if (nominal == null || nominal.Count != ruler.Count || nominal.Any(p => p == null))
            {
                return false;
            }
            return FitMotion(id, ruler.Select(p => (p.X, p.Y)).ToList(), nominal.Select(p => (p.X, p.Y)).ToList(), out motion);
        }

        /// <summary>Fits the XY motion affine ruler -> real from the truth table and stores it (calibration id 1).</summary>
        public bool calib_motion_affine(string id, int calibId, double rowInterval, double colInterval, List<List<TruthTableItem>> table, out CalibXY motion)
        {
            motion = null;
            if (id == null || table == null)
            {
                return false;
            }
            var items = table.Where(l => l != null).SelectMany(l => l).Where(t => t != null).ToList();
            return FitMotion(id, items.Select(t => (t.RulerX, t.RulerY)).ToList(), items.Select(t => (t.RealX, t.RealY)).ToList(), out motion);
        }

        private static bool FitMotion(string id, List<(double X, double Y)> ruler, List<(double X, double Y)> real, out CalibXY motion)
        {
            motion = null;
            if (!CalibMath.FitAffine(ruler.Select(p => p.X).ToList(), ruler.Select(p => p.Y).ToList(),
                real.Select(p => p.X).ToList(), real.Select(p => p.Y).ToList(), out var m, out _))
            {
                return false;
            }
            motion = new CalibXY { Serial_number = id, Moudel_id = 1, Matrix = m };
            lock (Sync)
            {
                Objects[(id, 1)] = motion;
            }
            return true;
        }

        /// <summary>
        /// Residuals of the stored XY affine: affine(ruler) - real, per axis: mean of absolute values,
        /// standard deviation and maximum absolute value. Report written to file when given.
        /// </summary>
        public bool calib_xy_verify(string id, int calibId, List<Point> real, List<Point> ruler,
            out double x_mean_offset, out double x_deviation, out double x_max_offset,
            out double y_mean_offset, out double y_deviation, out double y_max_offset, string file)
        {
            x_mean_offset = x_deviation = x_max_offset = y_mean_offset = y_deviation = y_max_offset = 0;
            if (real == null || ruler == null || real.Count != ruler.Count || real.Count == 0 || real.Any(p => p == null) || ruler.Any(p => p == null))
            {
                return false;
            }
            var ex = new List<double>();
            var ey = new List<double>();
            var lines = new List<string> { "ruler_x\truler_y\treal_x\treal_y\terr_x\terr_y" };
            for (int i = 0; i < real.Count; i++)
            {
                get_real_by_ruler(id, id, ruler[i], out var p);
                ex.Add(p.X - real[i].X);
                ey.Add(p.Y - real[i].Y);
                lines.Add($"{ruler[i].X}\t{ruler[i].Y}\t{real[i].X}\t{real[i].Y}\t{ex[i]}\t{ey[i]}");
            }
            CalibMath.Stats(ex, out x_mean_offset, out x_deviation, out x_max_offset);
            CalibMath.Stats(ey, out y_mean_offset, out y_deviation, out y_max_offset);
            lines.Add($"x mean {x_mean_offset} std {x_deviation} max {x_max_offset}; y mean {y_mean_offset} std {y_deviation} max {y_max_offset}");
            WriteReport(file, id, "xy_verify", lines);
            return true;
        }

        /// <summary>Compares the theoretical and actual real points point by point and writes the residuals to a report.</summary>
        public bool motion_verify(string id, int calibId, List<Point> ruler, List<Point> theoReal, List<Point> actualReal, string dir)
        {
            if (theoReal == null || actualReal == null || theoReal.Count != actualReal.Count || theoReal.Count == 0
                || theoReal.Any(p => p == null) || actualReal.Any(p => p == null))
            {
                return false;
            }
            var ex = new List<double>();
            var ey = new List<double>();
            var lines = new List<string> { "ruler_x\truler_y\ttheo_x\ttheo_y\tactual_x\tactual_y\terr_x\terr_y" };
            for (int i = 0; i < theoReal.Count; i++)
            {
                ex.Add(actualReal[i].X - theoReal[i].X);
                ey.Add(actualReal[i].Y - theoReal[i].Y);
                var r = ruler != null && i < ruler.Count && ruler[i] != null ? ruler[i] : new Point(double.NaN, double.NaN);
                lines.Add($"{r.X}\t{r.Y}\t{theoReal[i].X}\t{theoReal[i].Y}\t{actualReal[i].X}\t{actualReal[i].Y}\t{ex[i]}\t{ey[i]}");
            }
            CalibMath.Stats(ex, out double mx, out double sx, out double xx);
            CalibMath.Stats(ey, out double my, out double sy, out double xy);
            lines.Add($"x mean {mx} std {sx} max {xx}; y mean {my} std {sy} max {xy}");
            WriteReport(dir, id, "motion_verify", lines);
            return true;
        }

        /// <summary>
        /// Repeatability: ruler[pass][k] are the stage positions measured for target k in each pass.
        /// mean_pts[k] is their mean, pts[pass][k] the deviation from it, max_dis[k] the largest and
        /// stdev[k] the root mean square distance from the mean. pixs (the nominal offsets) go to the report.
        /// </summary>
        public bool calib_repts(string id, int calibId, List<List<Point>> ruler, List<List<Point>> pixs,
            out List<List<Point>> pts, out List<Point> mean_pts, out List<double> max_dis, out List<double> stdev, string file)
        {
            pts = new List<List<Point>>();
            mean_pts = new List<Point>();
            max_dis = new List<double>();
            stdev = new List<double>();
            if (ruler == null || ruler.Count == 0 || ruler.Any(l => l == null || l.Any(p => p == null)))
            {
                return false;
            }
            int n = ruler.Min(l => l.Count);
            if (n == 0)
            {
                return false;
            }
            foreach (var pass in ruler)
            {
                pts.Add(new List<Point>());
            }
            var lines = new List<string> { "index\tnominal_x\tnominal_y\tmean_x\tmean_y\tmax_dis\tstdev" };
            for (int k = 0; k < n; k++)
            {
                double mx = ruler.Average(l => l[k].X), my = ruler.Average(l => l[k].Y), max = 0, sum = 0;
                for (int p = 0; p < ruler.Count; p++)
                {
                    double dx = ruler[p][k].X - mx, dy = ruler[p][k].Y - my, d = Math.Sqrt(dx * dx + dy * dy);
                    pts[p].Add(new Point(dx, dy));
                    max = Math.Max(max, d);
                    sum += d * d;
                }
                mean_pts.Add(new Point(mx, my));
                max_dis.Add(max);
                stdev.Add(Math.Sqrt(sum / ruler.Count));
                var nom = pixs != null && pixs.Count > 0 && pixs[0] != null && k < pixs[0].Count && pixs[0][k] != null ? pixs[0][k] : new Point(double.NaN, double.NaN);
                lines.Add($"{k}\t{nom.X}\t{nom.Y}\t{mx}\t{my}\t{max}\t{stdev[k]}");
            }
            WriteReport(file, id, "repeatability", lines);
            return true;
        }

        /// <summary>
        /// Straightness: each ruler[i] is one measured line of stage positions (shifted by the stage
        /// offset of pixs[i][k] when the camera is calibrated and the shapes match). A straight line is
        /// fitted (total least squares); pts[i][k] = (position along the line, signed deviation),
        /// mean_offsets / max_offsets = mean / max absolute deviation, stdev = standard deviation.
        /// </summary>
        public bool calib_lines(string id, int calibId, List<List<Point>> ruler, List<List<Point>> pixs,
            out List<List<Point>> pts, out List<double> mean_offsets, out List<double> max_offsets, out List<double> stdev, string file)
        {
            pts = new List<List<Point>>();
            mean_offsets = new List<double>();
            max_offsets = new List<double>();
            stdev = new List<double>();
            if (ruler == null || ruler.Count == 0)
            {
                return false;
            }
            bool any = false;
            var lines = new List<string> { "line\tmean_offset\tmax_offset\tstdev" };
            for (int i = 0; i < ruler.Count; i++)
            {
                var line = ruler[i]?.Where(p => p != null).ToList() ?? new List<Point>();
                var xs = new List<double>();
                var ys = new List<double>();
                for (int k = 0; k < line.Count; k++)
                {
                    double dx = 0, dy = 0;
                    var pl = pixs != null && i < pixs.Count ? pixs[i] : null;
                    if (pl != null && pl.Count == line.Count)
                    {
                        PixelOffset(id, pl[k], false, out dx, out dy);
                    }
                    xs.Add(line[k].X + dx);
                    ys.Add(line[k].Y + dy);
                }
                var devs = new List<double>();
                var linePts = new List<Point>();
                if (xs.Count >= 2)
                {
                    any = true;
                    double mx = xs.Average(), my = ys.Average(), sxx = 0, syy = 0, sxy = 0;
                    for (int k = 0; k < xs.Count; k++)
                    {
                        sxx += (xs[k] - mx) * (xs[k] - mx);
                        syy += (ys[k] - my) * (ys[k] - my);
                        sxy += (xs[k] - mx) * (ys[k] - my);
                    }
                    double phi = 0.5 * Math.Atan2(2 * sxy, sxx - syy), cos = Math.Cos(phi), sin = Math.Sin(phi);
                    for (int k = 0; k < xs.Count; k++)
                    {
                        double along = (xs[k] - mx) * cos + (ys[k] - my) * sin, dev = -(xs[k] - mx) * sin + (ys[k] - my) * cos;
                        linePts.Add(new Point(along, dev));
                        devs.Add(dev);
                    }
                }
                CalibMath.Stats(devs, out double mean, out double std, out double max);
                pts.Add(linePts);
                mean_offsets.Add(mean);
                max_offsets.Add(max);
                stdev.Add(std);
                lines.Add($"{i}\t{mean}\t{max}\t{std}");
            }
            WriteReport(file, id, "straightness", lines);
            return any;
        }

        /// <summary>
        /// Rotation centre (r = X, c = Y), in the real frame, of the stage points mapped through the
        /// camera's XY calibration, by an algebraic least-squares circle fit; stored as the camera's CalibXYT.
        /// </summary>
        public bool calib_rotate_plate_centre(string id, int calibId, List<Point> ruler, out double r, out double c)
        {
            r = c = 0;
            if (id == null || ruler == null || ruler.Any(p => p == null))
            {
                return false;
            }
            var real = ruler.Select(p => { get_real_by_ruler(id, id, p, out var q); return q; }).ToList();
            if (!CalibMath.FitCircle(real.Select(p => p.X).ToList(), real.Select(p => p.Y).ToList(), out r, out c, out _))
            {
                return false;
            }
            lock (Sync)
            {
                Objects[(id, 2)] = new CalibXYT(id, 2, r, c, 0);
            }
            return true;
        }

        /// <summary>
        /// Rotates pos about centre by deg degrees: realOut is the rotated point, rulerOut the stage
        /// position that gives it (inverse XY affine).
        /// </summary>
        public bool ratate_centre_verify(string id1, string id2, Point pos, Point centre, double deg, ref Point realOut, ref Point rulerOut)
        {
            if (pos == null || centre == null)
            {
                return false;
            }
            double a = deg * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a), dx = pos.X - centre.X, dy = pos.Y - centre.Y;
            realOut = new Point(centre.X + dx * cos - dy * sin, centre.Y + dx * sin + dy * cos);
            bool ok = get_ruler_by_real(id1, id2, realOut, out var ruler);
            rulerOut = ruler;
            return ok;
        }

        /// <summary>
        /// Distance, per point, between the wide camera's pixel point mapped through its relation
        /// affine and the small camera's stage point mapped through get_real_by_ruler(smallId, smallCamId).
        /// </summary>
        public bool verify_calibErrs_in_wideAngle_and_smallfov(string wideId, string smallId, string smallCamId,
            List<Point> widePix, List<Point> smallStage, ref List<double> errs)
        {
            errs = new List<double>();
            var m = Relation(wideId);
            if (m == null || widePix == null || smallStage == null)
            {
                return false;
            }
            int n = Math.Min(widePix.Count, smallStage.Count);
            for (int i = 0; i < n; i++)
            {
                if (widePix[i] == null || !get_real_by_ruler(smallId, smallCamId, smallStage[i], out var q))
                {
                    return false;
                }
                CalibMath.Apply(m, widePix[i].X, widePix[i].Y, out double x, out double y);
                errs.Add(Math.Sqrt((x - q.X) * (x - q.X) + (y - q.Y) * (y - q.Y)));
            }
            return n > 0;
        }

        /// <summary>Per image: mean gradient magnitude (central differences) and standard deviation of the grey values.</summary>
        public bool get_focus_gradient_deviation(Camera[] images, string id, int calibId, out double[] focus_gradient, out double[] focus_deviation)
        {
            int n = images?.Length ?? 0;
            focus_gradient = new double[n];
            focus_deviation = new double[n];
            if (n == 0)
            {
                return false;
            }
            bool ok = true;
            for (int i = 0; i < n; i++)
            {
                var img = GreyImage.From(images[i]);
                if (img == null || img.Width < 3 || img.Height < 3)
                {
                    focus_gradient[i] = focus_deviation[i] = double.NaN;
                    ok = false;
                    continue;
                }
                NoteImageSize(id, img.Width, img.Height);
                double g = 0, sum = 0, sum2 = 0;
                for (int r = 1; r < img.Height - 1; r++)
                {
                    for (int c = 1; c < img.Width - 1; c++)
                    {
                        int o = r * img.Width + c;
                        double gx = (img.Data[o + 1] - img.Data[o - 1]) / 2.0, gy = (img.Data[o + img.Width] - img.Data[o - img.Width]) / 2.0;
                        g += Math.Sqrt(gx * gx + gy * gy);
                    }
                }
                foreach (var v in img.Data)
                {
                    sum += v;
                    sum2 += (double)v * v;
                }
                double mean = sum / img.Data.Length;
                focus_gradient[i] = g / ((img.Width - 2) * (img.Height - 2));
                focus_deviation[i] = Math.Sqrt(Math.Max(0, sum2 / img.Data.Length - mean * mean));
            }
            return ok;
        }

        #endregion

        #region lens distortion

        /// <summary>
        /// Fits the radial lens model (one k1 about the image centre) plus an affine from the pixel
        /// points (X = row, Y = column) onto the real points; stores it for the camera (and saves it in
        /// the calibration directory when one is known). rms: root mean square residual in real units.
        /// </summary>
        public bool calculate_lens_distort(string id, Point[] pixs, Point[] reals, out double rms)
        {
            rms = 0;
            if (id == null || pixs == null || reals == null || pixs.Length != reals.Length || pixs.Length < 4
                || pixs.Any(p => p == null) || reals.Any(p => p == null))
            {
                return false;
            }
            double cr, cc;
            if (TryGetImageSize(id, out int w, out int h))
            {
                (cr, cc) = (h / 2.0, w / 2.0);
            }
            else
            {
                (cr, cc) = (pixs.Average(p => p.X), pixs.Average(p => p.Y));
            }
            double norm = Math.Max(1, pixs.Max(p => Math.Sqrt((p.X - cr) * (p.X - cr) + (p.Y - cc) * (p.Y - cc))));
            if (!CalibMath.FitRadial(pixs.Select(p => p.X).ToArray(), pixs.Select(p => p.Y).ToArray(),
                reals.Select(p => p.X).ToArray(), reals.Select(p => p.Y).ToArray(), cr, cc, norm, out double k1, out var affine, out rms))
            {
                return false;
            }
            var model = new LensModel { Id = id, Cx = cr, Cy = cc, Norm = norm, K1 = k1, Affine = affine, Rms = rms };
            string dir;
            lock (Sync)
            {
                Lenses[id] = model;
                dir = dataDir;
            }
            WriteJson(dir, id, "lens", model);
            return true;
        }

        /// <summary>Residuals of the stored lens model on the given points; report written under dir. True when the rms is finite.</summary>
        public bool verify_lens_distort(string id, string dir, Point[] pixs, Point[] reals)
        {
            LensModel l;
            lock (Sync)
            {
                l = id != null && Lenses.TryGetValue(id, out var m) ? m : null;
            }
            if (l == null || l.Affine == null || pixs == null || reals == null || pixs.Length != reals.Length || pixs.Length == 0
                || pixs.Any(p => p == null) || reals.Any(p => p == null))
            {
                return false;
            }
            var lines = new List<string> { "row\tcolumn\treal_x\treal_y\terr" };
            double sum = 0;
            for (int i = 0; i < pixs.Length; i++)
            {
                CalibMath.Undistort(l.K1, l.Cx, l.Cy, l.Norm, pixs[i].X, pixs[i].Y, out double ur, out double uc);
                CalibMath.Apply(l.Affine, ur, uc, out double x, out double y);
                double e = Math.Sqrt((x - reals[i].X) * (x - reals[i].X) + (y - reals[i].Y) * (y - reals[i].Y));
                sum += e * e;
                lines.Add($"{pixs[i].X}\t{pixs[i].Y}\t{reals[i].X}\t{reals[i].Y}\t{e}");
            }
            double rms = Math.Sqrt(sum / pixs.Length);
            lines.Add($"rms {rms} (k1 {l.K1})");
            WriteReport(dir, id, "lens_verify", lines);
            return !double.IsNaN(rms) && !double.IsInfinity(rms);
        }

        /// <summary>
        /// Resamples the image through the camera's radial lens model (bilinear; a plain copy when the
        /// camera has none). The output buffer is allocated with Marshal.AllocHGlobal.
        /// </summary>
        public bool map_image(Camera image, string id, int calibId, out Camera imageOut)
        {
            imageOut = null;
            var img = GreyImage.From(image);
            if (img == null)
            {
                return false;
            }
            NoteImageSize(id, img.Width, img.Height);
            LensModel l;
            lock (Sync)
            {
                l = id != null && Lenses.TryGetValue(id, out var m) ? m : null;
            }
            var buf = new byte[img.Data.Length];
            if (l == null)
            {
                Array.Copy(img.Data, buf, buf.Length);
            }
            else
            {
                for (int r = 0; r < img.Height; r++)
                {
                    for (int c = 0; c < img.Width; c++)
                    {
                        CalibMath.Distort(l.K1, l.Cx, l.Cy, l.Norm, r, c, out double sr, out double sc);
                        sr = Math.Min(Math.Max(sr, 0), img.Height - 1);
                        sc = Math.Min(Math.Max(sc, 0), img.Width - 1);
                        int r0 = (int)sr, c0 = (int)sc, r1 = Math.Min(r0 + 1, img.Height - 1), c1 = Math.Min(c0 + 1, img.Width - 1);
                        double fr = sr - r0, fc = sc - c0;
                        double v = (1 - fr) * ((1 - fc) * img.Data[r0 * img.Width + c0] + fc * img.Data[r0 * img.Width + c1])
                            + fr * ((1 - fc) * img.Data[r1 * img.Width + c0] + fc * img.Data[r1 * img.Width + c1]);
                        buf[r * img.Width + c] = (byte)Math.Round(Math.Min(255, Math.Max(0, v)));
                    }
                }
            }
            IntPtr ptr = Marshal.AllocHGlobal(buf.Length);
            Marshal.Copy(buf, 0, ptr, buf.Length);
            imageOut = new Camera(img.Height, img.Width, image.Type ?? "byte", ptr);
            return true;
        }

        /// <summary>
        /// Plate-description camera calibration, plain stand-in: keeps the start values it is given and
        /// reads ImageWidth / ImageHeight from the images. True when there is at least one image.
        /// </summary>
        public bool calib_sensor_distort(Camera[] images, string id, int calibId, string descrFile, ref CalibSensorDistort csd)
        {
            var first = images?.FirstOrDefault(i => i != null && i.Width > 0 && i.Height > 0);
            if (first == null || csd == null)
            {
                return false;
            }
            NoteImageSize(id, first.Width, first.Height);
            csd.ImageWidth = first.Width;
            csd.ImageHeight = first.Height;
            return true;
        }

        #endregion
    }
}
