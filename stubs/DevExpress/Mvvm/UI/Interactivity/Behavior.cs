// Stand-in for DevExpress.Mvvm.UI.Interactivity.Behavior (outside library not served by any
// registry): a piece of behaviour attached to an element through Interaction.Behaviors; it is a
// Freezable so that bindings set on it in XAML reach the element's data.
using System.Windows;

namespace DevExpress.Mvvm.UI.Interactivity
{
    public abstract class Behavior : Freezable
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject obj)
        {
            if (obj == AssociatedObject)
                return;
            AssociatedObject = obj;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)System.Activator.CreateInstance(GetType());
        }
    }
}
