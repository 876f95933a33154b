/*
 * Raises PropertyChanged; called with no argument, the caller's member name is passed, and nothing
 * is raised without subscribers.
 */
using System.ComponentModel;

namespace ImageSegmentation.ViewModels

{
    public class ViewModelBase: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
