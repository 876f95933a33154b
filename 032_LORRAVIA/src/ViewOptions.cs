/*
 * Drives the view-options pane for the current geometry selection. ViewOptionsUserControl watches
 * two dependency properties, the active node list and the project view context. When the list is
 * replaced or edited, or the context reports changed view options, it rebuilds the selected node
 * views and their generic view options and wraps them in a new ViewOptionsHelper that becomes its
 * Content. A component's selection change edits the option list in place instead.
 * ViewOptionsDataTemplateSelector picks a DataTemplate for the helper from the kind of the first
 * node view, or uses a shared annotation template when several annotation views are selected.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System;
using System.Drawing;
using System.Collections.Generic;
using Dallatix;
using Colour = System.Windows.Media.Color;
using Point = System.Drawing.Point;
using Brushes = System.Windows.Media.Brushes;
using Eyeshot3DView;
using devDept.Graphics;
using System.Collections.Specialized;
using devDept.Eyeshot.Entities;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Template selector for View Options styles in group mode.
    /// </summary>
    public class ViewOptionsDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Annotation style for the ViewOptionsUserControl 
        /// </summary>
        public DataTemplate AnnotationArrowTemplate { get; set; }
        public DataTemplate AnnotationDimAngleTemplate { get; set; }
        public DataTemplate AnnotationDimLengthTemplate { get; set; }
        public DataTemplate AnnotationDimSmartTemplate { get; set; }
        public DataTemplate AnnotationAxesTemplate { get; set; }
        public DataTemplate AnnotationLabelTemplate { get; set; }
        public DataTemplate AnnotationTextBoxTemplate { get; set; }
        public DataTemplate AnnotationGeneralTemplate { get; set; }

        /// <summary>
        /// Boundary Applied Nodes (Loads and Boundary Conditions) style for the ViewOptionsUserControl
        /// </summary>
        public DataTemplate BoundaryAppliedNodeTemplate { get; set; }
        /// <summary>
        /// ClosedEdge Node (Loads and Boundary Conditions) style for the ViewOptionsUserControl
        /// </summary>
        public DataTemplate ClosedEdgeNodeTemplate { get; set; }
        /// <summary>
        /// Rock Bolt (Support) style for the ViewOptionsUserControl 
        /// </summary>
        public DataTemplate BoltPatternTemplate { get; set; }
        /// <summary>
        /// Borehole style for ViewOptionsUserControl
        /// </summary>       
        public DataTemplate BoreholeTemplate { get; set; }
        /// <summary>
        /// PWP Point set style for ViewOptionsUserControl 
        /// </summary>

        public DataTemplate PWPPointSetTemplate { get; set; }
        /// <summary>
        /// Default (Geometry) style for ViewOptionsUserControl 
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate DiscreteFunctionPointSetTemplate { get; set; }

        public DataTemplate BlockModelTemplate { get; set; }
        
        /// <summary>
        /// Empty style
        /// </summary>
        public DataTemplate EmptyTemplate { get; set; }

        /// <summary>
        /// Geometry style for ViewOptionsUserControl 
        /// </summary>   
        public DataTemplate DefaultGeometryTemplate { get; set; }
        /// <summary>
        /// Static, so each construction of a selector reloads and overwrites it, and code can read
        /// it without holding a selector instance once one has been built.
        /// </summary>
        public static DataTemplate ExternalBlockModelProjectionDisplayTemplate
        { get; private set; }

        public ViewOptionsDataTemplateSelector()
        {
            // Each selector instance loads its own dictionary from the ScientificComputing
            // assembly's XAML. The properties below are looked up by key, and 'as' leaves a
            // property null when the entry is not a DataTemplate.
            var viewOptionsTemplates = new ResourceDictionary();
            viewOptionsTemplates.Source =
             new Uri("pack://application:,,,/ScientificComputing;component/View/ViewOptionsDataTemplates.xaml",
             UriKind.RelativeOrAbsolute);

            AnnotationArrowTemplate = viewOptionsTemplates["ViewOptionsAnnotationArrowTemplate"] as DataTemplate;
            AnnotationDimAngleTemplate = viewOptionsTemplates["ViewOptionsAnnotationDimAngleTemplate"] as DataTemplate;
            AnnotationDimLengthTemplate = viewOptionsTemplates["ViewOptionsAnnotationDimLengthTemplate"] as DataTemplate;
            AnnotationDimSmartTemplate = viewOptionsTemplates["ViewOptionsAnnotationDimSmartTemplate"] as DataTemplate;
            AnnotationAxesTemplate = viewOptionsTemplates["ViewOptionsAnnotationAxesTemplate"] as DataTemplate;
            AnnotationLabelTemplate = viewOptionsTemplates["ViewOptionsAnnotationLabelTemplate"] as DataTemplate;
            AnnotationTextBoxTemplate = viewOptionsTemplates["ViewOptionsAnnotationTextBoxTemplate"] as DataTemplate;
            AnnotationGeneralTemplate = viewOptionsTemplates["ViewOptionsAnnotationGeneralTemplate"] as DataTemplate;
            // Reads the same key as BoundaryAppliedNodeTemplate below, so both properties hold the
            // template stored under that key.
            ClosedEdgeNodeTemplate = viewOptionsTemplates["ViewOptionsBoundaryAppliedNodeTemplate"] as DataTemplate;
            PWPPointSetTemplate = viewOptionsTemplates["ViewOptionsPWPPointSet"] as DataTemplate;
            BoltPatternTemplate = viewOptionsTemplates["ViewOptionsBoltPatternTemplate"] as DataTemplate;
            BoundaryAppliedNodeTemplate = viewOptionsTemplates["ViewOptionsBoundaryAppliedNodeTemplate"] as DataTemplate;
            BoreholeTemplate = viewOptionsTemplates["ViewOptionsBoreholeTemplate"] as DataTemplate;
            DefaultTemplate = viewOptionsTemplates["ViewOptionsDefaultTemplate"] as DataTemplate;
            EmptyTemplate = viewOptionsTemplates["ViewOptionsEmptyTemplate"] as DataTemplate;
            DiscreteFunctionPointSetTemplate = viewOptionsTemplates["ViewOptionsDiscreteFunctionPointSet"] as DataTemplate;
            BlockModelTemplate = viewOptionsTemplates["ViewOptionsBlockModelTemplate"] as DataTemplate;
            DefaultGeometryTemplate = viewOptionsTemplates["DefaultGeometryTemplate"] as DataTemplate;
            ExternalBlockModelProjectionDisplayTemplate = viewOptionsTemplates["ViewOptionsExternalBlockModelProjectionDisplayTemplate"] as DataTemplate;
        }

        /// <summary>
        /// Chooses by the selection held in a ViewOptionsHelper; any other item, or a helper with
        /// no node list, gets the empty template. A multi-selection made only of annotation views
        /// gets the general annotation template; otherwise only the first node view decides. For
        /// example, selecting a LoadNodeView then a BoltNodeView returns
        /// BoundaryAppliedNodeTemplate. An annotation followed by a load view returns
        /// AnnotationGeneralTemplate because the first item is an annotation.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return EmptyTemplate;
            }

            ObservableCollection<GeometryNodeView> nodes = null;
            // nodes stays null for any item that is not a ViewOptionsHelper, which sends it to the
            // empty template below.
            if (item is ViewOptionsHelper)
            {
                nodes = (item as ViewOptionsHelper).node_views;
            }

            if (nodes == null)
            {
                return EmptyTemplate;
            }

            var isAllTypesSame = true;
            var isAllAnnotation = true;
            Type type = null;
            // Single selections skip this scan, since the first-node checks below already give
            // them the same answer.
            if (nodes.Count > 1)
            {
                // Check all elements are annotation types 
                foreach (var node in nodes)
                {
                    // The first node's type becomes the reference that later nodes are compared
                    // against.
                    if (type == null)
                        type = node.GetType();

                    // &= keeps the flag true only while every node seen so far is an annotation
                    // view.
                    isAllAnnotation &= node is AnnotationNodeView;

                    isAllTypesSame &= (node.GetType() == type);
                }

                if (isAllAnnotation)
                {
                    return AnnotationGeneralTemplate;
                }
            }

            // The helper is no longer needed past this point, so item is reused to hold the first
            // node view.
            item = nodes[0];
            if (item is AnnotationNodeView)
            {
                return AnnotationGeneralTemplate;
            }
            else if (item.ToString() == "LoadNodeView")
            {
                // Matching is on the text returned by the node view's ToString, not on its type,
                // so a view whose ToString output differs falls through to DefaultTemplate.
                return BoundaryAppliedNodeTemplate;
            }
            else if (item.ToString() == "BoltNodeView")
            {
                return BoltPatternTemplate;
            }
            else if (item.ToString() == "BoreholeNodeView")
            {
                return BoreholeTemplate;
            }
            else if (item.ToString() == "PWPPointSetNodeView")
            {
                return PWPPointSetTemplate;
            }
            else if (item.ToString() == "DiscreteFunctionPointSetView")
            {
                return DiscreteFunctionPointSetTemplate;
            }

            // Any other first node view, including plain geometry views, uses the default
            // template.
            return DefaultTemplate;
        }
    }

    /// <summary>
    /// This class houses all node views and generic view options that are going to be
    /// used by ViewOptions pane. ViewOptions pane can either show one node view at a
    /// time or multiple node views at a time. Note that this class is only used for
    /// housing, not for providing selection template. ViewOptionsDataTemplateSelector
    /// takes care of that.
    /// </summary>
    public class ViewOptionsHelper
    {
        /// <summary>
        /// Both lists start null; ViewOptionsUserControl assigns them after construction.
        /// </summary>
        public ViewOptionsHelper()
        {
            node_views = null;
            generic_view_options = null;
        }

        /// <summary>
        /// Same collection instance as the user control's node_views at the time of the rebuild
        /// that created this helper.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        // list of geometry nodes that are currently selected in UI
        public ObservableCollection<GeometryNodeView> node_views { get; set; }

        /// <summary>
        /// Returns the first selected node view, or null when the list is null or empty; both
        /// texture properties below read only this node.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public GeometryNodeView initial_node_view
        {
            get
            {
                GeometryNodeView initial_node_view = null;
                if (node_views != null && node_views.Any())
                {
                    initial_node_view = node_views[0];
                }
                return initial_node_view;
            }
        }

        /// <summary>
        /// Shared by reference with the user control, so component selection changes applied there
        /// appear here without a new helper.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        // list of generic view options that are corresponding to the geometry nodes selected in UI
        public ObservableCollection<ViewOptionsBase> generic_view_options { get; set; }

        /// <summary>
        /// Null when there are no generic options; otherwise the first entry, which may come from a
        /// node view or from one of its selected components.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ViewOptionsBase initial_generic_view_options
        {
            get
            {
                if (generic_view_options != null && generic_view_options.Any())
                    return generic_view_options[0];

                return null;
            }
        }

        /// <summary>
        /// True only when the first node view's geometry node has at least one texture recorded for
        /// the current stage of that view's stage context.
        /// </summary>
        public bool areTexturesApplied
        {
            get
            {
                bool textureCheck = false;
                if (initial_node_view != null)
                {
                    GeometryNodeView initial_node_views = initial_node_view;
                    if (initial_node_views != null)
                    {
                        GeometryNode geometryNode = initial_node_views.GeometryNode;
                        // The ?. after geometryNode also skips the indexer, so a view without a
                        // geometry node yields null textures instead of throwing.
                        List<TextureInfo> textures = geometryNode?.AppliedImageTextures[initial_node_views.StageContext.CurrentStage];

                        // When textures is null, textures?.Count is null, and comparing null with
                        // > 0 gives false, so missing textures read as false.
                        textureCheck = textures?.Count > 0;
                    }
                }
                return textureCheck;
            }
        }

        /// <summary>
        /// Reads the TexturesOperationAllowed flag of the first node view only, and is false when
        /// nothing is selected.
        /// </summary>
        public bool areTextureOperationAllowed
        {
            get
            {
                bool textureOperationCheck = false;
                if (initial_node_view != null)
                {
                    GeometryNodeView initial_node_views = initial_node_view;
                    if (initial_node_views != null)
                    {
                        textureOperationCheck = initial_node_views.TexturesOperationAllowed;
                    }
                }
                return textureOperationCheck;
            }
        }
    }

    /// <summary>
    /// UserControl at the bottom left of the window.
    /// 
    /// Note:
    /// This class is referred as Node view in the code.
    /// However it is **NOT** the same things as NodeView class which represents 3D geometry.
    /// </summary>
    public class ViewOptionsUserControl : UserControl
    {
        /// <summary>
        /// Helper most recently assigned as Content; a new instance replaces it on every rebuild
        /// that finds node views.
        /// </summary>
        public ViewOptionsHelper voh;
        /// <summary>
        /// Recreated from scratch by each updateControlWithProperties call and handed to the new
        /// helper by reference.
        /// </summary>
        public ObservableCollection<GeometryNodeView> node_views;
        /// <summary>
        /// Shared by reference with the current helper, so the component selection handler's
        /// in-place adds and removes show through the helper without a rebuild.
        /// </summary>
        public ObservableCollection<ViewOptionsBase> generic_view_options;

        /// <summary>
        /// This records all geometry nodes we are observing.
        /// Currently the only reason why we are keeping track of them is to clean up
        /// event handlers when a new NodeList is being set. In those scenarios, we
        /// need to remove event handlers from old node list, and only from those 
        /// nodes. Because sometimes a geometry nodes has already been disposed when
        /// its being removed, it being one of the oldNodes is the only way we could
        /// know which nodes we were listening to.
        /// </summary>
        private HashSet<CAD3DNode> _observedNodes = new HashSet<CAD3DNode>();

        /// <summary>
        /// Starts with an empty helper that is not displayed; Content is set only once a rebuild
        /// finds node views.
        /// </summary>
        public ViewOptionsUserControl()
        {
            voh = new ViewOptionsHelper();
        }

        /// <summary>
        /// The list of currently active nodes.
        /// </summary>
        public ReadOnlyObservableCollection<CAD3DNode> ActiveNodeList
        {
            get
            {
                return this.GetValue(ActiveNodeListProperty) as ReadOnlyObservableCollection<CAD3DNode>;
            }
            set
            {
                this.SetValue(ActiveNodeListProperty, value);
            }
        }
        /// <summary>
        /// Assigning the property, including replacing one collection with another, runs
        /// OnActiveNodeListChanged.
        /// </summary>
        public static readonly DependencyProperty ActiveNodeListProperty = DependencyProperty.Register
            (
            "ActiveNodeList",
            typeof(ReadOnlyObservableCollection<CAD3DNode>),
            typeof(ViewOptionsUserControl),
            new FrameworkPropertyMetadata(OnActiveNodeListChanged)
            );
        /// <summary>
        /// Moves every subscription from the old list to the new one, then rebuilds the pane. Old
        /// listeners are removed before new ones are added, so a node present in both lists ends
        /// with a single subscription rather than two. Listener changes need a project view
        /// context; with none set, only the collection-changed subscription moves.
        /// </summary>
        private static void OnActiveNodeListChanged
            (DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // regardless of invoked by group or single mode, the NodeList changed
            // will always trigger an update to ViewOptionsUserControl.
            var v = dependencyObject as ViewOptionsUserControl;
            // May be null before the context property has been set, in which case both listener
            // helpers do nothing.
            var CADContext = v.ActiveProjectViewContext;

            if (args.OldValue != null)
            {
                v.removeNodeViewPropertyChangedListeners(
                    CADContext, 
                    args.OldValue as IEnumerable<CAD3DNode>
                    );

                (args.OldValue as INotifyCollectionChanged).CollectionChanged
                    -= v.HandleNodeListCollectionChanged;
            }

            if (args.NewValue != null)
            {
                (args.NewValue as INotifyCollectionChanged).CollectionChanged
                    += v.HandleNodeListCollectionChanged;

                v.addNodeViewPropertyChangedListeners(
                    CADContext,
                    args.NewValue as IEnumerable<CAD3DNode>
                    );
            }

            // Rebuilds even when the new list is null, so clearing the list also clears the pane.
            v.updateControlWithProperties();
        }
        /// <summary>
        /// Keeps listeners and _observedNodes in step with in-place edits of the active list, then
        /// rebuilds. Removed nodes come from OldItems, or from the nodes recorded in _observedNodes
        /// for a Reset, which carries no item lists. Added nodes come from NewItems, or from the
        /// whole collection after a Reset. A Replace supplies both lists and is handled as a
        /// removal followed by an addition.
        /// </summary>
        public void HandleNodeListCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            IEnumerable<CAD3DNode> removedGeometryNodes = null;

            if (args.OldItems != null)
            {
                removedGeometryNodes = args.OldItems.OfType<CAD3DNode>();
                _observedNodes.RemoveRange(removedGeometryNodes);
            }
            else if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                // Copied to a list before Clear, because the removal below enumerates it
                // afterwards and would otherwise see an empty set.
                removedGeometryNodes = _observedNodes.ToList();
                _observedNodes.Clear();
            }

            removeNodeViewPropertyChangedListeners(
                ActiveProjectViewContext, 
                removedGeometryNodes);

            IEnumerable<CAD3DNode> addedGeometryNodes = null;

            if (args.NewItems != null)
            {
                addedGeometryNodes = args.NewItems.OfType<CAD3DNode>();
            }
            else if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                // Snapshot of the list as it stands after the reset; sender is the collection that
                // raised the event.
                addedGeometryNodes = (sender as IEnumerable<CAD3DNode>).ToList();
            }
            _observedNodes.AddRange(addedGeometryNodes);

            addNodeViewPropertyChangedListeners(
                ActiveProjectViewContext,
                addedGeometryNodes);

            updateControlWithProperties();
        }

        /// <summary>
        /// Builds new collections on every call rather than clearing the old ones, so the helper
        /// currently shown keeps its own lists until it is replaced. With no matching node views,
        /// Content stays null and the pane is empty. Otherwise a new helper becomes Content, so any
        /// template selector in use is asked again.
        /// </summary>
        public virtual void updateControlWithProperties()
        {
            node_views = new ObservableCollection<GeometryNodeView>();
            generic_view_options = new ObservableCollection<ViewOptionsBase>();

            updateCollectionsWithNodes();

            Content = null;
            if (node_views != null && node_views.Any())
            {
                voh = new ViewOptionsHelper();
                voh.node_views = node_views;
                voh.generic_view_options = generic_view_options;
                Content = voh;
            }
        }
        /// <summary>
        /// Only GeometryNode entries that have a view in the context's GeometryToViewedGeometry map
        /// take part. Each view adds itself to node_views, then its own generic options when it
        /// provides non-null ones, then the non-null options of each selected component. For
        /// example, one provider view with three provider components, two of them selected, gives
        /// one node view and three option entries, so the two collections are not index-aligned.
        /// </summary>
        private void updateCollectionsWithNodes()
        {
            if (ActiveProjectViewContext != null && ActiveNodeList != null && ActiveNodeList.Count > 0)
            {
                foreach (CAD3DNode node in ActiveNodeList)
                {
                    if (node is GeometryNode &&
                        ActiveProjectViewContext.GeometryToViewedGeometry.ContainsKey(node as GeometryNode))
                    {
                        var node_view = ActiveProjectViewContext.GeometryToViewedGeometry[node as GeometryNode];
                        node_views.Add(node_view);

                        var provider_host = node_view as IGenericViewOptionsProvider;
                        if (provider_host != null && provider_host.ViewOptionsAsBase != null)
                        {
                            generic_view_options.Add(provider_host.ViewOptionsAsBase);
                        }

                        if (node_view.ViewedGeometryList != null)
                        {
                            foreach (var component in node_view.ViewedGeometryList)
                            {
                                var component_provider_host = component as IGenericViewOptionsProvider;
                                if (component_provider_host != null
                                    && component_provider_host.ViewOptionsAsBase != null
                                    && component.IsSelected)
                                {
                                    generic_view_options.Add(component_provider_host.ViewOptionsAsBase);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing here; derived controls can override it to react to property changes on node
        /// views that implement IGenericViewOptionsProvider.
        /// </summary>
        public virtual void OnCurrentViewNodeListViewPropertyChanged(
            object sender,
            PropertyChangedExtendedEventArgs args)
        {

        }
        /// <summary>
        /// Reacts only to IsSelected and edits generic_view_options in place instead of rebuilding:
        /// selecting a component appends its options and deselecting removes them.
        /// ObservableCollection.Remove drops only the first equal entry and does nothing if the
        /// options are absent.
        /// </summary>
        public virtual void OnCurrentViewNodeListComponentViewPropertyChanged(
            object sender,
            PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "IsSelected")
            {
                var caller = sender as GeometryComponentViewModel;
                if (caller.IsSelected)
                {
                    this.generic_view_options.Add((caller as IGenericViewOptionsProvider).ViewOptionsAsBase);
                }
                else
                {
                    this.generic_view_options.Remove((caller as IGenericViewOptionsProvider).ViewOptionsAsBase);
                }
            }
        }
        /// <summary>
        /// Detaches the handlers that addNodeViewPropertyChangedListeners attaches, using the same
        /// filters: nodes that are not GeometryNode, or that have no view in the given context's
        /// map, are skipped. A null context or list makes the call a no-op.
        /// </summary>
        private void removeNodeViewPropertyChangedListeners(
            CADProjectViewContext CADContext,
            IEnumerable<CAD3DNode> oldNodeList)
        {
            if (CADContext != null && oldNodeList != null)
            {
                foreach (CAD3DNode node in oldNodeList)
                {
                    GeometryNode geometryNode = node as GeometryNode;
                    
                    GeometryNodeView view;
                    if (
                        geometryNode != null &&
                        CADContext.GeometryToViewedGeometry.TryGetValue(
                        geometryNode,
                        out view))
                    {
                        if (view.ViewedGeometryList != null)
                        {
                            foreach (var component in view.ViewedGeometryList)
                            {
                                if (component is IGenericViewOptionsProvider)
                                {
                                    component.PropertyChangedExtended -= OnCurrentViewNodeListComponentViewPropertyChanged;
                                }
                            }
                        }

                        if (view is IGenericViewOptionsProvider)
                        {
                            view.PropertyChangedExtended -= OnCurrentViewNodeListViewPropertyChanged;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Subscribes to PropertyChangedExtended on each node view that implements
        /// IGenericViewOptionsProvider and on each such component in its ViewedGeometryList. Nodes
        /// outside the context's view map get nothing, and a null context or list makes the call a
        /// no-op.
        /// </summary>
        private void addNodeViewPropertyChangedListeners(
            CADProjectViewContext CADContext,
            IEnumerable<CAD3DNode> newNodeList)
        {
            if (CADContext != null && newNodeList != null)
            {
                foreach (CAD3DNode node in newNodeList)
                {
                    GeometryNode geometryNode = node as GeometryNode;

                    GeometryNodeView view;
                    if (
                        geometryNode != null &&
                        CADContext.GeometryToViewedGeometry.TryGetValue(
                        geometryNode,
                        out view))
                    {
                        if (view is IGenericViewOptionsProvider)
                        {
                            view.PropertyChangedExtended += OnCurrentViewNodeListViewPropertyChanged;
                        }

                        if (view.ViewedGeometryList != null)
                        {
                            foreach (var component in view.ViewedGeometryList)
                            {
                                if (component is IGenericViewOptionsProvider)
                                {
                                    component.PropertyChangedExtended += OnCurrentViewNodeListComponentViewPropertyChanged;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The project view context whose nodes are shown.
        /// </summary> 
        public CADProjectViewContext ActiveProjectViewContext
        {
            get
            {
                return this.GetValue(ActiveProjectViewContextProperty) as CADProjectViewContext;
            }
            set
            {
                this.SetValue(ActiveProjectViewContextProperty, value);
            }
        }
        /// <summary>
        /// Assigning the context runs OnActiveProjectViewContextChanged.
        /// </summary>
        public static readonly DependencyProperty ActiveProjectViewContextProperty = DependencyProperty.Register
            (
            "ActiveProjectViewContext",
            typeof(CADProjectViewContext),
            typeof(ViewOptionsUserControl),
            new FrameworkPropertyMetadata(OnActiveProjectViewContextChanged)
            );
        /// <summary>
        /// Moves the ViewOptionsChanged subscription from the old context to the new one and
        /// re-hooks node listeners for the active node list of each context's geometry display
        /// control. It does not rebuild the pane itself; the next ViewOptionsChanged event or
        /// node-list change does that.
        /// </summary>
        private static void OnActiveProjectViewContextChanged
            (DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var v = dependencyObject as ViewOptionsUserControl;

            var oldCADContext = args.OldValue as CADProjectViewContext;
            if (oldCADContext != null)
            {
                v.removeNodeViewPropertyChangedListeners(
                    v.ActiveProjectViewContext, 
                    oldCADContext.CADProject.GeomGraph.GeometryDisplayControl.ActiveNodeList
                    );

                oldCADContext.ViewOptionsChanged -= v.HandleViewOptionsChanged;
            }

            var newCADContext = args.NewValue as CADProjectViewContext;
            if (newCADContext != null)
            {
                newCADContext.ViewOptionsChanged += v.HandleViewOptionsChanged;

                v.addNodeViewPropertyChangedListeners(
                    v.ActiveProjectViewContext,
                    newCADContext.CADProject.GeomGraph.GeometryDisplayControl.ActiveNodeList
                    );
            }
        }

        /// <summary>
        /// Any view-options change reported by the context triggers a full rebuild, which replaces
        /// the lists edited in place by the component selection handler.
        /// </summary>
        public void HandleViewOptionsChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            updateControlWithProperties();
        }
    }
}
