/*
 * Models the point where a bolt crosses a liner layer or interface. It wraps a BoltElement and
 * exposes only that bolt's first node and node ID, plus a crossing type, a bolt direction, face
 * connections and joint IDs. bID and e_cxn are read through to the wrapped bolt. On read, the bolt
 * is looked up by its uID in a map that must already hold it. The document reader chooses between
 * two layouts by MESHER3D_FILE_VERSION: the newer one stores the install stage, direction and
 * joint IDs, and the older one derives them from the bolt. The BinaryReader overload always uses
 * the older derivation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    /*
     * BoltCrossingElements represent instances where bolts cross planes where RFC elements are embedded/anchored into.
    */
    public class BoltCrossingElement : IBoltElement
    {
        public enum BoltCrossingType { HINGE, BCJ };

        public BoltCrossingType type { get; private set; }

        /// <summary>
        /// Reads through to bolt_element, so this throws a NullReferenceException when the bolt was
        /// not resolved on read.
        /// </summary>
        public int bID { get { return this.bolt_element.bID; } }
        public List<int> e_cxn { get { return this.bolt_element.e_cxn; } }

        /// <summary>
        /// Builds a new one-item list holding a clone of the bolt's first point, so changing the
        /// returned point leaves the bolt's nodes untouched. The bolt needs at least one node, or
        /// First throws.
        /// </summary>
        public List<Point3D> nodes { get { return new List<Point3D> { (bolt_element.nodes.First() as Point3D).Clone() as Point3D }; } }
        public List<int> nIDs { get { return new List<int> { bolt_element.nIDs.First() }; } }

        public int eID { get; set; }

        /// <summary>
        /// Both joint IDs start at -1 and are reset to -1 whenever the older read path derives the
        /// direction.
        /// </summary>
        public int jeID { get; set; }
        public int jnID { get; set; }

        public Stage install_stage { get; private set; }
        public Stage remove_stage { get; private set; }

        // The element IDs of surrounding elements that are mesh conforming to this boltcrossing element
        public string linerElementUID { get; private set; }
        public List<int> face_cnx { get; private set; }

        // Bolt Element
        public BoltElement bolt_element { get; private set; }
        /// <summary>
        /// After an older-layout read this is a unit vector when the bolt's end points differ, and
        /// the zero vector otherwise.
        /// </summary>
        public Vector3D bolt_dir { get; private set; }

        public BoltCrossingElement(BoltCrossingType _type, BoltElement b, Vector3D v, string _linerlayer_or_interface_guid, List<int> _face_cnx, Stage _install_stage, Stage _remove_stage)
        {
            type = _type;
            eID = -1;
            jeID = -1;
            jnID = -1;

            bolt_element = b;
            bolt_dir = v;
            linerElementUID = _linerlayer_or_interface_guid;
            face_cnx = _face_cnx;

            install_stage = _install_stage;
            remove_stage = _remove_stage;
        }

        #region Serialisation

        private IStagedProject proj;

        public BoltCrossingElement(IStagedProject _proj)
        {
            this.proj = _proj;
        }

        /// <summary>
        /// Only the bolt's uID is written, not its geometry. The remove stage is written before the
        /// install stage, and the reader must follow that order.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(bolt_element.uID);
            shObject.Write((int)this.type);
            shObject.Write(this.eID);
            shObject.Write(this.linerElementUID);
            shObject.Write(this.face_cnx.Count);
            foreach (int id in this.face_cnx)
            {
                shObject.Write(id);
            }
            shObject.Write(remove_stage.UID);
            shObject.Write(install_stage.UID);

            shObject.Write(bolt_dir.X);
            shObject.Write(bolt_dir.Y);
            shObject.Write(bolt_dir.Z);

            // The joint IDs come last and are read back only on the newer-layout path.
            shObject.Write(jeID);
            shObject.Write(jnID);


            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Read before the record, because the version decides how many fields follow the
            // remove stage.
            var mesherFileVersion = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");


            var boltUID = shObject.ReadString();
            // If the referenced bolt was not restored earlier into ArbitraryData, the rest of this
            // record is still read so the stream stays in step; bolt_element stays null.
            object boltObject;
            // TryGetValue leaves boltObject null on a miss, and the as cast then gives a null
            // bolt_element.
            shDoc.ArbitraryData.TryGetValue(boltUID, out boltObject);

            this.bolt_element = boltObject as BoltElement;

            this.type = (BoltCrossingType)shObject.ReadInt32();
            this.eID = shObject.ReadInt32();
            this.linerElementUID = shObject.ReadString();
            int facecnx_count = shObject.ReadInt32();
            this.face_cnx = new List<int>(facecnx_count);
            for (int i = 0; i < facecnx_count; i++)
            {
                int id = shObject.ReadInt32();
                this.face_cnx.Add(id);
            }
            var remove_stage_id = shObject.ReadString();
            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : remove_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);
            // The check is strictly greater than 3.0, so a document whose version is exactly 3.0
            // takes the older branch.
            if (mesherFileVersion > 3.0)
            {
                var install_stage_id = shObject.ReadString();
                this.install_stage = install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == install_stage_id);

                var x = shObject.ReadDouble();
                var y = shObject.ReadDouble();
                var z = shObject.ReadDouble();
                this.bolt_dir = new Vector3D(x, y, z);
                this.jeID = shObject.ReadInt32();
                this.jnID = shObject.ReadInt32();
            }
            else
            {

                // The ?. leaves install_stage null instead of throwing when the bolt is missing.
                this.install_stage = this.bolt_element?.install_stage;

                this.bolt_dir = new Vector3D();
                try
                {
                    var begin_node = this.bolt_element.nodes.First();
                    var end_node = this.bolt_element.nodes.Last();
                    // Direction runs from the bolt's first node to its last. For example, (0,0,0)
                    // to (0,0,2) gives (0,0,2), which is normalised to (0,0,1). A zero vector is
                    // not normalised.
                    this.bolt_dir = new Vector3D(begin_node, end_node);
                    if (!this.bolt_dir.IsZero)
                        this.bolt_dir.Normalize();

                    this.jeID = -1;
                    this.jnID = -1;
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// This overload reads no install stage, direction or joint IDs, so it always derives them
        /// from the bolt. It expects a stream without those fields, unlike what toSerialObject
        /// writes.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> uidToBoltElement)
        {
            var boltUID = reader.ReadString();
            object boltObject;
            uidToBoltElement.TryGetValue(boltUID, out boltObject);

            this.bolt_element = boltObject as BoltElement;

            this.type = (BoltCrossingType)reader.ReadInt32();
            this.eID = reader.ReadInt32();
            this.linerElementUID = reader.ReadString();
            int facecnx_count = reader.ReadInt32();
            this.face_cnx = new List<int>(facecnx_count);
            for (int i = 0; i < facecnx_count; i++)
            {
                int id = reader.ReadInt32();
                this.face_cnx.Add(id);
            }
            var remove_stage_id = reader.ReadString();
            // Only AFTER_LAST is matched directly here. Any other UID, including BEFORE_FIRST's,
            // goes through proj.Stages.
            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);

            this.install_stage = this.bolt_element?.install_stage;

            this.bolt_dir = new Vector3D();
            try
            {
                var begin_node = this.bolt_element.nodes.First();
                var end_node = this.bolt_element.nodes.Last();
                this.bolt_dir = new Vector3D(begin_node, end_node);
                if (!this.bolt_dir.IsZero)
                    this.bolt_dir.Normalize();

                this.jeID = -1;
                this.jnID = -1;
            }
            catch (Exception)
            {

            }
        }

        #endregion
    }
}
