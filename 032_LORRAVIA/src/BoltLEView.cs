/*
 * Draws a bolt geometry node in the Eyeshot viewport and keeps that drawing in step with its node,
 * its applied property, the graph and the project context. BoltNodeView subscribes to their change
 * events in its constructor and removes those subscriptions in detach. Every handler passes into
 * updateBoltView, which, for a fixed set of property names, removes the tracked entities from the
 * viewport, rebuilds the bolt line for the first start location and adds it back. A counter shared
 * by the suppressed-action handlers holds back updates between matching begin and end
 * notifications and does one rebuild at the end. BoltLEView adds named blocks and a point cloud of
 * bolt start points that can be rebuilt, loaded into the viewport and removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Serialization;
using System.Collections.Specialized;
using devDept.Eyeshot;
using System.Drawing.Imaging;
using System.Linq.Expressions;

namespace LORRAVIA
{
    public class BoltLEView : BoltNodeView
    {
        /// <summary>
        /// Created on the first reconstructBoltPatternBlocks call and refilled on later calls; its
        /// name is BoltPatternID, which its reference and the viewport's block collection also use
        /// to find it.
        /// </summary>
        protected Block _boltPatternBlock;
        protected BlockReference _boltPatternBlockReference;
        public string BoltPatternID { get; private set; }
        protected Block _simpleBoltPatternBlock;
        protected BlockReference _simpleBoltPatternBlockReference;
        public string SimpleBoltPatternID { get; private set; } 
        /// <summary>
        /// Point cloud of bolt start points; it is created once and then updated in place, so the
        /// same entity object stays in the viewport and in the tracked list.
        /// </summary>
        protected PointCloud pfc;
        /// <summary>
        /// Each key is the entity list of one bolt; the first point of the value is that bolt's
        /// start, which the point cloud uses.
        /// </summary>
        protected Dictionary<List<Entity>, Tuple<Point3D, Point3D>> _boltInfo = new Dictionary<List<Entity>, Tuple<Point3D, Point3D>>();
        /// <summary>
        /// One entity per bolt for simple patterns; the code here reads only the keys.
        /// </summary>
        protected Dictionary<Entity, Tuple<Point3D, Point3D>> _simpleBoltInfo = new Dictionary<Entity, Tuple<Point3D, Point3D>>();

        public BoltLEView(GeometryNode selected_geometry, CADProjectViewContext context)
            : base(selected_geometry, context, context.CAD3DProject.GeomGraph)
        {
           
        }
        /// <summary>
        /// Hook for subclasses to fill bolt_partitions for one bolt; here it leaves the list
        /// unchanged.
        /// </summary>
        protected virtual void construct_bolt_partitions(BoltData appliedBoltProperty, Point3D start_pt,
            devDept.Geometry.Vector3D orientation, ref List<Entity> bolt_partitions)
        {
           
        }
        /// <summary>
        /// Rebuilds both pattern blocks from _boltInfo and _simpleBoltInfo, then rebuilds the point
        /// cloud. It adds nothing to the viewport; loadBlocksToViewportLayout does that and skips
        /// any block whose ID is already present, so refilling an already loaded block reuses the
        /// same Block object.
        /// </summary>
        protected void reconstructBoltPatternBlocks()
        {
            if (_boltPatternBlock == null)
            {
                // The GUID makes the block name unique to this view, so several bolt views can
                // load blocks into one viewport without name clashes; the ID is kept for all later
                // calls.
                BoltPatternID = "bolt_pattern_" + Guid.NewGuid().ToString();
                _boltPatternBlock = new Block(BoltPatternID);
                // A scale of 1 leaves the block's entities where they are; the reference points at
                // the block only by name.
                _boltPatternBlockReference = new BlockReference(new Transformation(1), BoltPatternID);
            }
            else
            {
                // Reusing the block keeps its name and reference valid; clearing it first stops
                // each entity from being added a second time.
                _boltPatternBlock.Entities.Clear();
            }
            foreach (var bi in _boltInfo)
            {
                foreach (Entity e in bi.Key)
                {
                    // Every entity takes the current property's colour and points back to this
                    // view through EntityData, so a picked entity can be traced to its view.
                    System.Drawing.Color c = ColourManagement.ConvertColour(_currentProperty.Colour);
                    e.Color = c;
                    e.EntityData = this;
                    _boltPatternBlock.Entities.Add(e);
                }
            }


            if (_simpleBoltPatternBlock == null)
            {
                SimpleBoltPatternID = "bolt_simple_pattern_" + Guid.NewGuid().ToString();
                _simpleBoltPatternBlock = new Block(SimpleBoltPatternID);
                _simpleBoltPatternBlockReference = new BlockReference(new Transformation(1),SimpleBoltPatternID);
            }
            else
            {
                _simpleBoltPatternBlock.Entities.Clear();
            }
            foreach (Entity e in _simpleBoltInfo.Keys)
            {
                var c = ColourManagement.ConvertColour(_currentProperty.Colour);
                e.Color = c;
                e.EntityData = this;
                _simpleBoltPatternBlock.Entities.Add(e);
            }
            // Runs after the blocks are refilled, so the point cloud matches the current
            // _boltInfo.
            RebuildBoltPointCloud();
        }
        
        /// <summary>
        /// Undoes loadBlocksToViewportLayout by removing both blocks by ID and the point cloud,
        /// then clearing the tracked list. A null ID means that block was never built, so the check
        /// skips it.
        /// </summary>
        protected void remove_pattern_from_viewport()
        {
            if (CADContext.ViewportLayout == null) return;

            if (BoltPatternID!=null && CADContext.ViewportLayout.Blocks.Contains(BoltPatternID))
            {
                CADContext.ViewportLayout.Blocks.Remove(BoltPatternID);
            }

            if (SimpleBoltPatternID != null && CADContext.ViewportLayout.Blocks.Contains(SimpleBoltPatternID))
            {
                CADContext.ViewportLayout.Blocks.Remove(SimpleBoltPatternID);
            }

            if (pfc != null && CADContext.ViewportLayout.Entities.Contains(pfc))
            {
                CADContext.ViewportLayout.Entities.Remove(pfc);
            }

            clearViewedGeometryList();
        }

        /// <summary>
        /// Adds a built block only when its ID is not yet in the viewport, so repeated calls never
        /// add a block twice. Each block that is added also puts its reference and the point cloud
        /// into the tracked list.
        /// </summary>
        protected void loadBlocksToViewportLayout()
        {
            if (CADContext == null || CADContext.ViewportLayout == null) return;
            var blockCollection = CADContext.ViewportLayout.Blocks;

            if (_boltPatternBlock != null && !blockCollection.Contains(BoltPatternID))
            {
                // The collection is looked up by name, so the block's name is set to the ID before
                // the block is added.
                _boltPatternBlock.Name = BoltPatternID;
                blockCollection.Add(_boltPatternBlock);
                addInViewedGeometryList(_boltPatternBlockReference);
                // Rebuilding here makes sure the point cloud exists before it is tracked and that
                // it reflects the bolts at load time.
                RebuildBoltPointCloud();
                addInViewedGeometryList(pfc);
            }

            if (_simpleBoltPatternBlock != null && !blockCollection.Contains(SimpleBoltPatternID))
            {
                _simpleBoltPatternBlock.Name = SimpleBoltPatternID;
                blockCollection.Add(_simpleBoltPatternBlock);
                addInViewedGeometryList(_simpleBoltPatternBlockReference);
                RebuildBoltPointCloud();
                addInViewedGeometryList(pfc);
            }
        }

        /// <summary>
        /// Collects the start point of each _boltInfo entry, so three bolts give three vertices;
        /// _simpleBoltInfo adds nothing. An empty _boltInfo gives a cloud with no vertices.
        /// </summary>
        protected void RebuildBoltPointCloud()
        {
            var vertices = new List<Point3D>();

            foreach (var bi in _boltInfo)
            {
                Point3D start = bi.Value.Item1;
                vertices.Add(start);
            }


            if (pfc == null)
            {
                pfc = new PointCloud(vertices);
            }
            else
            {
                // Replacing the vertex array keeps the existing entity, which may already be in
                // the viewport.
                pfc.Vertices = vertices.ToArray();
            }
            pfc.ColorMethod = colorMethodType.byEntity;
            pfc.LineWeightMethod = colorMethodType.byEntity;
            pfc.LineWeight = 4;
            // Regen rebuilds the entity's graphics data after the change to its vertices and
            // style.
            pfc.Regen(0);
        }
    }

    public partial class BoltNodeView : BoundaryApplicationGeometryNodeView, IGenericViewOptionsProvider
    {
        /// <summary>
        /// Depth of nested suppressed actions from the graph; updateBoltView does nothing while it
        /// is above zero. For example, two begin notifications raise it to 2, the first end lowers
        /// it to 1 with no update, and the second end brings it to 0 and triggers one rebuild.
        /// </summary>
        protected int ignoreUpdateCount = 0;
        /// <summary>
        /// Returns the same object as ViewOptions, typed as the base class for the view-options
        /// interface.
        /// </summary>
        public ViewOptionsBase ViewOptionsAsBase { get { return ViewOptions; } }
        public BoltViewOptions ViewOptions { get; protected set; }

        /// <summary>
        /// Adds nothing to the base disconnect; the subscriptions made in the constructor are
        /// removed in detach instead.
        /// </summary>
        protected override void disconnectListeners()
        {
            base.disconnectListeners();
        }

        /// <summary>
        /// Node is assigned before BoltNode is read, because BoltNode is Node cast to
        /// BoltGeometryNode, and the bolt node's parent operation must be a PropertyApplicatorNode
        /// to supply the applied property. The graph's change event gets three handlers; each one
        /// filters by property name or forwards the change to updateBoltView.
        /// </summary>
        public BoltNodeView(GeometryNode selected_geometry, CADProjectViewContext context,
            CAD3DGraph graph) : base(selected_geometry, context, context, context.LabelFactory)
        {
            _projectViewContext = context;

            _cad3DGraph = graph;

            _projectViewContext.PropertyChangedExtended += ListenProjectViewContextChanged;
            _projectViewContext.ViewportLayoutChanged += ListenProjectViewContextChanged;

            _cad3DGraph.PropertyChangedExtended += ListenAppliedPropertyChanged;
            _cad3DGraph.PropertyChangedExtended += OnBeginSuppressedActions;
            _cad3DGraph.PropertyChangedExtended += OnEndSuppressedActions;
            _cad3DGraph.Nodes.CollectionChanged += geometryNodes_CollectionChanged;
            Node = selected_geometry;
            
            BoltNode.PropertyChangedExtended += ListenNodePropertyChanged;

            BoltNode.BoltAppProps.PropertyChangedExtended += ListenNodePropertyChanged;

            _currentProperty = (BoltNode.ParentOperation as PropertyApplicatorNode).AppliedProperty;
            _currentProperty.PropertyChangedExtended += ListenAppliedPropertyChanged;

            // View options are created last because they take BoltNode; their changes go through
            // the same node handler.
            ViewOptions = new BoltViewOptions(_projectViewContext, BoltNode);
            ViewOptions.PropertyChangedExtended += ListenNodePropertyChanged;

        }

        /// <summary>
        /// The entities of bolt bidx: the bolt from its start location (with the bolt mapping
        /// applied) along its direction, in the applied property's colour. A bolt with no
        /// direction gives an empty list.
        /// </summary>
        protected List<Entity> construct_bolt(int bidx)
        {
            List<Entity> bolt_partitions = new List<Entity>();
            // Passing false for preview gives the line the property colour and the layer; the
            // layer name is null when the context or its viewport is null.
            Entity e = construct_bolt_simple(BoltNode.BoltAppProps, BoltNode.StartLocation(bidx), BoltNode.GetDirection(bidx),
                _currentProperty, _projectViewContext?.ViewportLayout?.DefaultLayerName, false);
            if (e != null) bolt_partitions.Add(e);
            return bolt_partitions;
        }

        /// <summary>
        /// Counts a begin notification from the graph; other senders and names are ignored.
        /// </summary>
        protected void OnBeginSuppressedActions(object sender , PropertyChangedExtendedEventArgs args)
        {
            if (sender is CAD3DGraph && args.PropertyName == "BeginSuppressedActions")
            {
                ignoreUpdateCount++;
            }
        }

        protected void OnEndSuppressedActions(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (sender is CAD3DGraph && args.PropertyName == "EndSuppressedActions")
            {
                ignoreUpdateCount--;
                // Only the outermost end triggers a rebuild; EndSuppressedActions is in
                // updateBoltView's rebuild list, so this single pass covers the changes dropped
                // during suppression.
                if (ignoreUpdateCount == 0)
                {
                    updateBoltView(new PropertyChangedExtendedEventArgs("EndSuppressedActions", null, null));
                }
            }
        }

        /// <summary>
        /// Removes the tracked entities from the viewport, then every subscription made in the
        /// constructor. BoltAppProps and the applied property are taken at their current values
        /// because the handlers move those subscriptions when the objects are replaced.
        /// </summary>
        public override void detach()
        {
            base.detach();
            //remove entities from viewport
            if (CADContext.ViewportLayout != null)
            {
                foreach (GeometryComponentViewModel v in ViewedGeometryList)
                {
                    if (v?.Entity != null)
                    {
                        // Remove returns true while the entity is still found, so the loop removes
                        // every copy that was added more than once.
                        while (CADContext.ViewportLayout.Entities.Remove(v.Entity))
                        {
                        }
                    }
                }
            }

            clearViewedGeometryList();

            _projectViewContext.PropertyChangedExtended -= ListenProjectViewContextChanged;
            _projectViewContext.ViewportLayoutChanged -= ListenProjectViewContextChanged;

            _cad3DGraph.PropertyChangedExtended -= ListenAppliedPropertyChanged;
            _cad3DGraph.PropertyChangedExtended -= OnBeginSuppressedActions;
            _cad3DGraph.PropertyChangedExtended -= OnEndSuppressedActions;
            _cad3DGraph.Nodes.CollectionChanged -= geometryNodes_CollectionChanged;

            Node.PropertyChangedExtended -= ListenNodePropertyChanged;

            BoltNode.BoltAppProps.PropertyChangedExtended -= ListenNodePropertyChanged;


            _currentProperty.PropertyChangedExtended -= ListenAppliedPropertyChanged;

            ViewOptions.PropertyChangedExtended -= ListenNodePropertyChanged;
        }

        /// <summary>
        /// Builds the bolt entities for the first start location only, in simple or full form, sets
        /// the material from the first tracked entity's colour, then runs a full updateBoltView
        /// pass.
        /// </summary>
        protected virtual void Draw()
        {
            List<Entity> bolt_partitions = new List<Entity>();

            if (ViewOptions.SimpleRendering)
            {
                // Simple rendering uses only the first start location and direction, so nothing
                // is drawn when the node has no start location.
                if (BoltNode.StartLocations != null && BoltNode.StartLocations.Any())
                {
                Entity e = construct_bolt_simple(BoltNode.BoltAppProps, BoltNode.StartLocations[0],
                        BoltNode.GetDirection(0),
                    _currentProperty, _projectViewContext?.ViewportLayout?.DefaultLayerName,
                    false);
                if (e != null) bolt_partitions.Add(e);
                }
            }
            else
            {
                if (BoltNode.StartLocations != null)
                {
                    var bps = construct_bolt(0);
                    if (bps != null && bps.Count > 0) bolt_partitions.AddRange(bps);
                }
            }

            if (bolt_partitions.Count > 0)
            {
                addRangeInViewedGeometryList(bolt_partitions);
            }

            this.createMaterialForGeometry();

            // setMaterialForColour is skipped when nothing is tracked.
            GeometryComponentViewModel n = getFirstNonNullViewedGeometry();
            if (n != null)
            {
                setMaterialForColour(n.Entity.Color);
            }

            // Because "ViewportLayout" is in updateBoltView's rebuild list, that pass clears the
            // tracked list, builds the bolt again and adds the result to the viewport.
            updateBoltView(new PropertyChangedExtendedEventArgs("ViewportLayout", null, null));

        }

        /// <summary>
        /// Shared handler for the node, its BoltAppProps and the view options; every change goes on
        /// to updateBoltView, which ignores names outside its list.
        /// </summary>
        protected void ListenNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            // When BoltAppProps is replaced, the subscription moves from the old object to the new
            // one, so later edits still reach this view and detach unsubscribes the right object.
            if (e.PropertyName == "BoltAppProps")
            {
                if (e.OldValue != null)
                {
                    (e.OldValue as BoltApplicationProperties).PropertyChangedExtended -= ListenNodePropertyChanged;
                }

                if (e.NewValue != null)
                {
                    (e.NewValue as BoltApplicationProperties).PropertyChangedExtended += ListenNodePropertyChanged;
                }
            }
            updateBoltView(e);
        }

        protected void ListenAppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            // Reads the applied property again from the parent operation; the subscription moves
            // and the view rebuilds only when it is a different object, so a repeat notification
            // with the same property does nothing.
            if (e.PropertyName == "GeometryNodeAppliedProperty")
            {
                var parent = (BoltNode.ParentOperation as PropertyApplicatorNode).AppliedProperty;
                if (_currentProperty != parent)
                {
                    _currentProperty.PropertyChangedExtended -= ListenAppliedPropertyChanged;
                    _currentProperty = parent;
                    _currentProperty.PropertyChangedExtended += ListenAppliedPropertyChanged;
                    updateBoltView(e);
                }
            }
            else
            {
                updateBoltView(e);
            }
        }

        /// <summary>
        /// A context change both refreshes the drawing and recomputes explicit visibility.
        /// </summary>
        protected void ListenProjectViewContextChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            updateBoltView(e);
            update_is_explicitly_visible(e);
        }

        /// <summary>
        /// Each added or removed node with a geometry role triggers its own update, so adding three
        /// such nodes rebuilds three times; Reset counts as an addition, and Move or Replace are
        /// ignored.
        /// </summary>
        protected void geometryNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems == null || e.NewItems.Count <= 0) return;
                foreach (object o in e.NewItems)
                {
                    if (o is GeometryNode && CAD3DGraph.IsGeometryRole((o as GeometryNode).Role))
                    {
                        updateBoltView(new PropertyChangedExtendedEventArgs("NewExcavation", null, null));
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems == null || e.OldItems.Count <= 0) return;
                foreach (object o in e.OldItems)
                {
                    if (o is GeometryNode && CAD3DGraph.IsGeometryRole((o as GeometryNode).Role))
                    {
                        updateBoltView(new PropertyChangedExtendedEventArgs("RmExcavation", null, null));
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                updateBoltView(new PropertyChangedExtendedEventArgs("NewExcavation", null, null));
            }
        }

        /// <summary>
        /// Does nothing while suppressed actions are open. For the listed names it rebuilds the
        /// viewport entities, applies visibility and colour again, and then regenerates and
        /// repaints; any other name leaves everything as it is, with no regen.
        /// </summary>
        protected virtual void updateBoltView(PropertyChangedExtendedEventArgs e)
        {
            if (ignoreUpdateCount == 0)
            {
                bool regenAndInvalidate = true;
                switch (e.PropertyName)
                {
                    //these properties effect the viewport layout
                    case "FlipOrientation":
                    case "SimpleRendering":
                    case "CurrentViewMode":
                    case "AppliedProperties":
                    case "BoltAppProps":
                    case "RmExcavation":
                    case "CurrentStage":
                    case "BoltProps":
                    case "StartLocations":
                    case "ViewportLayout":
                    case "NewExcavation":
                    case "IsHighlighted":
                    case "GeometryNodeAppliedProperty":
                    case "ShowSupportInAllTabViews":
                    case "IsSelected":
                    case "EndSuppressedActions":
                        //Remove all partitions from viewport
                        if (CADContext.ViewportLayout != null)
                        {
                            foreach (GeometryComponentViewModel v in ViewedGeometryList)
                            {
                                if (v?.Entity != null)
                                {
                                    while (CADContext.ViewportLayout.Entities.Remove(v.Entity))
                                    {
                                    }
                                }
                            }

                            // The list is cleared only after the entities are removed, because the
                            // removal loop walks that list.
                            clearViewedGeometryList();

                            // Both branches build only the bolt at index 0.
                            if (ViewOptions.SimpleRendering)
                            {
                               
                                if (BoltNode.StartLocations != null && BoltNode.StartLocations.Any())
                                {
                                addInViewedGeometryList(construct_bolt_simple(BoltNode.BoltAppProps, BoltNode.StartLocations[0],
                                    BoltNode.GetDirection(0),
                                    _currentProperty, _projectViewContext?.ViewportLayout?.DefaultLayerName, false));
                                }
                            }
                            else
                            {
                                addRangeInViewedGeometryList(construct_bolt(0));
                            }
                            //Add all created and tracked entities to viewport
                            foreach (GeometryComponentViewModel v in ViewedGeometryList)
                            {
                                if (v?.Entity != null)
                                {
                                    CADContext.ViewportLayout.Entities.Add(v.Entity);
                                }
                            }
                        }
                        // Visibility and colour are applied again even when there is no viewport
                        // layout.
                        updateViewedEntityVisibility();
                        applyPropertyColour();

                        break;
                    default:
                        regenAndInvalidate = false;
                        break;
                }

                // Regen and Invalidate run only when a listed name matched, so unrelated property
                // changes do not redraw the viewport.
                if (_projectViewContext.ViewportLayout != null)
                {
                    if (regenAndInvalidate)
                    {
                        _projectViewContext.ViewportLayout.Entities.Regen();
                        _projectViewContext.ViewportLayout.Invalidate();
                    }
                }
            }
        }


        /// <summary>
        /// True only in the load-support, support-tab and query roles; in any other role the bolt
        /// counts as not visible in the current tab.
        /// </summary>
        public override bool IsVisibleInCurrentTab
        {
            get
            {
                string role = _cad3DGraph.GeometryDisplayControl.RoleForCADInteraction;
                return role == CAD3DGraph.LOAD_SUPPORT_ROLE || role == CAD3DGraph.SUPPORT_TAB_ROLE ||
                       role == CAD3DGraph.QUERY_ROLE;
            }
        }

        protected override void updateViewedEntityVisibility()
        {
            if (CADContext.ViewportLayout == null) return;

            // Entities are hidden while the mesh is shown, but labels follow IsVisible alone.
            updateViewedEntityVisibilityAll(IsVisible && !ViewOptions.ShowMesh);
            updateViewedLabelVisibility(IsVisible);
            RaisePropertyChanged("IsVisible");
        }

        /// <summary>
        /// Builds one line from start_pt along orientation scaled by the bolt length; for example,
        /// start (0,0,0), orientation (0,0,-1) and length 5 end at (0,0,-5). A null or zero
        /// orientation, or a null start, gives null instead of a line.
        /// </summary>
        public static Entity construct_bolt_simple(BoltApplicationProperties boltAppProps, Point3D start_pt, Vector3D orientation,
            PropertyData propData, string LayerName, bool preview = false)
        {
            if (orientation == null || orientation.IsZero || start_pt == null)
            {
                return null;
            }

            double valueLength = boltAppProps.Length;
            Entity line = new Line(start_pt, start_pt + orientation * valueLength);
            if (line != null)
            {
                line.LineWeightMethod = colorMethodType.byEntity;
                line.LineWeight = GeometryViewModel.DEFAULT_LINE_WEIGHT;
                // Preview lines keep the default colour and layer; other lines are dark green
                // unless a property supplies the colour.
                if (!preview)
                {
                    line.Color = System.Drawing.Color.DarkGreen;
                    if (propData != null) line.Color = ColourManagement.ConvertColour(propData.Colour);
                    line.ColorMethod = colorMethodType.byEntity;
                    line.LayerName = LayerName;
                }
            }
            return line;
        }

        /// <summary>
        /// True only when auto-removal in excavated stages is on, full rendering is in use and the
        /// excavation stage is at or before the current stage.
        /// </summary>
        protected bool isBoltPartitionRemoved(Entity boltPartition, Stage stage_excavated)
        {
            var isRemoved = _projectViewContext.StagedProject.lessThanOrEqual(stage_excavated, _currentStage);
            return BoltNode.BoltAppProps.AutoRemoveInExcavated && !ViewOptions.SimpleRendering && isRemoved;
        }

        protected override double defaultTransparency => 1.0;

        public override double Transparency
        {
            get
            {
                if (ViewOptions.SimpleRendering)
                {
                    // Simple rendering raises transparency to at least 0.5, so 0.2 reads as 0.5
                    // while 0.8 stays 0.8; the stored value is unchanged.
                    return Math.Max(_transparency, .5);
                }
                else {
                    return _transparency;
                }
            }
            set
            {
                // Only a different value is stored and announced.
                if (value != _transparency)
                {
                    _transparency = value;
                    this.RaisePropertyChanged(TRANSPARENCY, _transparency, value);
                }
            }
        }

        protected System.Drawing.Color originalColourFromRemoved(System.Drawing.Color removed)
        {
            // The alpha here is defaultTransparency scaled to 0-255, so 1.0 becomes an alpha of 255.
            return System.Drawing.Color.FromArgb((int)(defaultTransparency * 255), removed);
        }
        /// <summary>
        /// An alpha of 0 hides the colour but keeps its RGB, so originalColourFromRemoved can
        /// restore it with the default alpha.
        /// </summary>
        protected System.Drawing.Color removedColourFromOriginal(System.Drawing.Color original)
        {
            return System.Drawing.Color.FromArgb(0, original);
        }

        /// <summary>
        /// Null when Node is not a BoltGeometryNode.
        /// </summary>
        public BoltGeometryNode BoltNode
        {
            get { return Node as BoltGeometryNode; }
        }

        protected CADProjectViewContext _projectViewContext { get; private set; }

        protected CAD3DGraph _cad3DGraph { get; private set; }

        protected PropertyData _currentProperty { get; private set; }

        /// <summary>
        /// Always read from the project context, so it follows stage changes without being stored.
        /// </summary>
        protected Stage _currentStage
        {
            get { return _projectViewContext.CurrentStage; }
        }

        protected double _bondLength { get; set; }

        protected List<Stage> _boltPartitionRemoveStage { get; set; }
    }
}
