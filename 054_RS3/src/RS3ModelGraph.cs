/*
 * Keeps the node graph of a 3D finite-element model and builds the operation nodes that feed it:
 * boundary conditions, supports, meshes, queries, result contours, tunnels, DFN sets and block
 * models. Most builders share one sequence: create an operation under a fresh GUID, attach it to
 * its parent geometry, call perform, and on success add the operation and then its children to
 * NodesWritable, or on failure detach it again. FEMeshNode and the external geometry are shared
 * state, read by query nodes when they are added and updated by addMesh, setExternal and subtree
 * removal. RoleAffects turns roles into the "Mesh" and "Results" invalidation flags that
 * SetAffectsFlagsForCommonActions records on undoable actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using LORRAVIA.Bolts;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Data;
using devDept.Eyeshot;
using EntityOperators.Map;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.ComponentModel;
using System.Collections.ObjectModel;
using CM2Util;
using UnitParsingConverter;
using System.Windows;
using System.Windows.Media;
using static RS3.Results;
using TunnelDesigner;
using Tooler;
using DFN3DModel;
using BlockModel;

namespace RS3
{
    /// <summary>
    /// As an IContourPlaneGraph it supplies the geometry a contour plane is imprinted against and
    /// the UIDs treated as excavated. As an IBlockModelGraph it creates and removes BlockModelNode
    /// entries. The mesh the model exposes is whichever MeshGeometryNode was last assigned to
    /// FEMeshNode.
    /// </summary>
    public class RS3ModelGraph : CAD3DGraph, IMeshableModel, IContourPlaneGraph, IBlockModelGraph
    {
        /// <summary>
        /// Used both as the registry key and as the display name when the constructor registers
        /// this role. Because it is a static field rather than a constant, it is read when the
        /// constructor runs and could be changed before that.
        /// </summary>
        public static string REGION_OF_INTEREST_ROLE = "Region of Interest";

        /// <summary>
        /// Maps a parent geometry UID to the UID of the imprint node that replaces it.
        /// AddImprintedLookup writes it, GetMapped reads it and GetInverseImprintedGeometryMap
        /// flips it. Entries whose imprint node has become invalid are pruned in post-processing,
        /// and clearImprinted empties it.
        /// </summary>
        public Dictionary<String, String> imprinted_lookup;

        /// <summary>
        /// Keyed by boundary application UID; each value pairs the entity pieces with their
        /// indices. GetMappedSubenties copies both lists out through its ref parameters.
        /// clearImprinted empties it together with imprinted_lookup.
        /// </summary>
        public Dictionary<string, Tuple<List<EntityPiece>, List<int>>> bc_lookup;

        /// <summary>
        /// Each CollectionViewSource wraps Nodes and backs one of the ICollectionView properties
        /// declared further down. The constructor sets a filter on the view and registers it with
        /// the graph; holding the source in a field keeps it referenced for as long as the graph
        /// exists.
        /// </summary>
        private CollectionViewSource _waterSource;
        private CollectionViewSource _anisotropicSource;
        private CollectionViewSource _anisotropicByLocationSource;
        private CollectionViewSource _waterByLocationSource;
        private CollectionViewSource _meshRefinementSource;
        private CollectionViewSource _ssrAreaSource;
        private CollectionViewSource _sectionNodeSource;
        private CollectionViewSource _ssrExclusionAreaSource;

        /// <summary>
        /// Created in the constructor around this graph. setExternal clears its bounding volume and
        /// then sets it again from the new external geometry.
        /// </summary>
        private BoreholeContainer _boreholeContainer;

        /// <summary>
        /// Backing field of FEMeshNode. In this class it is written only by that property's setter,
        /// so the change events and query re-intersection there run on every assignment.
        /// </summary>
        private MeshGeometryNode _feMeshNode;

        /// <summary>
        /// Invoked with a null argument at the end of EnsureSupportContoursByMaterial for each
        /// supported material, whether or not any contour node was added.
        /// </summary>
        public EventHandler SupportContoursCreated;

        /// <summary>
        /// Display names given to the contour operation nodes that the Ensure*Contours methods
        /// create.
        /// </summary>
        private const string BoltResultsName = "<bolt results>";
        private const string BFPResultName = "<beam + pile results>";
        private const string LinerResultsName = "<liner results>";
        private const string InterfaceResultsName = "<interface results>";
        private const string JointResultsName = "<interface results>";
        /// <summary>
        /// The UID the contour plane imprint gives the parts of the plane outside every model
        /// geometry (the plane's own piece); those parts are shown as excavated.
        /// </summary>
        private const string EXCAVATION_UID_IN_IMPRINTS_LOOKUP = "";

        /// <summary>
        /// Asked by AddBlockModelNode for the material-function details of a new block model.
        /// AddBlockModelNode returns null if the inquiry fails.
        /// </summary>
        private readonly IFunctionInquirer _inquirer;

        /// <summary>
        /// IsPlasticRole compares against this name and Roles.Add registers it in the constructor;
        /// getter properties return the same literal on each read.
        /// </summary>
        public static string PLASTIC_INCLUDE_REGION_ROLE { get { return "Plastic Region"; } }

        public static string PLASTIC_EXCLUDE_REGION_ROLE { get { return "Plastic Exclude Region"; } }

        public static string HIGHER_ORDER_ELEMENTS_REGION_ROLE { get { return "Higher Order Region"; } }

        /// <summary>
        /// Builds a joint-surface operation over the given geometry nodes. It returns null before
        /// creating anything if gns, interfaceProperty or instage is null, while rmvstage is passed
        /// through and may be null. The parents are not attached here, so a failed perform just
        /// returns null and nothing needs to be detached. log is always set to null.
        /// </summary>
        public JointSurfaceOperationNode addJointSurfaceOperationNode(IEnumerable<GeometryNode> gns, InterfaceData interfaceProperty, Stage instage, Stage rmvstage, out string log)
        {
            log = null;
            if (gns == null || interfaceProperty == null || instage == null)
            {
                return null;
            }

            var n = new JointSurfaceOperationNode(Guid.NewGuid().ToString(), "<joint surfaces>", gns.ToArray(), interfaceProperty, instage, rmvstage, this);

            bool bSucceed = n.perform();
            if (bSucceed)
            {
                // The threshold for a long node-list operation is taken as twice the child count;
                // begin and end are paired by the same flag so a short change skips both.
                bool bLongOp = this.getShouldBeginLongNodeListOperation(n.Children.Count * 2); if (bLongOp) this.beginLongNodeListOperation();

                // The operation goes in before its children, so collection listeners meet a parent
                // before the nodes it produced.
                NodesWritable.Add(n);
                foreach (CAD3DNode child in n.Children)
                {
                    NodesWritable.Add(child);
                }

                if (bLongOp) this.endLongNodeListOperation();
            }

            if (!bSucceed) return null;

            return n;
        }

        /// <summary>
        /// Resetting load imprint properties is delegated to a dedicated undoable action that the
        /// caller is expected to execute.
        /// </summary>
        public override UndoableAction ResetLoadImprintProperties(IStagedProject project)
        {
            return new ResetLoadImprintPropertyAllToUnaddedAction(project);
        }

        /// <summary>
        /// Writing through the indexer means a second imprint of the same parent replaces the
        /// earlier child UID instead of throwing.
        /// </summary>
        public void AddImprintedLookup (GeometryNode parent, EmbeddedImprintNode child)
        {
            imprinted_lookup[parent.UID] = child.UID;
        }

        public bool hasImprinted()
        {
            // With a null lookup the comparison becomes null > 0, which is false, so a graph that
            // has never had its lookup set reports no imprints.
            return imprinted_lookup?.Count > 0;
        }

        public void clearImprinted()
        {
            // Each imprint node still present is removed with its whole subtree; a UID whose node
            // is already gone is skipped. Both lookups are cleared after the loop, because
            // removing entries while iterating the dictionary would break enumeration.
            foreach (KeyValuePair<string, string> pair in imprinted_lookup)
            {
                CAD3DNode probablyImprintNode = getNodeFromID(pair.Value);
                if (probablyImprintNode != null)
                {
                    // remove imprint geometry
                    removeArbitrarySubTreeFromGraph(probablyImprintNode);
                }
            }
            imprinted_lookup.Clear();
            bc_lookup.Clear();
        }

        /// <summary>
        /// Returns imprint UID → parent UID, or null when the lookup itself is null. Pairs with an
        /// empty key or value are dropped, and when two parents point at the same imprint the first
        /// pair enumerated wins. Example: {A→X, B→X, C→""} yields {X→A}; B is skipped because X is
        /// already a key, and C is filtered out.
        /// </summary>
        public override Dictionary<String,String> GetInverseImprintedGeometryMap()
        {
            if (imprinted_lookup == null)
            {
                return null;
            }
            Dictionary<String, String> toReturn = new Dictionary<String,String>();
            IEnumerable<KeyValuePair<String, String>> filtered = imprinted_lookup.Where(kv => !String.IsNullOrEmpty(kv.Key) && !String.IsNullOrEmpty(kv.Value));
            foreach (KeyValuePair<String, String> kv in filtered)
            {
                if (!toReturn.ContainsKey(kv.Value))
                {
                    toReturn.Add(kv.Value, kv.Key);
                }
            }
            return toReturn;
        }

        /// <summary>
        /// The contour plane is imprinted against the leaves of the external geometry, as returned
        /// by getExternalGeometryLeaves.
        /// </summary>
        public IEnumerable<GeometryNode> GetGeometryForContourPlaneImprint()
        {
            return getExternalGeometryLeaves();
        }

        /// <summary>
        /// Returns a new one-element list on each call, so callers may change it without touching
        /// the constant.
        /// </summary>
        public IEnumerable<String> GetUIDsToTreatAsExcavations()
        {
            return new List<String>{ EXCAVATION_UID_IN_IMPRINTS_LOOKUP };
        }

        /// <summary>
        /// Returns the imprint node recorded for this geometry when that node still exists in the
        /// graph and is a GeometryNode; otherwise the input itself is returned, so callers never
        /// get null for a non-null argument.
        /// </summary>
        public override GeometryNode GetMapped(GeometryNode to_map)
        {
            if (imprinted_lookup.ContainsKey(to_map.UID))
            {
                CAD3DNode n = getNodeFromID(imprinted_lookup[to_map.UID]);
                if (n != null && n is GeometryNode)
                {
                    return n as GeometryNode;
                }
            }
            return to_map;
        }

        /// <summary>
        /// Replaces entities and indices with the recorded pieces for this boundary application. A
        /// boundary not yet in bc_lookup whose parent operation has a visible parent with an
        /// imprint entry first runs BCPropagation on that parent operation. If no entry exists
        /// afterwards, both ref lists keep the caller's values.
        /// </summary>
        public override void GetMappedSubenties(BoundaryApplicationGeometryNode to_map, ref List<EntityPiece> entities, ref List<int> indices)
        {
            bool is_input_bc = bc_lookup.ContainsKey(to_map.UID);
            bool is_input_parent = false;
            if (!is_input_bc)
            {
                // Only parents that are GeometryNodes shown in the visibility tree and present in
                // imprinted_lookup trigger propagation; the loop stops at the first match.
                foreach (CAD3DNode parent in to_map?.ParentOperation?.Parents)
                {
                    if (parent is GeometryNode gpar && !gpar.hide_from_visibility_tree && imprinted_lookup.ContainsKey(gpar.UID))
                    {
                        is_input_parent = true;
                        break;
                    }
                }
            }

            if (is_input_parent)
            {
                BCPropagation prop = new BCPropagation();
                // Propagation runs only on the operation that produced this boundary node, not on
                // the whole graph.
                prop.PropagateSingleOperation(to_map.ParentOperation as PropertyApplicatorNode);
            }

            // The lookup is checked again here, rather than reusing is_input_bc, so an entry made
            // during propagation is also picked up.
            if (bc_lookup.ContainsKey(to_map.UID))
            {
                Tuple<List<EntityPiece>, List<int>> m = bc_lookup[to_map.UID];
                entities = m.Item1;
                indices = m.Item2;
            }
        }

        /// <summary>
        /// Sets up the graph in a fixed order: mesh handler list, inquirer, borehole container and
        /// lookups first, then role registration, then filtered node views, then collection-change
        /// subscriptions. The views and handlers are created over Nodes, which the base constructor
        /// provides.
        /// </summary>
        public RS3ModelGraph(RS3Project proj, ILongActionHandler longActionHandler, GeometrySettings settings)
            : base(proj, longActionHandler, settings)
        {
            // Filled by code that builds meshes for volumes; the FEMeshNode setter clears it and
            // ConstructMeshBulk runs whatever is queued.
            MeshConstructionHandlers = new List<DoWorkEventHandler>();

            _inquirer = new BlockModelInquirer();

            _boreholeContainer = new BoreholeContainer(this);

            imprinted_lookup = new Dictionary<string, string>();
            bc_lookup = new Dictionary<string, Tuple<List<EntityPiece>, List<int>>>();

            // The role is registered with an empty type list here; SetApplicableTypes further down
            // binds RegionOfInterestNode to it.
            Roles.Add(REGION_OF_INTEREST_ROLE, "Region of Interest" , new Type[] {});

            // Binds each role name to the node types that can carry it; an empty Type array
            // registers a role that no node type is bound to.
            Roles.SetApplicableTypes("MESH_ROLE", typeof(MeshGeometryNode));
            Roles.SetApplicableTypes("MESH_QUALITY_ROLE", typeof(MeshQualityGeometryNode));
            Roles.SetApplicableTypes("MESH_QUERY_ROLE", new Type[] { });
            Roles.SetApplicableTypes("MESH_REFINE_ROLE", typeof(MeshRefinementNode));
            Roles.SetApplicableTypes("GEOLOGY_ROLE_PREDIVIDED", new Type[] {});
            Roles.SetApplicableTypes("EXCAVATION_ROLE", typeof(PrimitiveGeomNode), typeof(DerivedGeometryNode), typeof(SplittedGeometryNode));
            Roles.SetApplicableTypes("BOUNDARY_ROLE", new Type[] { });
            Roles.SetApplicableTypes("DISPLACEMENT_ROLE", typeof(DisplacementGeometryNode));
            Roles.SetApplicableTypes("LOAD_ROLE", typeof(LoadGeometryNode));
            Roles.SetApplicableTypes("WATER_LOAD_ROLE", typeof(WP_LoadNode));
            Roles.SetApplicableTypes("PWP_POINT_SET", typeof(PWPPointSetNode));
            Roles.SetApplicableTypes("GWBC_ROLE", typeof(GWBCGeometryNode));
            Roles.SetApplicableTypes("DYNAMIC_BC_ROLE", typeof(DynamicBCGeometryNode));
            Roles.SetApplicableTypes("WICKDRAIN_ROLE", typeof(WickDrainGeometryNode));
            Roles.SetApplicableTypes("LINER_ROLE", typeof(LinerGeometryNode));
            Roles.SetApplicableTypes("BOLT_ROLE", typeof(BoltGeometryNode));
            Roles.SetApplicableTypes("EXCAVATION_ROLE", typeof(TunnelGeometryNode));
            Roles.SetApplicableTypes("SLIDE3D_RESULT_ROLE", typeof(Slide3DResultNode));
            Roles.SetApplicableTypes("PILE_ROLE", typeof(PFPGeometryNode));
            Roles.SetApplicableTypes("BEAM_ROLE", typeof(BeamGeometryNode));

            Roles.SetApplicableTypes("WATERSURFACE_ROLE", typeof(WaterSurfaceGeometryNode), typeof(WaterSurfaceByLocationNode));

            Roles.SetApplicableTypes("PWPINTERPOLATION_ROLE", typeof(PWPInterpolationSurfaceGeometryNode));
            Roles.SetApplicableTypes("DISCHARGE_ROLE", typeof(DischargeSectionGeometryNode),
                typeof(DischargeSectionOnBoundaryGeometryNode));
            Roles.SetApplicableTypes("PROBLEM_ROLE", new Type[] { });
            // Result queries, contours, isosurfaces, the yielded-element set and contour planes
            // all share QUERY_ROLE, which RoleAffects reports as affecting neither mesh nor
            // results.
            Roles.SetApplicableTypes("QUERY_ROLE", new Type[] { typeof(ModelFacetQueryNode),
                typeof(ExcavationQueryNode), typeof(ExteriorQueryNode), typeof(LinerContourGeometryNode),
                typeof(MultiLinerContourGeometryNode), typeof(JointContourGeometryNode),
                typeof(MultiJointContourGeometryNode), typeof(PlaneQueryNode), typeof(DeformationNode),
                typeof(DisplacementVectorsNode), typeof(DischargeVelocityNode), typeof(BoltContourGeometryNode),
                typeof(MultiBoltContourGeometryNode), typeof(BFPContourGeometryNode), 
                typeof(MultiBFPContourGeometryNode), typeof(DischargeSectionQueryGeometryNode),
                typeof(FluidFlowQueryNode), typeof(StressRibbonQueryNode), typeof(PolylineQueryNode),
                typeof(EmbeddedMultisurfaceLineQueryNode), typeof(IsosurfaceNode), typeof(YieldedElementSet),
                typeof(ContourPlaneNode) });
            Roles.SetApplicableTypes(REGION_OF_INTEREST_ROLE, typeof(RegionOfInterestNode));
            Roles.SetApplicableTypes("PREVIEW_ROLE", new Type[] { });
            Roles.SetApplicableTypes("INVALID_GEOM_ROLE", new Type[] {});
            Roles.SetApplicableTypes("CLEANED_GEOM_ROLE", new Type[] {});

            Roles.SetApplicableTypes("SSR_AREA_ROLE", typeof(SSRGeomNode));
            Roles.SetApplicableTypes("SSR_EXCLUDE_AREA_ROLE", typeof(SSRExcludeGeomNode));

            Roles.SetApplicableTypes("TIME_QUERY_ROLE", typeof(PolylineQueryNode));
            Roles.SetApplicableTypes("ANISOTROPICSURFACE_ROLE", typeof(AnisotropicSurfaceGeometryNode), typeof(AnisotropicSurfaceByLocationNode));
            // Joint surfaces and DFN nodes are bound to both the joint-surface role and the
            // construction role, so they can be switched to construction geometry.
            Roles.SetApplicableTypes(JOINTSURFACE_ROLE, typeof(JointSurfaceGeometryNode), typeof(DFNGeometryNode), typeof(DFNSetNode));
            Roles.SetApplicableTypes("CONSTRUCTION_ROLE", typeof(JointSurfaceGeometryNode), typeof(DFNGeometryNode), typeof(DFNSetNode));
            Roles.SetApplicableTypes("TUNNELSEQUENCE_ROLE", typeof(TunnelSequenceNode));
            Roles.SetApplicableTypes("VISUALIZATION_ROLE", typeof(ClusterCoordinatesNode), typeof(UserFrameNode));

            // Each of these four roles is added with a registry key, the display name from the
            // matching static property, and its single applicable node type.
            Roles.Add("PLASTIC_INCLUDE_REGION_ROLE", PLASTIC_INCLUDE_REGION_ROLE, typeof(PlasticIncludeRegionNode));
            Roles.Add("PLASTIC_EXCLUDE_REGION_ROLE", PLASTIC_EXCLUDE_REGION_ROLE, typeof(PlasticExcludeRegionNode));
            Roles.Add("DFN_CONTROL_VOLUME_ROLE", DFN_CONTROL_VOLUME_ROLE, typeof(DFNControlVolumeNode));
            Roles.Add("HIGHER_ORDER_ELEMENTS_REGION_ROLE", HIGHER_ORDER_ELEMENTS_REGION_ROLE, typeof(HigherOrderElementsRegionNode));

            // Water view: shows water surfaces of both kinds together with PWP interpolation
            // surfaces. The filter runs over the live Nodes collection, so added and removed nodes
            // appear or disappear without rebuilding the view.
            _waterSource = new CollectionViewSource();
            _waterSource.Source = Nodes;
            WaterSurfaceNodes = _waterSource.View;
            WaterSurfaceNodes.Filter = (n) => { return n is WaterSurfaceGeometryNode || n is WaterSurfaceByLocationNode || n is PWPInterpolationSurfaceGeometryNode; };
            registerNodeCollectionView(WaterSurfaceNodes);

            // By-location water surfaces get their own view because setExternal iterates it to
            // stretch each surface to the new external bounds.
            _waterByLocationSource = new CollectionViewSource();
            _waterByLocationSource.Source = Nodes;
            WaterSurfaceByLocationNodes = _waterByLocationSource.View;
            WaterSurfaceByLocationNodes.Filter = (n) => { return n is WaterSurfaceByLocationNode; };
            registerNodeCollectionView(WaterSurfaceByLocationNodes);

            // Anisotropic surfaces of both kinds; the by-location subset gets its own view next.
            _anisotropicSource = new CollectionViewSource();
            _anisotropicSource.Source = Nodes;
            AnisotropicSurfaceNodes = _anisotropicSource.View;
            AnisotropicSurfaceNodes.Filter = (n) => { return n is AnisotropicSurfaceGeometryNode || n is AnisotropicSurfaceByLocationNode; };
            registerNodeCollectionView(AnisotropicSurfaceNodes);

            _anisotropicByLocationSource = new CollectionViewSource();
            _anisotropicByLocationSource.Source = Nodes;
            AnisotropicSurfaceByLocationNodes = _anisotropicByLocationSource.View;
            AnisotropicSurfaceByLocationNodes.Filter = (n) => { return n is AnisotropicSurfaceByLocationNode; };
            registerNodeCollectionView(AnisotropicSurfaceByLocationNodes);

            _meshRefinementSource = new CollectionViewSource();
            _meshRefinementSource.Source = Nodes;
            MeshRefinementNodes = _meshRefinementSource.View;
            MeshRefinementNodes.Filter = (n) => { return (n is MeshRefinementNode); };
            registerNodeCollectionView(MeshRefinementNodes);

            // The SSR views filter on Role rather than on node type, so a GeometryNode enters or
            // leaves them when its role changes; getSSRAreaLeaves and getSSRExclusionAreaLeaves
            // read them.
            _ssrAreaSource = new CollectionViewSource();
            _ssrAreaSource.Source = Nodes;
            SSRAreaNodes = _ssrAreaSource.View;
            SSRAreaNodes.Filter = (n) => { return (n is GeometryNode && ((GeometryNode)n).Role == CAD3DGraph.SSR_AREA_ROLE); };
            registerNodeCollectionView(SSRAreaNodes);

            _ssrExclusionAreaSource = new CollectionViewSource();
            _ssrExclusionAreaSource.Source = Nodes;
            SSRExclusionAreaNodes = _ssrExclusionAreaSource.View;
            SSRExclusionAreaNodes.Filter = (n) => { return (n is GeometryNode && ((GeometryNode)n).Role == CAD3DGraph.SSR_EXCLUDE_AREA_ROLE); };
            registerNodeCollectionView(SSRExclusionAreaNodes);

            // section
            _sectionNodeSource = new CollectionViewSource();
            _sectionNodeSource.Source = Nodes;
            SectionNodes = _sectionNodeSource.View;
            SectionNodes.Filter = (n) => { return (n is SectionNode); };
            registerNodeCollectionView(SectionNodes);

            // Geometry handlers are subscribed before the display control's handlers, so for each
            // change the geometry update is the first of the two to run.
            Nodes.PreviewCollectionChanged += OnNodesPreviewCollectionChangedForGeometry;
            Nodes.CollectionChanged += OnNodesCollectionChangedForGeometry;

            Nodes.PreviewCollectionChanged += GeometryDisplayControl.OnNodesPreviewCollectionChanged;
            Nodes.CollectionChanged += GeometryDisplayControl.OnNodesCollectionChanged;
            // Any change to the writable node list clears the cache of immediately required UIDs
            // before geometry loading reacts to that change.
            NodesWritable.CollectionChanged += (sender, args) =>
            {
                SetImmediatelyRequiredUIDCacheNull();
                _load_geometry_required(sender, args);
            };

            // Set last, once roles, views and handlers are in place.
            DetachPropertyApplicatorNodeOnGeomOperation = true;
        }

        /// <summary>
        /// Casts the staged project to RS3Project; it throws if the graph was built around another
        /// project type.
        /// </summary>
        public RS3Project RS3Proj {
            get
            {
                return (RS3Project)StagedProject;
            }
        }

        /// <summary>
        /// Exposes the same container as the BoreholeContainer property.
        /// </summary>
        public override BoreholeContainer borehole_container { get => BoreholeContainer; }

        /// <summary>
        /// True only for the plastic include and plastic exclude role names; every other role,
        /// including the higher-order region role, gives false.
        /// </summary>
        public static bool IsPlasticRole(string role)
        {
            return role == PLASTIC_INCLUDE_REGION_ROLE || role == PLASTIC_EXCLUDE_REGION_ROLE;
        }

        /// <summary>
        /// Reports whether geometry of a role invalidates the "Mesh" or "Results" state; any other
        /// property name, and any role not listed, returns false. Example: BOUNDARY_ROLE gives
        /// false for "Mesh" and true for "Results", while BOREHOLE_SURFACE_ROLE gives true for
        /// "Mesh" and false for "Results". The first matching branch decides, so in each table the
        /// earlier of two branches for the same role sets the answer.
        /// </summary>
        public override bool RoleAffects(string role, string property)
        {
            // Mesh table: geology, predivided geology, excavation, tunnel sequence, mesh, borehole
            // surface, liner boundary and joint surface roles return true here; the rest return
            // false.
            if (property == "Mesh")
            {
                if (role == OPERATION_ROLE)
                {
                    return false;
                }
                else if (role == CONSTRUCTION_ROLE)
                {
                    return false;
                }
                else if (role == "Geology")
                {
                    return true;
                }
                else if (role == TUNNELSEQUENCE_ROLE)
                {
                    return true;
                }
                else if (role == GEOLOGY_ROLE_PREDIVIDED)
                {
                    return true;
                }
                else if (role == EXCAVATION_ROLE)
                {
                    return true;
                }
                else if (role == BOUNDARY_ROLE)
                {
                    return false;
                }
                else if (role == SUPPORT_TAB_ROLE)
                {
                    return false;
                }
                else if (role == DISPLACEMENT_ROLE)
                {
                    return false;
                }
                else if (role == GWBC_ROLE)
                {
                    return false;
                }
                else if (role == DYNAMIC_BC_ROLE)
                {
                    return false;
                }
                else if (role == WATER_LOAD_ROLE)
                {
                    return false;
                }
                else if (role == PWP_POINT_SET)
                {
                    return false;
                }
                else if (role == LOAD_ROLE)
                {
                    return false;
                }
                else if (role == LINER_ROLE)
                {
                    return false;
                }
                else if (role == BOLT_ROLE)
                {
                    return false;
                }
                else if (role == PILE_ROLE)
                {
                    return false;
                }
                else if (role == BEAM_ROLE)
                {
                    return false;
                }
                else if (role == WATERSURFACE_ROLE)
                {
                    return false;
                }
                else if (role == PWPINTERPOLATION_ROLE)
                {
                    return false;
                }
                else if (role == DISCHARGE_ROLE)
                {
                    return false;
                }
                else if (role == PROBLEM_ROLE)
                {
                    return false;
                }
                else if (role == TIME_QUERY_ROLE)
                {
                    return false;
                }
                else if (role == QUERY_ROLE)
                {
                    return false;
                }
                else if (role == PREVIEW_ROLE)
                {
                    return false;
                }
                else if (role == INVALID_GEOM_ROLE)
                {
                    return false;
                }
                else if (role == CLEANED_GEOM_ROLE)
                {
                    return false;
                }
                else if (role == SSR_AREA_ROLE)
                {
                    return false;
                }
                else if (role == SSR_EXCLUDE_AREA_ROLE)
                {
                    return false;
                }
                else if (role == ANNOTATION_ROLE)
                {
                    return false;
                }
                else if (role == COMPUTE_TAB)
                {
                    return false;
                }
                else if (role == MESH_ROLE)
                {
                    return true;
                }
                else if (role == MESH_QUALITY_ROLE || role == "Mesh Quality")
                {
                    return false;
                }
                else if (role == MESH_QUERY_ROLE)
                {
                    return false;
                }
                else if (role == MESH_REFINE_ROLE)
                {
                    return false;
                }
                else if (role == WICKDRAIN_ROLE)
                {
                    return false;
                }
                else if (role == SLIDE3D_RESULT_ROLE)
                {
                    return false;
                }
                else if (role == BOREHOLE_SURFACE_ROLE)
                {
                    return true;
                }
                else if (role == LINER_BC_ROLE)
                {
                    return true;
                }
                else if (role == POINT_CLOUD_SURFACE_DATA_ROLE)
                {
                    return false;
                }
                else if (role == SECTION_ROLE)
                {
                    return false;
                }
                else if (role == VISUALIZATION_ROLE)
                {
                    return false;
                }
                else if (role == JOINTSURFACE_ROLE)
                {
                    return true;
                }
                else if (role == TUNNELSEQUENCE_ROLE)
                {
                    return true;
                }
                else if (role == REGION_OF_INTEREST_ROLE)
                {
                    return false;
                }
                else if (role == PLASTIC_INCLUDE_REGION_ROLE)
                {
                    return false;
                }
                else if (role == PLASTIC_EXCLUDE_REGION_ROLE)
                {
                    return false;
                }
                else if (role == DFN_CONTROL_VOLUME_ROLE)
                {
                    return false;
                }
                else if (role == HIGHER_ORDER_ELEMENTS_REGION_ROLE)
                {
                    return false;
                }

                return false;
            }
            else if (property == "Results")
            {
                if (role == OPERATION_ROLE)
                {
                    return false;
                }
                else if (role == CONSTRUCTION_ROLE)
                {
                    return false;
                }
                else if (role == "Geology")
                {
                    return true;
                }
                else if (role == GEOLOGY_ROLE_PREDIVIDED)
                {
                    return true;
                }
                else if (role == EXCAVATION_ROLE)
                {
                    return true;
                }
                else if (role == BOUNDARY_ROLE)
                {
                    return true;
                }
                else if (role == SUPPORT_TAB_ROLE)
                {
                    return false;
                }
                else if (role == DISPLACEMENT_ROLE)
                {
                    return true;
                }
                else if (role == GWBC_ROLE)
                {
                    return true;
                }
                else if (role == DYNAMIC_BC_ROLE)
                {
                    return true;
                }
                else if (role == WATER_LOAD_ROLE)
                {
                    return true;
                }
                else if (role == PWP_POINT_SET)
                {
                    return true;
                }
                else if (role == LOAD_ROLE)
                {
                    return true;
                }
                else if (role == LINER_ROLE)
                {
                    return true;
                }
                else if (role == BOLT_ROLE)
                {
                    return true;
                }
                else if (role == PILE_ROLE)
                {
                    return true;
                }
                else if (role == BEAM_ROLE)
                {
                    return true;
                }
                else if (role == WATERSURFACE_ROLE)
                {
                    return true;
                }
                else if (role == PWPINTERPOLATION_ROLE)
                {
                    return true;
                }
                else if (role == DISCHARGE_ROLE)
                {
                    return true;
                }
                else if (role == PROBLEM_ROLE)
                {
                    return false;
                }
                else if (role == TIME_QUERY_ROLE)
                {
                    return true;
                }
                else if (role == QUERY_ROLE)
                {
                    return false;
                }
                else if (role == PREVIEW_ROLE)
                {
                    return false;
                }
                else if (role == INVALID_GEOM_ROLE)
                {
                    return false;
                }
                else if (role == CLEANED_GEOM_ROLE)
                {
                    return false;
                }
                else if (role == SSR_AREA_ROLE)
                {
                    return true;
                }
                else if (role == SSR_EXCLUDE_AREA_ROLE)
                {
                    return true;
                }
                else if (role == ANNOTATION_ROLE)
                {
                    return false;
                }
                else if (role == COMPUTE_TAB)
                {
                    return false;
                }
                else if (role == MESH_ROLE)
                {
                    return true;
                }
                else if (role == MESH_QUALITY_ROLE || role == "Mesh Quality")
                {
                    return false;
                }
                else if (role == MESH_QUERY_ROLE)
                {
                    return false;
                }
                else if (role == SLIDE3D_RESULT_ROLE)
                {
                    return false;
                }
                else if (role == MESH_REFINE_ROLE)
                {
                    return true;
                }
                else if (role == WICKDRAIN_ROLE)
                {
                    return true;
                }
                else if (role == BOREHOLE_SURFACE_ROLE)
                {
                    return false;
                }
                else if (role == LINER_BC_ROLE)
                {
                    return true;
                }
                else if (role == POINT_CLOUD_SURFACE_DATA_ROLE)
                {
                    return false;
                }
                else if (role == SECTION_ROLE)
                {
                    return false;
                }
                else if (role == VISUALIZATION_ROLE)
                {
                    return false;
                }
                else if (role == JOINTSURFACE_ROLE)
                {
                    return true;
                }
                else if (role == TUNNELSEQUENCE_ROLE)
                {
                    return true;
                }
                else if (role == REGION_OF_INTEREST_ROLE)
                {
                    return false;
                }
                else if (role == PLASTIC_INCLUDE_REGION_ROLE)
                {
                    return true;
                }
                else if (role == PLASTIC_EXCLUDE_REGION_ROLE)
                {
                    return true;
                }
                else if (role == DFN_CONTROL_VOLUME_ROLE)
                {
                    return false;
                }
                else if (role == HIGHER_ORDER_ELEMENTS_REGION_ROLE)
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Fills action.Affects with "Mesh" and "Results" flags, plus the material-overlay flag for
        /// some actions. extra_param means different things by action type: a string[] of roles for
        /// imports, a single role string for edit, sweep and segment actions, and a list of
        /// affected geometry nodes for boolean, transform, copy and remesh actions. An action type
        /// not matched here receives no flags.
        /// </summary>
        public override void SetAffectsFlagsForCommonActions(UndoableAction action, object extra_param = null)
        {
            // Changing or processing the external geometry always invalidates both mesh and
            // results.
            if (action is SetExternalAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }
            else if (action is AddPrimitiveGeomAction)
            {
                // Adding a primitive affects mesh and results according to its role; the material
                // overlay is always marked, since a new primitive can change it.
                action.Affects.Add("Mesh", RoleAffects((action as AddPrimitiveGeomAction)._role, "Mesh"));
                action.Affects.Add("Results", RoleAffects((action as AddPrimitiveGeomAction)._role, "Results"));
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }
            else if (action is AddToExternalAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }
            else if (action is ExternalProcessingAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }
            else if (action is UnPartitionExternalAction)
            {
                action.Affects.Add("Mesh", true);
                action.Affects.Add("Results", true);
            }
            else if (action is ImportGeometryActionBase)
            {
                // For an import the flags are true if any imported role affects that property; an
                // empty role array gives false for both.
                string[] roles = extra_param as string[];
                bool affectsMesh = roles.Any((r) => RoleAffects(r, "Mesh"));
                bool affectsResults = roles.Any((r) => RoleAffects(r, "Results"));
                action.Affects.Add("Mesh", affectsMesh);
                action.Affects.Add("Results", affectsResults);
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }
            else if (action is DeleteNodeAction dna)
            {
                bool affectsMesh = false;
                bool affectsResults = false;
                foreach (var r in dna._roles)
                {
                    if (RoleAffects(r, "Mesh"))
                    {
                        affectsMesh = true;
                        break;
                    }
                }

                foreach (var r in dna._roles)
                {
                    if (RoleAffects(r, "Results"))
                    {
                        affectsResults = true;
                        break;
                    }
                }

                if (action.Affects.ContainsKey("Mesh")) { action.Affects["Mesh"] = affectsMesh; } else { action.Affects.Add("Mesh", affectsMesh); }
                if (action.Affects.ContainsKey("Results")) { action.Affects["Results"] = affectsResults; } else { action.Affects.Add("Results", affectsResults); }
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }
            else if (action is ExtrudeGeomAction)
            {
                List<GeometryNode> gns = extra_param as List<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
            }
            else if (action is AddGeomCopyAction)
            {
                IList<GeometryNode> gns = extra_param as IList<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }
            else if (action is LoftGeomAction)
            {
                List<GeometryNode> gns = extra_param as List<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
            }
            else if (action is SectionGeomByPlanesAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
            else if (action is ReverseCurveGeomAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
            else if (action is ExtractBoundingCurveGeomAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
            else if (action is UnionGeomAction)
            {
                IEnumerable<GeometryNode> gns = extra_param as IEnumerable<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
            }
            else if (action is DifferenceGeomAction)
            {
                List<GeometryNode> gns = extra_param as List<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
            }
            else if (action is IntersectGeomAction)
            {
                List<GeometryNode> gns = extra_param as List<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
            }
            else if (action is SplitGeomAction)
            {
                List<GeometryNode> gns = extra_param as List<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
            }
            else if (action is TransformGeomAction)
            {
                List<GeometryNode> gns = extra_param as List<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
            }
            else if (action is CreatePolygonsFromPolylinesAction)
            {
                List<GeometryNode> gns = extra_param as List<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
            }
            else if (action is CopyMultipleGeomAction ||
                action is CreateComponentsAction)
            {
                IList<GeometryNode> gns = extra_param as IList<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
            }
            else if (action is RevolveGeomAction)
            {
                List<GeometryNode> gns = extra_param as List<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
            }
            else if (action is EditPrimitiveGeomAction)
            {
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }
            else if (action is ExtrudeEditGeomAction)
            {
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
            }
            else if (action is SweepEditGeomAction)
            {
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
            }
            else if (action is SegmentEditGeomAction)
            {
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
            }
            else if (action is EditTransformGeomAction)
            {
                IList<GeometryNode> gns = extra_param as IList<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }
            else if (action is SweepGeomAction)
            {
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
            }
            else if (action is AddAnnotationAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
            else if (action is SegmentGeomAction)
            {
                string role = extra_param as string;
                action.Affects.Add("Mesh", RoleAffects(role, "Mesh"));
                action.Affects.Add("Results", RoleAffects(role, "Results"));
            }
            else if (action is RemeshGeomAction
                || action is MergeGeomAction
                || action is CreateVolumeAction
                || action is SplitSurfaceAction
                || action is FastCollapseVolumeAction)
            {
                IList<GeometryNode> gns = extra_param as IList<GeometryNode>;
                action.Affects.Add("Mesh", NodesAffect(gns, "Mesh"));
                action.Affects.Add("Results", NodesAffect(gns, "Results"));
            }
            else if (action is ExternalGraphSimplificationAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
        }

        /// <summary>
        /// The external geometry may only be excavation or "Geology", and field point nodes only
        /// the region-of-interest role; every other node gets the base graph's list.
        /// </summary>
        public override List<string> GetApplicableRoles(CAD3DNode node)
        {
            List<string> roles = null;

            if (node is GeometryNode && node == External)
            {
                roles = new List<string>(new string[] { EXCAVATION_ROLE, "Geology" });
            } else if (node is FieldPointNode) {
                roles = new List<string>(new string[] { REGION_OF_INTEREST_ROLE });
            } else {
                roles = base.GetApplicableRoles(node);
            }

            return roles;
        }

        /// <summary>
        /// New geometry is "Geology" on the Geology tab and excavation elsewhere, but once a mesh
        /// node exists it becomes construction geometry, which RoleAffects says does not affect the
        /// mesh. Example: on the Geology tab with a mesh present the result is CONSTRUCTION_ROLE.
        /// </summary>
        public override string GetInitialGeometryRole(string cur_view_tab)
        {
            string geomrole = cur_view_tab == "Geology" ? "Geology" : EXCAVATION_ROLE;

            if (FEMeshNode != null)
            {
                geomrole = CONSTRUCTION_ROLE;
            }

            return geomrole;
        }


        /// <summary>
        /// One selected node always shows custom properties; several show them only when all belong
        /// to one family (multi bolt contours, multi BFP contours, liner or joint multi contours,
        /// bolts, beams and piles, or liners). An empty list also returns true, because All over no
        /// elements is true. Example: two bolt nodes give true, a bolt with a liner gives false,
        /// and null gives false.
        /// </summary>
        public override bool GetShouldShowCustomProperties(IList<CAD3DNode> list)
        {
            bool testContours = false;

            if (list != null)
            {
                if (list.Count == 1)
                {
                    testContours = true;
                }
                if (!testContours)
                {
                    testContours = list.All(n => n is MultiBoltContourGeometryNode);
                }
                if (!testContours)
                {
                    testContours = list.All(n => n is MultiBFPContourGeometryNode);
                }
                if (!testContours)
                {
                    testContours = list.All(n => (n is MultiLinerContourGeometryNode || n is MultiJointContourGeometryNode));
                }
                if (!testContours)
                {
                    testContours = list.All(n => n is BoltGeometryNode || n is ImportedBoltGeometryNode);
                }
                if (!testContours)
                {
                    testContours = list.All(n => n is BeamGeometryNode || n is PFPGeometryNode);
                }
                if (!testContours)
                {
                    testContours = list.All(n => n is LinerGeometryNode);
                }
            }

            return testContours;
        }

        public void ExternalChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Water, PWP and water-load geometry is excluded both by role and by node type, so a node
        /// is held back if either test matches. Meshes, queries, joint surfaces, DFN geometry,
        /// boreholes and borehole surfaces cannot be transformed either.
        /// </summary>
        public override bool CanTransformNode(GeometryNode g)
        {
            return !(g is BoundaryApplicationGeometryNode) 
                && !(g is BoreholeNode) 
                && !(g.Role == WATERSURFACE_ROLE)
                && !(g.Role == PWPINTERPOLATION_ROLE) 
                && !(g.Role == PWPINTERPOLATION_ROLE) 
                && !(g.Role == PWP_POINT_SET)
                && !(g.Role == WATER_LOAD_ROLE) 
                && !(g is MeshGeometryNode)
                && !(g is MeshQualityGeometryNode)
                && !(g is QueryNode)
                && !(g is SurfaceQueryNode)
                && !(g is WaterSurfaceGeometryNode)
                && !(g is WaterSurfaceByLocationNode)
                && !(g is JointSurfaceGeometryNode)
                && !(g is DFNGeometryNode)
                && !(g is BoreholeSurfaceNode);
        }

        /// <summary>
        /// Construction and discarded roles, water and discharge geometry, meshes, queries,
        /// imported or previewed bolts, block models and INonMeshableGeometryNode types are kept
        /// out of meshing. Boundary application nodes are excluded except bolts and piles: a
        /// BoltGeometryNode passes the second test while a liner node of that base type does not.
        /// </summary>
        public static bool IsGeometryNodeMeshable(GeometryNode g)
        {
            return !(g.Role == CONSTRUCTION_ROLE || g.Role == DISCARDED_ROLE) 
                && !(g is BoundaryApplicationGeometryNode && !((g is BoltGeometryNode) || (g is PFPGeometryNode)))
                && !(g is DischargeSectionGeometryNode) 
                && !(g is WaterSurfaceGeometryNode)
                && !(g is WaterSurfaceByLocationNode) 
                && !(g is PWPInterpolationSurfaceGeometryNode)
                && !(g is DiscardedGeometryNode)
                && !(g is MeshGeometryNode)
                && !(g is MeshQualityGeometryNode) 
                && !(g is QueryNode)
                && !(g is SurfaceQueryNode)
                && !(g is ImportedBoltGeometryNode) 
                && !(g is PreviewEditImportedBoltsGeometryNode) 
                && !(g is PreviewImportedBoltsGeometryNode)
                && !(g is BlockModelNode)
                && !(g is INonMeshableGeometryNode);
        }

        /// <summary>
        /// Live filtered views over Nodes built in the constructor; the private setters keep them
        /// assignable only here.
        /// </summary>
        public System.ComponentModel.ICollectionView WaterSurfaceNodes { get; private set; }
        public System.ComponentModel.ICollectionView AnisotropicSurfaceNodes { get; private set; }
        public System.ComponentModel.ICollectionView AnisotropicSurfaceByLocationNodes { get; private set; }
        public System.ComponentModel.ICollectionView WaterSurfaceByLocationNodes { get; private set; }
        public System.ComponentModel.ICollectionView MeshRefinementNodes { get; private set; }
        public System.ComponentModel.ICollectionView SSRAreaNodes { get; private set; }
        public System.ComponentModel.ICollectionView SectionNodes { get; private set; }
        
        /// <summary>
        /// SSR area nodes that have a TransformationNode among their children are left out, so only
        /// nodes not transformed further count as leaves. The view's filter already limits the cast
        /// to GeometryNodes.
        /// </summary>
        public List<GeometryNode> getSSRAreaLeaves()
        {
            return SSRAreaNodes.Cast<GeometryNode>().Where(ssr => !ssr.Children.Any(op => op is TransformationNode)).ToList();
        }
        public System.ComponentModel.ICollectionView SSRExclusionAreaNodes { get; private set; }
        /// <summary>
        /// Same leaf rule as getSSRAreaLeaves, applied to the exclusion-area view.
        /// </summary>
        public List<GeometryNode> getSSRExclusionAreaLeaves()
        {
            return SSRExclusionAreaNodes.Cast<GeometryNode>().Where(ssr => !ssr.Children.Any(op => op is TransformationNode)).ToList();
        }

        public static string DFN_CONTROL_VOLUME_ROLE { get { return "DFN Control Volume"; } }

        /// <summary>
        /// Every node that is an ICoordinateFrameSource comes first in node order, and the global
        /// frame is appended last, so the list is never empty.
        /// </summary>
        public List<ICoordinateFrameSource> getAvailableCoordinateFrames()
        {
            return Nodes.OfType<ICoordinateFrameSource>().Append(ResultsLinersMetaData.GLOBAL_COORDINATE_FRAME_SOURCE).ToList();
        }

        /// <summary>
        /// Chooses a default display property by node type, falling back to the property for the
        /// node's role. The branches run in order, so a type matched early wins over a broader
        /// later test such as QueryNode. Example: a StressRibbonQueryNode gets light blue from the
        /// first branch before the QueryNode branch is reached.
        /// </summary>
        public override LORRAVIA.PropertyData GetDefaultProperty(CAD3DNode node)
        {
            // Both common properties are looked up on every call, even when the node takes
            // neither.
            LORRAVIA.PropertyData orange = GetDefaultProperty("Orange", Colors.Orange);
            LORRAVIA.PropertyData lightblue = GetDefaultProperty("Light Blue", Colors.LightSkyBlue);

            if (node is FieldPointNode || node is StressRibbonQueryNode || node is IsosurfaceNode)
            {
                return lightblue;
            }
            else if (node is DischargeVelocityNode)
            {
                return GetDefaultProperty("Dark Blue", Colors.DarkBlue);
            }
            else if (node is DisplacementVectorsNode || node is DeformationNode)
            {
                return GetDefaultProperty("Dark Red", Colors.DarkRed);
            }
            else if (node is YieldedElementSet)
            {
                return GetDefaultProperty("Red", Colors.Red);
            }
            else if (node is QueryNode)
            {
                return lightblue;
            }
            else if (node is ContourPlaneNode)
            {
                return lightblue;
            }
            else if (node is MeshGeometryNode || node is MeshQualityGeometryNode)
            {
                return GetDefaultProperty("Light Grey", Colors.LightGray);
            }
            else if (node is ClusterCoordinatesNode || node is UserFrameNode)
            {
                return orange;
            }
            else if (node is SSRGeomNode || node is SSRExcludeGeomNode)
            {
                return orange;
            }
            else if (node is DigitalTerrainModelNode)
            {
                return orange;
            }
            else if (node is AnnotationNode)
            {
                return orange;
            }
            else if (node is SectionCutNode)
            {
                return orange;
            }
            else if (node is BoreholeSurfaceNode)
            {
                return orange;
            }

            return GetDefaultProperty(node.Role);
        }

        /// <summary>
        /// Swaps the external geometry without touching derived operations. The old external loses
        /// its piece flags before its external flag, and the new one gains its external flag before
        /// the piece flags. A node not in Nodes is refused with an exception. Returns false and
        /// does nothing when the node is already external.
        /// </summary>
        public override bool setExternal(GeometryNode newExt)
        {
            bool hasChanged = false;
            if (_external != newExt)
            {
                var oldExt = _external;

                // change old external
                if (oldExt != null)
                {
                    updateIsExternalPiece(false, oldExt);
                    SetIsExternal(oldExt, false);
                }

                // change new external
                if (newExt != null)
                {
                    if (Nodes.Contains(newExt))
                    {
                        SetIsExternal(newExt, true);
                        updateIsExternalPiece(true, newExt);
                    }
                    else
                    {
                        throw new Exception("Attempting to set a non-existent node as External.");
                    }
                }

                _external = newExt;

                // Raised with old and new values so listeners can compare the two.
                this.RaisePropertyChanged("External", oldExt, newExt);

                hasChanged = true;
            }
            return hasChanged;
        }

        /// <summary>
        /// Goes through the RS3 overload without recomputing derived operations; the new subtrees
        /// are discarded.
        /// </summary>
        public override bool setExternal(Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees, bool remove_divided = true)
        {
            return setExternal((RS3Project)proj, newExt, out oldSubTrees, out _, false, remove_divided);
        }
        /// <summary>
        /// Goes through the RS3 overload and recomputes derived operations, so borehole application
        /// and water from boreholes are rebuilt for the new external.
        /// </summary>
        public override bool setExternal(Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees, out IList<OperationNode> newSubTrees, bool remove_divided = true)
        {
            return setExternal(proj as RS3Project, newExt, out oldSubTrees, out newSubTrees, true, remove_divided);
        }
        /// <summary>
        /// Tears down what hangs off the current external, swaps it, then rebuilds. Removed
        /// operation subtrees are returned in oldSubTrees and rebuilt ones in newSubTrees. The
        /// teardown runs even when newExt equals the current external, so calling with the same
        /// node still clears and rebuilds its dependents; hasChanged reports only whether the node
        /// itself changed.
        /// </summary>
        public bool setExternal(RS3Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees, out IList<OperationNode> newSubTrees, bool recomputeDerivedOperations, bool remove_divided = true)
        {
            bool hasChanged = false;

            oldSubTrees = new List<OperationNode>();

            // remove division temp geometries
            if (_external != null)
            {
                // Piece flags are cleared first so that operations removed below no longer carry
                // them.
                updateIsExternalPiece(false, _external);

                if (_external.Children != null)
                {
                    if (remove_divided)
                    {
                        // The children are copied to an array before the loop, because removing a
                        // subtree changes _external.Children while it is enumerated.
                        foreach (OperationNode child in _external.Children.Where(on => on is IExternalModifier).
                            OfType<OperationNode>().ToArray())
                        {
                            oldSubTrees.Add(child);
                            removeSubTreeFromGraph(child);
                        }
                    }
                    // Property applicator children are removed whether or not remove_divided is
                    // set; they are copied to a list first for the same reason.
                    foreach (OperationNode child in _external.Children.Where(on => on is PropertyApplicatorNode).
                        Select(out_child => out_child as PropertyApplicatorNode).Cast<OperationNode>().ToList())
                    {
                        oldSubTrees.Add(child);
                        removeSubTreeFromGraph(child);
                    }
                }
            }

            BoreholeApplicationNode boreholeApp, boreholeDerivedApp;
            // Setting a null bounding volume detaches the borehole application from the old
            // external; any application it returns is reported as removed.
            _boreholeContainer.setBoundingVolume(null, out boreholeApp, out boreholeDerivedApp, false);
            if (boreholeApp != null)
                oldSubTrees.Add(boreholeApp);

            if (_external != newExt)
            {
                var oldExt = _external;

                // change old external
                if (oldExt != null)
                {
                    SetIsExternal(oldExt, false);
                }

                // change new external
                if (newExt != null)
                {
                    if (Nodes.Contains(newExt))
                    {
                        SetIsExternal(newExt, true);
                    }
                    else
                    {
                        throw new Exception("Attempting to set a non-existent node as External.");
                    }
                }

                _external = newExt;

                this.RaisePropertyChanged("External", oldExt, newExt);

                hasChanged = true;
            }

            // recompute operations including external
            newSubTrees = new List<OperationNode>();
            if (recomputeDerivedOperations)
            {
                BoreholeApplicationNode app, derivedApp;
                // The container is rebuilt against the new external; only the derived application
                // it returns counts as a new subtree.
                _boreholeContainer.setBoundingVolume(_external, out app, out derivedApp, true);
                if (derivedApp != null)
                {
                    newSubTrees.Add(derivedApp);
                    ObservableCollection<BoreholeData> boreholes = new ObservableCollection<BoreholeData>();
                    IList<BoreholeNode> boreholeNodes = derivedApp.BoreholeContainer.getBoreholeNodes();
                    foreach (BoreholeNode boreholeNode in boreholeNodes)
                    {
                        // Borehole data is read from the first stage of the project; this assumes
                        // each borehole node has a property applied for that stage.
                        BoreholeData bd = boreholeNode.AppliedProperties[((IReadOnlyList<Stage>)StagedProject.Stages)[0]] as BoreholeData;
                        boreholes.Add(bd);
                    }
                    // Water from boreholes is added only when groundwater is not solved as steady
                    // state.
                    if (proj.GWSetting.Method != GWMethod.GW_STEADYSTATE)
                    {
                        addWaterFromBorehole(boreholes, _boreholeContainer, derivedApp);
                    }
                }
            }

            // By-location water surfaces are fitted to the new external's bounding box, or given
            // null bounds when there is no external.
            foreach (WaterSurfaceByLocationNode waterSurfNode in WaterSurfaceByLocationNodes)
            {
                if (_external != null)
                {
                    waterSurfNode.UpdateIfExtendOn(_external.CleanEntity.BoxMin, _external.CleanEntity.BoxMax);
                } else
                {
                    waterSurfNode.UpdateIfExtendOn(null, null);
                }
            }

            if (_external != null)
            {
                var leaves = _external.Children;

                // Flags are set again last, after the rebuilt operations are in the graph, so they
                // are included as well.
                updateIsExternalPiece(true, _external);
            }

            return hasChanged;
        }

        /// <summary>
        /// Marks each node in topological order as an external piece or not. Applicators, mesh and
        /// query nodes, boreholes and discarded geometry are never pieces; other nodes keep the
        /// requested flag only with the operation, geology, excavation, construction or
        /// joint-surface role. Null or empty input returns at once. Example: a liner node receives
        /// false even when isExternal is true.
        /// </summary>
        protected override void updateIsExternalPiece(bool isExternal, params CAD3DNode[] nodes)
        {
            if (nodes == null || !nodes.Any())
            {
                return;
            }

            IList<CAD3DNode> sortedNodes;
            // topoSort gives the ordered list that is flagged; every node in that list is flagged,
            // not only the ones passed in.
            LORRAVIA.CAD3DGraph.topoSort(nodes, true, true, out sortedNodes);

            foreach (CAD3DNode node in sortedNodes)
            {
                bool nodeIsExternalPiece = isExternal;
                if ((node is PropertyApplicatorNode)
                    || (node is MeshOperationNode)
                    || (node is BoreholeApplicationNode)
                    || (node is ModelFacetQueryOperationNode)
                    || (node is DiscardedOperationNode)
                    || (node is BoundaryApplicationGeometryNode)
                    || (node is MeshGeometryNode)
                    || (node is BoreholeNode)
                    || (node is QueryNode)
                    || (node is DiscardedGeometryNode)
                )
                {
                    nodeIsExternalPiece = false;
                }
                else
                {
                    if (node.Role != OPERATION_ROLE &&
                        node.Role != "Geology" &&
                        node.Role != EXCAVATION_ROLE &&
                        node.Role != CONSTRUCTION_ROLE &&
                        node.Role != JOINTSURFACE_ROLE)
                    {
                        nodeIsExternalPiece = false;
                    }
                }

                SetIsExternalPiece(node, nodeIsExternalPiece);
            }
        }

        /// <summary>
        /// Same two steps the constructor runs when NodesWritable changes: clear the required-UID
        /// cache, then trigger geometry loading.
        /// </summary>
        private void OnNodesWritableCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            SetImmediatelyRequiredUIDCacheNull();
            _load_geometry_required(sender, args);
        }

        public BoreholeContainer BoreholeContainer { get { return _boreholeContainer; } }

        /// <summary>
        /// Cuttable nodes are model leaves that are volume geology, volume excavation, water
        /// surfaces or anisotropic surfaces. The leaves go into a HashSet so the check for each
        /// node is a set lookup rather than a list scan.
        /// </summary>
        public override IEnumerable<GeometryNode> GetCutableNodes()
        {
            var modelLeaves = getModelLeaves();
            var modelLeavesHash = new HashSet<GeometryNode>(modelLeaves);
            return this.GeometryNodeEnumerator.Where(n => modelLeavesHash.Contains(n) &&
            (
            (n.Role == "Geology" && LORRAVIA.Geometer.IsVolume(n.CleanEntity)) ||
            (n.Role == EXCAVATION_ROLE && LORRAVIA.Geometer.IsVolume(n.CleanEntity)) ||
            n.Role == WATERSURFACE_ROLE ||
            n.Role == ANISOTROPICSURFACE_ROLE));
        }

        public IEnumerable<GeometryNode> getWaterSurfaces()
        {
            return this.GeometryNodeEnumerator.Where(n => n.Role == CAD3DGraph.WATERSURFACE_ROLE);
        }

        /// <summary>
        /// Water loads come from groundwater boundary leaves whose applicator's GWBCData is marked
        /// load-applicable, plus every water surface. The parent operation is checked to be a
        /// PropertyApplicatorNode before its property is read.
        /// </summary>
        public IEnumerable<GeometryNode> getLoadApplicableWaterLeaves()
        {
            return this.GeometryNodeEnumerator.Where(n => (n.Role == CAD3DGraph.GWBC_ROLE && n.ParentOperation is PropertyApplicatorNode && (((n.ParentOperation as PropertyApplicatorNode).AppliedProperty as LORRAVIA.GWBCData).is_load_applicable)) || n.Role == CAD3DGraph.WATERSURFACE_ROLE);
        }

        /// <summary>
        /// A node counts as a leaf when its only children are mesh operations, property applicators
        /// or borehole applications; meshes and boundary application nodes are never returned.
        /// </summary>
        public override IEnumerable<GeometryNode> getVolumeAndBoreholeLeaves()
        {
            // borehole leaves
            return this.GeometryNodeEnumerator.Where(n => !(n is MeshGeometryNode) && !(n is BoundaryApplicationGeometryNode) && n.Children.Count(on => !(on is MeshOperationNode) &&
                !(on is PropertyApplicatorNode) && !(on is BoreholeApplicationNode)) == 0);
        }

        /// <summary>
        /// True only when a mesh node exists and its mesh is non-null and not empty; DoesMeshExist
        /// below checks only for the node.
        /// </summary>
        public bool HasFEMesh
        {
            get
            {
                return FEMeshNode != null && FEMeshNode.Msh != null && !FEMeshNode.Msh.IsEmpty();
            }
        }

        public bool DoesMeshExist
        {
            get
            {
                return FEMeshNode != null;
            }
        }

        /// <summary>
        /// Setting a different mesh clears the queued construction handlers, raises preview and
        /// change events unless the graph is dormant, and re-intersects every query and region of
        /// interest with the external shell and the new mesh. Clearing the handlers first means
        /// ConstructMeshBulk at the end runs only handlers queued after that point, including any
        /// queued while the events ran. Setting null passes a null mesh to the queries.
        /// </summary>
        public MeshGeometryNode FEMeshNode
        {
            get {
                return _feMeshNode;
            }
            set {
                if (_feMeshNode != value)
                {
                    MeshConstructionHandlers.Clear();
                    
                    MeshGeometryNode temp = _feMeshNode;

                    if (!IsDormant)
                        this.PreviewPropertyChange("FEMeshNode", temp, value);
                    _feMeshNode = value;
                    if (!IsDormant)
                        this.RaisePropertyChanged("FEMeshNode", temp, value);

                    devDept.Eyeshot.Entities.Mesh shell = ExternalShell;
                    IMesh3D feMesh = null;
                    if (_feMeshNode != null) feMesh = _feMeshNode.Msh;
                    foreach (GeometryNode gn in Nodes.OfType<GeometryNode>())
                    {
                        QueryNode query = gn as QueryNode;
                        if (query != null) { query.SetIntersectedGeometry(shell, feMesh, _feMeshNode != null); }

                        RegionOfInterestNode roi = gn as RegionOfInterestNode;
                        if (roi != null) { roi.SetIntersectedGeometry(feMesh); }
                    }

                    ConstructMeshBulk();
                }
            }
        }

        /// <summary>
        /// Runs the queued handlers together as one long action; each handler gets a null argument
        /// from the array made here. With no handlers queued it returns before any long-action
        /// setup.
        /// </summary>
        public void ConstructMeshBulk()
        {
            if (!MeshConstructionHandlers.Any()) return;

            RS3Proj.LongActionHandler.SetupLongAction("Constructing Mesh For Volumes", false, false);
            object[] arguments = new object[MeshConstructionHandlers.Count];
            RS3Proj.LongActionHandler.DoLongActionsBulk(MeshConstructionHandlers.ToArray(), arguments);
        }

        public List<DoWorkEventHandler> MeshConstructionHandlers { get; }

        /// <summary>
        /// Counts nodes with the anisotropic-surface role; null Nodes gives 0 through the
        /// null-conditional chain.
        /// </summary>
        public int NumAnisoSurfaces
        {
            get
            {
                var anisoGeomNodes = Nodes?.Where(x => x.Role == CAD3DGraph.ANISOTROPICSURFACE_ROLE)?.ToList();
                return anisoGeomNodes?.Count() ?? 0;
            }
        }

        public override bool reapplyOperation(OperationNode oldOp, Dictionary<CAD3DNode, CAD3DNode> oldToNewNodeMap)
        {
            return base.reapplyOperation(oldOp, oldToNewNodeMap);
        }

        public override PrimitiveGeomNode addPrimitive(Entity origEnt, Entity cleanEnt, string name, 
            string role, PropertyData appliedProperty, LabelModel label, bool requiresSubEntities, 
            bool initializeLater, PrimitiveParameters parameters = null)
        {
            return base.addPrimitive(origEnt, cleanEnt, name, role, appliedProperty, label, requiresSubEntities, initializeLater, parameters);
        }

        /// <summary>
        /// The clean entity's EntityData points back to the new node, so lookups from display
        /// entities find it; the original entity is stored in the node.
        /// </summary>
        public TunnelSequenceNode addTunnelSequence(Entity ent, Entity cleanEnt, string name)
        {
            TunnelSequenceNode tsn = new TunnelSequenceNode(Guid.NewGuid().ToString(), name, ent, null, this);
            cleanEnt.EntityData = tsn;
            NodesWritable.Add(tsn);
            return tsn;
        }

        /// <summary>
        /// Builds a primitive from an existing node's clean entity, name, role and staged
        /// properties. Sub-entities are requested only when the input already has them. The node is
        /// not added to the graph; null input gives null.
        /// </summary>
        public PrimitiveGeomNode ConvertToPrimitiveGeom(GeometryNode input, bool initialize_later)
        {
            if (input == null)
            {
                return null;
            }
            return this.ConvertToPrimitiveGeom(null, input.CleanEntity, input.Name, input.Role, input.AppliedProperties, input.Sub != null, initialize_later);
        }

        public PrimitiveGeomNode ConvertToPrimitiveGeom(Entity origEnt, Entity cleanEnt, string name, string role, LORRAVIA.StageFactors.StageDictionary<PropertyData> properties, bool requires_subentities, bool initializeLater)
        {
            PrimitiveGeomNode n = new PrimitiveGeomNode(Guid.NewGuid().ToString(), name, origEnt, cleanEnt, this, requires_subentities, initializeLater);
            if (n != null)
            {
                n.Role = role;
                if (properties != null)
                {
                    // Properties are applied in stage order so later stages build on earlier ones.
                    n.ApplyProperties(properties.OrderedStageValues());
                }
            }
            return n;
        }

        /// <summary>
        /// When the external is being cleared, deleting every cluster coordinates node and DFN set
        /// is queued as a pre-action of the same undoable action. No pre-action is added when none
        /// exist or the project is not an RS3Project.
        /// </summary>
        public override SetExternalAction CreateSetExternalAction(Project project, GeometryNode newVal, bool removeDivided = true)
        {
            SetExternalAction act = base.CreateSetExternalAction(project, newVal, removeDivided);
            if (newVal == null)
            {
                if (project is RS3Project proj)
                {
                    List<CAD3DNode> nodes = base.Nodes.OfType<ClusterCoordinatesNode>().Cast<CAD3DNode>().ToList();
                    List<CAD3DNode> dfnSets = base.Nodes.OfType<DFNSetNode>().Cast<CAD3DNode>().ToList();
                    nodes.AddRange(dfnSets);

                    if (nodes.Any())
                    {
                        var deleteNodesAction = new DeleteMultipleNodesAction(proj, nodes);
                        act.PreActions.Add(deleteNodesAction);
                    }
                }
            }

            return act;
        }

        /// <summary>
        /// Creates a predivided external piece, gives it the same property in all stages and adds
        /// it to the graph; no operation node is involved.
        /// </summary>
        public PredividedExternalPieceNode addPredividedExternalPiece(Entity origEnt, Entity cleanEnt, string name, string role,
            PropertyData appliedProperty, bool initializeLater)
        {
            PredividedExternalPieceNode n = null;

            n = new PredividedExternalPieceNode(Guid.NewGuid().ToString(), name, origEnt, cleanEnt, this, initializeLater);

            n.Role = role;
            n.ApplyPropertyForAllStages(appliedProperty);

            NodesWritable.Add(n);

            return n;
        }

        /// <summary>
        /// Builds a displacement boundary over the parents with the sub-entities given. The name is
        /// the property name in angle brackets. On a failed perform the operation is detached from
        /// every parent and null is returned. If adding to the graph throws, the message is dropped
        /// and null is returned.
        /// </summary>
        public DisplacementOperationNode addDisplacement(IList<GeometryNode> parents, IList<EntityPiece> subEntities, PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            DisplacementOperationNode n = null;
            DisplacementOperationNode dn = new DisplacementOperationNode(Guid.NewGuid().ToString(), "<" + appliedProperty.Name + ">", parents, subEntities, appliedProperty, duration, this);
            foreach (GeometryNode gn in parents)
            {
                gn.attachOperation(dn);
            }

            if (dn.perform())
            {
                try
                {
                    // A long node-list operation is opened only when the operation plus its
                    // children reach the graph's threshold.
                    bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                    NodesWritable.Add(dn);
                    // Only children of the boundary application type are added; any other child
                    // stays out of the node list.
                    foreach (BoundaryApplicationGeometryNode child in dn.Children.OfType<BoundaryApplicationGeometryNode>())
                    {
                        NodesWritable.Add(child);
                    }
                    if (bLongOp) endLongNodeListOperation();
                    n = dn;
                }
                catch (Exception e)
                {
                    var log = e.Message;
                    n = null;
                }
            }
            else
            {
                foreach (GeometryNode gn in parents)
                {
                    gn.detachOperation(dn);
                }
            }

            return n;
        }

        /// <summary>
        /// Groundwater boundary over the given pieces; parents attach before perform and detach on
        /// failure.
        /// </summary>
        public GWBCOperationNode addGWBC(IList<GeometryNode> parents, IList<EntityPiece> geometry, PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            GWBCOperationNode n = null;

            // The caller's pieces are copied into a new list so the operation never shares the
            // caller's list; null becomes an empty list.
            List<EntityPiece> usedgeom = new List<EntityPiece>(3);
            if (geometry != null)
            {
                usedgeom.AddRange(geometry);
            }

            GWBCOperationNode dn = new GWBCOperationNode(Guid.NewGuid().ToString(),
                "<" + appliedProperty.Name + ">", parents, usedgeom, appliedProperty, duration, this);

            foreach (GeometryNode gn in parents)
            {
                gn.attachOperation(dn);
            }

            bool result;
            result = dn.perform();

            // A GWBC whose perform fails is not returned; like the other boundary helpers, null is
            // returned in that case.
            n = result ? dn : null;

            if (result)
            {
                try
                {
                    bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                    NodesWritable.Add(dn);
                    foreach (BoundaryApplicationGeometryNode child in dn.Children)
                    {
                        NodesWritable.Add(child);
                    }
                    if (bLongOp) endLongNodeListOperation();
                }
                catch(Exception e)
                {
                    string log = e.Message;
                    n = null;
                }
            }
            else
            {
                foreach (GeometryNode gn in parents)
                {
                    gn.detachOperation(dn);
                }
            }

            return n;
        }

        /// <summary>
        /// Like addGWBC but for dynamic boundaries. log is taken from the operation whether or not
        /// perform succeeded, so a successful call can still carry messages. Exceptions while
        /// adding to the graph give null and are not written to log.
        /// </summary>
        public DynamicBCOperationNode addDynamicBC(IList<GeometryNode> parents, IList<EntityPiece> geometry, 
            PropertyData appliedProperty, BoundaryApplicationDuration duration, out string log)
        {
            log = "";
            DynamicBCOperationNode n = null;

            List<EntityPiece> usedgeom = new List<EntityPiece>(3);
            if (geometry != null)
            {
                usedgeom.AddRange(geometry);
            }

            DynamicBCOperationNode dn = new DynamicBCOperationNode(Guid.NewGuid().ToString(),
                "<" + appliedProperty.Name + ">", parents, usedgeom, appliedProperty, duration, this);

            foreach (GeometryNode gn in parents)
            {
                gn.attachOperation(dn);
            }

            if (dn.perform())
            {
                try
                {
                    bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                    NodesWritable.Add(dn);
                    foreach (BoundaryApplicationGeometryNode child in dn.Children.OfType<BoundaryApplicationGeometryNode>())
                    {
                        NodesWritable.Add(child);
                    }
                    if (bLongOp) endLongNodeListOperation();
                    n = dn;
                }
                catch (Exception e)
                {
                    var message = e.Message;
                    n = null;
                }

            }
            else
            {
                foreach (GeometryNode gn in parents)
                {
                    gn.detachOperation(dn);
                }
            }

            log = dn.Log;

            return n;
        }

        /// <summary>
        /// Builds the same operation type as addDynamicBC, with no log output; success adds the
        /// operation and its boundary children.
        /// </summary>
        public DynamicBCOperationNode addDynamicLoad(IList<GeometryNode> parents, IList<EntityPiece> geometry,
            PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            DynamicBCOperationNode n = null;

            List<EntityPiece> usedgeom = new List<EntityPiece>(3);
            if (geometry != null)
            {
                usedgeom.AddRange(geometry);
            }

            DynamicBCOperationNode dn = new DynamicBCOperationNode(Guid.NewGuid().ToString(),
                "<" + appliedProperty.Name + ">", parents, usedgeom, appliedProperty, duration, this);

            foreach (GeometryNode gn in parents)
            {
                gn.attachOperation(dn);
            }

            if (dn.perform())
            {
                try
                {
                    bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                    NodesWritable.Add(dn);
                    foreach (BoundaryApplicationGeometryNode child in dn.Children.OfType<BoundaryApplicationGeometryNode>()) { NodesWritable.Add(child); }
                    if (bLongOp) endLongNodeListOperation();
                    n = dn;
                }
                catch (Exception e)
                {
                    var log = e.Message;
                    n = null;
                }
            }
            else
            {
                foreach (GeometryNode gn in parents)
                {
                    gn.detachOperation(dn);
                }
            }

            return n;
        }


        /// <summary>
        /// Wick drain builder. Its role is set before perform, and unlike the try-wrapped builders
        /// above, an exception while adding nodes reaches the caller.
        /// </summary>
        public WickDrainOperationNode addWickDrain(IList<GeometryNode> parents, IList<EntityPiece> surface,
            WickDrainAppProperties appliedProperty, BoundaryApplicationDuration duration)
        {
            WickDrainOperationNode n = null;

            List<EntityPiece> usedgeom = new List<EntityPiece>(3);
            if (surface != null)
            {
                usedgeom.AddRange(surface);
            }

            WickDrainOperationNode dn =
                new WickDrainOperationNode(Guid.NewGuid().ToString(), "<wickdrain>", parents, usedgeom, appliedProperty, duration, this);
            dn.Role = BOUNDARY_ROLE;
            foreach (GeometryNode gn in parents)
            {
                gn.attachOperation(dn);
            }

            if (dn.perform())
            {
                bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                NodesWritable.Add(dn);
                foreach (WickDrainGeometryNode child in dn.Children.OfType<WickDrainGeometryNode>()) { NodesWritable.Add(child); }
                if (bLongOp) endLongNodeListOperation();
                n = dn;
            }
            else
            {
                // Every parent is detached here.
                foreach (GeometryNode gn in parents)
                {
                    gn.detachOperation(dn);
                }
            }

            return n;

        }


        /// <summary>
        /// Water-pressure load from interpolation; only the WP_LoadNode children are added to the
        /// graph.
        /// </summary>
        public WP_LoadOperationNode addWP_InterpolationLoad(IList<GeometryNode> parents, IList<EntityPiece> surface,
            PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            WP_LoadOperationNode n = null;

            List<EntityPiece> usedgeom = new List<EntityPiece>(3);
            if (surface != null)
            {
                usedgeom.AddRange(surface);
            }

            WP_LoadOperationNode dn =
                new WP_LoadOperationNode(
                    Guid.NewGuid().ToString(), "<wp load>", parents, usedgeom, appliedProperty, duration, this);
            foreach (GeometryNode gn in parents)
            {
                gn.attachOperation(dn);
            }

            if (dn.perform())
            {
                bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                NodesWritable.Add(dn);
                foreach (WP_LoadNode child in dn.Children.OfType<WP_LoadNode>()) { NodesWritable.Add(child); }
                if (bLongOp) endLongNodeListOperation();
                n = dn;
            }
            else
            {
                foreach (GeometryNode gn in parents)
                {
                    gn.detachOperation(dn);
                }
            }

            return n;

        }

        /// <summary>
        /// Liner builder; the liner role is set on the operation before perform. Children are
        /// enumerated as DerivedGeometryNode without filtering, so each child is expected to be of
        /// that type.
        /// </summary>
        public LinerOperationNode addLiningToGraph(IList<GeometryNode> parents, IList<EntityPiece> faces, LiningData appliedProperty, BoundaryApplicationDuration duration)
        {
            LinerOperationNode n = null;

            LinerOperationNode dn =
                new LinerOperationNode(Guid.NewGuid().ToString(), "<liner>", parents, faces, appliedProperty, duration, this);
            dn.Role = LINER_ROLE;

            foreach (GeometryNode gn in parents)
            {
                gn.attachOperation(dn);
            }

            var result = dn.perform();

            if (result)
            {
                bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                NodesWritable.Add(dn);
                foreach (DerivedGeometryNode child in dn.Children) { NodesWritable.Add(child); }
                if (bLongOp) endLongNodeListOperation();
                n = dn;
            }
            else
            {
                foreach (GeometryNode gn in parents)
                {
                    gn.detachOperation(dn);
                }
            }

            return n;
        }

        /// <summary>
        /// Single bolt at one location on one piece. The piece's view-independent node is the only
        /// parent, and the three one-element structures make the single-point case look like a
        /// pattern with one entry.
        /// </summary>
        public BoltOperationNode addBoltToGraph(EntityPiece piece, BoltApplicationProperties boltAppProps, Point3D location, RS3BoltData appliedProperty,
                                            BoundaryApplicationDuration duration, BCApplicationWizardParameters params_)
        {
            BoltOperationNode n = null;
            List<GeometryNode> parents = new List<GeometryNode>();
            parents.Add(piece.ViewIndependentNode);

            List<EntityPiece> pieces = new List<EntityPiece>();
            pieces.Add(piece);

            List<Point3D> locations = new List<Point3D>();
            locations.Add(location);

            // Maps point index 0 to piece index 0: the only location belongs to the only piece.
            Dictionary<int, int> point_to_entity_piece = new Dictionary<int, int>();
            point_to_entity_piece.Add(0, 0);

            BoltOperationNode dn = new BoltOperationNode(System.Guid.NewGuid().ToString(), "<bolt>", parents, pieces, locations, point_to_entity_piece,
                                                        appliedProperty, boltAppProps, duration, this, null, null, params_);
            dn.Role = BOUNDARY_ROLE;
            piece.ViewIndependentNode.attachOperation(dn);

            var result = dn.perform();
            if (result)
            {
                bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                NodesWritable.Add(dn);
                foreach (DerivedGeometryNode child in dn.Children.OfType<DerivedGeometryNode>()) { NodesWritable.Add(child); }
                if (bLongOp) endLongNodeListOperation();
                n = dn;
            }
            else
            {
                piece.ViewIndependentNode.detachOperation(dn);
            }

            if (n != null) n.Role = BOUNDARY_ROLE;
            return n;
        }

        /// <summary>
        /// Bolt pattern: the locations map through point_to_entity_piece to the pieces, and the
        /// optional imprint operand and nodes go to the operation unchanged.
        /// </summary>
        public BoltOperationNode addBoltPatternToGraph(List<GeometryNode> parents, List<EntityPiece> pieces, List<Point3D> locations, Dictionary<int, int> point_to_entity_piece,
                                            BoltApplicationProperties boltAppProps, RS3BoltData appliedProperty, BoundaryApplicationDuration duration,
                                            GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null,
                                            bool useBoltMapping = false)
        {
            BoltOperationNode n = null;

            BoltOperationNode dn = new BoltOperationNode(System.Guid.NewGuid().ToString(), "<bolt pattern>", parents, pieces, locations, point_to_entity_piece,
                                        appliedProperty, boltAppProps, duration, this, imprint_operand, imprint_nodes, params_);
            dn.Role = BOUNDARY_ROLE;

            foreach (GeometryNode gn in parents)
            {
                gn.attachOperation(dn);
            }

            var result = dn.perform();
            if (result)
            {
                bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                NodesWritable.Add(dn);
                foreach (DerivedGeometryNode child in dn.Children.OfType<DerivedGeometryNode>()) { NodesWritable.Add(child); }
                if (bLongOp) endLongNodeListOperation();
                // Bolt mapping starts only after the bolt nodes are in the graph, since it is
                // given this graph; children that are not BoltGeometryNode are skipped.
                if (useBoltMapping)
                {
                    foreach (var c in dn?.Children?.Where(child => child is BoltGeometryNode))
                    {
                        (c as BoltGeometryNode)?.InitBoltMapping(this);
                    }
                }
                n = dn;
            }
            else
            {
                foreach (GeometryNode gn in parents)
                {
                    gn.detachOperation(dn);
                }
            }

            if (n != null) n.Role = BOUNDARY_ROLE;
            return n;
        }


        /// <summary>
        /// Single pile or forepole; the structure matches addBoltToGraph with one parent, piece and
        /// location.
        /// </summary>
        public PFPOperationNode addPFPToGraph(EntityPiece piece, PFPApplicationProperties pfpAppProps, Point3D location, PFPData appliedProperty,
                                            BoundaryApplicationDuration duration)
        {
            PFPOperationNode n = null;

            List<GeometryNode> parents = new List<GeometryNode>();
            parents.Add(piece.ViewIndependentNode);

            List<EntityPiece> pieces = new List<EntityPiece>();
            pieces.Add(piece);

            List<Point3D> locations = new List<Point3D>();
            locations.Add(location);

            Dictionary<int, int> point_to_entity_piece = new Dictionary<int, int>();
            point_to_entity_piece.Add(0, 0);


            PFPOperationNode dn = new PFPOperationNode(Guid.NewGuid().ToString(), "<pile/forepole>", parents, pieces, locations, point_to_entity_piece,
                                        appliedProperty, pfpAppProps, duration, this);
            dn.Role = BOUNDARY_ROLE;

            piece.ViewIndependentNode.attachOperation(dn);

            var result = dn.perform();
            if (result)
            {
                bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                NodesWritable.Add(dn);
                foreach (DerivedGeometryNode child in dn.Children.OfType<DerivedGeometryNode>()) { NodesWritable.Add(child); }
                if (bLongOp) endLongNodeListOperation();
                n = dn;
            }
            else
            {
                piece.ViewIndependentNode.detachOperation(dn);
            }

            if (n != null) n.Role = BOUNDARY_ROLE;
            return n;
        }

        /// <summary>
        /// Pile/forepole pattern over several parents; the operation is attached to each and
        /// detached from each again on failure.
        /// </summary>
        public PFPOperationNode addPFPPatternToGraph(List<GeometryNode> parents, List<EntityPiece> faces, List<Point3D> locations, Dictionary<int, int> point_to_entity_piece, 
            PFPApplicationProperties pfpAppProps, PFPData appliedProperty, BoundaryApplicationDuration duration)
        {
            PFPOperationNode n = null;

            PFPOperationNode dn = new PFPOperationNode(Guid.NewGuid().ToString(), "<pile/forepole pattern>", parents, faces, locations, point_to_entity_piece, 
                appliedProperty, pfpAppProps, duration, this);
            dn.Role = BOUNDARY_ROLE;

            foreach (GeometryNode gn in parents)
            {
                gn.attachOperation(dn);
            }

            var result = dn.perform();
            if (result)
            {
                bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                NodesWritable.Add(dn);
                foreach (DerivedGeometryNode child in dn.Children.OfType<DerivedGeometryNode>()) { NodesWritable.Add(child); }
                if (bLongOp) endLongNodeListOperation();

                n = dn;
            }
            else
            {
                foreach (GeometryNode gn in parents)
                {
                    gn.detachOperation(dn);
                }
            }

            if (n != null) n.Role = BOUNDARY_ROLE;
            return n;
        }

        /// <summary>
        /// Beam along the given edges; the derived children are added after the operation.
        /// </summary>
        public BeamOperationNode addBeamToGraph(List<GeometryNode> parents, List<EntityPiece> edges, BeamApplicationProperties beamAppProps, BeamData appliedProperty,
            BoundaryApplicationDuration duration)
        {
            BeamOperationNode n = null;

            BeamOperationNode dn = new BeamOperationNode(Guid.NewGuid().ToString(), "<beam>", parents, edges, appliedProperty, beamAppProps, duration, this);
            dn.Role = BOUNDARY_ROLE;

            foreach (GeometryNode gn in parents)
            {
                gn.attachOperation(dn);
            }

            var result = dn.perform();
            if (result)
            {
                bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                NodesWritable.Add(dn);
                foreach (DerivedGeometryNode child in dn.Children.OfType<DerivedGeometryNode>()) { NodesWritable.Add(child); }
                if (bLongOp) endLongNodeListOperation();
                n = dn;
            }
            else
            {
                foreach (GeometryNode gn in parents)
                {
                    gn.detachOperation(dn);
                }
            }

            if (n != null) n.Role = BOUNDARY_ROLE;
            return n;
        }

        /// <summary>
        /// Picks the mesh operation type and hands it to the other overload. Default processing
        /// arguments are used when gpa is null. Persistent surfaces are left out of the conformity
        /// check but still passed to the operation.
        /// </summary>
        public MeshOperationNode addMesh(IList<GeometryNode> gns, MeshSettings mset, out string log, 
            GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            GeomProcArgs args = gpa;

            if (args == null)
            {
                args = CreateMeshAction.GetDefaultMeshProcArgs();
            }

            // Geometry that passes the conformity check gets MeshOperationNode; otherwise
            // MeshOperationNode2017 is used, with the same arguments.
            MeshOperationNode testnode = LORRAVIA.Geometer.CheckConformity(
                gns?.Where(gn => !(gn is IPersistentSurface)), out CM2Util.Stats _)
                ?
                    new MeshOperationNode(Guid.NewGuid().ToString(), "<mesh>", gns, mset, RS3Proj, args, bw) :
                    new MeshOperationNode2017(Guid.NewGuid().ToString(), "<mesh>", gns, mset, RS3Proj, args, bw);

            MeshOperationNode op = addMesh(testnode, out log, bw);
            return op; 
        }

        /// <summary>
        /// Performs the mesh operation with progress routed to the background worker. On success
        /// the operation and its mesh node go into the graph and become FEMeshNode on the GUI
        /// thread when possible. The timer report is appended to the message, log takes the
        /// operation's log, and event handlers are unsubscribed in every case. A null operation
        /// gives null and an error log.
        /// </summary>
        public MeshOperationNode addMesh(MeshOperationNode op, out string log, RFCBackgroundWorker bw = null)
        {
            if (op == null)
            {
                log = "Error creating mesh operation";
                return null;
            }

            GeomProcArgs gpa = op.GetGPA();

            // The worker's timer is reset here so the report below covers only this perform.
            gpa?.AddRemoveProgressUpdateHandler(bw);
            bw?.EventTimer?.Reset();

            bool res = op.perform();

            // The mesh node is added before FEMeshNode is set, so queries re-intersected by the
            // setter find it already in the graph.
            Action update = () =>
            {
                NodesWritable.Add(op);
                NodesWritable.Add(op.MeshGeomNode);
                FEMeshNode = op.MeshGeomNode;
            };

            if (res) RFCBackgroundWorker.RunOnGUIIfPossible(update, bw);

            string reportString = bw?.EventTimer?.Report(false, true);
            if (!string.IsNullOrEmpty(reportString) && gpa != null)
            {
                gpa.Msg?.Update(reportString + "\n");
            }

            log = op.Log;
            // Handlers are unsubscribed after the report is written, whether perform succeeded or
            // not.
            gpa?.unsub_all_event_hdls();

            if (!res) return null;
            return op;
        }
        /// <summary>
        /// Anisotropic surface from one parent surface. isParentDeletable goes to the operation
        /// unchanged. On failure log holds the operation's log and the parent is detached; on
        /// success log is empty.
        /// </summary>
        public AnisotropicSurfaceOperationNode addAnisotropicSurface(GeometryNode surface, PropertyData options, 
            bool isParentDeletable, out string log)
        {
            AnisotropicSurfaceOperationNode n = new AnisotropicSurfaceOperationNode(System.Guid.NewGuid().ToString(),
                "<anisotropic surface>", surface, options, this, isParentDeletable);

            surface.attachOperation(n);
            bool succeed = n.perform();
            if (succeed)
            {
                NodesWritable.Add(n);
                foreach (CAD3DNode child in n.Children)
                {
                    NodesWritable.Add(child);
                }
                log = "";
            }
            else
            {
                log = n.Log;
                surface.detachOperation(n);
            }

            if (!succeed) return null;
            return n;
        }

        /// <summary>
        /// Selects by role and casts to GeometryNode, so every node with that role is expected to
        /// be geometry.
        /// </summary>
        public List<GeometryNode> getAnisotropicSurfaces()
        {
            return Nodes.Where(x => x.Role == CAD3DGraph.ANISOTROPICSURFACE_ROLE).Cast<GeometryNode>().ToList();
        }

        /// <summary>
        /// PWP interpolation surface: the standard attach, perform, add sequence, with only derived
        /// geometry children added.
        /// </summary>
        public PWPInterpolationSurfaceOperationNode addPWPInterpolationSurface(IList<GeometryNode> parents, 
            IList<EntityPiece> faces, PWPInterpolationSurfaceData appliedProperty, BoundaryApplicationDuration duration)
        {
            PWPInterpolationSurfaceOperationNode n = null;

            PWPInterpolationSurfaceOperationNode dn =
                new PWPInterpolationSurfaceOperationNode(Guid.NewGuid().ToString(), "<pwp interpolation surface>",
                parents, faces, appliedProperty, duration, this);
            foreach (GeometryNode gn in parents)
            {
                gn.attachOperation(dn);
            }

            if (dn.perform())
            {
                bool bLongOp = getShouldBeginLongNodeListOperation(1 + dn.Children.Count); if (bLongOp) beginLongNodeListOperation();
                NodesWritable.Add(dn);
                foreach (DerivedGeometryNode child in dn.Children.OfType<DerivedGeometryNode>()) { NodesWritable.Add(child); }
                if (bLongOp) endLongNodeListOperation();
                n = dn;
            }
            else
            {
                foreach (GeometryNode gn in parents)
                {
                    gn.detachOperation(dn);
                }
            }

            return n;
        }

        /// <summary>
        /// Discharge section over one surface; on success log is empty, on failure it holds the
        /// operation's log and the surface is detached.
        /// </summary>
        public DischargeSectionOperationNode addDischargeSection(GeometryNode surface, PropertyData options, out string log)
        {
            DischargeSectionOperationNode n = new DischargeSectionOperationNode(System.Guid.NewGuid().ToString(),
                "<discharge section>", surface, options, this);
            surface.attachOperation(n);
            bool succeed = n.perform();

            if (succeed)
            {
                bool bLongOp = getShouldBeginLongNodeListOperation(1 + n.Children.Count); if (bLongOp) beginLongNodeListOperation();
                NodesWritable.Add(n);
                foreach (CAD3DNode child in n.Children) { NodesWritable.Add(child); }
                if (bLongOp) endLongNodeListOperation();
                log = "";
            }
            else
            {
                log = n.Log;
                surface.detachOperation(n);
            }

            if (!succeed) return null;
            return n;
        }

        /// <summary>
        /// Mesh quality operation on the given mesh node. On failure it is detached and null
        /// returned; an exception while adding nodes also gives null without detaching.
        /// </summary>
        public MeshQualityOperationNode addMeshQuality(MeshGeometryNode meshNode)
        {
            MeshQualityOperationNode n = new MeshQualityOperationNode(meshNode, this);
            meshNode.attachOperation(n);
            bool succeed = n.perform();

            if (succeed)
            {
                try
                {
                    NodesWritable.Add(n);
                    foreach (CAD3DNode child in n.Children) { NodesWritable.Add(child); }
                }
                catch (Exception)
                {
                    n = null;
                }
            }
            else
            {
                meshNode.detachOperation(n);
                n = null;
            }

            return n;
        }

        /// <summary>
        /// Refinement nodes are added directly with no operation; complete_create_refine_mesh later
        /// marks them used and hides them.
        /// </summary>
        public MeshRefinementNode addMeshRefinementGeometryNode(Entity cleanEnt, string name, MeshRefinementSettings settings)
        {
            MeshRefinementNode n = new MeshRefinementNode(Guid.NewGuid().ToString(), name,
                cleanEnt, settings, this);
            NodesWritable.Add(n);

            return n;
        }

        /// <summary>
        /// The global offset may only change while no node is IPropagatable; a null Nodes
        /// collection also allows it.
        /// </summary>
        protected override bool CanAlterGlobalOffset()
        {
            bool any_affect = Nodes?.Where(i => i is IPropagatable).Any() ?? false;

            if (any_affect) return false;
            else return true;
        }

        /// <summary>
        /// Builds a tunnel sequence from a design. The reference point becomes a hidden
        /// TunnelSequenceNode that the operation hangs from. On success the operation and its
        /// children are added inside suppressed actions. On failure log holds the operation's log
        /// and the operation is still returned, attached to the point node that is already in the
        /// graph.
        /// </summary>
        public TunnelSequenceOperationNode addTunnelDesign(TunnelDesignModel ts, TunnelApplicationSettings application_settings, out string log)
        {
            log = "";

            // The original point keeps world coordinates while the clean point is shifted into
            // model coordinates. Example: reference (100, 50, 0) with GlobalOffset (100, 0, 0)
            // gives a clean point at (0, 50, 0). Both are built from clones so the settings' point
            // is never changed.
            Entity ent_in =
                new devDept.Eyeshot.Entities.Point(application_settings.ref_point.Clone() as Point3D);
            Entity cln =
                new devDept.Eyeshot.Entities.Point(((application_settings.ref_point.Clone() as Point3D) - GlobalOffset));
            TunnelSequenceNode ent_out = RS3Proj.RS3ModelGraph.addTunnelSequence(ent_in, cln, ts.Name);
            ent_out.IsVisibleOverride = false;

            TunnelSequenceOperationNode n = new TunnelSequenceOperationNode(System.Guid.NewGuid().ToString(), "<tunnel sequence>",
                ts, ent_out, RS3Proj, application_settings);
            ent_out.attachOperation(n);
            if (n.perform())
            {
                bool bLongOp = getShouldBeginLongNodeListOperation(1 + n.Children.Count); if (bLongOp) beginLongNodeListOperation();
                // Collection actions are suppressed for the whole batch and released after the
                // long operation ends.
                NodesWritable.beginSuppressedActions();
                NodesWritable.Add(n);
                foreach (CAD3DNode child in n.Children) { NodesWritable.Add(child); }

                // All mapped operation nodes are removed in one pass and added back in a second,
                // so every removal happens before any of them returns.
                var op_to_mapping = n.getOperationToModel();
                foreach (KeyValuePair<OperationNode, TestSequenceModel> pair in op_to_mapping)
                {
                    NodesWritable.Remove(pair.Key);
                }
                foreach (KeyValuePair<OperationNode, TestSequenceModel> pair in op_to_mapping)
                {
                    NodesWritable.Add(pair.Key);
                }

                if (bLongOp) endLongNodeListOperation();
                NodesWritable.endSuppressedActions();
            }
            else
            {
                log = n.Log;
            }
            
            return n;
        }

        /// <summary>
        /// Overload without a label.
        /// </summary>
        public virtual PlaneQueryNode addPlaneQuery(Plane plane, string name, int resultMaterial, bool initializeLater)
        {
            return addPlaneQuery(plane, name, null, resultMaterial, initializeLater);
        }

        /// <summary>
        /// A query without its own bounding volume uses the external shell, and one without its own
        /// mesh uses the current FE mesh. The last argument tells the query whether any mesh
        /// exists. The node is intersected before it is added to the graph.
        /// </summary>
        public virtual PlaneQueryNode addPlaneQuery(Plane plane, string name, LabelModel label, int resultMaterial, bool initializeLater)
        {
            PlaneQueryNode n = new PlaneQueryNode(plane, System.Guid.NewGuid().ToString(), name, label, this, resultMaterial, initializeLater);
            devDept.Eyeshot.Entities.Mesh boundingVol = n.BoundingVolume;
            if (boundingVol == null) { boundingVol = ExternalShell; }
            IMesher3D feMesh = n.FEMesh;
            if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
            n.SetIntersectedGeometry(boundingVol, feMesh, FEMeshNode != null);
            NodesWritable.Add(n);
            return n;
        }

        /// <summary>
        /// Any plane query whose origin lies outside its bounding box is moved to the box centre,
        /// keeping the plane normal. Example: box (0,0,0)–(10,20,30) with origin (-5,5,5) moves to
        /// (5,10,15). A point on the box boundary counts as inside.
        /// </summary>
        public void movePlaneQueryNodeOriginsIntoBoundingVolume()
        {
            var qns = Nodes.OfType<PlaneQueryNode>();
            foreach (var qn in qns)
            {
                Point3D o = qn.Plane.Origin;
                if (o.X < qn.BoundingVolume.BoxMin.X || o.Y < qn.BoundingVolume.BoxMin.Y || o.Z < qn.BoundingVolume.BoxMin.Z ||
                    qn.BoundingVolume.BoxMax.X < o.X || qn.BoundingVolume.BoxMax.Y < o.Y || qn.BoundingVolume.BoxMax.Z < o.Z)
                {
                    var newOrigin = 0.5 * (qn.BoundingVolume.BoxMin + qn.BoundingVolume.BoxMax);
                    qn.SetPlane(new Plane(newOrigin, qn.Plane.AxisZ), true);
                }
            }
        }

        /// <summary>
        /// Time queries are not intersected here; complete_create_refine_mesh intersects time-role
        /// polyline queries after the mesh changes. The role is set after the node is already in
        /// the graph.
        /// </summary>
        public virtual PolylineQueryNode addTimeLineQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation,
            int numSamples, PolylineParameters polylineParams, string name, bool initializeLater)
        {
            // Passed in the position the line-query overload uses for the result material.
            var results_generation_type = 0; //time
            // A single vertex can only be sampled once, so it is forced to one evenly spaced
            // sample whatever the caller asked for.
            if (verts.Count == 1)
            {
                sampleGenerationLocation = PolylineQueryNode.SampleType.EVENLY_SPACED;
                numSamples = 1;
            }
            PolylineQueryNode n = new PolylineQueryNode(System.Guid.NewGuid().ToString(), name, verts,
                    sampleGenerationLocation, numSamples, null, this, results_generation_type, initializeLater, polylineParams);
            NodesWritable.Add(n);
            n.Role = TIME_QUERY_ROLE;
            return n;
        }

        public virtual PolylineQueryNode addLineQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation,
            int numSamples, PolylineParameters polylineParams, string name, int resultMaterial,
            bool initializeLater)
        {
            return addLineQuery(verts, sampleGenerationLocation, numSamples, polylineParams,
                name, null, resultMaterial, initializeLater);
        }

        /// <summary>
        /// Same single-vertex rule as the time query, then intersection with the bounding volume
        /// and FE mesh before the node is added.
        /// </summary>
        public virtual PolylineQueryNode addLineQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation,
            int numSamples, PolylineParameters polylineParams, string name, LabelModel label, int resultMaterial,
            bool initializeLater)
        {
            if (verts.Count == 1)
            {
                sampleGenerationLocation = PolylineQueryNode.SampleType.EVENLY_SPACED;
                numSamples = 1;
            }
            PolylineQueryNode n = new PolylineQueryNode(System.Guid.NewGuid().ToString(), name, verts,
                    sampleGenerationLocation, numSamples, label, this, resultMaterial, initializeLater, polylineParams);
            devDept.Eyeshot.Entities.Mesh boundingVol = n.BoundingVolume;
            if (boundingVol == null)
            {
                boundingVol = ExternalShell;
            }
            IMesher3D feMesh = n.FEMesh;
            if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
            n.SetIntersectedGeometry(boundingVol, feMesh, FEMeshNode != null);
            NodesWritable.Add(n);
            return n;
        }

        public virtual PolylineQueryNode addSurfaceQuery(GeometryNode surface, LinearPath poly, PolylineQueryNode.SampleType sampleGenerationLocation,
            int numSamples, string name, int resultMaterial, bool initializeLater, out string failMessage)
        {
            return addSurfaceQuery(surface, poly, sampleGenerationLocation, numSamples, name, null,
                resultMaterial, initializeLater, out failMessage);
        }

        /// <summary>
        /// Projects the polyline onto the surface as a geodesic path and builds a polyline query
        /// from the projected vertices. The surface's sub-entity mesh is used when present,
        /// otherwise the clean entity is converted to a mesh. On failure failMessage says why, and
        /// null is returned with nothing added.
        /// </summary>
        public virtual PolylineQueryNode addSurfaceQuery(GeometryNode surface, LinearPath poly, PolylineQueryNode.SampleType sampleGenerationLocation,
            int numSamples, string name, LabelModel label, int resultMaterial, bool initializeLater, out string failMessage)
        {
            failMessage = "";
            var surface_mesh = surface.Sub?.Mesh?.Input;
            if (surface_mesh == null)
            {
                surface_mesh = LORRAVIA.Geometer.ConvertToMesh(surface.CleanEntity, null, false, true);
            }
            // Degenerate triangles and unused vertices are removed before the path is traced.
            GeodesicPatch gp = new GeodesicPatch(surface_mesh, surface.Sub?.FaceTree);
            gp.RemoveDegenerateTriangles = true;
            gp.RemoveUnusedVertices = true;
            Mesh proj_mesh;
            KeyedHashset<int, int> v_to_poly;
            LinearPath proj;
            PolylineQueryNode pqn = null;
            try
            {
                gp.GeodesicPath(poly, out proj_mesh, out v_to_poly, out proj);
                if (proj == null)
                {
                    failMessage += "Failed to project line onto surface";
                }
                else
                {
                    pqn = new PolylineQueryNode(Guid.NewGuid().ToString(), name, proj.Vertices.ToList(),
                            sampleGenerationLocation, numSamples, label, this, resultMaterial, initializeLater);
                    Mesh boundingVol = pqn.BoundingVolume;
                    if (boundingVol == null)
                    {
                        boundingVol = ExternalShell;
                    }
                    IMesher3D feMesh = pqn.FEMesh;
                    if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
                    pqn.SetIntersectedGeometry(boundingVol, feMesh, FEMeshNode != null);
                    NodesWritable.Add(pqn);
                }
            }
            catch (Exception)
            {
                failMessage += "Failed to compute surface query line";
            }

            return pqn;
        }

        /// <summary>
        /// Requires FEMeshNode to be set, since its mesh is read without a null check when the
        /// children are intersected.
        /// </summary>
        [Obsolete]
        public virtual EmbeddedLineQueryOperationNode addEmbeddedLineQuery(IReadOnlyList<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation,
            int numSamples, LinerGeometryNode linerGeometry)
        {
            EmbeddedLineQueryOperationNode retVal = null;

            EmbeddedLineQueryOperationNode n = new EmbeddedLineQueryOperationNode(System.Guid.NewGuid().ToString(),
                "<embedded line query>", linerGeometry, RS3Proj.CachedResults.LinersResultsMetaData, vertices,
                sampleGenerationLocation, numSamples, this);
            linerGeometry.attachOperation(n);
            if (n.perform())
            {
                NodesWritable.Add(n);
                foreach (EmbeddedLineQueryGeometryNode child in n.Children)
                {
                    child.SetIntersectedGeometry(ExternalShell, FEMeshNode.Msh, true);
                    NodesWritable.Add(child);
                }
                retVal = n;
            }
            else
            {
                linerGeometry.detachOperation(n);
            }

            return retVal;
        }

        /// <summary>
        /// Also requires FEMeshNode; the node is intersected with the external shell and current
        /// mesh and added directly, with no operation node.
        /// </summary>
        public virtual EmbeddedMultisurfaceLineQueryNode addMultiLinerLineQuery(IReadOnlyList<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation,
            int numSamples, int linerLayerIndex, string linerLayerDataID, string name)
        {
            EmbeddedMultisurfaceLineQueryNode node =
                new EmbeddedMultisurfaceLineQueryNode(Guid.NewGuid().ToString(), name, this, vertices,
                                                            sampleGenerationLocation, numSamples, linerLayerIndex,
                                                            linerLayerDataID, Results.Material.LINERS, false);
            node.SetIntersectedGeometry(ExternalShell, FEMeshNode.Msh, true);
            NodesWritable.Add(node);
            return node;
        }

        public virtual StressRibbonQueryNode addStressRibbonQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples,
            FlowLineQueryNode.IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, string name, bool initializeLater)
        {
            return addStressRibbonQuery(verts, sampleGenerationLocation, numSamples, integrationMethod,
                useCustomStepSize, customStepSize, name, null, initializeLater);
        }

        /// <summary>
        /// Stress ribbon query: standard bounding-volume and mesh fallback, then added to the
        /// graph.
        /// </summary>
        public virtual StressRibbonQueryNode addStressRibbonQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples,
            FlowLineQueryNode.IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, string name, LabelModel label, bool initializeLater)
        {
            StressRibbonQueryNode n = new
                StressRibbonQueryNode(System.Guid.NewGuid().ToString(), name, verts,
                sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, label, this, initializeLater);
            devDept.Eyeshot.Entities.Mesh boundingVol = n.BoundingVolume;
            if (boundingVol == null)
            {
                boundingVol = ExternalShell;
            }
            IMesher3D feMesh = n.FEMesh;
            if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
            n.SetIntersectedGeometry(boundingVol, feMesh, FEMeshNode != null);
            NodesWritable.Add(n);
            return n;
        }

        public virtual FluidFlowQueryNode addFluidFlowQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples,
            FlowLineQueryNode.IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, string name, bool initializeLater)
        {
            return addFluidFlowQuery(verts, sampleGenerationLocation, numSamples, integrationMethod,
                useCustomStepSize, customStepSize, name, null, initializeLater);
        }

        /// <summary>
        /// Fluid-flow query with the same fallback and add sequence as the stress ribbon.
        /// </summary>
        public virtual FluidFlowQueryNode addFluidFlowQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples,
            FlowLineQueryNode.IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, string name, LabelModel label, bool initializeLater)
        {
            FluidFlowQueryNode n = new FluidFlowQueryNode(System.Guid.NewGuid().ToString(), name, verts,
                sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, label, this, initializeLater);
            devDept.Eyeshot.Entities.Mesh boundingVol = n.BoundingVolume;
            if (boundingVol == null)
            {
                boundingVol = ExternalShell;
            }
            IMesher3D feMesh = n.FEMesh;
            if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
            n.SetIntersectedGeometry(boundingVol, feMesh, FEMeshNode != null);
            NodesWritable.Add(n);
            return n;
        }

        /// <summary>
        /// Time queries can be edited only while no results are loaded; every other polyline query
        /// only once results are loaded. A null query gives false.
        /// </summary>
        public virtual bool getCanEditGeometry(PolylineQueryNode pqn)
        {
            bool can_edit = false;
            if (pqn != null)
            {
                bool any_results_loaded = RS3Proj.CachedResults.getAnyResultsLoaded();
                if (pqn.Role == TIME_QUERY_ROLE)
                {
                    can_edit = !any_results_loaded;
                }
                else
                {
                    can_edit = any_results_loaded;
                }
            }

            return can_edit;
        }

        public virtual MaterialChangeQueryNode addMaterialChangeQuery(bool isExterior, string name, bool initializeLater)
        {
            return addMaterialChangeQuery(isExterior, name, null, initializeLater);
        }

        /// <summary>
        /// Exterior and excavation queries share one construction path; the flag only picks the
        /// concrete type.
        /// </summary>
        public virtual MaterialChangeQueryNode addMaterialChangeQuery(bool isExterior, string name, LabelModel label, bool initializeLater)
        {
            MaterialChangeQueryNode n;
            if (isExterior)
            {
                n = new ExteriorQueryNode(System.Guid.NewGuid().ToString(), name, label, this, initializeLater);
            }
            else
            {
                n = new ExcavationQueryNode(System.Guid.NewGuid().ToString(), name, label, this, initializeLater);
            }
            devDept.Eyeshot.Entities.Mesh boundingVol = n.BoundingVolume;
            if (boundingVol == null)
            {
                boundingVol = ExternalShell;
            }
            IMesher3D feMesh = n.FEMesh;
            if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
            n.SetIntersectedGeometry(boundingVol, feMesh, FEMeshNode != null);
            NodesWritable.Add(n);
            return n;
        }

        public virtual ModelFacetQueryOperationNode addModelFacetQuery(GeometryNode geometry, int resultMaterial,
            bool initializeLater)
        {
            return addModelFacetQuery(geometry, null, resultMaterial, initializeLater);
        }

        /// <summary>
        /// The operation is expected to make exactly one child; Single throws otherwise. The child
        /// is intersected before both nodes go into the graph, operation first.
        /// </summary>
        public virtual ModelFacetQueryOperationNode addModelFacetQuery(GeometryNode geometry, LabelModel label, 
            int resultMaterial, bool initializeLater)
        {
            ModelFacetQueryOperationNode retVal = null;

            ModelFacetQueryOperationNode n = new ModelFacetQueryOperationNode(System.Guid.NewGuid().ToString(),
                "<results>", geometry, resultMaterial, this);
            geometry.attachOperation(n);

            if (n.perform())
            {
                ModelFacetQueryNode child = (ModelFacetQueryNode)n.Children.Single();
                devDept.Eyeshot.Entities.Mesh boundingVol = child.BoundingVolume;
                if (boundingVol == null) { boundingVol = ExternalShell; }
                IMesher3D feMesh = child.FEMesh;
                if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
                child.SetIntersectedGeometry(boundingVol, feMesh, FEMeshNode != null);

                NodesWritable.Add(n);
                NodesWritable.Add(child);

                retVal = n;
            }
            else
            {
                geometry.detachOperation(n);
            }

            return retVal;
        }

        /// <summary>
        /// Each wrapper passes a constructor delegate so one generic routine handles attach,
        /// perform, intersect and add for its node type.
        /// </summary>
        public virtual DisplacementVectorsOperationNode addDisplacementVectors(GeometryNode geometry, int resultMaterial,
            bool initializeLater)
        {
            Func<GeometryNode, DisplacementVectorsOperationNode> constructor = (gn) =>
                new DisplacementVectorsOperationNode(Guid.NewGuid().ToString(), "<displacement vectors>",
                    gn, resultMaterial, this);
            return this.addDeformationRelatedNode<DisplacementVectorsOperationNode, DisplacementVectorsNode>(constructor, geometry);
        }

        public virtual DisplacementVectorsOperationNode addExternalDisplacementVectors(int resultMaterial,
            bool initializeLater)
        {
            Func<List<GeometryNode>, DisplacementVectorsOperationNode> constructor = (geometryNodes) =>
                new DisplacementVectorsOperationNode(Guid.NewGuid().ToString(), "<displacement vectors>",
                    geometryNodes, resultMaterial, this);
            return this.addExternalDeformationRelatedNode<DisplacementVectorsOperationNode, DisplacementVectorsNode>(constructor);
        }

        public virtual DeformationOperationNode addDeformation(GeometryNode geometry, int resultMaterial,
            bool initializeLater)
        {

            Func<GeometryNode, DeformationOperationNode> constructor = (gn) =>
                new DeformationOperationNode(Guid.NewGuid().ToString(), "<deformation node>",
                    gn, resultMaterial, this);
            return this.addDeformationRelatedNode<DeformationOperationNode, DeformationNode>(constructor, geometry);
        }

        public virtual DeformationOperationNode addExternalDeformation(int resultMaterial,
            bool initializeLater)
        {
            Func<List<GeometryNode>, DeformationOperationNode> constructor = (geometryNodes) =>
                new DeformationOperationNode(Guid.NewGuid().ToString(), "<deformation node>",
                    geometryNodes, resultMaterial, this);
            return this.addExternalDeformationRelatedNode<DeformationOperationNode, DeformationNode>(constructor);
        }

        public virtual DischargeVelocityOperationNode AddDischargeVelocity(GeometryNode geometry, int resultMaterial, 
            bool initializeLater)
        {
            Func<GeometryNode, DischargeVelocityOperationNode> constructor = (gn) =>
                new DischargeVelocityOperationNode(Guid.NewGuid().ToString(), "<discharge velocity node>",
                    gn, resultMaterial, this);
            return this.addDeformationRelatedNode<DischargeVelocityOperationNode, DischargeVelocityNode>(
                    constructor, geometry);
        }

        public virtual DischargeVelocityOperationNode AddExternalDischargeVelocity(int resultMaterial,
            bool initializeLater)
        {
            Func<List<GeometryNode>, DischargeVelocityOperationNode> constructor = (geometryNodes) =>
                new DischargeVelocityOperationNode(Guid.NewGuid().ToString(), "<discharge velocity node>",
                    geometryNodes, resultMaterial, this);
            return this.addExternalDeformationRelatedNode<DischargeVelocityOperationNode, DischargeVelocityNode>(constructor);
        }

        /// <summary>
        /// Works for any deformation-related operation whose perform makes exactly one child of
        /// GeomType; the cast throws if the child is another type. On failure the geometry is
        /// detached and default(OpType), which is null, is returned.
        /// </summary>
        public virtual OpType addDeformationRelatedNode<OpType, GeomType>(Func<GeometryNode, OpType> constructor,
            GeometryNode geometry)
            where OpType : DeformationRelatedOperationNode
            where GeomType : DeformationRelatedNode
        {
            OpType n;
            n = default(OpType);

            OpType dn = constructor(geometry);
            geometry.attachOperation(dn);

            if (dn.perform())
            {
                GeomType child = (GeomType)dn.Children.Single();
                devDept.Eyeshot.Entities.Mesh boundingVol = child.BoundingVolume;
                if (boundingVol == null) { boundingVol = ExternalShell; }
                IMesher3D feMesh = child.FEMesh;
                if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
                child.SetIntersectedGeometry(boundingVol, feMesh, FEMeshNode != null);

                NodesWritable.Add(dn);
                NodesWritable.Add(child);

                n = dn;
            }
            else
            {
                geometry.detachOperation(dn);
            }

            return n;
        }

        /// <summary>
        /// Spans every external volume leaf as parents. The child is always intersected with the
        /// external shell, whatever its own bounding volume, since it covers the whole external
        /// model.
        /// </summary>
        public virtual OpType addExternalDeformationRelatedNode<OpType, GeomType>(Func<List<GeometryNode>, OpType> constructor)
         where OpType : DeformationRelatedOperationNode
         where GeomType : DeformationRelatedNode
        {
            OpType n;
            n = default(OpType);

            List<GeometryNode> geometryNodes = this.getExternalVolumeLeaves().ToList();

            OpType dn = constructor(geometryNodes);

            foreach (GeometryNode gn in geometryNodes)
            {
                gn.attachOperation(dn);
            }

            if (dn.perform())
            {
                GeomType child = (GeomType)dn.Children.Single();
                devDept.Eyeshot.Entities.Mesh boundingVol = ExternalShell;
                IMesher3D feMesh = child.FEMesh;
                if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
                child.SetIntersectedGeometry(boundingVol, feMesh, FEMeshNode != null);

                NodesWritable.Add(dn);
                NodesWritable.Add(child);

                n = dn;
            }
            else
            {
                foreach (GeometryNode gn in geometryNodes)
                {
                    gn.detachOperation(dn);
                }
            }

            return n;
        }

        /// <summary>
        /// A region of interest is intersected only with the mesh: its own, or the current FE mesh
        /// when it has none.
        /// </summary>
        public RegionOfInterestNode addRegionOfInterestNode(RegionOfInterestNode node)
        {
            IMesher3D feMesh = node.FEMesh;
            if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
            node.SetIntersectedGeometry(feMesh);

            NodesWritable.Add(node);
            return node;
        }

        public virtual IsosurfaceNode addIsosurface(ResultsSolidsMetaData solidsResultsMetaData,
            RS3IsosurfaceData data, bool initializeLater)
        {
            return addIsosurface(solidsResultsMetaData, data, null, initializeLater);
        }

        /// <summary>
        /// The node name combines the solid data type's name with the plotted value, and the data
        /// is set on the node before it is added.
        /// </summary>
        public virtual IsosurfaceNode addIsosurface(ResultsSolidsMetaData solidsResultsMetaData, 
            RS3IsosurfaceData data, LabelModel label, bool initializeLater)
        {
            string typeName = solidsResultsMetaData.solidDataTypeToName(data.DataType, false);
            string newCompleteNodeName = IsosurfaceNode.GetNewIsosurfaceNodeName(typeName, data.ValueToPlot);
            IsosurfaceNode n = new IsosurfaceNode(System.Guid.NewGuid().ToString(), newCompleteNodeName,
                label, this, initializeLater, data);
            n.setData(data);
            NodesWritable.Add(n);
            return n;
        }

        /// <summary>
        /// Interpret nodes are removed first, then every query and isosurface that remains has its
        /// values invalidated so they are recomputed.
        /// </summary>
        public virtual void invalidateInterpretNodes()
        {
            removeInterpretNodes();

            foreach (GeometryNode gn in this.GeometryNodeEnumerator)
            {
                if (gn is QueryNode)
                {
                    ((QueryNode)gn).InvalidateValues();
                }
                else if (gn is IsosurfaceNode)
                {
                    ((IsosurfaceNode)gn).InvalidateValues();
                }
            }
        }

        /// <summary>
        /// Only a non-empty mesh with support elements is touched; jointing is then allowed on it
        /// again.
        /// </summary>
        public void InvalidateJointedMesh()
        {
            if (HasFEMesh)
            {
                if(FEMeshNode.Msh.SupportElements != null)
                {
                    FEMeshNode.Msh.SupportElements.AllowJointingMesh = true;
                }
            }
        }

        /// <summary>
        /// Matching nodes are collected before any removal, because removing subtrees while
        /// iterating Nodes would change the collection mid-loop.
        /// </summary>
        public virtual void removeInterpretNodes()
        {
            List<CAD3DNode> removeInterpretNodesNodesIds = new List<CAD3DNode>();
            foreach (var node in Nodes)
            {
                if (node is YieldedElementSet || node is DischargeSectionQueryOperationNode ||
                    node is BoltContourOperationNode || node is MultiBoltContourOperationNode ||
                    node is BFPContourOperationNode || node is MultiBFPContourOperationNode ||
                    node is LinerContourOperationNode || node is MultiLinerContourOperationNode ||
                    node is JointContourOperationNode || node is MultiJointContourOperationNode)
                {
                    removeInterpretNodesNodesIds.Add(node);
                }
            }

            foreach (var id in removeInterpretNodesNodesIds)
            {
                removeArbitrarySubTreeFromGraph(id);
            }
        }

        /// <summary>
        /// A fixed UID, so every call works on one shared yielded-element set.
        /// </summary>
        public static string YIELDED_ELEMENT_SET_ID { get { return "7F7ED6DD-E5CB-459A-A716-FC89A44A9F51"; } }
        public virtual YieldedElementSet ensureYieldedElementSet(
            ResultsCache cachedResults, bool initializeLater)
        {
            return ensureYieldedElementSet(cachedResults, null, initializeLater);
        }

        /// <summary>
        /// Reuses the set if one with the fixed UID exists, creating and adding it otherwise.
        /// Yielded elements are stored again from the results on each call. More than one node with
        /// that UID makes SingleOrDefault throw.
        /// </summary>
        public virtual YieldedElementSet ensureYieldedElementSet(
            ResultsCache cachedResults, LabelModel label, bool initializeLater)
        {
            YieldedElementSet retVal = null;

            retVal = (YieldedElementSet)Nodes.SingleOrDefault(gn => gn.UID == YIELDED_ELEMENT_SET_ID);
            if (retVal == null)
            {
                string name = "Yielded Solid Elements";
                retVal = new YieldedElementSet(YIELDED_ELEMENT_SET_ID, name, label, this, initializeLater);
                NodesWritable.Add(retVal);
            }

            if (retVal != null) { retVal.storeYieldedElements(cachedResults, RS3Proj); }

            return retVal;
        }

        /// <summary>
        /// Each discharge section gets at most one query operation, because its ID is derived from
        /// the section and an existing operation with that ID is reused. New operations are
        /// attached to the section's node and detached again if perform fails; on success the first
        /// child is added.
        /// </summary>
        public virtual void ensureDischargeSectionQueries(ResultsCache cachedResults)
        {
            List<IDischargeSectionGeometry> dischargeSections = GeometryNodeEnumerator.OfType<IDischargeSectionGeometry>().ToList();
            foreach (IDischargeSectionGeometry dischargeSection in dischargeSections)
            {
                string newOpID = DischargeSectionQueryOperationNode.
                    getDischargeSectionQueryOperationNodeID(dischargeSection);

                DischargeSectionQueryOperationNode op = (DischargeSectionQueryOperationNode)
                    Nodes.SingleOrDefault(gn => gn.UID == newOpID);

                if (op == null)
                {
                    string name = "<discharge section results>";
                    op = new DischargeSectionQueryOperationNode(newOpID, name,
                        dischargeSection, cachedResults.SolidsResultsMetaData, this);
                    dischargeSection.DischargeSectionNode.attachOperation(op);

                    if (op.perform())
                    {
                        NodesWritable.Add(op);
                        DischargeSectionQueryGeometryNode child = (DischargeSectionQueryGeometryNode)op.Children[0];
                        NodesWritable.Add(child);
                    }
                    else
                    {
                        dischargeSection.DischargeSectionNode.detachOperation(op);
                    }
                }
            }
        }

        /// <summary>
        /// Creates missing contour nodes for one support material and ends any long node-list
        /// operation that was started. Leaf loading on change is switched off during creation and
        /// restored afterwards. Unsupported materials return before anything runs, so only
        /// supported ones raise SupportContoursCreated.
        /// </summary>
        public virtual void EnsureSupportContoursByMaterial(ResultsCache cachedResults, Material material,
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial = null)
        {
            if (!SupportMaterials.Contains(material))
            {
                return;
            }

            bool longNodeListOperationBegun = false;
            bool load_leaf_nodes_when_changed_previous = load_leaf_nodes_when_changed;
            load_leaf_nodes_when_changed = false;

            switch (material)
            {
                case Material.BOLTS:
                    EnsureBoltContours(cachedResults, userSuppressedSupportContourUidsByMaterial, out longNodeListOperationBegun);
                    break;
                case Material.BEAMS:
                    EnsureBFPContours(cachedResults, userSuppressedSupportContourUidsByMaterial, out longNodeListOperationBegun);
                    break;
                case Material.LINERS:
                    EnsureLinerContours(cachedResults, userSuppressedSupportContourUidsByMaterial, out longNodeListOperationBegun);
                    break;
                case Material.JOINTS:
                    EnsureJointContours(cachedResults, userSuppressedSupportContourUidsByMaterial, out longNodeListOperationBegun);
                    break;
            }

            load_leaf_nodes_when_changed = load_leaf_nodes_when_changed_previous;

            if (longNodeListOperationBegun)
            {
                endLongNodeListOperation();
            }
            SupportContoursCreated?.Invoke(this, null);
        }

        /// <summary>
        /// Returns null for a null map, a missing material or a null entry, so callers only test
        /// for null.
        /// </summary>
        private static IReadOnlyCollection<string> GetSuppressedContourUidsForMaterialOrNull(
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial,
            Material material)
        {
            if (userSuppressedSupportContourUidsByMaterial == null)
            {
                return null;
            }
            if (!userSuppressedSupportContourUidsByMaterial.TryGetValue(material, out var suppressedUids) || suppressedUids == null)
            {
                return null;
            }
            return suppressedUids;
        }

        /// <summary>
        /// Nothing is suppressed when there is no list or the UID is null or empty; otherwise
        /// membership decides.
        /// </summary>
        private static bool IsContourGeometrySuppressed(string contourGeometryUid, IReadOnlyCollection<string> suppressedUidsForMaterial)
        {
            if (suppressedUidsForMaterial == null || string.IsNullOrEmpty(contourGeometryUid))
            {
                return false;
            }
            return suppressedUidsForMaterial.Contains(contourGeometryUid);
        }

        /// <summary>
        /// True if EnsureSupportContoursByMaterial would create or connect contour nodes for this material,
        /// considering the same skip rules as that method (suppressed contours, existing operation nodes, nothing to draw).
        /// </summary>
        public bool HasPendingSupportContourWork(
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial,
            Material material)
        {
            if (!SupportMaterials.Contains(material))
            {
                return false;
            }

            // Any non-empty suppression list for the material counts as pending work, even if no
            // contour would be created.
            if (userSuppressedSupportContourUidsByMaterial != null
                && userSuppressedSupportContourUidsByMaterial.TryGetValue(material, out var suppressedUids)
                && suppressedUids != null
                && suppressedUids.Count > 0)
            {
                return true;
            }

            switch (material)
            {
                case Material.BOLTS:
                    return GetNewBoltNodeOperationNodeIDs(userSuppressedSupportContourUidsByMaterial, out _).Any();
                case Material.BEAMS:
                    return GetNewBFPNodeOperationIDs(userSuppressedSupportContourUidsByMaterial, out _).Any();
                case Material.LINERS:
                    return HasPendingLinerContourEnsureWork(userSuppressedSupportContourUidsByMaterial);
                case Material.JOINTS:
                    return HasPendingJointContourEnsureWork(userSuppressedSupportContourUidsByMaterial);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Pending when either a liner contour or a liner interface contour is still missing; the
        /// change count is not needed here.
        /// </summary>
        private bool HasPendingLinerContourEnsureWork(
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial)
        {
            GetNewLinerNodeOperationNodeIDs(userSuppressedSupportContourUidsByMaterial,
                out var newLinerNodeOperationNodeIDs, out var newLinerNodeInterfaceOperationNodeIDs, out _);
            return newLinerNodeOperationNodeIDs.Count > 0 || newLinerNodeInterfaceOperationNodeIDs.Count > 0;
        }

        private bool HasPendingJointContourEnsureWork(
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial)
        {
            GetNewJointNodeOperationNodeIDs(userSuppressedSupportContourUidsByMaterial,
                out var newJointNodeOperationNodeIDs, out var newLinerJointContourOperationNodeIDs, out _);
            return newJointNodeOperationNodeIDs.Count > 0 || newLinerJointContourOperationNodeIDs.Count > 0;
        }

        /// <summary>
        /// Same fallback used by the public query builders: own bounding volume, else the external
        /// shell; own mesh, else the current FE mesh.
        /// </summary>
        private void SetIntersectedGeometryToQueryNode(QueryNode queryNode)
        {
            devDept.Eyeshot.Entities.Mesh boundingVol = queryNode.BoundingVolume;
            if (boundingVol == null) { boundingVol = ExternalShell; }
            IMesher3D feMesh = queryNode.FEMesh;
            if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
            queryNode.SetIntersectedGeometry(boundingVol, feMesh, FEMeshNode != null);
        }

        /// <summary>
        /// The long node-list operation starts at the first successful perform, not before the
        /// loop, so nothing is begun when every perform fails. The caller ends it through
        /// longNodeListOperationBegun.
        /// </summary>
        private void EnsureBoltContours(
            ResultsCache cachedResults,
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial,
            out bool longNodeListOperationBegun)
        {
            longNodeListOperationBegun = false;

            IEnumerable<(IBoltNode boltNode, string newOperationNodeID)> newBoltNodeOperationNodeIDs =
                GetNewBoltNodeOperationNodeIDs(userSuppressedSupportContourUidsByMaterial, out int numChanges);

            bool isLongNodeListOperation = getShouldBeginLongNodeListOperation(numChanges);

            foreach ((IBoltNode boltNode, string newOperationNodeID) in newBoltNodeOperationNodeIDs)
            {
                // Checked again at creation time, in addition to the check during the ID scan.
                if (!hasNode(newOperationNodeID))
                {
                    MultiBoltContourOperationNode n = new MultiBoltContourOperationNode(newOperationNodeID,
                        BoltResultsName, boltNode, cachedResults.BoltsResultsMetaData, this);
                    GeometryNode gn = boltNode as GeometryNode;
                    gn.attachOperation(n);

                    if (n.perform())
                    {
                        if (isLongNodeListOperation && !longNodeListOperationBegun)
                        {
                            beginLongNodeListOperation();
                            longNodeListOperationBegun = true;
                        }
                        NodesWritable.Add(n);
                        foreach (MultiBoltContourGeometryNode child in n.Children)
                        {
                            this.SetIntersectedGeometryToQueryNode(child);
                            NodesWritable.Add(child);
                        }
                    }
                    else
                    {
                        gn.detachOperation(n);
                    }
                }
            }
        }

        /// <summary>
        /// Bolt nodes whose contour operation is missing and whose contour geometry is not
        /// suppressed. Each counts 2 changes, for the operation and its one child. Example: three
        /// such bolts give numChanges 6.
        /// </summary>
        private IEnumerable<(IBoltNode boltNode, string newOperationNodeID)> GetNewBoltNodeOperationNodeIDs(
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial,
            out int numChanges)
        {
            numChanges = 0;
            var suppressedBoltContourUids = GetSuppressedContourUidsForMaterialOrNull(
                userSuppressedSupportContourUidsByMaterial, Material.BOLTS);

            IEnumerable<IBoltNode> boltNodes = GeometryNodeEnumerator.OfType<IBoltNode>();
            var retVal = new List<(IBoltNode boltNode, string newOperationNodeID)>(boltNodes.Count());
            foreach (IBoltNode boltNode in boltNodes)
            {
                string newOperationNodeID = MultiBoltContourOperationNode.getBoltContourOperationNodeID(boltNode);
                string contourGeometryUid = MultiBoltContourGeometryNode.getBoltContourGeometryNodeID(boltNode);
                if (!hasNode(newOperationNodeID) && !IsContourGeometrySuppressed(contourGeometryUid, suppressedBoltContourUids))
                {
                    numChanges = numChanges + 2; // Long changes require this to have the node and every child.
                    retVal.Add((boltNode, newOperationNodeID));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Beams and piles/forepoles share this path; the long node-list operation again starts at
        /// the first success.
        /// </summary>
        private void EnsureBFPContours(
            ResultsCache cachedResults,
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial,
            out bool longNodeListOperationBegun)
        {
            longNodeListOperationBegun = false;

            IEnumerable<(BoundaryApplicationGeometryNode bfpNode, string newOperationNodeID)> newBFPNodeOperationIDs =
                GetNewBFPNodeOperationIDs(userSuppressedSupportContourUidsByMaterial, out int numChanges);

            bool isLongNodeListOperation = getShouldBeginLongNodeListOperation(numChanges);

            foreach ((BoundaryApplicationGeometryNode bfpNode, string newOperationNodeID) in newBFPNodeOperationIDs)
            {
                if (!hasNode(newOperationNodeID))
                {
                    MultiBFPContourOperationNode n = new MultiBFPContourOperationNode(newOperationNodeID,
                        BFPResultName, bfpNode, cachedResults.BeamsForepolesPilesResultsMetaData,
                        this);
                    bfpNode.attachOperation(n);

                    if (n.perform())
                    {
                        if (isLongNodeListOperation && !longNodeListOperationBegun)
                        {
                            beginLongNodeListOperation();
                            longNodeListOperationBegun = true;
                        }
                        NodesWritable.Add(n);
                        foreach (MultiBFPContourGeometryNode child in n.Children)
                        {
                            this.SetIntersectedGeometryToQueryNode(child);
                            NodesWritable.Add(child);
                        }
                    }
                    else
                    {
                        bfpNode.detachOperation(n);
                    }
                }
            }
        }

        /// <summary>
        /// Beam and pile nodes are joined with Union, so a node listed in both sets is seen once. A
        /// pile adds one plus its location count, a beam adds 2. Example: a pile with four
        /// locations adds 5.
        /// </summary>
        private IEnumerable<(BoundaryApplicationGeometryNode bfpNode, string newOperationNodeID)> GetNewBFPNodeOperationIDs(
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial,
            out int numChanges)
        {
            numChanges = 0;
            var suppressedBFPContourUids = GetSuppressedContourUidsForMaterialOrNull(
                userSuppressedSupportContourUidsByMaterial, Material.BEAMS);

            IEnumerable<BoundaryApplicationGeometryNode> beamNodes =
                    GeometryNodeEnumerator.OfType<BeamGeometryNode>().Cast<BoundaryApplicationGeometryNode>();
            IEnumerable<BoundaryApplicationGeometryNode> pfpNodes =
                GeometryNodeEnumerator.OfType<PFPGeometryNode>().Cast<BoundaryApplicationGeometryNode>();
            IEnumerable<BoundaryApplicationGeometryNode> allBfpNodes = beamNodes.Union(pfpNodes);

            var retVal = new List<(BoundaryApplicationGeometryNode bfpNode, string newOperationNodeID)>(allBfpNodes.Count());

            foreach (BoundaryApplicationGeometryNode bfpNode in allBfpNodes)
            {
                string newOperationNodeID = MultiBFPContourOperationNode.getBFPContourOperationNodeID(bfpNode);
                string contourGeometryUid = MultiBFPContourGeometryNode.getBFPContourGeometryNodeID(bfpNode);
                if (!hasNode(newOperationNodeID) && !IsContourGeometrySuppressed(contourGeometryUid, suppressedBFPContourUids))
                {
                    if (bfpNode is BeamGeometryNode)
                    {
                        numChanges = numChanges + 2; // Long changes require this to have the node and every child.
                    }
                    else if (bfpNode is PFPGeometryNode pfpNode)
                    {
                        numChanges = numChanges + (1 + pfpNode.getNumLocations()); // Long changes require this to have the node and every child.
                    }
                    else
                    {
                        continue;
                    }
                    retVal.Add((bfpNode, newOperationNodeID));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Liner contours first, then liner interface contours. Interface contours are created only
        /// for liners with a joint, although the change count also includes the liners without one.
        /// </summary>
        private void EnsureLinerContours(
            ResultsCache cachedResults,
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial,
            out bool longNodeListOperationBegun)
        {
            longNodeListOperationBegun = false;

            GetNewLinerNodeOperationNodeIDs(userSuppressedSupportContourUidsByMaterial,
                out var newLinerNodeOperationNodeIDs, out var newLinerNodeInterfaceOperationNodeIDs, out int numChanges);

            bool isLongNodeListOperation = getShouldBeginLongNodeListOperation(numChanges);

            foreach ((LinerGeometryNode linerNode, string newOperationNodeID) in newLinerNodeOperationNodeIDs)
            {
                if (!hasNode(newOperationNodeID))
                {
                    this.EnsureLinerOperationNode(linerNode, newOperationNodeID,
                        cachedResults.LinersResultsMetaData, isLongNodeListOperation, ref longNodeListOperationBegun);
                }
            }

            foreach ((LinerGeometryNode linerNode, string newOperationNodeID) in newLinerNodeInterfaceOperationNodeIDs)
            {
                if (linerNode.HasJoint && !hasNode(newOperationNodeID))
                {
                    this.EnsureInterfaceOperationNode(linerNode, newOperationNodeID,
                        cachedResults.JointsResultsMetaData, isLongNodeListOperation, ref longNodeListOperationBegun);
                }
            }
        }

        /// <summary>
        /// Builds one liner contour operation; only its first child is intersected and added.
        /// </summary>
        private void EnsureLinerOperationNode(LinerGeometryNode node, string id, ResultsLinersMetaData metaData,
            bool isLong, ref bool longNodeListOperationBegun)
        {
            MultiLinerContourOperationNode n = new MultiLinerContourOperationNode(id,
                                             LinerResultsName, node, metaData,
                                             this);
            node.attachOperation(n);

            if (n.perform())
            {
                if (isLong && !longNodeListOperationBegun)
                {
                    beginLongNodeListOperation();
                    longNodeListOperationBegun = true;
                }
                NodesWritable.Add(n);
                MultiLinerContourGeometryNode child = (MultiLinerContourGeometryNode)n.Children[0];
                this.SetIntersectedGeometryToQueryNode(child);
                NodesWritable.Add(child);
            }
            else
            {
                node.detachOperation(n);
            }
        }

        /// <summary>
        /// Interface contours of liners; EnsureJointContours uses it too, and the derived ID keeps
        /// the second call from adding a duplicate.
        /// </summary>
        private void EnsureInterfaceOperationNode(LinerGeometryNode node, string id, ResultsJointsMetaData metaData,
            bool isLong, ref bool longNodeListOperationBegun)
        {
            MultiJointContourOperationNode n = new
                MultiJointContourOperationNode(id, InterfaceResultsName, node, metaData, this);
            node.attachOperation(n);

            if (n.perform())
            {
                if (isLong && !longNodeListOperationBegun)
                {
                    beginLongNodeListOperation();
                    longNodeListOperationBegun = true;
                }
                NodesWritable.Add(n);
                MultiJointContourGeometryNode child = (MultiJointContourGeometryNode)n.Children[0];
                this.SetIntersectedGeometryToQueryNode(child);
                NodesWritable.Add(child);
            }
            else
            {
                node.detachOperation(n);
            }
        }

        /// <summary>
        /// Both lists are filled in one pass over the liner nodes. The interface entries use the
        /// liners' suppression list, not the joints' list.
        /// </summary>
        private void GetNewLinerNodeOperationNodeIDs(
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial,
            out List<(LinerGeometryNode linerNode, string newOperationNodeID)> newLinerNodeOperationNodeIDs,
            out List<(LinerGeometryNode linerNode, string newOperationNodeID)> newLinerNodeInterfaceOperationNodeIDs,
            out int numChanges)
        {
            numChanges = 0;
            var suppressedLinerContourUids = GetSuppressedContourUidsForMaterialOrNull(
                userSuppressedSupportContourUidsByMaterial, Material.LINERS);

            IEnumerable<LinerGeometryNode> linerNodes = GeometryNodeEnumerator.OfType<LinerGeometryNode>();
            newLinerNodeOperationNodeIDs = new List<(LinerGeometryNode linerNode, string newOperationNodeID)>(linerNodes.Count());
            newLinerNodeInterfaceOperationNodeIDs = new List<(LinerGeometryNode linerNode, string newOperationNodeID)>(linerNodes.Count());

            foreach (LinerGeometryNode linerNode in linerNodes)
            {
                string newLinerNodeOperationNodeID = MultiLinerContourOperationNode.getLinerContourOperationNodeID(linerNode);
                string linerContourGeometryUid = MultiLinerContourGeometryNode.getLinerContourGeometryNodeID(linerNode);
                if (!hasNode(newLinerNodeOperationNodeID) && !IsContourGeometrySuppressed(linerContourGeometryUid, suppressedLinerContourUids))
                {
                    numChanges = numChanges + 2; // Long changes require this to have the node and every child.
                    newLinerNodeOperationNodeIDs.Add((linerNode, newLinerNodeOperationNodeID));
                }

                string newLinerNodeInterfaceOperationNodeID = MultiJointContourOperationNode.getJointContourOperationNodeID(linerNode);
                string interfaceContourGeometryUid = MultiJointContourGeometryNode.getJointContourGeometryNodeID(linerNode);
                if (!hasNode(newLinerNodeInterfaceOperationNodeID) && !IsContourGeometrySuppressed(interfaceContourGeometryUid, suppressedLinerContourUids))
                {
                    numChanges = numChanges + 2; // Long changes require this to have the node and every child.
                    newLinerNodeInterfaceOperationNodeIDs.Add((linerNode, newLinerNodeInterfaceOperationNodeID));
                }
            }
        }

        /// <summary>
        /// Joint contours come from joint surfaces and from liners; a liner interface already made
        /// by the liner path is skipped because its ID exists.
        /// </summary>
        private void EnsureJointContours(
            ResultsCache cachedResults,
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial,
            out bool longNodeListOperationBegun)
        {
            longNodeListOperationBegun = false;

            GetNewJointNodeOperationNodeIDs(userSuppressedSupportContourUidsByMaterial,
                out var newJointNodeOperationNodeIDs, out var newLinerJointContourOperationNodeIDs, out int numChanges);

            bool isLongNodeListOperation = getShouldBeginLongNodeListOperation(numChanges);
            foreach ((GeometryNode jointNode, string newOperationNodeID) in newJointNodeOperationNodeIDs)
            {
                if (!hasNode(newOperationNodeID))
                {
                    MultiJointContourOperationNode jcon =
                        new MultiJointContourOperationNode(newOperationNodeID, JointResultsName, jointNode,
                            cachedResults.JointsResultsMetaData, this);
                    jointNode.attachOperation(jcon);

                    if (jcon.perform())
                    {
                        if (isLongNodeListOperation && !longNodeListOperationBegun)
                        {
                            beginLongNodeListOperation();
                            longNodeListOperationBegun = true;
                        }
                        NodesWritable.Add(jcon);
                        MultiJointContourGeometryNode child = (MultiJointContourGeometryNode)jcon.Children[0];
                        this.SetIntersectedGeometryToQueryNode(child);
                        NodesWritable.Add(child);
                    }
                    else
                    {
                        jointNode.detachOperation(jcon);
                    }
                }
            }
            
            // Liners have joint contours, and joint surfaces have joint contours.
            foreach ((LinerGeometryNode linerJointNode, string newOperationNodeID) in newLinerJointContourOperationNodeIDs)
            {
                if (linerJointNode.HasJoint && !hasNode(newOperationNodeID)) {
                    this.EnsureInterfaceOperationNode(linerJointNode, newOperationNodeID,
                        cachedResults.JointsResultsMetaData, isLongNodeListOperation, ref longNodeListOperationBegun);
                }
            }
        }

        /// <summary>
        /// Joint surfaces are taken from the external geometry leaves, with null treated as empty,
        /// and use the joints' suppression list. Liner joint contours use the liners' list.
        /// </summary>
        private void GetNewJointNodeOperationNodeIDs(
            IReadOnlyDictionary<Material, IReadOnlyCollection<string>> userSuppressedSupportContourUidsByMaterial,
            out List<(GeometryNode jointNode, string newOperationNodeID)> newJointNodeOperationNodeIDs,
            out List<(LinerGeometryNode jointLinerNode, string newOperationNodeID)> newLinerJointContourOperationNodeIDs,
            out int numChanges)
        {
            numChanges = 0;
            var suppressedJointContourUids = GetSuppressedContourUidsForMaterialOrNull(
                userSuppressedSupportContourUidsByMaterial, Material.JOINTS);

            var jointNodes = (getExternalGeometryLeaves() ?? Enumerable.Empty<GeometryNode>()).OfType<JointSurfaceGeometryNode>()
                .Cast<GeometryNode>().ToList();
            newJointNodeOperationNodeIDs = new List<(GeometryNode jointNode, string newOperationNodeID)>(jointNodes.Count);

            foreach (GeometryNode jointNode in jointNodes)
            {
                string newOperationNodeID = MultiJointContourOperationNode.getJointContourOperationNodeID(jointNode);
                string contourGeometryUid = MultiJointContourGeometryNode.getJointContourGeometryNodeID(jointNode);
                if (!hasNode(newOperationNodeID) && !IsContourGeometrySuppressed(contourGeometryUid, suppressedJointContourUids))
                {
                    numChanges = numChanges + 2; // Long changes require this to have the node and every child.
                    newJointNodeOperationNodeIDs.Add((jointNode, newOperationNodeID));
                }
            }

            var suppressedLinerContourUids = GetSuppressedContourUidsForMaterialOrNull(
                userSuppressedSupportContourUidsByMaterial, Material.LINERS);

            newLinerJointContourOperationNodeIDs = new List<(LinerGeometryNode jointLinerNode,
                string newOperationNodeID)>();

            var linerJointNodes = GeometryNodeEnumerator.OfType<LinerGeometryNode>();
            foreach (LinerGeometryNode jointNode in linerJointNodes)
            {
                string newOperationNodeID = MultiJointContourOperationNode.getJointContourOperationNodeID(jointNode);
                string contourGeometryUid = MultiJointContourGeometryNode.getJointContourGeometryNodeID(jointNode);
                if (!hasNode(newOperationNodeID) && !IsContourGeometrySuppressed(contourGeometryUid, suppressedLinerContourUids))
                {
                    numChanges = numChanges + 2; // Long changes require this to have the node and every child.
                    newLinerJointContourOperationNodeIDs.Add((jointNode, newOperationNodeID));
                }
            }
        }

        /// <summary>
        /// Re-adding a mesh operation, as in undo, makes its mesh node the current FE mesh again.
        /// </summary>
        public override bool addExistingNode(CAD3DNode node)
        {
            bool res = base.addExistingNode(node);

            if (node is MeshOperationNode mop)
            {
                FEMeshNode = mop.MeshGeomNode;
            }
            return res;
        }

        /// <summary>
        /// When several mesh operations are added, the last one in the list becomes FEMeshNode.
        /// </summary>
        public override bool addExistingNodes(IEnumerable<CAD3DNode> nodeList)
        {
            bool res = base.addExistingNodes(nodeList);

            foreach (var node in nodeList)
            {
                if (node is MeshOperationNode mop)
                {
                    FEMeshNode = mop.MeshGeomNode;
                }
            }
            return res;
        }

        /// <summary>
        /// The mesh reference is cleared before the subtree goes, so queries are re-intersected
        /// without it first.
        /// </summary>
        public override bool removeSubTreeFromGraph(OperationNode on, ListChanges<CAD3DNode> nodeIndexInList = null)
        {
            if (on is MeshOperationNode)
            {
                FEMeshNode = null;
            }

            return base.removeSubTreeFromGraph(on, nodeIndexInList);
        }

        /// <summary>
        /// After refinement succeeds, refinement nodes are marked used, or unused when undoing, and
        /// hidden. Time queries are then re-intersected with the current mesh whether or not
        /// refinement succeeded.
        /// </summary>
        public void complete_create_refine_mesh(bool success, bool on_undo)
        {
            if (success)
            {
                foreach (var mrn in MeshRefinementNodes.Cast<MeshRefinementNode>().ToList())
                {
                    mrn.IsUsed = !on_undo;
                    mrn.IsVisibleOverride = false;
                }
            }

            foreach (var pqn in getLeaves(false).OfType<PolylineQueryNode>().ToList())
            {
                if (pqn.Role == CAD3DGraph.TIME_QUERY_ROLE)
                {
                    devDept.Eyeshot.Entities.Mesh boundingVol = pqn.BoundingVolume;
                    if (boundingVol == null) { boundingVol = ExternalShell; }
                    IMesher3D feMesh = pqn.FEMesh;
                    if (feMesh == null && FEMeshNode != null) { feMesh = FEMeshNode.Msh; }
                    pqn.SetIntersectedGeometry(boundingVol, feMesh, FEMeshNode != null);
                }

            } 
        }

        /// <summary>
        /// Always casts the staged project to RS3Project, so it throws for another project type.
        /// </summary>
        public override UndoableAction DeleteMultipleNodesAction(IReadOnlyList<CAD3DNode> nodes)
        {
            return new DeleteMultipleNodesAction((RS3Project)StagedProject, nodes);
        }

        /// <summary>
        /// Returns tunnels whose install stage UID is not among the given stages. Tunnels without
        /// exactly one child, or whose child is not a tunnel operation with an install stage, are
        /// skipped. Example: stages {S1, S2} and a tunnel installed at S3 put that tunnel in the
        /// set.
        /// </summary>
        public System.Collections.Generic.HashSet<TunnelSequenceNode> GetInvalidTunnels(IList<Stage> stages)
        {
            var hs = new HashSet<TunnelSequenceNode>();

            if (stages == null || stages.Count == 0 || Nodes == null || Nodes.Count == 0)
            {
                return hs;
            }

            var nodes = Nodes.OfType<TunnelSequenceNode>().ToList();

            if (!(nodes?.Count > 0))
            {
                return hs;
            }

            HashSet<string> uids = new HashSet<string>();
            foreach (var stage in stages)
            {
                uids.Add(stage.UID);
            }

            foreach (var n in nodes)
            {
                if (n == null || n.Children?.Count != 1)
                {
                    continue;
                }

                if (n.Children[0] is TunnelSequenceOperationNode op)
                {
                    var iuid = op._application_data?.install_stage?.UID;
                    if (iuid != null && !uids.Contains(iuid))
                    {
                        hs.Add(n);
                    }
                }
            }

            return hs;
        }

        /// <summary>
        /// Gathers plastic region leaves; the non-except ones are dominant, and their role is the
        /// include role, the exclude role, or "" when they are mixed. No leaves at all returns true
        /// with an empty role. Example: two include leaves and one except leaf give the include
        /// role, two dominant nodes, one except node and true.
        /// </summary>
        public bool GetDominantPlasticRegion(out string dominant_role, out IReadOnlyList<GeometryNode> dominant_nodes, out IReadOnlyList<GeometryNode> except_nodes)
        {
            var leaves = getLeaves(false).Cast<GeometryNode>().Where(n => n is PlasticRegionNode).ToList();

            if (!leaves.Any())
            {
                dominant_nodes = leaves;
                dominant_role = "";
                except_nodes = new List<GeometryNode>();
                return true;
            }

            dominant_nodes = leaves.Where(n => n is PlasticRegionNode pn && !pn.IsExcept).ToList();
            dominant_role = dominant_nodes.All(n => n.Role == PLASTIC_INCLUDE_REGION_ROLE) ? PLASTIC_INCLUDE_REGION_ROLE: dominant_nodes.All(n => n.Role == PLASTIC_EXCLUDE_REGION_ROLE) ? PLASTIC_EXCLUDE_REGION_ROLE : "";
            except_nodes = leaves.Where(n => n is PlasticRegionNode pn && pn.IsExcept).ToList();

            return !string.IsNullOrEmpty(dominant_role) && dominant_nodes.Any();
        }

        /// <summary>
        /// One set node per DFN data entry and a single operation over all of them. On success the
        /// sets are added hidden, the operation and children follow inside suppressed actions, and
        /// the external volume leaves are shown again. The set list is returned even when perform
        /// fails, with the sets left outside the graph.
        /// </summary>
        public IList<DFNSetNode> addDFN(DFNApplicationSettings dfn_settings, IReadOnlyList<DFNData> dfn_data)
        {
            List<DFNSetNode> dfn_results = new List<DFNSetNode>(dfn_data.Count);

            foreach (DFNData data in dfn_data)
            {
                string nid = Guid.NewGuid().ToString();
                string name = data.Name;
                DFNSetNode dfn_node = new DFNSetNode(nid, name, RS3Proj,
                    data.DFNEntity, System.Windows.Media.Colors.Transparent);
                dfn_results.Add(dfn_node);
            }

            string id = Guid.NewGuid().ToString();
            DFNOperationNode op = new DFNOperationNode(id, "<dfn>", dfn_results, RS3Proj, dfn_settings, dfn_data);

            foreach (DFNSetNode dfn in dfn_results)
            {
                dfn.attachOperation(op);
            }

            if (op.perform())
            {
                foreach (DFNSetNode dfn in dfn_results)
                {
                    NodesWritable.Add(dfn);
                    dfn.IsVisibleOverride = false;
                }

                bool bLongOp = getShouldBeginLongNodeListOperation(1 + op.Children.Count); if (bLongOp) beginLongNodeListOperation();
                NodesWritable.beginSuppressedActions();
                NodesWritable.Add(op);
                foreach (CAD3DNode child in op.Children) { NodesWritable.Add(child); }
                if (bLongOp) endLongNodeListOperation();
                NodesWritable.endSuppressedActions();

                foreach (GeometryNode gn in getExternalVolumeLeaves())
                {
                    gn.IsVisibleOverride = true;
                }

            }

            return dfn_results;
        }

        /// <summary>
        /// The name is made unique through NodeNames under the new ID before the node is built.
        /// </summary>
        public DFNControlVolumeNode addDFNControlVolume(Entity cleanEnt, string name, RS3ModelGraph graph)
        {
            string id = Guid.NewGuid().ToString();
            string unique_name = NodeNames.AddOrMakeUniqueName(id, name);
            DFNControlVolumeNode node = new DFNControlVolumeNode(id, unique_name, cleanEnt, graph);
            NodesWritable.Add(node);

            return node;
        }

        /// <summary>
        /// Only invalid imprint nodes need clean-up here; other invalid children are ignored.
        /// </summary>
        public override void PostProcessInvalidChildNodesCleanUp(IEnumerable<CAD3DNode> invalidChildNodes)
        {
            PostProcessInvalidImprintedNodesCleanUP(invalidChildNodes.OfType<EmbeddedImprintNode>());
        }

        private void PostProcessInvalidImprintedNodesCleanUP(IEnumerable<EmbeddedImprintNode> invalidImprintedNodes)
        {
            if (invalidImprintedNodes == null || !invalidImprintedNodes.Any())
            {
                return;
            }

            foreach (EmbeddedImprintNode node in invalidImprintedNodes)
            {
                // Matching keys are copied to an array before removal, because removing from the
                // dictionary during its own enumeration would throw. Every parent pointing at an
                // invalid imprint node loses its entry.
                KeyValuePair<string, string>[] imprintedLookupsWithThisAsValue = imprinted_lookup.
                    Where(kvp => kvp.Value == node.UID).ToArray();
                foreach (var imprintedLookupWithThisAsValue in imprintedLookupsWithThisAsValue)
                {
                    imprinted_lookup.Remove(imprintedLookupWithThisAsValue.Key);
                }
            }
        }

        public bool HasBlockModelNode()
        {
            return getLeaves(false).Any(n => n is BlockModelNode);
        }
        /// <summary>
        /// Asks the inquirer for block model details and adds a node under the returned ID. A
        /// failed inquiry, null details, or an ID already in the graph give null and change
        /// nothing.
        /// </summary>
        public BlockModelNode AddBlockModelNode()
        {
            BlockModelMaterialFunctionInformation bm_info;
            if (!_inquirer.InqueryMaterialFunction(StagedProject, out bm_info)) { return null; }

            if (bm_info is null) { return null; }         
            if (hasNode(bm_info.ID)) { return null; }

            BlockModelNode n = new BlockModelNode(bm_info.ID, bm_info.Name,
                null, null, this, bm_info.Material, bm_info.bmNew);

            NodesWritable.Add(n);
            return n;
        }

        /// <summary>
        /// Same as AddBlockModelNode with the details supplied by the caller; null details or an
        /// existing ID do nothing.
        /// </summary>
        public void CreateNewBlockModelNode(BlockModelMaterialFunctionInformation info)
        {
            if (info is null) { return; }
            if (hasNode(info.ID)) { return; }

            BlockModelNode n = new BlockModelNode(info.ID, info.Name,
                null, null, this, info.Material, info.bmNew);

            NodesWritable.Add(n);
        }

        /// <summary>
        /// An unknown ID does nothing; a known one is removed from the writable list as a
        /// GeometryNode.
        /// </summary>
        public void RemoveBlockModelNode(string nodeID)
        {
            if (!hasNode(nodeID))
            {
                return;
            }

            GeometryNode g = getGraphGeometryNodeFromID(nodeID) as GeometryNode;
            NodesWritable.Remove(g);
        }
    }
}
