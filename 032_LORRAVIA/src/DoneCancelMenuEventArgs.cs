using System;

namespace LORRAVIA
{
    /// <summary>
    /// Sent with CommandList.DoneMenuEventHandler and CancelMenuEventHandler when the user ends
    /// (Done) or abandons (Cancel) the running interactive operation from the context menu.
    /// </summary>
    public class DoneCancelMenuEventArgs : EventArgs
    {
        /// <summary>
        /// The command parameter of the Done or Cancel menu item.
        /// </summary>
        public object parameter;

        public DoneCancelMenuEventArgs(object parameter)
        {
            this.parameter = parameter;
        }
    }
}
