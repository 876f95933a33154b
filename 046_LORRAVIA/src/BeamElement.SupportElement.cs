/*
 * Models a beam-type support element: an ordered list of node points, one node ID per point, a
 * normal vector, and the install and remove stages. The first constructor builds it for meshing,
 * and the second, which only stores the project, makes an empty object to be filled by one of the
 * two fromSerialObject overloads. toSerialObject writes the fields in a fixed order, and both
 * readers consume that same order. Stages are stored by UID and resolved back to Stage objects on
 * read, either against the two sentinel stages or against proj.Stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    /*
     * BeamElements represent instances where RFC elements are represented as beams.
    */
    public class BeamElement : ISupportElement
    {
        /// <summary>
        /// Chooses how the constructor fills nIDs: MESHCONFORMING keeps the caller's IDs, and
        /// EMBEDDED starts every node at -1.
        /// </summary>
        public enum BeamElementType { MESHCONFORMING, EMBEDDED };

        public int bID { get; private set; }
        public BeamElementType type { get; private set; }

        public List<Point3D> nodes { get; private set; }
        /// <summary>
        /// Has a public setter, unlike nodes, so IDs can be written after construction while the
        /// point list stays fixed.
        /// </summary>
        public List<int> nIDs { get; set; }

        /// <summary>
        /// Starts at -1 in the building constructor and is then assigned through the public setter.
        /// </summary>
        public int eID { get; set; }

        public Vector3D normal { get; private set; }

        public Stage install_stage { get; private set; }
        public Stage remove_stage { get; private set; }

        public BeamElement(BeamElementType _type, int _bid, List<Point3D> _nodes, List<int> _nIDs, Stage _install, Stage _remove, Vector3D _normal)
        {
            this.bID = _bid;
            this.type = _type;
            this.eID = -1;

            this.nodes = _nodes;
            // For EMBEDDED with 3 nodes this gives [-1, -1, -1]. For MESHCONFORMING the given list
            // is kept as passed, and its length is not checked against nodes.
            this.nIDs = _type == BeamElementType.MESHCONFORMING ? _nIDs : new List<int>(Enumerable.Repeat(-1, nodes.Count).ToList());

            this.install_stage = _install;
            this.remove_stage = _remove;

            this.normal = _normal;
        }

        #region Serialisation

        /// <summary>
        /// Set only by the serialisation constructor. The readers need it to look up stage UIDs
        /// that match neither sentinel, so an object built with the first constructor has it null.
        /// </summary>
        private IStagedProject proj;

        public BeamElement(IStagedProject _proj)
        {
            this.proj = _proj;
        }

        /// <summary>
        /// Layout: bID, type as int, eID, install UID, remove UID, node count then X/Y/Z per node,
        /// nID count then each ID, then normal X/Y/Z. Both readers depend on exactly this order.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(this.bID);
            shObject.Write((int)this.type);
            shObject.Write(this.eID); // EID

            // Both stages must be non-null here, because only their UID strings are written.
            shObject.Write(this.install_stage.UID);
            shObject.Write(this.remove_stage.UID);

            // Each list is prefixed with its count so the reader knows how many values follow. For
            // example, 2 nodes write 2 and then six doubles.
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

            shObject.Write(this.normal.X);
            shObject.Write(this.normal.Y);
            shObject.Write(this.normal.Z);

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {

            this.bID = shObject.ReadInt32();
            this.type = (BeamElementType)shObject.ReadInt32();
            this.eID = shObject.ReadInt32();

            var install_stage_id = shObject.ReadString();
            var remove_stage_id = shObject.ReadString();

            // The sentinels are checked before the project's list. When no stage in proj.Stages
            // has the UID, List.Find returns null and the stage stays null.
            this.install_stage = install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : remove_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);

            var nodes_count = shObject.ReadInt32();
            // The stored count is used as the initial capacity, so a negative count throws before
            // any point is read.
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
            this.nIDs = new List<int>(nIDs_count);
            for (int i = 0; i < nIDs_count; i++)
            {
                var id = shObject.ReadInt32();
                this.nIDs.Add(id);
            }

            var x1 = shObject.ReadDouble();
            var y1 = shObject.ReadDouble();
            var z1 = shObject.ReadDouble();

            this.normal = new Vector3D(x1, y1, z1);
        }

        /// <summary>
        /// Reads the same layout as the overload above, but from a raw BinaryReader. Stages are
        /// resolved against proj the same way.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {

            this.bID = reader.ReadInt32();
            this.type = (BeamElementType)reader.ReadInt32();
            this.eID = reader.ReadInt32();

            var install_stage_id = reader.ReadString();
            var remove_stage_id = reader.ReadString();

            this.install_stage = install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : remove_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);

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
            for (int i = 0; i < nIDs_count; i++)
            {
                var id = reader.ReadInt32();
                this.nIDs.Add(id);
            }

            var x1 = reader.ReadDouble();
            var y1 = reader.ReadDouble();
            var z1 = reader.ReadDouble();

            this.normal = new Vector3D(x1, y1, z1);
        }


        #endregion
    }
}
