/*
 * Hosts a motion system calibration view and copies each change of its crossing-line visibility
 * flag onto the inner cameraAxisControl, so that element follows whatever value this control
 * holds.
 */
using ZalmeFen.Controls.ControlCanvas.DrawingControl;
using System.Windows;
using System.Windows.Controls;

namespace ZalmeFen.Controls.SystemCalib
{
    public partial class MotionSysCalibControlA : UserControl
    {
        public MotionSysCalibControlA()
        {
            this.InitializeComponent();
        }

        public bool IsCrossingLineVisible
        {
            get { return (bool)GetValue(IsCrossingLineVisibleProperty); }
            set { SetValue(IsCrossingLineVisibleProperty, value); }
        }

        /// <summary>
        /// Shares DesignPanel's property identity with default false; Inherits lets an ancestor's
        /// value flow down to this control, and every change, local or inherited, triggers the
        /// callback below.
        /// </summary>
        public static readonly DependencyProperty IsCrossingLineVisibleProperty = DesignPanel.IsCrossingLineVisibleProperty.AddOwner(typeof(MotionSysCalibControlA), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(OnIsCrossingLineVisibleChanged)));

        private static void OnIsCrossingLineVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MotionSysCalibControlA control)
            {
                // Depends on InitializeComponent having created cameraAxisControl before the first
                // change arrives.
                control.cameraAxisControl.IsCrossingLineVisible = (bool)e.NewValue;
            }
        }

    }
}
