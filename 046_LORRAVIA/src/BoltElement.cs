/*
 * Holds one bolt as a polyline of drawn points, together with the mesh IDs tied to it, and writes
 * or reads it in a fixed field order. The full constructor builds a new bolt with a fresh GUID and
 * unassigned IDs. The project-only constructor makes an empty shell that one of the two
 * fromSerialObject overloads then fills. Both readers resolve stage UIDs against the project and
 * register the bolt under its uID in a shared dictionary, where BoltInterfaceElement looks it up.
 * A bolt therefore has to be read before any interface that points to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Geometry;


namespace LORRAVIA
{
    public class BoltElement: IBoltElement
    {
        /// <summary>
        /// Set only by the project constructor; both readers need it to turn stored stage UIDs back
        /// into Stage objects.
        /// </summary>
        private IStagedProject proj;
        public string uID { get; private set; }

        public int bID { get; private set; }
        /// <summary>
        /// Starts at -1 until an element ID is assigned; both readers restore whatever value was
        /// saved.
        /// </summary>
        public int eID { get; set; }

        public Stage install_stage { get; private set; }
        public Stage remove_stage { get; private set; }

        /// <summary>
        /// Indices of connected items.
        /// </summary>
        public List<int> e_cxn { get; private set; }
        /// <summary>
        /// Nodes drawn to create bolt element. Nodes[0] is the node at the head, nodes[len-1] is the node inside the secondary block
        /// </summary>
        public List<Point3D> nodes { get; private set; }

        /// <summary>
        /// One slot per entry in nodes, each -1 until a mesh node ID is assigned.
        /// </summary>
        public List<int> nIDs { get; set; }

        /// <summary>
        /// Nodes drawn to create bolt element. Nodes[0] is the node at the head, nodes[len-1] is the node inside the secondary block
        /// </summary>
        public BoltElement(int _bid, List<int> _e_cxn, List<Point3D> _nodes, Stage _install_stage, Stage _remove_stage)
        {
            // A fresh GUID per bolt; it is the key that interface elements use to find this bolt
            // after loading.
            this.uID = Guid.NewGuid().ToString();
            this.bID = _bid;
            this.eID = -1;
            this.e_cxn = _e_cxn; 
            this.nodes = _nodes;
            // Example: three drawn points give nIDs [-1, -1, -1].
            this.nIDs = new List<int>(Enumerable.Repeat(-1, nodes.Count).ToList());
            
            this.install_stage = _install_stage;
            this.remove_stage = _remove_stage;

        }
        public BoltElement(IStagedProject _proj)
        {
            proj = _proj;
        }

        /// <summary>
        /// Field order here is the stream format: uID, bID, eID, the two stage UIDs, then e_cxn,
        /// nodes (X, Y, Z per point) and nIDs, with each list prefixed by its count. Both readers
        /// consume exactly this order, so a change must be made in all three methods.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(this.uID);
            shObject.Write(this.bID);
            shObject.Write(this.eID);
            shObject.Write(install_stage.UID);
            shObject.Write(this.remove_stage.UID);
            shObject.Write(this.e_cxn.Count);
            foreach (int nid in this.e_cxn)
            {
                shObject.Write(nid);
            }
            shObject.Write(this.nodes.Count);
            foreach (Point3D p in this.nodes)
            {
                shObject.Write(p.X);
                shObject.Write(p.Y);
                shObject.Write(p.Z);
            }
            shObject.Write(this.nIDs.Count);
            foreach (int nid in this.nIDs)
            {
                shObject.Write(nid);
            }
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            this.uID = shObject.ReadString();
            this.bID = shObject.ReadInt32();
            this.eID = shObject.ReadInt32();

            var install_stage_id = shObject.ReadString();
            var remove_stage_id = shObject.ReadString();

            // The two sentinel stages are matched by UID before the project's list is searched;
            // List.Find returns null when no project stage has that UID.
            this.install_stage = install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                this.proj.Stages.ToList().Find(s => s.UID == install_stage_id);

            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                remove_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                this.proj.Stages.ToList().Find(s => s.UID == remove_stage_id);

            // Each list is read as its count followed by that many values, mirroring
            // toSerialObject.
            int nNodes = shObject.ReadInt32();
            this.e_cxn = new List<int>(nNodes);
            for (int n = 0; n < nNodes; n++)
            {
                int nid = shObject.ReadInt32();
                this.e_cxn.Add(nid);
            }
            int npts = shObject.ReadInt32();
            this.nodes = new List<Point3D>(npts);
            for (int n = 0; n < npts; n++)
            {
                double x = shObject.ReadDouble();
                double y = shObject.ReadDouble();
                double z = shObject.ReadDouble();
                var p = new Point3D(x, y, z);
                this.nodes.Add(p);
            }
            int nnids = shObject.ReadInt32();
            this.nIDs = new List<int>(nnids);
            for (int n = 0; n < nnids; n++)
            {
                int nid = shObject.ReadInt32();
                this.nIDs.Add(nid);
            }
            
            // Registers the bolt so that interface readers can resolve it by uID; if the key is
            // already present, the object registered first is kept.
            if (!shDoc.ArbitraryData.ContainsKey(uID))
                shDoc.ArbitraryData.Add(uID, this);
        }
        /// <summary>
        /// Reads the same layout as the hierarchical reader, but from a raw BinaryReader. Version
        /// is not consulted, and the caller supplies the uID dictionary in place of the document's
        /// ArbitraryData.
        /// </summary>
        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> uidToBoltElement)
        {
            this.uID = reader.ReadString();
            this.bID = reader.ReadInt32();
            this.eID = reader.ReadInt32();

            var install_stage_id = reader.ReadString();
            var remove_stage_id = reader.ReadString();

            this.install_stage = install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                this.proj.Stages.ToList().Find(s => s.UID == install_stage_id);

            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                remove_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : 
                this.proj.Stages.ToList().Find(s => s.UID == remove_stage_id);


            int nNodes = reader.ReadInt32();
            this.e_cxn = new List<int>(nNodes);
            for (int n = 0; n < nNodes; ++n)
            {
                int nid = reader.ReadInt32();
                this.e_cxn.Add(nid);
            }
            int npts = reader.ReadInt32();
            this.nodes = new List<Point3D>(npts);
            for (int n = 0; n < npts; ++n)
            {
                double x = reader.ReadDouble();
                double y = reader.ReadDouble();
                double z = reader.ReadDouble();
                var p = new Point3D(x, y, z);
                this.nodes.Add(p);
            }
            int nnids = reader.ReadInt32();
            this.nIDs = new List<int>(nnids);
            for (int n = 0; n < nnids; ++n)
            {
                int nid = reader.ReadInt32();
                this.nIDs.Add(nid);
            }
            if (!uidToBoltElement.ContainsKey(uID))
                uidToBoltElement.Add(uID, this);
        }

    }
}
