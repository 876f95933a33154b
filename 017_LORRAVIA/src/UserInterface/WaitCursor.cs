/*
 * Sets the application-wide wait cursor until disposed, then restores the previous override, so
 * nested using blocks unwind in reverse order.
 */
using System;
using System.Windows.Input;

namespace LORRAVIA.UserInterface
{
    public class WaitCursor : IDisposable
    {
        private Cursor _previousCursor;

        public WaitCursor()
        {
            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }

        #endregion
    }
}
