using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.SystemCalib;
using ZalmeFen.Device;
using ZalmeFen.Device.Motion;

namespace ZalmeFen.Controls.UIControl
{
    /// <summary>
    /// Camera view of a calibration screen; its DataContext is the screen's view model. Shows the
    /// selected camera's live image, turns a dragged rectangle into the view model's one region,
    /// reports the clicked pixel and jogs the X/Y axes.
    /// </summary>
    public partial class CameraAxisControl : UserControl
    {
        public static readonly DependencyProperty IsCrossingLineVisibleProperty =
            ZalmeFen.Controls.ControlCanvas.DrawingControl.DesignPanel.IsCrossingLineVisibleProperty.AddOwner(typeof(CameraAxisControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, OnIsCrossingLineVisibleChanged));

        public bool IsCrossingLineVisible
        {
            get { return (bool)GetValue(IsCrossingLineVisibleProperty); }
            set { SetValue(IsCrossingLineVisibleProperty, value); }
        }

        private static void OnIsCrossingLineVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CameraAxisControl)?.UpdateCrossingLines();
        }

        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        private WriteableBitmap bitmap;
        private Point? dragStart;

        public CameraAxisControl()
        {
            InitializeComponent();
            timer.Tick += (s, e) => RefreshImage();
            Loaded += (s, e) => timer.Start();
            Unloaded += (s, e) => timer.Stop();
        }

        /// <summary>
        /// Grabs one frame of the selected camera and shows it as an 8-bit grey image; nothing
        /// happens while the camera gives no frame.
        /// </summary>
        private void RefreshImage()
        {
            var data = (DataContext as SystemBaseViewModel)?.SelectedHardwareDevice?.Camera?.SnapImage();
            if (data?.BufferData == null) return;
            int w = (int)data.Width, h = (int)data.Height;
            if (w <= 0 || h <= 0 || data.BufferData.Length < w * h) return;
            if (bitmap == null || bitmap.PixelWidth != w || bitmap.PixelHeight != h)
            {
                bitmap = new WriteableBitmap(w, h, 96, 96, PixelFormats.Gray8, null);
                image.Source = bitmap;
                double thickness = Math.Max(1, w / 400.0);
                hLine.X1 = 0; hLine.X2 = w; hLine.Y1 = hLine.Y2 = h / 2.0;
                vLine.Y1 = 0; vLine.Y2 = h; vLine.X1 = vLine.X2 = w / 2.0;
                hLine.StrokeThickness = vLine.StrokeThickness = roiRect.StrokeThickness = thickness;
                UpdateCrossingLines();
            }
            bitmap.WritePixels(new Int32Rect(0, 0, w, h), data.BufferData, w, 0);
        }

        private void UpdateCrossingLines()
        {
            if (hLine == null) return;
            var v = IsCrossingLineVisible && bitmap != null ? Visibility.Visible : Visibility.Collapsed;
            hLine.Visibility = vLine.Visibility = v;
        }

        /// <summary>
        /// Mouse position in image pixels (X = column, Y = row): the overlay has the image's pixel
        /// size, and the Viewbox's scale is undone by GetPosition.
        /// </summary>
        private Point ImagePoint(MouseEventArgs e)
        {
            var p = e.GetPosition(overlay);
            if (bitmap == null) return p;
            return new Point(Math.Max(0, Math.Min(bitmap.PixelWidth, p.X)), Math.Max(0, Math.Min(bitmap.PixelHeight, p.Y)));
        }

        private void Overlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (bitmap == null) return;
            dragStart = ImagePoint(e);
            SetViewModelDouble("CurrentPixX", dragStart.Value.X);
            SetViewModelDouble("CurrentPixY", dragStart.Value.Y);
            overlay.CaptureMouse();
            SetRect(dragStart.Value, dragStart.Value);
            roiRect.Visibility = Visibility.Visible;
        }

        private void Overlay_MouseMove(object sender, MouseEventArgs e)
        {
            if (bitmap == null) return;
            var p = ImagePoint(e);
            pixText.Text = string.Format(CultureInfo.InvariantCulture, "col {0:0}, row {1:0}", p.X, p.Y);
            if (dragStart != null) SetRect(dragStart.Value, p);
        }

        private void Overlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dragStart == null) return;
            var start = dragStart.Value;
            var end = ImagePoint(e);
            dragStart = null;
            overlay.ReleaseMouseCapture();
            SetRect(start, end);
            double width = Math.Abs(end.X - start.X), height = Math.Abs(end.Y - start.Y);
            var regions = DataContext?.GetType().GetProperty("Regions")?.GetValue(DataContext) as ObservableCollection<PrimShape>;
            if (regions == null) return;
            regions.Clear();
            if (width < 2 || height < 2)
            {
                // A click without a drag removes the region, so the whole image is searched again.
                roiRect.Visibility = Visibility.Collapsed;
                return;
            }
            var center = new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);
            regions.Add(new PrimShape { Region = new RectRegion { CenterPoint = center, Width = width, Height = height } });
        }

        private void SetRect(Point a, Point b)
        {
            Canvas.SetLeft(roiRect, Math.Min(a.X, b.X));
            Canvas.SetTop(roiRect, Math.Min(a.Y, b.Y));
            roiRect.Width = Math.Abs(b.X - a.X);
            roiRect.Height = Math.Abs(b.Y - a.Y);
        }

        /// <summary>
        /// Sets a double property of the view model by name, only where it has one that is writable.
        /// </summary>
        private void SetViewModelDouble(string name, double value)
        {
            var prop = DataContext?.GetType().GetProperty(name);
            if (prop != null && prop.CanWrite && prop.PropertyType == typeof(double))
            {
                prop.SetValue(DataContext, value);
            }
        }

        private void Jog_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as SystemBaseViewModel;
            var tag = (sender as FrameworkElement)?.Tag as string;
            if (vm == null || tag == null) return;
            if (!double.TryParse(stepBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double step)) return;
            IAxis axis = tag[0] == 'X' ? vm.AxisX : vm.AxisY;
            if (axis == null) return;
            MortorMotion.SafeRelativeMove(axis, tag[1] == '-' ? -step : step, false);
        }
    }

    /// <summary>
    /// The same camera view, under the name the second screens use.
    /// </summary>
    public class CameraAxisControlA : CameraAxisControl
    {
    }
}
