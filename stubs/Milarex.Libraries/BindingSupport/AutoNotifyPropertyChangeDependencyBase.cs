// Stand-in for Milarex.Libraries.BindingSupport.AutoNotifyPropertyChangeDependencyBase (licence
// vendor's binding library, not served by any registry): a base class that raises PropertyChanged
// for the property names its subclasses report.
using System.ComponentModel;

namespace Milarex.Libraries.BindingSupport
{
    public abstract class AutoNotifyPropertyChangeDependencyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
