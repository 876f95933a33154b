/*
 * Models a point where a bolt crosses a liner layer or an interface, of type HINGE or BCJ, around
 * a wrapped BoltElement of which it exposes only the first node. An instance is either built whole
 * by the first constructor or built empty from a project and filled by a fromSerialObject
 * overload. toSerialObject writes fields in a fixed order that the hierarchical reader reads back
 * in the same order. When a file lacks the install stage, direction and j-ids, these are taken
 * from the bolt instead, which the BinaryReader overload always does.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public class BoltCrossingElement : IBoltElement
    {
        private LORRAVIA.IStagedProject proj;

        public enum BoltCrossingType
        {
            HINGE,
            BCJ
        }

        public BoltCrossingType type { get; private set; }
        public int bID => bolt_element.bID;
        public int eID { get; set; }
        public LORRAVIA.Stage install_stage { get; private set; }

        public LORRAVIA.Stage remove_stage { get; private set; }
        public List<int> e_cxn { get { return bolt_element.e_cxn; } }
        /// <summary>
        /// Builds a new one-element list holding the Clone of the bolt's first node; First() throws
        /// if the bolt has no nodes.
        /// </summary>
        public List<devDept.Geometry.Point3D> nodes { get { return new List<devDept.Geometry.Point3D>(1) { (devDept.Geometry.Point3D)bolt_element.nodes.First().Clone() }; } }
        public List<int> nIDs { get { return new List<int>(1) { bolt_element.nIDs.First() }; } }
        public int jeID { get; set; }
        public int jnID { get; set; }
        public string linerElementUID { get; private set; }
        public List<int> face_cnx { get; private set; }

        public BoltElement bolt_element { get; private set; }

        public devDept.Geometry.Vector3D bolt_dir { get; private set; }

        /// <summary>
        /// Sets eID, jeID and jnID to -1 until they are assigned. proj stays unset here, and both
        /// readers fall back to proj.Stages when a stage UID is not a sentinel.
        /// </summary>
        public BoltCrossingElement(BoltCrossingType _type, BoltElement b, devDept.Geometry.Vector3D v, string _linerlayer_or_interface_guid, List<int> _face_cnx, LORRAVIA.Stage _install_stage, LORRAVIA.Stage _remove_stage)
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

        public BoltCrossingElement(LORRAVIA.IStagedProject _proj)
        {
            proj = _proj;
        }

        /// <summary>
        /// Order is bolt uID, type as int, eID, liner uid, face count then each face id, remove
        /// stage UID, install stage UID, direction X, Y, Z, jeID, jnID; for face_cnx {4, 7} the
        /// face part is 2, 4, 7. The hierarchical reader depends on this exact order.
        /// </summary>
        public LORRAVIA.SerialHierarchicalObjectElement toSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(bolt_element.uID);
            shObject.Write((int)type);
            shObject.Write(eID);
            shObject.Write(linerElementUID);
            shObject.Write(face_cnx.Count);
            foreach (int fc in face_cnx)
            {
                shObject.Write(fc);
            }
            // The remove stage comes before the install stage because the reader always reads it,
            // but reads the install stage and everything after it only for versions above 3.0.
            shObject.Write(remove_stage.UID);

            shObject.Write(install_stage.UID);
            shObject.Write(bolt_dir.X);
            shObject.Write(bolt_dir.Y);
            shObject.Write(bolt_dir.Z);
            shObject.Write(jeID);
            shObject.Write(jnID);
            return shObject;
        }

        public void fromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc)
        {
            double file_version = shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");

            string boltElement_uid = shObject.ReadString();
            // An unknown uID leaves bolt_element null; the older-file branch then gets a null
            // install stage, and the exception thrown in its try block is caught.
            shDoc.ArbitraryData.TryGetValue(boltElement_uid, out object boltObject);

            bolt_element = boltObject as BoltElement;
            type = (BoltCrossingType)shObject.ReadInt32();
            eID = shObject.ReadInt32();
            linerElementUID = shObject.ReadString();
            int num_fc = shObject.ReadInt32();
            face_cnx = new List<int>(num_fc);
            for (int i = 0; i < num_fc; i++)
            {
                int this_fc = shObject.ReadInt32();
                face_cnx.Add(this_fc);
            }
            string remove_stage_id = shObject.ReadString();
            // The two sentinel stages are matched by UID first; any other UID is looked up in the
            // project's stages, and List.Find gives null when none matches.
            remove_stage = (remove_stage_id == LORRAVIA.Stage.AFTER_LAST.UID) ?
                                    LORRAVIA.Stage.AFTER_LAST :
                                    (remove_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID) ?
                                        LORRAVIA.Stage.BEFORE_FIRST :
                                        proj.Stages.ToList().Find((LORRAVIA.Stage s) => s.UID == remove_stage_id);

            // Version 3.0 itself takes the else branch, since the test is strictly greater.
            if (file_version > 3.0)
            {
                string install_stage_id = shObject.ReadString();
                install_stage = (install_stage_id == LORRAVIA.Stage.BEFORE_FIRST.UID) ?
                                        LORRAVIA.Stage.BEFORE_FIRST :
                                        (install_stage_id == LORRAVIA.Stage.AFTER_LAST.UID) ?
                                            LORRAVIA.Stage.AFTER_LAST :
                                            proj.Stages.ToList().Find((LORRAVIA.Stage s) => s.UID == install_stage_id);
                double x = shObject.ReadDouble();
                double y = shObject.ReadDouble();
                double z = shObject.ReadDouble();
                bolt_dir = new devDept.Geometry.Vector3D(x, y, z);
                jeID = shObject.ReadInt32();
                jnID = shObject.ReadInt32();
            }
            else
            {
                // The direction runs from the bolt's first node to its last, normalized unless
                // zero; nodes (0,0,0) and (0,0,2) give (0,0,1), and coincident ends leave the zero
                // vector.
                this.install_stage = bolt_element?.install_stage;
                bolt_dir = new devDept.Geometry.Vector3D();
                try
                {
                    var p0 = bolt_element.nodes.First();
                    var p1 = bolt_element.nodes.Last();
                    bolt_dir = new devDept.Geometry.Vector3D(p0, p1);
                    if (!bolt_dir.IsZero) bolt_dir.Normalize();
                    jeID = -1;
                    jnID = -1;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Reads the same leading layout up to the remove stage, then always derives install stage,
        /// direction and j-ids from the bolt; version is not used.
        /// </summary>
        public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> uidToBoltElement)
        {
            string boltElement_uid = reader.ReadString();
            uidToBoltElement.TryGetValue(boltElement_uid, out object boltObject);

            bolt_element = boltObject as BoltElement;
            type = (BoltCrossingType)reader.ReadInt32();
            eID = reader.ReadInt32();
            linerElementUID = reader.ReadString();
            int num_fc = reader.ReadInt32();
            face_cnx = new List<int>(num_fc);
            for (int i = 0; i < num_fc; i++)
            {
                int this_fc = reader.ReadInt32();
                face_cnx.Add(this_fc);
            }
            string remove_stage_id = reader.ReadString();
            // Only AFTER_LAST is checked before the project lookup here, so any other UID goes
            // through proj.Stages.
            remove_stage = (remove_stage_id == LORRAVIA.Stage.AFTER_LAST.UID) ?
                                    LORRAVIA.Stage.AFTER_LAST :
                                        proj.Stages.ToList().Find((LORRAVIA.Stage s) => s.UID == remove_stage_id);


            install_stage = bolt_element?.install_stage;
            bolt_dir = new devDept.Geometry.Vector3D();
            try
            {
                var p0 = bolt_element.nodes.First();
                var p1 = bolt_element.nodes.Last();
                bolt_dir = new devDept.Geometry.Vector3D(p0, p1);
                if (!bolt_dir.IsZero) bolt_dir.Normalize();
                jeID = -1;
                jnID = -1;
            }
            catch (Exception) { }
        }
    }
}
