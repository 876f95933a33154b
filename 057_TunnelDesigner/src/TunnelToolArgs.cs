using System;
using System.Collections.Generic;

namespace TunnelDesigner
{
    /// <summary>
    /// Event args passed to the tunnel editing tool
    /// </summary>
    public class TunnelToolArgs : EventArgs
    {
        /// <summary>
        /// Initialize event args for a new tunnel
        /// </summary>
        public TunnelToolArgs()
        {
            // Both null means no tunnel is selected yet and the library is unchanged until the
            // edit tool sets it.
            SelectedTunnel = null;
            UpdatedTunnelLibrary = null;
        }

        /// <summary>
        /// Initialize event args for editing a tunnel
        /// </summary>
        /// <param name="t">Currently selected/edited tunnel</param>
        public TunnelToolArgs(TunnelDesignModel t)
        {
            // The library stays null so IsTunnelLibraryChanged is false unless the handler assigns
            // an updated list.
            SelectedTunnel = t;
            UpdatedTunnelLibrary = null;
        }

        /// <summary>
        ///     The selected tunnel, null when none is selected.
        /// </summary>
        public TunnelDesignModel SelectedTunnel { get; set; } 

        /// <summary>
        ///     true when the tunnel library has been updated
        /// </summary>
        public bool IsTunnelLibraryChanged => UpdatedTunnelLibrary != null;  // if not null the library has been updated

        /// <summary>
        ///     Updated library, null if tunnel library has not been updated
        /// </summary>
        public IReadOnlyList<TunnelDesignModel> UpdatedTunnelLibrary { get; set; }

        /// <summary>
        ///     true when an existing tunnel is being edited, false when a tunnel is being added
        /// </summary>
        public bool IsEditMode { get; set; }
    }
}
