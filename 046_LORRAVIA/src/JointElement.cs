/*
 * Represents one joint element built on a mesh face. Node ids on one side are in nIDs and on the
 * other in jIDs, alongside install and removal stages and a per-stage record of the combined node
 * list used for computing and results. The data constructor records that list for the install
 * stage right away. Deserializing requires the project constructor first, because stored stage
 * UIDs are resolved through Proj. Reads must follow the exact write order, and later fields are
 * gated by the version stored in the document metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators;
using UnitParsingConverter;

namespace LORRAVIA
{
    public class JointElement : IJointElement, IStagedElement, IElement, ISerialHierarchicalConvertible
    {
        #region Ser/des IO

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Writes a count followed by that many ids; null and empty lists both write just a 0,
            // so the reader always sees a count.
            void write_nids(IList<int> nids)
            {
                int count = ((nids == null) || (!nids.Any())) ? 0 : nids.Count;
                shObject.Write(count);
                if (count > 0)
                {
                    foreach (int n in nids)
                    {
                        shObject.Write(n);
                    }
                }
            }

            if (shObject == null)
                return shObject;

            shObject.Write(eID);
            shObject.WriteStringExtension(uID);
            shObject.Write(subEntityIdx);
            write_nids(nIDs);
            write_nids(jIDs);
            // A missing stage is stored as the AFTER_LAST UID rather than an empty string.
            shObject.Write(string.IsNullOrEmpty(install_stage?.UID) ? Stage.AFTER_LAST.UID : install_stage.UID);
            shObject.Write(string.IsNullOrEmpty(remove_stage?.UID) ? Stage.AFTER_LAST.UID : remove_stage.UID);

            write_nids(Unjointed);

            // Layout is a count, then for each entry the stage UID followed by its id list in
            // write_nids format.
            shObject.Write((NodeIDUpdates == null) ? 0 : NodeIDUpdates.Count); //Number of Stage2NodeIDs to follow        
            foreach (var s2i in NodeIDUpdates)
            {
                shObject.Write(s2i.Key.UID);

                write_nids(s2i.Value);
            }
            
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            void read_nids(List<int> nids)
            {
                int count = shObject.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    nids.Add(shObject.ReadInt32());
                }
            }

            if (shObject == null || shDoc == null)
                return;

            // A missing version reads as NaN and is treated as 0. Only version 1.0 and later
            // streams contain the Unjointed list and the per-stage updates that follow.
            double v = shDoc.getVersionMetadata("RFC_JOINT_ELEMENT_VERSION_LABEL");
            v = double.IsNaN(v) ? 0 : v;

            eID = shObject.ReadInt32();
            uID = shObject.ReadStringExtension();
            subEntityIdx = shObject.ReadInt32();
            nIDs = new List<int>();
            jIDs = new List<int>();
            Unjointed = new List<int>();
            NodeIDUpdates = new Dictionary<Stage, IList<int>>();           

            read_nids(nIDs);
            read_nids(jIDs);

            install_stage = Proj.GetStage(shObject.ReadString());
            remove_stage = Proj.GetStage(shObject.ReadString());

            if (v >= 1.0)
            {
                read_nids(Unjointed);
                int nupdates = shObject.ReadInt32();
                for (int i = 0; i < nupdates; i++)
                {
                    Stage s = Proj.GetStage(shObject.ReadString());

                    List<int> updates = new List<int>();
                    read_nids(updates);

                    // Stages that cannot be resolved, or that repeat, are dropped. Their id lists
                    // have already been read, so the stream stays aligned.
                    if (s != null && !NodeIDUpdates.ContainsKey(s))
                        NodeIDUpdates.Add(s, updates);
                }
            }

            // Version 0 data has no stored updates, so the install-stage entry is rebuilt from the
            // nIDs and jIDs just read.
            if (v == 0.0)
            {
                NodeIDUpdates.Add(install_stage, NidsForComputeAndResults());
            }
        }

        #endregion        

        /// <summary>
        /// Passes through ids that are valid indices into nodes. Any other id is translated through
        /// j2n and must then be a valid index. Example: with 10 nodes, vids {2, 15} and j2n {15→4}
        /// give nids {2, 4}. An unmapped or out-of-range id returns false and leaves nids partly
        /// filled.
        /// </summary>
        public static bool GetOriginalNIDs(IList<int> vids, Dictionary<int, int> j2n,
                                           IReadOnlyCollection<Point3D> nodes,
                                           out List<int> nids)
        {
            nids = null;
            if (vids == null || !vids.Any() || nodes == null || j2n == null)
            {
                return false;
            }

            nids = new List<int>();

            foreach (int i in vids)
            {
                if (!nodes.IsValidReadOnlyCollectionIndex(i))
                {
                    if (j2n == null || !j2n.TryGetValue(i, out int ni))
                    {
                        return false;
                    }

                    if (!nodes.IsValidReadOnlyCollectionIndex(ni))
                    {
                        return false;
                    }

                    nids.Add(ni);
                }
                else
                {
                    nids.Add(i);
                }
            }

            return (nids != null) && nids.Count == vids.Count;
        }

        /// <summary>
        /// Stores the current combined node list under stage s only once. The BEFORE_FIRST and
        /// AFTER_LAST sentinels, stages already recorded, and unsupported node counts all return
        /// false.
        /// </summary>
        public bool UpdateNodeIDs(Stage s)
        {
            if (s == null || NodeIDUpdates == null || s == Stage.BEFORE_FIRST || s == Stage.AFTER_LAST)
                return false;
            if (NodeIDUpdates.ContainsKey(s))
                return false;

            IList<int> nids = NidsForComputeAndResults();

            if (nids == null)
                return false;

            NodeIDUpdates.Add(s, nids);

            return true;
        }
        
        public JointElement(int tetid, string uid, int fidx, List<int> unjointed, List<int> nids, List<int> jids, Stage install, Stage remove)
        {
            eID = tetid;
            uID = uid;
            subEntityIdx = fidx;
            Unjointed = unjointed;
            nIDs = nids;
            jIDs = jids;
            install_stage = install;
            remove_stage = remove;
            UpdateNodeIDs(install);
        }        

        /// <summary>
        /// Used before fromSerialObject, which needs Proj to turn stored UIDs back into stages.
        /// </summary>
        public JointElement(IStagedProject proj)
        {
            Proj = proj;
        }

        /// <summary>
        /// For 3-node faces returns nIDs then jIDs. For 6-node faces it groups the first three of
        /// each side before the rest: nIDs {1..6} and jIDs {11..16} give
        /// {1,2,3,11,12,13,4,5,6,14,15,16}. Returns null when the shape is unsupported.
        /// </summary>
        public IList<int> NidsForComputeAndResults()
        {
            if (!isElementTypeSupported)
                return null;
            if (nIDs.Count != 3)
            {
                return Enumerable.Take(nIDs, 3)
                                 .Concat(Enumerable.Take(jIDs, 3))
                                 .Concat(Enumerable.Skip(nIDs, 3))
                                 .Concat(Enumerable.Skip(jIDs, 3)).ToArray();
            }
            return nIDs.Concat(jIDs).ToArray();
        }

        /// <summary>
        /// Both sides must be present with equal counts of 3 or 6.
        /// </summary>
        protected bool isElementTypeSupported => nIDs != null && jIDs != null && nIDs.Count == jIDs.Count && (nIDs.Count == 3 || nIDs.Count == 6);

        #region Public Interface

        public int eID { get; set; } = -1;

        public List<int> jIDs { get; private set; }

        public List<int> nIDs { get; private set; }

        public List<int> Unjointed { get; private set; }

        public string uID { get; private set; }

        public int subEntityIdx { get; private set; } = -1;

        /// <summary>
        /// Keyed by stage; each value is the NidsForComputeAndResults output captured when that
        /// stage was recorded.
        /// </summary>
        public Dictionary<Stage, IList<int>> NodeIDUpdates { get; private set; } = new Dictionary<Stage, IList<int>>();

        public bool IsValid => !string.IsNullOrEmpty(uID) && isElementTypeSupported && install_stage != null && remove_stage != null && eID != -1 && subEntityIdx != -1;

        public Stage install_stage { get; private set; }

        public Stage remove_stage { get; private set; }

        public IStagedProject Proj { get; private set; }

        #endregion
    }
}
