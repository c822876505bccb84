/*
 * Calibrates how positions seen by one camera map onto another camera or onto typed positions.
 * Each case collects matching point pairs from the Machine scene: stage readings after centring a
 * dot, or dot centres found in a single image. Where needed, these are turned into real
 * coordinates with Get_real_by_ruler, and a relation is fitted and, in two cases, saved. A mapped
 * point must then land within 0.01, or 0.001 for the linker, of where the scene puts it. A camera
 * built with an offset centres the same dot at a stage position shifted by that offset.
 */
using System.Collections.Generic;
using System.Linq;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;
using Xunit;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.ManagerService;

namespace SystemCalib.Tests
{
    /// <summary>
    /// Camera relation, large-field wide-to-small calibration and the linker matrix.
    /// </summary>
    public class RelationTests
    {
        /// <summary>
        /// Four dots at the corners of a 2 x 2 square around (32, 32) on the pitch-1 grid; the
        /// large-field test adds (32, 32) as a fifth point to check.
        /// </summary>
        private static readonly Point[] Marks = { new Point(31, 31), new Point(33, 31), new Point(31, 33), new Point(33, 33) };

        /// <summary>
        /// The stage position that centres each mark under the camera, as the align tasks find it.
        /// </summary>
        private static List<Point> Centred(Machine machine, MwCameraExtend camera, IEnumerable<Point> marks, double offset)
        {
            // An 80-pixel square, given as rows then columns, around the image centre (240, 320).
            var rect = new Rectangle1(200, 280, 280, 360);
            return marks.Select(mark =>
            {
                // The approach point subtracts the camera's offset and adds a small miss of
                // (+0.05, -0.05), which AlignCircleCenter then corrects.
                machine.MoveTo(mark.X - offset + 0.05, mark.Y - offset - 0.05);
                Assert.True(SystemCallHelper.AlignCircleCenter(camera, rect, machine.X, machine.Y, out _, 3, 0.01));
                return new Point(machine.X.State.ActualPos, machine.Y.State.ActualPos);
            }).ToList();
        }

        private static MwCameraExtend Calibrated(Machine machine, double pixelSize, double offset)
        {
            var camera = machine.Camera(pixelSize: pixelSize, angle: 0.5, offset: offset);
            // The mark at (10, 10) is approached shifted by the same offset the camera was built
            // with.
            machine.MoveTo(10.1 - offset, 9.9 - offset);
            machine.CalibrateCamera(camera, 0.2);
            return camera;
        }

        [Fact]
        public void CameraRelation_MapsCoarseStagePositionsOntoTheFineCamera()
        {
            // Pitch 2 puts dots at (30, 30), (32, 30) and (30, 32), the three marks used below.
            var machine = new Machine(2);
            var coarse = Calibrated(machine, 0.01, 0);
            var fine = Calibrated(machine, 0.005, 0.5);
            var marks = new[] { new Point(30, 30), new Point(32, 30), new Point(30, 32) };
            // dest holds the coarse camera's centred readings turned to real with the fine camera
            // as the second id. src holds the fine camera's own. Both hold the same three dots in
            // the same order.
            var dest = Centred(machine, coarse, marks, 0).Select(p => { ZalsaLiaHelper.Instance.Get_real_by_ruler(coarse.Id, fine.Id, p, out var r); return r; }).ToList();
            var src = Centred(machine, fine, marks, 0.5).Select(p => { ZalsaLiaHelper.Instance.Get_real_by_ruler(fine.Id, fine.Id, p, out var r); return r; }).ToList();

            // The coarse camera's stored relation is cleared first, so Sensor2Sensor below uses
            // only the matrix saved here.
            Assert.True(ZalsaLiaHelper.Instance.clearCameraRelationMatrix(coarse.Id, UIDataManager.CalibDataDir));
            Assert.True(ZalsaLiaHelper.Instance.CalibCameraRelation(dest, src, out var matrix));
            ZalsaLiaHelper.Instance.saveCameraRelationMatrix(coarse.Id, matrix, UIDataManager.CalibDataDir);

            // Coarse point (31, 31.5) is expected at (30.5, 31) on the fine camera, shifted by the
            // fine camera's 0.5 offset in both axes.
            Assert.True(ZalsaLiaHelper.Instance.Sensor2Sensor(coarse.Id, fine.Id, true, new Point(31, 31.5), out var onFine));
            Assert.InRange(onFine.X, 30.49, 30.51);
            Assert.InRange(onFine.Y, 30.99, 31.01);
            // Once the relation is cleared, the same mapping is expected to fail.
            Assert.True(ZalsaLiaHelper.Instance.clearCameraRelationMatrix(coarse.Id, UIDataManager.CalibDataDir));
            Assert.False(ZalsaLiaHelper.Instance.Sensor2Sensor(coarse.Id, fine.Id, true, new Point(31, 31.5), out _));
        }

        [Fact]
        public void LargeField_WidePixelsToSmallCameraPositions()
        {
            var machine = new Machine();
            var wide = machine.Camera(pixelSize: 0.02, angle: 0.5);
            var small = Calibrated(machine, 0.005, 0.5);
            machine.MoveTo(32, 32);
            var pixels = Marks.Append(new Point(32, 32)).Select(mark =>
            {
                // Predicted pixel of a mark with the stage at (32, 32): row 240 plus the Y
                // difference over 0.02, column 320 plus the X difference. For example, mark (33,
                // 31) gives row 190 and column 370, searched in a 40-pixel square around it.
                double row = 240 + (mark.Y - 32) / 0.02, col = 320 + (mark.X - 32) / 0.02;
                Assert.True(SystemCallHelper.FindSingleCircleCenter(wide, out _, out var pixel, new Rectangle1(row - 20, col - 20, row + 20, col + 20)));
                return pixel;
            }).ToList();
            var reals = Centred(machine, small, Marks, 0.5).Select(p => { ZalsaLiaHelper.Instance.Get_real_by_ruler(small.Id, small.Id, p, out var r); return r; }).ToList();

            // Only the four corner pairs go into the fit; the fifth pixel, the centre mark, is
            // held back for the check.
            Assert.True(ZalsaLiaHelper.Instance.CalibRelationCamera(wide.Id, reals, pixels.Take(4).ToList(), UIDataManager.CalibDataDir, out _));

            var real = new Point();
            // The centre's wide pixel goes to real through the wide camera, then to a small-camera
            // stage position. That position should be (31.5, 31.5), the mark minus the small
            // camera's 0.5 offset.
            Assert.True(CalibManager.Instance.get_real_by_ruler(wide.Id, pixels[4], ref real));
            Assert.True(CalibManager.Instance.get_ruler_by_real(small.Id, small.Id, real, out var ruler));
            Assert.InRange(ruler.X, 31.49, 31.51);
            Assert.InRange(ruler.Y, 31.49, 31.51);
        }

        [Fact]
        public void Linker_MatrixMapsThePixelCentresOntoTheTypedRealPositions()
        {
            var machine = new Machine();
            var camera = machine.Camera(pixelSize: 0.02);
            var typed = new List<Point>() { new Point(9.5, 9.7), new Point(10.5, 9.7), new Point(9.5, 10.3), new Point(10.5, 10.4) };
            var pixels = new List<Point>();
            foreach (var position in typed)
            {
                machine.MoveTo(position.X, position.Y);
                var image = camera.SnapImage();
                var handle = SystemCallHelper.GetImageHandle(image);
                // One dot centre is captured at each typed stop, in the same order as typed.
                Assert.True(ZalsaLiaHelper.Instance.CaptureSingleCircleCenter(camera.Id, image.Width, image.Height, handle, out var pixel, 0));
                SystemCallHelper.DisposeImage(image, handle);
                pixels.Add(pixel);
            }
            // Here the fit maps pixel centres straight onto the typed positions and is saved under
            // the camera's own id.
            Assert.True(ZalsaLiaHelper.Instance.CalibCameraRelation(pixels, typed, out var matrix));
            ZalsaLiaHelper.Instance.saveCameraRelationMatrix(camera.Id, matrix, UIDataManager.CalibDataDir);

            // With the same id on both sides, Sensor2Sensor applies the saved matrix; the fourth
            // pixel must come back within 0.001 of its typed (10.5, 10.4).
            Assert.True(ZalsaLiaHelper.Instance.Sensor2Sensor(camera.Id, camera.Id, true, pixels[3], out var real));
            Assert.InRange(real.X, 10.499, 10.501);
            Assert.InRange(real.Y, 10.399, 10.401);
        }
    }
}
