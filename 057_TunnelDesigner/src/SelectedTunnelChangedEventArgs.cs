/*
 * Carries the tunnel and sequence view models from before and after a selection change, plus a
 * flag asking handlers to pause view updates. Everything except Previews is fixed at construction.
 * Previews starts as an empty list that handlers can fill or replace.
 */
using System;
using System.Collections.Generic;
using TunnelDesigner;

namespace TunnelDesigner
{
    internal class SelectedTunnelChangedEventArgs : EventArgs
    {
        public IList<TunnelViewModel> Previews { get; set; } = new List<TunnelViewModel>();

        public SelectedTunnelChangedEventArgs(TunnelViewModel t_old, TunnelViewModel t_new, SequenceViewModel s_old, SequenceViewModel s_new, bool pause_view_updates)
        {
            TunnelOld = t_old;
            TunnelNew = t_new;
            SequenceOld = s_old;
            SequenceNew = s_new;
            PauseViewUpdates = pause_view_updates;
        }

        public TunnelViewModel TunnelOld { get; }
        public TunnelViewModel TunnelNew { get; }
        public SequenceViewModel SequenceOld { get; }
        public SequenceViewModel SequenceNew { get; }
        public bool PauseViewUpdates { get; }
    }
}
