/*
 * Top-level view model that creates the CAD view model and collects it, together with four of its
 * child view models, into DockViews for docking panels. DockViews presents them in the order they
 * are added here.
 */
using System;
using System.Collections.ObjectModel;
using LORRAVIA;

namespace CADModelSpace
{
    public class ModelSpaceViewModel : PropertyChangedRaiser
    {
        #region Constructors

        public ModelSpaceViewModel() 
        {
            DockViews = new ObservableCollection<Object>();

            CADVM = new CADViewModel();
            DockViews.Add(CADVM);

            DockViews.Add(CADVM.SelectionVM);
            DockViews.Add(CADVM.LayersVM);
            DockViews.Add(CADVM.DisplayVM);
            DockViews.Add(CADVM.FileIOVM);
        }

        #endregion Constructors

        #region Data Binding
        /*Keep this order*/
        public ObservableCollection<Object> DockViews { get; private set; }
        public CADViewModel CADVM { get; private set; }
        #endregion Data Binding
    }
}
