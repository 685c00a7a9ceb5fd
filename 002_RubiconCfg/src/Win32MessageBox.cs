/*
 * Gives callers a message box tied to an owner window, with a narrowed choice of buttons and
 * icons. Each enum member holds the matching WPF value, so the casts in Show map directly.
 */
using System.Windows;

namespace RubiconSrv.Win32
{
    /// <summary>
    /// Окно сообщения с владельцем
    /// </summary>
    public static class MessageBox
    {
        public enum Buttons { OK = MessageBoxButton.OK }

        public enum Icon { Error = MessageBoxImage.Error }

        public static MessageBoxResult Show(Window owner, string text, string caption, Buttons buttons, Icon icon)
        {
            return System.Windows.MessageBox.Show(owner, text, caption, (MessageBoxButton)buttons, (MessageBoxImage)icon);
        }
    }
}
