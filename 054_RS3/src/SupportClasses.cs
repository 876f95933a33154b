/*
 * Holds the beam and bolt support elements of a staged model: geometry points, mesh node IDs, an
 * element ID, and install and remove stages. Beams also hold a normal, liner connections and
 * per-stage node maps. Each type writes itself with toSerialObject and reads back with one of two
 * fromSerialObject overloads, one for the hierarchical serial format and one for a BinaryReader,
 * and each read must follow the field order of the write. Objects being read are built with the
 * IStagedProject constructor, because stage UIDs are turned back into Stage objects through that
 * project. Beams keep their starting node IDs in nIDs_unjointed so DoBeamLinerConnection can
 * always remap from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORRAVIA;
using devDept.Geometry;
using System.IO;
using TunnelProfilerModel;
using devDept.Eyeshot.Entities;
using Serilog;

namespace RS3
{
    #region
    public class BeamElement : ISupportElement
    {
        /// <summary>
        /// MESHCONFORMING beams take their node IDs from the constructor, while EMBEDDED beams
        /// start with -1 for every node.
        /// </summary>
        public enum BeamElementType { MESHCONFORMING, EMBEDDED }
        public int bID { get; private set; }
        public BeamElementType type { get; private set; }
        /// <summary>
        /// -1 after construction; the public setter lets other code assign it.
        /// </summary>
        public int eID { get; set; }
        public Stage install_stage { get; private set; }
        public Stage remove_stage { get; private set; }
        public List<Point3D> nodes { get; private set; }
        /// <summary>
        /// Current node IDs, which DoBeamLinerConnection may replace with liner node IDs.
        /// </summary>
        public List<int> nIDs { get; set; }
        // property to cache the node ids before liner connection
        public IReadOnlyList<int> nIDs_unjointed { get; private set; }

        // liner connection
        // key: nID
        // value: <lining_cx_i, uid of cxn element>
        public IReadOnlyDictionary<int, Tuple<string, string>> lnr_cnx_uid { get; private set; } = new Dictionary<int, Tuple<string, string>>();

        public Vector3D normal { get; private set; }

        /// <summary>
        /// Per-stage node ID to node ID maps, merged by AddStaging and stored only in the 3.013
        /// section of the serial format.
        /// </summary>
        private Dictionary<Stage, IReadOnlyDictionary<int, int>> _stage2nids = new Dictionary<Stage, IReadOnlyDictionary<int, int>>();
        public IReadOnlyDictionary<Stage, IReadOnlyDictionary<int, int>> stage2nids { get { return _stage2nids; } }

        /// <summary>
        /// nIDs_unjointed is a separate copy of the starting nIDs, so later edits to nIDs leave it
        /// intact. For an EMBEDDED beam _nIDs is ignored, and a beam with three nodes gets [-1, -1,
        /// -1].
        /// </summary>
        public BeamElement(BeamElementType _type, int _bid, List<Point3D> _nodes, List<int> _nIDs, Stage _install, Stage _remove, Vector3D _normal)
        {
            bID = _bid;
            type = _type;
            eID = -1;
            nodes = _nodes;
            nIDs = type == BeamElementType.MESHCONFORMING ? new List<int>(_nIDs) : new List<int>(Enumerable.Repeat(-1, nodes.Count).ToList<int>());
            nIDs_unjointed = new List<int>(nIDs);
            install_stage = _install;
            remove_stage = _remove;
            normal = _normal;
        }

        #region serialization
        private IStagedProject proj;
        /// <summary>
        /// Builds an empty beam for reading. proj must be set here because both fromSerialObject
        /// overloads resolve stage UIDs through it.
        /// </summary>
        public BeamElement(IStagedProject _proj)
        {
            proj = _proj;
        }

        
        // add liner lining connection
        public void SetLinerElementConnection(System.Collections.Generic.Dictionary<int, System.Tuple<string, string>> lnr_cnx)
        {
            lnr_cnx_uid = lnr_cnx;
        }

        // add liner lining connection
        public void DoBeamLinerConnection(IReadOnlyDictionary<int, Dictionary<string, List<ILiningElement>>> _nID2lnrs, out List<(string, LinerElement)> beam2lnr)
        {
            // Restoring nIDs from the unjointed copy first makes repeated calls start from the
            // original IDs instead of remapping IDs that were already remapped.
            if (nIDs.Count != nIDs_unjointed.Count || !nIDs.SequenceEqual(nIDs_unjointed))
                nIDs = new List<int>(nIDs_unjointed);
            HashSet<(string, LinerElement)> altered_beams = new HashSet<(string, LinerElement)>();

            for (int i = 0; i < nIDs_unjointed.Count; i++)
            {
                int _nid = nIDs_unjointed[i];
                // if there's a liner connection
                if (_nID2lnrs!=null && _nID2lnrs.ContainsKey(_nid) && lnr_cnx_uid.ContainsKey(_nid) && _nID2lnrs[_nid].ContainsKey(lnr_cnx_uid[_nid].Item1))
                {
                    // cnx record for node _nid
                    var cnx_rec = lnr_cnx_uid[_nid];
                    // dictionary for all 
                    Dictionary<string, List<ILiningElement>> _nodelining = _nID2lnrs[_nid];
                    List<ILiningElement> _this_lining = _nodelining[cnx_rec.Item1]; 
                                        // The as cast yields null for a lining element that is not
                                        // a LinerElement, and that node is left unchanged, as is a
                                        // node whose uID is not found.
                                        LinerElement _tmp = _this_lining.FirstOrDefault(l => string.Equals(l.uID, cnx_rec.Item2)) as LinerElement;
                    if (_tmp != null)
                    {
                        altered_beams.Add((cnx_rec.Item1, _tmp));
                        // If the node appears more than once in the liner's unjointed IDs, the
                        // last match sets the value.
                        for (int j = 0; j < _tmp.nIDs_unjointed.Count; j++)
                            if (_tmp.nIDs_unjointed[j] == _nid)
                            {
                                nIDs[i] = _tmp.nIDs[j];
                            }
                    }
                }
            }
            beam2lnr = altered_beams.ToList();
        }

        /// <summary>
        /// Merges a node map into a stage: keys already present are overwritten and others are
        /// added, so {1→10, 2→20} plus {2→25, 3→30} becomes {1→10, 2→25, 3→30}. A merge builds a
        /// new dictionary and leaves both inputs unchanged, but the first map for a stage is stored
        /// as given, not copied.
        /// </summary>
        public void AddStaging(Stage s, IReadOnlyDictionary<int, int> n2n)
        {
           
            if(_stage2nids.ContainsKey(s))
            {
                // There is already information at this stage. So, just add the new mapping
                var dict = _stage2nids[s].ToDictionary(n=>n.Key, n=>n.Value);
                foreach (var _nn in n2n)
                    dict[_nn.Key] = _nn.Value;
                _stage2nids[s] = dict;
            }
            else
            {
                _stage2nids[s] = n2n;
            }
        }

        /// <summary>
        /// Writes the base fields through the normal, then the unjointed IDs and liner connections,
        /// then the stage maps keyed by stage UID, in the order fromSerialObject reads them. Both
        /// stages must be set, since their UIDs are written.
        /// </summary>
        public LORRAVIA.SerialHierarchicalObjectElement toSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(bID);
            shObject.Write((int)type);
            shObject.Write(eID);
            shObject.Write(install_stage.UID);
            shObject.Write(remove_stage.UID);
            shObject.Write(nodes.Count);
            foreach (Point3D n in nodes)
            {
                shObject.Write(n.X);
                shObject.Write(n.Y);
                shObject.Write(n.Z);
            }
            shObject.Write(nIDs.Count);
            foreach (int n in nIDs)
                shObject.Write(n);
            shObject.Write(normal.X);
            shObject.Write(normal.Y);
            shObject.Write(normal.Z);

            // written with version 3.011
            shObject.Write(nIDs_unjointed.Count);
            foreach (int n in nIDs_unjointed)
                shObject.Write(n);
            // Each connection is written as node ID, lining name and liner uID.
            shObject.Write(lnr_cnx_uid.Count);
            foreach(var knxp in lnr_cnx_uid)
            {
                shObject.Write(knxp.Key);
                // linining point cloud name
                shObject.Write(knxp.Value.Item1);
                // uid for unique lining element
                shObject.Write(knxp.Value.Item2);
            }

            #region wrteVersion 3.013
            // Each stage entry is its UID and a pair count, followed by that many key and value
            // node IDs.
            shObject.Write(_stage2nids.Count);
            foreach(var mesh_info in _stage2nids)
            {
                Stage s = mesh_info.Key;
                IReadOnlyDictionary<int, int> n2n = mesh_info.Value;
                shObject.Write(s.UID);
                shObject.Write(n2n.Count);
                foreach (var _nn in n2n)
                {
                    shObject.Write(_nn.Key);
                    shObject.Write(_nn.Value);
                }
            }
            #endregion
            return shObject;
        }

        /// <summary>
        /// Reads the base fields, then reads each later section only when the document's
        /// MESHER3D_FILE_VERSION shows it was written, so older files still load.
        /// </summary>
        public void fromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            bID = shObject.ReadInt32();
            type = (BeamElementType) shObject.ReadInt32();
            eID = shObject.ReadInt32();
            string install_stage_id = shObject.ReadString();
            string remove_stage_id = shObject.ReadString();
            // The BEFORE_FIRST and AFTER_LAST sentinels are matched by UID first. Any other UID is
            // searched for in proj.Stages, and List.Find gives null when no stage matches.
            install_stage = install_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID ? LORRAVIA.Stage.BEFORE_FIRST : install_stage_id == LORRAVIA.Stage.AFTER_LAST.UID ? LORRAVIA.Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            remove_stage = remove_stage_id == LORRAVIA.Stage.AFTER_LAST.UID ? LORRAVIA.Stage.AFTER_LAST : remove_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID ? LORRAVIA.Stage.BEFORE_FIRST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);
            int nNodes = shObject.ReadInt32();
            nodes = new List<Point3D>(nNodes);
            for (int i = 0; i < nNodes; i++)
            {
                double i_x = shObject.ReadDouble();
                double i_y = shObject.ReadDouble();
                double i_z = shObject.ReadDouble();
                Point3D n = new Point3D(i_x, i_y, i_z);
                nodes.Add(n);
            }
            int nIDsCount = shObject.ReadInt32();
            nIDs = new List<int>(nIDsCount);
            for (int i = 0; i < nIDsCount; i++)
            {
                int n = shObject.ReadInt32();
                nIDs.Add(n);
            }

            double nx = shObject.ReadDouble();
            double ny = shObject.ReadDouble();
            double nz = shObject.ReadDouble();
            normal = new Vector3D(nx, ny, nz);

            double version = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");

            // models created before this version don't have unjointed nid and liner connecton information.
            if (version >= 3.011)
            {
                int nIDs_unjointed_count = shObject.ReadInt32() ;
                List<int> _tmp = new List<int>(nIDs_unjointed_count);
                for (int i = 0; i < nIDs_unjointed_count; i++)
                {
                    int n = shObject.ReadInt32();
                    _tmp.Add(n);
                }
                this.nIDs_unjointed = _tmp;

                Dictionary<int, Tuple<string, string>> _tmp2 = new Dictionary<int, Tuple<string, string>>();
                int _nCnxToRead = shObject.ReadInt32() ;
                for (int i = 0; i < _nCnxToRead; i++)
                {
                    int _k = shObject.ReadInt32();
                    string _point_cloud_name = shObject.ReadString();
                    string _uid = shObject.ReadString();
                    _tmp2[_k] = System.Tuple.Create(_point_cloud_name, _uid);
                }
                this.lnr_cnx_uid = _tmp2;
            }
            else
            {
                // Older files get the current nIDs as the unjointed IDs and no liner connections,
                // as if the beam had never been connected.
                this.nIDs_unjointed = new List<int>(nIDs);
                this.lnr_cnx_uid = new Dictionary<int, Tuple<string, string>>();
            }

            // beams created with prior version don't have the stage2nid mapping. we will ignore it
            if (version >= 3.013)
            {
                // Files before 3.013 skip this block and keep the empty map from the field
                // initializer.
                int _s2n_l = shObject.ReadInt32();
                _stage2nids = new Dictionary<Stage, IReadOnlyDictionary<int, int>>(_s2n_l);
                for(int sk=0; sk< _s2n_l; sk++)
                {
                    string uid = shObject.ReadString();
                    Stage _s = proj.GetStage(uid);
                    int _n2n_l = shObject.ReadInt32();
                    Dictionary<int, int> n2n = new Dictionary<int, int>(_n2n_l);
                    for (int ck = 0; ck < _n2n_l; ck++)
                    {
                        int o = shObject.ReadInt32();
                        int n = shObject.ReadInt32();
                        n2n[o] = n;
                    }


                    _stage2nids[_s] = n2n;
                }
            }
        }
        /// <summary>
        /// Reads only the fields up to the normal, in the same order as the other overload.
        /// nIDs_unjointed, liner connections and stage maps are not read and keep what the object
        /// already holds.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            bID = reader.ReadInt32();
            type = (BeamElementType) reader.ReadInt32();
            eID = reader.ReadInt32();
            string install_stage_id = reader.ReadString();
            string remove_stage_id = reader.ReadString();
            install_stage = install_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID ? LORRAVIA.Stage.BEFORE_FIRST : install_stage_id == LORRAVIA.Stage.AFTER_LAST.UID ? LORRAVIA.Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            remove_stage = remove_stage_id == LORRAVIA.Stage.AFTER_LAST.UID ? LORRAVIA.Stage.AFTER_LAST : remove_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID ? LORRAVIA.Stage.BEFORE_FIRST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);
            int nNodes = reader.ReadInt32();
            nodes = new List<Point3D>(nNodes);
            for (int i = 0; i < nNodes; i++)
            {
                double i_x = reader.ReadDouble();
                double i_y = reader.ReadDouble();
                double i_z = reader.ReadDouble();
                Point3D n = new Point3D(i_x, i_y, i_z);
                nodes.Add(n);
            }
            int nIDsCount = reader.ReadInt32();
            nIDs = new List<int>(nIDsCount);
            for (int i = 0; i < nIDsCount; i++)
            {
                int n = reader.ReadInt32();
                nIDs.Add(n);
            }

            double nx = reader.ReadDouble();
            double ny = reader.ReadDouble();
            double nz = reader.ReadDouble();
            normal = new Vector3D(nx, ny, nz);
        }
        #endregion
    } // BeamElement

    public class BoltElement : IBoltElement
    {
        public string uID { get; private set; }
        public int bID { get; private set; }
        public int eID { get; set; }
        public Stage install_stage { get; private set; }
        public Stage remove_stage { get; private set; }
        public List<int> e_cxn { get; private set; }
        public List<Point3D> nodes { get; private set; }
        public List<int> nIDs { get; set; }

        /// <summary>
        /// Node IDs start as -1 for every node. e_cxn and _nodes are kept as the caller's lists,
        /// not copies, and each construction gets a new GUID as uID.
        /// </summary>
        public BoltElement(int _bid, List<int> _e_cxn, List<Point3D> _nodes, Stage _install_stage, Stage _remove_stage)
        {
            uID = Guid.NewGuid().ToString();
            bID = _bid;
            eID = -1;
            e_cxn = _e_cxn;
            nodes = _nodes;
            nIDs = new List<int>(Enumerable.Repeat(-1, nodes.Count).ToList<int>());
            install_stage = _install_stage;
            remove_stage = _remove_stage;
        }

        #region serialization
        private IStagedProject proj;
        /// <summary>
        /// Builds an empty bolt for reading; proj resolves stage UIDs in both read overloads.
        /// </summary>
        public BoltElement(IStagedProject _proj)
        {
            proj = _proj;
        }
        /// <summary>
        /// Field order is uID, bID, eID, install and remove stage UIDs, e_cxn, nodes and nIDs, each
        /// list preceded by its count. Both read overloads follow this order.
        /// </summary>
        public LORRAVIA.SerialHierarchicalObjectElement toSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(uID);
            shObject.Write(bID);
            shObject.Write(eID);
            shObject.Write(install_stage.UID);
            shObject.Write(remove_stage.UID);
            shObject.Write(e_cxn.Count);
            foreach(int e in e_cxn)
            {
                shObject.Write(e);
            }
            shObject.Write(nodes.Count);
            foreach (Point3D n in nodes)
            {
                shObject.Write(n.X);
                shObject.Write(n.Y);
                shObject.Write(n.Z);
            }
            shObject.Write(nIDs.Count);
            foreach (int n in nIDs)
                shObject.Write(n);
            return shObject;
        }

        /// <summary>
        /// Mirrors toSerialObject field for field, with no version checks.
        /// </summary>
        public void fromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            uID = shObject.ReadString();
            bID = shObject.ReadInt32();
            eID = shObject.ReadInt32();
            string install_stage_id = shObject.ReadString();
            string remove_stage_id = shObject.ReadString();
            // Sentinel stages are matched by UID first; any other UID is searched for in
            // proj.Stages and gives null if absent.
            install_stage = install_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID ? LORRAVIA.Stage.BEFORE_FIRST : install_stage_id == LORRAVIA.Stage.AFTER_LAST.UID ? LORRAVIA.Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            remove_stage = remove_stage_id == LORRAVIA.Stage.AFTER_LAST.UID ? LORRAVIA.Stage.AFTER_LAST : remove_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID ? LORRAVIA.Stage.BEFORE_FIRST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);
            int nEcxn = shObject.ReadInt32();
            e_cxn = new List<int>(nEcxn);
            for(int i = 0; i < nEcxn; i++)
            {
                int ec = shObject.ReadInt32();
                e_cxn.Add(ec);
            }
            int nNodes = shObject.ReadInt32();
            nodes = new List<Point3D>(nNodes);
            for (int i = 0; i < nNodes; i++)
            {
                double i_x = shObject.ReadDouble();
                double i_y = shObject.ReadDouble();
                double i_z = shObject.ReadDouble();
                Point3D n = new Point3D(i_x, i_y, i_z);
                nodes.Add(n);
            }
            int nIDsCount = shObject.ReadInt32();
            nIDs = new List<int>(nIDsCount);
            for (int i = 0; i < nIDsCount; i++)
            {
                int n = shObject.ReadInt32();
                nIDs.Add(n);
            }

            // Registers the bolt in the document's ArbitraryData under its uID. If that key is
            // already present, the earlier entry is kept and this bolt is not added.
            if (!shDoc.ArbitraryData.ContainsKey(this.uID))
            {
                shDoc.ArbitraryData.Add(uID, this);
            }
        }
        /// <summary>
        /// Same layout as the other overload, read from a plain binary stream. The bolt is added to
        /// uidToBoltElement unless its uID is already a key, in which case the first entry stays.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> uidToBoltElement)
        {
            uID = reader.ReadString();
            bID = reader.ReadInt32();
            eID = reader.ReadInt32();
            string install_stage_id = reader.ReadString();
            string remove_stage_id = reader.ReadString();
            install_stage = install_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID ? LORRAVIA.Stage.BEFORE_FIRST : install_stage_id == LORRAVIA.Stage.AFTER_LAST.UID ? LORRAVIA.Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            remove_stage = remove_stage_id == LORRAVIA.Stage.AFTER_LAST.UID ? LORRAVIA.Stage.AFTER_LAST : remove_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID ? LORRAVIA.Stage.BEFORE_FIRST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);
            int nEcxn = reader.ReadInt32();
            e_cxn = new List<int>(nEcxn);
            for (int i = 0; i < nEcxn; i++)
            {
                int ec = reader.ReadInt32();
                e_cxn.Add(ec);
            }
            int nNodes = reader.ReadInt32();
            nodes = new List<Point3D>(nNodes);
            for (int i = 0; i < nNodes; i++)
            {
                double i_x = reader.ReadDouble();
                double i_y = reader.ReadDouble();
                double i_z = reader.ReadDouble();
                Point3D n = new Point3D(i_x, i_y, i_z);
                nodes.Add(n);
            }
            int nIDsCount = reader.ReadInt32();
            nIDs = new List<int>(nIDsCount);
            for (int i = 0; i < nIDsCount; i++)
            {
                int n = reader.ReadInt32();
                nIDs.Add(n);
            }

            if (!uidToBoltElement.ContainsKey(this.uID))
            {
                uidToBoltElement.Add(uID, this);
            }
        }
        #endregion
    } // BoltElement
    #endregion
}
