/*
 * Fits the lens-distortion model on images of the Machine scene's dot grid. FindGrid centres the
 * stage on the grid, snaps one image and returns the dot centres found inside a fixed image
 * region. Each test then orders those centres against a generated 5 x 5 grid of real points with
 * pitch 1 and fits the model. One test takes the fit-then-verify path, the other Calculatelens
 * with MwPoint arrays; both require an RMS of at most 0.005.
 */
using System.Collections.Generic;
using System.Linq;
using MWCalibDataStruct;
using SemiconductorVisionAlgorithm.SemiParams;
using Xunit;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.ManagerService;

namespace SystemCalib.Tests
{
    /// <summary>
    /// Lens distortion from a dot grid (distortion-correction screens).
    /// </summary>
    public class DistortionTests
    {
        /// <summary>
        /// The dot centres inside the 5 x 5 dots around stage (32, 32), as the distortion tasks
        /// find them; the camera looks at (32, 32).
        /// </summary>
        private static List<Point> FindGrid(Machine machine, MwCameraExtend camera)
        {
            // Stage (32, 32) is the third dot in each direction of the pitch-1 grid starting at
            // (30, 30).
            machine.MoveTo(32, 32);
            var image = camera.SnapImage();
            var handle = SystemCallHelper.GetImageHandle(image);
            // The corners are given as (row, column), (115, 195) to (365, 445), centred on pixel
            // (240, 320), the middle of the 640 x 480 image. At the 0.02 pixel size both tests
            // use, 250 pixels span ±2.5 around (32, 32), so the region holds the 5 x 5 dots from
            // 30 to 34.
            var region = new[] { new Point(115, 195), new Point(365, 445) };
            Assert.True(ZalsaLiaHelper.Instance.edge_circles_caliper(new Camera((int)image.Height, (int)image.Width, "byte", handle), camera.Id, 0, region, UIDataManager.CalibDataDir, out var rows, out var cols));
            SystemCallHelper.DisposeImage(image, handle);
            // The caliper returns rows and columns as parallel lists; each Point is built as (row,
            // column), so X holds the row.
            return rows.Select((row, i) => new Point(row, cols[i])).ToList();
        }

        [Fact]
        public void DotGrid_GivesRowsAndColumns_ThenTheLensFitAndItsVerify()
        {
            var machine = new Machine();
            var camera = machine.Camera(pixelSize: 0.02, angle: 0.3);
            var pixels = FindGrid(machine, camera);

            // Counting rows and columns from the unordered centres must give 5 x 5, matching the
            // region chosen in FindGrid.
            Assert.True(ZalsaLiaHelper.Instance.CalculateRowColByPixPts(camera.Id, pixels, 1, out var rowCount, out var colCount));
            Assert.Equal(5, rowCount);
            Assert.Equal(5, colCount);

            // Real points start at (0, 0) with pitch 1 over 5 x 5, one for each sorted pixel
            // point.
            ZalsaLiaHelper.Instance.SortRealPts(0, 0, 1, 5, 5, out var reals, true, true);
            Assert.True(ZalsaLiaHelper.Instance.SortPixelPts(pixels, 5, 5, out var sorted));
            Assert.True(ZalsaLiaHelper.Instance.calculate_lens_distort(camera.Id, sorted.ToArray(), reals.ToArray(), out var rms));
            Assert.InRange(rms, 0, 0.005);
            Assert.True(ZalsaLiaHelper.Instance.verify_lens_distort(camera.Id, UIDataManager.CalibDataDir, sorted.ToArray(), reals.ToArray()));
        }

        [Fact]
        public void DotGrid_ManualLensFit()
        {
            var machine = new Machine();
            var camera = machine.Camera(pixelSize: 0.02, angle: -0.4);
            ZalsaLiaHelper.Instance.SortRealPts(0, 0, 1, 5, 5, out var reals, true, true);
            Assert.True(ZalsaLiaHelper.Instance.SortPixelPts(FindGrid(machine, camera), 5, 5, out var sorted));

            // Calculatelens takes MwPoint arrays; the pixel points swap X and Y on the way in,
            // while the real points keep their order.
            var pixels = sorted.Select(p => new MwPoint(p.Y, p.X)).ToArray();
            Assert.True(ZalsaLiaHelper.Instance.Calculatelens(camera.Id, pixels, reals.Select(p => new MwPoint(p.X, p.Y)).ToArray(), out var rms));
            Assert.InRange(rms, 0, 0.005);
        }
    }
}
