/*
 * Passes every argument unchanged to MessageBox.Show, which blocks until the user closes the box
 * and returns the button pressed.
 */
using System.Windows;

namespace LORRAVIA.UserInterface.ViewModel
{
    public class MessageBoxService : IMessageBoxService
    {
        public MessageBoxResult ShowMessageBox(string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxOptions options = MessageBoxOptions.None)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, options);
        }
    }
}
