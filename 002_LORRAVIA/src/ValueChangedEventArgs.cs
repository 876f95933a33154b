/*
 * Event data carrying a value before and after a change; both are set once by the constructor and
 * are read-only to other code.
 */
using System;

namespace LORRAVIA
{
    /// <summary>
    /// Event argument with old and new value.
    /// </summary>
    public class ValueChangedEventArgs<ValueType> : EventArgs
    {
        public ValueChangedEventArgs(ValueType oldValue, ValueType newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public ValueType OldValue
        {
            get;
            private set;
        }

        public ValueType NewValue
        {
            get;
            private set;
        }
    }
}
