// Stand-in for DevExpress.Mvvm.UI.Interactivity.BehaviorCollection (outside library not served by
// any registry): the behaviours of one element; each is attached to it while in the collection.
using System.Collections.Specialized;
using System.Windows;

namespace DevExpress.Mvvm.UI.Interactivity
{
    /// <summary>
    /// Attaches each behaviour to the owner element once Attach names it, and detaches behaviours
    /// as they are removed.
    /// </summary>
    public class BehaviorCollection : FreezableCollection<Behavior>
    {
        private DependencyObject _owner;

        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal void Attach(DependencyObject owner)
        {
            _owner = owner;
            foreach (var behavior in this)
                behavior.Attach(owner);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            }
            if (e.NewItems != null && _owner != null)
            {
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(_owner);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }
}
