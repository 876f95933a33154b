// Stand-in for DevExpress.Xpf.Core.DXMessageBox (outside library not served by any registry):
// hands on to System.Windows.MessageBox.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// Passes each Show overload on to the matching System.Windows.MessageBox.Show overload, with a
    /// null owner taking the ownerless one; so this stub shows a plain WPF message box, unlike
    /// DevExpress, whose DXMessageBox shows a themed dialog.
    /// </summary>
    public static class DXMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return MessageBox.Show(messageBoxText);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return MessageBox.Show(messageBoxText, caption);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(messageBoxText, caption, button);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            return owner == null ? MessageBox.Show(messageBoxText) : MessageBox.Show(owner, messageBoxText);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            return owner == null ? MessageBox.Show(messageBoxText, caption) : MessageBox.Show(owner, messageBoxText, caption);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            return owner == null ? MessageBox.Show(messageBoxText, caption, button) : MessageBox.Show(owner, messageBoxText, caption, button);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return owner == null ? MessageBox.Show(messageBoxText, caption, button, icon) : MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return owner == null ? MessageBox.Show(messageBoxText, caption, button, icon, defaultResult) : MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult);
        }
    }
}
