/*
 * Gathers the mesh and graph data that solid joint processing works from, and looks up joint nodes
 * and their joint IDs. SolidJointerBase keeps the mesher and the CAD graph. It turns linear
 * boundary-condition edges of a given type into sets of mesh node IDs, selects jointable geometry
 * leaves, gathers jointed parts and collects their face triangles into one set.
 * SolidJointerExtension reads a SolidJointer's active and inactive node-ID sets together with its
 * node-ID-to-joint-node map. From these it returns a node's joint nodes, or the local or global
 * joint ID of the node attached to a given tetrahedron or part UID.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using EntityOperators;
using static EntityOperators.MeshUtility;
using Dallatix;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public abstract class SolidJointerBase
    {
        protected SolidJointerBase(IMesher3D m, CAD3DGraph g)
        {
            this.Mesher = m;
            this.Graph = g;
        }

        /// <summary>
        /// Node IDs on edges typed ClosedEdge; OpenNodes uses the edges whose type is None.
        /// </summary>
        public HashSet<int> ClosedNodes => edgesToNodes(getEdgeCondition(LinerBCType.ClosedEdge));

        public HashSet<int> OpenNodes => edgesToNodes(getEdgeCondition(LinerBCType.None));

        /// <summary>
        /// Unions every node ID on every edge the mesher reports for the given geometry, skipping
        /// geometry for which GetEdgesOn fails. A null mesher or a null list yields null rather
        /// than an empty set.
        /// </summary>
        protected HashSet<int> edgesToNodes(IEnumerable<LinerBCGeometryNode> cgns)
        {
            if (this.Mesher == null || cgns == null) { return null; }

            var rt = new HashSet<int>();
            foreach (var cgn in cgns)
            {
                if (this.Mesher.GetEdgesOn(cgn, out var nids_list))
                {
                    foreach (var nids in nids_list)
                    {
                        foreach (var nid in nids)
                        {
                            rt.Add(nid);
                        }
                    }
                }
            }
            return rt;
        }

        protected IEnumerable<LinerBCGeometryNode> getEdgeCondition(LinerBCType type)
            => this.Graph?.getModelLeaves()?.OfType<LinerBCGeometryNode>()?.Where(c => c.Type() is var t && t == type && t != null);
        
        /// <summary>
        /// Takes jointable leaves that have a joint from both the model and the external geometry,
        /// then drops divide surfaces that are not external pieces and anything with the
        /// construction role. Distinct removes leaves that appear in both sources.
        /// </summary>
        public static List<GeometryNode> JointGeometryNodes(CAD3DGraph g)
        {
            if (g == null) { return null; }

            IEnumerable<GeometryNode> model_leaves = g.getModelLeaves()?.OfType<GeometryNode>()?.Where(gn => ((gn is IJointable) && ((gn as IJointable).HasJoint)));

            IEnumerable<GeometryNode> others = g.getExternalGeometryLeaves()?.Where(gn => ((gn is IJointable) && ((gn as IJointable).HasJoint)));

            IEnumerable<GeometryNode> global_joint_nodes = Enumerable.Empty<GeometryNode>();

            if (model_leaves != null)
            {
                global_joint_nodes = global_joint_nodes.Concat(model_leaves);
            }

            if (others != null)
            {
                global_joint_nodes = global_joint_nodes.Concat(others);
            }

            var sss = global_joint_nodes.Where(gn => ((gn is ISurfaceForDivide) && (!(CAD3DGraph.GetIsExternalPiece(gn)))));
            var cons = global_joint_nodes.Where(gn => CAD3DGraph.CONSTRUCTION_ROLE.Equals(gn.Role));

            return global_joint_nodes.Except(sss).Except(cons).Distinct().ToList();
        }
        /// <summary>
        /// uid2excavated is computed once and shared by every per-jointable call. A null jointable,
        /// or one whose GetJointedParts reports failure, yields null before WhereInstanced is
        /// applied and the lists are flattened. Returns false when ijs is null.
        /// </summary>
        public static bool GetJointedParts(IEnumerable<IJointable> ijs, IMesher3D m, IStagedProject p, CAD3DGraph g, out IEnumerable<JointablePart> parts)
        {
            var uid2excavated = g.UID2Excavated(p);
            parts = ijs?.Select((IJointable ij) =>
            {
                return ((ij == null) || (ij.GetJointedParts(m, p, uid2excavated, out var rt) is var exception && (!exception))) ? null : rt;
            })?.WhereInstanced()?.SelectMany(ps => ps);
            return parts != null;
        }

        /// <summary>
        /// Treats the keyed list as a dictionary from UID to parts and adds each triangle from each
        /// face entry's Item3, passed through Tri.Ordered, to a set, so equal triples are kept
        /// once. Returns true whenever uid2parts is not null.
        /// </summary>
        public static bool GetTris(EntityOperators.Map.KeyedList<string, JointablePart> uid2parts, out HashSet<(int, int, int)> tris)
        {
            tris = null;
            if (uid2parts == null) { return false; }
            var validity = true;
            tris = new();
            foreach (var kvp in uid2parts as Dictionary<string, List<JointablePart>>)
            {
                foreach (JointablePart ip in kvp.Value)
                {
                    foreach (var t in ip.FaceGeometry)
                    {
                        foreach (var ts in t.Item3)
                        {
                            var tc = Tri.Ordered(ts[0], ts[1], ts[2]);
                            validity &= (!tc.IsInvalid()) && (tris.Add(tc));
                        }
                    }
                }
            }
            return tris != null;
        }

        public IMesher3D Mesher { get; protected set; }

        public CAD3DGraph Graph { get; protected set; }

        public IStagedProject Proj => this.Graph?.StagedProject;
    }

    public static class SolidJointerExtension
    {
        /// <summary>
        /// Checks each joint node of active node nid for a tetrahedron whose TetID2UIDs entry
        /// contains uid. The break exits only the inner loop, so when several nodes match, the last
        /// one's LocalJID wins. A match whose LocalJID is still -1 returns false.
        /// </summary>
        public static bool GetActiveLocalJID(this SolidJointer sj, int nid, string uid, out int jid)
        {
            jid = -1;
            if (((sj?.TetID2UIDs == null) || (uid == null)) || (sj.GetActiveJointNodes(nid, out var sjns) is var e && (!e)))
            {
                return false;
            }
            foreach (var sjn in sjns.Where(sjn => sjn?.TetIDs != null))
            {
                foreach (var tid in sjn.TetIDs)
                {
                    if ((sj.TetID2UIDs.TryGetValue(tid, out var uids)) && (uids.Contains(uid)))
                    {
                        jid = sjn.LocalJID;
                        break;
                    }
                }
            }
            return jid != -1;
        }
        /// <summary>
        /// Returns the GlobalJID of the first joint node of active node nid that contains tetid.
        /// That returns true even if the ID is still -1; no match returns false.
        /// </summary>
        public static bool GetActiveGlobalJID(this SolidJointer sj, int nid, int tetid, out int jid)
        {
            jid = -1;
            if (((sj.GetActiveJointNodes(nid, out var sjns) is var e && (!e))))
            {
                return false;
            }
            foreach (var sjn in sjns.Where(sjn => sjn?.TetIDs != null))
            {
                if (sjn.TetIDs.Contains(tetid))
                {
                    jid = sjn.GlobalJID;
                    return true;
                }
            }
            return jid != -1;
        }
        /// <summary>
        /// Same lookup as GetActiveGlobalJID, but yields the node's LocalJID.
        /// </summary>
        public static bool GetActiveLocalJID(this SolidJointer sj, int nid, int tetid, out int jid)
        {
            jid = -1;
            if (((sj.GetActiveJointNodes(nid, out var sjns) is var e && (!e))))
            {
                return false;
            }
            foreach (var sjn in sjns.Where(sjn => sjn?.TetIDs != null))
            {
                if (sjn.TetIDs.Contains(tetid))
                {
                    jid = sjn.LocalJID;
                    return true;
                }
            }
            return jid != -1;
        }
        /// <summary>
        /// True only when nid is in ActiveJointNodes and also has an entry in NID2SolidJointNodes.
        /// </summary>
        public static bool GetActiveJointNodes(this SolidJointer sj, int nid, out List<SolidJointNode> sjns)
        {
            sjns = null;
            return ((sj?.ActiveJointNodes != null) && (sj.NID2SolidJointNodes != null)) ? ((sj.ActiveJointNodes.Contains(nid)) && (sj.NID2SolidJointNodes.TryGetValue(nid, out sjns))) : false;
        }

        /// <summary>
        /// The assigned query is never null, so this returns true whenever both collections exist,
        /// even if the result is empty. The query is deferred and reads both collections when
        /// enumerated.
        /// </summary>
        public static bool GetActiveJointNodes(this SolidJointer sj, out IEnumerable<SolidJointNode> sjns)
        {
            sjns = null;
            return ((sj?.NID2SolidJointNodes != null) && (sj.ActiveJointNodes != null)) ? ((sjns = sj.ActiveJointNodes.Where(nid => sj.NID2SolidJointNodes.ContainsKey(nid)).SelectMany(nid => sj.NID2SolidJointNodes[nid])) != null) : false;
        }

        /// <summary>
        /// Mirrors the active lookups, using InactiveJointNodes.
        /// </summary>
        public static bool GetInactiveJointNodes(this SolidJointer sj, int nid, out List<SolidJointNode> sjns)
        {
            sjns = null;
            return ((sj?.InactiveJointNodes != null) && (sj.NID2SolidJointNodes != null)) ? ((sj.InactiveJointNodes.Contains(nid)) && (sj.NID2SolidJointNodes.TryGetValue(nid, out sjns))) : false;
        }

        public static bool GetInactiveJointNodes(this SolidJointer sj, out IEnumerable<SolidJointNode> sjns)
        {
            sjns = null;
            return ((sj?.NID2SolidJointNodes != null) && (sj.InactiveJointNodes != null)) ? ((sjns = sj.InactiveJointNodes.Where(nid => sj.NID2SolidJointNodes.ContainsKey(nid)).SelectMany(nid => sj.NID2SolidJointNodes[nid])) != null) : false;
        }
    }
}
