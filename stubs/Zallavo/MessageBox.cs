// Stand-in for the UI framework's message box (ZallavoControl.Controls.MessageBox), which can't be
// had here: it shows a WPF message box and returns its result.
using System.Windows;

namespace ZallavoControl.Controls
{
    public class MessageBox
    {
        public static MessageBoxResult Show(string text, string detail = "", string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            var message = string.IsNullOrEmpty(detail) ? text : text + "\n" + detail;
            return System.Windows.MessageBox.Show(message, caption ?? "", button, image, defaultResult);
        }
    }
}
