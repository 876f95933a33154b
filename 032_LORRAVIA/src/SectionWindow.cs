/*
 * Lets the user pick which geometry nodes act as section surfaces and which as section planes, and
 * keeps two DataGrids in step with the nodes' IsSelected highlight. SetupCommand sorts an incoming
 * selection into the two lists and falls back to the first available node so neither list starts
 * empty. It then binds the lists through SurfaceList and PlaneList. Those setters wire each
 * collection to on_list_collection_changed, which selects nodes as rows arrive and deselects them
 * as rows leave, and to on_list_item_changed, which raises DataChanged. The add and delete buttons
 * draw from AllSurfaceList or AllPlaneList and refuse to empty a table, and ExitCommand detaches
 * the collection handlers.
 */
using LORRAVIA.UserInterface;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using Geo = devDept.Geometry;
using System.Windows;

namespace LORRAVIA
{
    public partial class SectionWindow : ModelessGeometryWindow
    {
        public SectionWindow(Window parent, Geo.Vector3D offset) : base(parent, offset)
        {
            // SurfaceList, PlaneList and the button handlers read surfaceTable and planeTable,
            // which exist only after this call, so none of them may run before it.
            InitializeComponent();
        }

        /// <summary>
        /// Raised with this window as sender whenever a bound surface or plane collection raises
        /// ListItemChanged; on_list_collection_changed does not raise it.
        /// </summary>
        public EventHandler DataChanged;

        /// <summary>
        /// Kept in a field so that += and -= use the same delegate instance, which lets
        /// on_list_collection_changed unsubscribe a removed row. Only a change of the row's Node
        /// moves the highlight: the old node is deselected and the new one is selected. Values that
        /// are not a GeometryNode, including null, are skipped.
        /// </summary>
        private PropertyChangedExtendedEventHandler update_node_on_collection_changed = (object sender, PropertyChangedExtendedEventArgs args) =>
        {
            if(args.PropertyName == "Node")
            {
                var old_node = args.OldValue as GeometryNode;
                if (old_node != null)
                    old_node.IsSelected = false;
                var new_node = args.NewValue as GeometryNode;
                if (new_node != null)
                    new_node.IsSelected = true;
            }
        };

        /// <summary>
        /// Row collections owned by this window. SetupCommand appends to them and binds them, and
        /// nothing here clears them between calls, so rows from an earlier call stay.
        /// </summary>
        private ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selSurfaceList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();
        private ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selPlaneList = new ObservableIndexedItemCollection<ObservableIndexedGeometryNode>();

        /// <summary>
        /// Keeps IsSelected in step with membership. A Reset event carries no item lists, so every
        /// row currently in the sender is treated as new and nothing is deselected; the setters use
        /// this to adopt a collection's existing rows.
        /// </summary>
        private void on_list_collection_changed(object sender, NotifyCollectionChangedEventArgs args)
        {
            List<ObservableIndexedGeometryNode> old_items = null;
            if (args.Action != NotifyCollectionChangedAction.Reset && args.OldItems != null)
            {
                old_items = args.OldItems.Cast<ObservableIndexedGeometryNode>().ToList();
            }

            List<ObservableIndexedGeometryNode> new_items = null;
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                new_items = (sender as System.Collections.IEnumerable).Cast<ObservableIndexedGeometryNode>().ToList();
            }
            else if (args.NewItems != null)
            {
                new_items = args.NewItems.Cast<ObservableIndexedGeometryNode>().ToList();
            }

            // Old rows are handled before new ones, so on a Replace where the same node leaves and
            // re-enters, that node ends up selected.
            if (old_items != null)
            {
                foreach (var old_item in old_items)
                {
                    old_item.Node.IsSelected = false;
                    old_item.PropertyChangedExtended -= update_node_on_collection_changed;
                }
            }

            if (new_items != null)
            {
                foreach (var new_item in new_items)
                {
                    new_item.Node.IsSelected = true;
                    new_item.PropertyChangedExtended += update_node_on_collection_changed;
                }
            }
        }

        /// <summary>
        /// Appends one row per call: the first project node, in project order, that no existing row
        /// holds. Example: a project of A, B, C with a row for A gets a row for B; a second call
        /// adds C, and a third shows the message. A null collection on either side also ends in the
        /// message.
        /// </summary>
        private void add_new_geometry_node(ObservableCollection<GeometryNode> project_collection, 
            ObservableIndexedItemCollection<ObservableIndexedGeometryNode> current_collection)
        {
            var added = false;
            if (project_collection != null && current_collection != null)
            {
                foreach (var project_node in project_collection)
                {
                    if(current_collection.All(v=>v.Node != project_node))
                    {
                        var new_item = new ObservableIndexedGeometryNode();
                        new_item.Node = project_node;
                        current_collection.Add(new_item);
                        added = true;
                        break;
                    }
                }
            }

            if (!added)
                MessageBox.Show(this, "There are no more relevant items available to be added in the project.");
        }

        /// <summary>
        /// Removes all selected rows of the grid unless that would leave it empty. Example: with 3
        /// rows and 2 selected, both are removed; with 2 rows and 2 selected, the message shows and
        /// none are removed. The variable is named for surfaces but serves either table.
        /// </summary>
        private void remove_node_from_list(System.Windows.Controls.DataGrid input)
        {
            if(input != null)
            {
                var surface_list = input.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
                // The selection is copied to a list first, because removing rows can change
                // SelectedItems while the loop runs.
                var sel_list = input.SelectedItems.Cast<ObservableIndexedGeometryNode>().ToList();

                if(surface_list.Count <= sel_list.Count)
                {
                    MessageBox.Show(this, "Sectioning requires at least one surface and one plane.");
                    return;
                }

                foreach(var node in sel_list)
                {
                    surface_list.Remove(node);
                }
            }
        }

        /// <summary>
        /// Forwards any row change to DataChanged subscribers with empty event args.
        /// </summary>
        private void on_list_item_changed(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (DataChanged != null)
                DataChanged(this, new EventArgs());
        }

        /// <summary>
        /// Pool of candidate surface nodes for addSurfaceHandler and for the fallback in
        /// SetupCommand. It is registered without metadata, so it is null until it is set or bound,
        /// and until then those paths add nothing.
        /// </summary>
        public static DependencyProperty AllSurfaceListProperty =
            DependencyProperty.Register("AllSurfaceList", typeof(ObservableCollection<GeometryNode>), typeof(SectionWindow));

        public ObservableCollection<GeometryNode> AllSurfaceList
        {
            get { return (ObservableCollection<GeometryNode>)GetValue(AllSurfaceListProperty); }
            set { SetValue(AllSurfaceListProperty, value); }
        }

        /// <summary>
        /// Reads straight from the grid, so it returns null until it is set and always reflects
        /// whatever ItemsSource holds.
        /// </summary>
        public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> SurfaceList
        {
            get
            {
                return surfaceTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
            }
            set
            {
                // Event handlers move with the ItemsSource. They are detached from the old
                // collection before the swap and attached to the new one after it, so a replaced
                // list no longer raises DataChanged or changes the highlight. The rows already in a
                // newly attached list are handled as a Reset, so their nodes are selected and
                // subscribed. Setting the same collection again does nothing, so handlers are
                // never attached twice.
                if(surfaceTable.ItemsSource != value)
                {
                    if(surfaceTable.ItemsSource != null)
                    {
                        var inputCollection = surfaceTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
                        inputCollection.ListItemChanged -= on_list_item_changed;
                        (surfaceTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>).CollectionChanged -= on_list_collection_changed;
                    }

                    surfaceTable.ItemsSource = value;

                    if (surfaceTable.ItemsSource != null)
                    {
                        var inputCollection = surfaceTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
                        inputCollection.ListItemChanged += on_list_item_changed;
                        (surfaceTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>).CollectionChanged += on_list_collection_changed;
                        on_list_collection_changed(inputCollection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    }
                }
            }
        }

        /// <summary>
        /// Button handler that adds the next unused surface from AllSurfaceList to the surface
        /// table.
        /// </summary>
        public void addSurfaceHandler(object sender, RoutedEventArgs args)
        {
            add_new_geometry_node(AllSurfaceList, surfaceTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>);
        }

        public void deleteSurfaceHandler(object sender, RoutedEventArgs args)
        {
            remove_node_from_list(surfaceTable);
        }

        /// <summary>
        /// Plane counterpart of AllSurfaceList, used by addPlaneHandler and by the plane fallback
        /// in SetupCommand.
        /// </summary>
        public static DependencyProperty AllPlaneListProperty =
            DependencyProperty.Register("AllPlaneList", typeof(ObservableCollection<GeometryNode>), typeof(SectionWindow));

        public ObservableCollection<GeometryNode> AllPlaneList
        {
            get { return (ObservableCollection<GeometryNode>)GetValue(AllPlaneListProperty); }
            set { SetValue(AllPlaneListProperty, value); }
        }

        public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> PlaneList
        {
            get
            {
                return planeTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
            }
            set
            {
                // Same detach, swap, attach and Reset sequence as SurfaceList, applied to
                // planeTable.
                if (planeTable.ItemsSource != value)
                {
                    if (planeTable.ItemsSource != null)
                    {
                        var inputCollection = planeTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
                        inputCollection.ListItemChanged -= on_list_item_changed;
                        (planeTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>).CollectionChanged -= on_list_collection_changed;
                    }

                    planeTable.ItemsSource = value;

                    if (planeTable.ItemsSource != null)
                    {
                        var inputCollection = planeTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>;
                        inputCollection.ListItemChanged += on_list_item_changed;
                        (planeTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>).CollectionChanged += on_list_collection_changed;
                        on_list_collection_changed(inputCollection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    }
                }
            }
        }

        /// <summary>
        /// Adds the next unused node from AllPlaneList to the plane table; deletePlaneHandler below
        /// removes rows with the same non-empty guard.
        /// </summary>
        public void addPlaneHandler(object sender, RoutedEventArgs args)
        {
            add_new_geometry_node(AllPlaneList, planeTable.ItemsSource as ObservableIndexedItemCollection<ObservableIndexedGeometryNode>);
        }

        public void deletePlaneHandler(object sender, RoutedEventArgs args)
        {
            remove_node_from_list(planeTable);
        }

        /// <summary>
        /// Seeds both tables from a selection and binds them. A node goes to the surfaces only if
        /// its Role is not CAD3DGraph.CONSTRUCTION_ROLE, Geometer.IsVolume holds for its
        /// CleanEntity, and Geometer.IsOpenSurfacePlanar does not; every other node becomes a plane
        /// row. Example: a selected volume V and a planar sheet P give surfaces [V] and planes [P].
        /// An empty selection gives each list the first node of its pool, if the pool has any.
        /// </summary>
        public void SetupCommand(List<GeometryNode> sel)
        {
            var parsed = new List<ObservableIndexedGeometryNode>();

            // Rows are added before SurfaceList is set, so the collection handler does not see
            // them. Their nodes are marked selected and subscribed after the assignment below.
            if(selSurfaceList != null && AllSurfaceList != null)
            {
                // sel is classified only when AllSurfaceList is set; otherwise parsed stays empty
                // and the plane list gets only its fallback.
                foreach(var node in sel)
                {
                    var new_item = new ObservableIndexedGeometryNode();
                    new_item.Node = node;

                    // rel_plane is needed only to satisfy the out parameter and is not used
                    // afterwards.
                    devDept.Geometry.Plane rel_plane;
                    if(node.Role != CAD3DGraph.CONSTRUCTION_ROLE && Geometer.IsVolume(node.CleanEntity) && !Geometer.IsOpenSurfacePlanar(node.CleanEntity, out rel_plane))
                    {
                        selSurfaceList.Add(new_item);
                    }
                    else
                    {
                        parsed.Add(new_item);
                    }
                }

                // Ensures one surface row whenever the pool has any, which matches the one-row
                // floor kept by remove_node_from_list.
                if(selSurfaceList.Count == 0 && AllSurfaceList.Count > 0)
                {
                    var new_item = new ObservableIndexedGeometryNode();
                    new_item.Node = AllSurfaceList[0];

                    selSurfaceList.Add(new_item);
                }
            }

            // Binding here runs the Reset pass, which selects and subscribes the rows added above.
            SurfaceList = selSurfaceList;

            if (selPlaneList != null && AllPlaneList != null)
            {
                // These rows go in before PlaneList is bound, so the Reset pass at the assignment
                // below selects them.
                parsed.ForEach(s => selPlaneList.Add(s));

                if (selPlaneList.Count == 0 && AllPlaneList.Count > 0)
                {
                    var new_item = new ObservableIndexedGeometryNode();
                    new_item.Node = AllPlaneList[0];
                    selPlaneList.Add(new_item);
                }
            }

            PlaneList = selPlaneList;
        }

        /// <summary>
        /// Detaches the collection-level handlers from both bound lists so later edits raise no
        /// DataChanged. Per-row Node subscriptions and IsSelected states are left as they are.
        /// </summary>
        public void ExitCommand()
        {
            if(SurfaceList != null)
            {
                SurfaceList.ListItemChanged -= on_list_item_changed;
                SurfaceList.CollectionChanged -= on_list_collection_changed;
            }
                
            if(PlaneList != null)
            {
                PlaneList.ListItemChanged -= on_list_item_changed;
                PlaneList.CollectionChanged -= on_list_collection_changed;
            }
        }
    }
}
