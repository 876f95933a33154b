/*
 * Records, stage by stage, which node of which tetrahedral solid element is replaced by a global
 * solid joint id, and reports the changes per element. Create builds a tracker only when the
 * staged jointer has a per-stage map, and initialize links each sorted stage to the one before it.
 * Each GetSolidElementNodeStaging call first restores pairs jointed at the previous stage but not
 * this one. It then records this stage's active joints and rebuilds the two public lookup maps.
 * All steps share one (node id, tet id) to joint id dictionary that carries across calls, so
 * restoring finds only entries an earlier call stored.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using EntityOperators;
using EntityOperators.Map;

using devDept.Geometry;

#endregion

namespace LORRAVIA
{
    public class StagedJointTracker
    {
        #region Static Construction Methods

        /// <summary>
        /// Returns null instead of a tracker when the staged jointer or its stage map is null, so
        /// callers must check the result.
        /// </summary>
        public static StagedJointTracker Create(StagedSolidJointer ssj)
        {
            if (ssj?.Stage2SolidJointer != null)
                return new StagedJointTracker(ssj);
            return null;
        }

        #endregion

        #region Constructors

        protected StagedJointTracker(StagedSolidJointer ssj)
        {
            _ssj = ssj;
            initialize();
        }

        protected void initialize()
        {
            if (_ssj == null)
                return;
            // For sorted stages A, B, C the map holds B to A and C to B, so the first stage has no
            // previous stage and a single stage gives an empty map.
            var stages = _ssj.Stage2SolidJointer.Keys.ToList();
            IStagedProjectExtension.SortStages(_ssj.Proj, stages);
            _stageToPrevious = new Dictionary<Stage, Stage>();
            for (int i = 0; i < stages.Count - 1; i++)
            {
                var lhs = stages[i];
                var rhs = stages[i + 1];
                _stageToPrevious.Add(rhs, lhs);
            }
            // Holds the global joint id that currently replaces each node in each element; it
            // starts empty and only StoreActiveSolidJIDs adds to it.
            _nIDTetID2GlobalSolidJID = new Dictionary<ValueTuple<int, int>, int>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Maps one face's node ids for element tetid to their current joint ids, keeping a node id
        /// that has no entry, so fout lines up with fin. For fin {5, 7, 9}, tetid 3 and an entry
        /// (7, 3) to 102, fout is {5, 102, 9}.
        /// </summary>
        public bool GetFaceOfSolidElement(int tetid, IList<int> fin, out List<int> fout)
        {
            fout = null;
            if (fin == null || !fin.Any())
                return false;
            if (_nIDTetID2GlobalSolidJID == null)
                return false;

            fout = new List<int>(fin.Count);
            foreach (var f in fin)
            {
                int jid;
                if (_nIDTetID2GlobalSolidJID.TryGetValue(new ValueTuple<int, int>(f, tetid), out jid))
                    fout.Add(jid);
                else
                    fout.Add(f);
            }
            return fout.Count == fin.Count;
        }

        /// <summary>
        /// jid stays -1 when the dictionary is null, but TryGetValue sets it to 0 when the pair is
        /// absent.
        /// </summary>
        public bool GetActiveSolidJointNode(ValueTuple<int, int> nid_tetid, out int jid)
        {
            jid = -1;
            return _nIDTetID2GlobalSolidJID != null &&
                _nIDTetID2GlobalSolidJID.TryGetValue(nid_tetid, out jid);
        }

        /// <summary>
        /// Null until GetSolidElementNodeStaging has run, and null again after a run that leaves
        /// the dictionary empty.
        /// </summary>
        public KeyedHashset<int, int> ActiveSolidNID2JIDs
        {
            get { return _activeSolidNID2JIDs; }
        }

        public Dictionary<int, int> ActiveSolidJID2NID
        {
            get { return _activeSolidJID2NID; }
        }

        /// <summary>
        /// Restore unjointed nodes to and store solid jointed nodes geometries
        /// (Nodes perserved in JointTracker) to SolidElements.
        /// </summary>
        public Dictionary<int, ElementBase> GetSolidElementNodeStaging(Stage s)
        {
            var updated_ses = new Dictionary<int, ElementBase>();
            RestoreSolidUnjointed(s, updated_ses);  // must before storeActiveSolidJIDs
            StoreActiveSolidJIDs(s, updated_ses);

            // The maps are rebuilt after both steps, so they show this stage's state only once the
            // call returns.
            UpdateActiveSolidJointNodes();

            return updated_ses;
        }

        protected bool UpdateActiveSolidJointNodes()
        {
            // The non-short-circuit & runs both builders even when the first fails, so both fields
            // are reassigned on every call.
            return activeSolidJointNodes(out _activeSolidNID2JIDs) &
                activeSolidJointedToOriginal(out _activeSolidJID2NID);
        }

        protected bool activeSolidJointNodes(out KeyedHashset<int, int> nid2jids)
        {
            nid2jids = null;
            if (_nIDTetID2GlobalSolidJID == null ||
                !_nIDTetID2GlobalSolidJID.Any())
                return false;

            nid2jids = new KeyedHashset<int, int>();
            foreach (var kv in _nIDTetID2GlobalSolidJID)
            {
                // Tet ids are dropped: a node jointed in two elements to 101 and 102 maps to {101,
                // 102}.
                nid2jids.Add(kv.Key.Item1, kv.Value);
            }
            return nid2jids.Any();
        }

        protected bool activeSolidJointedToOriginal(out Dictionary<int, int> jid2nid)
        {
            jid2nid = null;
            if (_nIDTetID2GlobalSolidJID == null ||
                !_nIDTetID2GlobalSolidJID.Any())
                return false;

            jid2nid = new Dictionary<int, int>();
            foreach (var kv in _nIDTetID2GlobalSolidJID)
            {
                // Only the first node seen for a joint id is kept, so which node wins follows the
                // dictionary's enumeration order.
                if (!jid2nid.ContainsKey(kv.Value))
                    jid2nid.Add(kv.Value, kv.Key.Item1);
            }
            return jid2nid.Any();
        }

        /// <summary>
        /// Store those solid joints are active at current stage into staged JointTracker
        /// Call after RestoreSolidUnjointed
        /// </summary>
        protected void StoreActiveSolidJIDs(Stage stage, Dictionary<int, ElementBase> updated_ses)
        {
            if (stage == null || updated_ses == null || _ssj == null)
                return;
            SolidJointer sj;
            if (!_ssj.Stage2SolidJointer.TryGetValue(stage, out sj))
                return;
            if (sj?.ActiveJointNodes == null || sj.NID2SolidJointNodes == null)
                return;

            foreach (var nid in sj.ActiveJointNodes)
            {
                List<SolidJointNode> sjns;
                if (!sj.NID2SolidJointNodes.TryGetValue(nid, out sjns))
                    continue;
                foreach (var sjn in sjns)
                {
                    // serve o coupling nodes            
                    if (sjn.Coupled || sjn.GlobalJID == -1 || sjn.TetIDs == null)
                        continue;

                    // Coupled nodes, nodes without a global joint id (-1) and nodes without
                    // elements were skipped above, so only these pairs gain an entry.
                    foreach (var tetid in sjn.TetIDs)
                    {
                        var nid_tetid = new ValueTuple<int, int>(nid, tetid);
                        int nid1;
                        // consume removes any entry left for this pair and yields its old joint
                        // id, which becomes the element's initial id; otherwise the node id is
                        // used. Removing first keeps the Add below from meeting an existing key,
                        // which Dictionary.Add rejects with an exception.
                        var consumejid = consume(nid_tetid, out nid1) ? nid1 : nid;

                        ElementBase eb;
                        // Elements are keyed by tet id and created on first use, so the restore
                        // and store steps for one tet write into the same element.
                        if (!updated_ses.TryGetValue(nid_tetid.Item2, out eb))
                            updated_ses.Add(nid_tetid.Item2, eb = new PermanentElement(nid_tetid.Item2));

                        // A pair first jointed to 101 goes from node 7 to 101; one moving from
                        // joint 101 to 205 goes from 101 to 205.
                        eb.SetInitialByNodeID(nid, consumejid);
                        eb.SetUpdatedByNodeID(nid, sjn.GlobalJID);

                        _nIDTetID2GlobalSolidJID.Add(nid_tetid, sjn.GlobalJID);
                    }
                }
            }
        }

        /// <summary>
        /// Restore those solid joints are unjointed at previous stage
        /// Call before storeActiveSolidJIDs
        /// </summary>
        protected bool RestoreSolidUnjointed(Stage stage, Dictionary<int, ElementBase> updated_ses)
        {
            // With no previous stage, meaning the first stage or one not in the map, nothing is
            // restored and the result is false.
            var pre_stage = previousStage(stage);
            if (pre_stage == null || _ssj == null || updated_ses == null)
                return false;

            // get active joints at current stage
            var cur_stage_active = new HashSet<ValueTuple<int, int>>();
            // Collects pairs that are jointed again at this stage, so restore leaves them for
            // StoreActiveSolidJIDs to consume and replace; a coupled node reuses its partner's
            // joint id, so its pair keeps the entry it has.
            SolidJointer sj = null;
            if (_ssj.Stage2SolidJointer.TryGetValue(stage, out sj) &&
                sj.ActiveJointNodes != null)
            {
                foreach (var nid in sj.ActiveJointNodes)
                {
                    List<SolidJointNode> sjns;
                    if (!sj.NID2SolidJointNodes.TryGetValue(nid, out sjns))
                        continue;
                    foreach (var sjn in sjns.Where(sjn => sjn?.TetIDs != null && sjn.GlobalJID != -1))
                    {
                        foreach (var tetid in sjn.TetIDs)
                            cur_stage_active.Add(new ValueTuple<int, int>(nid, tetid));
                    }
                }
            }

            // find nodes in previous stage not in current stage
            if (!_ssj.Stage2SolidJointer.TryGetValue(pre_stage, out sj))
                return false;
            // Every joint node of the previous stage is scanned, not only the active ones; consume
            // skips pairs that have no stored entry.
            foreach (var kv in sj.NID2SolidJointNodes)
            {
                var nid = kv.Key;
                foreach (var sjn in kv.Value.Where(sjn => sjn?.TetIDs != null))
                {
                    foreach (var tetid in sjn.TetIDs)
                    {
                        // Unless the pair is active again, its entry is removed and its old joint
                        // id is kept in jid.
                        var nid_tetid = new ValueTuple<int, int>(nid, tetid);
                        int jid;
                        // precedence serve for active joints over to restore
                        if (cur_stage_active.Contains(nid_tetid) ||
                            !consume(nid_tetid, out jid))
                            continue;

                        ElementBase eb;
                        if (!updated_ses.TryGetValue(nid_tetid.Item2, out eb))
                            updated_ses.Add(nid_tetid.Item2, eb = new PermanentElement(nid_tetid.Item2));

                        // The element's node is pointed from the joint id back to the node id, for
                        // example from 101 to 7. A failed set returns false at once, and elements
                        // and entries changed so far stay as they are.
                        if (!eb.SetInitialByNodeID(nid, jid) ||
                            !eb.SetUpdatedByNodeID(nid, nid))
                            return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each entry is used once because it is removed when read; on any miss jid stays
        /// INVALID_NODE and the result is false.
        /// </summary>
        protected bool consume(ValueTuple<int, int> nid_tetid, out int jid)
        {
            jid = INVALID_NODE;
            int nid;
            if (MeshUtility.IsInvalid(nid_tetid) ||
                _nIDTetID2GlobalSolidJID == null ||
                !_nIDTetID2GlobalSolidJID.TryGetValue(nid_tetid, out nid))
                return false;

            jid = nid;
            return _nIDTetID2GlobalSolidJID.Remove(nid_tetid);
        }

        /// <summary>
        /// Null for null input, for the first stage or for a stage that initialize did not map.
        /// </summary>
        protected Stage previousStage(Stage stage)
        {
            Stage pre_stage;
            return stage != null &&
                _stageToPrevious != null &&
                _stageToPrevious.TryGetValue(stage, out pre_stage)
                ? pre_stage
                : null;
        }

        #endregion
        public const int INVALID_NODE = int.MinValue;

        protected KeyedHashset<int, int> _activeSolidNID2JIDs;
        protected Dictionary<int, int> _activeSolidJID2NID;
        protected Dictionary<ValueTuple<int, int>, int> _nIDTetID2GlobalSolidJID;
        protected Dictionary<Stage, Stage> _stageToPrevious;
        private readonly StagedSolidJointer _ssj;

        protected KeyedHashset<int, int> _nID2VirtualJIDs;
        protected Dictionary<int, int> _virtualJID2NID;

        public bool GetActiveVirtualJIDFromNID(int nid, out HashSet<int> jids)
        {
            jids = null;
            return _nID2VirtualJIDs != null &&
                _nID2VirtualJIDs.TryGetValue(nid, out jids);
        }
    }
}
