using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// Base drop-down for assigning one property to every active node; subclasses fill the items
    /// and react to selection through the empty virtual hooks, while this class keeps the event
    /// wiring and the enabled state in step with the project.
    /// </summary>
    public class MultipleAppliedPropertyPicker : ComboBox
    {
        /// <summary>
        /// Placeholder entries compared by reference, never looked up by name; OP_DATA stands in
        /// for the applied property of any active node that is not a GeometryNode.
        /// </summary>
        public static readonly PropertyData OP_DATA = new DummyProperty() { Name = "Operation" };
        public static readonly PropertyData MULTIPLE_ASSIGNED_DATA = new DummyProperty() { Name = "Multiple Assigned" };
        public static readonly PropertyData REMOVED_DATA = new DummyProperty() { Name = "Removed" };

        public static readonly PropertyData MULTIPLE_TYPES_DATA = new DummyProperty() { Name = "Multiple Types" };
        public static readonly PropertyData NONE_DATA = new DummyProperty() { Name = "None" };

        /// <summary>
        /// Changing this property moves every subscription from the old context to the new one, so
        /// two pickers never listen to the same context twice through this path.
        /// </summary>
        public static readonly DependencyProperty ActiveProjectViewContextProperty = DependencyProperty.Register(
            "ActiveProjectViewContext",
            typeof(CADProjectViewContext),
            typeof(MultipleAppliedPropertyPicker),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnActiveProjectViewChanged))
        );

        protected bool propChanged = false;
        protected bool _isSelectable = true;

        public MultipleAppliedPropertyPicker()
        {
            // Stays disabled until a context with a qualifying active node list arrives.
            IsEnabled = false;
            SelectionChanged += new SelectionChangedEventHandler(HandleSelectionChanged);
            GotFocus += GotFocusHandler;
        }

        /// <summary>
        /// Holds the current Project
        /// </summary>
        public CADProjectViewContext ActiveProjectViewContext
        {
            get
            {
                return GetValue(ActiveProjectViewContextProperty) as CADProjectViewContext;
            }

            set
            {
                SetValue(ActiveProjectViewContextProperty, value);
            }
        }

        /// <summary>
        /// Project model  active Nodes list could have changed or set for the first time
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="args"></param>
        private static void OnActiveProjectViewChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // The handlers must be removed with the same instance methods used when adding them,
            // otherwise the old context keeps this picker alive and keeps calling it.
            var combobox = dependencyObject as MultipleAppliedPropertyPicker;
            var oldValue = args.OldValue as CADProjectViewContext;
            if (oldValue != null)
            {
                oldValue.PropertyChangedExtended -= new PropertyChangedExtendedEventHandler(combobox.OnStageChanged);
                oldValue.CAD3DProject.PropertyChangedExtended -= new PropertyChangedExtendedEventHandler(combobox.OnProjectActiveOperationChanged);
                oldValue.CADProject.GeomGraph.GeometryDisplayControl.PropertyChangedExtended -= new PropertyChangedExtendedEventHandler(combobox.OnActiveNodeListChanged);
                oldValue.CAD3DProject.PropertyChangedExtended -= new PropertyChangedExtendedEventHandler(combobox.OnPropertyListChanged);
                // Per-node role listeners are removed first so nodes leaving with the old context
                // stop refreshing this picker.
                foreach (CAD3DNode node in oldValue.CADProject.GeomGraph.GeometryDisplayControl.ActiveNodeList)
                    node.PropertyChangedExtended -= new PropertyChangedExtendedEventHandler(combobox.OnGeometryNodeRoleChanged);
                var property_list = oldValue.CADProject.KeyedPropertyLibrary;
                if (property_list != null) property_list.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(combobox.OnPropertyListContentChanged);
                var ant_list = oldValue.CADProject.GeomGraph.GeometryDisplayControl.ActiveNodeList;
                if (ant_list != null)
                {
                    ((System.Collections.Specialized.INotifyCollectionChanged)ant_list).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(combobox.HandleActiveNodeListCollectionChanged);
                    ant_list.PreviewCollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(combobox.PreviewActiveNodeListCollectionChanged);
                }
            }

            var newValue = args.NewValue as CADProjectViewContext;
            if (newValue != null)
            {
                // Subscriptions mirror the removals above one for one; adding one here without
                // removing it above leaks a handler on every context switch.
                newValue.PropertyChangedExtended += new PropertyChangedExtendedEventHandler(combobox.OnStageChanged);
                newValue.CAD3DProject.PropertyChangedExtended += new PropertyChangedExtendedEventHandler(combobox.OnProjectActiveOperationChanged);
                newValue.CADProject.GeomGraph.GeometryDisplayControl.PropertyChangedExtended += new PropertyChangedExtendedEventHandler(combobox.OnActiveNodeListChanged);
                newValue.CAD3DProject.PropertyChangedExtended += new PropertyChangedExtendedEventHandler(combobox.OnPropertyListChanged);

                //for each geometry node in active node list:
                foreach (CAD3DNode node in newValue.CADProject.GeomGraph.GeometryDisplayControl.ActiveNodeList)
                    node.PropertyChangedExtended += new PropertyChangedExtendedEventHandler(combobox.OnGeometryNodeRoleChanged);

                var property_list = newValue.CADProject.KeyedPropertyLibrary;
                var ant_list = newValue.CADProject.GeomGraph.GeometryDisplayControl.ActiveNodeList;
                if (property_list != null)
                    property_list.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(combobox.OnPropertyListContentChanged);
                if (ant_list != null)
                {
                    // Preview is hooked before the change handler so outgoing nodes lose their
                    // role listener before incoming nodes gain one.
                    ant_list.PreviewCollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(combobox.PreviewActiveNodeListCollectionChanged);
                    ((System.Collections.Specialized.INotifyCollectionChanged)ant_list).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(combobox.HandleActiveNodeListCollectionChanged);
                }
            }

            // Runs for a null new value too, which leaves an empty source and a disabled picker.
            combobox.updateItemsSourceWith(combobox.PropertyList);
            combobox.updateIsEnabledWithProperties();
        }

        /// <summary>
        /// Current viewable property library. Will be null if no Project present.
        /// </summary>
        public IReadOnlyObservableKeyedCollection<string, PropertyData> PropertyList
        {
            get
            {
                IReadOnlyObservableKeyedCollection<string, PropertyData> properties = null;
                if (ActiveProjectViewContext != null)
                {
                    properties = ActiveProjectViewContext.CADProject.KeyedPropertyLibrary;
                }
                return properties;
            }
        }

        /// <summary>
        /// Callback function for when the attribute library has changed in the project model.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnPropertyListChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "PropertyLibrary")
            {
                // Re-subscribes only when the library instance itself was replaced; an in-place
                // notification keeps the existing subscription.
                if (args.OldValue != args.NewValue) //if the object reference had changed.
                {
                    // stop listening for updates on the old.
                    var oldList = args.OldValue as System.Collections.Specialized.INotifyCollectionChanged;
                    if (oldList != null)
                        oldList.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnPropertyListContentChanged);
                    // start listening for updates on the new.
                    var newList = args.NewValue as System.Collections.Specialized.INotifyCollectionChanged;
                    if (newList != null)
                        newList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnPropertyListContentChanged);
                }
                updateItemsSourceWith(PropertyList);
                updateIsEnabledWithProperties();
            }
        }

        public void OnPropertyListContentChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // The sender is the library that raised the change; a sender of another type reaches
            // the subclass as null.
            updateItemsSourceWith(sender as IReadOnlyObservableKeyedCollection<string, PropertyData>);
        }

        /// <summary>
        /// Currently highlighted geometry nodes. Will be null if no Project present.
        /// </summary>
        public ReadOnlyObservableCollection<CAD3DNode> ActiveNodeList
        {
            get
            {
                ReadOnlyObservableCollection<CAD3DNode> nodes = null;
                if (ActiveProjectViewContext != null)
                {
                    nodes = ActiveProjectViewContext.CADProject.GeomGraph.GeometryDisplayControl.ActiveNodeList;
                }
                return nodes;
            }
        }

        /// <summary>
        /// Snapshot copy so callers can iterate while the live list changes; empty rather than null
        /// when no project is present.
        /// </summary>
        public IReadOnlyList<CAD3DNode> persistent_activenodes_list
        {
            get
            {
                if (ActiveNodeList != null)
                {
                    return ActiveNodeList.ToList();
                }
                return new List<CAD3DNode>();
            }
        }

        /// <summary>
        /// Callback function for when the list of highlighted geometry nodes has changed in the project model.
        /// Note- that this is the list of highlighted nodes, in contrast to the list of selected nodes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnActiveNodeListChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "ActiveNodeList")
            {
                // Old and new values are assumed to be the previewable collection type; a
                // different type makes the cast null and throws.
                if (args.OldValue != null)
                {
                    (args.OldValue as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(HandleActiveNodeListCollectionChanged);
                    (args.OldValue as ReadOnlySuppressablePreviewableObservableCollection<CAD3DNode>).PreviewCollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PreviewActiveNodeListCollectionChanged);
                    foreach (CAD3DNode node in (System.Collections.IEnumerable)args.OldValue)
                    {
                        node.PropertyChangedExtended -= new PropertyChangedExtendedEventHandler(OnGeometryNodeRoleChanged);
                    }
                }
                if (args.NewValue != null)
                {
                    (args.NewValue as ReadOnlySuppressablePreviewableObservableCollection<CAD3DNode>).PreviewCollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PreviewActiveNodeListCollectionChanged);
                    (args.NewValue as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(HandleActiveNodeListCollectionChanged);
                    foreach (CAD3DNode node in (System.Collections.IEnumerable)args.NewValue)
                    {
                        node.PropertyChangedExtended += new PropertyChangedExtendedEventHandler(OnGeometryNodeRoleChanged);
                    }
                }
                updateItemsSourceWith(PropertyList);
                updateIsEnabledWithProperties();
            }
        }
        //allow a specific item to be unselectable
        protected void TryCancelSelectionChange(object sender, SelectionChangedEventArgs e)
        {
            // Puts back the previous item so a forbidden entry cannot stay selected; does nothing
            // when nothing was deselected.
            if (sender == null || !(sender is ComboBox) || e == null || e == null || !(e.RemovedItems?.Count > 0))
                return;
            ((ComboBox)sender).SelectedItem = e.RemovedItems[0];
            e.Handled = true;
        }
        /// <summary>
        /// Callback function for when the AppliedProperties in one of the active nodes has changed, or more nodes have become active.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnGeometryNodeRoleChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Only a Role change affects whether the picker is enabled and what it lists.
            if (args.Properties.ContainsKey("Role"))
            {
                updateItemsSourceWith(PropertyList);
                updateIsEnabledWithProperties();
            }
        }

        /// <summary>
        /// This function is here to stop listening for events on changes to the active node list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void PreviewActiveNodeListCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            List<CAD3DNode> oldItems = null;

            // on a reset, it doesn't have old items.
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // A Reset carries no OldItems, so the items are read from the collection before it
                // is cleared, which is why this runs in the preview event.
                oldItems = (sender as ReadOnlyDelayedObservableCollection<CAD3DNode>).ToList();
            }
            else if (args.OldItems != null)
                oldItems = args.OldItems.Cast<CAD3DNode>().ToList();

            if (oldItems != null)
            {
                foreach (var item in oldItems)
                {
                    item.PropertyChangedExtended -= new PropertyChangedExtendedEventHandler(OnGeometryNodeRoleChanged);
                }
            }
        }

        /// <summary>
        /// This function is here to update the combobox when the list of active nodes is updated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void HandleActiveNodeListCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // A list of the items that are new and need to have the event listeners attached.
            List<CAD3DNode> newItems = null;

            // on a reset, it doesn't give the new items. grab them from the sender.
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // After a Reset the sender already holds the new content, so every current node is
                // subscribed.
                newItems = (sender as System.Collections.IEnumerable).Cast<CAD3DNode>().ToList();
            }
            else if (args.NewItems != null)
                newItems = args.NewItems.Cast<CAD3DNode>().ToList();

            if (newItems != null)
            {
                foreach (var item in newItems)
                {
                    item.PropertyChangedExtended += new PropertyChangedExtendedEventHandler(OnGeometryNodeRoleChanged);
                }
            }
            // Refresh happens after subscribing so the items reflect the list as it is now.
            updateItemsSourceWith(PropertyList);
            updateIsEnabledWithProperties();
        }

        /// <summary>
        /// Callback function when an applied properties are changed in the nodes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void AppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == "AppliedProperties")
            {
                updateItemsSourceWith(PropertyList);
            }
        }
        /// <summary>
        /// Callback function when the current stage of the project tree has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnStageChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "CurrentStage")
            {
                updateItemsSourceWith(PropertyList);
                updateIsEnabledWithProperties();
            }
        }

        /// <summary>
        /// The active operation only affects enablement, so the items are not rebuilt.
        /// </summary>
        public void OnProjectActiveOperationChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "ActiveOperation")
            {
                updateIsEnabledWithProperties();
            }
        }
        protected virtual void updateSelectedItemWithProperties(bool allNodesHaveSameType, bool allNodesHaveSameProperty, PropertyData commonProperty)
        {
        }

        /// <summary>
        /// Enabled only when every active node is a GeometryNode that is either a closed Geology or
        /// Excavation node, an imported bolt, a boundary application node, or a joint surface; any
        /// other node disables it and the scan stops. An empty or missing list disables it.
        /// </summary>
        protected virtual void updateIsEnabledWithProperties()
        {
            bool isEnabled = false;
            if (ActiveNodeList != null && ActiveNodeList.Count > 0)
            {
                isEnabled = true;
                foreach (CAD3DNode node in ActiveNodeList)
                {
                    if (node is GeometryNode gnode)
                    {
                        //geology nodes must be closed for the combobox to apply to them
                        if (gnode.Role == CAD3DGraph.GEOLOGY_ROLE || gnode.Role == CAD3DGraph.EXCAVATION_ROLE)
                        {
                            //if at least one of the nodes is not closed then this geometry node should not be able to be assigned a property
                            if (!gnode.IsClosed)
                            {
                                isEnabled = false;
                            }
                        }
                        else if (!(gnode is LORRAVIA.Bolts.ImportedBoltGeometryNode) && !(gnode is BoundaryApplicationGeometryNode) && !(gnode.Role == CAD3DGraph.JOINTSURFACE_ROLE))
                        {
                            isEnabled = false;
                        }
                        //if its not closed it cant have properties assigned, break because were not closed.
                        if (!isEnabled) { break; }
                    }
                    else
                    {
                        isEnabled = false;
                        break;
                    }
                }
            }
            IsEnabled = isEnabled;
        }

        protected virtual void updateItemsSourceWith(IReadOnlyObservableKeyedCollection<string, PropertyData> newList)
        {
        }

        protected virtual void HandleSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
        }

        /// <summary>
        /// gets the common property among all of the currently selected nodes
        /// </summary>
        /// <param name="commonProperty"></param>
        /// <returns> true if there is a common property among the selected nodes, false if there is no common selection.</returns>
        protected bool getCommonAppliedProperty(out PropertyData commonProperty)
        {
            // Returns true with a null property when there is no context or no active node, so
            // callers see "common" with nothing assigned.
            bool hasCommonProperty = true;
            commonProperty = null;
            if ((ActiveProjectViewContext != null) && (ActiveNodeList != null) && (0 < ActiveNodeList.Count))
            {
                Boolean first_node_seen = false;
                PropertyData first_visited_node_applied_property = null;
                foreach (CAD3DNode node in ActiveNodeList)
                {
                    Boolean is_geometry_node = false;
                    PropertyData node_applied_property;
                    if (node is GeometryNode gnode)
                    {
                        is_geometry_node = true;
                        // The applied property is read for the current stage only, so the answer
                        // differs between stages.
                        node_applied_property = gnode.AppliedProperties[ActiveProjectViewContext.CurrentStage];
                    }
                    else
                    {
                        // Every node is treated as geometry, so the later test always passes and
                        // each node is compared with the first one.
                        is_geometry_node = true;
                        node_applied_property = OP_DATA; //Set for non Geometry Nodes
                    }

                    //capture the first node just in case it is the only node.
                    if (is_geometry_node && !first_node_seen)
                    {
                        first_visited_node_applied_property = node_applied_property;
                        first_node_seen = true;
                    }

                    // Deleted properties are not the same as unassigned properties.
                    if (is_geometry_node || node_applied_property == null || PropertyList.Contains(node_applied_property))
                    {
                        // If nodes have different property types.
                        if (node_applied_property != first_visited_node_applied_property)
                        {
                            hasCommonProperty = false;
                            break;
                        }
                    }
                }
                // Get the property name of the first node if they are all the same.
                if (hasCommonProperty)
                {
                    commonProperty = first_visited_node_applied_property;
                }
            }

            return hasCommonProperty;
        }

        //Listener for Properties Applied from Mouse Click (smart cursor mode / mouse mode)
        private void GotFocusHandler(object sender, EventArgs args)
        {
            // Flags that focus came from the user, for subclasses that treat the next selection as
            // a user assignment.
            propChanged = true;
        }
    }//end class MultipleAppliedPropertyPicker
}
