/*
 * Extends the TetGen-based mesher with a staged solid jointer, a support element generator and a
 * discharge element generator. After meshing, PostMesh builds all three. GetElementAtStage then
 * serves each element as seen at a given stage, through the jointer when joints exist. Three
 * readers restore these parts: a tagged hierarchical stream, raw support data from a query store,
 * and an older binary stream. The hierarchical writer and reader use one fixed order: base data,
 * three marker strings each followed by that part's data, then optional preprocessing options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RS3
{
    internal class TetMesh2017 : TetGenMesher, IMesh3D, IMesher3D, ISerialHierarchicalConvertible, IJointedMesher3D, ISupportElementGenerator
    {
        public TetMesh2017(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, List<GeometryNode> geometry_nodes, MeshSettings mesh_settings, MeshPreProcessingOptions preprocessing, List<MeshRefinementNode> mesh_refinement = null) : base(proj, staged_proj, cad_geometry_graph, geometry_nodes, mesh_settings, preprocessing, mesh_refinement)
        {
            // The generators start out null and are only created by PostMesh or by
            // deserialization.
            SolidJointer = null;
            SupportElements = null;
            DischargeElements = null;
        }
        public TetMesh2017(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, MeshSettings mesh_settings) : base(proj, staged_proj, cad_geometry_graph, mesh_settings) { }


        /// <summary>
        /// Forwards detach and attach to the support generator; both do nothing when it is absent.
        /// </summary>
        public void detach()
        {
            if (SupportElements != null)
                SupportElements.detach();
        }
        public void attach()
        {
            if (SupportElements != null)
                SupportElements.attach();
        }
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);
            // Each marker is written even when its part is absent, so a reader can read the same
            // three strings in order and know what follows.
            shObject.Write((SolidJointer == null) ? "NotJointable" : "IsJointable");
            if (SolidJointer != null)
                SolidJointer.toSerialObject(shObject, shDoc);
            shObject.Write((SupportElements == null) ? "DoesNotGenerateSupportElements" : "CanGenerateSupportElements");
            if (SupportElements != null)
                SupportElements.toSerialObject(shObject, shDoc);
            shObject.Write((DischargeElements == null) ? "DoesNotGenerateElements" : "CanGenerateDischargeElements");
            if (DischargeElements != null)
                DischargeElements.toSerialObject(shObject, shDoc);
            // Preprocessing options are tagged only when present; readers treat the tag as
            // optional.
            if (preprocessing_options != null)
            {
                shObject.Write("HasMeshPrepOptions");
                preprocessing_options.toSerialObject(shObject, shDoc);
            }
            return shObject;
        }
        /// <summary>
        /// The raw support data is loaded as a separate document rooted at "mesh_support" and read
        /// in the same marker order as toSerialObject. This path does not read preprocessing
        /// options.
        /// </summary>
        public override void from_query_settings(LORRAVIA.IO.MeshDataStoreForLoading settings)
        {
            base.from_query_settings(settings);
            SerialHierarchicalDocumentWithMetadata shDoc = new SerialHierarchicalDocumentWithMetadata();
            System.IO.MemoryStream mem_stream = new System.IO.MemoryStream(settings.raw_support_data);
            SerialHierarchicalObjectElement jointer_so = shDoc.beginLoad(mem_stream, "mesh_support", out _);
            if (jointer_so.ReadString() == "IsJointable")
            {
                SolidJointer = StagedSolidJointer.Create(this, _cad_graph);
                SolidJointer.fromSerialObject(jointer_so, shDoc);
            }
            if (jointer_so.ReadString() == "CanGenerateSupportElements")
            {
                SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, SolidJointer);
                SupportElements.fromSerialObject(jointer_so, shDoc);
            }
            if (jointer_so.ReadString() == "CanGenerateDischargeElements")
            {
                DischargeElements = new DischargeElementGenerator(_cad_graph, this);
                DischargeElements.fromSerialObject(jointer_so, shDoc);
            }
        }
        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            //if DNE --> -1 NaN is default // if doc == null --> -1
            double version = (shDoc == null) ? -1.0 : shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");
            version = (double.IsNaN(version)) ? -1.0 : version;
            double staged_jointer_file_version = shDoc == null ? -1.0 : shDoc.getVersionMetadata("STAGED_SOLID_JOINTER_FILE_VERSION_LABEL");
            staged_jointer_file_version = double.IsNaN(staged_jointer_file_version) ? -1.0 : staged_jointer_file_version;
            base.fromSerialObject(shObject, shDoc);
            if (shObject.ReadString() == "IsJointable")
            {
                if (SolidJointer == null)
                    SolidJointer = StagedSolidJointer.Create(this, _cad_graph);
                if (SolidJointer != null)
                {
                    // Jointer data is read directly when a staged-jointer label of at least 1.0
                    // exists or the mesher version exceeds 3.003. Otherwise, for example at mesher
                    // version 3.002 with no jointer label, a legacy SolidElementJointer sized to
                    // the node count is read and converted.
                    if (staged_jointer_file_version >= 1.0)
                        SolidJointer.fromSerialObject(shObject, shDoc);
                    else if (version > 3.003)
                        SolidJointer.fromSerialObject(shObject, shDoc);
                    else
                    {
                        SolidElementJointer old_jointer = new SolidElementJointer(_staged_project, _cad_graph, this, _nodes.Count);
                        old_jointer.fromSerialObject(shObject, shDoc);
                        SolidJointer.ConvertFromSolidElementJointer(_staged_project, old_jointer);
                    }
                }
            }
            // Generators are created before reading only when absent, so objects already present
            // are refilled in place.
            if (shObject.ReadString() == "CanGenerateSupportElements")
            {
                if (SupportElements == null)
                    SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, SolidJointer);
                if (SupportElements != null)
                    SupportElements.fromSerialObject(shObject, shDoc);
            }
            if (shObject.ReadString() == "CanGenerateDischargeElements")
            {
                if (DischargeElements == null)
                    DischargeElements = new DischargeElementGenerator(_cad_graph, this);
                if (DischargeElements != null)
                    DischargeElements.fromSerialObject(shObject, shDoc);
            }
            // The tag is read whenever options exist, which is always after the default is
            // created. A tag other than "HasMeshPrepOptions" is consumed and ignored, and
            // exceptions here are caught so the rest of the loaded mesh is kept.
            try
            {
                string tag = "";
                if (preprocessing_options == null)
                    preprocessing_options = new MeshPreProcessingOptions();
                if (preprocessing_options != null)
                    tag = shObject.ReadString();
                if (tag == "HasMeshPrepOptions")
                    preprocessing_options.fromSerialObject(shObject, shDoc);
                // The project receives its own copy of the loaded options rather than the mesher's
                // object.
                if (_project is RS3Project)
                    (_project as RS3Project).MeshPreProcessing = new MeshPreProcessingOptions(preprocessing_options);
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }
        }
        /// <summary>
        /// In the binary format, all three parts are always present. The jointer is always created,
        /// but legacy jointer data is read and converted only from version 2.009 on.
        /// </summary>
        public override void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            base.fromSerialObject(reader, version, idToObjectMap);

            if (SolidJointer == null)
                SolidJointer = StagedSolidJointer.Create(this, _cad_graph);
            if (version >= 2.009 && SolidJointer != null)
            {
                SolidElementJointer old_jointer = new SolidElementJointer(_staged_project, _cad_graph, this, _nodes.Count);
                old_jointer.fromSerialObject(reader, version, idToObjectMap);
                SolidJointer.ConvertFromSolidElementJointer(_staged_project, old_jointer);
            }
            if (SupportElements == null)
                SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, SolidJointer);
            if (SupportElements != null)
                SupportElements.fromSerialObject(reader, version, idToObjectMap);
            if (DischargeElements == null)
                DischargeElements = new DischargeElementGenerator(_cad_graph, this);
            if (DischargeElements != null)
                DischargeElements.fromSerialObject(reader, version, idToObjectMap);
            // From version 2.005 the preprocessing options may follow. The stream position is
            // saved so a missing tag can be unread, which requires a seekable stream.
            if (version >= 2.005)
            {
                try
                {
                    if (preprocessing_options == null)
                        preprocessing_options = new MeshPreProcessingOptions();

                    long pos = reader.BaseStream.Position;
                    string tag = reader.ReadString();
                    if (tag != "HasMeshPrepOptions")
                    {
                        // Rewinds so that whatever reads after this method sees the bytes that
                        // were peeked.
                        reader.BaseStream.Position = pos;
                        return;
                    }

                    preprocessing_options.fromSerialObject(reader, version, idToObjectMap);
                    if (_project is RS3Project)
                        (_project as RS3Project).MeshPreProcessing = new MeshPreProcessingOptions(preprocessing_options);
                }
                catch (Exception ex)
                {
                    string s = ex.Message;
                }
            }
        }
        protected override bool PostMesh(out string errmsg, RFCBackgroundWorker bw = null)
        {
            base.PostMesh(out errmsg, bw);
            // The jointer is rebuilt for each new mesh, and a failed creation or failed jointing
            // aborts with an error message.
            SolidJointer = StagedSolidJointer.Create(this, _cad_graph, bw);
            if (SolidJointer == null || !SolidJointer.JointMesh())
            {
                errmsg = "Error jointing the mesh";
                return false;
            }
            // The old support generator is detached before being replaced by one bound to the new
            // jointer.
            if (SupportElements != null)
                SupportElements.detach();
            SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, SolidJointer);
            // When any CAD node has a support role, the generator is told to regenerate all
            // supports.
            if (_cad_graph.Nodes.Any((LORRAVIA.CAD3DNode n) => LORRAVIA.CAD3DGraph.IsSupportRole(n.Role)))
                SupportElements.SetRegenAllSupports();
            DischargeElements = new DischargeElementGenerator(_cad_graph, this);
            errmsg = "";
            return true;
        }

        public IReadOnlyList<int> GetElementAtStage(int eID, Stage s)
        {
            // An out-of-range ID or one missing from _eID_to_uID gives an empty list instead of
            // throwing.
            if (eID < 0 || Elements.Count <= eID || !_eID_to_uID.ContainsKey(eID)) return new List<int>();
            // Without a jointer, without joints or without a stage, the element's own node list is
            // returned. A null jointed result falls back to the same list.
            if (SolidJointer == null || !SolidJointer.HasJoints() || s == null) return Elements[eID];
            List<int> jntdElmnt = SolidJointer.GetJointedElement(eID, s);
            if (jntdElmnt == null) return Elements[eID];
            return jntdElmnt;
        }

        public void postComputefile()
        {
        }

        public void InitializeJointElementGenerator()
        {
        }

        public StagedSolidJointer SolidJointer { get; private set; }
        public SupportElementGenerator SupportElements { get; private set; }
        public DischargeElementGenerator DischargeElements { get; private set; }
        public JointElementGenerator JointElements { get; private set; }
    }
}
