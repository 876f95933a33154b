/*
 * Represents a connection point attached to one PFPElement. It reuses the parent's pID and
 * connectivity but exposes only the parent's first node and node ID. It adds its own face list, a
 * liner layer or interface guid, and its own install and removal stages. Objects are built either
 * directly from a parent element or, for loading, from an IStagedProject and then filled by one of
 * the two fromSerialObject overloads. Loading finds the parent by its uID in a table that
 * PFPElement.fromSerialObject fills, so parent elements must be read before their connection
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using LORRAVIA;

namespace RS3 {
    public class PFPConnectionElement : IPFPElement {
        IStagedProject proj;
        public int pID { get { return pfp_element.pID; } }
        public int eID { get; set; }
        public Stage install_stage { get; private set; }
        public Stage remove_stage { get; private set; }
        public List<int> e_cxn { get { return pfp_element.e_cxn; } }
        /// <summary>
        /// Each call builds a new one-item list from the parent's first node, so changes to the
        /// returned list do not reach the parent; an empty parent node list makes First() throw.
        /// </summary>
        public List<Point3D> nodes { get { return new List<Point3D>(1) { pfp_element.nodes.First() }; } }
        public List<int> nIDs { get { return new List<int>(1) { pfp_element.nIDs.First() }; } }

        public string linerlayer_or_interface_guid { get; private set; }
        public List<int> face_cnx { get; private set; }
        public PFPElement pfp_element { get; private set; }

        public PFPConnectionElement(PFPElement p, string _linerlayer_or_interface_guid, List<int> _face_cnx, Stage _install_stage, Stage _removal_stage) {
            eID = -1;
            pfp_element = p;
            linerlayer_or_interface_guid = _linerlayer_or_interface_guid;
            face_cnx = _face_cnx;
            install_stage = _install_stage;
            remove_stage = _removal_stage;
        }

        /// <summary>
        /// This loading constructor is the only place proj is set, and fromSerialObject needs proj
        /// to look up stages by UID; all other fields stay unset until a read.
        /// </summary>
        public PFPConnectionElement(IStagedProject _proj) {
            proj = _proj;
        }

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            shObject.Write(pfp_element.uID);
            shObject.Write(eID);
            shObject.Write(linerlayer_or_interface_guid);
            shObject.Write(face_cnx.Count);
            foreach (int face in face_cnx)
                shObject.Write(face);
            // The remove stage is written before the install stage, and both readers expect that
            // order.
            shObject.Write(remove_stage.UID);
            shObject.Write(install_stage.UID);
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc) {
            string pfp_element_uID = shObject.ReadString();
            // An unknown uID leaves pfp_element unset; the rest of this object's record is still read.
            shDoc.ArbitraryData.TryGetValue(pfp_element_uID, out object pfpObject);
            pfp_element = pfpObject as PFPElement;
            eID = shObject.ReadInt32();
            linerlayer_or_interface_guid = shObject.ReadString();
            int face_cnx_cnt = shObject.ReadInt32();
            face_cnx = new List<int>(face_cnx_cnt);
            for (int i = 0; i < face_cnx_cnt; i++) {
                int face_id = shObject.ReadInt32();
                face_cnx.Add(face_id);
            }
            string remove_stage_id = shObject.ReadString();
            // An id that is neither AFTER_LAST nor the UID of a project stage leaves remove_stage
            // null, because Find returns null when nothing matches.
            remove_stage =
                remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                proj.Stages.ToList().Find(s => s.UID == remove_stage_id);
            // The install stage UID is only present in files whose MESHER3D_FILE_VERSION metadata
            // is 3.009 or higher; a 3.008 file has no such string, so no read may be attempted
            // there.
            if (shDoc.getVersionMetadata("MESHER3D_FILE_VERSION") >= 3.009) {
                string install_stage_id = shObject.ReadString();
                install_stage =
                    install_stage_id == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST :
                    install_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                    proj.Stages.ToList().Find(s => s.UID == install_stage_id);
            } else {
                // Previous versions of the model file didn't keep track of the 
                // individual install and removal stages of PFPInterfaceElements  
                // and PFPConnectionElements. So there is no means to set these stages
                // based on this older file. So use the install stage of the parent
                // PFPElement as the next best approximation.
                install_stage = pfp_element?.install_stage;
            }
        }

        /// <summary>
        /// Reads the same record layout from a plain BinaryReader, and looks the parent up in the
        /// given uID table instead of the document's ArbitraryData.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> uidToPFPElement) {
            string pfp_element_uID = reader.ReadString();
            uidToPFPElement.TryGetValue(pfp_element_uID, out object pfpObject);
            pfp_element = pfpObject as PFPElement;
            eID = reader.ReadInt32();
            linerlayer_or_interface_guid = reader.ReadString();
            int face_cnx_cnt = reader.ReadInt32();
            face_cnx = new List<int>(face_cnx_cnt);
            for (int i = 0; i < face_cnx_cnt; i++) {
                int face_id = reader.ReadInt32();
                face_cnx.Add(face_id);
            }
            string remove_stage_id = reader.ReadString();
            remove_stage =
                remove_stage_id == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST :
                proj.Stages.ToList().Find(s => s.UID == remove_stage_id);
            // This path reads no install stage UID; it takes the parent's install stage, or null
            // when the parent uID was not found.
            install_stage = pfp_element != null ? pfp_element.install_stage : null;
        }
    }
}
