// Test helper: the stand-in machine wired as the start wires it, and the camera-parameter job
// (angle from an X move, pixel size from an X and a Y move) as its tasks run it.
using System;
using System.Collections.Generic;
using System.IO;
using SemiconductorVisionAlgorithm.SemiCalib;
using SemiconductorVisionAlgorithm.SemiParams;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.Device.Motion;
using ZalmeFen.ManagerService;

namespace SystemCalib.Tests
{
    public class Machine
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseATemporaryDataDirectory()
        {
            UIDataManager.CalibDataDir = Path.Combine(Path.GetTempPath(), "SystemCalibTests", Guid.NewGuid().ToString("N"));
        }

        public readonly SimulatedAxis X = new SimulatedAxis("X", 0);
        public readonly SimulatedAxis Y = new SimulatedAxis("Y", 1);
        public readonly SimulatedAxis Z = new SimulatedAxis("Z", 2);
        public readonly List<SceneDisc> Scene = new List<SceneDisc>();

        /// <summary>
        /// A mark at (10, 10), and a dot grid of the given pitch from (30, 30).
        /// </summary>
        public Machine(double pitch = 1)
        {
            Scene.Add(new SceneDisc(10, 10, 0.3));
            for (int row = 0; row < 9; row++)
            {
                for (int col = 0; col < 9; col++)
                {
                    Scene.Add(new SceneDisc(30 + col * pitch, 30 + row * pitch, 0.15));
                }
            }
        }

        /// <summary>
        /// A grabbing camera with a unique id, as the library keeps its calibration per id.
        /// </summary>
        public MwCameraExtend Camera(double pixelSize = 0.01, double angle = 0.8, bool mirrorY = false, double offset = 0)
        {
            var id = Guid.NewGuid().ToString("N");
            var camera = new MwCamera(new CameraPO() { ID = id, PixWidth = 640, PixHeight = 480 }, X, Y, Scene)
            {
                PixelSize = pixelSize, Angle = angle, MirrorY = mirrorY, OffsetX = offset, OffsetY = offset
            };
            camera.StartGrabbing();
            return new MwCameraExtend() { Id = id, Name = id, Camera = camera };
        }

        public void MoveTo(double x, double y)
        {
            X.SafeAbsoluteMove(x);
            Y.SafeAbsoluteMove(y);
        }

        public static Point Capture(MwCameraExtend camera, Rectangle1 rect = null)
        {
            var image = camera.SnapImage();
            var handle = SystemCallHelper.GetImageHandle(image);
            ZalsaLiaHelper.Instance.CaptureCircleCenter(camera.Id, image.Width, image.Height, handle, out var point, 0, rect);
            SystemCallHelper.DisposeImage(image, handle);
            return point;
        }

        /// <summary>
        /// The camera-parameter job as CameraAngleTask and CameraX/YDetTask run it, from the
        /// current position; returns (angle, pixel size X, pixel size Y).
        /// </summary>
        public (double, double, double) CalibrateCamera(MwCameraExtend camera, double step = 1)
        {
            double deg = 0, sizeX = 0, sizeY = 0;
            var c1 = Capture(camera);
            var s1 = new Point(X.State.ActualPos, Y.State.ActualPos);
            X.SafeAbsoluteMove(s1.X + step);
            var c2 = Capture(camera);
            var s2 = new Point(X.State.ActualPos, Y.State.ActualPos);
            CalibManager.Instance.calib_ccd_deg(camera.Id, 0, c1, c2, ref deg);
            CalibManager.Instance.calib_ccd_size(camera.Id, 0, true, c1, s1, c2, s2, ref sizeX);
            Y.SafeAbsoluteMove(s2.Y + step);
            var c3 = Capture(camera);
            CalibManager.Instance.calib_ccd_size(camera.Id, 0, false, c2, s2, c3, new Point(X.State.ActualPos, Y.State.ActualPos), ref sizeY);
            MoveTo(s1.X, s1.Y);
            return (deg, sizeX, sizeY);
        }
    }
}
