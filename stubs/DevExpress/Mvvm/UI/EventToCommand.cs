// Stand-in for DevExpress.Mvvm.UI.EventToCommand (outside library not served by any registry):
// runs Command when SourceObject (by default the element it is attached to) raises the event
// EventName, if the command can run, with the parameter EventArgsConverter makes of the event's
// sender and arguments, or else CommandParameter.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI
{
    /// <summary>
    /// Subscribes by reflection to the event EventName on SourceObject or the attached element, and
    /// runs Command with the converted or fixed parameter. Here EventName has no default and is a
    /// plain property, so setting it after attaching hooks nothing new, unlike DevExpress, where it
    /// defaults to Loaded and re-subscribes on change.
    /// </summary>
    public class EventToCommand : Behavior<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(EventToCommand), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            nameof(CommandParameter), typeof(object), typeof(EventToCommand), new PropertyMetadata(null));

        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register(
            nameof(SourceObject), typeof(object), typeof(EventToCommand),
            new PropertyMetadata(null, (d, e) => ((EventToCommand)d).Hook()));

        private object _source;
        private EventInfo _event;
        private Delegate _handler;

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>The object whose event is handled, when it is not the element the behaviour is attached to.</summary>
        public object SourceObject
        {
            get { return GetValue(SourceObjectProperty); }
            set { SetValue(SourceObjectProperty, value); }
        }

        public string EventName { get; set; }

        public IEventArgsConverter EventArgsConverter { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            Hook();
        }

        protected override void OnDetaching()
        {
            Unhook();
            base.OnDetaching();
        }

        private void Hook()
        {
            Unhook();
            _source = SourceObject ?? AssociatedObject;
            _event = _source == null || string.IsNullOrEmpty(EventName) ? null : _source.GetType().GetEvent(EventName);
            if (_event == null)
                return;
            var method = typeof(EventToCommand).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, method);
            _event.AddEventHandler(_source, _handler);
        }

        private void Unhook()
        {
            if (_event != null && _handler != null)
                _event.RemoveEventHandler(_source, _handler);
            _event = null;
            _handler = null;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            var command = Command;
            var parameter = EventArgsConverter != null ? EventArgsConverter.Convert(sender, e) : CommandParameter;
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }
}
