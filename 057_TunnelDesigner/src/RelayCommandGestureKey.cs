/*
 * Extends the base relay command with a settable keyboard key, so one object carries the execute
 * delegate, the optional can-execute predicate and the key bound to it.
 */
using System;

using System.Windows.Input;

using LORRAVIA;

namespace TunnelDesigner
{
    internal class RelayCommandGestureKey : RelayCommand
    {
        #region Constructors
        public RelayCommandGestureKey(Action<object> execute) : base(execute)
        {
        }
        public RelayCommandGestureKey(Action<object> execute, Predicate<object> canExecute) : base(execute, canExecute)
        {
        }
        #endregion

        #region Public Properties
        public Key GestureKey { get; set; }
        #endregion
    }
}
