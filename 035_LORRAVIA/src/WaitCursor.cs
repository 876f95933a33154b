/*
 * Shows the wait cursor across the application while the object lives, and on Dispose restores
 * whatever override was active before, possibly none.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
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
