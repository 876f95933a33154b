/*
 * Sends property notifications to three groups of handlers: preview handlers, the standard
 * `PropertyChanged` event, and extended handlers that receive `PropertyChangedExtendedEventArgs`.
 * Preview and extended handlers sit in numbered slots 0, 1 and 2 and are invoked in that order.
 * The extended group also has a persistent slot, which runs before the numbered ones. Each raise
 * method fires the plain event first. It builds extended args only if at least one extended
 * handler is attached, and every handler then shares that one args object.
 * `CleanUpEventHandlers(object)` detaches a given target's delegates from every slot except the
 * persistent one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Linq;

namespace LORRAVIA
{
    public class PropertyChangedRaiser : DependencyObject, INotifyPropertyChanged
    {

        #region PropertChangeExtended

        /// <summary>
        /// Three ordered slots: all slot-0 handlers run before slot 1, and slot 1 before slot 2.
        /// Both `PropertyChangePreview` and `PropertyChangePreview0` add to slot 0.
        /// </summary>
        private PropertyChangedExtendedEventHandler _propertyChangePreview0;
        private PropertyChangedExtendedEventHandler _propertyChangePreview1;
        private PropertyChangedExtendedEventHandler _propertyChangePreview2;

        /// <summary>
        /// Called before property is changed. This event is used throughout the program 
        /// to perform property change preview magic. This will allow altering of values before the change is made.
        /// </summary>
        protected virtual void PreviewPropertyChange(string propertyName)
        {

            // The args object is only allocated when a preview handler exists. All three slots
            // receive the same instance, so a change a handler makes to the context dictionary is
            // seen by later slots.
            if (this._propertyChangePreview0 != null || this._propertyChangePreview1 != null || this._propertyChangePreview2 != null)
            {
                // No values are known here, so `NoDataObject.Instance` fills both the old and the
                // new value.
                PropertyChangedExtendedEventArgs e = new PropertyChangedExtendedEventArgs(propertyName, NoDataObject.Instance, NoDataObject.Instance);
                if (this._propertyChangePreview0 != null) this._propertyChangePreview0(this, e);
                if (this._propertyChangePreview1 != null) this._propertyChangePreview1(this, e);
                if (this._propertyChangePreview2 != null) this._propertyChangePreview2(this, e);
            }
        }

        /// <summary>
        /// Called before property is changed. This event is used throughout the program 
        /// to perform property change preview magic. This will allow altering of values before the change is made.
        /// </summary>
        protected virtual void PreviewPropertyChange(string propertyName, object newValue)
        {

            // Same pattern as the name-only overload, but the new value is supplied and only the
            // old value is filled with `NoDataObject.Instance`.
            if (this._propertyChangePreview0 != null || this._propertyChangePreview1 != null || this._propertyChangePreview2 != null)
            {
                PropertyChangedExtendedEventArgs e = new PropertyChangedExtendedEventArgs(propertyName, NoDataObject.Instance, newValue);
                if (this._propertyChangePreview0 != null) this._propertyChangePreview0(this, e);
                if (this._propertyChangePreview1 != null) this._propertyChangePreview1(this, e);
                if (this._propertyChangePreview2 != null) this._propertyChangePreview2(this, e);
            }
        }


        /// <summary>
        /// Called before property is changed. This event is used throughout the program 
        /// to perform property change preview magic. This will allow altering of values before the change is made.
        /// </summary>
        protected virtual void PreviewPropertyChange(string propertyName, object oldValue, object newValue, Dictionary<string, object> propertyChangeContext = null)
        {
            // Passes the caller's context dictionary itself to the args, so handlers share it with
            // the caller.
            if (this._propertyChangePreview0 != null || this._propertyChangePreview1 != null || this._propertyChangePreview2 != null)
            {
                PropertyChangedExtendedEventArgs e = new PropertyChangedExtendedEventArgs(propertyName, oldValue, newValue, propertyChangeContext);
                if (this._propertyChangePreview0 != null) this._propertyChangePreview0(this, e);
                if (this._propertyChangePreview1 != null) this._propertyChangePreview1(this, e);
                if (this._propertyChangePreview2 != null) this._propertyChangePreview2(this, e);
            }
        }


        /// <summary>
        /// Called before property is changed. This event is used throughout the program 
        /// to perform property change preview magic. This will allow altering of values before the change is made.
        /// </summary>
        protected virtual void PreviewPropertyChange(IEnumerable<Tuple<string, object, object>> properties, Dictionary<string, object> propertyChangeContext = null)
        {
            if (this._propertyChangePreview0 != null || this._propertyChangePreview1 != null || this._propertyChangePreview2 != null)
            {
                // The args constructor enumerates `properties` here; a repeated name throws before
                // any preview handler runs.
                PropertyChangedExtendedEventArgs e = new PropertyChangedExtendedEventArgs(properties, propertyChangeContext);
                if (this._propertyChangePreview0 != null) this._propertyChangePreview0(this, e);
                if (this._propertyChangePreview1 != null) this._propertyChangePreview1(this, e);
                if (this._propertyChangePreview2 != null) this._propertyChangePreview2(this, e);
            }
        }


        /// <summary>
        /// Alias for slot 0; adding through this event or through `PropertyChangePreview0` has the
        /// same effect.
        /// </summary>
        public event PropertyChangedExtendedEventHandler PropertyChangePreview
        {
            add { _propertyChangePreview0 += value; }
            remove { _propertyChangePreview0 -= value; }
        }

        public event PropertyChangedExtendedEventHandler PropertyChangePreview0
        {
            add { _propertyChangePreview0 += value; }
            remove { _propertyChangePreview0 -= value; }
        }
        public event PropertyChangedExtendedEventHandler PropertyChangePreview1
        {
            add { _propertyChangePreview1 += value; }
            remove { _propertyChangePreview1 -= value; }
        }
        public event PropertyChangedExtendedEventHandler PropertyChangePreview2
        {
            add { _propertyChangePreview2 += value; }
            remove { _propertyChangePreview2 -= value; }
        }


        #endregion






        #region PROPERTY_CHANGED
        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// The persistent slot is invoked before the numbered slots and is not touched by
        /// `CleanUpEventHandlers(object)`.
        /// </summary>
        private PropertyChangedExtendedEventHandler _persistentPropertyChangedExtended;
        private PropertyChangedExtendedEventHandler _propertyChangedExtended0;
        private PropertyChangedExtendedEventHandler _propertyChangedExtended1;
        private PropertyChangedExtendedEventHandler _propertyChangedExtended2;

        /// <summary>
        /// Invokes the extended handlers in the order persistent, 0, 1, 2, and skips empty slots.
        /// An exception thrown by one handler stops every handler after it.
        /// </summary>
        private void invoke(PropertyChangedExtendedEventArgs args)
        {
            _persistentPropertyChangedExtended?.Invoke(this, args);

            _propertyChangedExtended0?.Invoke(this, args);

            _propertyChangedExtended1?.Invoke(this, args);

            _propertyChangedExtended2?.Invoke(this, args);
        }

        /// <summary>
        /// When the name is omitted, `CallerMemberName` fills it with the calling member's name.
        /// Extended listeners get `NoDataObject.Instance` for both values.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            // Checking the slots first avoids allocating args when no extended handler is
            // attached; plain `PropertyChanged` listeners never need them.
            if (_propertyChangedExtended2 != null || _propertyChangedExtended0 != null || _propertyChangedExtended1 != null || _persistentPropertyChangedExtended != null)
                invoke(getArgs(propertyName));
        }


        /// <summary>
        /// Raises only the extended listeners, with the args given; the plain PropertyChanged
        /// event is not raised.
        /// </summary>
        protected void RaisePropertyChangedExtended(PropertyChangedExtendedEventArgs args)
        {
            // No slot check is needed because `invoke` skips null slots; the plain
            // `PropertyChanged` event is not raised.
            invoke(args);
        }


        #region "High Speed Event Raising"
        /// <summary>
        /// Compares with `EqualityComparer&lt;T&gt;.Default`: an int field of 3 set to 3 returns
        /// without an event, while a reference type uses its `Equals`. Because it calls the
        /// name-only overload, extended listeners get `NoDataObject.Instance` instead of the real
        /// old and new values.
        /// </summary>
        protected void _set_field_and_notify_if_changed<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            RaisePropertyChanged(property);
        }
        protected PropertyChangedExtendedEventArgs getArgs([CallerMemberName] string propertyName = null)
        {
            return new PropertyChangedExtendedEventArgs(propertyName, NoDataObject.Instance, NoDataObject.Instance);
        }

        /// <summary>
        /// Plain listeners get only the name; extended listeners get the new value, with
        /// `NoDataObject.Instance` as the old value.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName, object newValue)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            if (_propertyChangedExtended2 != null || _propertyChangedExtended0 != null || _propertyChangedExtended1 != null || _persistentPropertyChangedExtended != null)
                invoke(getArgs(propertyName, newValue));
        }
        protected PropertyChangedExtendedEventArgs getArgs(string propertyName, object newValue)
        {
            return new PropertyChangedExtendedEventArgs(propertyName, NoDataObject.Instance, newValue);
        }

        /// <summary>
        /// The full form: extended listeners get both values and the context dictionary. Setters
        /// such as `HatchLineColour` call this after they assign the field.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName, object oldValue, object newValue, Dictionary<string,object> propertyChangeContext=null)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            if (_propertyChangedExtended2 != null || _propertyChangedExtended0 != null || _propertyChangedExtended1 != null || _persistentPropertyChangedExtended != null)
                invoke(getArgs(propertyName, oldValue, newValue, propertyChangeContext));
        }
        protected PropertyChangedExtendedEventArgs getArgs(string propertyName, object oldValue, object newValue, Dictionary<string,object> propertyChangeContext=null)
        {
            return new PropertyChangedExtendedEventArgs(propertyName, oldValue, newValue, propertyChangeContext);
        }


        /// <summary>
        /// The plain event fires once per tuple, e.g. three tuples raise `PropertyChanged` three
        /// times. Extended listeners then get one args object holding all three. `properties` is
        /// enumerated twice, once for the plain event and once by the args constructor, so a lazy
        /// sequence runs twice.
        /// </summary>
        protected virtual void RaisePropertyChanged(IEnumerable<Tuple<string, object, object>> properties, Dictionary<string, object> propertyChangeContext=null)
        {
            if (_propertyChanged != null) foreach (var item in properties)
                _propertyChanged.Invoke(this, new PropertyChangedEventArgs(item.Item1));

            if (_propertyChangedExtended2 != null || _propertyChangedExtended0 != null || _propertyChangedExtended1 != null || _persistentPropertyChangedExtended != null)
                invoke(getArgs(properties, propertyChangeContext));
        }
        protected PropertyChangedExtendedEventArgs getArgs(IEnumerable<Tuple<string, object, object>> properties, Dictionary<string,object> propertyChangeContext=null)
        {
            return new PropertyChangedExtendedEventArgs(properties, propertyChangeContext);
        }

        #endregion


        /// <summary>
        /// The standard `INotifyPropertyChanged` event. `InvokeChangelessEvent` and every
        /// `RaisePropertyChanged` overload raise it, but `RaisePropertyChangedExtended` does not.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }
        public event PropertyChangedExtendedEventHandler PersistentPropertyChangedExtended
        {
            add { _persistentPropertyChangedExtended += value; }
            remove { _persistentPropertyChangedExtended -= value; }
        }
        /// <summary>
        /// Alias for extended slot 0, shared with `PropertyChangedExtended0`.
        /// </summary>
        public event PropertyChangedExtendedEventHandler PropertyChangedExtended
        {
            add { _propertyChangedExtended0 += value; }
            remove { _propertyChangedExtended0 -= value; }
        }
        public event PropertyChangedExtendedEventHandler PropertyChangedExtended0
        {
            add { _propertyChangedExtended0 += value; }
            remove { _propertyChangedExtended0 -= value; }
        }
        public event PropertyChangedExtendedEventHandler PropertyChangedExtended1
        {
            add { _propertyChangedExtended1 += value; }
            remove { _propertyChangedExtended1 -= value; }
        }
        public event PropertyChangedExtendedEventHandler PropertyChangedExtended2
        {
            add { _propertyChangedExtended2 += value; }
            remove { _propertyChangedExtended2 -= value; }
        }



        #endregion


        #region cleanup
        /// <summary>
        /// `==` on `object` compares references, so only delegates bound to that exact instance are
        /// removed. Static-method delegates have a null `Target`, so passing null removes them.
        /// </summary>
        protected void CleanUpEventHandlers(ref PropertyChangedEventHandler handler, PropertyChangedEventHandler invocation, object target)
        {
            if (invocation.Target == target)
                handler = (PropertyChangedEventHandler)Delegate.Remove(handler, invocation);
        }
        protected void CleanUpEventHandlers(ref PropertyChangedExtendedEventHandler handler, PropertyChangedExtendedEventHandler invocation, object target)
        {
            if (invocation.Target == target)
                handler = (PropertyChangedExtendedEventHandler)Delegate.Remove(handler, invocation);
        }

        /// <summary>
        /// `GetInvocationList` returns a snapshot array, so removing from `handler` inside the loop
        /// does not disturb the iteration.
        /// </summary>
        protected void CleanUpEventHandlers(ref PropertyChangedEventHandler handler, object target)
        {
            if (handler != null)
                foreach (Delegate d in handler.GetInvocationList())
                    CleanUpEventHandlers(ref handler, d as PropertyChangedEventHandler, target);
        }
        protected void CleanUpEventHandlers(ref PropertyChangedExtendedEventHandler handler, object target)
        {
            if (handler != null)
                foreach (Delegate d in handler.GetInvocationList())
                    CleanUpEventHandlers(ref handler, d as PropertyChangedExtendedEventHandler, target);
        }

        /// <summary>
        /// Clears the given object's delegates from the plain event and from all six numbered
        /// slots. Handlers in the persistent slot stay attached.
        /// </summary>
        public void CleanUpEventHandlers(object target)
        {
            CleanUpEventHandlers(ref _propertyChanged, target);
            CleanUpEventHandlers(ref _propertyChangedExtended0, target);
            CleanUpEventHandlers(ref _propertyChangedExtended1, target);
            CleanUpEventHandlers(ref _propertyChangedExtended2, target);
            CleanUpEventHandlers(ref _propertyChangePreview0, target);
            CleanUpEventHandlers(ref _propertyChangePreview1, target);
            CleanUpEventHandlers(ref _propertyChangePreview2, target);


        }

        #endregion



        /// <summary>
        /// Raises only the plain event; preview and extended listeners are not notified.
        /// </summary>
        public void InvokeChangelessEvent(string propertyName)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
