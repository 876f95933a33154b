using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LORRAVIA
{
    /// <summary>
    /// Manages the connection between <see cref="GeometryNodeView"/> sender
    /// events and the <see cref="SelectableIndexedBaseGridViewModel{ItemVMType, ComponentVMType}"/>
    /// instance.
    /// </summary>
    /// <typeparam name="GridVMType">Type of the <see cref="SelectableIndexedBaseGridViewModel{ItemVMType, ComponentVMType}"/></typeparam>
    /// <typeparam name="ItemVMType">Type of the <see cref="SelectableIndexedGridItemViewModel{ComponentVMType}"/></typeparam>
    /// <typeparam name="GeometryVMType">Type of the <see cref="GeometryViewModel"/>s to convert from</typeparam>
    /// <typeparam name="ComponentVMType">Type of the <see cref="IndexedComponentViewModel"/> to populate in the grid</typeparam>
    public class SelectableIndexedConverter<GridVMType, ItemVMType, GeometryVMType, ComponentVMType>
        where GridVMType : SelectableIndexedBaseGridViewModel<ItemVMType, ComponentVMType>, new()
        where ItemVMType : SelectableIndexedGridItemViewModel<ComponentVMType>
        where GeometryVMType : GeometryViewModel
        where ComponentVMType : IndexedComponentViewModel
    {
        protected GridVMType _viewModel = new GridVMType();
        /// <summary>
        /// Collection of <see cref="GeometryNodeView"/>
        /// instances being tracked to convert
        /// </summary>
        protected ObservableCollection<GeometryNodeView> _geometryNodeViews;

        /// <summary>
        /// Handles the <seealso cref="INotifyCollectionChanged.CollectionChanged"/> event
        /// from a <see cref="GeometryNodeView"/> collection of relevant instances.
        /// 
        /// Ensures that the grid stays up to date with the related <see cref="GeometryNode"/>s.
        /// </summary>
        protected void OnGeometryNodeViewCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // A Reset, or an event with neither old nor new items, rebuilds the grid from the full
            // tracked collection.
            if ((args.OldItems == null && args.NewItems == null) || args.Action == NotifyCollectionChangedAction.Reset)
            {
                // Suppression covers the Clear and the re-add together, so the grid sees one
                // change instead of many.
                _viewModel.CollectionModel.beginSuppressedActions();
                _viewModel.CollectionModel.Clear();
                addAllGeometryViewModels();
                _viewModel.CollectionModel.endSuppressedActions();
            }
            else
            {
                _viewModel.CollectionModel.beginSuppressedActions();
                if(args.OldItems != null)
                {
                    /*
                     * Should be safe since it should only receive one geometry node in the old items
                     * if not, this might take a long time
                     */

                    // Temporary list of things to remove from the grid
                    HashSet<ComponentVMType> removeList = new HashSet<ComponentVMType>();

                    for (int i = 0; i < args.OldItems.Count; i++)
                    {
                        GeometryNodeView gnv = args.OldItems[i] as GeometryNodeView;
                        if (gnv != null && gnv.ViewedGeometryList != null)
                        {
                            foreach (GeometryComponentViewModel gcvm in gnv.ViewedGeometryList)
                            {
                                ComponentVMType vm = gcvm as ComponentVMType;
                                if (vm != null)
                                {
                                    removeList.Add(vm);
                                }
                            }
                        }
                    }

                    // Temporary list to rebuild the Model entries
                    LinkedList<ComponentVMType> keepList = new LinkedList<ComponentVMType>();
                    // The remaining items keep their original order when the collection is
                    // rebuilt.
                    foreach (ComponentVMType model in _viewModel.CollectionModel)
                    {
                        if(!removeList.Contains(model))
                        {
                            keepList.AddLast(model);
                        }
                    }
                    // Clear and re-add rather than removing one at a time, inside the same
                    // suppressed block.
                    _viewModel.CollectionModel.Clear();
                    _viewModel.CollectionModel.AddRange(keepList, true);
                }
                if(args.NewItems != null)
                {
                    // Old items are removed before new ones are added, so a Replace event leaves
                    // only the new components.
                    for (int i = 0; i < args.NewItems.Count; i++)
                    {
                        GeometryNodeView gnv = args.NewItems[i] as GeometryNodeView;
                        if (gnv != null)
                        {
                            addAllComponentsFromNodeView(gnv);
                        }
                    }
                }
                _viewModel.CollectionModel.endSuppressedActions();
            }
        }

        /// <summary>
        /// Re-initializes the grid with the given <see cref="GeometryNodeView"/> collection
        /// </summary>
        protected virtual void addAllGeometryViewModels()
        {
            // Callers may already be suppressing, so this call nests inside their begin/end pair.
            _viewModel.CollectionModel.beginSuppressedActions();
            foreach (GeometryNodeView gnv in _geometryNodeViews)
            {
                addAllComponentsFromNodeView(gnv);
            }
            _viewModel.CollectionModel.endSuppressedActions();
        }

        /// <summary>
        /// Adds all of components from a given <see cref="GeometryNodeView"/>
        /// </summary>
        /// <param name="gnv">The instance with the required components</param>
        protected virtual void addAllComponentsFromNodeView(GeometryNodeView gnv)
        {
            // Node views that are not of GeometryVMType are skipped without adding anything.
            GeometryVMType gvm = gnv as GeometryVMType;
            if (gvm != null && gvm.ViewedGeometryList != null)
            {
                // Handle suppression
                bool doSuppress = 2 < gvm.ViewedGeometryList.Count;
                if (doSuppress)
                {
                    _viewModel.CollectionModel.beginSuppressedActions();
                }

                foreach (GeometryComponentViewModel gcvm in gvm.ViewedGeometryList)
                {
                    ComponentVMType civm = gcvm as ComponentVMType;
                    if (civm != null)
                    {
                        // Components that are not of ComponentVMType are skipped; nothing here
                        // stops the same component being added twice.
                        _viewModel.CollectionModel.Add(civm);
                    }
                }
                if (doSuppress)
                {
                    _viewModel.CollectionModel.endSuppressedActions();
                }
            }
        }
    }
}
