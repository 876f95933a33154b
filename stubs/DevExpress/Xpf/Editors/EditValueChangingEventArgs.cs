// Stand-in for DevExpress.Xpf.Editors.EditValueChangingEventArgs (outside library not served by any
// registry): the value an editor is about to take; Handled keeps the old one.
using System.Windows;

namespace DevExpress.Xpf.Editors
{
    public class EditValueChangingEventArgs : RoutedEventArgs
    {
        public EditValueChangingEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }
}
