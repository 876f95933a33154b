/*
 * Builds the set of view models shown as docked pages: one TD2DViewModel plus its tunnel, file
 * I/O, layers, selection, display, draw, edit, snapping and annotate sub-view-models.
 */
using System.Collections.ObjectModel;

using CADModelSpace;
using CADModelSpace2D;

namespace TDModelSpace2D
{
    public class TD2DModelSpaceViewModel
    {
        #region Ctor

        public  TD2DModelSpaceViewModel()
        {
            DockViews = new ObservableCollection<object>();

            TD2DVM = new TD2DViewModel();
            // The sub-view-models are read from TD2DVM, so it must be created first; the order of
            // these adds is the order of the pages.
            DockViews.Add(TD2DVM);
            DockViews.Add(TD2DVM.TunnelVM);
            DockViews.Add(TD2DVM.FileIOVM);
            DockViews.Add(TD2DVM.LayersVM);
            DockViews.Add(TD2DVM.SelectionVM);
            DockViews.Add(TD2DVM.DisplayVM);
            DockViews.Add(TD2DVM.DrawVM);
            DockViews.Add(TD2DVM.EditVM);
            DockViews.Add(TD2DVM.SnappingVM);
            DockViews.Add(TD2DVM.AnnotateVM);
        }
        #endregion

        /// <summary>
        /// VMs contained in DockSite tabbed pages. First tab page is TD2DVM.
        /// </summary>
        public ObservableCollection<object> DockViews { get; private set; }
        public TD2DViewModel TD2DVM { get; private set; }
    }
}
