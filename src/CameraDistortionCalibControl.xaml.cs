/*
 * Code-behind for a calibration user control. It takes IsCrossingLineVisible from DesignPanel's
 * property, inherited down the element tree, and copies every change of it onto the
 * cameraAxisControl element declared in its XAML.
 */
using ZalmeFen.Controls.UIControl;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// CameraDistortionCalibControl.xaml 的交互逻辑
    /// </summary>
    public partial class CameraDistortionCalibControl : UserControl
    {
        public bool IsCrossingLineVisible
        {
            get { return (bool)GetValue(IsCrossingLineVisibleProperty); }
            set { SetValue(IsCrossingLineVisibleProperty, value); }
        }

        /// <summary>
        /// AddOwner reuses DesignPanel's property with default false and the Inherits option, so a
        /// value set on an ancestor reaches this control and fires the callback.
        /// </summary>
        public static readonly DependencyProperty IsCrossingLineVisibleProperty =
            ZalmeFen.Controls.ControlCanvas.DrawingControl.DesignPanel.IsCrossingLineVisibleProperty.AddOwner(typeof(CameraDistortionCalibControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(OnIsCrossingLineVisibleChanged)));


        private static void OnIsCrossingLineVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CameraDistortionCalibControl;
            if (control != null)
            {
                // Each new value is pushed straight onto the child control.
                control.cameraAxisControl.IsCrossingLineVisible = (bool)e.NewValue;
            }
        }

        public CameraDistortionCalibControl()
        {
            InitializeComponent();
        }
    }
}
