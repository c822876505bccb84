/*
 * Code-behind for a calibration user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalmeFen.Controls.SystemCalib
{
    /// <summary>
    /// CameraParaCalibControlA.xaml 的交互逻辑
    /// </summary>
    public partial class CameraParaCalibControlA : UserControl
    {
        public CameraParaCalibControlA()
        {
            InitializeComponent();
        }
    }
}
