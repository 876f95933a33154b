using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// A pair of FE nodes across an interface, with sorted sets of install, remove and connecting
    /// stages. The effective install and connecting stages are the earliest in their sets; the
    /// effective remove stage is the latest.
    /// </summary>
    public class InterfaceNode : LORRAVIA.ISerialHierarchicalConvertible
    {
        public string uID { get; private set; }
        /// <summary>
        /// FE node id for the node associated with the face in the meshgenerator3D.
        /// </summary>
        public int nID { get; set; }
        /// <summary>
        /// FE node id for the dual node associated with nID and created or read from the meshgenerator3D. -2 means it's not found yet, -1 means disconnected (yet to be defined)
        /// </summary>
        public int nID_dual { get; private set; }
        /// <summary>
        /// FE node id on the j-side of the geometry model (joint model)
        /// </summary>
        public int jID_internal { get; private set; }
        /// <summary>
        /// FE element id for the element connected to this node on the j-side (liners only).
        /// </summary>
        public int eID_jside { get; private set; } = -1;

        /// <summary>
        /// Global installation stage of the interface node associated with this nID/nID_dual (if != None)
        /// </summary>
        public LORRAVIA.Stage install_stage { get { if (_install_stages != null && _install_stages.Any()) { return _install_stages.First(); } return null; } }
        /// <summary>
        /// Global remove stage of the interface node associated with this nID/nID_dual (if != None)
        /// </summary>
        public LORRAVIA.Stage remove_stage { get { if (_remove_stages != null && _remove_stages.Any()) { return _remove_stages.Last(); } return null; } }
        /// <summary>
        /// When a project is given, initialize replaces any null or empty set with one ordered by
        /// StageComparer. Without a project, the sets created here keep their default comparer.
        /// </summary>
        private System.Collections.Generic.SortedSet<LORRAVIA.Stage> _install_stages = new System.Collections.Generic.SortedSet<LORRAVIA.Stage>();
        private System.Collections.Generic.SortedSet<LORRAVIA.Stage> _remove_stages = new System.Collections.Generic.SortedSet<LORRAVIA.Stage>();
        private System.Collections.Generic.SortedSet<LORRAVIA.Stage> _connecting_stages = new System.Collections.Generic.SortedSet<LORRAVIA.Stage>();
        /// <summary>
        /// Global connecting stage of the interface node associated with this nID/nID_dual (if != None)
        /// </summary>
        public LORRAVIA.Stage connecting_stage { get { if (_connecting_stages != null && _connecting_stages.Any()) { return _connecting_stages.First(); } return null; } }

        LORRAVIA.IStagedProject _proj;

        /// <summary>
        /// Constructor for InterfaceNode object
        /// </summary>
        /// <param name="_nID">FEMGenerator3D node id on the i-side</param>
        /// <param name="_jID">FEMGenerator3D node id on the j-side</param>
        /// <param name="in_stage">Global stage during which the interface node is installed</param>
        /// <param name="rm_stage">Global stage during which the interface node is removed/joined</param>
        /// <param name="eID_j">FEMGenerator3D element id on the j-side (only used for liners with interface nodes). This is like this because FEMGenerator3D used to be able to create more than one liner element along the same face in some cases. Can only be created with interface nodes now.</param>
        /// <param name="proj">Staged project associated with this mesher project</param>
        public InterfaceNode(int _nID, int _jID, LORRAVIA.Stage in_stage, LORRAVIA.Stage rm_stage, int eID_j, LORRAVIA.IStagedProject proj)
        {
            // nID stays -1 (unnumbered) until it is assigned. The node id passed in is kept as
            // nID_dual.
            nID = -1;
            jID_internal = _jID;
            nID_dual = _nID;
            eID_jside = eID_j;
            // A new GUID is made on every construction. Loading overwrites it with the saved one.
            uID = System.Guid.NewGuid().ToString();
            _proj = proj;
            initialize();
            AddStaging(in_stage, rm_stage);
        }

        public InterfaceNode(LORRAVIA.IStagedProject _proj)
        {
            this._proj = _proj;
            initialize();
        }

        /// <summary>
        /// Add an installation stage between remove and connecting stages.
        /// 
        /// Used for master surface interface nodes where the surface is not 
        /// reinstalled at that point (RemovalStage is inactive, not in the list).
        /// </summary>
        public void AddInstallStage(LORRAVIA.Stage in_stage)
        {
            // Null stages are ignored. Adding a stage already in the set leaves the set unchanged.
            if (in_stage == null)
                return;
            if (_install_stages == null)
                _install_stages = new SortedSet<LORRAVIA.Stage>(new StageComparer(_proj));
            _install_stages.Add(in_stage);
        }
        /// <summary>
        /// Add a removal stage between install and connecting stages. This is indended for construction of liners and melting of liners (remove) or for radial joints.
        /// </summary>
        public void AddRemoveStage(LORRAVIA.Stage rm_stage)
        {
            if (rm_stage == null)
                return;
            if (_remove_stages == null)
                _remove_stages = new SortedSet<LORRAVIA.Stage>(new StageComparer(_proj));
            _remove_stages.Add(rm_stage);
        }
        /// <summary>
        /// Add both an install and removal stage. This is indended for rock support (rock bolts, liners, etc.)
        /// </summary>
        public void AddStaging(LORRAVIA.Stage in_stage, LORRAVIA.Stage rm_stage)
        {
            AddInstallStage(in_stage);
            AddRemoveStage(rm_stage);
        }

        /// <summary>
        /// Remove install and removal stages from the staged interface node.
        /// </summary>
        public void RmStaging(LORRAVIA.Stage in_stage, LORRAVIA.Stage rm_stage)
        {
            // Removing a stage that is not present does nothing.
            _install_stages?.Remove(in_stage);
            _remove_stages?.Remove(rm_stage);
        }

        public void AddConnectingStage(LORRAVIA.Stage cnx_stage)
        {
            // Unlike the install and remove adders, a null stage is not filtered out here.
            if (_connecting_stages == null)
                _connecting_stages = new SortedSet<LORRAVIA.Stage>(new StageComparer(_proj));
            _connecting_stages.Add(cnx_stage);
        }

        public void RmConnectingStage(LORRAVIA.Stage cnx_stage)
        {
            _connecting_stages?.Remove(cnx_stage);
        }

        public bool IsNumbered()
        {
            // Any negative id, such as the initial -1, counts as unnumbered.
            return nID >= 0;
        }

        /// <summary>
        /// Return true if s is a potential remasterslave stage. This is when the liner is removed, and the staging enters an _install_stage, for the active duration of the project.
        /// </summary>
        public bool GetReMasterSlaveInstallStage(LORRAVIA.Stage s)
        {
            // s qualifies only if it is a later install stage that is still before remove_stage.
            // It must also be the first install stage after the first remove stage earlier than s.
            // Example: installs {S1,S4} and removes {S3,S6}. For s=S4, S3 is earlier than S4, and
            // the next install after S3 is S4, so the result is true.
            if (s == this.install_stage || _proj.lessThanOrEqual(remove_stage, s)) return false;
            if (!_install_stages.Contains(s)) return false;
            var initial_rmstage = _remove_stages.FirstOrDefault((LORRAVIA.Stage g) => _proj.lessThan(g, s));
            if (initial_rmstage == null) return false;
            var next_is_stage = _install_stages.FirstOrDefault((LORRAVIA.Stage g) => _proj.lessThan(initial_rmstage, g));
            return s == next_is_stage;
        }

        public LORRAVIA.SerialHierarchicalObjectElement toSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(uID);
            shObject.Write(nID);
            shObject.Write(nID_dual);
            shObject.Write(jID_internal);
            // Each set is written as a count followed by its UIDs, in the set's sorted order.
            shObject.Write(_install_stages.Count);
            foreach (var s in _install_stages)
                shObject.Write(s.UID);
            shObject.Write(_remove_stages.Count);
            foreach (var s in _remove_stages)
                shObject.Write(s.UID);
            shObject.Write(_connecting_stages.Count);
            foreach (var s in _connecting_stages)
                shObject.Write(s.UID);

            // eID_jside comes last. Only the hierarchical reader for version 3.016 and above reads
            // it.
            shObject.Write(eID_jside);
            return shObject;
        }

        public void fromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            double version = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");
            uID = shObject.ReadString();
            nID = shObject.ReadInt32();
            nID_dual = shObject.ReadInt32();
            jID_internal = shObject.ReadInt32();
            int n = shObject.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                string sid = shObject.ReadString();
                // The sentinel stages are resolved by UID; other UIDs are looked up in the project
                // stages and give null if missing.
                LORRAVIA.Stage temp = (sid == LORRAVIA.Stage.BEFORE_FIRST.UID) ?
                                        LORRAVIA.Stage.BEFORE_FIRST :
                                        (sid == LORRAVIA.Stage.AFTER_LAST.UID) ?
                                           LORRAVIA.Stage.AFTER_LAST :
                                           _proj.Stages.ToList().Find((LORRAVIA.Stage s) => s.UID == sid);
                if (temp != null) _install_stages.Add(temp);
            }
            n = shObject.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                string sid = shObject.ReadString();
                LORRAVIA.Stage temp = (sid == LORRAVIA.Stage.BEFORE_FIRST.UID) ?
                                        LORRAVIA.Stage.BEFORE_FIRST :
                                        (sid == LORRAVIA.Stage.AFTER_LAST.UID) ?
                                           LORRAVIA.Stage.AFTER_LAST :
                                           _proj.Stages.ToList().Find((LORRAVIA.Stage s) => s.UID == sid);
                if (temp != null) _remove_stages.Add(temp);
            }
            n = shObject.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                string sid = shObject.ReadString();
                LORRAVIA.Stage temp = (sid == LORRAVIA.Stage.BEFORE_FIRST.UID) ?
                                        LORRAVIA.Stage.BEFORE_FIRST :
                                        (sid == LORRAVIA.Stage.AFTER_LAST.UID) ?
                                           LORRAVIA.Stage.AFTER_LAST :
                                           _proj.Stages.ToList().Find((LORRAVIA.Stage s) => s.UID == sid);
                if (temp != null) _connecting_stages.Add(temp);
            }
            // Older files lack this field, so eID_jside keeps its default of -1.
            if (version >= 3.016)
            {
                eID_jside = shObject.ReadInt32();
            }
            
        }

        /// <summary>
        /// The binary layout carries no eID_jside, so it keeps its default of -1.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            uID = reader.ReadString();
            nID = reader.ReadInt32();
            nID_dual = reader.ReadInt32();
            jID_internal = reader.ReadInt32();
            int n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                string sid = reader.ReadString();
                LORRAVIA.Stage temp = (sid == LORRAVIA.Stage.BEFORE_FIRST.UID) ?
                                        LORRAVIA.Stage.BEFORE_FIRST :
                                        (sid == LORRAVIA.Stage.AFTER_LAST.UID) ?
                                           LORRAVIA.Stage.AFTER_LAST :
                                           _proj.Stages.ToList().Find((LORRAVIA.Stage s) => s.UID == sid);
                if (temp != null) _install_stages.Add(temp);
            }
            n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                string sid = reader.ReadString();
                LORRAVIA.Stage temp = (sid == LORRAVIA.Stage.BEFORE_FIRST.UID) ?
                                        LORRAVIA.Stage.BEFORE_FIRST :
                                        (sid == LORRAVIA.Stage.AFTER_LAST.UID) ?
                                           LORRAVIA.Stage.AFTER_LAST :
                                           _proj.Stages.ToList().Find((LORRAVIA.Stage s) => s.UID == sid);
                if (temp != null) _remove_stages.Add(temp);
            }
            n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                string sid = reader.ReadString();
                LORRAVIA.Stage temp = (sid == LORRAVIA.Stage.BEFORE_FIRST.UID) ?
                                        LORRAVIA.Stage.BEFORE_FIRST :
                                        (sid == LORRAVIA.Stage.AFTER_LAST.UID) ?
                                           LORRAVIA.Stage.AFTER_LAST :
                                           _proj.Stages.ToList().Find((LORRAVIA.Stage s) => s.UID == sid);
                if (temp != null) _connecting_stages.Add(temp);
            }
        }

        private void initialize()
        {
            // A comparer needs a project. Without one, the sets keep whatever they were
            // initialized with.
            if (_proj == null)
                return;
            if (_install_stages == null || _install_stages.Count == 0)
                _install_stages = new SortedSet<LORRAVIA.Stage>(new StageComparer(_proj));
            if (_remove_stages == null || _remove_stages.Count == 0)
                _remove_stages = new SortedSet<LORRAVIA.Stage>(new StageComparer(_proj));
            if (_connecting_stages == null || _connecting_stages.Count == 0)
                _connecting_stages = new SortedSet<LORRAVIA.Stage>(new StageComparer(_proj));
        }
    }
}
