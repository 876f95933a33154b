using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using LORRAVIA.StageFactors;
using EntityOperators;
using EntityOperators.Map;
using System.Collections;
using CM2Util;
using System.Windows.Input;

using GuidXtns = LORRAVIA.Geometer;
using System.Windows.Controls;

namespace Examine3
{
    /// <summary>
    /// Modified version of DoubleTreeGraph designed for use with Examine3Project
    /// </summary>
    public class Examine3ModelGraph : CAD3DGraph, IMeshableModel, IContourPlaneGraph
    {
        public static string GEOMETRY_ROLE = "Geometry";
        public static string FIELD_POINT_ROLE = "Field Points";
        #region Destructiveness Mappings
        /// <summary>
        /// Dictionary containing mappings of each operation on a geometry node (e.g. scale, transform)
        /// to the geometry node's child containing the results of that operation
        /// </summary>
        Dictionary<string, string> imprinted_lookup;

        /// <summary>
        /// Dictionary containing mappings of each boundary condition to a list of entities (by UID) and indices (local face number is used for faces)
        /// such that the corresponding boundary condition can be manually applied to the subentities
        /// </summary>
        public Dictionary<string, Tuple<List<EntityPiece>, List<int>>> bc_lookup;
        #endregion


        #region Geometry Requests
        GeometryNode _groundSurfaceNode;
        /// <summary>
        /// Special node representing the surface that was added to fill in missing parts of JointNodes
        /// </summary>
        public GeometryNode GroundSurfaceNode
        {
            get { return _groundSurfaceNode; }
            set
            {
                if (_groundSurfaceNode != value)
                {
                    _groundSurfaceNode = value;

                    RaisePropertyChanged("GroundSurfaceNode");
                }
            }
        }
        #endregion

        public Examine3ModelGraph(Examine3Project proj, ILongActionHandler longActionHandler, GeometrySettings settings)
            :base(proj, longActionHandler, settings)
        {
            #region Destructiveness Mapping Initialization
            imprinted_lookup = new Dictionary<string, string>();
            bc_lookup = new Dictionary<string, Tuple<List<EntityPiece>, List<int>>>();
            #endregion
            //Examine3 specific roles
            Roles.Add(FIELD_POINT_ROLE, "Field Points");
            Roles.Add(SEISMIC_DATA_ROLE, "Seismic Data");

            //Set applicable types for roles.            
            Roles.SetApplicableTypes(nameof(MESH_QUERY_ROLE), new Type[] { });
            Roles.SetApplicableTypes(nameof(MESH_REFINE_ROLE), new Type[] { typeof(MeshRefinementNode) });

            Roles.SetApplicableTypes(nameof(GEOLOGY_ROLE_PREDIVIDED), new Type[] { });
            Roles.SetApplicableTypes(nameof(EXCAVATION_ROLE), new Type[] { typeof(PrimitiveGeomNode), typeof(DerivedGeometryNode), typeof(SplittedGeometryNode) });
            Roles.SetApplicableTypes(nameof(BOUNDARY_ROLE), new Type[] { });
            Roles.SetApplicableTypes(nameof(DISPLACEMENT_ROLE), new Type[] { typeof(DisplacementGeometryNode) });
            Roles.SetApplicableTypes(nameof(LOAD_ROLE), new Type[] { typeof(LoadGeometryNode) });
            Roles.SetApplicableTypes(nameof(WATER_LOAD_ROLE), new Type[] { typeof(WP_LoadNode) });
            Roles.SetApplicableTypes(nameof(PWP_POINT_SET), new Type[] { typeof(PWPPointSetNode) });
            Roles.SetApplicableTypes(nameof(LINER_ROLE), new Type[] { typeof(LinerGeometryNode) });
            Roles.SetApplicableTypes(nameof(BOLT_ROLE), new Type[] { typeof(BoltGeometryNode) });
            Roles.SetApplicableTypes(nameof(SLIDE3D_RESULT_ROLE), new Type[] { typeof(Slide3DResultNode) });
            Roles.SetApplicableTypes(nameof(PILE_ROLE), new Type[] { typeof(PFPGeometryNode) });
            Roles.SetApplicableTypes(nameof(BEAM_ROLE), new Type[] { typeof(BeamGeometryNode) });
            Roles.SetApplicableTypes(nameof(WATERSURFACE_ROLE), new Type[] { typeof(WaterSurfaceGeometryNode), typeof(WaterSurfaceByLocationNode) });
            Roles.SetApplicableTypes(nameof(PROBLEM_ROLE), new Type[] { });
            Roles.SetApplicableTypes(nameof(QUERY_ROLE), new Type[] { typeof(ModelFacetQueryNode), typeof(ExcavationQueryNode), typeof(ExteriorQueryNode),
                typeof(PlaneQueryNode), typeof(StressRibbonQueryNode), typeof(PolylineQueryNode), typeof(IsosurfaceNode), typeof(Examine3PlaneQueryNode), typeof(ContourPlaneNode) });
            Roles.SetApplicableTypes(nameof(PREVIEW_ROLE), new Type[] { });
            Roles.SetApplicableTypes(nameof(INVALID_GEOM_ROLE), new Type[] { });
            Roles.SetApplicableTypes(nameof(CLEANED_GEOM_ROLE), new Type[] { });
            Roles.SetApplicableTypes(nameof(SSR_AREA_ROLE), new Type[] { typeof(SSRGeomNode) });
            
            Roles.SetApplicableTypes(nameof(SSR_EXCLUDE_AREA_ROLE), new Type[] { typeof(SSRExcludeGeomNode) });
            Roles.SetApplicableTypes(nameof(TIME_QUERY_ROLE), new Type[] { typeof(PolylineQueryNode) });
            Roles.SetApplicableTypes(nameof(ANISOTROPICSURFACE_ROLE), new Type[] { typeof(AnisotropicSurfaceGeometryNode), typeof(AnisotropicSurfaceByLocationNode) });
            Roles.SetApplicableTypes(FIELD_POINT_ROLE, new Type[] { typeof(FieldPointNode) });
            Roles.SetApplicableTypes(SEISMIC_DATA_ROLE, new Type[] { typeof(SeismicDataNode) });

            //Create wrappers to allow editing of each node class
            _waterSource = new CollectionViewSource();
            // Each view filters the same Nodes collection, so adding or removing a node updates
            // all of them.
            _waterSource.Source = Nodes;
            WaterSurfaceNodes = _waterSource.View;
            WaterSurfaceNodes.Filter = n => (n is WaterSurfaceGeometryNode || n is WaterSurfaceByLocationNode);
            registerNodeCollectionView(WaterSurfaceNodes);

            _waterByLocationSource = new CollectionViewSource();
            _waterByLocationSource.Source = Nodes;
            WaterSurfaceByLocationNodes = _waterByLocationSource.View;
            WaterSurfaceByLocationNodes.Filter = n => (n is WaterSurfaceByLocationNode);
            registerNodeCollectionView(WaterSurfaceByLocationNodes);

            _anisotropicSource = new CollectionViewSource();
            _anisotropicSource.Source = Nodes;
            AnisotropicSurfaceNodes = _anisotropicSource.View;
            AnisotropicSurfaceNodes.Filter = n => (n is AnisotropicSurfaceGeometryNode || n is AnisotropicSurfaceByLocationNode);
            registerNodeCollectionView(AnisotropicSurfaceNodes);

            _anisotropicByLocationSource = new CollectionViewSource();
            _anisotropicByLocationSource.Source = Nodes;
            AnisotropicSurfaceByLocationNodes = _anisotropicByLocationSource.View;
            AnisotropicSurfaceByLocationNodes.Filter = n => (n is AnisotropicSurfaceByLocationNode);
            registerNodeCollectionView(AnisotropicSurfaceByLocationNodes);

            _meshRefinementSource = new CollectionViewSource();
            _meshRefinementSource.Source = Nodes;
            MeshRefinementNodes = _meshRefinementSource.View;
            MeshRefinementNodes.Filter = n => (n is MeshRefinementNode);
            registerNodeCollectionView(MeshRefinementNodes);

            _ssrAreaSource = new CollectionViewSource();
            _ssrAreaSource.Source = Nodes;
            SSRAreaNodes = _ssrAreaSource.View;
            SSRAreaNodes.Filter = n => ((n is GeometryNode && ((GeometryNode)n).Role == SSR_AREA_ROLE));
            registerNodeCollectionView(SSRAreaNodes);

            _ssrExclusionAreaSource = new CollectionViewSource();
            _ssrExclusionAreaSource.Source = Nodes;
            SSRExclusionAreaNodes = _ssrExclusionAreaSource.View;
            SSRExclusionAreaNodes.Filter = n => ((n is GeometryNode && ((GeometryNode)n).Role == SSR_EXCLUDE_AREA_ROLE));
            registerNodeCollectionView(SSRExclusionAreaNodes);

            _sectionNodeSource = new CollectionViewSource();
            _sectionNodeSource.Source = Nodes;
            SectionNodes = _sectionNodeSource.View;
            SectionNodes.Filter = n => n is SectionNode;
            registerNodeCollectionView(SectionNodes);

            // The geometry handlers are subscribed before the display handlers, and events run in
            // that order.
            Nodes.PreviewCollectionChanged += OnNodesPreviewCollectionChangedForGeometry;
            Nodes.CollectionChanged += OnNodesCollectionChangedForGeometry;

            Nodes.PreviewCollectionChanged += GeometryDisplayControl.OnNodesPreviewCollectionChanged;
            Nodes.CollectionChanged += GeometryDisplayControl.OnNodesCollectionChanged;

            _surfaceMesh = new Examine3Mesh(this);
            // Workaround for validating geom before setting the external node
            canDivideWithoutExternal = true;
        }

        /// <summary>
        /// The project owning this graph
        /// </summary>
        public Examine3Project Examine3Proj
        {
            get { return (Examine3Project)StagedProject; }
        }

        /// <summary>
        /// Determines whether the given node affects the given property ("Mesh", "Results" or "Zones")
        /// </summary>
        public override bool NodeAffects(CAD3DNode geomNode, string property)
        {
            // Only loads and field points change zones; this check comes before the field point
            // branch so zones never reach it.
            if (property == "Zones")
            {
                return geomNode is LoadGeometryNode || geomNode is FieldPointNode;
            }
            if (geomNode is FieldPointNode fieldPointNode)
            {
                switch (property)
                {
                    case "Mesh":
                        // A field point changes the mesh only when it is also an active refinement
                        // region.
                        return fieldPointNode is IMeshRefinement refinement && refinement.Active;
                    case "Results":
                        return true;
                    default:
                        return base.NodeAffects(geomNode, property);
                }
            }
            if (geomNode is MeshRefinementNode refinementNode)
            {
                switch (property)
                {
                    case "Mesh":
                        // A refinement region changes the mesh only after a meshing run has used
                        // it; before that, deleting it leaves the mesh as it is.
                        return refinementNode.RegionHasBeenUsed;
                    case "Results":
                        return false;
                    default:
                        return base.NodeAffects(geomNode, property);
                }
            }
            return base.NodeAffects(geomNode, property);
        }

        /// <summary>
        /// Determines whether a node with the given role affects the given property ("Mesh" or "Results")
        /// </summary>
        public override bool RoleAffects(string role, string property)
        {
            if (property == "Mesh")
            {
                return role == GEOLOGY_ROLE
                    || role == GEOLOGY_ROLE_PREDIVIDED
                    || role == EXCAVATION_ROLE
                    || role == MESH_ROLE
                    || role == LINER_BC_ROLE;
            }
            if (property == "Results")
            {
                return role == GEOLOGY_ROLE
                    || role == GEOLOGY_ROLE_PREDIVIDED
                    || role == EXCAVATION_ROLE
                    || role == BOUNDARY_ROLE
                    || role == DISPLACEMENT_ROLE
                    || role == GWBC_ROLE
                    || role == DYNAMIC_BC_ROLE
                    || role == WATER_LOAD_ROLE
                    || role == PWP_POINT_SET
                    || role == LOAD_ROLE
                    || role == LINER_ROLE
                    || role == BOLT_ROLE
                    || role == PILE_ROLE
                    || role == BEAM_ROLE
                    || role == WATERSURFACE_ROLE
                    || role == PWPINTERPOLATION_ROLE
                    || role == DISCHARGE_ROLE
                    || role == TIME_QUERY_ROLE
                    || role == SSR_AREA_ROLE
                    || role == SSR_EXCLUDE_AREA_ROLE
                    || role == MESH_ROLE
                    || role == WICKDRAIN_ROLE
                    || role == LINER_BC_ROLE
                    || role == JOINTSURFACE_ROLE;
            }
            return false;
        }

        /// <summary>
        /// True when the model has no external node or a geometry-less one
        /// </summary>
        public bool GetIsModelExternaless()
        {
            // This is the same rule as in GetExternalMeshWithoutShell, where every merged triangle
            // is then kept.
            return External == null || External is GeometryLessNode;
        }

        /// <summary>
        /// Sets the "Mesh", "Results" and related affects flags of the common undoable actions
        /// </summary>
        public override void SetAffectsFlagsForCommonActions(UndoableAction action, object extra_param = null)
        {
            void addAffects(bool mesh, bool results)
            {
                action.Affects.Add("Mesh", mesh);
                action.Affects.Add("Results", results);
            }
            void addRoleAffects(string role)
            {
                addAffects(RoleAffects(role, "Mesh"), RoleAffects(role, "Results"));
            }
            void addNodesAffect(IEnumerable<CAD3DNode> nodes)
            {
                addAffects(NodesAffect(nodes, "Mesh"), NodesAffect(nodes, "Results"));
            }
            void addMaterialOverlay()
            {
                action.Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
            }

            if (action is SetExternalAction)
            {
                // Changing the external node replaces the whole meshed domain, so mesh and results
                // always become invalid.
                addAffects(true, true);
            }
            else if (action is AddPrimitiveGeomAction addPrimitiveAction)
            {
                addRoleAffects(addPrimitiveAction._role);
                addMaterialOverlay();
            }
            else if (action is AddToExternalAction || action is ExternalProcessingAction || action is UnPartitionExternalAction)
            {
                addAffects(true, true);
            }
            else if (action is ImportGeometryActionBase)
            {
                // The caller must pass the imported roles as a string array; any other value
                // leaves roles null and Any() throws.
                string[] roles = extra_param as string[];
                addAffects(roles.Any(r => RoleAffects(r, "Mesh")), roles.Any(r => RoleAffects(r, "Results")));
                addMaterialOverlay();
            }
            else if (action is DeleteNodeAction deleteAction)
            {
                bool affectsMesh = NodeAffects(deleteAction.NodeToDelete, "Mesh");
                bool affectsResults = NodeAffects(deleteAction.NodeToDelete, "Results");
                bool affectsZones = NodeAffects(deleteAction.NodeToDelete, "Zones");
                // A node that does not by its own type affect mesh or results may still do so
                // through one of its roles.
                if (!affectsMesh)
                {
                    affectsMesh = deleteAction._roles.Any(r => RoleAffects(r, "Mesh"));
                }
                if (!affectsResults)
                {
                    affectsResults = deleteAction._roles.Any(r => RoleAffects(r, "Results"));
                }
                action.Affects["Mesh"] = affectsMesh;
                action.Affects["Results"] = affectsResults;
                action.Affects["Zones"] = affectsZones;
                addMaterialOverlay();
            }
            else if (action is ExtrudeGeomAction)
            {
                addNodesAffect(extra_param as List<GeometryNode>);
            }
            else if (action is AddGeomCopyAction)
            {
                addNodesAffect(extra_param as IList<GeometryNode>);
                addMaterialOverlay();
            }
            else if (action is LoftGeomAction)
            {
                addNodesAffect(extra_param as List<GeometryNode>);
            }
            else if (action is SectionGeomByPlanesAction || action is ReverseCurveGeomAction || action is ExtractBoundingCurveGeomAction)
            {
                // These actions only make helper geometry, so nothing is invalidated.
                addAffects(false, false);
            }
            else if (action is UnionGeomAction)
            {
                addNodesAffect(extra_param as IEnumerable<GeometryNode>);
            }
            else if (action is DifferenceGeomAction || action is IntersectGeomAction || action is SplitGeomAction)
            {
                addNodesAffect(extra_param as List<GeometryNode>);
            }
            else if (action is TransformGeomAction)
            {
                List<GeometryNode> transformed = extra_param as List<GeometryNode>;
                // Zones are set before addNodesAffect so moving a load or field point also marks
                // zones dirty.
                action.Affects["Zones"] = NodesAffect(transformed, "Zones");
                addNodesAffect(transformed);
            }
            else if (action is CreatePolygonsFromPolylinesAction)
            {
                addNodesAffect(extra_param as List<GeometryNode>);
            }
            else if (action is CopyMultipleGeomAction)
            {
                addNodesAffect(extra_param as IList<GeometryNode>);
            }
            else if (action is RevolveGeomAction)
            {
                addNodesAffect(extra_param as List<GeometryNode>);
            }
            else if (action is EditPrimitiveGeomAction editAction)
            {
                addRoleAffects(extra_param as string);
                if (editAction.AffectedNode is FieldPointNode)
                {
                    action.Affects["Zones"] = true;
                }
                addMaterialOverlay();
            }
            else if (action is ExtrudeEditGeomAction || action is SweepEditGeomAction || action is SegmentEditGeomAction)
            {
                addRoleAffects(extra_param as string);
            }
            else if (action is EditTransformGeomAction)
            {
                addNodesAffect(extra_param as IList<GeometryNode>);
                addMaterialOverlay();
            }
            else if (action is SweepGeomAction)
            {
                addRoleAffects(extra_param as string);
            }
            else if (action is AddAnnotationAction)
            {
                addAffects(false, false);
            }
            else if (action is SegmentGeomAction)
            {
                addRoleAffects(extra_param as string);
            }
            else if (action is RemeshGeomAction || action is MergeGeomAction || action is CreateVolumeAction || action is SplitSurfaceAction || action is FastCollapseVolumeAction)
            {
                addNodesAffect(extra_param as IList<GeometryNode>);
            }
            else if (action is ExternalGraphSimplificationAction)
            {
                addAffects(false, false);
            }
        }

        /// <summary>
        /// Gets the roles that can be assigned to the given node
        /// </summary>
        public override List<string> GetApplicableRoles(CAD3DNode node)
        {
            List<string> roles = null;
            // The external node may only be an excavation or geology, whatever its type.
            if (node is GeometryNode && node == External)
            {
                roles = new List<string>() { EXCAVATION_ROLE, GEOLOGY_ROLE };
            }
            else if (node is FieldPointNode)
            {
                roles = new List<string>() { FIELD_POINT_ROLE };
            }
            else if (node is JointNode)
            {
                roles = new List<string>() { JOINTSURFACE_ROLE };
            }
            else if (node is GroundSurfaceNode)
            {
                roles = new List<string>() { GEOLOGY_ROLE };
            }
            else
            {
                roles = base.GetApplicableRoles(node);
            }
            return roles;
        }

        public override bool SettingNodeToConstructionAffectsMesh()
        {
            return true;
        }

        public override string GetInitialGeometryRole(string cur_view_tab)
        {
            return EXCAVATION_ROLE;
        }

        public override bool CanTransformNode(GeometryNode g)
        {
            // Boundary conditions, water, pore pressure items and queries are placed from other
            // data, so they cannot be transformed.
            return !(g is BoundaryApplicationGeometryNode)
                && g.Role != WATERSURFACE_ROLE
                && g.Role != PWPINTERPOLATION_ROLE
                && g.Role != PWP_POINT_SET
                && g.Role != WATER_LOAD_ROLE
                && !(g is QueryNode)
                && !(g is SurfaceQueryNode)
                && !(g is WaterSurfaceGeometryNode)
                && !(g is WaterSurfaceByLocationNode);
        }

        /// <summary>
        /// Determines whether the geometry of the node takes part in meshing
        /// </summary>
        public static bool IsGeometryNodeMeshable(GeometryNode g)
        {
            if (g.Role == CONSTRUCTION_ROLE)
            {
                return false;
            }
            // Bolts and piles are the only boundary application nodes that become part of the
            // mesh.
            if (g is BoundaryApplicationGeometryNode && !(g is BoltGeometryNode) && !(g is PFPGeometryNode))
            {
                return false;
            }
            return !(g is WaterSurfaceGeometryNode) && !(g is WaterSurfaceByLocationNode) && !(g is QueryNode) && !(g is SurfaceQueryNode);
        }
        
        /// <summary>
        /// Adds this imprinted geometry lookup to the lookup table
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        public void AddImprintedLookup(GeometryNode parent, EmbeddedImprintNode child)
        {
            // Each parent maps to only one imprinted child; a second call for the same parent
            // overwrites the first.
            imprinted_lookup[parent.UID] = child.UID;
        }

        /// <summary>
        /// Is true only when the embedded imprinted graph has its own different parents
        /// </summary>
        /// <returns></returns>
        public bool hasImprinted()
        {
            return imprinted_lookup != null && imprinted_lookup.Count > 0;
        }

        /// <summary>
        /// Clears imprinted geometry from the project so a new imprinting can be done.
        /// </summary>
        public void clearImprinted()
        {
            // The imprinted children are removed before the maps are cleared, since afterwards
            // their UIDs would no longer be known.
            foreach(var p in imprinted_lookup)
            {
                CAD3DNode n = getNodeFromID(p.Value);
                if (n != null)
                {
                    removeArbitrarySubTreeFromGraph(n);
                }
            }
            imprinted_lookup.Clear();
            // Boundary condition mappings refer to imprinted pieces, so they go stale together
            // with them and are cleared at the same time.
            bc_lookup.Clear();
        }
        /// <summary>
        /// Gets the mapped geometry node (if any) that curresponds to the node given
        /// </summary>
        /// <param name="to_map"></param>
        /// <returns></returns>
        public override GeometryNode GetMapped(GeometryNode to_map)
        {
            if(imprinted_lookup.ContainsKey(to_map.UID))
            {
                var to_ret = getNodeFromID(imprinted_lookup[to_map.UID]);
                // If the mapped node was removed or is not geometry, the original node is used.
                if (to_ret != null && to_ret is GeometryNode)
                {
                    return to_ret as GeometryNode;
                }
            }
            return to_map;
        }
        #region External Meshing
        /// <summary>
        /// Gets the geometry that will be ignored by contour plane and add to M3DData
        /// </summary>
        /// <returns></returns>
        public IEnumerable<GeometryNode> GetGeometryForContourPlaneImprint()
        {
            var geometry = getExternalVolumeLeaves();
            
            geometry.AddRange(getLeaves().OfType<JointNode>());

            if(GroundSurfaceNode != null)
            {
                geometry.Add(GroundSurfaceNode);
            }
            return geometry;
        }

        /// <summary>
        /// Gets the UIDs of nodes to be treated as excavations.
        /// No selection transformations are supported, so the list is always empty.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetUIDsToTreatAsExcavations()
        {
            return new List<string>();
        }

        /// <summary>
        /// Gets the sub entities and indices mapped to the given boundary condition node (if any)
        /// </summary>
        public override void GetMappedSubenties(BoundaryApplicationGeometryNode to_map, ref List<EntityPiece> entities, ref List<int> indices)
        {
            if (to_map == null)
            {
                // With a null node the caller's lists are emptied; with an unmapped node they are
                // left untouched.
                entities.Clear();
                indices.Clear();
                return;
            }
            if (bc_lookup.ContainsKey(to_map.UID))
            {
                var mapped = bc_lookup[to_map.UID];
                // The caller gets the stored lists themselves, so changing them changes the lookup
                // entry too.
                entities = mapped.Item1;
                indices = mapped.Item2;
            }
        }

        /// <summary>
        /// See GetMeshedCleanWithoutExternal()
        /// </summary>
        /// <param name="meshUIDs"></param>
        /// <returns></returns>
        public Mesh GetExternalMeshWithoutShell(out List<Tuple<Mesh, string>> meshUIDs)
        {
            var geometry = getExternalVolumeLeaves();
            
            // Joint surfaces are added after the volume leaves so their triangles take part in the
            // same merge and face count.
            foreach (JointNode jn in getLeaves().Where(gn => gn is JointNode).Cast<JointNode>())
            {
                geometry.Add(jn);
            }
            if (geometry == null || geometry.Count == 0)
            {
                meshUIDs = null;
                return null;
            }
            // Each mesh is cloned so the merge cannot change the clean entities held by the nodes;
            // nodes without a clean entity are skipped.
            meshUIDs = geometry.Where(gn => gn?.CleanEntity != null).Select(gn => new Tuple<Mesh, string>(gn.CleanEntity.Clone() as Mesh, gn.UID)).ToList();

            if (GroundSurfaceNode != null)
            {
                // The extent is taken from the external volume leaves only, not from joints.
                VirtualExternalDivider.GetExtent(getExternalVolumeLeaves().Where(cn => cn != null).Cast<IGraphGeometryNode>(), out Point3D min, out Point3D max);

                // The cut height sits below the lowest external point by half the vertical extent,
                // floored, plus one unit; with min.Z = -100 and max.Z = 20 it is -100 - 60 - 1 =
                // -161.
                double new_height = min.Z - Math.Floor((max.Z- min.Z) / 2) - 1;
                double cut_height = ExtrudeAndCutNode.OffsetElevation(GroundSurfaceNode.CleanEntity, new_height);
                // A result of double.MinValue means no offset elevation was found, so the ground
                // surface is left out of the merge.
                if (cut_height > double.MinValue)
                {
                    if(ExtrudeAndCutNode.ExtrudeAndCut(GroundSurfaceNode.CleanEntity, devDept.Geometry.Vector3D.AxisZ, 0, cut_height, out Mesh cut_surface, out var _, false))
                    {
                        meshUIDs.Add(new Tuple<Mesh, string>(cut_surface, GroundSurfaceNode.UID));
                    }
                }
            }
            // If the merge fails or gives no triangles or points, null is returned and no partial
            // mesh comes back.
            if (!Boundary.Merge(meshUIDs.Select(meshUID => meshUID.Item1), out var out_idx_tris, out var out_pts, false))
            {
                return null;
            }
            if (out_idx_tris == null || out_pts == null)
            {
                return null;
            }

            // Find and only get the triangles that appear more than once on the same side
            var tri_hash = new KeyedHashset<ValueTuple<int, int, int>, IndexTriangle>(0);
            foreach (var triangle in out_idx_tris)
            {
                var tri_key = MeshUtility.Tri.MTtoKey(triangle);
                // Keys flagged invalid are dropped before counting so they can never reach the
                // output mesh.
                if (!MeshUtility.IsInvalid(tri_key))
                {
                    tri_hash.Add(tri_key, triangle);
                }
            }

            // Without an external node (or with a geometry-less one), every triangle is kept
            bool hosting_several_gn = External == null   ||
                                     (External is GeometryLessNode);

            out_idx_tris.Clear();
            foreach (var kv_tri in tri_hash)
            {
                if (kv_tri.Value == null) continue;
                // Only keep triangles that were hit at least twice
                if (hosting_several_gn || kv_tri.Value.Count >= 2)
                {
                    // An empty bucket has no triangle to take, so it is skipped rather than
                    // letting First() throw.
                    if (kv_tri.Value.Count == 0) continue;
                    var ret_tri = kv_tri.Value.First();
                    out_idx_tris.Add(ret_tri);
                }
            }
            if (out_idx_tris == null || out_pts == null || out_idx_tris.Count == 0 || out_pts.Count == 0)
            {
                return null;
            }

            // This step removes extra vertices passed to Mesh.
            if (!Repair.BasicCleanUp(out_idx_tris, out out_idx_tris, out_pts, out out_pts, null, out var _, null, false))
            {
                return null;
            }

            return new Mesh(out_pts, out_idx_tris);
        }
        #endregion
        public virtual void invalidateInterpretNodes()
        {
            foreach(GeometryNode gn in GeometryNodeEnumerator)
            {
                if(gn is QueryNode)
                {
                    (gn as QueryNode).InvalidateValues();
                }
                else if(gn is IsosurfaceNode)
                {
                    (gn as IsosurfaceNode).InvalidateValues();
                }
                else if (gn is ContourPlaneNode ctpn)
                {
                    ctpn.InvalidateValues();
                }
                else if(gn is StressRibbonQueryNode)
                {
                    (gn as StressRibbonQueryNode).InvalidateValues();
                }
            }
        }

        public IEnumerable<GeometryNode> getWaterSurfaces()
        {
            foreach (GeometryNode n in GeometryNodeEnumerator)
            {
                if (n.Role == CAD3DGraph.WATERSURFACE_ROLE)
                {
                    yield return n;
                }
            }
        }

        #region CollectionViewSources
        private CollectionViewSource _waterSource;
        private CollectionViewSource _anisotropicSource;
        private CollectionViewSource _anisotropicByLocationSource;
        private CollectionViewSource _waterByLocationSource;
        private CollectionViewSource _meshRefinementSource;
        private CollectionViewSource _ssrAreaSource;
        private CollectionViewSource _sectionNodeSource;
        private CollectionViewSource _ssrExclusionAreaSource;

        /// <summary>
        /// Wrapper containing nodes whose geometry can be edited in the Domain
        /// </summary>
        public ICollectionView WaterSurfaceNodes { get; private set; }
        /// <summary>
        /// Filtered view of the anisotropic surface nodes
        /// </summary>
        public ICollectionView AnisotropicSurfaceNodes { get; private set; }
        /// <summary>
        /// Filtered view of the AnisotropicSurfaceByLocationNodes
        /// </summary>
        public ICollectionView AnisotropicSurfaceByLocationNodes { get; private set; }
        /// <summary>
        /// Filtered view of the WaterSurfaceByLocationNodes
        /// </summary>
        public ICollectionView WaterSurfaceByLocationNodes { get; private set; }
        /// <summary>
        /// Filtered view of the MeshRefinementNodes
        /// </summary>
        public ICollectionView MeshRefinementNodes { get; private set; }
        /// <summary>
        /// Returns all SSR Area Leaves
        /// </summary>
        /// <returns></returns>
        public List<GeometryNode> getSSRAreaLeaves()
        {
            // Nodes that have a transformation child are not leaves; only their transformed
            // results count.
            return SSRAreaNodes.Cast<GeometryNode>()
                .Where(ssr => ssr.Children.Any(op => op is TransformationNode) == false)
                .ToList();
        }
        public ICollectionView SSRAreaNodes { get; private set; }
        /// <summary>
        /// Filtered view of the section nodes
        /// </summary>
        public ICollectionView SectionNodes { get; private set; }

        public ICollectionView SSRExclusionAreaNodes { get; private set; }

        /// <summary>
        /// Returns all SSR exclusion area leaves that have no transformation node
        /// </summary>
        /// <returns></returns>
        public List<GeometryNode> getSSRExclusionAreaLeaves()
        {
            return SSRExclusionAreaNodes.Cast<GeometryNode>()
                .Where(ssr => ssr.Children.Any(op => op is TransformationNode) == false)
                .ToList();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Handles color choosing for each node of CAD3DGraph component
        /// </summary>
        /// <param name="node">the node in question</param>
        /// <returns>the property that should represent the node</returns>
        public override PropertyData GetDefaultProperty(CAD3DNode node)
        {
            PropertyData orangeProperty = GetDefaultProperty("Orange", Colors.Orange);
            PropertyData blueProperty = GetDefaultProperty("Light Blue", Colors.LightSkyBlue);
            if (node is FieldPointNode || node is ContourPlaneNode || node is StressRibbonQueryNode || node is IsosurfaceNode)
            {
                return blueProperty;
            }
            else if (node is DigitalTerrainModelNode)
            {
                return orangeProperty;
            }
            else if (node is AnnotationNode)
            {
                return orangeProperty;
            }
            else if (node is SectionCutNode)
            {
                return orangeProperty;
            }

            return GetDefaultProperty(node.Role);
        }

        /// <summary>
        /// Overriden so that we can use the Examine3 material makeup to determine color
        /// </summary>
        /// <param name="geometryRole"></param>
        /// <returns></returns>
        public override PropertyData GetDefaultProperty(string geometryRole)
        {
            if (geometryRole == EXCAVATION_ROLE)
            {
                return (Examine3Proj.ExcavatedMaterialOb());
            }

            return base.GetDefaultProperty(geometryRole);
        }
        /// <summary>
        /// Set the object's external node for meshing and post processing
        /// if newExt is null, remove the node being referenced by the external node, forcing geometry definition
        /// if newExt is not null, remove the node being referenced by the external node if it is not the new external node
        ///                        and set newExt as the external node for meshing and post-processing
        /// </summary>
        /// <param name="newExt">The new external node for mesh and post-processing</param>
        /// 
        /// <returns>true if the external node was changed</returns>
        public override bool setExternal(GeometryNode newExt)
        {
            bool shouldUpdateAxes = false;
            // Setting the same node again does nothing and returns false.
            if (_external != newExt)
            {
                GeometryNode oldExt = _external;
                if (oldExt != null)
                {
                    // Flags are cleared on the old external before being set on the new one so a
                    // node is never flagged twice.
                    updateIsExternalPiece(false, oldExt);
                    CAD3DGraph.SetIsExternal(oldExt, false);
                }
                if (newExt != null)
                {
                    if (Nodes.Contains(newExt))
                    {
                        CAD3DGraph.SetIsExternal(newExt, true);
                        updateIsExternalPiece(true, newExt);
                    }
                    else
                    {
                        // The external node must already be in the graph.
                        throw new Exception("Attempting to set a non-existent node as External.");
                    }
                }
                _external = newExt;

                RaisePropertyChanged("External", oldExt, newExt);

                shouldUpdateAxes = true;
            }

            return shouldUpdateAxes;
        }

        /// <summary>
        /// Set the object's external node for meshing and post processing
        /// if newExt is null, remove the node being referenced by the external node, forcing geometry definition
        /// if newExt is not null, remove the node being referenced by the external node if it is not the new external node
        ///                        and set newExt as the external node for meshing and post-processing
        /// </summary>
        /// <param name="proj">Project object to which changes are being made</param>
        /// <param name="newExt">The new external node for mesh and post-processing</param>
        /// <param name="oldSubTrees">Trees that are removed due to changes in external (i.e. contact volume)</param>
        public override bool setExternal(Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees, bool remove_divided = true)
        {
            return setExternal((Examine3Project)proj, newExt, out oldSubTrees, out _, false, remove_divided: remove_divided);
        }
        /// <summary>
        /// Set the object's external node for meshing and post processing
        /// if newExt is null, remove the node being referenced by the external node, forcing geometry definition
        /// if newExt is not null, remove the node being referenced by the external node if it is not the new external node
        ///                        and set newExt as the external node for meshing and post-processing
        /// </summary>
        /// <param name="proj">Project object to which changes are being made</param>
        /// <param name="newExt">The new external node for mesh and post-processing</param>
        /// <param name="oldSubTrees">Trees that are removed due to changes in external (i.e. contact surface)</param>
        public override bool setExternal(Project proj, GeometryNode newExt, 
            out IList<OperationNode> oldSubTrees, out IList<OperationNode> newSubTrees, bool remove_divided = true)
        {
            return setExternal(proj as Examine3Project, newExt, out oldSubTrees, out newSubTrees, true, remove_divided: remove_divided);
        }
        /// <summary>
        /// Set the object's external node for meshing and post processing
        /// if newExt is null, remove the node being referenced by the external node, forcing geometry definition
        /// if newExt is not null, remove the node being referenced by the external node if it is not the new external node
        ///                        and set newExt as the external node for meshing and post-processing
        /// </summary>
        /// <param name="proj">Project object to which changes are being made</param>
        /// <param name="newExt">The new external node for mesh and post-processing</param>
        /// <param name="oldSubTrees">Trees that are removed due to changes in external (i.e. contact volume)</param>
        /// <param name="recomputeDerivedOperations">False to disable recomputing derived operations. Default is true.</param>
        public bool setExternal(Examine3Project proj, GeometryNode newExt, out IList<OperationNode> oldSubTrees, 
            out IList<OperationNode> newSubTrees, bool recomputeDerivedOperations, bool remove_divided = true)
        {
            bool shouldUpdateAxes = false;
            //The trees removed which were attached to the External Node.
            oldSubTrees = new List<OperationNode>();
            // Subtrees hanging off the current external node are removed even when the same node
            // is set again, so old divisions and property applicators never outlive a reset.
            if (_external != null)
            {
                updateIsExternalPiece(false, _external);

                if (_external.Children != null)
                {
                    if (remove_divided)
                    {
                        // SingleOrDefault throws if the external node holds more than one modifier
                        // operation.
                        OperationNode op = _external.Children.SingleOrDefault(on => on is IExternalModifier && on is OperationNode) as OperationNode;
                        if (op != null)
                        {
                            oldSubTrees.Add(op);
                            removeSubTreeFromGraph(op);
                        }
                    }
                    // ToList takes a snapshot because removing subtrees changes the Children
                    // collection during the loop.
                    foreach (var re_try in _external.Children.Where(on => on is PropertyApplicatorNode).Cast<OperationNode>().ToList())
                    {
                        oldSubTrees.Add(re_try);
                        removeSubTreeFromGraph(re_try);
                    }
                }
            }
            if (_external != newExt)
            {
                GeometryNode oldExt = _external;
                if (oldExt != null)
                {
                    CAD3DGraph.SetIsExternal(oldExt, false);
                }
                if (newExt != null)
                {
                    if (Nodes.Contains(newExt))
                    {
                        CAD3DGraph.SetIsExternal(newExt, true);
                    }
                    else
                    {
                        throw new Exception("Attempting to set a non-existent node as External.");
                    }
                }
                _external = newExt;

                RaisePropertyChanged("External", oldExt, newExt);

                shouldUpdateAxes = true;
            }

            newSubTrees = new List<OperationNode>();

            // Water surfaces made by location that extend to the model are refit to the new
            // external bounds, or to none when it is cleared.
            foreach (WaterSurfaceByLocationNode wsbln in WaterSurfaceByLocationNodes)
            {
                //Update the node
                if(External != null)
                {
                    wsbln.UpdateIfExtendOn(External.CleanEntity.BoxMin, External.CleanEntity.BoxMax);
                }
                else
                {
                    wsbln.UpdateIfExtendOn(null, null);
                }
            }
            if(External != null)
            {
                // Piece flags are set last so they also cover subtrees built during this call.
                updateIsExternalPiece(true, External);
            }


            return shouldUpdateAxes;
        }

        /// <summary>
        /// Sets the geometry nodes to be external pieces
        /// </summary>
        /// <param name="nodes"></param>
        protected override void updateIsExternalPiece(bool isExternal, params CAD3DNode[] nodes)
        {
            if(nodes == null || !nodes.Any())
            {
                return;
            }
            // Nodes are sorted by topology so each node is handled before the nodes derived from
            // it.
            topoSort(nodes, true, true, out IList<CAD3DNode> sorted_list);
            foreach(var node in sorted_list)
            {
                bool should_be_ext = isExternal;
                // Trivial invalid cases
                if (node is PropertyApplicatorNode ||
                    node is ModelFacetQueryOperationNode ||
                    node is DiscardedOperationNode ||
                    node is BoundaryApplicationGeometryNode ||
                    node is QueryNode ||
                    node is DiscardedGeometryNode ||
                    node.Role != OPERATION_ROLE &&
                    node.Role != GEOLOGY_ROLE &&
                    node.Role != EXCAVATION_ROLE &&
                    node.Role != CONSTRUCTION_ROLE)
                {
                    should_be_ext = false;
                }

                CAD3DGraph.SetIsExternalPiece(node, should_be_ext);
            }
        }
        /// <summary>
        /// Get all the leaf GeometryNodes with Role == GEOLOGY_ROLE or EXCAVATION_ROLE
        /// </summary>
        /// <returns>a list of all cutable geometry nodes</returns>
        public override IEnumerable<GeometryNode> GetCutableNodes()
        {
            IEnumerable<GeometryNode> modelLeaves = getModelLeaves();

            HashSet<GeometryNode> modelLeavesHash = new HashSet<GeometryNode>(modelLeaves);

            // Water surfaces count as cutable even though they are not volumes; geology and
            // excavations count only when they are volumes.
            return GeometryNodeEnumerator.Where(n => modelLeavesHash.Contains(n) && (((n.Role == GEOLOGY_ROLE || n.Role == EXCAVATION_ROLE) && Geometer.IsVolume(n.CleanEntity)) || n.Role == WATERSURFACE_ROLE));
        }

        #endregion

        #region MeshProperty
        Examine3Mesh _surfaceMesh;

        #region Mesh Constructions
        /// <summary>
        /// Object containing information for the current mesh.
        /// </summary>
        public Examine3Mesh SurfaceMesh { get { return _surfaceMesh; } }
        /// <summary>
        /// Returns a bool to determine if a mesh is defined. This replaces
        /// the earlier implementation where it used to get the property "MeshExists".
        /// </summary>
        public bool DoesMeshExist
        {
            get { return SurfaceMesh != null && SurfaceMesh.IsMeshDefined(); }
        }
        #region CreateSurfaceMesh Support Methods
        /// <summary>
        /// Determines if there are any refinement regions that haven't been used
        /// </summary>
        /// <returns>true if any refinement zones haven't been used</returns>
        public bool AnyUnusedRefinementRegions()
        {
            foreach (var node in getModelLeaves().Where(n => n is MeshRefinementNode).Cast<MeshRefinementNode>())
            {
                if (!(node.RegionHasBeenUsed))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Collects the active refinement regions of the model and marks the refinement nodes among them as used
        /// </summary>
        /// <returns>the active refinement regions</returns>
        public List<IMeshRefinement> CreateRefinementRegionList()
        {
            // Null-propagation means no leaves gives a null list, not an empty one, and callers
            // must handle that.
            List<IMeshRefinement> regions = getModelLeaves()?.OfType<IMeshRefinement>()?.Where(r => r.Active)?.ToList();
            if (regions != null)
            {
                foreach (MeshRefinementNode node in regions.OfType<MeshRefinementNode>())
                {
                    // Regions are marked used as they are gathered, so calling this changes later
                    // NodeAffects answers.
                    node.SetRegionUsed();
                }
            }
            return regions;
        }
        /// <summary>
        /// Variable for whether the current operation is being cancelled 
        /// or for variable that will be cancelled
        /// </summary>
        private bool _meshCancelling;
        /// <summary>
        /// Settings used for meshing
        /// </summary>
        private RemeshSettings _meshConstructionSettings;
        public void CancelMeshing()
        {
            _meshCancelling = true;
            _meshConstructionSettings?.Remesher?.Stop();
        }
        public void UpdateProgressFromRemeshing(double newValue)
        {
            // Remesher progress comes as a fraction from 0 to 1 and is shown as a percentage; 0.37
            // becomes 37.
            Examine3Proj.BackGroundTaskProgress = (int)(newValue * 100);
        }

        public bool ConstructAllFieldPoints(IEnumerable<FieldPointNode> nodes)
        {
            // This uses the same cancel flag as meshing, so CancelMeshing also stops field point
            // construction between nodes.
            _meshCancelling = false;
            foreach(FieldPointNode node in nodes)
            {
                if (_meshCancelling)
                {
                    return false;
                }
                node.ConstructFieldPoints();
            }
            return true;
        }
        /// <summary>
        /// Creates the surface mesh from the external geometry, joints and ground surface.
        /// </summary>
        public bool CreateSurfaceMesh()
        {
            // Clearing the flag at the start means a cancel asked for before this call does not
            // stop this run.
            _meshCancelling = false;
            var external_children = getExternalVolumeLeaves()?.Where(gn => !(gn is IAdditionalFaceConstraint));
            var addition_children = GeometryNodeEnumerator?.Where(gn => (gn is IAdditionalFaceConstraint));
            // Meshing needs at least one external volume leaf, one joint surface, or the ground
            // surface; with none of them there is nothing to mesh and false is returned.
            if ((external_children == null || !external_children.Any()) &&
                (addition_children == null || !addition_children.Any(gn => gn is JointNode)) && GroundSurfaceNode == null)
            {
                return false;
            }
            if (_meshCancelling)
            {
                return false;
            }

            var to_merge = external_children;

            // For now, we build the virtual external on the stage of meshing
            GeometryNode virtual_ext_gn = null;
            IEnumerable<GeometryNode> to_convert = to_merge;
            // Without a real external node a virtual external is built around the pieces, with the
            // ground surface included, so the mesher always gets a closed outer boundary.
            if (IsExternalGeometryLess || External == null)
            {
                if (GroundSurfaceNode != null)
                {
                    to_convert = to_merge.Concat(GroundSurfaceNode.GetEnumerable());
                }
                if (!VirtualExternalDivider.CreateVirtualExternalMesh(to_convert.Concat(addition_children), out Mesh ret_mesh, to_merge))
                {
                    return false;
                }
                if (!VirtualExternalDivider.CreateVirtualExternalGeometryNode(this, ret_mesh, out virtual_ext_gn))
                {
                    return false;
                }
                // The virtual external node joins the converted set, and later it is left out of
                // the joint export map so its faces are never handed to the joints.
                to_convert = to_convert.Concat(virtual_ext_gn.GetEnumerable());
            }


            /*
             * 1. Generate coloured + constraint meshes from [constant] intermediate graph
             * 2. Produce an internal minimal description of the maps
             * 3. Refine the mesh
             * 4. Produce an exportable map description
             */
            if (!CM2IGLMesher.ResolveConstraints(to_convert.ToArray(), addition_children, out ColouredMesh out_mesh, out var out_map))
            {
                return false;
            }

            if (_meshCancelling)
            {
                return false;
            }

            // Building the mesher marks the active refinement nodes as used, so NodeAffects then
            // reports them as affecting the mesh.
            Examine3Mesher mesher = new Examine3Mesher(CreateRefinementRegionList(), Examine3Proj.MeshSetting);

            if (_meshCancelling)
            {
                return false;
            }

            // Ensure to cast out mesh vertices as Point3D has operator conversion to Vector3D
            var offset = Misc.GetBoundingBoxCentre(out_mesh.Vertices);

            if (_meshCancelling)
            {
                return false;
            }

            // The remesher is stored in _meshConstructionSettings so CancelMeshing can stop it
            // while it runs.
            BoundaryRemesherSettings remeshSettings = new BoundaryRemesherSettings(RemeshSettings.Mode.Full, RemeshSettings.FeaturePreservation.High)
            {
                Remesher = new CM2Interop.CM2RemeshCLI()
                {
                }
            };
            remeshSettings.Remesher.ProgressChanged += UpdateProgressFromRemeshing;
            // Interrupts must be on, or the Stop call made by CancelMeshing would have no effect
            // on a running remesh.
            remeshSettings.Remesher.EnableInterrupt(true);
            remeshSettings.OptimLevel = 10;
            remeshSettings.ShapeQuality = 1.0;

            _meshConstructionSettings = remeshSettings;

            if (_meshCancelling)
            {
                return false;
            }

            if (!mesher.RefineBoundaries(out_mesh, remeshSettings, out var out_refined_mesh, -1.0 * offset))
            {
                return false;
            }

            // A null colour map or an empty result makes Create return null, which is treated as
            // failure.
            ColouredMesh mergedMesh = ColouredMesh.Create(out_refined_mesh.OMTs?.ToArray(), out_refined_mesh.OPts?.ToArray(), out_refined_mesh.Colr2Idx?.InverseMap(0));

            if (mergedMesh is null)
            {
                return false;
            }

            if (_meshCancelling)
            {
                return false;
            }

            // Each refined triangle is traced back through its colour to the UID of the node it
            // came from; the surface mesh needs this lookup.
            if (!out_map.FID2Tri(mergedMesh.Triangles, mergedMesh.Idx2Colr, out var idx_to_gn_uid))
            {
                return false;
            }

            // The offset is added back so vertices are again in model coordinates before joints
            // and the surface mesh use them.
            var verts = offset != null ? mergedMesh.Vertices.Select(pt => { return (pt + offset); }).ToList() : mergedMesh.Vertices.ToList();

            // Update joint surfaces and other surfaces to add/update their meshes
            if (addition_children != null && addition_children.Any())
            {
                var tri_edges = MeshUtility.Edge.EdgeToMTMap(mergedMesh);
                var export_map = out_map.IGN2Mesh;
                var esign2mesh = export_map?.Where(kv => kv.Key?.UID != null && kv.Value != null && out_map.ESNUID.Contains(kv.Key.UID) && kv.Key != virtual_ext_gn).Select(kv => new Tuple<Mesh, string>(kv.Value, kv.Key.UID));
                foreach (JointNode joint_node in addition_children.OfType<JointNode>())
                {
                    joint_node.UpdateGeoemtry(idx_to_gn_uid, tri_edges, verts, esign2mesh);
                }
            }
            if (_meshCancelling)
            {
                return false;
            }

            _surfaceMesh.SetNewMesh(verts, idx_to_gn_uid);

            if (_meshCancelling)
            {
                return false;
            }

            var nonExternalGeometryNodeLeaves = getExternalVolumeLeaves().Where(n => n.CleanEntity is IFace && (n.Role == GEOLOGY_ROLE || n.Role == EXCAVATION_ROLE)).ToList();

            if (_meshCancelling)
            {
                return false;
            }

            Examine3Proj.BackGroundTaskProgress = 100;
            Examine3Proj.BackGroundTaskInformation = "Finalizing mesh...";

            if (_meshCancelling)
            {
                return false;
            }

            //get all the unused faces
            if (GroundSurfaceNode != null)
            {
                // The ground surface is not a volume leaf, so it is added by hand to be skinned
                // from the mesh.
                nonExternalGeometryNodeLeaves.Add(GroundSurfaceNode); //This surface must be skinned
            }
            if (!_surfaceMesh.ConstructMeshToGeometryNodeCollection(nonExternalGeometryNodeLeaves))
            {
                return false;
            }

            if (_meshCancelling)
            {
                return false;
            }

            // The settings are cleared only on success; a failed or cancelled run keeps the old
            // reference, and CancelMeshing then calls Stop on a remesher that has already
            // finished.
            _meshConstructionSettings = null;

            // MeshExists and the change notice are set on the UI thread because bindings and
            // command requery hang on them.
            Application.Current.Dispatcher.Invoke(delegate
            {
                _surfaceMesh.MeshExists = true;
                RaisePropertyChanged("SurfaceMesh");
                CommandManager.InvalidateRequerySuggested();
            });

            return true;
        }
        #endregion
        public int NumJoints
        {
            get
            {
                return Nodes.Count(x => x.Role == CAD3DGraph.JOINTSURFACE_ROLE);
            }
        }
        #endregion
        #endregion

        #region Hack features etc

        public override bool reapplyOperation(OperationNode oldOp, Dictionary<CAD3DNode, CAD3DNode> oldToNewNodeMap)
        {
            return base.reapplyOperation(oldOp, oldToNewNodeMap);
        }

        /// <summary>
        /// Create and add a primitive
        /// </summary>        
        /// <param name="parameters">For prism and field point; otherwise, keep null</param>
        /// <returns></returns>
        public override PrimitiveGeomNode addPrimitive(Entity origEnt, Entity cleanEnt, string name, string role, PropertyData appliedProperty,
            LabelModel label, bool requiresSubEntities, bool initializeLater, PrimitiveParameters parameters = null)
        {
            return base.addPrimitive(origEnt, cleanEnt, name, role, appliedProperty, label, requiresSubEntities, initializeLater,parameters);

        }

        public PrimitiveGeomNode ConvertToPrimitiveGeom(GeometryNode input,  bool initialize_later)
        {
            if(input == null)
            {
                return null;
            }
            return ConvertToPrimitiveGeom(null, input.CleanEntity, input.Name, input.Role, input.AppliedProperties, 
                input.Sub!= null,initialize_later);
        }
        public PrimitiveGeomNode ConvertToPrimitiveGeom(Entity origEnt, Entity cleanEnt, string name, string role, 
            StageDictionary<PropertyData> properties, bool requires_subentities, bool initializeLater)
        {

            // The node gets a new GUID and is not added to Nodes; the caller has to add it.
            PrimitiveGeomNode pgn = new PrimitiveGeomNode(Guid.NewGuid().ToString(), name, origEnt, cleanEnt, this, 
                requires_subentities, initializeLater) { Role = role };          

            if(properties != null)
            {
                foreach (var property in properties)
                {
                    pgn.ApplyProperty(property.Key, property.Value);
                }
            }
            return pgn;
        }

        /// <summary>
        /// Add predivided external piece
        /// </summary>
        /// <returns></returns>
        public PredividedExternalPieceNode addPredividedExternalPiece(Entity origEnt, Entity cleanEnt, string name, string role, PropertyData appliedProperty, bool initializeLater)
        {
            //create the node that will be added

            PredividedExternalPieceNode pepn = null;
            pepn = new PredividedExternalPieceNode(Guid.NewGuid().ToString(), name, origEnt, cleanEnt, this, initializeLater);
            pepn.Role = role;
            pepn.ApplyPropertyForAllStages(appliedProperty);
            NodesWritable.Add(pepn);
            return pepn;
        }

        /// <summary>
        /// Apply a displacement boundary condition and add to the graph
        /// </summary>
        /// <param name="parents">The nodes parent</param>
        /// <param name="subEntities">The sub entities</param>
        /// <param name="appliedProperty">The applied property</param>
        /// <param name="duration">The duration</param>
        /// <returns></returns>
        public DisplacementOperationNode addDisplacement(IList<GeometryNode> parents, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration)
        {
            DisplacementOperationNode node = null;

            //create the boundary condition operation for each and add it as a child
            DisplacementOperationNode displacementOp;
            // The operation is attached to its parents before perform runs, and is detached again
            // if perform fails, so a failed operation leaves the parents as they were.
            displacementOp = new DisplacementOperationNode(Guid.NewGuid().ToString(), "<" + appliedProperty.Name + ">", parents, subEntities,
                appliedProperty, duration, this);

            //attach the node to the parents
            foreach (GeometryNode g in parents)
            {
                g.attachOperation(displacementOp);
            }

            //perform the operation
            if (displacementOp.perform())
            {
                try
                {
                    // Long list operations are started only when the count, including the
                    // operation itself, is large enough.
                    bool should_begin_longop = getShouldBeginLongNodeListOperation(1 + displacementOp.Children.Count);
                    if (should_begin_longop) { beginLongNodeListOperation(); }
                    NodesWritable.Add(displacementOp);
                    foreach (GeometryNode child in displacementOp.Children)
                    {
                        NodesWritable.Add(child);
                    }
                    if (should_begin_longop) { endLongNodeListOperation(); }

                    node = displacementOp;
                }
                catch (Exception)
                {
                    node = null;
                }
            }
            else //undo addParent 
            {
                foreach (GeometryNode g in parents)
                {
                    g.detachOperation(displacementOp);
                }
            }

            return node;
        }
        /// <summary>
        /// Apply a load boundary condition and add to the graph
        /// </summary>
        /// <param name="parents">The nodes parent</param>
        /// <param name="surface">The sub surface entities</param>
        /// <param name="edges">The sub edges entities</param>
        /// <param name="vertices">The sub vertices entities</param>
        /// <param name="loads">The applied loads</param>
        /// <param name="duration">The duration</param>
        /// <returns></returns>
        public Examine3LoadOperationNode addLoad(IList<GeometryNode> parents, IList<EntityPiece> surface, IList<EntityPiece> edges,
            IList<EntityPiece> vertices, Examine3LoadConditions appliedProperty, BoundaryApplicationDuration duration,
            GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null)
        {
            Examine3LoadOperationNode node = null;
            // Surfaces, edges and vertices are merged into one list in that order; null groups are
            // skipped.
            var sub_entities = new List<EntityPiece>(3);
            if (surface != null) { sub_entities.AddRange(surface);}
            if (edges != null) { sub_entities.AddRange(edges); }
            if (vertices != null) { sub_entities.AddRange(vertices); }
            //create the boundary condition operation for each and add it as a child
            Examine3LoadOperationNode loadOp;
            loadOp = new Examine3LoadOperationNode(Guid.NewGuid().ToString(), "<load>", parents, sub_entities,
                appliedProperty, duration,this, imprint_operand, imprint_nodes, params_);

            //attach the node to the parents
            foreach (GeometryNode g in parents)
            {
                g.attachOperation(loadOp);
            }
            //perform the operation
            if (loadOp.perform())
            {
                bool should_begin_longop = getShouldBeginLongNodeListOperation(1 + loadOp.Children.Count);
                if(should_begin_longop) { beginLongNodeListOperation(); }
                NodesWritable.Add(loadOp);
                foreach (GeometryNode child in loadOp.Children)
                {
                    NodesWritable.Add(child);
                }
                if (should_begin_longop) { endLongNodeListOperation(); }

                node = loadOp;
            }
            else //undo addParent 
            {
                foreach (GeometryNode g in parents)
                {
                    g.detachOperation(loadOp);
                }
            }

            return node;
        }
        /// <summary>
        /// Creates a water surface and adds it to the graph
        /// </summary>
        /// <param name="surface">the surface the water surface is built on</param>
        /// <param name="options">varies on the type of water surface, contains all parameters</param>
        /// <param name="isParentDeletable">whether the parent surface can be deleted</param>
        /// <param name="log">a string detailing how the upper bound of head in the water surface was determined</param>
        /// <returns></returns>
        public WaterSurfaceOperationNode addWaterSurface(GeometryNode surface, PropertyData options, bool isParentDeletable, out string log)
        {
            //create the water surface operation and add it as a child
            WaterSurfaceOperationNode waterSurfaceOp = new WaterSurfaceOperationNode(Guid.NewGuid().ToString(), "<water surface>", surface, options, this, isParentDeletable);
            //attach the node to the parents
            surface.attachOperation(waterSurfaceOp);

            //perform the operation
            bool success = waterSurfaceOp.perform();
            if (success)
            {
                bool should_begin_longop = getShouldBeginLongNodeListOperation(1 + waterSurfaceOp.Children.Count);
                if (should_begin_longop) { beginLongNodeListOperation(); }
                NodesWritable.Add(waterSurfaceOp);
                foreach (GeometryNode child in waterSurfaceOp.Children)
                {
                    NodesWritable.Add(child);
                }
                if (should_begin_longop) { endLongNodeListOperation(); }
                log = "";
            }
            else
            {
                log = waterSurfaceOp.Log;
                surface.detachOperation(waterSurfaceOp);
            }
            if (success) { return waterSurfaceOp; }
            else { return null; }
        }

        public FieldPointsSurfaceOperationNode addFieldPointsSurface(GeometryNode surface, string newFieldPointsName, Examine3FieldPointMeshSettings meshSettings, bool refineMeshAroundFieldPoints, out string log)
        {
            //create the field points surface operation and add it as a child
            FieldPointsSurfaceOperationNode fieldPointsSurfaceOp = new FieldPointsSurfaceOperationNode(newFieldPointsName, surface, this, false, meshSettings, refineMeshAroundFieldPoints);

            //attach the node to the parents
            surface.attachOperation(fieldPointsSurfaceOp);

            // Field point and joint operations are added without long list batching whatever their
            // child count.
            if (fieldPointsSurfaceOp.perform())
            {
                NodesWritable.Add(fieldPointsSurfaceOp);
                foreach (GeometryNode child in fieldPointsSurfaceOp.Children)
                {
                    NodesWritable.Add(child);
                }
                log = "";
                return fieldPointsSurfaceOp;
            }
            else
            {
                log = fieldPointsSurfaceOp.Log;
                surface.detachOperation(fieldPointsSurfaceOp);
            }

            return null;
        }

        public JointSurfaceOperationNode addJointSurface(GeometryNode surface, PropertyData jointProperty, string newJointName, bool isParentDeletable, eJointEdgeConditions jointEdgeConditions, out string log)
        {
            //create the joint surface operation and add it as a child
            JointSurfaceOperationNode jointSurfaceOp = new JointSurfaceOperationNode(newJointName, surface, jointProperty, this, isParentDeletable, jointEdgeConditions);

            //attach the node to the parents
            surface.attachOperation(jointSurfaceOp);
            
            if (jointSurfaceOp.perform())
            {
                NodesWritable.Add(jointSurfaceOp);
                foreach (GeometryNode child in jointSurfaceOp.Children)
                {
                    NodesWritable.Add(child);
                }
                log = "";
                return jointSurfaceOp;
            }
            else
            {
                log = jointSurfaceOp.Log;
                surface.detachOperation(jointSurfaceOp);
            }

            return null;
        }

        /// <summary>
        /// Creates an anisotropic surface and adds it to the graph
        /// </summary>
        /// <param name="surface">the surface the anisotropic surface is built on</param>
        /// <param name="options">varies on the anisotropic surface, contains all parameters</param>
        /// <param name="isParentDeletable">whether the parent surface can be deleted</param>
        /// <param name="log">the log of the operation when it fails</param>
        /// <returns></returns>
        public AnisotropicSurfaceOperationNode addAnisotropicSurface(GeometryNode surface, PropertyData options, bool isParentDeletable, out string log)
        {
            //create the anisotropic surface operation and add it as a child
            AnisotropicSurfaceOperationNode anisotropicSurfaceOp = new AnisotropicSurfaceOperationNode(Guid.NewGuid().ToString(), "<anisotropic surface>", surface, options, this, isParentDeletable);
            //attach the node to the parents
            surface.attachOperation(anisotropicSurfaceOp);

            //perform the operation
            bool success = anisotropicSurfaceOp.perform();
            if (success)
            {
                NodesWritable.Add(anisotropicSurfaceOp);
                foreach (GeometryNode child in anisotropicSurfaceOp.Children)
                {
                    NodesWritable.Add(child);
                }
                log = "";
            }
            else
            {
                log = anisotropicSurfaceOp.Log;
                surface.detachOperation(anisotropicSurfaceOp);
            }
            if (success) { return anisotropicSurfaceOp; }
            else { return null; }
        }

        public MeshRefinementNode addMeshRefinementGeometryNode(Entity cleanEnt, string name, MeshRefinementSettings settings)
        {
            MeshRefinementNode node = new MeshRefinementNode(Guid.NewGuid().ToString(), name, cleanEnt, settings, this);

            NodesWritable.Add(node);

            return node;
        }

        public virtual Examine3PlaneQueryNode addPlaneQuery(Plane plane, string name, int resultMaterial, bool initializeLater)
        {
            return addPlaneQuery(plane, name, null, resultMaterial, initializeLater);
        }

        public virtual Examine3PlaneQueryNode addPlaneQuery(Plane plane, string name, LabelModel label, int resultMaterial, bool initializeLater)
        {
            Examine3PlaneQueryNode node = new Examine3PlaneQueryNode(plane, Guid.NewGuid().ToString(), name, label, this, resultMaterial, initializeLater);

            node.IntersectWithBoundingVolume(true);

            NodesWritable.Add(node);

            return node;
        }

        public virtual PolylineQueryNode addTimeLineQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, string name, bool initializeLater)
        {

            int resultMaterial = 0;
            // A single vertex can give only one sample, so vertex sampling with a single sample is
            // forced.
            if (verts.Count == 1)
            {
                sampleGenerationLocation = PolylineQueryNode.SampleType.VERTICES;
                numSamples = 1;
            }
            PolylineQueryNode node = new PolylineQueryNode(Guid.NewGuid().ToString(), name, verts, sampleGenerationLocation, numSamples, null, this, resultMaterial, initializeLater);

            NodesWritable.Add(node);
            // The role is set after the node is added to the graph, so handlers see it under its
            // default role first.
            node.Role = TIME_QUERY_ROLE;

            return node;
        }


        public virtual PolylineQueryNode addLineQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, string name, int resultMaterial, bool initializeLater)
        {
            return addLineQuery(verts, sampleGenerationLocation, numSamples, name, null, resultMaterial, initializeLater);
        }

        public virtual PolylineQueryNode addLineQuery(List<Point3D> verts, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, string name, LabelModel label, int resultMaterial, bool initializeLater)
        {
            // Unlike the time line query, this node is not added to the graph.
            return new PolylineQueryNode(Guid.NewGuid().ToString(), name, verts, sampleGenerationLocation, numSamples, label, this, resultMaterial, initializeLater);
        }

        public virtual PolylineFieldPointNode addPolylineFieldPointNode(List<Point3D> verts, PolylineQueryNode.SampleType sampleType, int numSamples, string name, bool initializeLater)
        {
            if (verts.Count == 1)
            {
                sampleType = PolylineQueryNode.SampleType.VERTICES;
                numSamples = 1;
            }
            string uid = Guid.NewGuid().ToString();
            // The name is made unique and registered under the new UID before the node is built.
            string nodeName = NodeNames.AddOrMakeUniqueName(uid, name);
            
            PolylineFieldPointNode pfpn = new PolylineFieldPointNode(uid, nodeName, verts, sampleType, numSamples, this, initializeLater, FIELD_POINT_ROLE);
            NodesWritable.Add(pfpn);
            return pfpn;
        }
        /// <summary>
        /// Add the point cloud field point node
        /// </summary>
        /// <param name="name"></param>
        /// <param name="points"></param>
        /// <param name="initializeLater"></param>
        /// <returns></returns>
        public virtual FieldPointCloudNode addFieldPointCloudNode(string name, List<Point3D> points, bool initializeLater)
        {
            // An empty or null point list gives no node and adds nothing to the graph.
            if (points == null || !points.Any())
            {
                return null;
            }
            string uid = Guid.NewGuid().ToString();
            string nodeName = NodeNames.AddOrMakeUniqueName(uid, name);

            FieldPointCloudNode fpcn = new FieldPointCloudNode(uid, nodeName, points, this, initializeLater, FIELD_POINT_ROLE);
            NodesWritable.Add(fpcn);
            return fpcn;
        }


        public virtual StressRibbonQueryNode addStressRibbonQuery(List<Point3D> verts, Point3D min, Point3D max, string sgUID, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples,
            FlowLineQueryNode.IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, string name, bool initializeLater)
        {
            return addStressRibbonQuery(verts, sgUID, min, max, sampleGenerationLocation, numSamples, integrationMethod, useCustomStepSize, customStepSize, name, null, initializeLater);
        }

        public virtual StressRibbonQueryNode addStressRibbonQuery(List<Point3D> verts, string sgUID, Point3D min, Point3D max, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples,
            FlowLineQueryNode.IntegrationMethod integrationMethod, bool useCustomStepSize, double customStepSize, string name, LabelModel label, bool initializeLater)
        {
            StressRibbonQueryNode node = new StressRibbonQueryNode(Guid.NewGuid().ToString(), min, max, sgUID, name, verts, sampleGenerationLocation, numSamples,
                integrationMethod, useCustomStepSize, customStepSize, label, this, initializeLater);
            node.generateSampleLocations();
            NodesWritable.Add(node);

            return node;
        }
        public virtual MaterialChangeQueryNode addMaterialChangeQuery(bool isExterior, string name, bool initializeLater)
        {
            return addMaterialChangeQuery(isExterior, name, null, initializeLater);
        }
        /// <summary>
        /// Material change queries are not supported; always returns null.
        /// </summary>
        /// <param name="isExterior">True to apply results in exterior shell (bergstrom number); false to apply results in interior model (hydro power)</param>
        /// <param name="name">The name of node</param>
        /// <param name="label">The label of node</param>
        /// <returns></returns>
        public virtual MaterialChangeQueryNode addMaterialChangeQuery(bool isExterior, string name, LabelModel label, bool initializeLater)
        {
            return null;
        }

        public virtual ModelFacetQueryOperationNode addModelFacetQuery(GeometryNode geometry, int resultMaterial, bool initializeLater)
        {
            return addModelFacetQuery(geometry, null, resultMaterial, initializeLater);
        }

        public virtual ModelFacetQueryOperationNode addModelFacetQuery(GeometryNode geometry, LabelModel label, int resultMaterial, bool initializeLater)
        {
            return null;
        }

        public StressGridFieldPointNode addStressGridNode(StressGridFieldPointNode node)
        {
            NodesWritable.Add(node);
            return node;
        }

        public virtual IsosurfaceNode addIsosurface(ResultsSolidsMetaData solidsResultsMetaData, IsosurfaceData data, bool initializeLater)
        {
            return addIsosurface(solidsResultsMetaData, data, null, initializeLater);
        }

        public virtual IsosurfaceNode addIsosurface(ResultsSolidsMetaData solidsResultsMetaData, IsosurfaceData data, LabelModel label, bool initializeLater)
        {
            string nodeName = IsosurfaceNode.GetNewIsosurfaceNodeName(solidsResultsMetaData.solidDataTypeToName(data.DataType), data.ValueToPlot);            

            IsosurfaceNode node = new IsosurfaceNode(Guid.NewGuid().ToString(), nodeName, label, this, initializeLater, data);
            NodesWritable.Add(node);

            return node;
        }

        public override ExternalLessDivideAllOperationNode addExternalLessDivideAll(IEnumerable<IGraphGeometryNode> inactive_exps = null, IEnumerable<IGraphGeometryNode> inactive_spls = null,
            GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            ExternalLessDivideAllOperationNode op = null;
            // The node is built on the GUI thread when one is available, since its constructor may
            // touch bound state.
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() => { op = new Ex3ExternalLessDivideAllOperationNode(Guid.NewGuid().ToString(), "<divide>", inactive_exps, inactive_spls, Examine3Proj, gpa, bw); }), bw);
            return addGeomProcOperationNode(op, gpa, bw);
        }

        public WaterSurfaceByLocationNode addSurfaceByLocationNode(WaterSurfaceByLocationData data)
        {
            //convert points from the world coordinates to be local relative to the current model
            BoreholeContainer container = new BoreholeContainer();
            // Borehole points come in world coordinates and are moved into model space by the
            // global offset.
            var shifted_data_points = data.points.Select(p => p - GlobalOffset).ToList();

            PropertyData prop = DefaultPropertyData;

            container.BoreholeSettings.InterpolationMode = data.interpolation_method;
            container.BoreholeSettings.SurfaceResolution = data.resolution_method;
            bool set_min_2_max = true;
            SurfaceInterpolation surface_interp = new SurfaceInterpolation(container, set_min_2_max);

            // Interpolation is limited to the external shell's bounding box.
            BoundingBoxOfExternalShell(out Point3D bbox_min, out Point3D bbox_max);
            var p = surface_interp.MainInterpolation_(shifted_data_points, data.is_extrapolate_on, bbox_min, bbox_max);

            string role = WATERSURFACE_ROLE;

            WaterSurfaceByLocationNode node = new WaterSurfaceByLocationNode(Guid.NewGuid().ToString(), data.Name, p, this, false);
            node.Role = role;
            node.ApplyPropertyForAllStages(data);
            NodesWritable.Add(node);

            return node;
        }

        #endregion

        public override UndoableAction DeleteMultipleNodesAction(IReadOnlyList<CAD3DNode> nodes)
        {
            return new DeleteMultipleNodesAction(Examine3Proj, nodes);
        }

        public override bool IsQualifiedForDivide(GeometryNode gn)
        {
            // The ground surface is never divided like ordinary geometry.
            return base.IsQualifiedForDivide(gn) && !(gn is GroundSurfaceNode);
        }

        public PartitionExternalAction Ex3CreatePartitionExternalAction(IEnumerable<IGraphGeometryNode> inactv_exps = null, IEnumerable<IGraphGeometryNode> inactv_spls = null)
        {
            PartitionExternalAction ret = null;
            // Without an external node a virtual one is set first, as a pre action, so
            // partitioning has a domain to work on.
            if (External == null)
            {
                ret = new Ex3PartitionVirtualExternalAction(this, inactv_exps, inactv_spls);
                ret.PreActions.Add(new Examine3SetVirtualExternalAction(Examine3Proj));
            }
            else
            {
                ret = CreatePartitionExternalAction(inactv_exps, inactv_spls);
            }
            return ret;
        }

        public override SetExternalAction CreateSetExternalAction(Project project, GeometryNode newVal, bool removeDivided = true)
        {
            SetExternalAction ret = new Examine3SetExternalAction(project as Examine3Project, this, newVal, removeDivided);
            // The post action is added here so every set external action returned also carries the
            // clearing step.
            addClearExternalPostAction(ret, newVal);
            return ret;
        }
        public MeshQualitySetting MeshQualitySettings { get; set; } = null;
        /// <summary>
        /// Returns a bool to determine if a mesh quality is defined.
        /// </summary>
        public bool DoesMeshQualityExist()
        {
            return MeshQualitySettings != null;
        }
    }
}
