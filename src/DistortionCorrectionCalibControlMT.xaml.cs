/*
 * Hosts a distortion correction calibration view; the code-behind only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalmeFen.Controls.SystemCalib
{
    public partial class DistortionCorrectionCalibControlMT : UserControl
    {
        public DistortionCorrectionCalibControlMT()
        {
            this.InitializeComponent();
        }
    }
}
