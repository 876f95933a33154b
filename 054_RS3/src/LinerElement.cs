/*
 * Holds one lining element of a staged mesh: its node lists, the stage window in which it is
 * active, and per-stage maps of interface and joint nodes. The main constructor builds it from
 * meshing data and another constructor copies an existing element. The constructor that takes only
 * an IStagedProject leaves an empty element for a fromSerialObject overload to fill, and that
 * overload uses the project to resolve stored stage UIDs. toSerialObject writes fields in a fixed
 * order that the hierarchical reader consumes, reading later fields only when the file's
 * MESHER3D_FILE_VERSION is high enough. Staging maps are filled after construction by
 * AddInterfaceNodeStaging and AddJointNodeStaging and are read back through LiningElementAux
 * helpers.
 */
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.CodeDom;

namespace RS3
{
    /// <summary>
    /// Represent a element of lining, it has the reference to lining who is it belong to. 
    /// Node ID is the index of node in the Node List of LiningCtr
    /// </summary>
    public class LinerElement : ILiningElement, IJointElement, IStagedElement, IElement, ISupportElement, ISerialHierarchicalConvertible
    {
        // UID of the parent lining (LiningCtr.UID)
        public string uID_lgn { get; private set; } = null;
        /// <summary>
        /// A fresh GUID per constructed element; the copy constructor and the readers keep an
        /// existing one instead of generating a new one.
        /// </summary>
        public string uID { get; private set; }
        /// <summary>
        /// The main constructor sets this to -1 and numbering is assigned later through the public
        /// setter; it is serialized as is.
        /// </summary>
        public int eID { get; set; } = 0;
        // Defines the first stage when this element is 'ON'
        public Stage install_stage { get; private set; }
        // Defines the first stage when this element is 'OFF'
        public Stage remove_stage { get; private set; }
        /// <summary>
        /// Final node IDs; these can be -1 placeholders set by the main constructor until they are
        /// assigned through the public setter.
        /// </summary>
        public List<int> nIDs { get; set; }
        /// <summary>
        /// Node IDs exactly as passed to the main constructor, kept even when nIDs holds
        /// placeholders.
        /// </summary>
        public IReadOnlyList<int> nIDs_internal { get; private set; }
        // Defines the 'seismic tuning layer' of a mesh element.
        public int layer { get; private set; }
        public Vector3D normal { get; private set; }
        public int eID_cxn { get; private set; }
        public int eID_applied_on { get; private set; }
        public int eID_base { get; private set; }
        public int subEntityIdx { get; private set; }
        /// <summary>
        /// When true, the main constructor fills nIDs with placeholders whatever the unjointed list
        /// holds.
        /// </summary>
        public bool after_interface { get; private set; } = false;
        /// <summary>
        /// Decides whether the main constructor keeps the given base element ID or stores -1.
        /// </summary>
        public bool isOnSolid { get; private set; } = false;
        /// <summary>
        /// AddInterfaceNodeStaging replaces this whole map and keeps only the stages inside the
        /// element's active window.
        /// </summary>
        private Dictionary<Stage, List<(int i, int j, int l)>> stage2inids { get; set;  } = new Dictionary<Stage, List<(int i, int j, int l)>>();// Right now this is only used for tunnel interface liners.FF
        /// <summary>
        /// Each AddJointNodeStaging call stores a copy under its stage and replaces any earlier
        /// entry for that stage.
        /// </summary>
        private Dictionary<Stage, Dictionary<int,int>> stage2jnids { get; set;  } = new Dictionary<Stage, Dictionary<int, int>>();// Right now this is only used for tunnel interface liners.FF
        public IReadOnlyList<int> nIDs_unjointed { get; private set; } = null;// Ordered list of node IDs of un-modified element. 

        public LinerElement(string lnr_uid, List<int> _nids, int _layer, int _eID_cxn, Stage _install_stage, Stage _remove_stage, int sub_idx, Vector3D _normal, bool _after_interface, bool _isOnSolid, List<int> _nids_uj, int _eID_applied_on, int _eID_base)
        {
            uID = Guid.NewGuid().ToString();// Used in case the StagedProject is copied multiple times.
            uID_lgn = lnr_uid;
            // True when every node of _nids also appears in _nids_uj; an empty _nids gives true.
            var allNodesUnjointed = _nids.All(n => _nids_uj.Contains(n));
            eID = -1;
            // Real node IDs are kept only when the element is not after an interface and all of
            // its nodes are unjointed; otherwise each slot gets -1. Example: _nids {3,5,7} with
            // _nids_uj {3,5,7,9} and no interface gives [3,5,7]; with _nids_uj {3,5} it gives
            // [-1,-1,-1].
            nIDs = (_after_interface || !allNodesUnjointed) ? Enumerable.Repeat(-1, _nids.Count).ToList() : new List<int>(_nids);
            nIDs_internal = new List<int>(_nids);
            layer = _layer;
            normal = _normal;
            eID_cxn = _eID_cxn;
            eID_applied_on = _eID_applied_on;
            install_stage = _install_stage;
            remove_stage = _remove_stage;
            subEntityIdx = sub_idx;
            after_interface = _after_interface;
            isOnSolid = _isOnSolid;
            nIDs_unjointed = _nids_uj;
            // The base element ID is kept only for elements on a solid; every other element stores
            // -1.
            eID_base = isOnSolid? _eID_base: -1;
        }

        /// <summary>
        /// The copy keeps the same uID as its source. Lists and the normal are duplicated, stages
        /// go through the Stage copy constructor, and both staging dictionaries are rebuilt from
        /// the source's entries.
        /// </summary>
        public LinerElement(LinerElement l)
        {
            uID = l.uID;
            uID_lgn = l.uID_lgn;
            eID = l.eID;
            nIDs = new List<int>(l.nIDs);
            nIDs_internal = new List<int>(l.nIDs_internal);
            layer = l.layer;
            normal = new Vector3D(l.normal.X, l.normal.Y, l.normal.Z);
            eID_cxn = l.eID_cxn;
            eID_applied_on = l.eID_applied_on;
            eID_base = l.eID_base;
            install_stage = new Stage(l.install_stage);
            remove_stage = new Stage(l.remove_stage);
            subEntityIdx = l.subEntityIdx;
            after_interface = l.after_interface;
            isOnSolid = l.isOnSolid;
            nIDs_unjointed = new List<int>(l.nIDs_unjointed);
            stage2inids = new Dictionary<Stage, List<(int, int, int)>>(l.stage2inids);// I think this is a shallow copy.
            stage2jnids = new Dictionary<Stage, Dictionary<int, int>>(l.stage2jnids);// I think this is a shallow copy.
        }


        /// <summary>
        /// Only the constructor below sets this; both readers use it to map stored stage UIDs to
        /// the project's Stage objects.
        /// </summary>
        IStagedProject proj;
        /// <summary>
        /// Every other member stays at its default or initializer value until a fromSerialObject
        /// overload fills it.
        /// </summary>
        public LinerElement(IStagedProject _proj)
        {
            proj = _proj;
        }

        #region Interface LORRAVIA.ISerialHierarchicalConvertible
        /// <summary>
        /// The write order must match the hierarchical fromSerialObject exactly. The reader checks
        /// the file version before each later field, so the fields toward the end are the ones
        /// older files lack. uID_lgn is written with WriteStringOrDefault because the main
        /// constructor may receive null for it.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(uID);
            shObject.Write(eID);
            shObject.Write(install_stage.UID);
            shObject.Write(remove_stage.UID);
            shObject.Write(nIDs.Count);
            foreach (var nid in nIDs) shObject.Write(nid);
            shObject.Write(layer);
            shObject.Write(eID_cxn);
            shObject.Write(subEntityIdx);
            shObject.Write(normal.X); shObject.Write(normal.Y); shObject.Write(normal.Z);
            shObject.Write(after_interface);

            // Each list is preceded by its count so the reader can size it and read it back.
            shObject.Write(nIDs_internal.Count); foreach (var nid in nIDs_internal) shObject.Write(nid);
            shObject.Write(isOnSolid);

            shObject.Write(nIDs_unjointed.Count); foreach (var nid in nIDs_unjointed) shObject.Write(nid);

            shObject.Write(eID_applied_on);

            LiningElementAux.toSerialObject(shObject, shDoc, stage2inids);

            shObject.WriteStringOrDefault(uID_lgn);

            shObject.Write(eID_base);

            LiningElementAux.toSerialObject(shObject, shDoc, stage2jnids);

            return shObject;
        }
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // The version thresholds below decide which trailing fields exist in the file; a
            // missing field keeps a fallback value.
            var version = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");

            uID = shObject.ReadString();
            eID = shObject.ReadInt32();

            var install_stage_id = shObject.ReadString();
            var remove_stage_id = shObject.ReadString();

            // BEFORE_FIRST and AFTER_LAST are matched by UID and mapped to the shared sentinel
            // stages. Any other UID must match exactly one project stage, because Single throws
            // when it finds no match or several.
            if (install_stage_id == Stage.AFTER_LAST.UID) install_stage = Stage.AFTER_LAST;
            else if (install_stage_id == Stage.BEFORE_FIRST.UID) install_stage = Stage.BEFORE_FIRST;
            else install_stage = proj.Stages.Single(s => s.UID == install_stage_id);

            if (remove_stage_id == Stage.BEFORE_FIRST.UID) remove_stage = Stage.BEFORE_FIRST;
            else if (remove_stage_id == Stage.AFTER_LAST.UID) remove_stage = Stage.AFTER_LAST;
            else remove_stage = proj.Stages.Single(s => s.UID == remove_stage_id);

            // The node count is read before the IDs, and the same n sizes the fallback unjointed
            // list used for old files.
            int n = shObject.ReadInt32();
            nIDs = new List<int>(n);
            for (int i = 0; i < n; i++)
            {
                int n_i = shObject.ReadInt32();
                nIDs.Add(n_i);
            }

            layer = shObject.ReadInt32();
            eID_cxn = shObject.ReadInt32();
            subEntityIdx = shObject.ReadInt32();
            var n_x = shObject.ReadDouble();
            var n_y = shObject.ReadDouble();
            var n_z = shObject.ReadDouble();
            normal = new Vector3D(n_x, n_y, n_z);

            after_interface = shObject.ReadBoolean();

            var n_inids = shObject.ReadInt32();
            var nIDs_internal_new = new List<int>(n_inids);
            for (int i = 0; i < n_inids; i++)
            {
                int id = shObject.ReadInt32();
                nIDs_internal_new.Add(id);
            }
            // From here the layout differs from the binary reader: the internal list is read
            // without a version check.
            nIDs_internal = nIDs_internal_new;

            isOnSolid = shObject.ReadBoolean();

            nIDs_unjointed = new List<int>(n);
            // DEV_NOTE: We don't have to modify the number of mesh elements, because
            // those elements are linear-splined, which is consistent with liner elements
            // before tunnel-liner version 2
            if (2.013 <= version)
            {
                // Files older than 2.013 carry no unjointed list, so each node gets -1 and
                // IsComplete returns false for them unless the element has no nodes.
                var n_uj = shObject.ReadInt32();
                var nIDs_uj = new List<int>(n_uj);
                for (int i = 0; i < n_uj; i++)
                {
                    int n_i = shObject.ReadInt32();
                    nIDs_uj.Add(n_i);
                }
                nIDs_unjointed = nIDs_uj;
            }
            else nIDs_unjointed = Enumerable.Repeat(-1, n).ToList();

            // Files older than 3.012 have no applied-on element, so -1 is used.
            eID_applied_on = -1;
            if (3.012 <= version)
                eID_applied_on = shObject.ReadInt32();

            if (3.013 <= version)
            {
                // Interface staging is present from 3.013; older files leave the empty map created
                // by the field initializer.
                LiningElementAux.fromSerialObject(shObject, shDoc, proj, out Dictionary<Stage, List<(int, int, int)>> s2inids);
                this.stage2inids = s2inids;
            }

            // The parent lining UID is stored from 3.014 on; older files leave it null.
            if (3.014 <= version)
                this.uID_lgn = shObject.ReadString();

            if (3.015 <= version)
            {
                // From 3.015 the base element ID and joint staging follow. For older files
                // eID_base stays 0 and the joint map stays empty.
                eID_base = shObject.ReadInt32();
                LiningElementAux.fromSerialObject(shObject, shDoc, proj, out Dictionary<Stage, Dictionary<int, int>> s2jnids);
                stage2jnids = s2jnids;
            }
        }

        /// <summary>
        /// Reads the plain binary layout, which ends after the internal node list and isOnSolid.
        /// The lining UID, applied-on ID, base ID and staging maps keep their defaults, and the
        /// unjointed list is derived from nIDs.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, Object> idToObjectMap)
        {
            uID = reader.ReadString();
            eID = reader.ReadInt32();

            var install_stage_id = reader.ReadString();
            var remove_stage_id = reader.ReadString();

            if (install_stage_id == Stage.AFTER_LAST.UID) install_stage = Stage.AFTER_LAST;
            else if (install_stage_id == Stage.BEFORE_FIRST.UID) install_stage = Stage.BEFORE_FIRST;
            else install_stage = proj.Stages.Single(s => s.UID == install_stage_id);

            if (remove_stage_id == Stage.BEFORE_FIRST.UID) remove_stage = Stage.BEFORE_FIRST;
            else if (remove_stage_id == Stage.AFTER_LAST.UID) remove_stage = Stage.AFTER_LAST;
            else remove_stage = proj.Stages.Single(s => s.UID == remove_stage_id);

            int n = reader.ReadInt32();
            nIDs = new List<int>(n);
            for (int i = 0; i < n; i++)
            {
                int n_i = reader.ReadInt32();
                nIDs.Add(n_i);
            }

            layer = reader.ReadInt32();
            eID_cxn = reader.ReadInt32();
            subEntityIdx = reader.ReadInt32();
            var n_x = reader.ReadDouble();
            var n_y = reader.ReadDouble();
            var n_z = reader.ReadDouble();
            normal = new Vector3D(n_x, n_y, n_z);

            after_interface = reader.ReadBoolean();

            // Layouts before 2.009 have no internal list, so a copy of nIDs is used; isOnSolid is
            // also read only from 2.009 on.
            nIDs_internal = new List<int>(this.nIDs);
            if (2.009 <= version)
            {
                int n_inids = reader.ReadInt32();
                var nIDs_internal_new = new List<int>(n_inids);
                for (int i = 0; i < n_inids; i++)
                {
                    int n_i = reader.ReadInt32();
                    nIDs_internal_new.Add(n_i);
                }
                nIDs_internal = nIDs_internal_new;

                this.isOnSolid = reader.ReadBoolean();
            }

            // The unjointed list mirrors nIDs, so any -1 placeholder read into nIDs makes
            // IsComplete false.
            this.nIDs_unjointed = new List<int>(this.nIDs);
        }
        #endregion

        /// <summary>
        /// True when every unjointed node ID is non-negative; an empty list gives true.
        /// </summary>
        public bool IsComplete()
        {
            return nIDs_unjointed.All(n => n >= 0);
        }
        /// <summary>
        /// There is presently no way at complete construction to know what stages a liner element
        /// is supposed to refer. This is intended to resolve that issue.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="snn"></param>
        public void AddInterfaceNodeStaging(IStagedProject p, IReadOnlyDictionary<Stage, IReadOnlyList<(int i, int j, int l)>> snn)
        {
            // Replaces any earlier staging. A stage is kept only if the project orders it from
            // install_stage inclusive to remove_stage exclusive, and each kept stage gets a fresh
            // list. Example: with install S2, remove S4 and input for S1 to S5, only S2 and S3 are
            // kept.
            stage2inids = new Dictionary<Stage, List<(int i, int j, int l)>>();
            foreach (var kvp in snn)
            {
                var s = kvp.Key;
                var nn = kvp.Value;
                if (p.lessThanOrEqual(install_stage, s) && p.lessThan(s, remove_stage))
                    stage2inids[s] = (from n in nn select n).ToList();
            }
        }

        public IReadOnlyList<(int i, int j, int l)> GetInterfaceNodeStaging(Stage s)
        {
            // Delegates the lookup for s over this element's map to LiningElementAux.
            return LiningElementAux.GetNodeStaging<List<(int i, int j, int l)>>(s, stage2inids);
        }

        /// <summary>
        /// Assumes stage2inids contains staging information.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public IReadOnlyList<(int i, int j, int l)> GetPrevInterfaceNodeStaging(IStagedProject p, Stage s, out Stage s_prev)
        {
            // s_prev reports the stage whose staging is returned, as chosen by LiningElementAux.
            return LiningElementAux.GetPrevNodeStaging(p, s, stage2inids, out s_prev);
        }

        public void AddJointNodeStaging(Stage s, IDictionary<int,int> n2n)
        {
            // A copy is stored, so later edits the caller makes to n2n do not reach this element.
            stage2jnids[s] = new Dictionary<int, int>(n2n);
        }

        public IDictionary<int,int> GetJointNodeStaging(Stage s)
        {
                // Delegates the lookup for s over the joint map to LiningElementAux.
                return LiningElementAux.GetNodeStaging<Dictionary<int, int>>(s, stage2jnids);
        }
    }
}
