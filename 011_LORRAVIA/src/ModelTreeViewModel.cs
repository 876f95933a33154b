/*
 * Drives a tool pane's model tree, which shows the active project's CAD nodes grouped by type, the
 * same nodes grouped by their stage grouping, and the project's property data. Parent items under
 * each root are found or created through shared lookups, and a parent gets its context menu only
 * on the call that creates it. When the workspace reports a new active document view, all
 * listeners are detached, the new project and view context are taken up, and recreate_items
 * rebuilds the tree. Node database, property library, node grouping and display setting events
 * then keep the tree in step, and the commands set visibility on every item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows;

namespace LORRAVIA
{
    public abstract class ModelTreeViewModel : ToolViewModel
    {
        /// <summary>
        /// Static, so every model tree instance shares this one lookup.
        /// </summary>
        public static readonly ModelTreeItemInfoLookup infoLookup = new ModelTreeItemInfoLookup();

        /// <summary>
        /// These three keys are passed to Workspace.get_menu_item_model_list to fill the menus of
        /// node items, property items and newly created parent items.
        /// </summary>
        protected string DefaultNodeContextMenuString;
        protected string DefaultPropertyContextMenuString;
        protected string DefaultContextMenuString;

        /// <summary>
        /// Root items for nodes grouped by type, nodes grouped by group, and property data.
        /// </summary>
        protected ModelTreeItem _nodes_item;
        protected ModelTreeItem _groups_item;
        protected ModelTreeItem _props_item;
        private ICAD2DStagedProject _proj;

        protected CAD2DProjectViewContext _viewContext;

        protected readonly Workspace _workspace;

        /// <summary>
        /// Maps a node or property type to the parent item that collects items of that type under
        /// its root.
        /// </summary>
        protected readonly Dictionary<Type, ModelTreeItem> typeLookup = new Dictionary<Type, ModelTreeItem>();
        /// <summary>
        /// Maps a group key to the parent item under the groups root that collects the nodes of
        /// that group.
        /// </summary>
        protected readonly Dictionary<string, ModelTreeItem> groupLookup = new Dictionary<string, ModelTreeItem>();

        public ICAD2DStagedProject proj
        {
            get { return _proj; }
            protected set
            {
                if (_proj != value)
                {
                    _proj = value;
                    RaisePropertyChanged("proj");
                }
            }
        }

        public ObservableCollection<ModelTreeItem> items { get; protected set; }
        public ICollectionView collectionView { get; set; }

        protected ModelTreeViewModel(Workspace ws) : base("Model Tree")
        {
            _workspace = ws;

            // The 'as' cast leaves proj null when the active project is not an
            // ICAD2DStagedProject; later code checks proj for null before using it.
            proj = ws.ActiveProject as ICAD2DStagedProject;

            // Until this handler sees an ActiveDocumentView change, _viewContext stays null.
            _workspace.PersistentPropertyChangedExtended += OnActiveDocumentViewChanged;
            items = new ObservableCollection<ModelTreeItem>();
            // Closing the pane detaches every listener, so a closed tree no longer reacts to
            // project or node events.
            CloseEvent += ModelTreeViewModel_Closing;
        }

        /// <summary>
        /// Appends menu entries without clearing any that are already there, so it must run only
        /// once per item; a null list from the workspace adds nothing.
        /// </summary>
        public static void CreateContextMenuForModelTreeItem(ModelTreeItem treeItem, string context_menu_string)
        {
            MenuItemModelList context_menu_item_list = Workspace.get_menu_item_model_list(context_menu_string);
            if (context_menu_item_list != null)
            {
                foreach (MenuItemModel i in context_menu_item_list)
                {
                    treeItem.ContextMenuItems.Add(i);
                }
            }
        }

        protected void ModelTreeViewModel_Closing(object sender, CancelEventArgs args)
        {
            disconnect_listeners();
        }

        /// <summary>
        /// Empty here; the active view change handler calls it after taking up the new project and
        /// view context.
        /// </summary>
        protected virtual void recreate_items()
        {
        }

        /// <summary>
        /// Removals are handled before additions, so a replaced entry is first taken out of the
        /// properties root and then added again.
        /// </summary>
        protected void PropertyLibrary_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            //---------------------------------------------------
            //ReSharper disable PossibleNullReferenceException

            IList new_items = args.NewItems;
            IList old_items = args.OldItems;

            //ReSharper restore PossibleNullReferenceException
            //---------------------------------------------------

            if (old_items != null)
            {
                //---------------------------------------------------
                //ReSharper disable PossibleNullReferenceException

                foreach (object o in old_items)
                {
                    PropertyData data = o as PropertyData;
                    if (data != null)
                    {
                        // Searches the whole properties subtree, so the item is found under
                        // whichever type parent holds it.
                        _props_item.findAndRemoveItemRecursively(data);
                    }
                }

                //ReSharper restore PossibleNullReferenceException
                //---------------------------------------------------
            }//if

            if (new_items != null)
            {
                //---------------------------------------------------
                //ReSharper disable PossibleNullReferenceException

                foreach (object o in new_items)
                {
                    // Set to true by the lookup call only when it has just created the parent item
                    // for this type.
                    bool added = false;

                    PropertyData data = o as PropertyData;
                    // The parent is chosen by the runtime type of the data, so two subclasses of
                    // PropertyData get two separate parents.
                    ModelTreeItem parent_info_item = ModelTreeItemInfoLookup.GetOrAddParentInfoItemFromLookup(_props_item, data.GetType(), infoLookup, typeLookup, out added);

                    //Check if item may already exist
                    if (!parent_info_item.Contains(o))
                    {
                        PropertyModelTreeItem property_item = new PropertyModelTreeItem(data, data.Name);
                        CreateContextMenuForModelTreeItem(property_item, DefaultPropertyContextMenuString);

                        // A parent gets its menu only when created; parents that already existed
                        // keep their one set of entries.
                        if (added)
                        {
                            CreateContextMenuForModelTreeItem(parent_info_item, DefaultContextMenuString);
                        }

                        parent_info_item.AddItem(property_item);
                    }

                }

                //ReSharper restore PossibleNullReferenceException
                //---------------------------------------------------
            }//if
        }//PropertyLibrary_CollectionChanged

        /// <summary>
        /// Puts a node under the parent for its runtime type in the nodes root, using the first
        /// view model the container holds for it. A node that has no view model gets no item.
        /// </summary>
        protected void AddNodeModelItem(CADNode n, CAD2DProjectViewModelContainer container)
        {
            bool added = false;
            ModelTreeItem parent_info_item = ModelTreeItemInfoLookup.GetOrAddParentInfoItemFromLookup(_nodes_item, n.GetType(), infoLookup, typeLookup, out added);

            if (!parent_info_item.Contains(n))
            {
                // The null-conditional call turns a missing list of views into a null view model,
                // so no item is built.
                CAD2DNodeViewModel viewModel = container.GetNodeViews(n)?.FirstOrDefault();
                if (viewModel != null)
                {
                    NodeModelTreeItem node_item = new NodeModelTreeItem(viewModel, viewModel.DisplayName, "", true);
                    CreateContextMenuForModelTreeItem(node_item, DefaultNodeContextMenuString);

                    if (added)
                    {
                        CreateContextMenuForModelTreeItem(parent_info_item, DefaultContextMenuString);
                    }

                    parent_info_item.AddItem(node_item);
                }
            }
        }

        /// <summary>
        /// Puts a node under the parent item for its grouping at the given stage. For example, a
        /// node whose grouping at the current stage is "Walls" goes under the "Walls" parent, and
        /// that parent is created on first use. Unlike AddNodeModelItem, this also subscribes to
        /// the node's change event so that a later grouping change moves the item.
        /// </summary>
        protected void AddGroupModelItem(CADNode n, CAD2DProjectViewModelContainer container, Stage currentStage)
        {
            bool added = false;
            ModelTreeItem parent_info_item = ModelTreeItemInfoLookup.GetOrAddParentInfoItemFromLookup(_groups_item, n.NodeGrouping[currentStage], groupLookup, out added);

            if (!parent_info_item.Contains(n))
            {
                CAD2DNodeViewModel viewModel = container.GetNodeViews(n).FirstOrDefault();
                if (viewModel != null)
                {
                    // Subscribes only when an item is actually created; ChangeGroupParenting
                    // unsubscribes before it calls this method again, so a node is not subscribed
                    // twice.
                    n.PropertyChangedExtended += CADNode_PropertyChangedExtended;

                    NodeModelTreeItem node_item = new NodeModelTreeItem(viewModel, viewModel.DisplayName, "", true);
                    CreateContextMenuForModelTreeItem(node_item, DefaultNodeContextMenuString);

                    if (added)
                    {
                        CreateContextMenuForModelTreeItem(parent_info_item, DefaultContextMenuString);
                    }

                    parent_info_item.AddItem(node_item);
                }
            }
        }

        /// <summary>
        /// Only a change to NodeGrouping moves the item; every other property change on the node is
        /// ignored here.
        /// </summary>
        private void CADNode_PropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs args)
        {
            //---------------------------------------------------
            //ReSharper disable PossibleNullReferenceException

            if (args.PropertyName == "NodeGrouping")
            {
                ChangeGroupParenting(sender as CADNode);
            }

            //ReSharper restore PossibleNullReferenceException
            //---------------------------------------------------
        }

        /// <summary>
        /// Takes the node out of every group, then adds it again under the group that its current
        /// grouping value gives for the view context's current stage. This uses _viewContext, which
        /// must already be set.
        /// </summary>
        private void ChangeGroupParenting(CADNode node)
        {
            if (node != null)
            {
                //Because node may be in multiple groups (grouping by stage)
                //recursively search through all groups for node and remove it
                for (int i = 0; i < _groups_item.children.Count; i++)
                {
                    _groups_item.findAndRemoveItemRecursively(node, groupLookup);
                }

                //Disconnect listener
                node.PropertyChangedExtended -= CADNode_PropertyChangedExtended;

                //AddGroupModelItem takes care of visible UI Tree Item creation and moving
                //So we can just call it again knowing it will use the correct group name based on property at the time
                AddGroupModelItem(node, _viewContext.ViewModelContainer, _viewContext.CurrentStage);
            }
        }

        ////////////////////////////////
        // Model Tree Item Management
        ////////////////////////////////

        protected void Database_NodeCollectionChangedCondensed(object sender, CondensedCollectionChangedEventArgs args)
        {
            // AddedItems and RemovedItems may each be null, and each is checked before use.
            List<object> added = args.AddedItems;
            List<object> removed = args.RemovedItems;

            // The explicit cast throws if the active view's context is some other non-null type.
            CAD2DProjectViewContext viewContext = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;

            if (added != null)
            {
                foreach (object o in added)
                {
                    // Each added node gets two tree items: one under its type in the nodes root
                    // and one under its group in the groups root.
                    AddNodeModelItem(o as CADNode, viewContext.ViewModelContainer);
                    AddGroupModelItem(o as CADNode, viewContext.ViewModelContainer, viewContext.CurrentStage);
                } //foreach
            }//if

            if (removed != null)
            {
                //---------------------------------------------------
                //ReSharper disable PossibleNullReferenceException

                foreach (object o in removed)
                {
                    // Every removed node loses its items under both its type and its group.
                    CADNode item = o as CADNode;
                    if (item != null)
                    {
                        // The grouping listener is detached first, so a node that has been removed
                        // no longer causes its group item to be re-added.
                        item.PropertyChangedExtended -= CADNode_PropertyChangedExtended;
                        _nodes_item.findAndRemoveItemRecursively(item, typeLookup);
                        _groups_item.findAndRemoveItemRecursively(item, groupLookup);
                    }
                } //foreach

                //ReSharper restore PossibleNullReferenceException
                //---------------------------------------------------
            }//if
        }//Database_NodeCollectionChangedCondensed

        /// <summary>
        /// Walks the whole subtree and detaches the grouping handler from the node behind each node
        /// item. This complements DisconnectListeners, which removes each item's own handlers.
        /// </summary>
        protected void disconnect_listener_recursively(ModelTreeItem item)
        {
            if (item is NodeModelTreeItem ni)
            {
                ni.ViewModel.Node.PropertyChangedExtended -= CADNode_PropertyChangedExtended;
            }

            if (item.children != null)
            {
                foreach(ModelTreeItem child in item.children)
                {
                    disconnect_listener_recursively(child);
                }
            }
        }

        /// <summary>
        /// Virtual, so derived classes can detach further listeners. Removing a handler that was
        /// never added has no effect in C#, so this can safely run again on close.
        /// </summary>
        protected virtual void disconnect_listeners()
        {
            foreach (ModelTreeItem i in items)
            {
                i.DisconnectListeners();
                disconnect_listener_recursively(i);
            }

            // Uses the current proj, so it must run before proj is replaced in order to detach
            // from the right project.
            if (proj != null)
            {
                proj.Database.NodeCollectionChangedCondensed -= Database_NodeCollectionChangedCondensed;
                (proj as IPropertyProject).PropertyLibraryCollectionChanged -= PropertyLibrary_CollectionChanged;
            }

            if (_viewContext != null)
            {
                _viewContext.DisplaySettings.PropertyChangedExtended -= DisplaySettings_PropertyChangedExtended;
            }
        }

        private void OnActiveDocumentViewChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            //---------------------------------------------------
            //ReSharper disable PossibleNullReferenceException

            if (e.PropertyName == "ActiveDocumentView")
            {
                // The tree is rebuilt only when the view context really changes; while
                // _viewContext is still null, any ActiveDocumentView change leads to a rebuild.
                if ((_viewContext == null || !ReferenceEquals(_viewContext, _workspace?.ActiveDocumentView?.ProjectViewContext)))
                {
                    // Listeners are removed before proj and _viewContext take the new values,
                    // so the database and library events are removed from the project being left.
                    disconnect_listeners();
                    proj = _workspace.ActiveProject as ICAD2DStagedProject;
                    _viewContext = _workspace?.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
                    recreate_items();
                }
            }

            //ReSharper restore PossibleNullReferenceException
            //---------------------------------------------------
        }

        /// <summary>
        /// Swaps which of the nodes and groups roots sits at the front of items, and leaves any
        /// other top-level items in place. Remove does nothing if the root is absent, so only the
        /// root being shown is replaced.
        /// </summary>
        protected void DisplaySettings_PropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs e)
        {
            if(e.PropertyName == "VisualizeByGroups")
            {
                if(_viewContext != null)
                {
                    if (_viewContext.DisplaySettings.VisualizeByGroups)
                    {
                        items.Remove(_nodes_item);
                        items.Insert(0, _groups_item);
                    }
                    else
                    {
                        items.Remove(_groups_item);
                        items.Insert(0, _nodes_item);
                    }
                }
            }
        }

        /// <summary>
        /// Backing fields for the lazily built commands; each command is created on first access
        /// and the same instance is returned afterwards.
        /// </summary>
        private RelayCommand _HideAllButSelectedCommand;
        private RelayCommand _HideAllSelectedCommand;
        private RelayCommand _ShowAllCommand;
        private RelayCommand _HideAllCommand;

        public ICommand HideAllButSelectedCommand
        {
            get
            {
                if (null == _HideAllButSelectedCommand)
                {
                    // The lambda ignores the command parameter, and no can-execute check is given.
                    _HideAllButSelectedCommand = new RelayCommand(p => this.OnHideAllButSelected());
                }
                return _HideAllButSelectedCommand;
            }
        }

        public ICommand HideAllSelectedCommand
        {
            get
            {
                if (null == _HideAllSelectedCommand)
                {
                    _HideAllSelectedCommand = new RelayCommand(p => this.OnHideAllSelected());
                }
                return _HideAllSelectedCommand;
            }
        }

        public ICommand ShowAllCommand
        {
            get
            {
                if (null == _ShowAllCommand)
                {
                    _ShowAllCommand = new RelayCommand(p => this.OnShowAll());
                }
                return _ShowAllCommand;
            }
        }

        public ICommand HideAllCommand
        {
            get
            {
                if (null == _HideAllCommand)
                {
                    _HideAllCommand = new RelayCommand(p => this.OnHideAll());
                }
                return _HideAllCommand;
            }
        }

        /// <summary>
        /// This differs from OnHideAllSelected only in the IsSelected value passed with IsVisible
        /// false: false here and true there.
        /// </summary>
        private void OnHideAllButSelected()
        {
            foreach (ModelTreeItem i in items)
            {
                i.SetPropertyRecursively("IsVisible", false, "IsSelected", false);
            }
        }

        private void OnHideAllSelected()
        {
            foreach (ModelTreeItem i in items)
            {
                i.SetPropertyRecursively("IsVisible", false, "IsSelected", true);
            }
        }

        /// <summary>
        /// Applies to every top-level item and, through the recursive call, to all of its
        /// descendants, whatever their selection.
        /// </summary>
        private void OnHideAll()
        {
            foreach (ModelTreeItem i in items)
            {
                i.SetPropertyRecursively("IsVisible", false);
            }
        }

        private void OnShowAll()
        {
            foreach (ModelTreeItem i in items)
            {
                i.SetPropertyRecursively("IsVisible", true);
            }
        }
    }
}
