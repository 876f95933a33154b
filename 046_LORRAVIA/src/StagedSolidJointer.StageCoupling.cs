/*
 * Builds a separate solid jointer for each construction stage from the parts active in that stage,
 * then links the joint nodes of consecutive stages into one coupling map. JointMesh collects the
 * joint geometry nodes through the GUI dispatcher and derives an ordered list of distinct stages.
 * For each stage it creates a jointer that blacklists excavated elements, except those lying on
 * interfaces of active parts. processJointedNodes then compares each stage with the one before it,
 * activates or deactivates nodes, numbers them and records couplings. Serialization writes the
 * stage-to-jointer map and the couplings as UIDs; reading rebuilds both, or recomputes the
 * couplings for older files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA.StageFactors;
using EntityOperators;
using EntityOperators.Map;
using Deswik.Serialization;

namespace LORRAVIA
{
    public class
        StagedSolidJointer : SolidJointerBase,
                             ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Set only as the out result of ConstructStage2HeadOfInterval; its keys come from the
        /// stages in Stage2SolidJointer.
        /// </summary>
        protected Dictionary<Stage, Stage> _stage2HeadOfInterval;

        #region Foundation

        /// <summary>
        /// Returns null instead of an instance when the mesher or the graph is null; the optional
        /// worker is only passed on to RunOnGUIIfPossible.
        /// </summary>
        public static StagedSolidJointer Create(IMesher3D m, CAD3DGraph g,
                                                RFCBackgroundWorker bw = null)
        {
            return (m != null && g != null) ? new StagedSolidJointer(m, g, bw) : null;
        }

        private RFCBackgroundWorker _bw;

        protected StagedSolidJointer(IMesher3D m, CAD3DGraph g,
                                     RFCBackgroundWorker bw) :
            base(m, g)
        {
            _bw = bw;
        }

        #endregion
        /// <summary>
        /// Returns false if the project has no stages, the node query fails, the mesh has no
        /// elements, the parts cannot be resolved, or any step for a stage fails.
        /// </summary>
        public bool JointMesh()
        {
            if (Proj?.Stages == null) return false;

            List<GeometryNode> gns = null;
            if (!RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() =>
            {
                gns = JointGeometryNodes(Graph);
                return gns != null;
            }), _bw)) return false;

            // Reset before the early return, so a model without joint durations ends with an empty
            // map rather than a stale or null one.
            Stage2SolidJointer = new Dictionary<Stage, SolidJointer>();
            if (!gns.Any(gn => gn is IJointDuration))
            {
                return true;
            }

            // Each element is reduced to a tuple of its first four node IDs, which is then passed
            // to every stage's CreateJointInfo.
            var tTs = Mesher.Elements?.Select(e => (e[0], e[1], e[2], e[3])).ToArray();
            if (tTs == null) return false;

            IEnumerable<JointablePart> jps;
            if (!GetJointedParts(gns.OfType<IJointable>(),
                                 Mesher, Proj, Graph, out jps)) return false;

            // Both stage bounds of every part, without the sentinel stages, deduplicated and
            // sorted by the project's stage order; the query is lazy and is evaluated by the
            // foreach below.
            var stages = jps.SelectMany(part => new[]
            {
                part?.InstallStage, part?.RemovalStage
            }).WhereInstanced()
                            .Where(stage => stage != Stage.BEFORE_FIRST &&
                                            stage != Stage.AFTER_LAST)
                            .Distinct()
                            .OrderBy(stage => stage, new StageComparer(Proj));

            var jgeometries = UnconditionallyEnforcedJointGeometries;
            var activeLeaves = Graph.getExternalVolumeLeaves().Where(gn => gn.Role != CAD3DGraph.CONSTRUCTION_ROLE).ToArray();
            foreach (var stage in stages)
            {
                var jp = new KeyedList<string, JointablePart>();
                foreach (var part in jps)
                {
                    // A part is active when install <= stage < removal: a part installed at S2 and
                    // removed at S4 is included at S2 and S3 but not at S4.
                    if (!Proj.lessThan(stage, part.InstallStage) &&
                        !Proj.lessThanOrEqual(part.RemovalStage, stage))
                    {
                        // Parts are grouped by UID; the values are collections, which is why they
                        // are flattened with SelectMany below.
                        jp.Add(part.UID, part);
                    }
                }

                var sj = SolidJointer.Create(Mesher, Graph);
                if (sj == null) return false;

                // b) Remove blacklisted
                var blacklisted = new HashSet<int>(
                    activeLeaves
                        .Where(leaf => leaf.AppliedProperties[stage] is MaterialProperty material
                                       && material.isExcavated).Select(gn => gn.UID).SelectMany(uid => Mesher.GetMeshElements(uid)));

                // Elements on the interfaces of active parts are taken off the blacklist, so they
                // still get joints even where the volume is excavated.
                var valid_tetids = LinerInterfaceAux.GetElementsOnInterfaces(Mesher, Graph, jp.Values.SelectMany(parts => parts).ToList());
                blacklisted.RemoveWhere(eID => valid_tetids.Contains(eID));
                if (!sj.CreateJointInfo(jp, tTs,
                    blacklisted,
                                        jgeometries)) return false;
                Stage2SolidJointer.Add(stage, sj);
            }
            // True if any part is a liner geometry node; this lets the result succeed even when no
            // joint ID was produced.
            bool pJointNodes = jps.Any(p => Graph.getNodeFromID(p.UID) is LinerGeometryNode);

            #region Coupling

            CoupledSolidJointNodes = new Dictionary<SolidJointNode, SolidJointNode>();


            // Because | binds tighter than && in C#, the last term reads (MaxJID >= 0) |
            // pJointNodes. ConstructStage2HeadOfInterval runs only when coupling succeeded and at
            // least one stage jointer exists.
            return processJointedNodes() &&
                   Stage2SolidJointer.Any() &&
                   ConstructStage2HeadOfInterval() &&
                   StagedSolidJointerExtension.MaxJID(this) >= 0 | pJointNodes;

            #endregion
        }

        /// <summary>
        /// Each part is listed under both its install stage and its removal stage; the method
        /// returns false only when parts is null.
        /// </summary>
        public static bool Stage2Parts(IEnumerable<JointablePart> parts,
                                       out KeyedList<Stage, JointablePart> stage2parts)
        {
            stage2parts = null;
            if (parts == null) return false;

            stage2parts = new KeyedList<Stage, JointablePart>();
            foreach (var part in parts)
            {
                stage2parts.Add(part.InstallStage, part);
                stage2parts.Add(part.RemovalStage, part);
            }

            return stage2parts != null;
        }

        /// <summary>
        /// Treats the enumeration order of Stage2SolidJointer as the stage sequence, and JointMesh
        /// adds entries in sorted stage order. Each jointer is compared with the previous one, and
        /// couplings build up in CoupledSolidJointNodes.
        /// </summary>
        protected bool processJointedNodes()
        {
            if (Stage2SolidJointer == null) return false;

            if (!Stage2SolidJointer.Any()) return true;
            // Joint nodes are numbered from the mesh's node count upward; the out value carries
            // the running maximum into the next stage, so the numbers never overlap across stages.
            var maxnid = Mesher.Nodes.Count;

            SolidJointer psj = null;
            foreach (var sjStage in Stage2SolidJointer)
            {
                var sj = sjStage.Value;
                // For the first stage, every joint node ID of its jointer is active. Later stages
                // use the result of the diff instead.
                IEnumerable<int> activeJNids = psj != null ? null : sj?.NID2SolidJointNodes?.Keys;
                var newSJNodeCouple = new Dictionary<SolidJointNode, SolidJointNode>();
                if (psj != null)
                {
                    if (!DiffJoints(psj, sj, out var added, out var changed,
                                    out var preserved, out var rmved,
                                    out newSJNodeCouple)) return false;

                    // The union covers every key of the current jointer; IDs missing from it are
                    // deactivated on the previous jointer instead.
                    activeJNids = added.Union(changed).Union(preserved);
                    if (rmved.Any() && !psj.DeactivateNodes(rmved))
                        return false;
                }

                if (!sj.ActivateNodes(activeJNids) ||
                    !sj.LocalNumberingOfJointNodes(activeJNids,
                                                   newSJNodeCouple,
                                                   maxnid, out maxnid)) return false;

                // For the first stage newSJNodeCouple is empty, so nothing is stored.
                if (!storeCoupling(newSJNodeCouple)) return false;

                psj = sj;
            }
            return true;
        }

        /// <summary>
        /// Fails on a key that is already present; entries added earlier in the same call are kept.
        /// </summary>
        protected bool storeCoupling(
            Dictionary<SolidJointNode, SolidJointNode> coupling)
        {
            if (CoupledSolidJointNodes == null || coupling == null)
                return false;

            foreach (var pair in coupling)
            {
                if (CoupledSolidJointNodes.ContainsKey(pair.Key))
                {
                    return false;
                }
                CoupledSolidJointNodes.Add(pair.Key, pair.Value);
            }
            return true;
        }
        /// <summary>
        /// Sorts the joint node IDs of a (earlier) and b (later): a {1,2,3} and b {2,3,4} give
        /// removed {1} and added {4}, and 2 and 3 are tested for change.
        /// </summary>
        public static bool DiffJoints(SolidJointer a, SolidJointer b,
                                      out ICollection<int> added,
                                      out ICollection<int> changed,
                                      out ICollection<int> preserved,
                                      out ICollection<int> rmved,
                                      out Dictionary<SolidJointNode, SolidJointNode>
                                          coupling)
        {
            added = null;
            changed = null;
            preserved = null;
            coupling = null;
            rmved = null;

            var akeys = a?.NID2SolidJointNodes?.Keys;
            var bkeys = b?.NID2SolidJointNodes?.Keys;
            if (akeys == null || bkeys == null) return false;

            var inter = akeys.Intersect(bkeys);
            rmved = akeys.Except(inter).ToArray();
            added = bkeys.Except(inter).ToArray();
            changed = new List<int>();
            preserved = new List<int>();
            coupling = new Dictionary<SolidJointNode, SolidJointNode>();

            foreach (var nid in inter)
            {
                var daid = a.NID2SolidJointNodes[nid];
                var dbid = b.NID2SolidJointNodes[nid];

                // Did the CzM link change?
                var aid = daid.SelectMany(sjn => sjn.TetIDs).Distinct();
                var bid = dbid.SelectMany(sjn => sjn.TetIDs).Distinct();
                if (aid.Count() != bid.Count() || aid.Intersect(bid).Count() != aid.Count())
                {
                    changed.Add(nid);
                }
                else preserved.Add(nid);

                // Couplings are built for every shared ID, whether it changed or not.
                if (!coupleSolidJointNodes(coupling, daid, dbid)) return false;
            }

            return added != null && rmved != null &&
                   changed != null && preserved != null;
        }

        /// <summary>
        /// Pairing is left to SolidJointNodeCoupler; a key that is already in sjn2sjn aborts with
        /// false.
        /// </summary>
        protected static bool coupleSolidJointNodes(
            Dictionary<SolidJointNode, SolidJointNode> sjn2sjn,
            IEnumerable<SolidJointNode> a, IEnumerable<SolidJointNode> b)
        {
            if (sjn2sjn == null || a == null || b == null ||
                !SolidJointNodeCoupler.CoupleNodes(a, b, out var d))
                return false;

            foreach (var pair in d)
            {
                if (sjn2sjn.ContainsKey(pair.Key)) return false;
                sjn2sjn.Add(pair.Key, pair.Value);
            }
            return true;
        }

        /// <summary>
        /// Selects project stages that match any node's joint install or removal stage, as the
        /// flags allow; the result is a lazy query that is evaluated again on every enumeration.
        /// </summary>
        public static bool GetStages(IStagedProject proj, IEnumerable<GeometryNode> gns,
                                     out IEnumerable<Stage> stages,
                                     bool install = true, bool remove = true)
        {
            stages = null;
            if (gns == null || !gns.Any()) return false;

            stages = proj?.Stages?.Where(stage =>
                gns.Any(gn => (install && (gn as IJointDuration).JointInstallStage == stage
                               || remove && (gn as IJointDuration).JointRemovalStage == stage)));

            return stages != null && stages.Any();
        }
        public bool ConstructStage2HeadOfInterval()
        {
            return Proj.ConstructStage2HeadOfInterval(Stage2SolidJointer?.Keys,
                                                      out _stage2HeadOfInterval);
        }

        /// <summary>
        /// A null argument clears the current map instead of replacing it; otherwise the passed
        /// dictionary itself is stored.
        /// </summary>
        public void SetStage2JElement(Dictionary<Stage, Dictionary<int, ElementBase>> s2e)
        {
            if (s2e == null)
            {
                Stage2JElements.Clear();
                return;
            }

            Stage2JElements = s2e;
        }

        private Dictionary<Stage, Dictionary<int, ElementBase>> Stage2JElements = new Dictionary<Stage, Dictionary<int, ElementBase>>();

        /// <summary>
        /// Asks the tracker for the element staging of every project stage and keeps only non-empty
        /// results, so the entries follow Proj.Stages order; always returns true.
        /// </summary>
        public bool ConstructStage2JElements()
        {
            Stage2JElements.Clear();
            var jt = StagedJointTracker.Create(this);
            foreach (var stage in Proj.Stages)
            {
                var s2e = jt.GetSolidElementNodeStaging(stage);
                if (s2e != null && s2e.Any())
                {
                    Stage2JElements[stage] = s2e;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts from nid and walks the staged elements up to stage s. When an element's initial
        /// ID equals the current jid, jid becomes the updated ID, so mappings chain: 5→9 at stage
        /// A, then 9→14 at stage B, gives 14 for an s at or after B. Returns true only if the final
        /// ID differs from nid.
        /// </summary>
        public bool GetActiveJNID(int nid, int eid, Stage s, out int jid)
        {
            jid = nid;

            foreach (var sje in Stage2JElements)
            {
                var stage = sje.Key;
                var dict = sje.Value;
                if (dict != null && dict.Any())
                {
                    // The break assumes entries are in stage order, as ConstructStage2JElements
                    // inserts them.
                    if (Proj.lessThan(s, stage)) break;

                    if (dict.TryGetValue(eid, out var e))
                    {
                        foreach (var (_, ijid, ujid) in e.GetInitialAndUpdated())
                        {
                            var jjid = ijid;
                            if (jjid == jid)
                            {
                                jid = ujid;
                                break;
                            }
                        }
                    }
                }
            }


            return jid != nid;
        }

        #region Accessors

        /// <summary>
        /// Built from node pairs between consecutive stages by processJointedNodes, or read back
        /// from a file.
        /// </summary>
        public Dictionary<SolidJointNode, SolidJointNode> CoupledSolidJointNodes { get; private set; }

        /// <summary>
        /// UIDs of the liner nodes among the joint geometry nodes, queried through the GUI
        /// dispatcher; null if the node list is null.
        /// </summary>
        public IEnumerable<string> UnconditionallyEnforcedJointGeometries
        {
            get
            {
                IEnumerable<string> uids = null;
                RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() =>
                {
                    var gns = JointGeometryNodes(Graph);
                    uids = gns?.OfType<LinerGeometryNode>().Select(gn => gn.UID);
                }), _bw);

                return uids;
            }
        }

        public Dictionary<Stage, Stage> Stage2HeadOfInterval => _stage2HeadOfInterval;

        public Dictionary<Stage, SolidJointer> Stage2SolidJointer { get; set; }

        #endregion

        #region Scripting

        /// <summary>
        /// Readers compare this stored version with 1.001 to decide whether the coupling block is
        /// present.
        /// </summary>
        public const double STAGED_SOLID_JOINTER_FILE_VERSION = 1.002;

        public const string STAGED_SOLID_JOINTER_FILE_VERSION_LABEL =
            "STAGED_SOLID_JOINTER_FILE_VERSION_LABEL";

        /// <summary>
        /// Layout: version metadata, then either the null sentinel or the label, count and (stage
        /// UID, jointer) pairs, followed by the coupling block.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(
            SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return shObject;

            shDoc.addVersionMetadata(STAGED_SOLID_JOINTER_FILE_VERSION_LABEL,
                                     STAGED_SOLID_JOINTER_FILE_VERSION, "F3");
            if (Stage2SolidJointer == null)
            {
                // The sentinel string marks a null map; fromSerialObject checks for the same
                // literal, and no coupling block follows.
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                return shObject;
            }

            shObject.Write(nameof(Stage2SolidJointer));
            shObject.Write(Stage2SolidJointer.Count);
            foreach (var pair in Stage2SolidJointer)
            {
                shObject.Write(pair.Key.UID);
                pair.Value.toSerialObject(shObject, shDoc);
            }

            writeCoupledSolidJointNodes(shObject, shDoc);

            return shObject;
        }

        /// <summary>
        /// Stages are resolved by UID through Proj, so a missing project throws. The label read
        /// first is compared only against the sentinel.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject,
                                     SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;

            if (Proj == null) throw new Exception();
            // now read
            string label;
            if ((label = shObject.ReadString()) == null ||
                label.Equals("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")) return;

            var count = shObject.ReadInt32();
            Stage2SolidJointer = new Dictionary<Stage, SolidJointer>(count);
            for (int i = 0; i < count; i++)
            {
                var stage = Proj.GetStage(shObject.ReadString());
                var sj = SolidJointer.Create(Mesher, Graph);
                if (sj != null)
                {
                    sj.fromSerialObject(shObject, shDoc);
                    // An unknown or duplicate stage drops the jointer, but its data has already
                    // been read, so the stream stays aligned.
                    if (stage != null && !Stage2SolidJointer.ContainsKey(stage))
                    {
                        Stage2SolidJointer.Add(stage, sj);
                    }
                }
            }

            // Head-of-interval is rebuilt from the loaded keys before the couplings, because older
            // files recompute couplings from Stage2SolidJointer.
            ConstructStage2HeadOfInterval();
            readCoupledSolidJointNodes(shObject, shDoc);
        }

        /// <summary>
        /// Writes the label, the count and one UID pair per entry; a null or empty UID is written
        /// as the sentinel, and such pairs still count.
        /// </summary>
        protected void writeCoupledSolidJointNodes(SerialHierarchicalObjectElement shObject,
                                                   SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;
            if (CoupledSolidJointNodes == null)
            {
                shObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                return;
            }
            shObject.Write(nameof(CoupledSolidJointNodes));
            shObject.Write(CoupledSolidJointNodes.Count);
            foreach (var pair in CoupledSolidJointNodes)
            {
                var a = pair.Key.UID;
                var b = pair.Value?.UID;
                shObject.Write(string.IsNullOrEmpty(a) ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : a);
                shObject.Write(string.IsNullOrEmpty(b) ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : b);
            }
        }

        protected void readCoupledSolidJointNodes(SerialHierarchicalObjectElement shObject,
                                                  SerialHierarchicalDocumentWithMetadata shDoc)
        {
            if (shObject == null || shDoc == null) return;


            // versions prior to 1.001 did not have CoupledSolidJointNodes - calculate
            var v = shDoc.getVersionMetadata(STAGED_SOLID_JOINTER_FILE_VERSION_LABEL);
            // A missing version reads as NaN and becomes -1, so it takes the recompute path.
            v = double.IsNaN(v) ? -1.0 : v;
            if (v < 1.001)
            {
                // Recomputing re-runs processJointedNodes, which also activates, deactivates and
                // renumbers joint nodes on the loaded jointers.
                CoupledSolidJointNodes = new Dictionary<SolidJointNode, SolidJointNode>();
                processJointedNodes();
                return;
            }

            if (shObject.ReadString() == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") return;

            // A lookup from UID to joint node across the stage jointers; if it fails, all pairs
            // are still read but none are stored.
            var found = StagedSolidJointerExtension.UID2SolidJointNode(this, out var uID2SolidJointNode);

            var count = shObject.ReadInt32();
            CoupledSolidJointNodes = new Dictionary<SolidJointNode, SolidJointNode>(count);
            for (int i = 0; i < count; i++)
            {
                var uIDA = shObject.ReadString();
                var uIDB = shObject.ReadString();
                // Both strings are always read to keep the count aligned; pairs with a sentinel,
                // an unknown UID or a key already present are skipped.
                if (uIDA != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" &&
                    uIDB != "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
                {
                    if (found && uID2SolidJointNode.TryGetValue(uIDA, out var sjnA) &&
                        uID2SolidJointNode.TryGetValue(uIDB, out var sjnB))
                        if (!CoupledSolidJointNodes.ContainsKey(sjnA))
                        {
                            CoupledSolidJointNodes.Add(sjnA, sjnB);
                        }
                }
            }
        }

        #endregion
    }
}
