/*
 * A window that hides instead of closing, so the same instance can be shown again. It records the
 * Usage of whichever tile is clicked. Result is reset to false each time the window becomes
 * visible and set to true by a tile click.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public class UsageWindow : Window
    {
        #region Initialization
        
        public UsageWindow()
        {
            this.Closing += on_closing;
            this.IsVisibleChanged += (s, e) => { if (this.IsVisible) this.Result = false; };
        }
        private bool _cancel = true;

        #endregion

        #region Props

        public bool Result { get; private set; }

        /// <summary>
        /// Clearing _cancel first lets this Close actually close the window instead of hiding it.
        /// </summary>
        public void Dispose()
        {
            this._cancel = false;
            this.Close();
        }

        public UsageEnum Usage { get; private set; }

        #endregion

        #region UsageTile Clicked

        protected void tile_clicked(object sender, System.EventArgs e)
        {
            var usage_tile = sender as UsageTile;
            this.Usage = usage_tile.Usage;
            this.close_and_proceed();
        }

        #endregion

        #region Helper Methods

        private void close_and_proceed()
        {
            this.Result = true;
            this.Close();
        }

        /// <summary>
        /// While _cancel is true, every close is cancelled and the window is only hidden.
        /// </summary>
        private void on_closing(object sender, CancelEventArgs e)
        {
            if (_cancel)
            {
                this.Visibility = Visibility.Hidden;
            }
            e.Cancel = _cancel;
        }

        #endregion

    }
}
