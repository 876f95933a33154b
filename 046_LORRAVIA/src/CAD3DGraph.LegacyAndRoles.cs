/*
 * Holds part of the graph's behaviour: recursive splitting of the external volume, building one
 * closed shell from the external solid and its extension solids, queuing divide and re-triangulate
 * operation nodes, an undoable global-offset update, and detaching boundary-condition nodes from
 * operations. Property-change notifications go to the base class first and are then forwarded to
 * an optional event processor that callers can attach keyed listeners to. Most of the rest is a
 * table of role strings and static predicates that sort a role into categories. Some role strings
 * are fixed literals and others are looked up by key in the shared Roles registry. The part ends
 * with the attached WPF properties that flag nodes as external, divided, external pieces or
 * non-deletable.
 */
using CM2Interop;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;

using EntityOperators;

using MapTools;

using Newtonsoft.Json;

using LORRAVIA;
using LORRAVIA.Bolts;
using LORRAVIA.IO;

using RFCCollections;

using Dallatix;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRAVIA
{
    public abstract partial class CAD3DGraph : PropertyChangedRaiser, IGraphGeometryNodeCollection
    {
        public class LegacyExternalSplitting
        {
            /// <summary>
            /// Walks the separators in list order, one recursion level per separator, so the depth
            /// equals the number of separators. When a separator splits the current node, it is
            /// recorded once in usedCutters and each resulting child is tried against the next
            /// separator. When the split fails, the same node moves on to the next separator.
            /// Example: with [S0, S1], if S0 splits the root into two children, each child is then
            /// tried with S1, and S1 is added to usedCutters only the first time it succeeds.
            /// </summary>
            protected virtual void separateWholeVolume(IStagedProject proj, ExternalSplitNodeLight root, int separatorIndex,
                IList<GeometryNode> separators, IDNodeMap usedCutters)
            {
                // Stops the recursion once every separator has been tried for this branch.
                if (separatorIndex >= separators.Count)
                {
                    return;
                }
                if (addExternalSplit(proj, root, separators[separatorIndex]))
                {
                    // A separator can split several branches, so this check keeps usedCutters free
                    // of duplicate entries.
                    if (!usedCutters.Contains(separators[separatorIndex]))
                    {
                        usedCutters.Add(separators[separatorIndex]);
                    }
                    foreach (ExternalSplitNodeLight child in root.Children)
                    {
                        separateWholeVolume(proj, child, separatorIndex + 1, separators, usedCutters);
                    }
                }
                else
                {
                    separateWholeVolume(proj, root, separatorIndex + 1, separators, usedCutters);
                }
            }

            /// <summary>
            /// Splits the node using the project's stages and returns whether the split happened,
            /// which decides how separateWholeVolume continues.
            /// </summary>
            public bool addExternalSplit(IStagedProject proj, ExternalSplitNodeLight toSplit, GeometryNode splitter)
            {
                return toSplit.split(splitter, proj.Stages);
            }
        }

        public class Legacy
        {
            /// <summary>
            /// Returns null when there is no graph, no external node, no solid for its clean
            /// entity, when the node is not flagged external, or when collecting or merging the
            /// extensions throws. The external node is marked for dynamic loading before its clean
            /// entity is read, so that geometry is requested before ConvertToSolid runs.
            /// </summary>
            public static Solid ExternalShell(CAD3DGraph g)
            {
                var external = g?.External;
                if (external != null)
                    new NodeGeometryDynamicLoadingFreeing.SetIsDynamicallyLoadedAction(g, true, new string[] { external.UID }).Do();
                var shell = Geometer.ConvertToSolid(external?.CleanEntity);
                if (shell is null)
                    return null;
                if (!GetIsExternal(external))
                    return null;

                try
                {
                    // Only extension nodes with at least one child flagged as an external piece
                    // contribute. Their extension nodes are de-duplicated, and a clean entity that
                    // is not a Solid becomes null, which Union then filters out.
                    Solid[] extensions = g?.Nodes?.OfType<ExternalExtensionNode>()
                        .Where(op => op.Children != null && op.Children.Any(node => GetIsExternalPiece(node)))
                        .Select(op => op.Extension)
                        .WhereInstanced()
                        .Distinct()
                        .Select(gn => gn.CleanEntity as Solid)
                        .ToArray();
                    return Union(shell, extensions);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>
            /// Greedily grows the main solid. Each pass unions the current result with remaining
            /// closed solids until one union gives exactly one solid. That solid becomes the new
            /// result and the matching input is removed. If a pass finds no such union, the whole
            /// call returns null. Example: A is main, and B and C are others, where C touches only
            /// B. If C is tried first, A∪C gives two solids and is skipped. B then merges, and on
            /// the next pass C merges with A∪B. A solid that touches nothing makes the result null.
            /// </summary>
            public static Solid Union(Solid main, IList<Solid> others)
            {
                if (main is null || others is null)
                    return null;

                var remaining = new HashSet<Solid>(others.Where(s => s != null && s.IsClosed));
                // An open main solid, or no usable others, returns a regenerated clone, so the
                // caller's main solid is not regenerated in place.
                if (!main.IsClosed || remaining.Count == 0)
                {
                    var copy = main.Clone() as Solid;
                    MeshUtility.EntityRegen(copy, 0d);
                    return copy;
                }

                var result = main;
                while (remaining.Count > 0)
                {
                    Solid merged = null;
                    foreach (var other in remaining)
                    {
                        var union = Solid.Union(result, other, 0d);
                        // A union that breaks into several bodies, or fails, does not count as a
                        // merge. Iteration goes on with the next candidate against the unchanged
                        // result.
                        if (union != null && union.Length == 1)
                        {
                            result = union[0];
                            merged = other;
                            break;
                        }
                    }
                    // No remaining solid merged in this pass, so further passes could not progress
                    // either. This exit prevents an endless loop.
                    if (merged is null)
                        return null;
                    remaining.Remove(merged);
                }
                // The merged solid is regenerated once at the end, not after each union.
                MeshUtility.EntityRegen(result, 0d);
                return result;
            }
        }

        #region DivideAll

        /// <summary>
        /// The node is built inside a closure so that RunOnGUIIfPossible can choose the thread that
        /// constructs it. Op is read after that call returns, so registration depends on the action
        /// having run by then. The node gets a fresh GUID as its id and a fixed display name, and
        /// addGeomProcOperationNode registers it with the same arguments and worker.
        /// </summary>
        public DivideAllOperationNode addFacePreservingDivideAll(IEnumerable<IGraphGeometryNode> inactive_exps = null, IEnumerable<IGraphGeometryNode> inactive_spls = null,
            GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            DivideAllOperationNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() => op = new FacePreservingDivideAllOperationNode(Guid.NewGuid().ToString(), "<constrained divide>", inactive_exps, inactive_spls, this, gpa, bw)), bw);

            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Builds the node the same way as addFacePreservingDivideAll, but creates the
        /// external-less divide node under its own display name.
        /// </summary>
        public virtual ExternalLessDivideAllOperationNode addExternalLessDivideAll(IEnumerable<IGraphGeometryNode> inactive_exps = null, IEnumerable<IGraphGeometryNode> inactive_spls = null,
            GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {
            ExternalLessDivideAllOperationNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() => op = new ExternalLessDivideAllOperationNode(Guid.NewGuid().ToString(), "<divide>", inactive_exps, inactive_spls, this, gpa, bw)), bw);

            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Only the geometry nodes in roi are passed to the re-triangulate node. Construction and
        /// registration follow the same GUI-thread pattern as the divide operations.
        /// </summary>
        public RetriangulateExternalOperationNode addRetriangulate(IEnumerable<GeometryNode> roi, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        {

            RetriangulateExternalOperationNode op = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() => op = new RetriangulateExternalOperationNode(Guid.NewGuid().ToString(), "<re-triangulate>", roi, this, gpa, bw)), bw);

            return addGeomProcOperationNode(op, gpa, bw);
        }

        /// <summary>
        /// Undo entry that recomputes the graph's global offset and marks the External, Mesh and
        /// Results data as affected.
        /// </summary>
        private class ClearExternalPostAction : UndoableAction
        {
            private readonly CAD3DGraph _graph;
            private readonly Vector3D _oldOffset;
            private bool _wasOffsetUpdated;

            public ClearExternalPostAction(CAD3DGraph graph)
                : base("Update internal offset")
            {
                _graph = graph;
                // The offset is captured when the action is constructed, not when Do runs, so Undo
                // restores the value from before this action existed.
                _oldOffset = _graph.GlobalOffset;
                Affects.Add("External", true);
                Affects.Add("Mesh", true);
                Affects.Add("Results", true);
            }

            public override bool Do()
            {
                // The zoom fit is suggested only when the offset actually changed. The flag also
                // tells Undo whether there is anything to restore.
                _wasOffsetUpdated = _graph.updateGlobalOffset();
                if (_wasOffsetUpdated)
                {
                    _graph.suggestZoomFit();
                }
                return true;
            }

            public override bool Undo()
            {
                // If Do left the offset unchanged, Undo does nothing, so it never overwrites an
                // offset set by another action.
                if (_wasOffsetUpdated)
                {
                    _graph.GlobalOffset = _oldOffset;
                    _graph.suggestZoomFit();
                }
                return true;
            }
        }

        /// <summary>
        /// Short-circuits: returns true without mapping when no face-map update is needed.
        /// Otherwise it returns whether mapping faces onto the external pieces succeeded.
        /// </summary>
        public bool UpdateFaceMapsOnExternalPieces()
        {
            return !CAD3DGraphExtension.FaceMapNeedsUpdate(this) || CAD3DGraphExtension.MapFacesOnExternalPieces(this);
        }

        /// <summary>
        /// Used to create split for imported pieces
        /// </summary>
        public bool addExternalPredefinedSplit(ExternalSplitNodeLight toSplit, List<PredividedExternalPieceNode> pieces)
        {
            // Passes the imported pieces straight to the node's own predefined split and returns
            // its success flag.
            return toSplit.predefinedSplit(pieces);
        }

        public bool DetachPropertyApplicatorNodeOnGeomOperation { get; protected set; }

        #endregion DivideAll

        /// <summary>
        /// Override nothing for pure geometry nodes
        /// </summary>
        public virtual UndoableAction ResetLoadImprintProperties(IStagedProject project)
        {
            return null;
        }

        /// <summary>
        /// Gathers, for every operation, the property-applicator children of its parents that
        /// cannot propagate. A node that is not IPropagatable, or whose CanPropagate returns false,
        /// counts as non-propagating. Null operations, parents and child lists are skipped.
        /// </summary>
        public UndoableAction DetachBoundaryConditionsAction(IEnumerable<OperationNode> ops)
        {
            if (ops is null)
                return null;

            var bcs = new List<CAD3DNode>();
            foreach (var op in ops)
            {
                var parents = op?.Parents;
                if (parents is null)
                    continue;

                foreach (var p in parents)
                {
                    var children = p?.Children;
                    if (children is null)
                        continue;
                    bcs.AddRange(from child in children where child is PropertyApplicatorNode && (child as IPropagatable)?.CanPropagate() != true select child);
                }
            }
            // Duplicates from parents shared by several operations are removed, and the operations
            // themselves are excluded so they are never deleted. Returns null when nothing is
            // left, or when ops is null.
            bcs = bcs.Distinct().Except(ops).ToList();
            if (bcs.Count != 0)
                return DeleteMultipleNodesAction(bcs);
            return null;
        }

        /// <summary>
        /// Each overload notifies base-class subscribers first and then forwards equivalent
        /// arguments to the event processor. When _eventProcs is null, only the base notification
        /// happens.
        /// </summary>
        protected override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.RaisePropertyChanged(propertyName);
            _eventProcs?.RaiseEvents(this, getArgs(propertyName));
        }

        protected override void RaisePropertyChanged(string propertyName, object newValue)
        {
            base.RaisePropertyChanged(propertyName, newValue);
            _eventProcs?.RaiseEvents(this, getArgs(propertyName, newValue));
        }

        protected override void RaisePropertyChanged(string propertyName, object oldValue, object newValue, Dictionary<string, object> propertyChangeContext = null)
        {
            base.RaisePropertyChanged(propertyName, oldValue, newValue, propertyChangeContext);
            _eventProcs?.RaiseEvents(this, getArgs(propertyName, oldValue, newValue, propertyChangeContext));
        }

        protected override void RaisePropertyChanged(IEnumerable<Tuple<string, object, object>> properties, Dictionary<string, object> propertyChangeContext = null)
        {
            base.RaisePropertyChanged(properties, propertyChangeContext);
            _eventProcs?.RaiseEvents(this, getArgs(properties, propertyChangeContext));
        }

        /// <summary>
        /// Listeners are stored by key, so RmvListener needs the same key. Both calls do nothing
        /// when no event processor exists.
        /// </summary>
        public void AddListener(string key, Action<object, PropertyChangedExtendedEventArgs> d)
        {
            _eventProcs?.AddListener(key, d);
        }

        public void RmvListener(string key)
        {
            _eventProcs?.RmvListener(key);
        }

        #region Geometry Roles
        /// <summary>
        /// Role getters return fixed display strings compared by value with ==. The few getters
        /// that read from Roles resolve by key at each call.
        /// </summary>
        public static string BOREHOLE_SURFACE_ROLE { get { return "Borehole Surface"; } }
        public static string BOREHOLE_ROLE { get { return "Borehole Role"; } }
        public static string GEOLOGY_ROLE_PREDIVIDED { get { return "GeologyPredivided"; } }
        public static string EXCAVATION_ROLE { get { return "Excavation"; } }
        public static string BOUNDARY_ROLE { get { return "Boundary"; } }
        public static string SUPPORT_TAB_ROLE { get { return "Support"; } }
        public static string DISPLACEMENT_ROLE { get { return "Displacement/Restraint"; } }
        public static string GWBC_ROLE { get { return "Ground Water/BC"; } }
        public static string LINER_BC_ROLE { get { return "Liner/BC"; } }
        public static string DYNAMIC_BC_ROLE { get { return "Dynamic"; } }
        public static string WATER_LOAD_ROLE { get { return "Ponded Water Load"; } }
        public static string PWP_POINT_SET { get { return "PWP Interpolation Dataset"; } }
        public static string LOAD_ROLE { get { return "Load/Force"; } }
        public static string LOAD_SUPPORT_ROLE { get { return "Load Support"; } }
        public static string LINER_ROLE { get { return "Liner"; } }
        public static string BOLT_ROLE { get { return "Bolt"; } }
        public static string SLIDE3D_RESULT_ROLE { get { return "Slide3d Result"; } }
        public static string POINT_CLOUD_SURFACE_DATA_ROLE { get { return "Point Cloud Data"; } }
        public static string PILE_ROLE { get { return "Pile"; } }
        public static string BEAM_ROLE { get { return "Beam"; } }
        public static string WICKDRAIN_ROLE { get { return "Wick Drain"; } }
        public static string SEISMIC_DATA_ROLE = "Seismic Data";

        public static string PWPINTERPOLATION_ROLE { get { return "PWP Interpolation Surface"; } }
        public static string WATERSURFACE_ROLE { get { return "Water Surface"; } }
        public static string WATERTABLE_ROLE { get { return "Water Table"; } }

        public static string SLOPELIMIT_ROLE { get { return "Slope Limit"; } }
        public static string SLOPELIMITAREA_ROLE { get { return "Slope Limit Volume"; } }
        public static string SLOPELIMITENTITY_ROLE { get { return "Slope Limit Arbitrary Volume"; } }
        public static string SLOPELIMITNPSURFACE_ROLE { get { return "Slope Limit Non Projection Surface"; } }
        public static string SLOPELIMITZSURFACE_ROLE { get { return "Slope Limit Z Limited Surface"; } }
        public static string TENSIONCRACK_ROLE { get { return "Tension Crack"; } }
        public static string ANISOTROPICSURFACE_ROLE { get { return "Anisotropic Surface"; } }
        public static string WEAKLAYERSURFACE_ROLE { get { return "Weak Layer Surface"; } }
        public static string MULTIPLANAR_ROLE { get { return "Multi-planar Search Plane"; } }

        public static string PIEZOSURFACE_ROLE { get { return "Piezometric Surface"; } }
        public static string DRAWDOWNSURFACE_ROLE { get { return "Drawdown Surface"; } }

        public static string DISCHARGE_ROLE { get { return "Discharge Section"; } }

        public static string PROBLEM_ROLE { get { return "Problem"; } }

        public static string TIME_QUERY_ROLE { get { return "Time Query"; } }
        public static string QUERY_ROLE { get { return "Query"; } }

        public static string TUNNELSEQUENCE_ROLE { get { return "Tunnel Sequence"; } }

        public static string PREVIEW_ROLE { get { return "Preview"; } }
        public static string PREVIEW_ROLE_SELECTABLE { get { return "Preview Selectable"; } }

        public static string INVALID_GEOM_ROLE { get { return "Invalid Geometry"; } }
        public static string CLEANED_GEOM_ROLE { get { return "Clean Geometry"; } }

        public static string SSR_AREA_ROLE { get { return "SSR Area"; } }
        public static string SSR_EXCLUDE_AREA_ROLE { get { return "SSR Exclude Area"; } }

        public static string CONSTRUCTION_ROLE { get { return "Construction"; } }
        public static string ANNOTATION_ROLE { get { return "Annotation"; } }

        /// <summary>
        /// Reads from the shared Roles registry declared below, so its value depends on what that
        /// registry holds under this key.
        /// </summary>
        public static string NURB_CONTROL_POINT_GRID_ROLE { get { return Roles.Get("NURB_CP_GRID_ROLE"); } }

        public static GeometryNodeRoles Roles = new GeometryNodeRoles();

        public static string SURFACE_ROLE { get { return Roles.Get("SURFACES_ROLE"); } }
        public static string COMPUTE_TAB { get { return Roles.Get("COMPUTE"); } }
        public static string RESULT_ROLE { get { return Roles.Get("RESULT_ROLE"); } }
        public static string PRELIMINARY_RESULT_ROLE { get { return Roles.Get("PRELIMINARY_RESULT_ROLE"); } }

        public static string WATER_GROUP_NAME { get { return "Water"; } }
        public static string SURFACE_GROUP_NAME { get { return "Surfaces"; } }

        // meshing
        public static string GRID_SEARCH_ROLE { get { return Roles.Get("GRID_SEARCH_ROLE"); } }

        public static string MESH_ROLE { get { return "MESH_ROLE"; } }
        public static string MESH_QUALITY_ROLE { get { return "MESH_QUALITY_ROLE"; } }
        public static string MESH_QUERY_ROLE { get { return "MESH_QUERY_ROLE"; } }
        public static string MESH_REFINE_ROLE { get { return "MESH_REFINE_ROLE"; } }

        //operation
        public static string OPERATION_ROLE { get { return "Operation"; } }

        // other roles
        public static string SECTION_ROLE { get { return "Section Role"; } }
        public static string JOINTSURFACE_ROLE { get { return "Joint Surface"; } }
        public static string VISUALIZATION_ROLE { get { return "Visualization Role"; } }
        public static string DISCARDED_ROLE { get { return "Discarded Role"; } }
        public static string DISCRETE_FUNCTION_POINT_SET { get { return "Discrete Function Point Set"; } }
        public static string BLOCK_MODEL { get { return "Block Model"; } }

        public static string GEOSYNTHETIC_ROLE { get { return "Geosynthetic Role"; } }

        /// <summary>
        /// Any role outside the four geometry roles becomes GEOLOGY_ROLE. Example: "Bolt" becomes
        /// GEOLOGY_ROLE, while "Construction" is returned unchanged.
        /// </summary>
        public string ConvertToGeometryRole(string role)
        {
            if (!IsGeometryRole(role)) return GEOLOGY_ROLE;
            return role;
        }

        public static bool IsGeometryRole(String role)
        {
            return role == GEOLOGY_ROLE || role == GEOLOGY_ROLE_PREDIVIDED || role == EXCAVATION_ROLE || role == CONSTRUCTION_ROLE;
        }

        /// <summary>
        /// Same set as IsGeometryRole without CONSTRUCTION_ROLE, so construction geometry counts as
        /// geometry but not as active geometry.
        /// </summary>
        public static bool IsActiveGeometryRole(String role)
        {
            return role == GEOLOGY_ROLE || role == GEOLOGY_ROLE_PREDIVIDED || role == EXCAVATION_ROLE;
        }

        /// <summary>
        /// Combines the support, groundwater, load, dynamic and restraint categories with the plain
        /// boundary role, the five slope-limit roles and the weak-layer surface.
        /// </summary>
        public static bool IsBoundaryRole(string role)
        {
            return role == BOUNDARY_ROLE || IsSupportRole(role) || IsGroundwaterRole(role) || IsLoadRole(role) || IsDynamicBC(role) || IsRestraintRole(role)
                || role == SLOPELIMIT_ROLE || role == SLOPELIMITAREA_ROLE || role == SLOPELIMITENTITY_ROLE || role == SLOPELIMITZSURFACE_ROLE || role == SLOPELIMITNPSURFACE_ROLE || role == WEAKLAYERSURFACE_ROLE;
        }

        /// <summary>
        /// Reads node.Role directly, so a null node throws. Imported bolt geometry is excluded even
        /// when its role is a boundary role.
        /// </summary>
        public static bool IsBoundaryApplicationGeometryNode(GeometryNode node)
        {
            return IsBoundaryRole(node.Role) && !(node is ImportedBoltGeometryNode);
        }

        public static bool IsDynamicBC(string role)
        {
            return role == DYNAMIC_BC_ROLE;
        }

        public static bool IsSupportRole(string role)
        {
            return role == SUPPORT_TAB_ROLE || role == LINER_ROLE || role == LINER_BC_ROLE || role == BOLT_ROLE || role == PILE_ROLE || role == BEAM_ROLE;
        }

        public static bool IsGroundwaterRole(string role)
        {
            return role == GWBC_ROLE || role == WATERSURFACE_ROLE || role == DISCHARGE_ROLE || role == PWPINTERPOLATION_ROLE || role == WATERSURFACE_ROLE || role == WATERTABLE_ROLE ||
                   role == PIEZOSURFACE_ROLE || role == DRAWDOWNSURFACE_ROLE || role == PWP_POINT_SET || role == WATER_LOAD_ROLE || role == WICKDRAIN_ROLE;
        }

        /// <summary>
        /// Groundwater roles other than GWBC_ROLE and WATER_LOAD_ROLE. Example: "Water Table" gives
        /// true and "Ponded Water Load" gives false.
        /// </summary>
        public static bool IsWaterSurfaceRole(string role)
        {
            return IsGroundwaterRole(role) && role != GWBC_ROLE && role != WATER_LOAD_ROLE;
        }

        public static bool IsDynamicRole(string role)
        {
            return role == DYNAMIC_BC_ROLE;
        }

        /// <summary>
        /// Three of these comparisons go through the Roles registry, so the result depends on its
        /// contents for those keys.
        /// </summary>
        public static bool IsSurfacesRole(string role)
        {
            return role == NURB_CONTROL_POINT_GRID_ROLE || role == SURFACE_ROLE || IsSlopeLimitRole(role) || role == GRID_SEARCH_ROLE || role == TENSIONCRACK_ROLE;
        }

        public static bool IsLoadRole(string role)
        {
            return role == LOAD_ROLE || role == LOAD_SUPPORT_ROLE || role == WATER_LOAD_ROLE;
        }

        public static bool IsRestraintRole(string role)
        {
            return role == DISPLACEMENT_ROLE;
        }

        /// <summary>
        /// Accepts the four MESH_* constants and also the literal names "Mesh", "Mesh Quality" and
        /// "Mesh Refinement".
        /// </summary>
        public static bool IsMeshRole(string role)
        {
            return role == MESH_ROLE || role == MESH_QUALITY_ROLE || role == MESH_QUERY_ROLE || role == MESH_REFINE_ROLE || role == "Mesh" || role == "Mesh Quality" || role == "Mesh Refinement";
        }

        public static bool IsQueryRole(string role)
        {
            return role == QUERY_ROLE || role == TIME_QUERY_ROLE;
        }

        public static bool IsGeologyRole(string role)
        {
            return role == GEOLOGY_ROLE || role == BOREHOLE_ROLE || role == TENSIONCRACK_ROLE;
        }

        public static bool IsExcavationRole(string role)
        {
            // This and the following Equals-based checks call a method on role, so a null role
            // throws NullReferenceException. The ==-based checks above return false for null
            // instead.
            return role.Equals(EXCAVATION_ROLE);
        }

        public static bool IsConstructionRole(string role)
        {
            return role.Equals(CONSTRUCTION_ROLE);
        }

        public static bool IsPreviewRole(string role)
        {
            return role.Equals(PREVIEW_ROLE) || role.Equals(PREVIEW_ROLE_SELECTABLE);
        }

        public static bool IsResultsRole(string role)
        {
            return role.Equals(QUERY_ROLE) || role.Equals(RESULT_ROLE) || role.Equals(SLIDE3D_RESULT_ROLE);
        }

        public static bool IsImportedDataRole(string role)
        {
            return role.Equals(POINT_CLOUD_SURFACE_DATA_ROLE);
        }

        public static bool IsSSRRole(String role)
        {
            return role == SSR_AREA_ROLE;
        }

        public static bool IsSSRExcludeRole(String role)
        {
            return role == SSR_EXCLUDE_AREA_ROLE;
        }

        /// <summary>
        /// Special types should be careful of combining roles of this type
        /// such as excavation in the design view
        /// ground water adding to supports/ support/gwf etc
        /// </summary>
        public static bool RoleTypesAreTheSame(String a, String b)
        {
            // True when both roles fall into at least one shared category. A role in two
            // categories matches either: "Ponded Water Load" pairs with "Load/Force" through load
            // and with "Water Table" through groundwater. Roles in no listed category never match,
            // not even themselves. Example: "Boundary" with "Boundary" returns false.
            return (IsSupportRole(a) && IsSupportRole(b))
                || (IsGroundwaterRole(a) && IsGroundwaterRole(b))
                || (IsDynamicRole(a) && IsDynamicRole(b))
                || (IsSurfacesRole(a) && IsSurfacesRole(b))
                || (IsLoadRole(a) && IsLoadRole(b))
                || (IsRestraintRole(a) && IsRestraintRole(b))
                || (IsGeologyRole(a) && IsGeologyRole(b))
                || (IsExcavationRole(a) && IsExcavationRole(b))
                || (IsConstructionRole(a) && IsConstructionRole(b))
                || (IsPreviewRole(a) && IsPreviewRole(b))
                || (IsResultsRole(a) && IsResultsRole(b))
                || (IsMeshRole(a) && IsMeshRole(b));
        }

        public static bool IsSlopeLimitRole(string role)
        {
            return role == SLOPELIMIT_ROLE
                || role == SLOPELIMITAREA_ROLE
                || role == SLOPELIMITENTITY_ROLE
                || role == SLOPELIMITNPSURFACE_ROLE
                || role == SLOPELIMITZSURFACE_ROLE;
        }

        #endregion Geometry Roles

        /// <summary>
        /// A null node gives false. Otherwise the answer depends only on the node's role, through
        /// RoleAffects.
        /// </summary>
        public virtual bool NodeAffects(CAD3DNode geomNode, String property)
        {
            if (geomNode is null)
                return false;
            return RoleAffects(geomNode.Role, property);
        }

        /// <summary>
        /// The base graph reports that no role affects any property. Subclasses override it to link
        /// roles to properties.
        /// </summary>
        public virtual bool RoleAffects(string role, string property)
        {
            return false;
        }

        /// <summary>
        /// Looks up the node's exact runtime type, so a registered base type is not used for
        /// subclasses. The keys are sorted in a SortedList, so the returned names follow key order,
        /// and a key listed twice makes SortedList.Add throw. An unregistered type gets only the
        /// Construction role.
        /// </summary>
        public virtual List<string> GetApplicableRoles(CAD3DNode node)
        {
            var type = node.GetType();
            if (Roles.RolesByType.ContainsKey(type))
            {
                var roles = new SortedList<String, String>();
                Roles.RolesByType[type].ForEach((k) =>
                {
                    roles.Add(k, Roles.Roles[k]);
                });
                return roles.Values.ToList();
            }
            return new List<String>() { CONSTRUCTION_ROLE };
        }

        /// <summary>
        /// The base graph ignores the view tab and always starts new geometry as geology.
        /// </summary>
        public virtual string GetInitialGeometryRole(string cur_view_tab = null)
        {
            return CAD3DGraph.GEOLOGY_ROLE;
        }

        /// <summary>
        /// Custom properties show only when exactly one node is selected. A null or empty list, or
        /// two or more nodes, gives false.
        /// </summary>
        public virtual bool GetShouldShowCustomProperties(IList<CAD3DNode> list)
        {
            return list != null && list.Count == 1;
        }

        /// <summary>
        /// Attached properties registered with CAD3DGraph as owner. Each one carries its own change
        /// callback, which runs when its value changes on a dependency object.
        /// </summary>
        public static readonly DependencyProperty IsNonDeletablePieceProperty =
            DependencyProperty.RegisterAttached("IsNonDeletablePiece", typeof(bool), typeof(CAD3DGraph), new PropertyMetadata(OnIsNoneDeletablePieceChanged));

        public static readonly DependencyProperty NonDeletableMessageProperty =
            DependencyProperty.RegisterAttached("NonDeletableMessage", typeof(string), typeof(CAD3DGraph), new PropertyMetadata(OnNonDeletableMessageChanged));

        public static readonly DependencyProperty IsExternalProperty =
            DependencyProperty.RegisterAttached("IsExternal", typeof(bool), typeof(CAD3DGraph), new PropertyMetadata(OnIsExternalChanged));
        public static readonly DependencyProperty IsExternalDividedProperty =
            DependencyProperty.RegisterAttached("IsExternalDivided", typeof(bool), typeof(CAD3DGraph), new PropertyMetadata(OnIsExternalDividedChanged));
        public static readonly DependencyProperty IsExternalPieceProperty =
            DependencyProperty.RegisterAttached("IsExternalPiece", typeof(bool), typeof(CAD3DGraph), new PropertyMetadata(OnIsExternalPieceChanged));

        public enum ConstructType { Shell, Merged };
    }
}
