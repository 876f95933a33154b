// Stand-in for DevExpress.Mvvm.UI.Interactivity.Behavior<T> (outside library not served by any
// registry): a behaviour for elements of type T.
using System.Windows;

namespace DevExpress.Mvvm.UI.Interactivity
{
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        public new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
