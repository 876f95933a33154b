// Stand-in for DevExpress.Xpf.Core.DXTabControl (outside library not served by any registry):
// a WPF tab control that raises SelectionChanging before a new tab shows; a handler that sets
// Cancel puts the previous tab back.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public class DXTabControl : TabControl
    {
        private bool _restoring;

        static DXTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DXTabControl), new FrameworkPropertyMetadata(typeof(TabControl)));
        }

        public event TabControlSelectionChangingEventHandler SelectionChanging;

        /// <summary>Shows the tabs again after their content changed.</summary>
        public void UpdateViewProperties()
        {
            InvalidateMeasure();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (!_restoring && SelectionChanging != null && e.RemovedItems.Count > 0)
            {
                var args = new TabControlSelectionChangingEventArgs();
                SelectionChanging(this, args);
                if (args.Cancel)
                {
                    _restoring = true;
                    try { SelectedItem = e.RemovedItems[0]; }
                    finally { _restoring = false; }
                    return;
                }
            }
            base.OnSelectionChanged(e);
        }
    }
}
