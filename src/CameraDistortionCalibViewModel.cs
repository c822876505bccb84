/*
 * Drives camera distortion calibration from a WPF view and shows its effect on a test image. All
 * commands share one DistortionData instance, obtained from UIDataManager, that holds the two
 * folder paths and the camera parameters. CalibCmd runs CalculateParam, which checks those values
 * and wraps every file in the image folder as a locked Camera buffer. It then passes these buffers
 * and the description file to CalibManager and writes the returned parameters back into the data.
 * TestCaliCmd sends the test image through CalibManager.map_image with the same Id, while
 * ReadDataCmd and SaveDataCmd load and store the data.
 */
using ZallavoControl.Controls;
using ZallavoControl.Language;
using ZalmeFen.Controls.ControlCanvas;
using ZalmeFen.Device;
using ZalmeFen.ManagerService;
using SemiconductorVisionAlgorithm.SemiParams;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Camera = SemiconductorVisionAlgorithm.SemiParams.Camera;
using CalibManager = SemiconductorVisionAlgorithm.SemiCalib.CalibManager;
using CalibSensorDistort = SemiconductorVisionAlgorithm.SemiCalib.CalibSensorDistort;
using MessageBox = ZallavoControl.Controls.MessageBox;
using Forms = System.Windows.Forms;

namespace ZalmeFen.Controls.SystemCalib
{
    public class CameraDistortionCalibViewModel : SystemBaseViewModel
    {
        private ZalsaLiaHelper algorithmHelper = ZalsaLiaHelper.Instance;

        private DistortionData uiData = new DistortionData();

        private BitmapImage imageTestSource = new BitmapImage();

        private BitmapSource imageTestDes;


        public CameraDistortionCalibViewModel(List<HardwareDevice> p_devices, IAxis p_axisX, IAxis p_axisY, IAxis p_axisZ, IAxis p_axisRotate, IParamList plist) : base(plist)
        {
            // Replaces the default instance made by the field initializer with the one
            // UIDataManager returns for this parameter list; every command below reads and writes
            // this instance.
            uiData = UIDataManager.Instance.GetUIData<DistortionData>(_plist);
            AxisX = p_axisX;
            AxisY = p_axisY;
            AxisZ = p_axisZ;
            AxisRotate = p_axisRotate;
            HardwareDevices = p_devices;
            // Relative resource URI for an image bundled with the assembly, so the test panel has
            // an image before the user loads one.
            Uri uri = new Uri("/ZalmeFen.Controls.SystemCalib;component/image/cali0.jpg", UriKind.Relative);
            ImageTestSource = new BitmapImage(uri);
        }

        public DistortionData UIData
        {
            get => uiData;
            set
            {
                uiData = value;
                RaisePropertyChanged("UIData");
            }
        }

        public BitmapImage ImageTestSource
        {
            get => imageTestSource;
            set
            {
                imageTestSource = value;
                RaisePropertyChanged("ImageTestSource");
            }
        }

        public BitmapSource ImageTestDes
        {
            get => imageTestDes;
            set
            {
                imageTestDes = value;
                RaisePropertyChanged("ImageTestDes");
            }
        }

        /// <summary>
        /// Copies the bitmap pixel by pixel, rebuilding each colour from R, G and B only, so alpha
        /// becomes 255 (a pixel with A=128, R=10 comes out as A=255, R=10). It then encodes the
        /// copy as BMP and decodes that into a BitmapImage.
        /// </summary>
        public BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            using Bitmap copy = new Bitmap(bitmap.Width, bitmap.Height);
            for (int i = 0; i < bitmap.Width; i++)
            {
                for (int j = 0; j < bitmap.Height; j++)
                {
                    System.Drawing.Color pixel = bitmap.GetPixel(i, j);
                    System.Drawing.Color color = System.Drawing.Color.FromArgb(pixel.R, pixel.G, pixel.B);
                    copy.SetPixel(i, j, color);
                }
            }
            using MemoryStream memoryStream = new MemoryStream();
            copy.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // The encoded bytes go into a fresh stream because memoryStream is disposed when the
            // method returns.
            bitmapImage.StreamSource = new MemoryStream(memoryStream.ToArray());
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand around the delegate.
        /// </summary>
        public ICommand LoadImgCmd => new DelegateCommand(delegate
        {
            Forms.FolderBrowserDialog folderBrowserDialog = new Forms.FolderBrowserDialog();
            folderBrowserDialog.Description = LangGet.GetMessage("CameraDistortionCalibViewModelPleaseSelectTheImageFilePath");
            if (folderBrowserDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                // Only the folder is stored; CalculateParam later opens every file in it.
                UIData.ImagePath = folderBrowserDialog.SelectedPath;
            }
        });

        public ICommand LoadRepFileCmd => new DelegateCommand(delegate
        {
            Forms.FolderBrowserDialog folderBrowserDialog = new Forms.FolderBrowserDialog();
            folderBrowserDialog.Description = LangGet.GetMessage("CameraDistortionCalibViewModelSelectTheDescriptionFilePath");
            if (folderBrowserDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                // Holds a folder, not a file; CalculateParam joins it with the fixed name
                // caltab_120mm.descr.
                UIData.FilePath = folderBrowserDialog.SelectedPath;
            }
        });

        public ICommand CalibCmd => new DelegateCommand(CalculateParam);

        public ICommand LoadTestImgageCmd => new DelegateCommand(delegate
        {
            Forms.OpenFileDialog openFileDialog = new Forms.OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Title = LangGet.GetMessage("CameraDistortionCalibViewModelPleaseSelectFolder");
            openFileDialog.Filter = "所有文件(*.*)|*.*";
            if (openFileDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                // Although several files may be selected, only FileName is read, which is the
                // first one chosen.
                string fileName = openFileDialog.FileName;
                Uri uriSource = new Uri(fileName, UriKind.Absolute);
                ImageTestSource = new BitmapImage(uriSource);
            }
        });

        public ICommand TestCaliCmd => new DelegateCommand(delegate
        {
            // map_image takes and gives an 8-bit grey image of Width * Height bytes, so the chosen
            // image is handed over as Gray8 and the output is shown as Gray8.
            BitmapSource bitmapSource = new FormatConvertedBitmap(ImageTestSource, System.Windows.Media.PixelFormats.Gray8, null, 0);
            // Gray8 uses one byte per pixel, so the stride equals PixelWidth; a 640 by 480 image
            // gives 307200 bytes with stride 640.
            byte[] pixels = new byte[bitmapSource.PixelWidth * bitmapSource.PixelHeight];
            bitmapSource.CopyPixels(pixels, bitmapSource.PixelWidth, 0);
            // Camera takes a raw pointer, so the managed pixels are copied into unmanaged memory
            // that stays fixed during the call.
            IntPtr scan = Marshal.AllocHGlobal(pixels.Length);
            Marshal.Copy(pixels, 0, scan, pixels.Length);
            // Camera takes height before width.
            Camera imageIn = new Camera(bitmapSource.PixelHeight, bitmapSource.PixelWidth, "byte", scan);
            // Uses the same Id and 4 as CalculateParam, so the mapping runs under the same
            // settings as the calibration.
            CalibManager.Instance.map_image(imageIn, uiData.Id, 4, out var imageOut);
            // The input buffer is freed once map_image has returned; the output is read from
            // imageOut.Ptr.
            Marshal.FreeHGlobal(scan);
            // BitmapSource.Create copies Width * Height bytes from imageOut.Ptr, with a stride of
            // Width at 96 dpi.
            ImageTestDes = BitmapSource.Create(imageOut.Width, imageOut.Height, 96, 96, System.Windows.Media.PixelFormats.Gray8, null, imageOut.Ptr, imageOut.Width * imageOut.Height, imageOut.Width);
        });

        public ICommand ClearDataCmd => new DelegateCommand(delegate
        {
            // Resets the paths and every parameter to null; Id and IsManualCreated are left as
            // they are.
            UIData.ImagePath = null;
            UIData.FilePath = null;
            UIData.Type = null;
            UIData.Focus = null;
            UIData.Kappa = null;
            UIData.Sx = null;
            UIData.Sy = null;
            UIData.Cx = null;
            UIData.Cy = null;
            UIData.Width = null;
            UIData.Height = null;
        });

        public ICommand ReadDataCmd => new DelegateCommand(delegate
        {
            uiData.Read();
            // IsManualCreated is set only by SaveDataCmd, so false here means the values were
            // never saved from this view.
            if (!uiData.IsManualCreated)
            {
                MessageBox.Show(LangGet.GetMessage("CameraDistortionCalibViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
            }
            else
            {
                // Assigning the same instance still raises PropertyChanged, which makes the
                // bindings re-read the freshly loaded values.
                UIData = uiData;
                if (uiData.isDataNull())
                {
                    MessageBox.Show(LangGet.GetMessage("CameraDistortionCalibViewModelNoData"), "", " ", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None);
                }
            }
        });

        public ICommand SaveDataCmd => new DelegateCommand(delegate
        {
            if (MessageBox.Show(LangGet.GetMessage("SystemCalibIsSaveData"), "", "", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.None) == MessageBoxResult.OK)
            {
                // Sets the flag before writing, so a later ReadDataCmd accepts the stored values.
                uiData.IsManualCreated = true;
                uiData.Write();
            }
        });

        /// <summary>
        /// Checks the inputs, wraps each calibration image and runs the calibration. It then
        /// releases the images and copies the calibrated parameters into UIData, which is not
        /// persisted until SaveDataCmd.
        /// </summary>
        private void CalculateParam()
        {
            if (UIData.FilePath == null || UIData.ImagePath == null)
            {
                MessageBox.Show(LangGet.GetMessage("CameraDistortionCalibViewModelSetThePathFirst"), null, null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
                return;
            }
            // The constructor call below reads .Value of Focus, Kappa, Sx, Sy, Cx, Cy, Width and
            // Height, which throws if any of them is null.
            if (uiData.isDataNotComplete())
            {
                MessageBox.Show(LangGet.GetMessage("CameraDistortionCalibViewModelParameterSettingsAreIncompletePleaseCompleteThemAndThenCalculate"), null, null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.None);
                return;
            }

            // The calibration images are enumerated from the ImagePath folder. Every file in it is
            // opened as a Bitmap, so a file that is not an image throws here.
            DirectoryInfo directoryInfo = new DirectoryInfo(UIData.ImagePath);

            
            List<Camera> calibTabImages = new List<Camera>();
            // Keeps each Bitmap with its lock data so they can be unlocked and disposed once
            // calibration is done.
            Dictionary<Bitmap, BitmapData> lockedBitmaps = new Dictionary<Bitmap, BitmapData>();
            foreach (FileInfo file in directoryInfo.GetFiles())
            {
                Bitmap bitmap = new Bitmap(file.FullName);
                if (bitmap == null) continue;
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                // Locks the whole image in the file's own pixel format; Scan0 points at the first
                // row.
                BitmapData bitmapData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);
                IntPtr scan = bitmapData.Scan0;
                // Camera wraps the locked pixel pointer, so the bitmap data stays locked for as
                // long as the wrapper is in use, and is released after the calibration.
                Camera camera = new Camera(bitmap.Height, bitmap.Width, "byte", scan);
                calibTabImages.Add(camera);
                lockedBitmaps.Add(bitmap, bitmapData);
            }

            // The current values are the starting parameters passed by ref. Cx, Cy, Width and
            // Height are truncated to int, so 639.7 becomes 639.
            CalibSensorDistort calibSensorDistort = new CalibSensorDistort(uiData.Id,4, uiData.Type, uiData.Focus.Value, uiData.Kappa.Value, uiData.Sx.Value, uiData.Sy.Value, (int)uiData.Cx.Value, (int)uiData.Cy.Value, (int)uiData.Width.Value, (int)uiData.Height.Value);
            // The description file is always caltab_120mm.descr inside FilePath.
            CalibManager.Instance.calib_sensor_distort(calibTabImages.ToArray(),uiData.Id,4, Path.Combine(UIData.FilePath, "caltab_120mm.descr"), ref calibSensorDistort);
            foreach (var locked in lockedBitmaps)
            {
                // Unlocking must come after calib_sensor_distort has returned, since the Camera
                // wrappers point into the locked data.
                locked.Key.UnlockBits(locked.Value);
                locked.Key.Dispose();
            }

            // Copies the calibrated values back; Width and Height come from ImageWidth and
            // ImageHeight.
            UIData.Type = calibSensorDistort.Type;
            UIData.Focus = calibSensorDistort.Focus;
            UIData.Kappa = calibSensorDistort.Kappa;
            UIData.Sx = calibSensorDistort.Sx;
            UIData.Sy = calibSensorDistort.Sy;
            UIData.Cx = calibSensorDistort.Cx;
            UIData.Cy = calibSensorDistort.Cy;
            UIData.Width = calibSensorDistort.ImageWidth;
            UIData.Height = calibSensorDistort.ImageHeight;
        }
    }
}
