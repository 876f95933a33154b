/*
 * Puts message-box display behind an interface; the defaults give an OK-only box with an empty
 * caption and no icon.
 */
using System.Windows;

namespace LORRAVIA.UserInterface.ViewModel
{
    public interface IMessageBoxService
    {
        MessageBoxResult ShowMessageBox(string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None,
                                        MessageBoxResult defaultResult = MessageBoxResult.None, MessageBoxOptions options = MessageBoxOptions.None);
    }
}
