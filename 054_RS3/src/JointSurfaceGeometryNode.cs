/*
 * Joint surface whose mesh can be rebuilt after remeshing and split into jointed parts, grouped by
 * the stage at which each part stops acting. CreateUpdate turns a new surface mesh into a fresh
 * node that keeps the interface data, install and removal stages, and stage grouping.
 * GetJointedParts walks this surface's faces in a tetrahedral mesh and keeps face node sets shared
 * by exactly two elements. For each one it works out when adjacent excavation removes it, then
 * bundles the faces into one part per removal stage.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Color = System.Windows.Media.Color;

namespace RS3
{
    public class JointSurfaceGeometryNode : PersistentJointSurfaceGeometryNode, IStrictlyJointable
    {

        /// <summary>
        /// Role-only form, with no parent, interface data or stages.
        /// </summary>
        public JointSurfaceGeometryNode(string uid, string name, string role,
            Entity orig, Entity surface,
            CAD3DGraph graph, bool initializeLater = true) :
            this(uid, name, role, orig, surface, null,
                 null, null, null,
                 graph, true, initializeLater)
        { }


        /// <summary>
        /// Parent-only form, with no role, interface data or stages.
        /// </summary>
        public JointSurfaceGeometryNode(string uid, string name,
            Entity orig, Entity surface,
            OperationNode parent, CAD3DGraph graph, bool initializeLater = true) :
            this(uid, name, null, orig, surface, parent,
                null, null, null,
                graph, true, initializeLater)
        { }

        public JointSurfaceGeometryNode(string uid, string name, string role,
            Entity orig, Entity surface,
            InterfaceData interfaceProperty, Stage instage, Stage rmvstage,
            CAD3DGraph graph, bool initializeLater = true, UserDefinedEdges udes = null)
            : this(uid, name, role, orig, surface, null, interfaceProperty, instage, rmvstage, graph, true, initializeLater, udes) { }

        /// <summary>
        /// Every public form passes true for require_subentities.
        /// </summary>
        protected JointSurfaceGeometryNode(string uid, string name, string role,
                            Entity orig, Entity surface,
                            OperationNode parent, InterfaceData interfaceProperty, Stage instage, Stage rmvstage,
                            CAD3DGraph graph, bool require_subentities, bool initializeLater = true, UserDefinedEdges udes = null)
            : base(uid, name, role, orig, surface, parent, interfaceProperty, instage, rmvstage, graph, require_subentities, initializeLater, udes)
        {
            FileLabel = "JointSurfaceGeometryNode";
        }

        public override IPersistentSurface CreateUpdate(MeshWithUserDefinedEdges m, IPersistentSurface prev)
        {
            // Returns null unless the previous surface is a persistent joint surface and the mesh
            // has both triangles and vertices.
            if (!(prev is PersistentJointSurfaceGeometryNode) || m?.Triangles == null || !m.Triangles.Any() ||
                m.Vertices == null || !m.Vertices.Any())
                return null;
            // Orients the incoming triangles in place before they are wrapped in the new Mesh.
            EntityOperators.MeshUtility.OrientTriangles(m.Triangles, 0);
            var jointEdgs = new UserDefinedEdges() { PatchEdges = m.Edges };
            // The update gets a new GUID, keeps this node's name but takes the previous node's
            // role, and passes initializeLater as false.
            JointSurfaceGeometryNode update = new JointSurfaceGeometryNode(Guid.NewGuid().ToString(), Name, prev.Role,
                null, new Mesh(m.Vertices, m.Triangles), InterfaceProperty, JointInstallStage, JointRemovalStage, GeomGraph, false, jointEdgs);
            if (NodeGrouping != null)
            {
                // Stage grouping is copied in stage order.
                foreach (var kvp in NodeGrouping.OrderedStageValues())
                    update.UpdateNodeGrouping(kvp.Key, kvp.Value);
            }
            return update;
        }

        public bool GetJointedParts(IMesher3D m3d, IStagedProject proj, EntityOperators.Map.KeyedHashset<string, Tuple<Stage, Stage>> uid2excavated,
            out List<JointablePart> parts)
        {
            // Works out when a joint face stops acting. Starting from uninstall, each adjacent
            // element in excavated geometry can pull the removal earlier. If install falls inside
            // an excavation interval [start, end), removal becomes install. If an excavation
            // starts between install and uninstall and before the current removal, removal becomes
            // that start. For example, install S1, uninstall S5 and a neighbour excavated from S3
            // to S6 give S3. Returns false when inputs are missing or the face has no
            // adjacent-element entry.
            bool vm(List<int> nids, Stage install, Stage uninstall, out Stage removal)
            {
                removal = RS3Stage.AFTER_LAST;
                if (nids == null || install == null || uninstall == null ||
                !m3d.FaceNodeIDs_To_AdjElementIDs.TryGetValue(nids, out var jointAdjIds))
                    return false;

                removal = uninstall;
                foreach (var eid in jointAdjIds)
                {
                    string geomUid = m3d.GetGeometryNodeUID(eid);
                    if (!string.IsNullOrEmpty(geomUid) && uid2excavated.TryGetValue(geomUid, out var stages))
                    {
                        foreach (var stagePair in stages)
                        {
                            //Leaving this chain of comparisons here may be useful in the case that
                            //a geometry is excavated in multiple stages.
                            if (proj.lessThanOrEqual(stagePair.Item1, install) &&
                                proj.lessThan(install, stagePair.Item2))
                            {
                                removal = install;
                                break;
                            }
                            if (proj.lessThanOrEqual(install, stagePair.Item1) &&
                                proj.lessThanOrEqual(stagePair.Item1, uninstall) &&
                                proj.lessThan(stagePair.Item1, removal))
                            {
                                removal = stagePair.Item1;
                                break;
                            }
                        }
                    } //else could've hit the mesh edge or hit something unexcavated
                }
                return removal != null;
            }

            parts = null;
            // Only a tetrahedral mesher with a non-null excavation map is handled; any other case
            // returns false with null parts.
            if (!(m3d is TetrahedralMesher) || uid2excavated == null)
                return false;
            if (m3d?.FaceID_To_FaceNodeIDs == null || m3d.FaceNodeIDs_To_AdjElementIDs == null ||
                m3d.ElementID_To_GeometryUID == null || proj == null || !HasJoint)
                return false;
            // Without Sub's face map there are no faces to walk.
            if (Sub?.MTtoFace?.ReverseKeys == null)
                return false;

            var node2elems = m3d.FaceNodeIDs_To_AdjElementIDs;
            var k2n = new Dictionary<int, Vector3D>();
            var k2sl = new Dictionary<Stage, EntityOperators.Map.KeyedList<int, List<int>>>();

            // Faces lacking a normal or mesh face nodes are skipped; each normal kept here is
            // reused when the parts are built below.
            foreach (var oldface in Sub?.MTtoFace?.ReverseKeys)
            {
                var jeid = ComposeFaceID(oldface);
                Vector3D n = Sub.GetFaceNormal(oldface);
                if (n == null || !m3d.FaceID_To_FaceNodeIDs.TryGetValue(jeid, out var faceNodes))
                    continue;
                k2n.Add(oldface, n);
                foreach (var faceNodesKry in faceNodes)
                {
                    // A face node set is kept only when it is shared by exactly two elements, its
                    // removal stage is found, and that stage comes after install. A joint removed
                    // at install, as when it is installed inside an excavation, therefore gives no
                    // part.
                    if (!node2elems.TryGetValue(faceNodesKry, out var adjElems) ||
                        adjElems.Count != 2 ||
                        !vm(faceNodesKry, JointInstallStage, JointRemovalStage, out var removal) ||
                        proj.lessThanOrEqual(removal, JointInstallStage))
                        continue;
                    // Faces are grouped by removal stage, with one keyed list of face to node sets
                    // per stage.
                    if (!k2sl.TryGetValue(removal, out var kl))
                    {
                        kl = new EntityOperators.Map.KeyedList<int, List<int>>();
                        k2sl.Add(removal, kl);
                    }
                    kl.Add(oldface, faceNodesKry);
                }
            }
            parts = new List<JointablePart>();
            // One part per removal stage; each tuple holds this UID, the face, its node sets and
            // its normal.
            foreach (var kvp in k2sl)
            {
                var g = new List<Tuple<string, int, List<List<int>>, Vector3D>>();
                foreach (var kryval in kvp.Value)
                {
                    var n = k2n[kryval.Key];
                    g.Add(new Tuple<string, int, List<List<int>>, Vector3D>(UID, kryval.Key, kryval.Value, n));
                }
                parts.Add(new JointablePart()
                {
                    UID = UID,
                    InstallStage = JointInstallStage,
                    RemovalStage = kvp.Key,
                    FaceGeometry = g
                });
            }
            // Returns false when no face qualified, although parts is then an empty list rather
            // than null.
            return parts.Any();
        }

        /// <summary>
        /// True when the joint's geometry is a surface mesh with faces, the form joint elements
        /// are generated on.
        /// </summary>
        public bool Has2DRepresentation()
        {
            return CleanEntity is Mesh mesh && mesh.Triangles != null && mesh.Triangles.Any();
        }

        /// <summary>
        /// Key used to look up mesh faces; this form pairs the node's own UID with the face, and
        /// subclasses may override it.
        /// </summary>
        protected virtual (string uid, int face) ComposeFaceID(int face)
        {
            return (UID, face);
        }
        #region IJointable Implementation
        /// <summary>
        /// These explicit interface members forward to the inherited implementations.
        /// </summary>
        bool IJointable.HasJoint { get { return HasJoint; } }

        IEnumerable<LORRAVIA.InterfaceData> IJointable.GetInterfaceData()
        {
            return GetInterfaceData();
        }
        #endregion
    }
}
