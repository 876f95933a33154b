// Stand-in for DevExpress.Xpf.Editors.BaseEdit (outside library not served by any registry):
// the base of the editors; holds the edited value and raises EditValueChanging/EditValueChanged.
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors.Validation;

namespace DevExpress.Xpf.Editors
{
    public class BaseEdit : Control
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            nameof(EditValue), typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((BaseEdit)d).OnEditValueChanged(e.OldValue, e.NewValue),
                (d, value) => ((BaseEdit)d).CoerceEditValue(value)));

        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(EditValueChanged), RoutingStrategy.Direct, typeof(EditValueChangedEventHandler), typeof(BaseEdit));

        public static readonly DependencyProperty HasValidationErrorProperty = DependencyProperty.Register(
            nameof(HasValidationError), typeof(bool), typeof(BaseEdit), new PropertyMetadata(false));

        public static readonly DependencyProperty InvalidValueBehaviorProperty = DependencyProperty.Register(
            nameof(InvalidValueBehavior), typeof(InvalidValueBehavior), typeof(BaseEdit),
            new PropertyMetadata(InvalidValueBehavior.WaitForValidValue));

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        /// <summary>True while the text the user typed cannot be taken as a value.</summary>
        public bool HasValidationError
        {
            get { return (bool)GetValue(HasValidationErrorProperty); }
            protected set { SetValue(HasValidationErrorProperty, value); }
        }

        public InvalidValueBehavior InvalidValueBehavior
        {
            get { return (InvalidValueBehavior)GetValue(InvalidValueBehaviorProperty); }
            set { SetValue(InvalidValueBehaviorProperty, value); }
        }

        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        /// <summary>Raised before a new value is taken; a handler may set Handled to keep the old one.</summary>
        public event EditValueChangingEventHandler EditValueChanging;

        private object CoerceEditValue(object value)
        {
            var handler = EditValueChanging;
            if (handler == null)
                return value;
            var args = new EditValueChangingEventArgs(EditValue, value);
            handler(this, args);
            return args.Handled ? EditValue : value;
        }

        /// <summary>An editor whose text is invalid keeps the focus unless AllowLeaveEditor is set.</summary>
        protected override void OnPreviewLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (HasValidationError && InvalidValueBehavior == InvalidValueBehavior.WaitForValidValue
                && !(e.NewFocus is DependencyObject next && IsAncestorOf(next)))
                e.Handled = true;
            base.OnPreviewLostKeyboardFocus(e);
        }

        protected virtual void OnEditValueChanged(object oldValue, object newValue)
        {
            RaiseEvent(new EditValueChangedEventArgs(EditValueChangedEvent, oldValue, newValue));
        }
    }
}
