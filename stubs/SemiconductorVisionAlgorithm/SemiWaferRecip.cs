// Stand-in for the vision and calibration library, namespace SemiconductorVisionAlgorithm.SemiWaferRecip
// (WaferRecips: template matching and calibration-plate grid points). Written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;

namespace SemiconductorVisionAlgorithm.SemiWaferRecip
{
    /// <summary>
    /// Template matching by sum of absolute grey differences, and the grid points of a circular
    /// calibration plate. Template file format (little-endian): int width, int height, then
    /// width*height grey bytes, row-major. A template path that is a directory (or has no file
    /// extension) means the file "template.bin" inside it.
    /// </summary>
    public class WaferRecips
    {
        private const string TemplateFileName = "template.bin";

        public static WaferRecips Instance { get; } = new WaferRecips();

        /// <summary>Writes a template (width*height grey bytes, row-major) to path; see the class comment for the format.</summary>
        public static void SaveTemplate(string path, byte[] pixels, int width, int height)
        {
            if (pixels == null || width <= 0 || height <= 0 || pixels.Length < width * height)
            {
                throw new ArgumentException("template pixels do not match width*height");
            }
            string file = ResolveTemplateFile(path);
            string dir = Path.GetDirectoryName(Path.GetFullPath(file));
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write(width);
                w.Write(height);
                w.Write(pixels, 0, width * height);
            }
        }

        /// <summary>Reads a template written by SaveTemplate; false when there is none or it is damaged.</summary>
        public static bool LoadTemplate(string path, out byte[] pixels, out int width, out int height)
        {
            pixels = null;
            width = height = 0;
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            string file = ResolveTemplateFile(path);
            if (!File.Exists(file))
            {
                return false;
            }
            using (var r = new BinaryReader(File.OpenRead(file)))
            {
                if (r.BaseStream.Length < 8)
                {
                    return false;
                }
                width = r.ReadInt32();
                height = r.ReadInt32();
                if (width <= 0 || height <= 0 || r.BaseStream.Length - 8 < (long)width * height)
                {
                    return false;
                }
                pixels = r.ReadBytes(width * height);
            }
            return true;
        }

        private static string ResolveTemplateFile(string path)
        {
            bool isDir = Directory.Exists(path) || path.EndsWith("/") || path.EndsWith("\\") || Path.GetExtension(path) == string.Empty;
            return isDir ? Path.Combine(path, TemplateFileName) : path;
        }

        /// <summary>
        /// Finds where the template fits best inside roi (whole image when null). pts[0] is the centre
        /// of the best fit (X = row, Y = column), score = 1 - mean absolute difference / 255, in 0..1.
        /// Only translation is searched, so angle is 0. searchRegion is the region searched and
        /// centre the template's own centre (row, column). False when there is no template file, the
        /// region is smaller than the template, or the score is below 0.5. pts always has one entry
        /// (null when nothing could be searched), since callers read pts[0] even after a failure.
        /// </summary>
        public bool match_image(Camera image, Rectangle1 roi, string templatePath, out Template template, out Point[] pts,
            out double angle, out double score, out Rectangle1 searchRegion, out Point centre)
        {
            template = null;
            pts = new Point[1];
            angle = 0;
            score = 0;
            searchRegion = null;
            centre = null;
            var img = GreyImage.From(image);
            if (img == null || !LoadTemplate(templatePath, out var tpl, out int tw, out int th))
            {
                return false;
            }
            CalibManager.NoteImageSize(null, img.Width, img.Height);
            template = new Template(tw, th);
            centre = new Point(th / 2.0, tw / 2.0);
            var r = roi ?? new Rectangle1(0, 0, img.Height, img.Width);
            if (!img.Clip(r.Row1, r.Col1, r.Row2, r.Col2, out int r1, out int c1, out int r2, out int c2))
            {
                return false;
            }
            searchRegion = new Rectangle1(r1, c1, r2, c2);
            int nr = r2 - r1 + 1 - th + 1, nc = c2 - c1 + 1 - tw + 1;
            if (nr <= 0 || nc <= 0)
            {
                return false;
            }

            // Coarse search on f x f block means, then a full-resolution search around the best spot.
            int f = Math.Max(1, Math.Min(tw, th) / 12);
            int ctw = tw / f, cth = th / f, cw = (c2 - c1 + 1) / f, ch = (r2 - r1 + 1) / f;
            int bestR = 0, bestC = 0;
            if (f > 1 && ctw > 0 && cth > 0 && cw >= ctw && ch >= cth)
            {
                var ci = Shrink(img.Data, img.Width, r1, c1, cw, ch, f);
                var ct = Shrink(tpl, tw, 0, 0, ctw, cth, f);
                long best = long.MaxValue;
                for (int y = 0; y <= ch - cth; y++)
                {
                    for (int x = 0; x <= cw - ctw; x++)
                    {
                        long s = Sad(ci, cw, y, x, ct, ctw, cth, best);
                        if (s < best)
                        {
                            best = s;
                            bestR = y * f;
                            bestC = x * f;
                        }
                    }
                }
            }
            else
            {
                f = Math.Max(nr, nc);
            }
            var fullImg = Shrink(img.Data, img.Width, 0, 0, img.Width, img.Height, 1);
            var fullTpl = Shrink(tpl, tw, 0, 0, tw, th, 1);
            long bestSad = long.MaxValue;
            int br = 0, bc = 0;
            for (int y = Math.Max(0, bestR - f); y <= Math.Min(nr - 1, bestR + f); y++)
            {
                for (int x = Math.Max(0, bestC - f); x <= Math.Min(nc - 1, bestC + f); x++)
                {
                    long s = Sad(fullImg, img.Width, y + r1, x + c1, fullTpl, tw, th, bestSad);
                    if (s < bestSad)
                    {
                        bestSad = s;
                        br = y + r1;
                        bc = x + c1;
                    }
                }
            }
            score = 1.0 - bestSad / (255.0 * tw * th);
            // Sub-pixel position: a parabola through the differences at the best spot and its neighbours.
            double SubPixel(int dr, int dc, int lo, int hi, int at)
            {
                if (at - 1 < lo || at + 1 > hi)
                {
                    return 0;
                }
                double minus = Sad(fullImg, img.Width, br - dr, bc - dc, fullTpl, tw, th, long.MaxValue);
                double plus = Sad(fullImg, img.Width, br + dr, bc + dc, fullTpl, tw, th, long.MaxValue);
                double curv = minus - 2.0 * bestSad + plus;
                return curv > 0 ? Math.Max(-0.5, Math.Min(0.5, (minus - plus) / (2 * curv))) : 0;
            }
            double rowOffset = SubPixel(1, 0, r1, r1 + nr - 1, br), colOffset = SubPixel(0, 1, c1, c1 + nc - 1, bc);
            pts = new[] { new Point(br + rowOffset + th / 2.0, bc + colOffset + tw / 2.0) };
            return score >= 0.5;
        }

        private static int[] Shrink(byte[] src, int stride, int r0, int c0, int w, int h, int f)
        {
            var dst = new int[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int s = 0;
                    for (int dy = 0; dy < f; dy++)
                    {
                        int off = (r0 + y * f + dy) * stride + c0 + x * f;
                        for (int dx = 0; dx < f; dx++)
                        {
                            s += src[off + dx];
                        }
                    }
                    dst[y * w + x] = s / (f * f);
                }
            }
            return dst;
        }

        private static long Sad(int[] img, int stride, int r0, int c0, int[] tpl, int tw, int th, long limit)
        {
            long s = 0;
            for (int y = 0; y < th && s < limit; y++)
            {
                int io = (r0 + y) * stride + c0, to = y * tw;
                for (int x = 0; x < tw; x++)
                {
                    s += Math.Abs(img[io + x] - tpl[to + x]);
                }
            }
            return s;
        }

        /// <summary>
        /// Grid points inside the circle, anchored at (cx, cy) with colStep along X and rowStep along Y.
        /// ruler: stage positions, one list per grid row (rows by increasing Y, points by increasing X);
        /// real: the same points as nominal offsets from (cx, cy). False for a non-positive step or radius.
        /// </summary>
        public bool get_cross_points(Circle circle, double colStep, double rowStep, double cx, double cy,
            out List<List<Point>> ruler, out List<List<Point>> real)
        {
            ruler = new List<List<Point>>();
            real = new List<List<Point>>();
            if (circle == null || colStep <= 0 || rowStep <= 0 || circle.Radius <= 0)
            {
                return false;
            }
            double r2 = circle.Radius * circle.Radius;
            int nc = (int)Math.Ceiling((circle.Radius + Math.Abs(cx - circle.X)) / colStep);
            int nr = (int)Math.Ceiling((circle.Radius + Math.Abs(cy - circle.Y)) / rowStep);
            for (int i = -nr; i <= nr; i++)
            {
                var rowRuler = new List<Point>();
                var rowReal = new List<Point>();
                for (int j = -nc; j <= nc; j++)
                {
                    double x = cx + j * colStep, y = cy + i * rowStep;
                    if ((x - circle.X) * (x - circle.X) + (y - circle.Y) * (y - circle.Y) <= r2 + 1e-9)
                    {
                        rowRuler.Add(new Point(x, y));
                        rowReal.Add(new Point(j * colStep, i * rowStep));
                    }
                }
                if (rowRuler.Count > 0)
                {
                    ruler.Add(rowRuler);
                    real.Add(rowReal);
                }
            }
            return ruler.Count > 0;
        }
    }
}
