/*
 * Holds part of the state of a 3D geometry graph and some helpers that work on it. The state
 * covers the node collection, three filtered views over it for curves, surfaces and volumes,
 * per-axis sorted bounding-box maps, a role registry and a cache of node UIDs whose data is needed
 * at once. The constructor registers the roles and then builds the views on the read-only Nodes
 * wrapper. It also hooks the preview collection-changed event so that loading runs and the UID
 * cache is reset on every change. The boundary sub-entity lookups read a PropertyApplicatorNode's
 * pieces and pass them through the virtual GetMappedSubenties hook so that subclasses can remap
 * them. GetApplicableSurfaceGeometryForSpecialSurfaces picks surface geometry either from the
 * current selection or from every open surface in the model.
 */
using EntityOperators.Map;
using static EntityOperators.MeshUtility;
using LORRAVIA.Bolts;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace LORRAVIA
{
    public abstract partial class CAD3DGraph : PropertyChangedRaiser, IGraphGeometryNodeCollection
    {
        /// <summary>
        /// Set of node UIDs whose data must be loaded at once, filled lazily by
        /// is_node_immediately_required. Null means stale: it is reset in the preview
        /// collection-changed handler and by SetImmediatelyRequiredUIDCacheNull, and rebuilt on the
        /// next query.
        /// </summary>
        private HashSet<string> _immediately_required_uid_cache;
        private PropertyData DefaultPropertyData_;
        private DischargeSectionData discharge_property_;
        private WaterSurfaceData borehole_water_settings_;
        public bool SuppressViewUpdates;
        private IDNodeMap _idToNode;
        private IDNodeLightMap _idToNodeLight;
        public EventHandler<NotifyCollectionChangedEventArgs> GeometryNodesCollectionChanged;
        private CollectionViewSource _curveSource;
        private CollectionViewSource _surfaceSource;
        private CollectionViewSource _volumeSource;
        private int _longNodeListLevel;
        private bool _disableNodeChildrenChangedEvent;
        public NotifyCollectionChangedEventHandler NodeChildrenChanged;
        private bool _loadingNodesFromFileForBoundingBox;
        protected bool canDivideWithoutExternal;
        private const string EXTERNAL_NON_DELETABLE_MSG = "The geometry marked as 'External' cannot be translated, rotated, etc.";
        protected GeometryNode _external;
        private devDept.Eyeshot.Entities.Mesh _external_shell;
        /// <summary>
        /// Display name registered under the key "GEOLOGY_ROLE" in the constructor.
        /// </summary>
        public const string GEOLOGY_ROLE = "Geology";

        public abstract void SetAffectsFlagsForCommonActions(UndoableAction action, object extra_param = null);

        protected abstract void updateIsExternalPiece(bool isExternal, params CAD3DNode[] nodes);

        public abstract UndoableAction DeleteMultipleNodesAction(IReadOnlyList<CAD3DNode> nodes);

        /// <summary>
        /// Returns null by default, meaning no inverse map is available, so callers must handle
        /// null unless an override supplies a map.
        /// </summary>
        public virtual Dictionary<string, string> GetInverseImprintedGeometryMap()
        {
            return null;
        }

        /// <summary>
        /// Identity mapping by default: the node passed in is returned unchanged.
        /// </summary>
        public virtual GeometryNode GetMapped(GeometryNode to_map)
        {
            return to_map;
        }

        /// <summary>
        /// Hook called by both GetSubentitiesOnBoundary overloads and by GetSubentityOnBoundary
        /// after the raw piece and index lists are fetched. The default leaves both refs untouched.
        /// An override may replace them or set them to null, and every caller checks for null
        /// afterwards.
        /// </summary>
        public virtual void GetMappedSubenties(BoundaryApplicationGeometryNode to_map, ref List<EntityPiece> entities, ref List<int> indices)
        {
        }

        /// <summary>
        /// Decides whether a node is cut off from propagation. A null node gives false, not true.
        /// For a boundary application node that has a parent operation, the parent is judged
        /// instead of the node. Example: a boundary node whose parent operation does not implement
        /// IPropagatable gives true, and a parent whose CanPropagate() is true gives false.
        /// </summary>
        public static bool IsNotConnectedToPropagatable(GeometryNode gn)
        {
            if (gn == null)
            {
                return false;
            }
            if (gn is BoundaryApplicationGeometryNode && gn.ParentOperation != null)
            {
                OperationNode parentOperation = gn.ParentOperation;
                if (!(parentOperation is IPropagatable))
                {
                    return true;
                }
                return !(parentOperation as IPropagatable).CanPropagate();
            }
            // Covers every other node, including boundary application nodes with no parent
            // operation: a node that is not IPropagatable counts as not connected.
            if (!(gn is IPropagatable))
            {
                return true;
            }
            return !(gn as IPropagatable).CanPropagate();
        }

        /// <summary>
        /// True only when the node implements IFacePreservable and reports constraints; null and
        /// every other type give false.
        /// </summary>
        public static bool IsConstrained(GeometryNode g)
        {
            if (g == null)
            {
                return false;
            }
            IFacePreservable preservable = g as IFacePreservable;
            return preservable != null && preservable.HasConstraints();
        }

        /// <summary>
        /// Builds a UID-keyed set from the list overload's result. It goes over every piece in the
        /// returned list, not only those the index list points to. Pieces that are null, have no
        /// node, or have a null or empty UID are skipped. When all are skipped the method returns
        /// false, but id2pcs is then an empty set rather than null.
        /// </summary>
        public virtual bool GetSubentitiesOnBoundary(BoundaryApplicationGeometryNode node, out KeyedHashset<string, EntityPiece> id2pcs)
        {
            id2pcs = null;
            List<EntityPiece> pieces;
            List<int> indices;
            if (!GetSubentitiesOnBoundary(node, out pieces, out indices))
            {
                return false;
            }
            id2pcs = new KeyedHashset<string, EntityPiece>();
            foreach (EntityPiece piece in pieces.Where(pc => !string.IsNullOrEmpty(pc?.ViewIndependentNode?.UID)))
            {
                id2pcs.Add(piece.ViewIndependentNode.UID, piece);
            }
            return id2pcs.Any();
        }

        /// <summary>
        /// Succeeds only when the node has a non-empty SubEntityPieceIdx and its parent operation
        /// is a PropertyApplicatorNode with non-empty SubEntityPieces. The outputs are those same
        /// list references, not copies, before the mapping hook runs. On any early false both
        /// outputs stay null.
        /// </summary>
        public virtual bool GetSubentitiesOnBoundary(BoundaryApplicationGeometryNode node, out List<EntityPiece> pcs_out, out List<int> idx_out)
        {
            pcs_out = null;
            idx_out = null;
            if (node?.SubEntityPieceIdx == null || !node.SubEntityPieceIdx.Any())
            {
                return false;
            }
            PropertyApplicatorNode applicator = node.ParentOperation as PropertyApplicatorNode;
            if (applicator == null)
            {
                return false;
            }
            if (applicator.SubEntityPieces == null || !applicator.SubEntityPieces.Any())
            {
                return false;
            }
            pcs_out = applicator.SubEntityPieces;
            idx_out = node.SubEntityPieceIdx;
            GetMappedSubenties(node, ref pcs_out, ref idx_out);
            // The hook may null either list, so success is re-checked after mapping.
            return pcs_out != null && idx_out != null;
        }

        /// <summary>
        /// Unlike the list overload, id indexes straight into the (possibly mapped) pieces list and
        /// does not go through the index list. Empty lists are not rejected up front; the range
        /// check covers them. Example: with 3 pieces, ids 0 to 2 return a piece, while id 3 or -1
        /// returns null.
        /// </summary>
        public virtual EntityPiece GetSubentityOnBoundary(BoundaryApplicationGeometryNode node, int id)
        {
            if (node == null || node.ParentOperation == null || !(node.ParentOperation is PropertyApplicatorNode))
            {
                return null;
            }
            List<EntityPiece> pieces = (node.ParentOperation as PropertyApplicatorNode).SubEntityPieces;
            List<int> indices = node.SubEntityPieceIdx;
            if (pieces == null || indices == null)
            {
                return null;
            }
            // Only pieces is checked after mapping; indices is fetched for the hook but not used
            // to pick the result.
            GetMappedSubenties(node, ref pieces, ref indices);
            if (pieces == null || id < 0 || id >= pieces.Count)
            {
                return null;
            }
            return pieces[id];
        }

        /// <summary>
        /// If anything is selected, the surfaces come from the selection; otherwise every usable
        /// open surface in the model is taken. Both paths overwrite surface_geometry. On false,
        /// error_message holds the reason and the project's ActiveOperation has been set to "Idle".
        /// </summary>
        public bool GetApplicableSurfaceGeometryForSpecialSurfaces(CAD3DProject proj, ref List<GeometryNode> surface_geometry, string entity_name, ref string error_message)
        {
            if (GeometryDisplayControl.SelectedGeometry.Any())
            {
                if (!FindAndCreateSurfacesFromSelected(proj, out surface_geometry, entity_name, ref error_message))
                {
                    return false;
                }
            }
            else if (!FindSurfacesWithinModel(proj, out surface_geometry, entity_name, ref error_message))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits the selection into two parts. Whole surface nodes go straight into
        /// surface_geometry. The remaining pieces are meshed, every mesh must be open, and each one
        /// is shown as a labelled preview. Each failure branch clears the selection and sets
        /// ActiveOperation to "Idle" before returning false.
        /// </summary>
        private bool FindAndCreateSurfacesFromSelected(CAD3DProject proj, out List<GeometryNode> surface_geometry, string entity_name, ref string error_message)
        {
            surface_geometry = new List<GeometryNode>();
            List<devDept.Eyeshot.Entities.Mesh> meshes = new List<devDept.Eyeshot.Entities.Mesh>();
            List<devDept.Eyeshot.Entities.Mesh> openMeshes = new List<devDept.Eyeshot.Entities.Mesh>();
            if (GeometryDisplayControl.SelectedGeometry.Any())
            {
                // A null result means some selected item could not be split into disjoint parts,
                // or is a whole open surface that is not in the surfaces view.
                List<IViewIndependentEntityWrapper> selectedFaces = GetSelectedOpenSurfaces(proj, out surface_geometry);
                if (selectedFaces == null)
                {
                    error_message = string.Format("Cannot create {0} from selected surfaces/entities.", entity_name);
                    GeometryDisplayControl.ClearSelection(this);
                    proj.ActiveOperation = "Idle";
                    return false;
                }
                // With no leftover pieces this block is skipped, so a selection made only of whole
                // surfaces needs no meshing.
                if (selectedFaces.Count > 0 && Geometer.getSurfaceMeshFromSelectedFaces(selectedFaces, out meshes))
                {
                    // The capacity of 1 is only an initial size; one preview is added per open
                    // mesh.
                    var previews = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                    int invalidCount = 0;
                    for (int i = 0; i < meshes.Count; i++)
                    {
                        if (Geometer.IsOpenSurface(meshes[i]))
                        {
                            // Preview labels are numbered by mesh index, so the meshes read
                            // "Preview: name: 0", "Preview: name: 1" and so on.
                            previews.Add(new Tuple<Entity, string, PropertyData, LabelModel>(meshes[i], string.Format("Preview: {0}: {1}", entity_name, i.ToString()), null, null));
                            openMeshes.Add(meshes[i]);
                        }
                        else
                        {
                            invalidCount++;
                        }
                    }
                    // A single closed mesh rejects the whole selection, and no preview is shown
                    // because SetPreview has not yet run.
                    if (invalidCount > 0)
                    {
                        error_message = string.Format("Some selected surfaces could not be turned into a valid {0}.", entity_name);
                        GeometryDisplayControl.ClearSelection(this);
                        proj.ActiveOperation = "Idle";
                        return false;
                    }
                    TemporaryGeom.SetPreview(previews, false, true, null, false, null, false, false, 0.15, false, 2d);
                }
            }
            // Fails only when nothing was taken as a whole surface and no open mesh came out of
            // the pieces. Example: selecting one whole surface node gives surface_geometry a count
            // of 1 and returns true with no meshes.
            if (GeometryDisplayControl.SelectedGeometry.Any() && !surface_geometry.Any())
            {
                if (openMeshes == null || !openMeshes.Any())
                {
                    error_message = string.Format("Cannot create {0} from selected surfaces/entities.", entity_name);
                    GeometryDisplayControl.ClearSelection(this);
                    proj.ActiveOperation = "Idle";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes every node in the surfaces view whose CleanEntity is set. The selection is not
        /// cleared here, since this path runs when nothing is selected.
        /// </summary>
        private bool FindSurfacesWithinModel(CAD3DProject proj, out List<GeometryNode> surface_geometry, string entity_name, ref string error_message)
        {
            surface_geometry = GeometryNodesSurfaces.Cast<GeometryNode>().Where(gn => gn.CleanEntity != null).ToList();
            if (!surface_geometry.Any())
            {
                error_message = string.Format("Cannot create {0} from any entities within the model.", entity_name);
                proj.ActiveOperation = "Idle";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the selected items that still need meshing and puts whole surface nodes into the
        /// out list. Any failure returns null, and the out list may then already hold some nodes.
        /// </summary>
        private List<IViewIndependentEntityWrapper> GetSelectedOpenSurfaces(CAD3DProject proj, out List<GeometryNode> valid_non_entity_piece_nodes)
        {
            valid_non_entity_piece_nodes = new List<GeometryNode>();
            // The selection is read through proj.GeomGraph, not through this graph's own
            // GeometryDisplayControl.
            List<IViewIndependentEntityWrapper> selected = proj.GeomGraph.GeometryDisplayControl.SelectedGeometry.ToList();
            List<IViewIndependentEntityWrapper> wholeSurfaces = new List<IViewIndependentEntityWrapper>();
            foreach (IViewIndependentEntityWrapper wrapper in selected)
            {
                // Every selected entity is meshed and split into connected parts; a null split
                // aborts the whole lookup.
                List<devDept.Eyeshot.Entities.Mesh> disjoint = Tri.FindDisjoint(Geometer.ConvertToMesh(wrapper.Entity, null, false, true));
                if (disjoint == null)
                {
                    return null;
                }
                // GetType() compares the exact type, so only plain EntityPiece instances are
                // excluded here, not types derived from it. An item counts as a whole surface only
                // if it is open and forms exactly one connected part.
                if (wrapper.GetType() != typeof(EntityPiece) && Geometer.IsOpenSurface(wrapper.Entity) && disjoint.Count == 1)
                {
                    // A whole open surface outside the surfaces view (for example one with a
                    // discarded child or a non-geometry role) aborts the lookup instead of being
                    // meshed.
                    if (!GeometryNodesSurfaces.Contains(wrapper))
                    {
                        return null;
                    }
                    valid_non_entity_piece_nodes.Add(wrapper.ViewIndependentNode);
                    wholeSurfaces.Add(wrapper);
                }
            }
            // Removal happens in a second loop because removing from selected while the first
            // foreach walks it would throw.
            foreach (IViewIndependentEntityWrapper wrapper in wholeSurfaces)
            {
                selected.Remove(wrapper);
            }
            return selected;
        }

        public bool load_leaf_nodes_when_changed = true;
        private Vector3D _globalOffset = new Vector3D(0d, 0d, 0d);
        /// <summary>
        /// SortedDictionary keeps its double keys in ascending order per axis, and the list value
        /// lets several nodes share one coordinate.
        /// </summary>
        private SortedDictionary<double, List<GeometryNode>> _sortedBoxMinX = new SortedDictionary<double, List<GeometryNode>>();
        private SortedDictionary<double, List<GeometryNode>> _sortedBoxMinY = new SortedDictionary<double, List<GeometryNode>>();
        private SortedDictionary<double, List<GeometryNode>> _sortedBoxMinZ = new SortedDictionary<double, List<GeometryNode>>();
        private SortedDictionary<double, List<GeometryNode>> _sortedBoxMaxX = new SortedDictionary<double, List<GeometryNode>>();
        private SortedDictionary<double, List<GeometryNode>> _sortedBoxMaxY = new SortedDictionary<double, List<GeometryNode>>();
        private SortedDictionary<double, List<GeometryNode>> _sortedBoxMaxZ = new SortedDictionary<double, List<GeometryNode>>();
        public Dictionary<string, double> Magnitudes = new Dictionary<string, double>();

        /// <summary>
        /// The mutable backing store for nodes. Outside code sees it through the read-only Nodes
        /// wrapper, and the three filtered views are built on that wrapper.
        /// </summary>
        protected SuppressablePreviewableObservableCollection<CAD3DNode> NodesWritable { get; } = new SuppressablePreviewableObservableCollection<CAD3DNode>();

        private IList<ICollectionView> _nodeCollectionViews = new List<ICollectionView>();

        /// <summary>
        /// Each event starts with an empty handler, so raising it never needs a null check.
        /// </summary>
        public event Action<CAD3DGraph, GeometryNode> RaiseGeometryNodeDeleted = (graph, node) => { };
        public event Action<CAD3DGraph, IList<GeometryNode>> RaiseGeometryNodesDeleted = (graph, nodes) => { };
        public event Action<CAD3DGraph, LoadOperationNode> RaiseLoadOperationNodeDeleted = (graph, node) => { };
        public event Action<CAD3DGraph, IList<LoadOperationNode>> RaiseLoadOperationNodesDeleted = (graph, nodes) => { };
        public event Action<CAD3DGraph, IList<LoadOperationNode>> RaiseLoadOperationNodesCreated = (graph, nodes) => { };

        protected KeyedEventProcessor<PropertyChangedExtendedEventArgs> _eventProcs = new KeyedEventProcessor<PropertyChangedExtendedEventArgs>();

        /// <summary>
        /// Order matters here. Nodes must wrap NodesWritable before any CollectionViewSource uses
        /// it as a source. The preview handler is attached last, after the roles and the name
        /// utility exist.
        /// </summary>
        public CAD3DGraph(IStagedProject proj, ILongActionHandler longActionHandler, GeometrySettings geomSettings)
        {
            IsDormant = false;
            GeomSettings = geomSettings;
            // Roles are added as key, display name and applicable node types. Many start with an
            // empty type array, and several of those get their types later through
            // SetApplicableTypes.
            Roles.Add("GEOLOGY_ROLE", GEOLOGY_ROLE, Array.Empty<Type>());
            Roles.Add("GEOLOGY_ROLE_PREDIVIDED", "GeologyPredivided", Array.Empty<Type>());
            Roles.Add("EXCAVATION_ROLE", "Excavation", Array.Empty<Type>());
            Roles.Add("BOUNDARY_ROLE", "Boundary", Array.Empty<Type>());
            Roles.Add("SUPPORT_TAB_ROLE", "Support", Array.Empty<Type>());
            Roles.Add("DISPLACEMENT_ROLE", "Displacement/Restraint", Array.Empty<Type>());
            Roles.Add("GWBC_ROLE", "Ground Water/BC", Array.Empty<Type>());
            Roles.Add("DYNAMIC_BC_ROLE", "Dynamic", Array.Empty<Type>());
            Roles.Add("LOAD_ROLE", "Load/Force", Array.Empty<Type>());
            Roles.Add("LOAD_SUPPORT_ROLE", "Load Support", Array.Empty<Type>());
            Roles.Add("WATER_LOAD_ROLE", "Ponded Water Load", Array.Empty<Type>());
            Roles.Add("TIME_QUERY_ROLE", "Time Query", Array.Empty<Type>());
            Roles.Add("QUERY_ROLE", "Query", Array.Empty<Type>());
            Roles.Add("SLIDE3D_RESULT_ROLE", "Slide3d Result", Array.Empty<Type>());
            Roles.Add("POINT_CLOUD_SURFACE_DATA_ROLE", "Point Cloud Data", new Type[] { typeof(DigitalTerrainModelNode) });
            Roles.Add("LINER_ROLE", "Liner", Array.Empty<Type>());
            Roles.Add("BOLT_ROLE", "Bolt", new Type[] { typeof(ImportedBoltGeometryNode) });
            Roles.Add("BOLT_ROLE", "Bolt", Array.Empty<Type>());
            Roles.Add("PILE_ROLE", "Pile", Array.Empty<Type>());
            Roles.Add("BEAM_ROLE", "Beam", Array.Empty<Type>());
            Roles.Add("WATERSURFACE_ROLE", "Water Surface", Array.Empty<Type>());
            Roles.Add("WATERTABLE_ROLE", "Water Table", Array.Empty<Type>());
            Roles.Add("PIEZOSURFACE_ROLE", "Piezometric Surface", Array.Empty<Type>());
            Roles.Add("DRAWDOWNSURFACE_ROLE", "Drawdown Surface", Array.Empty<Type>());
            Roles.Add("DISCHARGE_ROLE", "Discharge Section", Array.Empty<Type>());
            Roles.Add("PWPINTERPOLATION_ROLE", "PWP Interpolation Surface", Array.Empty<Type>());
            Roles.Add("PWP_POINT_SET", "PWP Interpolation Dataset", Array.Empty<Type>());
            Roles.Add("WICKDRAIN_ROLE", "Wick Drain", Array.Empty<Type>());
            Roles.Add("TENSIONCRACK_ROLE", "Tension Crack", Array.Empty<Type>());
            Roles.Add("ANISOTROPICSURFACE_ROLE", "Anisotropic Surface", Array.Empty<Type>());
            Roles.Add("WEAKLAYERSURFACE_ROLE", "Weak Layer Surface", Array.Empty<Type>());
            Roles.Add("MULTIPLANAR_ROLE", "Multi-planar Search Plane", Array.Empty<Type>());
            Roles.Add("NURB_CP_GRID_ROLE", "NURB Control Point Grid", Array.Empty<Type>());
            Roles.Add("SURFACES_ROLE", "User Defined Surface", Array.Empty<Type>());
            Roles.Add("SLOPELIMIT_ROLE", "Slope Limit", Array.Empty<Type>());
            Roles.Add("SLOPELIMITAREA_ROLE", "Slope Limit Volume", Array.Empty<Type>());
            Roles.Add("SLOPELIMITENTITY_ROLE", "Slope Limit Arbitrary Volume", Array.Empty<Type>());
            Roles.Add("SLOPELIMITNPSURFACE_ROLE", "Slope Limit Non Projection Surface", Array.Empty<Type>());
            Roles.Add("SLOPELIMITZSURFACE_ROLE", "Slope Limit Z Limited Surface", Array.Empty<Type>());
            Roles.Add("DISCRETE_FUNCTION_POINT_SET", "Discrete Function Point Set", Array.Empty<Type>());
            Roles.Add("GRID_SEARCH_ROLE", "Grid Search Role", Array.Empty<Type>());
            Roles.Add("RESULT_ROLE", "Result", Array.Empty<Type>());
            Roles.Add("PRELIMINARY_RESULT_ROLE", "Regions of Interest", Array.Empty<Type>());
            Roles.Add("PROBLEM_ROLE", "Problem", Array.Empty<Type>());
            Roles.Add("QUERY_ROLE", "Query", Array.Empty<Type>());
            Roles.Add("PREVIEW_ROLE", "Preview", Array.Empty<Type>());
            Roles.Add("INVALID_GEOM_ROLE", "Invalid Geometry", Array.Empty<Type>());
            Roles.Add("CLEANED_GEOM_ROLE", "Clean Geometry", Array.Empty<Type>());
            Roles.Add("SSR_AREA_ROLE", "SSR Area", Array.Empty<Type>());
            Roles.Add("TUNNELSEQUENCE_ROLE", "Tunnel Sequence", Array.Empty<Type>());
            Roles.Add("SSR_EXCLUDE_AREA_ROLE", "SSR Exclude Area", Array.Empty<Type>());
            Roles.Add("CONSTRUCTION_ROLE", "Construction", Array.Empty<Type>());
            Roles.Add(MESH_ROLE, "Mesh", Array.Empty<Type>());
            Roles.Add(MESH_QUALITY_ROLE, "Mesh Quality", Array.Empty<Type>());
            Roles.Add(MESH_QUERY_ROLE, "Mesh Query", Array.Empty<Type>());
            Roles.Add(MESH_REFINE_ROLE, "Mesh Refinement", Array.Empty<Type>());
            Roles.Add(JOINTSURFACE_ROLE, "Joint Surface", Array.Empty<Type>());
            Roles.Add("ANNOTATION_ROLE", "Annotation", Array.Empty<Type>());
            Roles.Add("LINER_BC_ROLE", "Liner/BC", Array.Empty<Type>());
            Roles.Add("SECTION_ROLE", "Section Role", Array.Empty<Type>());
            Roles.Add("VISUALIZATION_ROLE", "Visualization Role", Array.Empty<Type>());
            Roles.Add("DISCARDED_ROLE", "Discarded Role", Array.Empty<Type>());
            Roles.Add("BLOCK_MODEL", "Block Model", Array.Empty<Type>());
            TemporaryGeom = new TemporaryGeometry(this);
            this.StagedProject = proj;
            LongActionHandler = longActionHandler;
            GeometryDisplayControl = new ActivePieces("");
            GeometryStagedSelection = new NodeStageSelectionModel(proj);
            _idToNode = new IDNodeMap();
            _idToNodeLight = new IDNodeLightMap(this);
            // The read-only wrapper shares NodesWritable's contents, so the views built on it
            // follow every change to the writable collection.
            Nodes = new ReadOnlySuppressablePreviewableObservableCollection<CAD3DNode>(NodesWritable);
            NodesWritable.CollectionChanged += OnNodesCollectionChanged;

            _curveSource = new CollectionViewSource();
            _curveSource.Source = Nodes;
            GeometryNodesCurves = _curveSource.View;
            // Curves are nodes whose clean entity implements ICurve and whose role is a geometry
            // role. A node with any DiscardedOperationNode child is hidden, while a null Children
            // list counts as not discarded.
            GeometryNodesCurves.Filter = n => n is GeometryNode node
                && node.CleanEntity is ICurve
                && IsGeometryRole(node.Role)
                && (node.Children == null || !node.Children.Any(c => c is DiscardedOperationNode));
            registerNodeCollectionView(GeometryNodesCurves);

            _surfaceSource = new CollectionViewSource();
            _surfaceSource.Source = Nodes;
            GeometryNodesSurfaces = _surfaceSource.View;
            // Same rule as the curve view, but for open surfaces; this is the view that
            // FindSurfacesWithinModel and GetSelectedOpenSurfaces query.
            GeometryNodesSurfaces.Filter = n => n is GeometryNode node
                && Geometer.IsOpenSurface(node.CleanEntity)
                && IsGeometryRole(node.Role)
                && (node.Children == null || !node.Children.Any(c => c is DiscardedOperationNode));
            registerNodeCollectionView(GeometryNodesSurfaces);

            _volumeSource = new CollectionViewSource();
            _volumeSource.Source = Nodes;
            GeometryNodesVolumes = _volumeSource.View;
            // Volumes are nodes whose clean entity is a closed surface. A node with a discarded
            // child drops out of all three views at once.
            GeometryNodesVolumes.Filter = n => n is GeometryNode node
                && Geometer.IsClosedSurface(node.CleanEntity)
                && IsGeometryRole(node.Role)
                && (node.Children == null || !node.Children.Any(c => c is DiscardedOperationNode));
            registerNodeCollectionView(GeometryNodesVolumes);

            _globalOffset = new Vector3D(0d, 0d, 0d);
            ScaleFactor = 1d;
            RelativeScaleFactor = 1d;
            // Geology and construction roles accept the same eight node types.
            Roles.SetApplicableTypes("GEOLOGY_ROLE", new Type[] { typeof(PrimitiveGeomNode), typeof(DerivedGeometryNode), typeof(SplittedGeometryNode), typeof(EdgeImprintedGeometryNode), typeof(VertexImprintedGeometryNode), typeof(SurfaceImprintGeometryNode), typeof(PredividedExternalPieceNode), typeof(RS2SplittedNode) });
            Roles.SetApplicableTypes("CONSTRUCTION_ROLE", new Type[] { typeof(PrimitiveGeomNode), typeof(DerivedGeometryNode), typeof(SplittedGeometryNode), typeof(EdgeImprintedGeometryNode), typeof(VertexImprintedGeometryNode), typeof(SurfaceImprintGeometryNode), typeof(PredividedExternalPieceNode), typeof(RS2SplittedNode) });
            Roles.SetApplicableTypes("ANNOTATION_ROLE", new Type[] { typeof(AnnotationNode) });
            // Borehole roles are added with their types and then given the same types again
            // through SetApplicableTypes.
            Roles.Add(BOREHOLE_ROLE, "Borehole Role", new Type[] { typeof(BoreholeNode) });
            Roles.Add(BOREHOLE_SURFACE_ROLE, "Borehole Surface", new Type[] { typeof(BoreholeSurfaceNode) });
            Roles.SetApplicableTypes("QUERY_ROLE", new Type[] { typeof(QueryNode) });
            Roles.SetApplicableTypes(BOREHOLE_ROLE, new Type[] { typeof(BoreholeNode) });
            Roles.SetApplicableTypes(BOREHOLE_SURFACE_ROLE, new Type[] { typeof(BoreholeSurfaceNode) });
            Roles.SetApplicableTypes("LINER_BC_ROLE", new Type[] { typeof(LinerBCGeometryNode) });
            Roles.SetApplicableTypes("SECTION_ROLE", new Type[] { typeof(SectionNode), typeof(MultiSectionNode), typeof(SectionPlaneNode) });
            Roles.SetApplicableTypes("VISUALIZATION_ROLE", new Type[] { typeof(VisualizationNode), typeof(SectionCutNode), typeof(MultipleComponentGeometryNode) });
            Roles.SetApplicableTypes("DISCARDED_ROLE", new Type[] { typeof(DiscardedGeometryNode) });
            NodeNames = new NameUtility();
            canDivideWithoutExternal = false;
            // Runs before each collection change takes effect. The cache is cleared between the
            // two load steps, so any immediacy lookup made during the second step is recomputed
            // instead of coming from the old UID set.
            NodesWritable.PreviewCollectionChanged += (sender, args) =>
            {
                _load_parent_of_removed_geometries(sender, args);
                _immediately_required_uid_cache = null;
                _load_geometry_required(sender, args);
            };
        }

        protected void SetImmediatelyRequiredUIDCacheNull()
        {
            _immediately_required_uid_cache = null;
        }

        /// <summary>
        /// Returns false when the staged project is not a Project, and true for every node when the
        /// project is new with no location. Otherwise it answers from the UID cache. The cache is
        /// built from GeometryNodeDataRequiredImmediately(this) on the first call after a reset and
        /// reused until the next collection change or explicit reset.
        /// </summary>
        public bool is_node_immediately_required(GeometryNode node)
        {
            Project project = this.StagedProject as Project;
            if (project == null)
            {
                return false;
            }
            if (project.IsNewNoLocation)
            {
                return true;
            }
            if (_immediately_required_uid_cache == null)
            {
                _immediately_required_uid_cache = GeometryNodeDataRequiredImmediately(this).Select(gn => gn.UID).ToHashSet();
            }
            return _immediately_required_uid_cache.Contains(node.UID);
        }
    }
}
