/*
 * Holds one element of the PFP model: its own uID, pID and element ID, a connectivity list, node
 * coordinates with per-node IDs, and install and removal stages. toSerialObject writes these
 * fields in a fixed order, and both fromSerialObject overloads read them back in that same order,
 * so a field added to one of the three must be added to all of them. While loading, each element
 * registers itself under its uID in a shared table. PFPConnectionElement and PFPInterfaceElement
 * then use that table to find their parent, so elements must be read before the objects that point
 * at them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using LORRAVIA;

namespace RS3 {
    public class PFPElement : IPFPElement {
        IStagedProject proj;
        public string uID { get; private set; }
        public int pID { get; private set; }
        public int eID { get; set; }
        public Stage install_stage { get; private set; }
        public Stage remove_stage { get; private set; }

        public List<int> e_cxn { get; private set; }
        public List<Point3D> nodes { get; private set; }
        public List<int> nIDs { get; set; }

        public PFPElement(int _pid, List<int> _e_cxn, List<Point3D> _nodes, Stage _install_stage, Stage _remove_stage) {
            // Each construction gets a fresh GUID string, which is the key under which loaders
            // find this element.
            uID = Guid.NewGuid().ToString();
            pID = _pid;
            eID = -1;
            e_cxn = _e_cxn;
            nodes = _nodes;
            // Every node starts with ID -1; for example, three nodes give [-1, -1, -1].
            nIDs = new List<int>(Enumerable.Repeat<int>(-1, nodes.Count).ToList());
            install_stage = _install_stage;
            remove_stage = _remove_stage;
        }

        /// <summary>
        /// This loading constructor is the only place proj is set, and fromSerialObject needs proj
        /// to turn stored stage UIDs back into Stage objects.
        /// </summary>
        public PFPElement(IStagedProject _proj) {
            proj = _proj;
        }

        /// <summary>
        /// Layout: uID, pID, eID, install UID and remove UID, then three counted blocks holding the
        /// connectivity ints, the nodes as X, Y, Z doubles, and the node IDs. The nID count is
        /// written separately from the node count.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            shObject.Write(uID);
            shObject.Write(pID);
            shObject.Write(eID);
            shObject.Write(install_stage.UID);
            shObject.Write(remove_stage.UID);

            // export cxn points
            shObject.Write(e_cxn.Count);
            foreach (int ne in e_cxn)
                shObject.Write(ne);

            // export nodes
            shObject.Write(nodes.Count);
            // Each node takes three doubles, so a node at (1, 2, 3) writes 1, 2 and 3 in that
            // order.
            foreach (Point3D pt in nodes) {
                shObject.Write(pt.X);
                shObject.Write(pt.Y);
                shObject.Write(pt.Z);
            }

            // export nIDs
            shObject.Write(nIDs.Count);
            foreach (int nID in nIDs)
                shObject.Write(nID);

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            uID = shObject.ReadString();
            pID = shObject.ReadInt32();
            eID = shObject.ReadInt32();
            string install_stage_id = shObject.ReadString();
            string remove_stage_id = shObject.ReadString();

            // The BEFORE_FIRST and AFTER_LAST sentinels are checked before the project's stage
            // list; a UID that matches none of them leaves the stage null.
            install_stage =
                install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            remove_stage =
                remove_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                proj.Stages.ToList().Find(s => s.UID == remove_stage_id);

            // import cxn points
            int cxn_cnt = shObject.ReadInt32();
            // The list capacity comes from the stored count, and a negative count makes the List
            // constructor throw.
            e_cxn = new List<int>(cxn_cnt);
            for (int i = 0; i < cxn_cnt; i++) {
                int cxn = shObject.ReadInt32();
                e_cxn.Add(cxn);
            }

            // import nodes
            int nodes_cnt = shObject.ReadInt32();
            nodes = new List<Point3D>(nodes_cnt);
            for (int i = 0; i < nodes_cnt; i++) {
                double x = shObject.ReadDouble();
                double y = shObject.ReadDouble();
                double z = shObject.ReadDouble();
                Point3D node = new Point3D(x, y, z);
                nodes.Add(node);
            }

            // import nIDs
            int nIDs_cnt = shObject.ReadInt32();
            nIDs = new List<int>(nIDs_cnt);
            for (int i = 0; i < nIDs_cnt; i++) {
                int nID = shObject.ReadInt32();
                nIDs.Add(nID);
            }

            // Registering under uID lets later connection and interface records find this element.
            // When the uID is already present, the earlier entry is kept and this object is not
            // registered.
            if (!shDoc.ArbitraryData.ContainsKey(uID))
                shDoc.ArbitraryData.Add(uID, this);
        }

        /// <summary>
        /// Uses the same layout and stage lookup as the overload above, but reads from a
        /// BinaryReader and registers in the caller's uID dictionary.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> uidToPFPElement) {
            uID = reader.ReadString();
            pID = reader.ReadInt32();
            eID = reader.ReadInt32();
            string install_stage_id = reader.ReadString();
            string remove_stage_id = reader.ReadString();

            install_stage =
                install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            remove_stage =
                remove_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                proj.Stages.ToList().Find(s => s.UID == remove_stage_id);

            // import cxn points
            int cxn_cnt = reader.ReadInt32();
            e_cxn = new List<int>(cxn_cnt);
            for (int i = 0; i < cxn_cnt; i++) {
                int cxn = reader.ReadInt32();
                e_cxn.Add(cxn);
            }

            // import nodes
            int nodes_cnt = reader.ReadInt32();
            nodes = new List<Point3D>(nodes_cnt);
            for (int i = 0; i < nodes_cnt; i++) {
                double x = reader.ReadDouble();
                double y = reader.ReadDouble();
                double z = reader.ReadDouble();
                Point3D node = new Point3D(x, y, z);
                nodes.Add(node);
            }

            // import nIDs
            int nIDs_cnt = reader.ReadInt32();
            nIDs = new List<int>(nIDs_cnt);
            for (int i = 0; i < nIDs_cnt; i++) {
                int nID = reader.ReadInt32();
                nIDs.Add(nID);
            }

            // As above, a duplicate uID keeps the first element in the dictionary.
            if (!uidToPFPElement.ContainsKey(uID))
                uidToPFPElement.Add(uID, this);
        }
    }
}
