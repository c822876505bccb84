using System;
using System.IO;
using MWCalibDataStruct;
using SemiconductorVisionAlgorithm.SemiParams;
using SemiconductorVisionAlgorithm.SemiWaferRecip;
using Xunit;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.ManagerService;

namespace SystemCalib.Tests
{
    /// <summary>
    /// Camera angle and pixel size, and centring a mark (camera-parameter screens).
    /// </summary>
    public class CameraParaTests
    {
        /// <summary>
        /// Point X is the row and Y the column, so row 240, column 320 is the middle of the frame.
        /// </summary>
        private static void AssertCentred(MwCameraExtend camera)
        {
            var centre = Machine.Capture(camera);
            Assert.InRange(centre.X, 239, 241);
            Assert.InRange(centre.Y, 319, 321);
        }

        [Fact]
        public void AngleAndPixelSize_ThenCircleCentringBringsTheMarkToTheImageCentre()
        {
            var machine = new Machine();
            var camera = machine.Camera(pixelSize: 0.01, angle: 0.8, mirrorY: true);
            machine.MoveTo(9.5, 10.4);
            var (deg, sizeX, sizeY) = machine.CalibrateCamera(camera, 0.5);
            // Only the magnitude is checked, around the 0.8 degrees given to the camera, since the
            // sign depends on the mirrored Y axis.
            Assert.InRange(Math.Abs(deg), 0.6, 1.0);
            Assert.InRange(sizeX, 0.0099, 0.0101);
            Assert.InRange(sizeY, 0.0099, 0.0101);

            Assert.True(SystemCallHelper.AlignCircleCenter(camera, null, machine.X, machine.Y, out _, 1, 1000, false));
            AssertCentred(camera);
            // The mark sits at stage X 10, so centring should leave the X axis there.
            Assert.InRange(machine.X.State.ActualPos, 9.99, 10.01);
        }

        [Fact]
        public void SingleCircleCentring_RetriesWhileTheMoveIsPastTheThreshold()
        {
            var machine = new Machine();
            var camera = machine.Camera();
            machine.MoveTo(10.6, 9.7);
            machine.CalibrateCamera(camera, 0.3);

            // Starting 0.6 and 0.3 off, the first correction move is larger than the 0.01
            // threshold, so one attempt fails. The axes are moved back before the same call is
            // retried with two attempts.
            Assert.False(SystemCallHelper.AlignSingleCircleCenter(camera, machine.X, machine.Y, out _, 1, 0.01));
            machine.MoveTo(10.6, 9.7);
            Assert.True(SystemCallHelper.AlignSingleCircleCenter(camera, machine.X, machine.Y, out _, 2, 0.01));
            AssertCentred(camera);
        }

        [Fact]
        public void TemplateCentring_FindsTheCutTemplateAndCentresIt()
        {
            var machine = new Machine();
            var camera = machine.Camera();
            machine.MoveTo(10, 10);
            machine.CalibrateCamera(camera, 0.5);
            var image = camera.SnapImage();
            // The 80 by 80 cut starts at row 200, column 280 of the 640-wide frame, so its centre
            // is row 240, column 320.
            var template = new byte[80 * 80];
            for (int row = 0; row < 80; row++)
            {
                Array.Copy(image.BufferData, (200 + row) * 640 + 280, template, row * 80, 80);
            }
            var templatePath = Path.Combine(UIDataManager.CalibDataDir, "Template", camera.Id);
            WaferRecips.SaveTemplate(templatePath, template, 80, 80);
            machine.MoveTo(10.8, 9.5);

            Assert.True(SystemCallHelper.AlignTemplateCenter(camera, null, machine.X, machine.Y, templatePath, out _, 1, 1000, false));
            AssertCentred(camera);
        }

        [Fact]
        public void ManualPairs_FitAngleAndScales_ThenVerifyCentresTheMark()
        {
            var machine = new Machine();
            var camera = machine.Camera(pixelSize: 0.02, angle: -0.5);
            MwPoint Pixel()
            {
                Assert.True(SystemCallHelper.GetCircleCenter(camera, null, out _, out var point));
                // The helper's point is row then column, while MwPoint takes column then row,
                // hence the swap.
                return new MwPoint(point.Y, point.X);
            }
            MwPoint Ruler() => new MwPoint(machine.X.GetPositionImmediate(), machine.Y.GetPositionImmediate());
            machine.MoveTo(9, 9.5);
            var startPixel = new[] { Pixel() };
            var startRuler = new[] { Ruler() };
            machine.MoveTo(11, 9.5);
            // The two positions differ only along X, by 2, so the pixel track of the mark gives
            // the camera angle.
            Assert.True(ZalsaLiaHelper.Instance.CamAngle(camera.Id, startPixel, startRuler, new[] { Pixel() }, new[] { Ruler() }, out var angle, out _));
            Assert.InRange(Math.Abs(angle), 0.3, 0.7);
            machine.MoveTo(11, 11);
            // The move from (9, 9.5) to (11, 11) changes both axes, by 2 and 1.5, so both scales
            // can be fitted against the 0.02 pixel size.
            Assert.True(ZalsaLiaHelper.Instance.CamScales(camera.Id, startPixel, startRuler, new[] { Pixel() }, new[] { Ruler() }, out var xScale, out _, out var yScale, out _));
            Assert.InRange(xScale, 0.0195, 0.0205);
            Assert.InRange(yScale, 0.0195, 0.0205);

            machine.MoveTo(10.7, 9.4);
            Assert.True(SystemCallHelper.VerifyCalibResult(camera, machine.X, machine.Y, null, out _));
            AssertCentred(camera);
        }

        [Fact]
        public void Verify_FailsWithoutMovingWhenTheCameraIsNotCalibrated()
        {
            var machine = new Machine();
            var camera = machine.Camera();
            machine.MoveTo(10.1, 10.2);
            // Without a calibration there is no pixel-to-stage conversion, so verify must fail
            // before any move.
            Assert.False(SystemCallHelper.VerifyCalibResult(camera, machine.X, machine.Y, null, out var error));
            Assert.Equal("SystemCallHelperMarkFailedMoveToImageCenter", error);
            Assert.Equal(10.1, machine.X.State.ActualPos);
        }

        [Fact]
        public void FindingAMark_FailsWhenTheCameraDoesNotGrabOrNoMarkIsInView()
        {
            var machine = new Machine();
            var camera = machine.Camera();
            machine.MoveTo(10.1, 10.2);
            Assert.True(SystemCallHelper.FindSingleCircleCenter(camera, out _, out var centre));
            // Worked numbers at the default 0.01 pixel size: with the stage at (10.1, 10.2), the
            // mark at (10, 10) is 0.1 and 0.2 off. That is 10 and 20 pixels, giving column 310 and
            // row 220.
            Assert.InRange(centre.X, 219.5, 220.7);
            Assert.InRange(centre.Y, 309.1, 310.3);

            machine.MoveTo(20, 20);
            // At (20, 20) the mark at (10, 10) lies far outside the 6.4-wide field.
            Assert.False(SystemCallHelper.FindSingleCircleCenter(camera, out _, out _));

            machine.MoveTo(10.1, 10.2);
            // A camera that is not grabbing returns no frame from SnapImage, so the capture error
            // is reported.
            camera.Camera.StopGrabbing();
            Assert.False(SystemCallHelper.AlignCircleCenter(camera, null, machine.X, machine.Y, out var error));
            Assert.Equal("SystemCallHelperTheCameraFailedToCaptureTheImage", error);
            Assert.Equal(10.1, machine.X.State.ActualPos);
        }
    }
}
