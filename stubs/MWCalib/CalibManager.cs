// Stand-in for the vision and calibration library, type MWCalib.Manager.CalibManager (camera angle and
// scales, grid map of the XY stage, radial lens fit). Written for this project; plain math only.
//
// Conventions: pixels are MwPoint(column, row); a pixel offset q = (column - W/2, row - H/2); the
// stage move that brings a mark seen at q to the image centre is A * q (A: 2x2 "pixel to stage"),
// so a stage move ds shifts a fixed mark by dq with ds = -A * dq (see the camera conventions at the
// top of SemiCalibManager.cs).
// Image size: this manager is never handed an image. The size of a camera's image is taken from the
// SemiCalib stand-in (the camera's SensorPix, else the last image it saw for that camera id: the
// callers, SystemCallHelper.AlignCircleCenterWideRange / VerifyCalibResult, find the circle through
// CaptureCircleCenter on the same camera just before GetRuler) and is then kept with this camera's
// data (and saved by SaveAll). Failing that, the last image seen for any camera is used, not kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using MWCalibDataStruct;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiCalibManager = SemiconductorVisionAlgorithm.SemiCalib.CalibManager;

namespace MWCalib.Manager
{
    /// <summary>The data MWCalib keeps for one camera.</summary>
    internal sealed class MwCameraCalib
    {
        public string Id { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double Angle { get; set; }
        public double AngleMaxError { get; set; }
        /// <summary>Moves of the angle measurement: {ds.x, ds.y, dq.column, dq.row}.</summary>
        public List<double[]> AngleMoves { get; set; } = new List<double[]>();
        /// <summary>{a00, a01, a10, a11}: stage move = A * pixel offset; null until CamScales.</summary>
        public double[] PixToStage { get; set; }
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        /// <summary>Grid map, two rows of {w_rulerX, w_rulerY, w_column, w_row, constant} giving nominal plate X and Y.</summary>
        public double[] PlatMap { get; set; }
        public double PlatRms { get; set; }
        public int LensType { get; set; }
        public double LensK1 { get; set; }
        public double LensCx { get; set; }
        public double LensCy { get; set; }
        public double LensNorm { get; set; }
        public double[] LensAffine { get; set; }
        public double LensRms { get; set; }
    }

    public class CalibManager
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, MwCameraCalib> Cams = new Dictionary<string, MwCameraCalib>();

        public static CalibManager Instance { get; } = new CalibManager();

        private static MwCameraCalib Cam(string id)
        {
            if (!Cams.TryGetValue(id, out var cam))
            {
                cam = new MwCameraCalib { Id = id };
                Cams[id] = cam;
            }
            return cam;
        }

        /// <summary>Image centre (column, row) of the camera; see the file comment for where the size comes from.</summary>
        private static bool Centre(MwCameraCalib cam, out double cx, out double cy)
        {
            int w = cam.Width, h = cam.Height;
            if (w <= 0 || h <= 0)
            {
                if (SemiCalibManager.TryGetOwnImageSize(cam.Id, out w, out h))
                {
                    cam.Width = w;
                    cam.Height = h;
                }
                else
                {
                    SemiCalibManager.TryGetImageSize(cam.Id, out w, out h);
                }
            }
            cx = w / 2.0;
            cy = h / 2.0;
            return w > 0 && h > 0;
        }

        private static List<double[]> Moves(int n, MwPoint[] startRuler, MwPoint[] endRuler, MwPoint[] startPix, MwPoint[] endPix)
        {
            var moves = new List<double[]>();
            if (n <= 0 || startRuler == null || endRuler == null || startPix == null || endPix == null
                || startRuler.Length < n || endRuler.Length < n || startPix.Length < n || endPix.Length < n)
            {
                return moves;
            }
            for (int i = 0; i < n; i++)
            {
                double sx = endRuler[i].X - startRuler[i].X, sy = endRuler[i].Y - startRuler[i].Y;
                double qx = endPix[i].X - startPix[i].X, qy = endPix[i].Y - startPix[i].Y;
                if (Math.Sqrt(sx * sx + sy * sy) > 1e-12 && Math.Sqrt(qx * qx + qy * qy) >= 0.5)
                {
                    moves.Add(new[] { sx, sy, qx, qy });
                }
            }
            return moves;
        }

        /// <summary>
        /// Camera angle (degrees) from n stage moves and the pixel moves of a mark they caused: per
        /// move, the angle between the stage move and the reversed pixel move (folded into
        /// (-90, 90]); angle = their mean, maxErr = the largest deviation from it.
        /// </summary>
        public bool CamAngle(string id, int n, MwPoint[] startRuler, MwPoint[] endRuler, MwPoint[] startPix, MwPoint[] endPix,
            out double angle, out double maxErr)
        {
            angle = maxErr = 0;
            var moves = Moves(n, startRuler, endRuler, startPix, endPix);
            if (id == null || moves.Count == 0)
            {
                return false;
            }
            var angles = new List<double>();
            foreach (var m in moves)
            {
                double t = (Math.Atan2(m[1], m[0]) - Math.Atan2(-m[3], -m[2])) * 180 / Math.PI;
                t = Math.IEEERemainder(t, 180);
                if (t <= -90)
                {
                    t += 180;
                }
                angles.Add(t);
            }
            angle = angles.Average();
            double mean = angle;
            maxErr = angles.Max(a => Math.Abs(a - mean));
            lock (Sync)
            {
                var cam = Cam(id);
                cam.Angle = angle;
                cam.AngleMaxError = maxErr;
                cam.AngleMoves = moves;
            }
            return true;
        }

        /// <summary>
        /// Stage-per-pixel scales from n stage moves and the pixel moves they caused. The 2x2 pixel to
        /// stage matrix is fitted by least squares to these moves together with those of CamAngle;
        /// when they do not span two directions, it is the CamAngle rotation times per-axis scales
        /// fitted in the camera frame. xScale / yScale: stage units per pixel along the image columns /
        /// rows; errX / errY: the largest X / Y residual of the moves (stage units).
        /// </summary>
        public bool CamScales(string id, int n, MwPoint[] startRuler, MwPoint[] endRuler, MwPoint[] startPix, MwPoint[] endPix,
            out double xScale, out double yScale, out double errX, out double errY)
        {
            xScale = yScale = errX = errY = 0;
            var moves = Moves(n, startRuler, endRuler, startPix, endPix);
            if (id == null || moves.Count == 0)
            {
                return false;
            }
            lock (Sync)
            {
                var cam = Cam(id);
                var all = moves.Concat(cam.AngleMoves ?? new List<double[]>()).ToList();
                double mxx = all.Sum(m => m[2] * m[2]), mxy = all.Sum(m => m[2] * m[3]), myy = all.Sum(m => m[3] * m[3]);
                double[] a;
                if (mxx * myy - mxy * mxy > 1e-6 * (mxx + myy) * (mxx + myy))
                {
                    var normal = new[,] { { mxx, mxy }, { mxy, myy } };
                    if (!CalibMath.Solve(normal, new[] { -all.Sum(m => m[2] * m[0]), -all.Sum(m => m[3] * m[0]) }, out var r0)
                        || !CalibMath.Solve(normal, new[] { -all.Sum(m => m[2] * m[1]), -all.Sum(m => m[3] * m[1]) }, out var r1))
                    {
                        return false;
                    }
                    a = new[] { r0[0], r0[1], r1[0], r1[1] };
                }
                else
                {
                    // Rotate the stage moves into the camera frame, then fit one scale per image axis.
                    double t = cam.Angle * Math.PI / 180, cos = Math.Cos(t), sin = Math.Sin(t);
                    double qxx = moves.Sum(m => m[2] * m[2]), qyy = moves.Sum(m => m[3] * m[3]);
                    double wx = moves.Sum(m => (cos * m[0] + sin * m[1]) * m[2]), wy = moves.Sum(m => (-sin * m[0] + cos * m[1]) * m[3]);
                    if (qxx < 1e-9 && qyy < 1e-9)
                    {
                        return false;
                    }
                    double sx = qxx > 1e-9 ? -wx / qxx : -wy / qyy, sy = qyy > 1e-9 ? -wy / qyy : sx;
                    a = new[] { cos * sx, -sin * sy, sin * sx, cos * sy };
                }
                foreach (var m in moves)
                {
                    errX = Math.Max(errX, Math.Abs(-(a[0] * m[2] + a[1] * m[3]) - m[0]));
                    errY = Math.Max(errY, Math.Abs(-(a[2] * m[2] + a[3] * m[3]) - m[1]));
                }
                xScale = Math.Sqrt(a[0] * a[0] + a[2] * a[2]);
                yScale = Math.Sqrt(a[1] * a[1] + a[3] * a[3]);
                cam.PixToStage = a;
                cam.ScaleX = xScale;
                cam.ScaleY = yScale;
            }
            return true;
        }

        /// <summary>
        /// The stage position that brings pixel pix (column, row), seen with the stage at ruler, to the
        /// image centre: through the grid map of CalibPlatXY when there is one, else the CamAngle /
        /// CamScales matrix, else the SemiCalib sensor calibration. False (res = ruler) when none exists.
        /// </summary>
        public bool GetRuler(string id, MwPoint ruler, MwPoint pix, out MwPoint res)
        {
            res = ruler;
            if (id == null)
            {
                return false;
            }
            double[] a = null;
            double cx, cy;
            lock (Sync)
            {
                Cams.TryGetValue(id, out var cam);
                cam = cam ?? new MwCameraCalib { Id = id };
                if (!Centre(cam, out cx, out cy))
                {
                    return false;
                }
                var map = cam.PlatMap;
                if (map != null)
                {
                    // nominal = B * ruler + C * pix + t  =>  centring move = B^-1 * C * (pix - centre)
                    double det = map[0] * map[6] - map[1] * map[5];
                    if (Math.Abs(det) > 1e-15)
                    {
                        double i00 = map[6] / det, i01 = -map[1] / det, i10 = -map[5] / det, i11 = map[0] / det;
                        a = new[]
                        {
                            i00 * map[2] + i01 * map[7], i00 * map[3] + i01 * map[8],
                            i10 * map[2] + i11 * map[7], i10 * map[3] + i11 * map[8],
                        };
                    }
                }
                a = a ?? cam.PixToStage;
            }
            if (a == null && !SemiCalibManager.TryGetSensorMatrix(id, out a))
            {
                return false;
            }
            double qx = pix.X - cx, qy = pix.Y - cy;
            res = new MwPoint(ruler.X + a[0] * qx + a[1] * qy, ruler.Y + a[2] * qx + a[3] * qy);
            return true;
        }

        /// <summary>
        /// Grid map of the stage from plate marks: sample k (stage at ruler[k], mark seen at pix[k]) is
        /// given the nominal plate position (i * lx, j * ly), i and j the grid indices of the mark's
        /// stage position relative to min (lx, ly default to (max - min) / (grid - 1)). A least-squares
        /// affine from (ruler, pixel) to the nominal position is fitted; when the pixels hardly vary,
        /// the pixel part comes from the camera's pixel to stage matrix. The run direction flag does
        /// not change the fit (indices come from positions).
        /// </summary>
        public bool CalibPlatXY(string id, int gx, int gy, double lx, double ly, MwPoint[] ruler, MwPoint[] pix, MwPoint min, MwPoint max, bool flag)
        {
            if (id == null || ruler == null || pix == null || ruler.Length != pix.Length || ruler.Length < 3)
            {
                return false;
            }
            lx = lx > 0 ? lx : gx > 1 ? Math.Abs(max.X - min.X) / (gx - 1) : 0;
            ly = ly > 0 ? ly : gy > 1 ? Math.Abs(max.Y - min.Y) / (gy - 1) : 0;
            if (!(lx > 0) || !(ly > 0))
            {
                return false;
            }
            lock (Sync)
            {
                var cam = Cam(id);
                if (!Centre(cam, out double cx, out double cy))
                {
                    (cx, cy) = (pix.Average(p => p.X), pix.Average(p => p.Y));
                }
                double[] a0 = cam.PixToStage;
                if (a0 == null)
                {
                    SemiCalibManager.TryGetSensorMatrix(id, out a0);
                }
                int n = ruler.Length;
                var mark = new (double X, double Y)[n];
                var nx = new double[n];
                var ny = new double[n];
                for (int k = 0; k < n; k++)
                {
                    double qx = pix[k].X - cx, qy = pix[k].Y - cy;
                    mark[k] = a0 == null ? (ruler[k].X, ruler[k].Y) : (ruler[k].X + a0[0] * qx + a0[1] * qy, ruler[k].Y + a0[2] * qx + a0[3] * qy);
                    nx[k] = Math.Round((mark[k].X - min.X) / lx) * lx;
                    ny[k] = Math.Round((mark[k].Y - min.Y) / ly) * ly;
                }
                double[] map = null;
                double spreadX = Spread(pix.Select(p => p.X)), spreadY = Spread(pix.Select(p => p.Y));
                if (spreadX >= 2 && spreadY >= 2)
                {
                    var rows = Enumerable.Range(0, n).Select(k => new[] { ruler[k].X, ruler[k].Y, pix[k].X, pix[k].Y, 1.0 }).ToList();
                    if (CalibMath.LeastSquares(rows, nx, out var wx) && CalibMath.LeastSquares(rows, ny, out var wy))
                    {
                        map = wx.Concat(wy).ToArray();
                    }
                }
                if (map == null && a0 != null)
                {
                    if (!CalibMath.FitAffine(mark.Select(m => m.X).ToList(), mark.Select(m => m.Y).ToList(), nx, ny, out var b, out _))
                    {
                        return false;
                    }
                    // nominal = B (ruler + A0 (pix - c)) + t
                    double c00 = b[0] * a0[0] + b[1] * a0[2], c01 = b[0] * a0[1] + b[1] * a0[3];
                    double c10 = b[3] * a0[0] + b[4] * a0[2], c11 = b[3] * a0[1] + b[4] * a0[3];
                    map = new[]
                    {
                        b[0], b[1], c00, c01, b[2] - c00 * cx - c01 * cy,
                        b[3], b[4], c10, c11, b[5] - c10 * cx - c11 * cy,
                    };
                }
                if (map == null)
                {
                    return false;
                }
                double sum = 0;
                for (int k = 0; k < n; k++)
                {
                    double px = map[0] * ruler[k].X + map[1] * ruler[k].Y + map[2] * pix[k].X + map[3] * pix[k].Y + map[4];
                    double py = map[5] * ruler[k].X + map[6] * ruler[k].Y + map[7] * pix[k].X + map[8] * pix[k].Y + map[9];
                    sum += (px - nx[k]) * (px - nx[k]) + (py - ny[k]) * (py - ny[k]);
                }
                cam.PlatMap = map;
                cam.PlatRms = Math.Sqrt(sum / n);
            }
            return true;
        }

        private static double Spread(IEnumerable<double> values)
        {
            var v = values.ToList();
            double mean = v.Average();
            return Math.Sqrt(v.Sum(x => (x - mean) * (x - mean)) / v.Count);
        }

        /// <summary>Root mean square residual (plate units) of the grid map fitted by CalibPlatXY.</summary>
        public bool ExCalib(string id, out double err)
        {
            err = 0;
            lock (Sync)
            {
                if (id == null || !Cams.TryGetValue(id, out var cam) || cam.PlatMap == null)
                {
                    return false;
                }
                err = cam.PlatRms;
            }
            return true;
        }

        /// <summary>
        /// Fits the one-parameter radial lens model about the image centre plus an affine from the n
        /// pixel points (column, row) onto the real points. buf receives the undistorted pixel points,
        /// rms the root mean square residual in real units.
        /// </summary>
        public bool CalibLens(string id, int n, MwPoint[] pix, MwPoint[] real, ref MwPoint[] buf, ref double rms)
        {
            if (id == null || n < 4 || pix == null || real == null || pix.Length < n || real.Length < n)
            {
                return false;
            }
            var ax = pix.Take(n).Select(p => p.X).ToArray();
            var ay = pix.Take(n).Select(p => p.Y).ToArray();
            lock (Sync)
            {
                var cam = Cam(id);
                if (!Centre(cam, out double cx, out double cy))
                {
                    (cx, cy) = (ax.Average(), ay.Average());
                }
                double norm = Math.Max(1, Enumerable.Range(0, n).Max(i => Math.Sqrt((ax[i] - cx) * (ax[i] - cx) + (ay[i] - cy) * (ay[i] - cy))));
                if (!CalibMath.FitRadial(ax, ay, real.Take(n).Select(p => p.X).ToArray(), real.Take(n).Select(p => p.Y).ToArray(),
                    cx, cy, norm, out double k1, out var affine, out double fitRms))
                {
                    return false;
                }
                buf = new MwPoint[n];
                for (int i = 0; i < n; i++)
                {
                    CalibMath.Undistort(k1, cx, cy, norm, ax[i], ay[i], out double ux, out double uy);
                    buf[i] = new MwPoint(ux, uy);
                }
                rms = fitRms;
                cam.LensK1 = k1;
                cam.LensCx = cx;
                cam.LensCy = cy;
                cam.LensNorm = norm;
                cam.LensAffine = affine;
                cam.LensRms = fitRms;
            }
            return true;
        }

        /// <summary>Records the lens type chosen for the camera.</summary>
        public bool SetCamLens(string id, int lensType)
        {
            if (id == null)
            {
                return false;
            }
            lock (Sync)
            {
                Cam(id).LensType = lensType;
            }
            return true;
        }

        /// <summary>Writes each camera's data to "&lt;camera&gt;.mwcalib.json" under dir.</summary>
        public bool SaveAll(string dir)
        {
            if (string.IsNullOrEmpty(dir))
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(dir);
                lock (Sync)
                {
                    foreach (var cam in Cams.Values)
                    {
                        File.WriteAllText(Path.Combine(dir, SemiCalibManager.SafeName(cam.Id) + ".mwcalib.json"),
                            JsonSerializer.Serialize(cam, new JsonSerializerOptions { WriteIndented = true }));
                    }
                }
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
    }
}
