/*
 * Maintains the Rocfall node graph on top of the shared CAD3DGraph base. The constructor registers
 * the Rocfall role strings and the node types allowed to carry each role. It then builds filtered
 * views over the shared Nodes collection and subscribes change handlers to that collection.
 * Factory methods create slope, seeder, barrier, primitive, predivided and plane-query nodes, and
 * most of them add the new node to NodesWritable. RoleAffects and NodeAffects decide whether a
 * role or a node touches the "Mesh" and "Results" flags, and SetAffectsFlagsForCommonActions
 * writes those flags onto undoable actions. A nested provider watches Nodes and raises an event
 * whenever slope nodes enter or leave the graph.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA;
using Rocfall3;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;
using Double3 = devDept.Geometry.Point3D;
using Double2 = devDept.Geometry.Point2D;

namespace Rocfall3
{
    /// <summary>
    /// Class rocfallGraph for rocfall project files.
    /// </summary>
    public class Rocfall3ModelGraph : LORRAVIA.CAD3DGraph
    {

        //Rocfall Roles for in the Preprocessor (Rocfall)
        public static string GEOMETRY_ROLE = "Geometry";
        /// <summary>
        /// These strings are the values stored in a node's Role and compared in RoleAffects,
        /// GetDefaultProperty and CanUpdateBoundingBox. The keys passed to Roles.Add, such as
        /// "SLOPE_ROLE", are separate literal strings.
        /// </summary>
        public static string SLOPE_ROLE { get; } = "Slope";
        public static string SEEDER_ROLE { get; } = "Seeder";
        public static string BARRIER_ROLE { get; } = "Barrier";
        

        // CollectionViews are used to separate the Nodes collection into specialized collections,
        // for use in data transfers to other UIs and for working with separate types of nodes
        // independently.
        private CollectionViewSource _waterSource, _waterByLocationSource,_sectionNodeSource;
        /// <summary>
        /// Builds the graph over the given project, then registers roles, creates the views and
        /// wires handlers. The slope provider is created last so that its own subscription to Nodes
        /// is added after the geometry and display handlers.
        /// </summary>
        public Rocfall3ModelGraph(Rocfall3Project proj, LORRAVIA.ILongActionHandler longActionHandler, LORRAVIA.GeometrySettings settings)
            : base(proj, longActionHandler, settings)
        {
            // Each role is added under a literal key before its applicable types are set for that
            // same key below.
            Roles.Add("SLOPE_ROLE", SLOPE_ROLE);
            Roles.Add("SEEDER_ROLE", SEEDER_ROLE);
            Roles.Add("BARRIER_ROLE", BARRIER_ROLE);
            Roles.Add("SECTION_ROLE", LORRAVIA.CAD3DGraph.SECTION_ROLE);

            // A slope role may sit on the slope node itself or on the operation node that
            // generates slopes. Every other Rocfall role accepts a single node class.
            Roles.SetApplicableTypes("SLOPE_ROLE", new Type[] { typeof(RocfallSlopeNode), typeof(RocfallSlopeOperationNode) });
            Roles.SetApplicableTypes("SEEDER_ROLE", new Type[] { typeof(SeederNode) });
            Roles.SetApplicableTypes("BARRIER_ROLE", new Type[] { typeof(BarrierNode) });
            Roles.SetApplicableTypes("SECTION_ROLE", new Type[] { typeof(LORRAVIA.SectionPlaneNode) });

            Roles.Add(LORRAVIA.CAD3DGraph.SEISMIC_DATA_ROLE, "Seismic Data");

            // Passing an empty type array gives these inherited roles no applicable node types in
            // this graph.
            Roles.SetApplicableTypes("GEOLOGY_ROLE_PREDIVIDED", new Type[] { });
            Roles.SetApplicableTypes("BOUNDARY_ROLE", new Type[] { });
            // Water surface and query roles keep their base node classes, so those features remain
            // available here.
            Roles.SetApplicableTypes("WATERSURFACE_ROLE", new Type[] { typeof(LORRAVIA.WaterSurfaceGeometryNode), typeof(LORRAVIA.WaterSurfaceByLocationNode) });
            Roles.SetApplicableTypes("PROBLEM_ROLE", new Type[] { });
            Roles.SetApplicableTypes("QUERY_ROLE", new Type[] { typeof(LORRAVIA.ExteriorQueryNode), typeof(LORRAVIA.PlaneQueryNode), typeof(LORRAVIA.PolylineQueryNode) });
            Roles.SetApplicableTypes("PREVIEW_ROLE", new Type[] { });
            Roles.SetApplicableTypes("INVALID_GEOM_ROLE", new Type[] { });
            Roles.SetApplicableTypes("CLEANED_GEOM_ROLE", new Type[] { });
            Roles.SetApplicableTypes(LORRAVIA.CAD3DGraph.SEISMIC_DATA_ROLE, new Type[] { typeof(LORRAVIA.SeismicDataNode) });

            // The annotation role is limited to topographic nodes.
            Roles.Add("ANNOTATION_ROLE", LORRAVIA.CAD3DGraph.ANNOTATION_ROLE);
            Roles.SetApplicableTypes("ANNOTATION_ROLE", new Type[] { typeof(LORRAVIA.TopographicNode) });

            // All three views wrap the same Nodes collection and differ only by their filter.
            // Adding or removing a node is therefore reflected in every view whose filter it
            // passes.
            _waterSource = new CollectionViewSource();
            _waterSource.Source = Nodes;
            WaterSurfaceNodes = _waterSource.View;
            // This view takes both water surface node classes. A by-location node therefore
            // appears both here and in WaterSurfaceByLocationNodes.
            WaterSurfaceNodes.Filter = n => (n is LORRAVIA.WaterSurfaceGeometryNode || n is LORRAVIA.WaterSurfaceByLocationNode);
            registerNodeCollectionView(WaterSurfaceNodes);

            _waterByLocationSource = new CollectionViewSource();
            _waterByLocationSource.Source = Nodes;
            WaterSurfaceByLocationNodes = _waterByLocationSource.View;
            WaterSurfaceByLocationNodes.Filter = n => (n is LORRAVIA.WaterSurfaceByLocationNode);
            registerNodeCollectionView(WaterSurfaceByLocationNodes);

            //SectionViewSetup
            _sectionNodeSource = new CollectionViewSource();
            _sectionNodeSource.Source = Nodes;
            SectionNodes = _sectionNodeSource.View;
            // Only section plane nodes pass this filter.
            SectionNodes.Filter = n => (n is LORRAVIA.SectionPlaneNode);
            registerNodeCollectionView(SectionNodes);

            // Multicast handlers run in subscription order. For each change, the geometry handlers
            // of this graph run before the display control's handlers, and the slope provider's
            // handler, subscribed later in its constructor, runs after both.
            Nodes.PreviewCollectionChanged += OnNodesPreviewCollectionChangedForGeometry;
            ((INotifyCollectionChanged)Nodes).CollectionChanged += OnNodesCollectionChangedForGeometry;
            Nodes.PreviewCollectionChanged += GeometryDisplayControl.OnNodesPreviewCollectionChanged;
            ((INotifyCollectionChanged)Nodes).CollectionChanged += GeometryDisplayControl.OnNodesCollectionChanged;

            // Sets the flag inherited from the base graph.
            canDivideWithoutExternal = true;

            // The provider's constructor subscribes to Nodes.PreviewCollectionChanged, so it must
            // run after Nodes exists.
            slopeSurfaceProvider = new SlopeSurfaceChangedProvider(this);
        }

        /// <summary>
        /// Gets the Rocfall3 Project instance.
        /// </summary>
        public Rocfall3Project Rocfall3Proj
        {
            // The cast throws InvalidCastException if StagedProject holds a project of any other
            // type.
            get { return (Rocfall3Project)StagedProject; }
        }

        /// <summary>
        /// Lets topographic features follow the slope surface. It reports null when a slope node
        /// leaves Nodes, and the first added slope node's clean mesh when one enters. For a change
        /// that both removes and adds slope nodes, listeners receive null first and then the new
        /// mesh.
        /// </summary>
        public class SlopeSurfaceChangedProvider : LORRAVIA.IElementForTopographicChangedProvider
        {
            /// <summary>
            /// Holds the graph whose Nodes collection is watched and searched by GetNode.
            /// </summary>
            Rocfall3ModelGraph _graph;
            public SlopeSurfaceChangedProvider(Rocfall3ModelGraph graph)
            {
                _graph = graph;
                // The handler is attached for the lifetime of the graph; nothing shown removes it.
                _graph.Nodes.PreviewCollectionChanged += (o, e) =>
                {
                    // OldItems is null for an add-only change, so this branch runs only when items
                    // were removed or replaced.
                    if (e.OldItems != null)
                    {
                        var oldSlopeNodes = e.OldItems.OfType<RocfallSlopeNode>().Where(x => x != null);

                        if (oldSlopeNodes.Any())
                        {
                            // Null tells listeners that the slope surface is gone, even if other
                            // slope nodes remain in the graph.
                            ElementForTopographicChangedEvent?.Invoke(null);
                        }
                    }

                    // NewItems is null for a remove-only change.
                    if (e.NewItems != null)
                    {
                        var newSlopeNodes = e.NewItems.OfType<RocfallSlopeNode>().Where(x => x != null);

                        if (newSlopeNodes.Any())
                        {
                            // When several slope nodes arrive in one change, only the first is
                            // reported. If its CleanEntity is not a Mesh, the `as` cast yields
                            // null, which listeners receive the same way as a removal.
                            ElementForTopographicChangedEvent?.Invoke(newSlopeNodes.First().CleanEntity as Mesh);
                        }
                    }
                };
            }

            /// <summary>
            /// Subscribers receive either the current slope mesh or null.
            /// </summary>
            public event IElementForTopographicChangedProvider.ElementForTopographicChanged ElementForTopographicChangedEvent;

            /// <summary>
            /// Returns null when the graph has no slope node, or when the first slope node's clean
            /// entity is not a Mesh.
            /// </summary>
            public Mesh GetMesh()
            {
                return GetNode()?.CleanEntity as Mesh;
            }

            public RocfallSlopeNode GetNode()
            {
                // Picks the first RocfallSlopeNode in Nodes order. Any later slope nodes are
                // ignored here.
                return _graph.Nodes.Where(x => x is RocfallSlopeNode).FirstOrDefault() as RocfallSlopeNode;
            }

            private void OnGraphNodesPreviewCollectionChanged(object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                if (e.OldItems != null)
                {
                    var oldSlopeNodes = e.OldItems.OfType<RocfallSlopeNode>().Where(x => x != null);

                    if (oldSlopeNodes.Any())
                    {
                        ElementForTopographicChangedEvent?.Invoke(null);
                    }
                }

                if (e.NewItems != null)
                {
                    var newSlopeNodes = e.NewItems.OfType<RocfallSlopeNode>().Where(x => x != null);

                    if (newSlopeNodes.Any())
                    {
                        ElementForTopographicChangedEvent?.Invoke(newSlopeNodes.First().CleanEntity as Mesh);
                    }
                }
            }

        }

        /// <summary>
        /// Gets the class that provides the slope mesh.
        /// </summary>
        public SlopeSurfaceChangedProvider slopeSurfaceProvider { get; }

        /// <summary>
        /// The global offset may change only while the project reports no slope surface. Once a
        /// slope surface exists, this returns false.
        /// </summary>
        protected override bool CanAlterGlobalOffset()
        {
            return Rocfall3Proj.IsSlopeSurfaceDefined() == false;
        }

        /// <summary>
        /// Makes newExt the graph's external node and moves the external flag from the old node to
        /// the new one. A null argument returns false and leaves the current external untouched. A
        /// node that is not in Nodes causes an Exception. On success the "External" change is
        /// raised with the old and new values.
        /// </summary>
        public override bool setExternal(LORRAVIA.GeometryNode newExt)
        {
            if (newExt == null)
                return false;

            var old = _external;
            if (old != null)
            {
                updateIsExternalPiece(false, old);
                SetIsExternal(old, false);
            }
            if (newExt != null)
            {
                // Only a node already held by the graph may become the external node.
                if (Nodes.Contains(newExt) == true)
                {
                    SetIsExternal(newExt, true);
                    updateIsExternalPiece(true, newExt);
                }
                else
                {
                    throw new Exception("Attempting to set a non-existent node as External.");
                }
            }
            // The field is updated only after the flags have been set, so the exception path
            // leaves _external unchanged.
            _external = newExt;
            // This is raised on every successful call, even when newExt is the same node as
            // before.
            RaisePropertyChanged("External", old, newExt);
            return true;
        }

        /// <summary>
        /// Sets the external geometry node.
        /// </summary>
        /// <param name="newExt">The new external node.</param>
        /// <param name="oldSubTrees">List of external derived subtrees that were removed due to the change.</param>
        /// <param name="newSubTrees">List of external derived subtrees that were generated as a result of changing the external.</param>
        /// <returns>True if the  external was changed; otherwise false.</returns>
        public override bool setExternal(LORRAVIA.Project proj, LORRAVIA.GeometryNode newExt, out IList<LORRAVIA.OperationNode> oldSubTrees, out IList<LORRAVIA.OperationNode> newSubTrees, bool remove_divided = true)
        {
            // Forwards to the overload below with recomputeDerivedOperations set to true and
            // remove_divided passed through.
            return setExternal(proj as Rocfall3Project, newExt, out oldSubTrees, out newSubTrees, true, remove_divided);
        }

        /// <summary>
        /// Sets the external geometry node.
        /// </summary>
        /// <param name="newExt">The new external node.</param>
        /// <param name="oldSubTrees">List of external derived subtrees that were removed due to the change.</param>
        /// <param name="newSubTrees">List of external derived subtrees that were generated as a result of changing the external.</param>
        /// <returns>True if the  external was changed; otherwise false.</returns>
        public bool setExternal(LORRAVIA.Project proj_, LORRAVIA.GeometryNode newExt, out IList<LORRAVIA.OperationNode> oldSubTrees, out IList<LORRAVIA.OperationNode> newSubTrees, bool recomputeDerivedOperations, bool remove_divided = true)
        {
            // Before changing anything, this strips the derived children from the current external
            // node. That runs even when newExt is that same node. For example, calling with the
            // current external removes its divided subtree and its property applicator children,
            // returns false, and reapplies updateIsExternalPiece(true).
            var retVal = false;
            // The caller always receives a non-null list, empty when nothing was removed.
            oldSubTrees = new List<LORRAVIA.OperationNode>();
            if (_external != null)
            {
                updateIsExternalPiece(false, _external);

                if (_external.Children != null)
                {
                    if (remove_divided)
                    {
                        // SingleOrDefault throws InvalidOperationException if more than one child
                        // implements IExternalModifier. No such child leaves divided null and
                        // skips removal.
                        var divided = _external.Children.SingleOrDefault(on => on is LORRAVIA.IExternalModifier) as LORRAVIA.OperationNode;
                        if (divided != null)
                        {
                            // Each subtree is added to oldSubTrees before it is removed, so the
                            // caller receives every removed subtree.
                            oldSubTrees.Add(divided);
                            removeSubTreeFromGraph(divided, null);
                        }
                    }


                    // ToList takes a snapshot, so the loop does not enumerate Children lazily
                    // while subtrees are being removed from the graph.
                    foreach (var child in _external.Children.Where(on => on is LORRAVIA.PropertyApplicatorNode).Cast<LORRAVIA.OperationNode>().ToList())
                    {
                        oldSubTrees.Add(child);
                        removeSubTreeFromGraph(child, null);
                    }
                }
            }
            // This is a reference comparison. Only a different node, or null, changes the external
            // and makes the method return true.
            if (_external != newExt)
            {

                var old = _external;
                if (old != null)
                {
                    SetIsExternal(old, false);
                }
                if (newExt != null)
                {
                    // A non-null newExt must already be in Nodes, or an Exception is thrown. By
                    // then the old node's derived subtrees have already been removed.
                    if (Nodes.Contains(newExt) == true)
                    {
                        SetIsExternal(newExt, true);
                    }
                    else
                    {
                        throw new Exception("Attempting to set a non-existent node as External.");
                    }
                }
                // A null newExt is accepted here and leaves the graph without an external node.
                _external = newExt;

                RaisePropertyChanged("External", old, newExt);
                retVal = true;
            }
            // newSubTrees comes back as an empty list from this method.
            newSubTrees = new List<LORRAVIA.OperationNode>();
            if (_external != null)
            {
                var children = _external.Children;
                // Applies the external-piece update for whichever node is external after the swap.
                // That node may be the unchanged old one.
                updateIsExternalPiece(true, _external);
            }
            

            return retVal;
        }

        /// <summary>
        /// Answers whether a node with the given role influences a derived property. "Mesh" is
        /// false for every role. "Results" is decided by the list below, and any unlisted role or
        /// property gives false. For example, RoleAffects("Slope", "Results") is true, while
        /// RoleAffects("Slope", "Mesh") is false.
        /// </summary>
        public override bool RoleAffects(string role, string property)
        {
            // Every SetAffectsFlagsForCommonActions branch that takes its Mesh flag from
            // RoleAffects therefore records false for "Mesh".
            if (property == "Mesh")
            {
                return false;
            }
            else if (property == "Results")
            {
                // These compare against the Rocfall role values "Slope", "Seeder" and "Barrier",
                // not against the "SLOPE_ROLE"-style keys.
                if (role == SLOPE_ROLE) { return true; }
                if (role == SEEDER_ROLE) { return true; }
                if (role == BARRIER_ROLE) { return true; }

                if (role == LORRAVIA.CAD3DGraph.SECTION_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.OPERATION_ROLE) { return false; }
                if (role == LORRAVIA.CAD3DGraph.CONSTRUCTION_ROLE) { return false; }
                // The literal "Geology" matches the role that GetApplicableRoles offers and that
                // getGeometryBeforeSplit filters on.
                if (role == "Geology") { return true; }
                if (role == LORRAVIA.CAD3DGraph.GEOLOGY_ROLE_PREDIVIDED) { return true; }
                if (role == LORRAVIA.CAD3DGraph.EXCAVATION_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.BOUNDARY_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.SUPPORT_TAB_ROLE) { return false;}
                if (role == LORRAVIA.CAD3DGraph.DISPLACEMENT_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.GWBC_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.DYNAMIC_BC_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.WATER_LOAD_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.PWP_POINT_SET) { return true; }
                if (role == LORRAVIA.CAD3DGraph.LOAD_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.LINER_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.BOLT_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.PILE_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.BEAM_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.WATERSURFACE_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.PWPINTERPOLATION_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.DISCHARGE_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.PROBLEM_ROLE) { return false;}
                if (role == LORRAVIA.CAD3DGraph.TIME_QUERY_ROLE) { return true; } //True: gets all values at end of step. False: gets all values in the project.
                if (role == LORRAVIA.CAD3DGraph.QUERY_ROLE) {return false;}
                if (role == LORRAVIA.CAD3DGraph.PREVIEW_ROLE) { return false;}
                if (role == LORRAVIA.CAD3DGraph.INVALID_GEOM_ROLE) { return false;}
                if (role == LORRAVIA.CAD3DGraph.CLEANED_GEOM_ROLE) { return false; }
                if (role == LORRAVIA.CAD3DGraph.SSR_AREA_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.SSR_EXCLUDE_AREA_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.ANNOTATION_ROLE) { return false; }
                if (role == LORRAVIA.CAD3DGraph.COMPUTE_TAB) { return false; }//not a physical role.
                if (role == LORRAVIA.CAD3DGraph.MESH_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.MESH_QUALITY_ROLE) { return false; }
                if (role == LORRAVIA.CAD3DGraph.MESH_QUERY_ROLE) { return false; }
                if (role == LORRAVIA.CAD3DGraph.SLIDE3D_RESULT_ROLE) { return false; }
                // Matches the refine role either by its constant or by the value registered for it
                // in Roles.
                if ((role == LORRAVIA.CAD3DGraph.MESH_REFINE_ROLE) || (role == LORRAVIA.CAD3DGraph.Roles.Get(LORRAVIA.CAD3DGraph.MESH_REFINE_ROLE))) { return false; }
                if (role == LORRAVIA.CAD3DGraph.WICKDRAIN_ROLE) { return true; }
                if (role == LORRAVIA.CAD3DGraph.LINER_BC_ROLE) { return true; }
                if (role == CAD3DGraph.POINT_CLOUD_SURFACE_DATA_ROLE) { return false; }
                if (role == CAD3DGraph.SECTION_ROLE) { return false; }
                if (role == CAD3DGraph.VISUALIZATION_ROLE) { return false; }
                if (role == CAD3DGraph.JOINTSURFACE_ROLE) { return true; } 
                if (role == CAD3DGraph.SEISMIC_DATA_ROLE) { return false; }
                if (role == CAD3DGraph.RESULT_ROLE) { return false; }
                // Any role not matched above, such as GEOMETRY_ROLE's "Geometry", gives false for
                // "Results".
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fills action.Affects["Mesh"] and action.Affects["Results"] according to the action's
        /// type. Most branches return after writing both flags, so the first match decides. The
        /// meaning of extra_param depends on the branch: an array of roles, a single role string,
        /// or a list of geometry nodes. An action type that matches no branch leaves Affects
        /// unchanged.
        /// </summary>
        public override void SetAffectsFlagsForCommonActions(LORRAVIA.UndoableAction action, object extra_param = null)
        {
            // This branch does not return, so the action is still tested against the type checks
            // that follow.
            if (action is LORRAVIA.SetExternalAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }

            // Adding a slope, or adding or editing a seeder or barrier, always marks both the mesh
            // and the results as affected.
            if (action is AddRocfallSlopeAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
                return;
            }
            if(action is AddSeederAction || action is EditSeederAction)
            {
                action.Affects.Add("Mesh", true); 
                action.Affects.Add("Results", true);
                return;
            }
            if (action is AddBarrierAction || action is EditBarrierAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
                return;
            }

            if (action is LORRAVIA.AddPrimitiveGeomAction)
            {//added
                // Mesh comes from the role (false for every role, per RoleAffects), while Results
                // comes from the new node through NodeAffects.
                action.Affects.Add("Mesh", RoleAffects((action as LORRAVIA.AddPrimitiveGeomAction)._role, "Mesh"));
                action.Affects.Add("Results", this.NodeAffects((action as LORRAVIA.AddPrimitiveGeomAction).NewNode, "Results"));
                return;
            }
            if (action is LORRAVIA.ExternalProcessingAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
                return;
            }
            if (action is LORRAVIA.UnPartitionExternalAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
                return;
            }
            if (action is LORRAVIA.ImportGeometryActionBase)
            {
                // extra_param must be the imported roles as a string[]. A null or otherwise typed
                // value reaches Any as null, which throws ArgumentNullException.
                var roles = extra_param as string[];

                bool affectsMesh(string r) =>
                 RoleAffects(r, "Mesh");
                bool affectsResults(string r) =>
                  RoleAffects(r, "Results");

                // Example: roles {"Slope", "Geometry"} give Mesh = false (every role is false for
                // Mesh) and Results = true (because of "Slope").
                bool mesh_affect = roles.Any(c => affectsMesh(c));
                bool result_affect = roles.Any(c => affectsResults(c));

                action.Affects.Add("Mesh", mesh_affect);
                action.Affects.Add("Results", result_affect);
                return;
            }

            if (action is LORRAVIA.DeleteNodeAction)
            {//Delete node, loads sub nodes and checks for roles
                var ac = action as LORRAVIA.DeleteNodeAction;//cast to deletenode action
                // Mesh is true if the deleted node itself affects the mesh, or if any role
                // collected in ac._roles does. Results is taken from the deleted node alone.
                var mesh_affect = NodeAffects(ac.NodeToDelete, "Mesh");
                if (!mesh_affect)
                {
                    foreach (string s in ac._roles)
                    {
                        if (RoleAffects(s, "Mesh"))
                        {
                            mesh_affect = true;
                            break;
                        }
                    }
                }
                var result_affect = NodeAffects(ac.NodeToDelete, "Results");

                // Unlike the other branches, this one overwrites existing entries instead of
                // calling Add, so flags already on the action are replaced.
                if (action.Affects.ContainsKey("Mesh"))
                    action.Affects["Mesh"] = mesh_affect;
                else
                    action.Affects.Add("Mesh", mesh_affect);
                if (action.Affects.ContainsKey("Results"))
                    action.Affects["Results"] = result_affect;
                else
                    action.Affects.Add("Results", result_affect);

                return;
            }
            if (action is LORRAVIA.ExtrudeGeomAction)
            {//added geom affects
                // extra_param is cast with `as`, so a value of another type reaches NodesAffect as
                // null.
                var gn = extra_param as List<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(gn, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(gn, "Results"));
                return;
            }
            if (action is LORRAVIA.AddGeomCopyAction)
            {//added
                var gns = extra_param as IList<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(gns, "Results"));
                return;
            }
            if (action is LORRAVIA.LoftGeomAction)
            {//added
                var gn = extra_param as List<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(gn, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(gn, "Results"));
                return;
            }
            if (action is LORRAVIA.SectionGeomByPlanesAction)
            {
                // Sectioning by planes, reversing a curve and extracting a bounding curve each
                // record false for both flags.
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
                return;
            }
            if (action is LORRAVIA.ReverseCurveGeomAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
                return;
            }
            if (action is LORRAVIA.ExtractBoundingCurveGeomAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
                return;
            }
            if (action is LORRAVIA.UnionGeomAction)
            {
                // Union, difference, intersect, split and transform take both flags from the list
                // of geometry nodes passed in extra_param.
                var union_nodes = extra_param as IEnumerable<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(union_nodes, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(union_nodes, "Results"));
                return;
            }

            if (action is LORRAVIA.DifferenceGeomAction)
            {
                var difference_nodes = extra_param as List<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(difference_nodes, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(difference_nodes, "Results"));
                return;
            }
            if (action is LORRAVIA.IntersectGeomAction)
            {
                var intersect_nodes = extra_param as List<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(intersect_nodes, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(intersect_nodes, "Results"));
                return;
            }
            if (action is LORRAVIA.SplitGeomAction)
            {
                var split_nodes = extra_param as List<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(split_nodes, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(split_nodes, "Results"));
                return;
            }
            if (action is LORRAVIA.TransformGeomAction)
            {
                var transform_nodes = extra_param as List<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(transform_nodes, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(transform_nodes, "Results"));
                return;
            }
            if (action is LORRAVIA.CreatePolygonsFromPolylinesAction) //added
            {
                var polygon_nodes = extra_param as List<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(polygon_nodes, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(polygon_nodes, "Results"));
                return;
            }
            if (action is LORRAVIA.CopyMultipleGeomAction) //added
            {
                var ac = extra_param as IList<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(ac, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(ac, "Results"));
                return;
            }
            if (action is LORRAVIA.RevolveGeomAction)//added
            {
                var gn = extra_param as List<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(gn, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(gn, "Results"));
                return;
            }
            if (action is LORRAVIA.EditPrimitiveGeomAction)
            {
                // extra_param carries the edited node's role, which sets Mesh. Results comes from
                // the affected node itself.
                var role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", this.NodeAffects((action as LORRAVIA.EditPrimitiveGeomAction).AffectedNode, "Results"));
                return;
            }
            if (action is LORRAVIA.ExtrudeEditGeomAction)
            {
                // The extrude, sweep and segment edits derive both flags from the role string
                // alone.
                var role = extra_param as string;

                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
                return;
            }
            if (action is LORRAVIA.SweepEditGeomAction)
            {
                var role = extra_param as string;

                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
                return;
            }
            if (action is LORRAVIA.SegmentEditGeomAction)
            {
                var role = extra_param as string;

                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
                return;
            }
            if (action is LORRAVIA.EditTransformGeomAction)//added
            {
                var gns = extra_param as IList<LORRAVIA.GeometryNode>;
                action.Affects.Add("Mesh", this.NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", this.NodesAffect(gns, "Results"));
                return;
            }

            if (action is LORRAVIA.SweepGeomAction)//added
            {
                var role = extra_param as string;

                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
                return;
            }
            if (action is LORRAVIA.AddAnnotationAction)//added
            {
                // Annotations never affect the mesh or the results.
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
                return;
            }

            if (action is LORRAVIA.SegmentGeomAction)
            {
                var role = extra_param as string;

                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
                return;
            }
            if ((action is LORRAVIA.RemeshGeomAction) || (action is LORRAVIA.MergeGeomAction) || (action is LORRAVIA.CreateVolumeAction) || (action is LORRAVIA.SplitSurfaceAction) || (action is LORRAVIA.FastCollapseVolumeAction))
            {
                // These five actions share one rule: both flags come from the geometry node list
                // in extra_param.
                var gn = extra_param as IList<LORRAVIA.GeometryNode>;

                action.Affects.Add("Mesh", (this.NodesAffect(gn, "Mesh")));
                action.Affects.Add("Results", (this.NodesAffect(gn, "Results")));
                return;
            }

            if (action is LORRAVIA.ExternalGraphSimplificationAction)
            {
                // Simplifying the external graph is recorded as affecting neither the mesh nor the
                // results.
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
                return;
            }
        }

        /// <summary>
        /// For a primitive node, the answer ignores property: it is true unless the clean entity is
        /// a LinearPath. A polyline primitive therefore affects neither flag, while any other
        /// primitive affects both. Material region nodes affect only "Results". Every other node is
        /// decided by the base graph.
        /// </summary>
        public override bool NodeAffects(LORRAVIA.CAD3DNode geomNode, string property)
        {
            if (geomNode is LORRAVIA.PrimitiveGeomNode)
            {
                var po = ((geomNode as LORRAVIA.PrimitiveGeomNode).CleanEntity as devDept.Eyeshot.Entities.LinearPath);
                return (po == null);
            }
            if (geomNode is MaterialRegionNode || geomNode is AutoAssignedMaterialRegionNode)
            {
                return property == "Results";
            }
            else
            {
                return base.NodeAffects(geomNode, property);
            }
        }


        public override List<string> GetApplicableRoles(LORRAVIA.CAD3DNode node)
        {
            List<string> rs = null;
            // The external check comes first, so an external node, even a primitive one, is
            // offered only "Geology".
            if ((node is LORRAVIA.GeometryNode) && (node == this.External))
            {
                rs = new List<string> { "Geology" };
            }
            else if ((node is LORRAVIA.PrimitiveGeomNode) && (!(node is LORRAVIA.ISpecialPrimitiveGeomNode)))
            {
                rs = new List<string> { "Geology", LORRAVIA.CAD3DGraph.CONSTRUCTION_ROLE };
            }
            else
            {
                rs = base.GetApplicableRoles(node);
            }
            return rs;
        }

        public override bool SettingNodeToConstructionAffectsMesh()
        {
            // In this graph, turning a node into construction geometry always counts as a mesh
            // change.
            return true;
        }


        public override string GetInitialGeometryRole(string cur_view_tab)
        {
            // New geometry starts with the construction role whatever view tab is active.
            return LORRAVIA.CAD3DGraph.CONSTRUCTION_ROLE;
        }

        public override bool CanTransformNode(LORRAVIA.GeometryNode g)
        {
            // Boundary application nodes, query nodes, water surface nodes and slope nodes cannot
            // be transformed. Every other geometry node can.
            return (!(g is LORRAVIA.BoundaryApplicationGeometryNode)) && (!(g is LORRAVIA.QueryNode)) && (!(g is LORRAVIA.SurfaceQueryNode))
                && (!(g is LORRAVIA.WaterSurfaceGeometryNode)) && (!(g is LORRAVIA.WaterSurfaceByLocationNode))
                && (!(g is RocfallSlopeNode));
        }

        /// <summary>
        /// These are created in the constructor and can be reassigned only inside this class. Each
        /// one is a filtered live view of Nodes.
        /// </summary>
        public ICollectionView WaterSurfaceNodes { get; private set; }
        public ICollectionView WaterSurfaceByLocationNodes { get; private set; }
        public ICollectionView SectionNodes { get; private set; }

        public override LORRAVIA.PropertyData GetDefaultProperty(LORRAVIA.CAD3DNode node)
        {
            // Contour planes get a light blue property, and query nodes get the project's
            // placeholder property. Every other node falls back to the default for its role.
            if (node is LORRAVIA.ContourPlaneNode)
            {
                return base.GetDefaultProperty("Light Blue", System.Windows.Media.Colors.LightSkyBlue);
            }
            else if (node is LORRAVIA.QueryNode)
            {
                return StagedProject.DummyPropOb();
            }
            else
            {
                return GetDefaultProperty(node.Role);
            }
        }

        /// <summary>
        /// Excavation, barrier and slope roles get their defaults from the Rocfall project. Any
        /// other role is left to the base graph.
        /// </summary>
        public override LORRAVIA.PropertyData GetDefaultProperty(string geometryRole)
        {
            if (geometryRole == LORRAVIA.CAD3DGraph.EXCAVATION_ROLE)
            {
                return Rocfall3Proj.ExcavatedMaterialOb();
            }

            if (geometryRole == BARRIER_ROLE)
            {
                return Rocfall3Proj.DefaultBarrier();
            }

            if (geometryRole == SLOPE_ROLE)
            {
                return Rocfall3Proj.DefaultMaterial();
            }
            
            return base.GetDefaultProperty(geometryRole);
        }

        public override IEnumerable<LORRAVIA.GeometryNode> getVolumeLeaves()
        {
            // A volume leaf is a geometry node that is not a boundary application and whose
            // children are all property applicators, or that has no children. For example, a node
            // with one property applicator child counts as a leaf, while a node with a
            // DifferenceNode child does not.
            return GeometryNodes.Cast<LORRAVIA.GeometryNode>().Where(n =>
                !(n is LORRAVIA.BoundaryApplicationGeometryNode)
                && n.Children.Count(on => !(on is LORRAVIA.PropertyApplicatorNode)) == 0
            );
        }

        /// <summary>
        /// Return the list of nodes which are eligible for meshing.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<LORRAVIA.GeometryNode> getModelLeaves()
        {
            // A model leaf may have property applicator, section-by-plane and
            // extract-bounding-curve children, but no other children, and must not be hidden from
            // the visibility tree. Unlike getVolumeLeaves, boundary application nodes are not
            // excluded.
            return this.GeometryNodes.Cast<LORRAVIA.GeometryNode>().Where(n =>
                           n.Children.Count(on => !(on is LORRAVIA.PropertyApplicatorNode) && !(on is LORRAVIA.SectionGeomByPlaneNode) && !(on is LORRAVIA.ExtractBoundingCurveNode)) == 0 &&
                           !n.hide_from_visibility_tree);
        }

        //for reference in other geometrical nodes
        public override bool CanUpdateBoundingBox(IEnumerable<LORRAVIA.CAD3DNode> children, string role)
        {
            // The base graph decides first. A slope role is then allowed as well when the base
            // refuses.
            bool val = base.CanUpdateBoundingBox(children, role);

            if (!val)
            {
                val = (role == SLOPE_ROLE);
            }

            return val;
        }



        /// <summary>
        /// In this graph the override changes no external-piece flags. A null array returns early,
        /// and any other input also ends without changes.
        /// </summary>
        protected override void updateIsExternalPiece(bool isExternal, params LORRAVIA.CAD3DNode[] nodes)
        {
            if (nodes == null)
                return;
        }

        /// <summary>
        /// This returns the model leaves that can be intersected with a plane to make slices:
        /// material regions, slopes, seeders, barriers and primitive geometry.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<LORRAVIA.GeometryNode> GetCutableNodes()
        {
            // The leaves go into a HashSet, so each membership test below is a hash lookup instead
            // of a rerun of the leaf query.
            var modelLeaves = getModelLeaves();
            HashSet<LORRAVIA.GeometryNode> modelLeavesHash = new HashSet<LORRAVIA.GeometryNode>(modelLeaves);

            // Results keep the order of GeometryNodes. A node must be a model leaf and be a
            // material region, slope, seeder, barrier or primitive node.
            return this.GeometryNodes.Cast<LORRAVIA.GeometryNode>().Where( n => modelLeavesHash.Contains(n) && (n is MaterialRegionNode || n is RocfallSlopeNode || n is SeederNode || n is BarrierNode || n is PrimitiveGeomNode));
        }
        /// <summary>
        /// Gets GeometryNodes that are after the Exterior but before the BoundaryApplications in the model tree. This is OR'd together in the geometry queries. Used for the Section Commands
        /// </summary>
        /// <returns></returns>
        public IEnumerable<LORRAVIA.GeometryNode> getGeometryBeforeSplit()
        {
            // Keeps volumes with the geology or excavation role that are not split pieces and have
            // no transformation, difference, union or intersection children.
            return GeometryNodes.Cast<LORRAVIA.GeometryNode>()
                .Where(gn => (gn.Role == "Geology" || gn.Role == LORRAVIA.CAD3DGraph.EXCAVATION_ROLE))
                .Where(gn => LORRAVIA.Geometer.IsVolume(gn.CleanEntity))
                .Where(gn => !(gn is LORRAVIA.SplittedGeometryNode) && !gn.Children.Any(on => (on is LORRAVIA.TransformationNode) || (on is LORRAVIA.DifferenceNode) || (on is LORRAVIA.UnionNode) || (on is LORRAVIA.IntersectionNode)));
        }

        /// <summary>
        /// Get GeometryNodes that have the water surface role.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<LORRAVIA.GeometryNode> getWaterSurfaces()
        {
            // Matches by role value, so any geometry node class carrying the water surface role is
            // returned.
            return GeometryNodes.Cast<LORRAVIA.GeometryNode>().Where(n => n.Role == LORRAVIA.CAD3DGraph.WATERSURFACE_ROLE);
        }

        public LORRAVIA.PrimitiveGeomNode ConvertToPrimitiveGeom(LORRAVIA.GeometryNode input, bool initialize_later)
        {
            if (input == null)
                return null;
            // Null input gives null. The node is rebuilt from the input's clean entity with no
            // original entity, and it requires subentities only when the input's Sub is non-null.
            // This overload does not add the node to the graph.
            return ConvertToPrimitiveGeom(null, input.CleanEntity, input.Name, input.Role, input.AppliedProperties, input.Sub != null, initialize_later);

        }

        public LORRAVIA.PrimitiveGeomNode ConvertToPrimitiveGeom(devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, string name, string role, LORRAVIA.StageFactors.StageDictionary<LORRAVIA.PropertyData> properties, bool requires_subentities, bool initializeLater)
        {
            PrimitiveGeomNode node;
            // Every call creates a new GUID identifier, so converting the same input twice yields
            // two distinct nodes.
            node = new PrimitiveGeomNode(Guid.NewGuid().ToString(), name : name, origEnt, cleanEnt, this, requires_subentities, initializeLater);

            node.Role = role;
            if (properties != null)
            {
                // The cast treats the stage dictionary as a SortedDictionary keyed by Stage, so
                // properties are applied in ascending stage order. A null dictionary applies no
                // properties.
                foreach (var item in (SortedDictionary<Stage, LORRAVIA.PropertyData>)properties)
                {
                    node.ApplyProperty(item.Key, item.Value);
                }
            }
            return node;
        }


        public LORRAVIA.PredividedExternalPieceNode addPredividedExternalPiece(devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, string name, string role, LORRAVIA.PropertyData appliedProperty, bool initializeLater)
        {
            LORRAVIA.PredividedExternalPieceNode node = null;

            node = new PredividedExternalPieceNode(Guid.NewGuid().ToString(), name, origEnt, cleanEnt, this, initializeLater);
            node.Role = role;

            // One property is applied to every stage.
            node.ApplyPropertyForAllStages(appliedProperty);
 
            // Unlike ConvertToPrimitiveGeom, this node is added to the graph straight away.
            NodesWritable.Add(node);
            return node;
        }

        public virtual PlaneQueryNode addPlaneQuery(devDept.Geometry.Plane plane, string name, int resultMaterial, bool initializeLater)
        {
            // Forwards with no label.
            return addPlaneQuery(plane, name, null, resultMaterial, initializeLater);
        }

        public virtual PlaneQueryNode addPlaneQuery(devDept.Geometry.Plane plane, string name, LORRAVIA.LabelModel label, int resultMaterial, bool initializeLater)
        {
            PlaneQueryNode node = new PlaneQueryNode(plane, Guid.NewGuid().ToString(), name, label, this, resultMaterial, initializeLater);
            // The plane is intersected with the bounding volume before the node is added, so it
            // enters Nodes with its triangles already computed.
            node.IntersectWithBoundingVolume(computeTriangles: true);
            NodesWritable.Add(node);
            return node;
        }

        public override LORRAVIA.UndoableAction DeleteMultipleNodesAction(IReadOnlyList<LORRAVIA.CAD3DNode> nodes)
        {
            // Deletion of several nodes is bound to the Rocfall project.
            return new DeleteMultipleNodesAction(Rocfall3Proj, nodes);
        }



        /// <summary>
        /// Adds a new node representing the Rocfall Slope
        /// </summary>
        /// <param name="cleanEnt"></param>
        /// <param name="origEnt"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public RocfallSlopeNode addRocfallSlopeNode(devDept.Eyeshot.Entities.Entity cleanEnt, devDept.Eyeshot.Entities.Entity origEnt, string name)
        {
            // Adding the slope to NodesWritable triggers the provider's handler, which raises its
            // event with this slope's clean mesh, or null if that entity is not a Mesh.
            RocfallSlopeNode slope = new RocfallSlopeNode(Guid.NewGuid().ToString(), name, cleanEnt, origEnt, this, false);
            slope.Role = SLOPE_ROLE;
            NodesWritable.Add(slope);
            return slope;
        }
        /// <summary>
        /// Adds a new operation node representing the Slope Generation Operation
        /// </summary>
        /// <param name="gn"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        public RocfallSlopeOperationNode addRocfallSlopeOperationNode(LORRAVIA.GeometryNode gn, out string log)
        {
            // log is always null on return from this method. A null gn returns null without
            // creating anything.
            log = null;
            if (gn == null)
                return null;

            RocfallSlopeOperationNode node = new RocfallSlopeOperationNode(gn, this);
            node.Role = SLOPE_ROLE;

            // Nothing is added to the graph unless perform succeeds. A failed perform returns
            // null.
            bool performSuccess = node.perform();
            if (performSuccess)
            {
                // The count passed is twice the number of children. For example, 3 children pass
                // 6, and the base decides whether that warrants a long operation.
                var should_use_long_node_list_operation = getShouldBeginLongNodeListOperation(node.Children.Count * 2);
                if (should_use_long_node_list_operation)
                {
                    beginLongNodeListOperation();
                }

                // The operation node is added before its children, inside the long-operation
                // bracket when one was begun. The bracket is ended only if it was begun.
                NodesWritable.Add(node);
                foreach (var child in node.Children)
                {
                    NodesWritable.Add(child);
                }
                if (should_use_long_node_list_operation)
                {
                    endLongNodeListOperation();
                }
            }

            if (performSuccess == false)
                return null;
            return node;
        }


        public SeederNode addSeederNode(string name, devDept.Eyeshot.Entities.Entity meshEntity, SeederData data, SeederParameters spParams)
        {
            // The role is set before the node is added, so handlers on Nodes already see the
            // seeder role.
            var node = new SeederNode(Guid.NewGuid().ToString(), name, data, spParams, this, false);

            node.Role = SEEDER_ROLE;

            NodesWritable.Add(node);
            return node;
        }

        public BarrierNode addBarrierNode(string name, devDept.Eyeshot.Entities.Entity meshEntity, BarrierData data, BarrierParameters barrierParams)
        {
            // The role is likewise set before the barrier node enters Nodes.
            var node = new BarrierNode(Guid.NewGuid().ToString(), name, null, data, barrierParams, this, false);

            node.Role = BARRIER_ROLE;

            NodesWritable.Add(node);
            return node;
        }

        /// <summary>
        /// requests all the BarrierNodes in the graph.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<BarrierNode> GetBarrierNodes()
        {
            // Yields the barrier nodes lazily, in Nodes order, each time it is enumerated.
            return this.Nodes.OfType<BarrierNode>();
        }

        /// <summary>
        /// Requests the AutoAssignedMaterialsNode if it exists in the graph.
        /// </summary>
        /// <returns></returns>
        public AutoAssignedMaterialRegionNode GetAutoAssignedMaterialsNode()
        {
            // Returns the first auto-assigned material region node, or null when the graph has
            // none.
            return this.Nodes.Where(x =>  x is AutoAssignedMaterialRegionNode).FirstOrDefault() as AutoAssignedMaterialRegionNode;
        }
    }
}
