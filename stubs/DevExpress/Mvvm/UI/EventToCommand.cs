// Stand-in for DevExpress.Mvvm.UI.EventToCommand (outside library not served by any registry):
// runs Command when the element it is attached to raises the event EventName, if the command
// can run.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI
{
    public class EventToCommand : Behavior<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(EventToCommand), new PropertyMetadata(null));

        private EventInfo _event;
        private Delegate _handler;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public string EventName { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            _event = string.IsNullOrEmpty(EventName) ? null : AssociatedObject.GetType().GetEvent(EventName);
            if (_event == null)
                return;
            var method = typeof(EventToCommand).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, method);
            _event.AddEventHandler(AssociatedObject, _handler);
        }

        protected override void OnDetaching()
        {
            if (_event != null && _handler != null)
                _event.RemoveEventHandler(AssociatedObject, _handler);
            _event = null;
            _handler = null;
            base.OnDetaching();
        }

        private void OnEvent(object sender, EventArgs e)
        {
            var command = Command;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
