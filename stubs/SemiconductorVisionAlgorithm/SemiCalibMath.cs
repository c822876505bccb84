// Stand-in for the vision and calibration library, namespace SemiconductorVisionAlgorithm.SemiCalib:
// internal helpers (least squares, affine, circle and radial-lens fits, grey-image access) shared by
// the SemiCalib, SemiWaferRecip and MWCalib stand-ins. Written for this project.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SemiconductorVisionAlgorithm.SemiParams;

namespace SemiconductorVisionAlgorithm.SemiCalib
{
    internal static class CalibMath
    {
        /// <summary>Solves a x = b by Gaussian elimination with partial pivoting; false when singular.</summary>
        public static bool Solve(double[,] a, double[] b, out double[] x)
        {
            int n = b.Length;
            var m = (double[,])a.Clone();
            x = (double[])b.Clone();
            double scale = 0;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    scale = Math.Max(scale, Math.Abs(m[i, j]));
                }
            }
            if (scale == 0)
            {
                return false;
            }
            for (int col = 0; col < n; col++)
            {
                int piv = col;
                for (int r = col + 1; r < n; r++)
                {
                    if (Math.Abs(m[r, col]) > Math.Abs(m[piv, col]))
                    {
                        piv = r;
                    }
                }
                if (Math.Abs(m[piv, col]) < scale * 1e-12)
                {
                    return false;
                }
                if (piv != col)
                {
                    for (int j = 0; j < n; j++)
                    {
                        (m[col, j], m[piv, j]) = (m[piv, j], m[col, j]);
                    }
                    (x[col], x[piv]) = (x[piv], x[col]);
                }
                for (int r = col + 1; r < n; r++)
                {
                    double f = m[r, col] / m[col, col];
                    for (int j = col; j < n; j++)
                    {
                        m[r, j] -= f * m[col, j];
                    }
                    x[r] -= f * x[col];
                }
            }
            for (int r = n - 1; r >= 0; r--)
            {
                double s = x[r];
                for (int j = r + 1; j < n; j++)
                {
                    s -= m[r, j] * x[j];
                }
                x[r] = s / m[r, r];
            }
            return true;
        }

        /// <summary>Least squares: coefficients c minimising sum (rows[i] . c - targets[i])^2.</summary>
        public static bool LeastSquares(IList<double[]> rows, IList<double> targets, out double[] coef)
        {
            coef = null;
            if (rows.Count == 0)
            {
                return false;
            }
            int k = rows[0].Length;
            var ata = new double[k, k];
            var atb = new double[k];
            for (int i = 0; i < rows.Count; i++)
            {
                for (int p = 0; p < k; p++)
                {
                    atb[p] += rows[i][p] * targets[i];
                    for (int q = 0; q < k; q++)
                    {
                        ata[p, q] += rows[i][p] * rows[i][q];
                    }
                }
            }
            return Solve(ata, atb, out coef);
        }

        /// <summary>
        /// Least-squares affine m = {a, b, c, d, e, f} with x' = a x + b y + c, y' = d x + e y + f,
        /// mapping (sx, sy) onto (dx, dy). Three or more points: full affine; two: rotation, scale and
        /// shift; one: shift only. rms is the root mean square distance of the mapped points.
        /// </summary>
        public static bool FitAffine(IList<double> sx, IList<double> sy, IList<double> dx, IList<double> dy, out double[] m, out double rms)
        {
            m = null;
            rms = double.NaN;
            int n = sx.Count;
            if (n == 0 || sy.Count != n || dx.Count != n || dy.Count != n)
            {
                return false;
            }
            if (n == 1)
            {
                m = new[] { 1, 0, dx[0] - sx[0], 0, 1, dy[0] - sy[0] };
            }
            else if (n == 2)
            {
                // x' = p x - q y + c, y' = q x + p y + f
                var rows = new List<double[]>();
                var t = new List<double>();
                for (int i = 0; i < n; i++)
                {
                    rows.Add(new[] { sx[i], -sy[i], 1, 0 });
                    t.Add(dx[i]);
                    rows.Add(new[] { sy[i], sx[i], 0, 1 });
                    t.Add(dy[i]);
                }
                if (!LeastSquares(rows, t, out var s))
                {
                    return false;
                }
                m = new[] { s[0], -s[1], s[2], s[1], s[0], s[3] };
            }
            else
            {
                var rows = new List<double[]>();
                for (int i = 0; i < n; i++)
                {
                    rows.Add(new[] { sx[i], sy[i], 1.0 });
                }
                if (!LeastSquares(rows, dx, out var px) || !LeastSquares(rows, dy, out var py))
                {
                    return false;
                }
                m = new[] { px[0], px[1], px[2], py[0], py[1], py[2] };
            }
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                Apply(m, sx[i], sy[i], out double x, out double y);
                sum += (x - dx[i]) * (x - dx[i]) + (y - dy[i]) * (y - dy[i]);
            }
            rms = Math.Sqrt(sum / n);
            return true;
        }

        public static void Apply(double[] m, double x, double y, out double ox, out double oy)
        {
            ox = m[0] * x + m[1] * y + m[2];
            oy = m[3] * x + m[4] * y + m[5];
        }

        public static bool Invert(double[] m, out double[] inv)
        {
            inv = null;
            double det = m[0] * m[4] - m[1] * m[3];
            if (Math.Abs(det) < 1e-15)
            {
                return false;
            }
            double a = m[4] / det, b = -m[1] / det, d = -m[3] / det, e = m[0] / det;
            inv = new[] { a, b, -(a * m[2] + b * m[5]), d, e, -(d * m[2] + e * m[5]) };
            return true;
        }

        /// <summary>Algebraic least-squares circle: x^2 + y^2 + D x + E y + F = 0.</summary>
        public static bool FitCircle(IList<double> xs, IList<double> ys, out double cx, out double cy, out double r)
        {
            cx = cy = r = 0;
            if (xs.Count < 3)
            {
                return false;
            }
            // Centre the data first for a better-conditioned system.
            double mx = 0, my = 0;
            for (int i = 0; i < xs.Count; i++)
            {
                mx += xs[i];
                my += ys[i];
            }
            mx /= xs.Count;
            my /= xs.Count;
            var rows = new List<double[]>();
            var t = new List<double>();
            for (int i = 0; i < xs.Count; i++)
            {
                double x = xs[i] - mx, y = ys[i] - my;
                rows.Add(new[] { x, y, 1.0 });
                t.Add(-(x * x + y * y));
            }
            if (!LeastSquares(rows, t, out var c))
            {
                return false;
            }
            cx = -c[0] / 2 + mx;
            cy = -c[1] / 2 + my;
            double r2 = c[0] * c[0] / 4 + c[1] * c[1] / 4 - c[2];
            if (r2 <= 0)
            {
                return false;
            }
            r = Math.Sqrt(r2);
            return true;
        }

        /// <summary>Radial model: the undistorted point is c + (p - c)(1 + k1 |p - c|^2 / norm^2).</summary>
        public static void Undistort(double k1, double cx, double cy, double norm, double x, double y, out double ux, out double uy)
        {
            double dx = x - cx, dy = y - cy;
            double f = 1 + k1 * (dx * dx + dy * dy) / (norm * norm);
            ux = cx + dx * f;
            uy = cy + dy * f;
        }

        /// <summary>Inverse of Undistort by fixed-point iteration: the distorted point that maps onto (ux, uy).</summary>
        public static void Distort(double k1, double cx, double cy, double norm, double ux, double uy, out double x, out double y)
        {
            x = ux;
            y = uy;
            for (int i = 0; i < 6; i++)
            {
                double dx = x - cx, dy = y - cy;
                double f = 1 + k1 * (dx * dx + dy * dy) / (norm * norm);
                x = cx + (ux - cx) / f;
                y = cy + (uy - cy) / f;
            }
        }

        /// <summary>
        /// Fits the one-parameter radial model (k1, about centre (cx, cy), radius scale norm) plus an
        /// affine from the undistorted points (ax, ay) onto (bx, by): k1 by a scan then golden-section
        /// search, the affine by least squares for each k1. rms is in the units of b.
        /// </summary>
        public static bool FitRadial(double[] ax, double[] ay, double[] bx, double[] by, double cx, double cy, double norm,
            out double k1, out double[] affine, out double rms)
        {
            k1 = 0;
            affine = null;
            rms = double.NaN;
            if (ax.Length < 4 || norm <= 0)
            {
                return false;
            }
            double Cost(double k)
            {
                var ux = new double[ax.Length];
                var uy = new double[ax.Length];
                for (int i = 0; i < ax.Length; i++)
                {
                    Undistort(k, cx, cy, norm, ax[i], ay[i], out ux[i], out uy[i]);
                }
                return FitAffine(ux, uy, bx, by, out _, out double e) ? e : double.MaxValue;
            }
            double best = 0, bestCost = double.MaxValue;
            for (int i = -40; i <= 40; i++)
            {
                double k = i * 0.025, c = Cost(k);
                if (c < bestCost)
                {
                    bestCost = c;
                    best = k;
                }
            }
            double lo = best - 0.025, hi = best + 0.025, g = (Math.Sqrt(5) - 1) / 2;
            double x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo), f1 = Cost(x1), f2 = Cost(x2);
            for (int i = 0; i < 50; i++)
            {
                if (f1 < f2)
                {
                    hi = x2;
                    x2 = x1;
                    f2 = f1;
                    x1 = hi - g * (hi - lo);
                    f1 = Cost(x1);
                }
                else
                {
                    lo = x1;
                    x1 = x2;
                    f1 = f2;
                    x2 = lo + g * (hi - lo);
                    f2 = Cost(x2);
                }
            }
            k1 = (lo + hi) / 2;
            if (Cost(k1) > bestCost)
            {
                k1 = best;
            }
            var fx = new double[ax.Length];
            var fy = new double[ax.Length];
            for (int i = 0; i < ax.Length; i++)
            {
                Undistort(k1, cx, cy, norm, ax[i], ay[i], out fx[i], out fy[i]);
            }
            return FitAffine(fx, fy, bx, by, out affine, out rms) && !double.IsNaN(rms) && !double.IsInfinity(rms);
        }

        /// <summary>Mean of absolute values, standard deviation and maximum absolute value of a list.</summary>
        public static void Stats(IList<double> v, out double meanAbs, out double std, out double maxAbs)
        {
            meanAbs = std = maxAbs = 0;
            if (v.Count == 0)
            {
                return;
            }
            double mean = 0;
            foreach (var x in v)
            {
                mean += x;
                meanAbs += Math.Abs(x);
                maxAbs = Math.Max(maxAbs, Math.Abs(x));
            }
            mean /= v.Count;
            meanAbs /= v.Count;
            foreach (var x in v)
            {
                std += (x - mean) * (x - mean);
            }
            std = Math.Sqrt(std / v.Count);
        }
    }

    /// <summary>A managed copy of an 8-bit grey image, with the dark-pixel searches the circle finders use.</summary>
    internal sealed class GreyImage
    {
        public readonly byte[] Data;
        public readonly int Width;
        public readonly int Height;

        private GreyImage(byte[] data, int width, int height)
        {
            Data = data;
            Width = width;
            Height = height;
        }

        public static GreyImage From(Camera cam)
        {
            if (cam == null || cam.Ptr == IntPtr.Zero || cam.Width <= 0 || cam.Height <= 0)
            {
                return null;
            }
            var data = new byte[cam.Width * cam.Height];
            Marshal.Copy(cam.Ptr, data, 0, data.Length);
            return new GreyImage(data, cam.Width, cam.Height);
        }

        /// <summary>Clips the rectangle (row1, col1, row2, col2) to the image; false when nothing is left.</summary>
        public bool Clip(double row1, double col1, double row2, double col2, out int r1, out int c1, out int r2, out int c2)
        {
            r1 = Math.Max(0, (int)Math.Ceiling(Math.Min(row1, row2)));
            c1 = Math.Max(0, (int)Math.Ceiling(Math.Min(col1, col2)));
            r2 = Math.Min(Height - 1, (int)Math.Floor(Math.Max(row1, row2)));
            c2 = Math.Min(Width - 1, (int)Math.Floor(Math.Max(col1, col2)));
            return r1 <= r2 && c1 <= c2;
        }

        /// <summary>Grey level midway between the darkest and lightest pixel of the region; false when it has too little contrast.</summary>
        public bool Threshold(int r1, int c1, int r2, int c2, out int threshold)
        {
            int min = 255, max = 0;
            for (int r = r1; r <= r2; r++)
            {
                for (int c = c1; c <= c2; c++)
                {
                    int v = Data[r * Width + c];
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                }
            }
            threshold = (min + max) / 2;
            return max - min >= 20;
        }

        /// <summary>Centroid (row, column) of the pixels darker than the threshold in the region.</summary>
        public bool DarkCentroid(int r1, int c1, int r2, int c2, out double row, out double col)
        {
            row = col = 0;
            if (!Threshold(r1, c1, r2, c2, out int t))
            {
                return false;
            }
            long n = 0;
            double sr = 0, sc = 0;
            for (int r = r1; r <= r2; r++)
            {
                for (int c = c1; c <= c2; c++)
                {
                    if (Data[r * Width + c] < t)
                    {
                        n++;
                        sr += r;
                        sc += c;
                    }
                }
            }
            if (n == 0)
            {
                return false;
            }
            row = sr / n;
            col = sc / n;
            return true;
        }

        /// <summary>
        /// Centroids of the dark blobs (8-connected pixels darker than the threshold) in the region, in
        /// scan order. Blobs smaller than half the median blob area (noise, discs cut by the region
        /// border) are left out.
        /// </summary>
        public List<(double Row, double Col)> DarkBlobs(int r1, int c1, int r2, int c2)
        {
            var result = new List<(double Row, double Col)>();
            if (!Threshold(r1, c1, r2, c2, out int t))
            {
                return result;
            }
            int w = c2 - c1 + 1, h = r2 - r1 + 1;
            var seen = new bool[w * h];
            var blobs = new List<(double Row, double Col, int Area)>();
            var stack = new Stack<int>();
            for (int r = 0; r < h; r++)
            {
                for (int c = 0; c < w; c++)
                {
                    int idx = r * w + c;
                    if (seen[idx] || Data[(r + r1) * Width + c + c1] >= t)
                    {
                        continue;
                    }
                    seen[idx] = true;
                    stack.Push(idx);
                    long area = 0;
                    double sr = 0, sc = 0;
                    while (stack.Count > 0)
                    {
                        int p = stack.Pop(), pr = p / w, pc = p % w;
                        area++;
                        sr += pr;
                        sc += pc;
                        for (int dr = -1; dr <= 1; dr++)
                        {
                            for (int dc = -1; dc <= 1; dc++)
                            {
                                int nr = pr + dr, nc = pc + dc;
                                if (nr < 0 || nc < 0 || nr >= h || nc >= w)
                                {
                                    continue;
                                }
                                int q = nr * w + nc;
                                if (!seen[q] && Data[(nr + r1) * Width + nc + c1] < t)
                                {
                                    seen[q] = true;
                                    stack.Push(q);
                                }
                            }
                        }
                    }
                    blobs.Add((sr / area + r1, sc / area + c1, (int)area));
                }
            }
            if (blobs.Count == 0)
            {
                return result;
            }
            var areas = new List<int>();
            foreach (var b in blobs)
            {
                areas.Add(b.Area);
            }
            areas.Sort();
            double median = areas[areas.Count / 2];
            foreach (var b in blobs)
            {
                if (b.Area >= median / 2 && b.Area >= 3)
                {
                    result.Add((b.Row, b.Col));
                }
            }
            return result;
        }
    }
}
