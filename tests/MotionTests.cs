/*
 * Runs the stage calibrations against the Machine scene. Each test first calibrates the camera's
 * angle and pixel size on the (10, 10) mark. It then steps the stage over dots and either centres
 * a dot or just measures it at each stop. The stage readings, with nominal or table positions, go
 * to one calibration call. Results are checked by mapping a stage reading back to real, by the
 * reported fit error, by centring a dot, or by the spreads and line distances returned.
 */
using System.Collections.Generic;
using System.Linq;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;
using SemiconductorVisionAlgorithm.SemiWaferRecip;
using Xunit;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.Device;
using ZalmeFen.ManagerService;

namespace SystemCalib.Tests
{
    /// <summary>
    /// XY stage, circular-plate and wide-range calibration, repeatability and straightness.
    /// </summary>
    public class MotionTests
    {
        /// <summary>
        /// Search window as (row1, col1, row2, col2): 100 pixels square around the image centre
        /// (240, 320). At the default 0.01 pixel size it covers one stage unit, so on a pitch-1
        /// grid only the nearest dot falls inside.
        /// </summary>
        private static readonly Rectangle1 Centre = new Rectangle1(190, 270, 290, 370);

        /// <summary>
        /// The camera calibration starts slightly off the (10, 10) mark, at (10.2, 9.9), with 0.3
        /// steps, so every stage test begins with a calibrated camera.
        /// </summary>
        private static (Machine, MwCameraExtend) CalibratedOnGrid(double pitch)
        {
            var machine = new Machine(pitch);
            var camera = machine.Camera();
            machine.MoveTo(10.2, 9.9);
            machine.CalibrateCamera(camera, 0.3);
            return (machine, camera);
        }

        private static Point Stage(IAxis x, IAxis y) => new Point(x.State.ActualPos, y.State.ActualPos);

        [Fact]
        public void StageGrid_CalibratesRulerToReal_ThenVerifies()
        {
            // Dots lie 1.002 apart while nominal positions step by 1, so the fit has to absorb a
            // 0.2% scale error. The dot at nominal (1, 1) sits at stage (31.002, 31.002) and must
            // map back within 0.001 of (1, 1).
            var (machine, camera) = CalibratedOnGrid(1.002);
            var ruler = new List<Point>();
            var nominal = new List<Point>();
            for (int row = 0; row < 2; row++)
            {
                for (int col = 0; col < 2; col++)
                {
                    machine.MoveTo(30 + col, 30 + row);
                    // The stage moves to the nominal spot, then aligns onto the dot's actual
                    // centre, and that centred reading is what gets recorded.
                    Assert.True(SystemCallHelper.AlignCircleCenter(camera, Centre, machine.X, machine.Y, out _, 3, 0.01));
                    ruler.Add(Stage(machine.X, machine.Y));
                    nominal.Add(new Point(col, row));
                }
            }
            // Ruler readings and nominal points are paired by list index, so both loops must keep
            // the same order.
            Assert.True(ZalsaLiaHelper.Instance.RulerToRealMaritex(camera.Id, ruler, nominal, 2, 2, 1, 1, UIDataManager.CalibDataDir));

            Assert.True(ZalsaLiaHelper.Instance.Get_real_by_ruler(camera.Id, camera.Id, ruler[3], out var real));
            Assert.InRange(real.X, 0.999, 1.001);
            Assert.InRange(real.Y, 0.999, 1.001);
            // Every ruler reading is mapped back through the new fit and handed to MotionVerify
            // beside its nominal point.
            var reals = ruler.Select(p => { ZalsaLiaHelper.Instance.Get_real_by_ruler(camera.Id, camera.Id, p, out var r); return r; }).ToList();
            Assert.True(ZalsaLiaHelper.Instance.MotionVerify(camera.Id, ruler, nominal, reals, UIDataManager.CalibDataDir));
        }

        [Fact]
        public void CircularPlate_CalibratesFromTheCrossPointsTable()
        {
            var (machine, camera) = CalibratedOnGrid(1.002);
            // For the given Circle, get_cross_points supplies the stage points to visit, row by
            // row, each paired with a real position in realRows.
            WaferRecips.Instance.get_cross_points(new Circle(32, 32, 1.2), 1, 1, 32, 32, out var rulerRows, out var realRows);
            var table = new List<List<TruthTableItem>>();
            for (int i = 0; i < rulerRows.Count; i++)
            {
                table.Add(new List<TruthTableItem>());
                for (int j = 0; j < rulerRows[i].Count; j++)
                {
                    machine.MoveTo(rulerRows[i][j].X, rulerRows[i][j].Y);
                    Assert.True(SystemCallHelper.AlignCircleCenter(camera, Centre, machine.X, machine.Y, out _, 3, 0.01));
                    // Each entry pairs the table's real position with the stage reading taken
                    // after aligning on the dot.
                    table[i].Add(new TruthTableItem(realRows[i][j].X, realRows[i][j].Y, machine.X.State.ActualPos, machine.Y.State.ActualPos));
                }
            }
            Assert.True(ZalsaLiaHelper.Instance.CalibMotionAffine(camera.Id, table, 1, 1));

            // The last entry is mapped back through the new fit and must land within 0.001 of its
            // table real position.
            var item = table.Last().Last();
            Assert.True(ZalsaLiaHelper.Instance.Get_real_by_ruler(camera.Id, camera.Id, new Point(item.RulerX, item.RulerY), out var real));
            Assert.InRange(real.X - item.RealX, -0.001, 0.001);
            Assert.InRange(real.Y - item.RealY, -0.001, 0.001);
        }

        [Fact]
        public void WideRangeGrid_FitsThePlate_ThenCentresAMark()
        {
            var (machine, camera) = CalibratedOnGrid(1.002);
            var samples = new List<VisionCalibDataItem>();
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    // The stops are 0.1 off in X and 0.2 off in Y from each dot, so the dot is
                    // found off the image centre but still inside the Centre window.
                    machine.MoveTo(30.1 + col, 29.8 + row);
                    Assert.True(SystemCallHelper.GetCircleCenter(camera, Centre, out _, out var pixel));
                    // The found pixel point is stored swapped: PixelX takes its Y and PixelY its
                    // X.
                    samples.Add(new VisionCalibDataItem() { PixelX = pixel.Y, PixelY = pixel.X, RulerX = machine.X.GetPositionImmediate(), RulerY = machine.Y.GetPositionImmediate() });
                }
            }
            // The corner points lie 0.1 outside the stops, which run from 30.1 to 32.1 in X and
            // from 29.8 to 31.8 in Y.
            Assert.True(SystemCallHelper.CalibPlatXY(camera.Id, 3, 3, 1, 1, new Point(30, 29.7), new Point(32.2, 31.9), samples, true));
            Assert.True(SystemCallHelper.ExCalib(camera.Id, out var error));
            Assert.InRange(error, 0, 0.002);

            // Starting 0.2 off the dot at (31, 31) in X and 0.1 off in Y, the wide-range align
            // must bring the stage within 0.01 of it.
            machine.MoveTo(31.2, 30.9);
            Assert.True(SystemCallHelper.AlignCircleCenterWideRange(camera, Centre, machine.X, machine.Y, out _, out _, 1, 1000, 0));
            Assert.InRange(machine.X.State.ActualPos, 30.99, 31.01);
            Assert.InRange(machine.Y.State.ActualPos, 30.99, 31.01);
        }

        [Fact]
        public void Repeatability_OfTwoPassesOverTheGrid()
        {
            var (machine, camera) = CalibratedOnGrid(1);
            var passes = new List<List<Point>>();
            var offsets = new List<List<Point>>();
            for (int pass = 0; pass < 2; pass++)
            {
                passes.Add(new List<Point>());
                offsets.Add(new List<Point>());
                for (int col = 0; col < 3; col++)
                {
                    machine.MoveTo(30 + col, 30);
                    Assert.True(SystemCallHelper.FindSingleCircleCenter(camera, out _, out _, Centre));
                    passes[pass].Add(Stage(machine.X, machine.Y));
                    // Both passes visit the same three stops, so the readings repeat exactly.
                    // There is one largest spread per stop, giving the count of 3, and each is
                    // expected to be zero within 1e-9.
                    offsets[pass].Add(new Point(0, col));
                }
            }
            Assert.True(ZalsaLiaHelper.Instance.CalibRepts(camera.Id, passes, offsets, out _, out _, out var maxDistances, out _, UIDataManager.CalibDataDir));
            Assert.Equal(3, maxDistances.Count);
            Assert.InRange(maxDistances.Max(), 0, 1e-9);
        }

        [Fact]
        public void Straightness_MeasuresHowFarTheMarksLieOffTheirLine()
        {
            var (machine, camera) = CalibratedOnGrid(1);
            for (int col = 0; col < 5; col++)
            {
                // Five extra dots at X 50 to 54 on Y 50, with the middle one at 50.02, so one mark
                // lies 0.02 off the line. Its distance from the fitted line may come out below the
                // full 0.02, which the asserted range allows.
                machine.Scene.Add(new SceneDisc(50 + col, col == 2 ? 50.02 : 50, 0.15));
            }
            var ruler = new List<Point>();
            var pixels = new List<Point>();
            for (int col = 0; col < 5; col++)
            {
                // The stage stops on the nominal line without aligning, so the 0.02 offset shows
                // up only in the found pixel positions.
                machine.MoveTo(50 + col, 50);
                Assert.True(SystemCallHelper.FindSingleCircleCenter(camera, out _, out var pixel, Centre));
                ruler.Add(Stage(machine.X, machine.Y));
                pixels.Add(pixel);
            }
            Assert.True(ZalsaLiaHelper.Instance.CalibLines(camera.Id, new List<List<Point>>() { ruler }, new List<List<Point>>() { pixels }, out _, out var means, out var maxima, out _, UIDataManager.CalibDataDir));
            Assert.InRange(maxima[0], 0.012, 0.02);
            Assert.InRange(means[0], 0.001, maxima[0]);
        }
    }
}
