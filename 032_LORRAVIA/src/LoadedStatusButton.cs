/*
 * Shows and toggles whether a geometry node is held in memory, as an icon button bound to a Node
 * dependency property. Changing Node moves the event subscriptions from the old node to the new
 * one and sets the icon at once; later property, geometry-list and implicit-load events refresh
 * it. Clicking flips the forced-load flag on the node, and also on every selected geometry node
 * when this node is selected. It then asks the node's graph to fetch nodes into memory.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Linq;
using LORRAVIA.UserInterface;
using System.Collections.Specialized;
using System.Diagnostics.Contracts;
using EntityOperators;

namespace LORRAVIA
{
    public class LoadedStatusButton : Button
    {
        public static readonly DependencyProperty NodeProperty = DependencyProperty.Register("Node", typeof(GeometryNode), typeof(LoadedStatusButton), new PropertyMetadata(OnNodeChanged));

        public GeometryNode Node
        {
            get { return GetValue(NodeProperty) as GeometryNode; }
            set { SetValue(NodeProperty, value); }
        }

        public static void OnNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            LoadedStatusButton button = d as LoadedStatusButton;
            if (button == null)
                return;

            // Setting the same node again keeps the existing subscriptions, so no handler is added
            // twice.
            if (args.NewValue == args.OldValue)
                return;

            button._unsubscribe_to_node(args.OldValue as GeometryNode);
            button._subscribe_to_node(args.NewValue as GeometryNode);
        }

        public LoadedStatusButton()
        {
        }

        /// <summary>
        /// The four icons are shared by all instances and are built once from pack URIs whose paths
        /// come from the theme's icon dictionary.
        /// </summary>
        static BitmapImage _loaded_icon = new BitmapImage(new Uri("pack://application:,,," + ThemeControl.DefaultModeIconDictionary["LoadedStatusButton_Loaded"], UriKind.Absolute));
        static BitmapImage _unloaded_icon = new BitmapImage(new Uri("pack://application:,,," + ThemeControl.DefaultModeIconDictionary["LoadedStatusButton_Unloaded"], UriKind.Absolute));
        static BitmapImage _caution_icon = new BitmapImage(new Uri("pack://application:,,," + ThemeControl.DefaultModeIconDictionary["LoadedStatusButton_Caution"], UriKind.Absolute));
        static BitmapImage _loading_icon = new BitmapImage(new Uri("pack://application:,,," + ThemeControl.DefaultModeIconDictionary["LoadedStatusButton_Loading"], UriKind.Absolute));

        protected override void OnClick()
        {
            base.OnClick();

            if (this.Node == null)
                return;

            var nodes = this.Node.GetEnumerable(); //the node chosen

            if (this.Node.IsSelected)
            {
                //if the node is selected, then select all the geometry that are selected in the tree
                nodes = nodes.Concat(this.Node.GeomGraph.Nodes.OfType<GeometryNode>().Where(gn => gn.IsSelected)).Distinct();
            }
            // The new value is the inverse of the clicked node's own flag and is applied to every
            // node in the set, so nodes with mixed flags all end up with the same value. Example:
            // if the clicked node is false and another selected node is true, both become true.
            bool val = !this.Node.ForceLoadIntoMemory;
            foreach (var gn in nodes)
            {
                gn.ForceLoadIntoMemory = val;
            }

            //Because the background thread cannot access the curves, we will release the data at the end of the threadedLoadNodeMemory
            //So, here we just need to trigger the laziness of data
            ChangeGateStore.Instance.Get("RS3.threaded-dynamic-loading");
            this.Node.GeomGraph.fetch_nodes_in_memory();
        }

        void _unsubscribe_to_node(GeometryNode node)
        {
            if (node == null)
                return;

            node.GeometryListChangedEvent -= Node_GeometryListChangedEvent;
            node.PropertyChanged -= _Node_PropertyChanged;
            node.IsImplicitlyLoadedChanged -= _is_implicitly_loaded_changed;
        }

        void _subscribe_to_node(GeometryNode node)
        {
            if (node == null)
                return;

            node.PropertyChanged += _Node_PropertyChanged;
            node.GeometryListChangedEvent += Node_GeometryListChangedEvent;
            node.IsImplicitlyLoadedChanged += _is_implicitly_loaded_changed;
            // The icon is refreshed from this.Node, which already holds the new node when
            // OnNodeChanged runs.
            _update_status_text(this.Node);
        }

        void _is_implicitly_loaded_changed(GeometryNode sender)
        {
            _update_status_text(sender);
        }

        void _Node_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ForceLoadIntoMemory")
                return;

            _update_status_text(this.Node);
        }



        void Node_GeometryListChangedEvent(object sender, NotifyCollectionChangedEventArgs args)
        {
            _update_status_text(this.Node);
        }

        void _update_status_text(GeometryNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            // Picks one of three icons. Loaded is shown when the node is loaded implicitly or by
            // force, or is a preview node. Caution is shown when it is not loaded that way but
            // still has a mesh or a clean entity. Unloaded is shown otherwise.
            if (node.IsImplicitlyLoaded || node.ForceLoadIntoMemory || node is PreviewGeometryNode)
            {
                this.Content = _loaded_icon;
            }
            else if (node.Sub?.Mesh != null || node.CleanEntity != null)
            {
                this.Content = _caution_icon;
            }
            else
            {
                this.Content = _unloaded_icon;
            }
        }
    }
}
