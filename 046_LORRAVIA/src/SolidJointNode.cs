/*
 * Models one mesh node's membership in a joint, identified by its node ID plus the set of
 * tetrahedra sharing it, and pairs such nodes across two collections. Each node carries an
 * initial, a local and a global joint ID, with -1 meaning unassigned. SetGlobalJID lets a coupled
 * node reuse its partner's global ID once the partner has one. SolidJointNodeCoupler indexes the
 * A-side nodes by tetrahedron ID, then matches each B-side node to an unused A-side node that has
 * the same node ID and shares a tetrahedron. Nodes are written to and read from a hierarchical
 * stream in a fixed field order.
 */
using llist = System.Collections.Generic.List<int>;
using loc_t = devDept.Geometry.Point3D;
using string_or_NULL = System.String;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using tri = System.ValueTuple<int, int, int>;

namespace LORRAVIA
{
    public sealed class SolidJointNode : System.IEquatable<SolidJointNode>, System.Collections.Generic.IEqualityComparer<SolidJointNode>
    {
        private string _uid;

        public int LocalJID { get; private set; } = -1;
        public int GlobalJID { get; private set; } = -1;

        /// <summary>
        /// A null tetids leaves TetIDs null, so Equals returns false against any node and
        /// TetID2SolidJointNode leaves the node out of its index.
        /// </summary>
        public SolidJointNode(int nid, int init_jid, IEnumerable<int> tetids, string uid = null)
        {
            this._uid = uid;
            this.NID = nid;
            this.InitJID = init_jid;
            if (tetids != null) { this.TetIDs = new HashSet<int>(tetids); }
        }

        /// <summary>
        /// Assigns a new GUID string the first time it is read if none was given, so the getter
        /// never returns null or empty and that first read fixes the node's identity.
        /// </summary>
        public string UID
        {
            get
            {
                if (string.IsNullOrEmpty(this._uid))
                {
                    this._uid = System.Guid.NewGuid().ToString();
                }
                return this._uid;
            }
        }

        public string UIDOfCoupledNode { get; private set; }

        public int NID { get; private set; }

        public int InitJID { get; private set; }

        public HashSet<int> TetIDs { get; private set; }

        /// <summary>
        /// Records the partner's UID on this node only, in one direction. A null partner or the
        /// same instance is ignored; == is a reference comparison because the class does not
        /// overload it.
        /// </summary>
        public void Couple(SolidJointNode sjn)
        {
            if ((string.IsNullOrEmpty(sjn?.UID)) || (this == sjn)) { return; }
            this.UIDOfCoupledNode = sjn.UID;
        }

        public bool Coupled => !string.IsNullOrEmpty(this.UIDOfCoupledNode);

        public void SetLocalJID(int jid)
        {
            this.LocalJID = jid;
        }

        /// <summary>
        /// Example: a coupled node whose partner already has GlobalJID 7 takes 7 and returns Skip,
        /// so the caller's jid is not used. If the partner is still -1, this node takes jid and
        /// returns Success. Error means the node is coupled but the map is null or has no entry for
        /// it.
        /// </summary>
        public JointElementGenerator.Result SetGlobalJID(int jid, Dictionary<SolidJointNode, SolidJointNode> coupling)
        {
            if (this.Coupled)
            {
                if ((coupling == null) || (!(coupling.TryGetValue(this, out var sjn))))
                {
                    return JointElementGenerator.Result.Error;
                }
                if (sjn.GlobalJID != -1)
                {
                    this.GlobalJID = sjn.GlobalJID;
                    return JointElementGenerator.Result.Skip;
                }
            }
            this.GlobalJID = jid;
            return JointElementGenerator.Result.Success;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as SolidJointNode);
        }

        bool IEqualityComparer<SolidJointNode>.Equals(SolidJointNode x, SolidJointNode y)
        {
            return (x != null) && (x.Equals(y));
        }

        /// <summary>
        /// Equality is the node ID plus the exact set of tetrahedra; a node with null TetIDs equals
        /// nothing, not even itself.
        /// </summary>
        public bool Equals(SolidJointNode other)
        {
            if (other == null) { return false; }
            if (this.NID != other.NID) { return false; }
            if ((this.TetIDs == null) || (other.TetIDs == null)) { return false; }
            return this.TetIDs.SetEquals(other.TetIDs);
        }

        int IEqualityComparer<SolidJointNode>.GetHashCode(SolidJointNode obj)
        {
            return this.GetHashCode();
        }

        /// <summary>
        /// Hashes the UID rather than NID or TetIDs, and reading UID here generates one if it is
        /// absent.
        /// </summary>
        public override int GetHashCode()
        {
            return this.UID.GetHashCode();
        }

        /// <summary>
        /// Fields are read in the order ToSerialObject writes them: node ID, then the initial,
        /// local and global joint IDs, then the tet IDs, then the two UID strings.
        /// </summary>
        public static bool FromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc, out SolidJointNode sjn)
        {
            sjn = null;
            if ((shObject == null) || (shDoc == null)) { return false; }

            var fv = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");
            // A missing version is treated as -1, so the UID strings are not read.
            fv = double.IsNaN(fv) ? (-1) : fv;

            var nid = shObject.ReadInt32();
            var jid = shObject.ReadInt32();
            var jid1 = shObject.ReadInt32();
            var jid2 = shObject.ReadInt32();

            var tetIDs = new HashSet<int>();
            if (!JointReaderUtility.ReadIntCollection(shObject, tetIDs))
            { return false; }

            string_or_NULL u = null, ucn = null;
            // Streams at version 3.005 or below carry no UID fields. Such nodes get a fresh UID on
            // first access and stay uncoupled.
            if (fv > 3.005)
            {
                u = shObject.ReadString();
                // The sentinel string stands for null; ToSerialObject writes the same marker when
                // there is no coupled UID.
                u = u == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : u;
                ucn = shObject.ReadString();
            }

            sjn = new(nid, jid, tetIDs, u)
            {
                LocalJID = jid1,
                GlobalJID = jid2,
                UIDOfCoupledNode = ucn != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? ucn : null
            };
            // Always true at this point; false comes only from null arguments or a failed tet ID
            // read.
            return sjn != null;
        }

        public SerialHierarchicalObjectElement ToSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if ((shObject == null) || (shDoc == null)) { return shObject; }

            shObject.Write(this.NID);
            shObject.Write(this.InitJID);
            shObject.Write(this.LocalJID);
            shObject.Write(this.GlobalJID);
            JointWriterUtility.WriteIntCollection(shObject, this.TetIDs);
            // Both strings are always written, so a reader consumes them only when the document's
            // version is above 3.005.
            shObject.Write(this.UID);
            shObject.Write(string.IsNullOrEmpty(this.UIDOfCoupledNode) ?
                "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" :
                this.UIDOfCoupledNode);

            return shObject;
        }
    }
    public static class SolidJointNodeCoupler
    {
        public static bool CoupleNodes(
            IEnumerable<SolidJointNode> a_sjns,
            IEnumerable<SolidJointNode> b_sjns,
            out Dictionary<SolidJointNode, SolidJointNode> sjn2sjn)
        {
            sjn2sjn = null;
            if ((!TetID2SolidJointNode(a_sjns, out var tetid2sjn)) ||
                (b_sjns == null) || (!(b_sjns.Any()))) { return false; }

            return coupleByTetIDs(out sjn2sjn, a_sjns, b_sjns, tetid2sjn);
        }

        /// <summary>
        /// Returns false when no node has tetrahedra, or when a tet ID belongs to two nodes,
        /// because each tetrahedron must map to exactly one node.
        /// </summary>
        public static bool TetID2SolidJointNode(IEnumerable<SolidJointNode> sjns, out Dictionary<int, SolidJointNode> tetid2sjn)
        {
            tetid2sjn = null;
            if ((sjns == null) || (!(sjns.Any(sjn => (sjn.TetIDs != null) && (sjn.TetIDs.Any()))))) { return false; }
            tetid2sjn = new();
            foreach (var sjn in sjns.Where(sjn => (sjn.TetIDs != null) && (sjn.TetIDs.Any())))
            {
                foreach (var tetid in sjn.TetIDs)
                {
                    if (tetid2sjn.ContainsKey(tetid)) { return false; }
                    tetid2sjn.Add(tetid, sjn);
                }
            }
            return tetid2sjn.Any();
        }

        private static bool coupleByTetIDs(out Dictionary<SolidJointNode, SolidJointNode> coupling, IEnumerable<SolidJointNode> a_sjns, IEnumerable<SolidJointNode> b_sjns, Dictionary<int, SolidJointNode> tetid2sjn)
        {
            coupling = new();
            // Holds the A-side nodes that are still free, so each one is coupled to at most one
            // B-side node.
            var set = new HashSet<SolidJointNode>(a_sjns);
            foreach (var b_sjn in b_sjns.Where(sjn => sjn.TetIDs != null))
            {
                if (coupling.ContainsKey(b_sjn)) { continue; }
                foreach (var tetid in b_sjn.TetIDs)
                {
                    // Example: A node (NID 5, tets {10,11}) and B node (NID 5, tets {11,12}). Tet
                    // 11 maps to the A node and the NIDs match, so B→A is recorded and the A node
                    // leaves the pool.
                    if ((tetid2sjn.TryGetValue(tetid, out var sjn)) && (set.Contains(sjn)) && (sjn.NID == b_sjn.NID))
                    {
                        set.Remove(sjn);
                        coupling.Add(b_sjn, sjn);
                        break;
                    }
                }
            }
            // Returns true even when nothing was coupled; the map is keyed by the B-side node, and
            // Couple is not called here.
            return true;
        }
    }
}
