/*
 * Hosts a simple rotation center view; the sealed code-behind only loads its XAML markup.
 */
using System.Windows.Controls;

namespace ZalmeFen.Controls.SystemCalib
{
    public sealed partial class RotateCenterSimpleControl : UserControl
    {
        public RotateCenterSimpleControl()
        {
            this.InitializeComponent();
        }
    }
}
