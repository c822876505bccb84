/*
 * Hosts a large-field camera calibration view and exposes two dependency properties through which
 * a host supplies functions that return step values. One function returns a pair of values, the
 * other a single value wrapped in a one-element Tuple. The control only stores these delegates;
 * calling them is left to whoever reads the properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalmeFen.Controls.SystemCalib
{
    public partial class LargeFieldCameraCalibControl : UserControl
    {
        public LargeFieldCameraCalibControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Empty metadata leaves the delegate null until a host sets or binds it, so any reader
        /// must check for null before invoking it; the meaning of the two bool arguments is fixed
        /// by the supplier, not here.
        /// </summary>
        public static readonly DependencyProperty GetStepValueProperty = DependencyProperty.Register("GetStepValue", typeof(Func<bool, bool, Tuple<double, double>>), typeof(LargeFieldCameraCalibControl), new PropertyMetadata());
        /// <summary>
        /// xOy方向的步长值
        /// </summary>
        public Func<bool, bool, Tuple<double, double>> GetStepValue
        {
            get { return (Func<bool, bool, Tuple<double, double>>)GetValue(GetStepValueProperty); }
            set { SetValue(GetStepValueProperty, value); }
        }

        /// <summary>
        /// z方向的步长值
        /// </summary>
        public static readonly DependencyProperty GetZStepValueProperty = DependencyProperty.Register("GetZStepValue", typeof(Func<bool, Tuple<double>>), typeof(LargeFieldCameraCalibControl), new PropertyMetadata());
        /// <summary>
        /// Also null by default; callers read the result through Item1 of the returned Tuple.
        /// </summary>
        public Func<bool, Tuple<double>> GetZStepValue
        {
            get { return (Func<bool, Tuple<double>>)GetValue(GetZStepValueProperty); }
            set { SetValue(GetZStepValueProperty, value); }
        }

    }

}
