/*
 * Holds one interface element of a lining in a staged mesh: node lists and an install/remove stage
 * window, plus flags for end interface, after interface, attachment to a void and removal after an
 * excavation. The main constructor replaces every node ID with a -1 placeholder and keeps the IDs
 * it was given in nIDs_internal. An element built with only an IStagedProject is filled by a
 * fromSerialObject overload, which resolves stage UIDs against that project. toSerialObject writes
 * the layout that the hierarchical reader expects, and newer fields are read only when the file's
 * MESHER3D_FILE_VERSION allows. Staging maps are added after construction and read through
 * LiningElementAux.
 */
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace RS3
{
    /// <summary>
    /// Define the geometery of a lining segment between any two of the 'generators' defining its bounding plane.
    /// The 'generators' are the lining's boundaries.
    /// </summary>
    public class LinerInterfaceElement : ILiningElement, IJointElement, IStagedElement, IElement, ISupportElement, ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Only the IStagedProject constructor sets this; both readers need it to map stored stage
        /// UIDs to project stages.
        /// </summary>
        IStagedProject proj = null;
        #region Data members
        // UID of the parent lining (LiningCtr.UID)
        public string uID_lgn { get; private set; }
        public string uID { get; private set; }
        /// <summary>
        /// The main constructor sets this to -1 and numbering is assigned later through the public
        /// setter.
        /// </summary>
        public int eID { get; set; } = 0;

        // Defines the first stage when this element is 'ON'
        public Stage install_stage { get; private set; }
        // Defines the first stage when this element is 'OFF'
        public Stage remove_stage { get; private set; }
        /// <summary>
        /// After the main constructor this list holds only -1 placeholders, one per node; the
        /// readers restore stored values.
        /// </summary>
        public List<int> nIDs { get; set; }
        public IReadOnlyList<int> nIDs_internal { get; private set; }
        // Defines the 'seismic tuning layer' of a mesh element.
        public int layer { get; private set; }
        public Vector3D normal { get; private set; }
        public int eID_cxn { get; private set; }
        public int eID_applied_on { get; private set; }
        /// <summary>
        /// Stays -1 unless a constructor passes a value or the file is version 3.015 or later.
        /// </summary>
        public int eID_base { get; private set; } = -1;

        public int subEntityIdx { get; private set; }
        public bool isEndInterface { get; private set; } = false;
        /// <summary>
        /// For files at 3.007 or lower the hierarchical reader derives this flag from the layer.
        /// </summary>
        public bool isAfterInterface { get; private set; } = false;
        public bool isAttachedToVoid { get; private set; } = false;
        public IReadOnlyList<int> nIDs_unjointed { get; private set; } = null;// Ordered list of node IDs of un-modified element.
        // For custom staging control
        bool isAfterExcavatedRemoval = false;

        #endregion
        /// <summary>
        /// Filled by AddInterfaceNodeStaging. When isAfterExcavatedRemoval is set, staging for
        /// stages before installation is filed under install_stage.
        /// </summary>
        Dictionary<Stage, List<(int i, int j, int l)>> stage2inids { get; set; } = new Dictionary<Stage, List<(int i, int j, int l)>>();// Right now this is only used for tunnel interface liners.FF
        /// <summary>
        /// AddJointNodeStaging stores a copy per stage and replaces any earlier entry for that
        /// stage.
        /// </summary>
        Dictionary<Stage, Dictionary<int,int>> stage2jnids { get; set; } = new Dictionary<Stage, Dictionary<int, int>>();// Right now this is only used for tunnel interface liners.FF
        public LinerInterfaceElement(string lnr_uid, List<int> _nids, int _layer, int _eID_cxn, Stage _install_stage, Stage _remove_stage, int sub_idx, Vector3D _normal, bool _isEndInterface, bool _afterInterface, bool _isAttachedToVoid, List<int> _nids_uj, int _eID_applied_on, int _eID_base)
        {
            uID = Guid.NewGuid().ToString();// Used in case the StagedProject is copied multiple times.
            uID_lgn = lnr_uid;
            eID = -1;
            nIDs = Enumerable.Repeat(-1, _nids.Count).ToList();// By convention, we must renumber the nodes later or joining
            // The incoming node IDs survive here while nIDs holds placeholders.
            nIDs_internal = new List<int>(_nids);
            layer = _layer;
            normal = _normal;
            eID_cxn = _eID_cxn;
            eID_applied_on = _eID_applied_on;
            // Unlike LinerElement, the base element ID is stored whether or not the element sits
            // on a solid.
            eID_base = _eID_base;
            install_stage = _install_stage;
            remove_stage = _remove_stage;
            subEntityIdx = sub_idx;
            isEndInterface = _isEndInterface;
            isAfterInterface = _afterInterface;
            isAttachedToVoid = _isAttachedToVoid;
            // The caller's list is stored by reference, not copied.
            nIDs_unjointed = _nids_uj;
        }

        /// <summary>
        /// For custom staging tools.
        /// </summary>
        /// <param name="lnr_uid"></param>
        /// <param name="_nids"></param>
        /// <param name="_layer"></param>
        /// <param name="_eID_cxn"></param>
        /// <param name="_install_stage"></param>
        /// <param name="_remove_stage"></param>
        /// <param name="sub_idx"></param>
        /// <param name="_normal"></param>
        /// <param name="_isEndInterface"></param>
        /// <param name="_afterInterface"></param>
        /// <param name="_isAttachedToVoid"></param>
        /// <param name="_nids_uj"></param>
        /// <param name="_eID_applied_on"></param>
        /// <param name="isAfterExavated"></param>
        public LinerInterfaceElement(string lnr_uid, List<int> _nids, int _layer, int _eID_cxn, Stage _install_stage, Stage _remove_stage, int sub_idx, Vector3D _normal, bool _isEndInterface, bool _afterInterface, bool _isAttachedToVoid, List<int> _nids_uj, int _eID_applied_on, bool isAfterExavated, int _eID_base)
        : this(lnr_uid, _nids, _layer, _eID_cxn, _install_stage, _remove_stage, sub_idx, _normal, _isEndInterface, _afterInterface, _isAttachedToVoid, _nids_uj, _eID_applied_on,_eID_base)
        {
            // The chained constructor runs first; only this constructor sets the flag, which
            // changes how AddInterfaceNodeStaging treats stages before install_stage.
            this.isAfterExcavatedRemoval = isAfterExavated;
        }

        /// <summary>
        /// The copy keeps the same uID. Lists and the normal are duplicated, both stages are shared
        /// by reference, the staging dictionaries are rebuilt from the source's entries, and proj
        /// is not carried over.
        /// </summary>
        public LinerInterfaceElement(LinerInterfaceElement l)
        {
            this.uID = l.uID;
            this.uID_lgn = l.uID_lgn;
            this.eID = l.eID;
            this.nIDs = new List<int>(l.nIDs);
            this.nIDs_internal = new List<int>(l.nIDs_internal);
            this.layer = l.layer;
            this.normal = new Vector3D(l.normal.X, l.normal.Y, l.normal.Z);
            this.eID_cxn = l.eID_cxn;
            this.eID_applied_on = l.eID_applied_on;
            eID_base = l.eID_base;
            this.install_stage = l.install_stage;
            this.remove_stage = l.remove_stage;
            this.subEntityIdx = l.subEntityIdx;
            this.isEndInterface = l.isEndInterface;
            this.isAfterInterface = l.isAfterInterface;
            this.isAttachedToVoid = l.isAttachedToVoid;
            this.isAfterExcavatedRemoval = l.isAfterExcavatedRemoval;
            this.nIDs_unjointed = new List<int>(l.nIDs_unjointed);
            stage2inids = new Dictionary<Stage, List<(int,int,int)>>(l.stage2inids);
            stage2jnids = new Dictionary<Stage, Dictionary<int,int>>(l.stage2jnids);
        }

        /// <summary>
        /// Every other member keeps its default or initializer value until a fromSerialObject
        /// overload fills it.
        /// </summary>
        public LinerInterfaceElement(IStagedProject _proj)
        {
            proj = _proj;
        }

        #region Interface LORRAVIA.ISerialHierarchicalConvertible
        /// <summary>
        /// The order differs from LinerElement: nIDs_internal follows nIDs directly, and the void,
        /// after-interface and excavated-removal flags are included. The hierarchical reader must
        /// consume fields in exactly this sequence.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(this.uID);

            shObject.Write(this.eID);
            shObject.Write(install_stage.UID);
            shObject.Write(remove_stage.UID);

            shObject.Write(nIDs.Count);
            foreach (var nid in nIDs) shObject.Write(nid);
            shObject.Write(this.nIDs_internal.Count); foreach (var nid in nIDs_internal) shObject.Write(nid);
            shObject.Write(layer);
            shObject.Write(this.eID_cxn);
            shObject.Write(this.subEntityIdx);
            shObject.Write(normal.X); shObject.Write(normal.Y); shObject.Write(normal.Z);
            shObject.Write(this.isEndInterface);

            shObject.Write(nIDs_unjointed.Count); foreach (var nid in nIDs_unjointed) shObject.Write(nid);
            shObject.Write(isAttachedToVoid);
            shObject.Write(isAfterInterface);

            shObject.Write(this.eID_applied_on);

            // The reader takes the interface staging and isAfterExcavatedRemoval together under
            // 3.013, so these two writes stay adjacent.
            LiningElementAux.toSerialObject(shObject, shDoc, stage2inids);
            shObject.Write(this.isAfterExcavatedRemoval);
            // WriteStringOrDefault handles a null parent lining UID.
            shObject.WriteStringOrDefault(uID_lgn);

            shObject.Write(eID_base);
            LiningElementAux.toSerialObject(shObject, shDoc, stage2jnids);

            return shObject;
        }
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            var version = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");

            this.uID = shObject.ReadString();
            this.eID = shObject.ReadInt32();

            var install_stage_id = shObject.ReadString();
            var remove_stage_id = shObject.ReadString();

            // Sentinel stages are matched first. Otherwise List.Find returns the first project
            // stage with that UID, or null when none matches.
            this.install_stage = (install_stage_id == Stage.BEFORE_FIRST.UID) ? Stage.BEFORE_FIRST : (install_stage_id == Stage.AFTER_LAST.UID) ? Stage.AFTER_LAST : proj.Stages.ToList<Stage>().Find(s => s.UID == install_stage_id);
            this.remove_stage = (remove_stage_id == Stage.AFTER_LAST.UID) ? Stage.AFTER_LAST : (remove_stage_id == Stage.BEFORE_FIRST.UID) ? Stage.BEFORE_FIRST : proj.Stages.ToList<Stage>().Find(s => s.UID == remove_stage_id);

            // The same node count later sizes the fallback unjointed list for old files.
            int n = shObject.ReadInt32();
            this.nIDs = new List<int>(n);
            for (int i = 0; i < n; i++) { int n_i = shObject.ReadInt32(); this.nIDs.Add(n_i); }

            int n_inids = shObject.ReadInt32();
            var nIDs_internal_new = new List<int>(n_inids);
            for (int i = 0; i < n_inids; i++) { int id = shObject.ReadInt32(); nIDs_internal_new.Add(id); }
            nIDs_internal = nIDs_internal_new;

            this.layer = shObject.ReadInt32();
            this.eID_cxn = shObject.ReadInt32();
            this.subEntityIdx = shObject.ReadInt32();
            var n_x = shObject.ReadDouble();
            var n_y = shObject.ReadDouble();
            var n_z = shObject.ReadDouble();
            normal = new Vector3D(n_x, n_y, n_z);
            this.isEndInterface = shObject.ReadBoolean();
            this.nIDs_unjointed = new List<int>(n);
            // DEV_NOTE: We don't have to modify the number of mesh elements, because
            // those elements are linear-splined, which is consistent with liner elements
            // before tunnel-liner version 2
            if (2.013 <= version)
            {
                // Files older than 2.013 carry no unjointed list, so each node gets -1 and
                // IsComplete returns false for them unless there are no nodes.
                int n_uj = shObject.ReadInt32();
                var nIDs_uj = new List<int>(n_uj);
                for (int i = 0; i < n_uj; i++) { int n_i = shObject.ReadInt32(); nIDs_uj.Add(n_i); }
                this.nIDs_unjointed = nIDs_uj;
            }
            else this.nIDs_unjointed = Enumerable.Repeat(-1, n).ToList();

            // The comparison is strict, so a file at exactly 3.001 has no void flag and gets
            // false.
            if (3.001 < version)
            {
                this.isAttachedToVoid = shObject.ReadBoolean();
            }
            else this.isAttachedToVoid = false;

            // Files at 3.007 or lower store no flag, so it is derived from the layer: layer 0
            // gives true and layer 2 gives false.
            if (3.007 < version)
            {
                this.isAfterInterface = shObject.ReadBoolean();
            }
            else this.isAfterInterface = this.layer == 0;

            // Files older than 3.012 have no applied-on element, so -1 is used.
            this.eID_applied_on = -1;
            if (3.012 <= version)
                this.eID_applied_on = shObject.ReadInt32();

            if(3.013 <= version)
            {
                // From 3.013 the interface staging and the excavated-removal flag are read as a
                // pair, matching the writer.
                LiningElementAux.fromSerialObject(shObject, shDoc, proj, out Dictionary<Stage, List<(int, int, int)>> s2inids);
                this.stage2inids = s2inids;
                this.isAfterExcavatedRemoval = shObject.ReadBoolean();
            }

            // Older files leave the parent lining UID null.
            if (3.014 <= version)
                this.uID_lgn = shObject.ReadString();

            if (3.015 <= version)
            {
                // Before 3.015, eID_base keeps its initializer value of -1 and the joint map stays
                // empty.
                this.eID_base = shObject.ReadInt32();
                LiningElementAux.fromSerialObject(shObject, shDoc, proj, out Dictionary<Stage, Dictionary<int, int>> s2jnids);
                this.stage2jnids = s2jnids;
            }
        }
        /// <summary>
        /// Reads the plain binary layout: stages, nIDs, the internal list, layer, connection,
        /// sub-entity index, normal and the end flag. The void, after-interface and
        /// excavated-removal flags, the applied-on ID and both staging maps keep their defaults.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, Object> idToObjectMap)
        {
            this.uID = reader.ReadString();
            this.eID = reader.ReadInt32();

            var install_stage_id = reader.ReadString();
            var remove_stage_id = reader.ReadString();

            this.install_stage = (install_stage_id == Stage.BEFORE_FIRST.UID) ? Stage.BEFORE_FIRST : (install_stage_id == Stage.AFTER_LAST.UID) ? Stage.AFTER_LAST : proj.Stages.ToList<Stage>().Find(s => s.UID == install_stage_id);
            this.remove_stage = (remove_stage_id == Stage.AFTER_LAST.UID) ? Stage.AFTER_LAST : (remove_stage_id == Stage.BEFORE_FIRST.UID) ? Stage.BEFORE_FIRST : proj.Stages.ToList<Stage>().Find(s => s.UID == remove_stage_id);

            int n = reader.ReadInt32();
            this.nIDs = new List<int>(n);
            for (int i = 0; i < n; i++) { int n_i = reader.ReadInt32(); this.nIDs.Add(n_i); }

            int n_inids = reader.ReadInt32();
            var nIDs_internal_new = new List<int>(n_inids);
            for (int i = 0; i < n_inids; i++) { int id = reader.ReadInt32(); nIDs_internal_new.Add(id); }
            nIDs_internal = nIDs_internal_new;

            this.layer = reader.ReadInt32();
            this.eID_cxn = reader.ReadInt32();
            this.subEntityIdx = reader.ReadInt32();
            var n_x = reader.ReadDouble();
            var n_y = reader.ReadDouble();
            var n_z = reader.ReadDouble();
            normal = new Vector3D(n_x, n_y, n_z);
            this.isEndInterface = reader.ReadBoolean();
            // This layout has no unjointed list, so it mirrors nIDs, and any -1 placeholders there
            // make IsComplete false.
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

        public void AddInterfaceNodeStaging(IStagedProject p, IReadOnlyDictionary<Stage, IReadOnlyList<(int i, int j, int l)>> snn)
        {
            // Rebuilds the map from scratch, so each stage from install_stage up to but not
            // including remove_stage keeps its own entry.
            stage2inids = new Dictionary<Stage, List<(int i, int j, int l)>>();
            foreach (var kvp in snn)
            {
                var s = kvp.Key;
                var nn = kvp.Value;
                if (p.lessThanOrEqual(install_stage, s) && p.lessThan(s, remove_stage))
                {
                    stage2inids[s] = (from n in nn select n).ToList();
                }
                else if (this.isAfterExcavatedRemoval && p.lessThan(s, this.install_stage) && p.lessThan(s, remove_stage))
                {
                    // With isAfterExcavatedRemoval set, a stage earlier than install_stage has its
                    // list filed under install_stage instead. If several such stages, or
                    // install_stage itself, are present, the one enumerated last wins. Example:
                    // with install S3, remove S5 and input for S1 and S2, one entry remains, under
                    // S3.
                    stage2inids[install_stage] = (from n in nn select n).ToList(); // if the removal is after an excavation we need
                    // staging back before time.
                }
            }
        }

        public IReadOnlyList<(int i, int j, int l)> GetInterfaceNodeStaging(Stage s)
        {
            // Delegates the lookup for s over this element's map to LiningElementAux.
            return LiningElementAux.GetNodeStaging<List<(int i, int j, int l)>>(s, stage2inids);
        }

        public IReadOnlyList<(int i, int j, int l)> GetPrevInterfaceNodeStaging(IStagedProject p, Stage s, out Stage s_prev)
        {
            // s_prev reports the stage whose staging is returned, as chosen by LiningElementAux.
            return LiningElementAux.GetPrevNodeStaging(p, s, stage2inids, out s_prev);
        }

        public void AddJointNodeStaging(Stage s, IDictionary<int,int> n2n)
        {
            // A copy is stored, so the caller may reuse or change n2n afterwards.
            stage2jnids[s] = new Dictionary<int,int>(n2n);
        }
        public IDictionary<int,int> GetJointNodeStaging(Stage s)
        {
                // Delegates the lookup for s over the joint map to LiningElementAux.
                return LiningElementAux.GetNodeStaging<Dictionary<int, int>>(s,stage2jnids);
        }
    }
}
