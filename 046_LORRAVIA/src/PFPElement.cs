/*
 * Models a PFP element as an ordered list of nodes with one node ID per node, connected element
 * IDs, an element ID and install and remove stages. Each instance gets a GUID uID on construction,
 * and the connection and interface wrappers refer to it by that uID. When either reader restores
 * an instance, it registers it in the shared map under that uID. That is how the wrappers later
 * resolve it, so the element's record must be read before theirs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    /*
     * PFPElements are end-to-end spray bolt elements.
    */
    public class PFPElement : IPFPElement
    {
        /// <summary>
        /// A new GUID string is assigned in the building constructor. It is written first, and
        /// readers overwrite it with the stored value.
        /// </summary>
        public string uID { get; private set; }
        public int pID { get; private set; }
        public List<int> e_cxn { get; private set; } //elements that are grouped/connected to this element

        public List<Point3D> nodes { get; private set; }
        public List<int> nIDs { get; set; }

        public int eID { get; set; }

        public Stage install_stage { get; private set; }
        public Stage remove_stage { get; private set; }

        public PFPElement(int _pid, List<int> _e_cxn, List<Point3D> _nodes, Stage _install_stage, Stage _remove_stage)
        {
            uID = Guid.NewGuid().ToString();

            pID = _pid;
            eID = -1;

            e_cxn = _e_cxn;

            nodes = _nodes;
            // Every node starts with ID -1, for example 4 nodes give [-1, -1, -1, -1]. nIDs has a
            // public setter so the real IDs can be set later.
            nIDs = new List<int>(Enumerable.Repeat(-1, nodes.Count).ToList());

            install_stage = _install_stage;
            remove_stage = _remove_stage;
        }

        #region Serialisation

        /// <summary>
        /// Used only to resolve stage UIDs on read. It stays null for objects built with the first
        /// constructor.
        /// </summary>
        private IStagedProject proj;

        public PFPElement(IStagedProject _proj)
        {
            this.proj = _proj;
        }

        /// <summary>
        /// Layout: uID, pID, eID, install UID, remove UID, then counted lists of e_cxn, node X/Y/Z
        /// triples and nIDs. Both readers follow this exact order.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(this.uID);

            shObject.Write(this.pID);
            shObject.Write(this.eID); // EID


            // Both stages must be non-null, since only their UIDs are written.
            shObject.Write(this.install_stage.UID);
            shObject.Write(this.remove_stage.UID);

            shObject.Write(this.e_cxn.Count);
            foreach (int id in this.e_cxn)
            {
                shObject.Write(id);
            }

            shObject.Write(this.nodes.Count);
            foreach (Point3D p in this.nodes)
            {
                shObject.Write(p.X);
                shObject.Write(p.Y);
                shObject.Write(p.Z);
            }

            shObject.Write(this.nIDs.Count);
            foreach (int id in this.nIDs)
            {
                shObject.Write(id);
            }

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            this.uID = shObject.ReadString();

            this.pID = shObject.ReadInt32();
            this.eID = shObject.ReadInt32();

            var install_stage_id = shObject.ReadString();
            var remove_stage_id = shObject.ReadString();

            // Sentinel stages are matched first. Otherwise the UID is searched in proj.Stages, and
            // a miss yields null.
            this.install_stage = install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : remove_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);

            var e_cxn_count = shObject.ReadInt32();
            this.e_cxn = new List<int>(e_cxn_count);
            for (int i = 0; i < e_cxn_count; i++)
            {
                var id = shObject.ReadInt32();
                this.e_cxn.Add(id);
            }

            var nodes_count = shObject.ReadInt32();
            this.nodes = new List<Point3D>(nodes_count);
            for (int i = 0; i < nodes_count; i++)
            {
                double x = shObject.ReadDouble();
                double y = shObject.ReadDouble();
                double z = shObject.ReadDouble();
                Point3D p = new Point3D(x, y, z);

                this.nodes.Add(p);
            }

            var nIDs_count = shObject.ReadInt32();
            // The count is used as list capacity, so a negative stored count throws here.
            this.nIDs = new List<int>(nIDs_count);
            for (int n = 0; n < nIDs_count; n++)
            {
                var id = shObject.ReadInt32();
                this.nIDs.Add(id);
            }

            // Registration happens only after the whole record is read. If the uID is already
            // present, the earlier object stays mapped and this one is not added.
            if (!shDoc.ArbitraryData.ContainsKey(this.uID))
            {
                shDoc.ArbitraryData.Add(this.uID, this);
            }
        }

        /// <summary>
        /// Same layout and registration as above, but the map is passed in directly instead of
        /// taken from the document's ArbitraryData.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> uidToPFPElement)
        {
            this.uID = reader.ReadString();

            this.pID = reader.ReadInt32();
            this.eID = reader.ReadInt32();

            var install_stage_id = reader.ReadString();
            var remove_stage_id = reader.ReadString();

            this.install_stage = install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : remove_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);

            var e_cxn_count = reader.ReadInt32();
            this.e_cxn = new List<int>(e_cxn_count);
            for (int i = 0; i < e_cxn_count; i++)
            {
                var id = reader.ReadInt32();
                this.e_cxn.Add(id);
            }

            var nodes_count = reader.ReadInt32();
            this.nodes = new List<Point3D>(nodes_count);
            for (int i = 0; i < nodes_count; i++)
            {
                double x = reader.ReadDouble();
                double y = reader.ReadDouble();
                double z = reader.ReadDouble();
                Point3D p = new Point3D(x, y, z);

                this.nodes.Add(p);
            }

            var nIDs_count = reader.ReadInt32();
            this.nIDs = new List<int>(nIDs_count);
            for (int n = 0; n < nIDs_count; n++)
            {
                var id = reader.ReadInt32();
                this.nIDs.Add(id);
            }

            // The wrappers' BinaryReader overloads look up uIDs in this same dictionary, so it
            // must be shared between them.
            if (!uidToPFPElement.ContainsKey(this.uID))
            {
                uidToPFPElement.Add(this.uID, this);
            }
        }

        #endregion
    }
}
