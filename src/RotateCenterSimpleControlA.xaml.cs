/*
 * Hosts a simple rotation center view; the sealed code-behind only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ZalmeFen.Controls.SystemCalib
{
    public sealed partial class RotateCenterSimpleControlA : UserControl
    {
        public RotateCenterSimpleControlA()
        {
            this.InitializeComponent();
        }
    }
}
