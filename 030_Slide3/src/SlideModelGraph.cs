/*
 * Extends the CAD graph for slope models. The constructor sets which node types fill the load,
 * water, anisotropic and focus search roles, then builds one filtered live view over the shared
 * Nodes collection for each kind of slope node, and registers each view with the base graph. Loads
 * go through addLoad, which attaches the operation to its parents before performing it and
 * detaches it again if it fails. Property lookups here read only the first stage of the project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The model graph of a slope: the geometry nodes of the model plus the slope-specific nodes
    /// (water, tension crack, weak layer, user-defined and anisotropic surfaces, focus search
    /// regions, loads and boreholes), each kind listed in its own filtered view of the nodes.
    /// </summary>
    public class SlideModelGraph : CAD3DGraph
    {
        /// <summary>
        /// The role name is passed as both of the first two arguments to Roles.Add in the
        /// constructor.
        /// </summary>
        public static string FOCUSSEARCH_ROLE { get { return "Focus Search"; } }

        /// <summary>
        /// Created once in the constructor with this graph, then returned by both BoreholeContainer
        /// and the borehole_container override.
        /// </summary>
        private readonly BoreholeContainer _boreholeContainer;

        /// <summary>
        /// Each source stays in a field next to the view built from it.
        /// </summary>
        private CollectionViewSource _waterSource;
        private CollectionViewSource _waterByLocationSource;
        private CollectionViewSource _anisotropicSource;
        private CollectionViewSource _anisotropicByLocationSource;
        private CollectionViewSource _tensionCrackSource;
        private CollectionViewSource _tensionCrackByLocationSource;
        private CollectionViewSource _weakLayerSource;
        private CollectionViewSource _weakLayerByLocationSource;
        private CollectionViewSource _userDefinedSurfaceSource;
        private CollectionViewSource _focusSearchSource;

        public SlideModelGraph(SlideProject proj, ILongActionHandler longActionHandler, GeometrySettings settings)
            : base(proj, longActionHandler, settings)
        {
            _boreholeContainer = new BoreholeContainer(this);

            Roles.SetApplicableTypes("LOAD_ROLE", typeof(LoadGeometryNode));
            Roles.SetApplicableTypes("WATERSURFACE_ROLE", typeof(WaterSurfaceGeometryNode), typeof(WaterSurfaceByLocationNode));
            Roles.SetApplicableTypes("ANISOTROPICSURFACE_ROLE", typeof(AnisotropicSurfaceGeometryNode), typeof(AnisotropicSurfaceByLocationNode));
            Roles.Add(FOCUSSEARCH_ROLE, FOCUSSEARCH_ROLE, typeof(FocusSearchGeometryNode));

            // Each combined view takes both the geometry and the by-location type, while each
            // ByLocation view takes only the by-location type, so a by-location node appears in
            // two views.
            WaterSurfaceNodes = makeNodeView(out _waterSource, n => n is WaterSurfaceGeometryNode || n is WaterSurfaceByLocationNode);
            WaterSurfaceByLocationNodes = makeNodeView(out _waterByLocationSource, n => n is WaterSurfaceByLocationNode);
            AnisotropicSurfaceNodes = makeNodeView(out _anisotropicSource, n => n is AnisotropicSurfaceGeometryNode || n is AnisotropicSurfaceByLocationNode);
            AnisotropicSurfaceByLocationNodes = makeNodeView(out _anisotropicByLocationSource, n => n is AnisotropicSurfaceByLocationNode);
            TensionCrackNodes = makeNodeView(out _tensionCrackSource, n => n is TensionCrackGeometryNode || n is TensionCrackByLocationNode);
            TensionCrackByLocationNodes = makeNodeView(out _tensionCrackByLocationSource, n => n is TensionCrackByLocationNode);
            WeakLayerSurfaceNodes = makeNodeView(out _weakLayerSource, n => n is WeakLayerSurfaceGeometryNode || n is WeakLayerSurfaceByLocationNode);
            WeakLayerSurfaceByLocationNodes = makeNodeView(out _weakLayerByLocationSource, n => n is WeakLayerSurfaceByLocationNode);
            UserDefinedSurfaceNodes = makeNodeView(out _userDefinedSurfaceSource, n => n is UserDefinedSurfaceGeometryNode);
            FocusSearchRegionNodes = makeNodeView(out _focusSearchSource, n => n is FocusSearchGeometryNode);
        }

        /// <summary>
        /// A view over the graph's nodes keeping the nodes that pass filter; the graph keeps it
        /// refreshed as nodes change.
        /// </summary>
        private ICollectionView makeNodeView(out CollectionViewSource source, Predicate<object> filter)
        {
            source = new CollectionViewSource();
            // The source is the graph's own Nodes collection, so every view filters the same live
            // list.
            source.Source = Nodes;
            ICollectionView view = source.View;
            view.Filter = filter;
            // The filter is set before registration, so the registered view already excludes other
            // node kinds.
            registerNodeCollectionView(view);
            return view;
        }

        public SlideProject SlideProj
        {
            // The cast throws if the staged project is not a SlideProject.
            get { return (SlideProject)StagedProject; }
        }

        public BoreholeContainer BoreholeContainer
        {
            get { return _boreholeContainer; }
        }

        public override BoreholeContainer borehole_container { get => BoreholeContainer; }

        #region Node views
        public ICollectionView WaterSurfaceNodes { get; private set; }
        public ICollectionView WaterSurfaceByLocationNodes { get; private set; }
        public ICollectionView AnisotropicSurfaceNodes { get; private set; }
        public ICollectionView AnisotropicSurfaceByLocationNodes { get; private set; }
        public ICollectionView TensionCrackNodes { get; private set; }
        public ICollectionView TensionCrackByLocationNodes { get; private set; }
        public ICollectionView WeakLayerSurfaceNodes { get; private set; }
        public ICollectionView WeakLayerSurfaceByLocationNodes { get; private set; }
        public ICollectionView UserDefinedSurfaceNodes { get; private set; }
        public ICollectionView FocusSearchRegionNodes { get; private set; }
        #endregion Node views

        /// <summary>
        /// The property applied to the node at the first (only) stage of the slope.
        /// </summary>
        public PropertyData AppliedProperty(CAD3DNode node)
        {
            var gn = node as GeometryNode;
            // Non-geometry nodes, and projects without stages, give null.
            if (gn == null || !StagedProject.Stages.Any())
                return null;
            return gn.AppliedProperties[StagedProject.Stages[0]];
        }

        public IEnumerable<CAD3DNode> getLoadOperationNodes()
        {
            // Lazy: the filter runs again on each enumeration and includes subclasses of
            // LoadOperationNode.
            return Nodes.Where(n => n is LoadOperationNode);
        }

        /// <summary>
        /// Applies a load to the given parts of the parent nodes and adds the load operation and
        /// its children to the graph. Returns null when the operation can't be performed, leaving
        /// the parents as they were.
        /// </summary>
        public SlideLoadOperationNode addLoad(IList<GeometryNode> parents, IList<EntityPiece> surface, IList<EntityPiece> edges,
            IList<EntityPiece> vertices, SlideLoadConditions appliedProperty, BoundaryApplicationDuration duration,
            GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null)
        {
            // Stays null unless perform succeeds.
            SlideLoadOperationNode node = null;
            // Surface pieces come first, then edges, then vertices, and a null list is skipped; 3
            // is only the starting capacity.
            var sub_entities = new List<EntityPiece>(3);
            if (surface != null) { sub_entities.AddRange(surface); }
            if (edges != null) { sub_entities.AddRange(edges); }
            if (vertices != null) { sub_entities.AddRange(vertices); }

            SlideLoadOperationNode loadOp = new SlideLoadOperationNode(Guid.NewGuid().ToString(), "<load>", parents, sub_entities,
                appliedProperty, duration, this, imprint_operand, imprint_nodes, params_);

            // Parents are attached before perform runs, and the failure branch detaches them
            // again, so a failed load leaves no link on any parent.
            foreach (GeometryNode g in parents)
            {
                g.attachOperation(loadOp);
            }
            if (loadOp.perform())
            {
                // The count is the operation plus its children, for example 1 + 4 = 5 nodes; begin
                // and end wrap exactly these adds when the base asks for a long list operation.
                bool should_begin_longop = getShouldBeginLongNodeListOperation(1 + loadOp.Children.Count);
                if (should_begin_longop) { beginLongNodeListOperation(); }
                // The operation is added before its children.
                NodesWritable.Add(loadOp);
                foreach (GeometryNode child in loadOp.Children)
                {
                    NodesWritable.Add(child);
                }
                if (should_begin_longop) { endLongNodeListOperation(); }

                node = loadOp;
            }
            else
            {
                foreach (GeometryNode g in parents)
                {
                    g.detachOperation(loadOp);
                }
            }

            return node;
        }

        /// <summary>
        /// Makes a user-defined results volume from the entities, named uniquely after name, with
        /// the role and the property at every stage. It joins the graph's nodes when
        /// addNodeToDatabase is set; otherwise the caller adds it.
        /// </summary>
        public Model.UserDefinedResultsVolumeNode addUserDefinedResultsVolume(devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt,
            string name, string role, PropertyData appliedProperty, bool requiresSubEntities, bool initializeLater,
            PrimitiveParameters parameters = null, bool addNodeToDatabase = true)
        {
            string uid = Guid.NewGuid().ToString();
            // The requested name may be changed to keep it unique among the graph's node names.
            string saneName = NodeNames.AddOrMakeUniqueName(uid, name);
            var node = new Model.UserDefinedResultsVolumeNode(uid, saneName, origEnt, cleanEnt, this, requiresSubEntities, initializeLater, parameters);
            node.Role = role;
            // The same property is applied to every stage, not only the first.
            node.ApplyPropertyForAllStages(appliedProperty);
            // When this is false, the node is not in Nodes, so none of the views see it.
            if (addNodeToDatabase)
            {
                NodesWritable.Add(node);
            }
            return node;
        }

        /// <summary>
        /// Any change to the model invalidates the results of a slope analysis.
        /// </summary>
        public override void SetAffectsFlagsForCommonActions(UndoableAction action, object extra_param = null)
        {
            // The flag is added only when absent, so an existing value, even false, is kept; the
            // base method is not called and extra_param is not used.
            if (!action.Affects.ContainsKey(Project.AFFECTS_RESULTS))
                action.Affects.Add(Project.AFFECTS_RESULTS, true);
        }

        /// <summary>
        /// Only operation, geology, excavation and construction nodes can be pieces of the
        /// external.
        /// </summary>
        protected override void updateIsExternalPiece(bool isExternal, params CAD3DNode[] nodes)
        {
            // Null or empty input returns before any sort.
            if (nodes == null || !nodes.Any())
            {
                return;
            }
            topoSort(nodes, true, true, out IList<CAD3DNode> sorted_list);
            foreach (var node in sorted_list)
            {
                bool should_be_ext = isExternal;
                // && binds tighter than ||, so a node is kept from being external if it is one of
                // the four listed types, or if its role is none of the four roles; a
                // DiscardedGeometryNode with the geology role, for example, is still not external.
                if (node is PropertyApplicatorNode ||
                    node is DiscardedOperationNode ||
                    node is BoundaryApplicationGeometryNode ||
                    node is DiscardedGeometryNode ||
                    node.Role != OPERATION_ROLE &&
                    node.Role != GEOLOGY_ROLE &&
                    node.Role != EXCAVATION_ROLE &&
                    node.Role != CONSTRUCTION_ROLE)
                {
                    should_be_ext = false;
                }

                // Every sorted node gets a value written, including nodes forced to false.
                CAD3DGraph.SetIsExternalPiece(node, should_be_ext);
            }
        }

        public override UndoableAction DeleteMultipleNodesAction(IReadOnlyList<CAD3DNode> nodes)
        {
            // Goes through SlideProj, so the same cast rule applies.
            return new DeleteSlideNodesAction(SlideProj, nodes);
        }

        /// <summary>
        /// Deleting nodes of a slope invalidates its results.
        /// </summary>
        private class DeleteSlideNodesAction : LORRAVIA.DeleteMultipleNodesAction
        {
            /// <summary>
            /// Hands the base the project's geometry graph, with both flags set to true.
            /// </summary>
            public DeleteSlideNodesAction(SlideProject proj, IReadOnlyList<CAD3DNode> nodes) : base(nodes, proj.GeomGraph, true, true)
            {
            }
        }
    }
}
