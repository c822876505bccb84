// The start: builds the stand-in machine and opens one tab per calibration screen.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.Device;
using ZalmeFen.Device.Drivers;
using ZalmeFen.ManagerService;

namespace SystemCalib.Start
{
    public static class App
    {
        /// <summary>
        /// WPF requires the thread that creates the Application and its windows to be a
        /// single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The wide-range screen writes CalibData\<camera id>.txt relative to the working
            // directory, which is the base folder that holds UIDataManager.CalibDataDir.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Created up front so the folder exists before any screen reads or writes files there.
            Directory.CreateDirectory(UIDataManager.CalibDataDir);
            // Created before the views so Application.Current is set while they are built.
            var app = new Application();
            // These four axes are shared by both cameras and every screen, so moving an axis on
            // one tab moves it for all.
            var x = new SimulatedAxis("X", 0);
            var y = new SimulatedAxis("Y", 1);
            var z = new SimulatedAxis("Z", 2);
            var r = new SimulatedAxis("R", 3);
            // A single mark, a mark on the rotary table 2 mm from its centre (20, 20), and a dot-grid
            // plate with a 1 mm pitch elsewhere on the stage.
            var scene = new List<SceneDisc>() { new SceneDisc(10, 10, 0.3), new SceneDisc(22, 20, 0.3, true) };
            // Nine by nine discs with centres from (30, 30) to (38, 38).
            for (int row = 0; row < 9; row++)
            {
                for (int col = 0; col < 9; col++)
                {
                    scene.Add(new SceneDisc(30 + col, 30 + row, 0.15));
                }
            }
            // Each camera renders the same scene through the shared axes at 640 x 480 pixels, with
            // the rotary table placed at (20, 20) to match the mark above.
            HardwareDevice Device(string id, double pixelSize, double angle, bool mirrorY, double offset)
            {
                var camera = new MwCamera(new CameraPO() { ID = id, PixWidth = 640, PixHeight = 480 }, x, y, scene, r)
                {
                    PixelSize = pixelSize, Angle = angle, MirrorY = mirrorY, OffsetX = offset, OffsetY = offset, TableX = 20, TableY = 20
                };
                // Grabbing is started here because the tasks' Check refuses a camera that is not
                // grabbing.
                camera.StartGrabbing();
                return new HardwareDevice() { Camera = new MwCameraExtend() { Id = id, Name = id, Camera = camera }, AxisX = x, AxisY = y, AxisZ = z, AxisTh = r };
            }
            // With 640 x 480 pixels, a pixel size of 0.02 spans 12.8 x 9.6 scene units and the
            // fine camera's 0.005 spans 3.2 x 2.4.
            var coarse = Device("Coarse", 0.02, 0.4, false, 0);
            var fine = Device("Fine", 0.005, -0.3, true, 0.5);
            // Returns a new list on each call, so no two view models share one list object.
            List<HardwareDevice> Both() => new List<HardwareDevice>() { coarse, fine };
            // This single ParamList is passed to every screen, so all of them read and change the
            // same parameter objects.
            var plist = new ParamList(new AssemblyCatalog(typeof(UIDataManager).Assembly));

            var tabs = new TabControl();
            void Add(string header, FrameworkElement view, object viewModel)
            {
                // The DataContext is set before the view enters the tab, so its bindings resolve
                // against this view model from the first layout.
                view.DataContext = viewModel;
                tabs.Items.Add(new TabItem() { Header = header, Content = view });
            }
            Add("Camera", new CameraParaCalibControl(), new CameraParaCalibViewModel(Both(), x, y, z, r, plist));
            Add("Camera (manual)", new CameraParaCalibControlMT(), new CameraParaCalibMTViewModel(Both(), x, y, z, r, plist));
            Add("Lens (images)", new CameraDistortionCalibControl(), new CameraDistortionCalibViewModel(Both(), x, y, z, r, plist));
            Add("Lens (grid)", new DistortionCorrectionCalibControl(), new DistortionCorrectionCalibViewModel(Both(), x, y, z, r, plist));
            Add("Lens (grid, manual)", new DistortionCorrectionCalibControlMT(), new DistortionCorrectionCalibMTViewModel(Both(), x, y, z, r, plist));
            Add("XY stage", new MotionSysCalibControl(), new MotionSysCalibViewModel(Both(), x, y, z, r, plist));
            Add("XY stage (circle)", new MotionSysCalibCircleView(), new MotionSysCalibCircleViewModel(Both(), x, y, z, r, plist));
            Add("XY stage (wide range)", new WideRangeMotionSysCalibControl(), new WideRangeMotionSysCalibViewModel(Both(), x, y, z, r, plist));
            // This screen and the linker screen take only the coarse device, the two validation
            // screens only the fine one.
            Add("Rotation centre", new RotateCenterCalibControl(), new RotateCenterCalibViewModel(coarse, x, y, z, r, plist));
            Add("Rotation centre (simple)", new RotateCenterSimpleControl(), new RotateCenterSimpleViewModel(Both(), x, y, z, r, plist));
            Add("Camera relation", new CameraRelationCalibControl(), new CameraRelationCalibViewModel(Both(), null, x, y, z, r, plist));
            Add("Large field", new LargeFieldCameraCalibControl(), new LargeFieldCameraCalibViewModel(true, Both(), 1, 5, x, y, z, r, plist));
            Add("Large field linker", new LargeFieldLinkerCalibControl(), new LargeFieldLinkerCalibViewModel(coarse, x, y, z, r, plist));
            Add("Repeatability", new RepetitivenessValidateControl(), new RepetitivenessValidateViewModel(fine, x, y, z, r, plist));
            Add("Straightness", new StraightnessValidateControl(), new StraightnessValidateViewModel(fine, x, y, z, r, plist));
            // Run shows the window and blocks until the application shuts down.
            app.Run(new Window() { Title = "System calibration", Content = tabs, Width = 1400, Height = 900 });
        }
    }
}
