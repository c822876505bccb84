/*
 * Hosts the wide-range motion calibration UI. It forwards one setting, crossing-line visibility,
 * to its cameraAxisControl child.
 */
using ZallavoControl.Language;
using ZalmeFen.Device;
using ZalmeFen.ManagerService;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ZalmeFen.Controls.Components;
using ZalmeFen.Controls.UIControl;
using ZalmeFen.Device.Model;
using ZalmeFen.Device.Motion;
using ZalmeFen.Controls.SystemCalib;
using System.Windows.Markup;
using System.Xaml;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using SemiconductorVisionAlgorithm;
using ZalmeFen.Controls.SystemCalib.Tasks;
using ZalmeFen.Controls.ControlCanvas;
using ZalmeFen.Controls.ControlCanvas.DrawingControl;
using ZallavoControl.Controls;
using SemiconductorVisionAlgorithm.SemiParams;
using SemiconductorVisionAlgorithm.SemiCalib;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// WideRangeMotionSysCalibControl.xaml 的交互逻辑
    /// </summary>
    public partial class WideRangeMotionSysCalibControl : UserControl
    {
        /// <summary>
        /// Reuses DesignPanel's property with a default of false. Inherits lets the value flow down
        /// the element tree, and the callback also copies it to cameraAxisControl.
        /// </summary>
        public static readonly DependencyProperty IsCrossingLineVisibleProperty =
            DesignPanel.IsCrossingLineVisibleProperty.AddOwner(
                typeof(WideRangeMotionSysCalibControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(OnIsCrossingLineVisibleChanged)));

        public bool IsCrossingLineVisible
        {
            get { return (bool)GetValue(IsCrossingLineVisibleProperty); }
            set { SetValue(IsCrossingLineVisibleProperty, value); }
        }

        /// <summary>
        /// Acts only when d is this control type, and unboxes e.NewValue as bool.
        /// </summary>
        private static void OnIsCrossingLineVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WideRangeMotionSysCalibControl c)
            {
                c.cameraAxisControl.IsCrossingLineVisible = (bool)e.NewValue;
            }
        }

        public WideRangeMotionSysCalibControl()
        {
            InitializeComponent();
        }
    }
}
