/*
 * Models the connection of a PFP element to a liner layer or interface. It exposes only the first
 * node and node ID of the wrapped PFPElement, together with face connections and its own install
 * and remove stages. pID and e_cxn read through to that element. Serialisation stores only the
 * element's uID, and the reader resolves it from a map that the PFPElement reader fills. Whether
 * the install stage is read from the stream or taken from the element depends on the file version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    /*
     * A PFP connection element
     */
    public class PFPConnectionElement : IPFPElement
    {
        public PFPElement pfp_element { get; private set; }

        public int pID { get { return this.pfp_element.pID; } }
        public List<int> e_cxn { get { return this.pfp_element.e_cxn; } }
        /// <summary>
        /// Builds a new one-item list from the element's first point, and nIDs below does the same
        /// for the first node ID. Both throw if the element has no nodes or is null.
        /// </summary>
        public List<Point3D> nodes { get { return new List<Point3D>{ this.pfp_element.nodes.First() }; } }
        public List<int> nIDs { get { return new List<int> { this.pfp_element.nIDs.First() }; } }
        public int eID { get; set; }

        public string linerlayer_or_interface_guid { get; private set; }
        public List<int> face_cnx { get; private set; }

        public Stage install_stage { get; private set; }
        public Stage remove_stage { get; private set; }

        /// <summary>
        /// eID starts at -1. The stages are taken as given rather than copied from the PFP element.
        /// </summary>
        public PFPConnectionElement(PFPElement p, string _linerlayer_or_interface_guid, List<int> _face_cnx, Stage _install_stage, Stage _removal_stage)
        {
            this.eID = -1;

            this.pfp_element = p;
            this.linerlayer_or_interface_guid = _linerlayer_or_interface_guid;
            this.face_cnx = _face_cnx;

            this.install_stage = _install_stage;
            this.remove_stage = _removal_stage;
        }

        #region Serialisation

        private IStagedProject proj;

        public PFPConnectionElement(IStagedProject _proj)
        {
            this.proj = _proj;
        }

        /// <summary>
        /// Layout: element uID, eID, guid, face count and IDs, remove UID, install UID. The remove
        /// stage precedes the install stage.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(this.pfp_element.uID);
            shObject.Write(this.eID);
            shObject.Write(this.linerlayer_or_interface_guid);
            shObject.Write(this.face_cnx.Count);
            foreach (int id in this.face_cnx)
            {
                shObject.Write(id);
            }

            shObject.Write(this.remove_stage.UID);
            shObject.Write(this.install_stage.UID);

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            var pfpUID = shObject.ReadString();
            object pfpObject;
            // On a miss pfpObject stays null, so pfp_element becomes null while the rest of the
            // record is still read.
            shDoc.ArbitraryData.TryGetValue(pfpUID, out pfpObject);

            this.pfp_element = pfpObject as PFPElement;
            this.eID = shObject.ReadInt32();
            this.linerlayer_or_interface_guid = shObject.ReadString();
            int facecnx_count = shObject.ReadInt32();
            this.face_cnx = new List<int>(facecnx_count);
            for (int i = 0; i < facecnx_count; i++)
            {
                int id = shObject.ReadInt32();
                this.face_cnx.Add(id);
            }
            var remove_stage_id = shObject.ReadString();
            // Only AFTER_LAST is matched directly. Other UIDs go through proj.Stages, and an
            // unknown UID gives null.
            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);
            // For versions from 3.009 up, the install UID is present in the record. Below that,
            // the record ends after the remove stage.
            if (shDoc.getVersionMetadata("MESHER3D_FILE_VERSION") >= 3.009)
            {
                var install_stage_id = shObject.ReadString();
                this.install_stage = install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST : install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            }
            else
                this.install_stage = pfp_element?.install_stage;
        }

        /// <summary>
        /// This overload never reads an install UID from the stream and always takes the install
        /// stage from the resolved element.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> uidToPFPElement)
        {

            var pfpUID = reader.ReadString();
            object pfpObject;
            uidToPFPElement.TryGetValue(pfpUID, out pfpObject);

            this.pfp_element = pfpObject as PFPElement;
            this.eID = reader.ReadInt32();
            this.linerlayer_or_interface_guid = reader.ReadString();
            int facecnx_count = reader.ReadInt32();
            this.face_cnx = new List<int>(facecnx_count);
            for (int i = 0; i < facecnx_count; i++)
            {
                int id = reader.ReadInt32();
                this.face_cnx.Add(id);
            }
            var remove_stage_id = reader.ReadString();
            this.remove_stage = remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST : proj.Stages.ToList().Find(s => s.UID == remove_stage_id);
            // The null check covers a uID missing from the map or whose value is not a PFPElement.
            if (this.pfp_element != null)
                this.install_stage = this.pfp_element.install_stage;
        }

        #endregion
    }
}
