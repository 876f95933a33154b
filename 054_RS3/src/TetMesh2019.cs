using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LORRAVIA;
using RFCCollections;
#if VECTORIZATION_CHECK
using System.Numerics;
#else
#endif

namespace RS3
{
    internal class TetMesh2019 : CM2IGLMesher, IMesh3D, IJointedMesher3D, ISupportElementGenerator
    {
        private CAD3DGraph _cad_graph;
        public TetMesh2019(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, List<GeometryNode> geometry_nodes, MeshSettings mesh_settings, MeshPreProcessingOptions preprocessing, List<IMeshRefinement> mesh_refinement = null) : base(proj, staged_proj, cad_geometry_graph, geometry_nodes, mesh_settings, preprocessing, mesh_refinement)
        {
            _cad_graph = cad_geometry_graph;
            SolidJointer = null;
            SupportElements = null;
            DischargeElements = null;
            JointElements = null;
        }

        public TetMesh2019(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, MeshSettings mesh_settings) : base(proj, staged_proj, cad_geometry_graph,mesh_settings)
        {
            _cad_graph = cad_geometry_graph;
        }

        public void detach()
        {
            if (SupportElements != null)
            {
                SupportElements.detach();
            }
        }

        public void attach()
        {
            if (SupportElements != null)
            {
                SupportElements.attach();
            }
        }

        public override void from_query_settings(LORRAVIA.IO.MeshDataStoreForLoading settings)
        {
            base.from_query_settings(settings);
            var shDoc = new SerialHierarchicalDocumentWithMetadata();
            var shObject = shDoc.beginLoad(new MemoryStream(settings.raw_support_data), "mesh_support", out var version_string);

            string val = shObject.ReadString();
            if (val == "IsJointable")
            {
                SolidJointer = StagedSolidJointer.Create(this, _cad_graph);
                SolidJointer.fromSerialObject(shObject, shDoc);
            }
            val = shObject.ReadString();
            if (val == "CanGenerateSupportElements")
            {
                SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, SolidJointer);
                SupportElements.fromSerialObject(shObject, shDoc);
            }
            val = shObject.ReadString();
            if (val == "CanGenerateDischargeElements")
            {
                DischargeElements = new DischargeElementGenerator(_cad_graph, this);
                DischargeElements.fromSerialObject(shObject, shDoc);
            }
            bool hasJoint = shObject.ReadBoolean();
            if (hasJoint)
            {
                InitializeJointElementGenerator();
                JointElements.fromSerialObject(shObject, shDoc);
            }
        }

        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);
            shObject.Write(SolidJointer == null ? "NotJointable" : "IsJointable");
            if (SolidJointer != null)
            {
                SolidJointer.toSerialObject(shObject, shDoc);
            }
            shObject.Write(SupportElements == null ? "DoesNotGenerateSupportElements" : "CanGenerateSupportElements");
            if (SupportElements != null)
            {
                SupportElements.toSerialObject(shObject, shDoc);
            }
            shObject.Write(DischargeElements == null ? "DoesNotGenerateElements" : "CanGenerateDischargeElements");
            if (DischargeElements != null)
            {
                DischargeElements.toSerialObject(shObject, shDoc);
            }
            bool hasJoint = JointElements != null;
            shObject.Write(hasJoint);
            if (hasJoint)
            {
                JointElements.toSerialObject(shObject, shDoc);
            }
            return shObject;
        }

        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            var mesher_ver = shDoc?.getVersionMetadata("MESHER3D_FILE_VERSION") ?? -1;
            mesher_ver = double.IsNaN(mesher_ver) ? -1:mesher_ver;
            var jointer_ver = shDoc?.getVersionMetadata("STAGED_SOLID_JOINTER_FILE_VERSION_LABEL") ?? -1;
            jointer_ver = double.IsNaN(jointer_ver) ? -1:jointer_ver;
            base.fromSerialObject(shObject, shDoc);
            string val = shObject.ReadString();
            if (val == "IsJointable")
            {
                if (SolidJointer == null)
                {
                    SolidJointer = StagedSolidJointer.Create(this, _cad_graph);
                }
                if (SolidJointer != null)
                {
                    if (jointer_ver >= 1)
                    {
                        SolidJointer.fromSerialObject(shObject, shDoc);
                    }
                    else
                    {
                        if (mesher_ver <= 3.003)
                        {
                            SolidElementJointer staged_solid_jointer =
                                new SolidElementJointer(_staged_project, _cad_graph, this, _nodes.Count);
                            staged_solid_jointer.fromSerialObject(shObject, shDoc);
                            SolidJointer.ConvertFromSolidElementJointer(_staged_project, staged_solid_jointer);
                        }
                        else
                        {
                            SolidJointer.fromSerialObject(shObject, shDoc);
                        }
                    }
                }
            }
            val = shObject.ReadString();
            if (val == "CanGenerateSupportElements")
            {
                if (SupportElements == null)
                {
                    SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, SolidJointer);
                }
                if (SupportElements != null)
                {
                    SupportElements.fromSerialObject(shObject, shDoc);
                }
            }
            val = shObject.ReadString();
            if (val == "CanGenerateDischargeElements")
            {
                if (DischargeElements == null)
                {
                    DischargeElements = new DischargeElementGenerator(_cad_graph, this);
                }
                if (DischargeElements != null)
                {
                    DischargeElements.fromSerialObject(shObject, shDoc);
                }
            }
            if(mesher_ver >= 3.003)
            {
                var hasJoint = shObject.ReadBoolean();
                if ( hasJoint)
                {
                    InitializeJointElementGenerator();
                    JointElements.fromSerialObject(shObject, shDoc);
                }
            }
        }

        public string Log
        {
            get
            {
                if (SupportElements != null)
                {
                    return SupportElements.Log;
                }
                return "";
            }
        }

        public string GetNotifyRemeshMsg()
        {
            if(_cad_graph == null|| SupportElements?.GeneratorVersion == null)
                return "";
            string message = "";
            Version latestVersion = new Version(4, 0, 4, 3);
            bool oldJointDFN = _cad_graph.getModelLeaves()?.OfType<LinerGeometryNode>()?.Any(n => n.HasJoint) ?? false;
            bool oldJointedSurface = _cad_graph.getExternalGeometryLeaves()?.Any(n => n is JointSurfaceGeometryNode) ?? false;
            if (SupportElements.GeneratorVersion < latestVersion && (oldJointDFN||oldJointedSurface))
            {
                if (oldJointedSurface)
                {
                    message += "<WARNING>There are updates to the joint/DFN elements, support elements and/or its dependencies." +
                    Environment.NewLine + Environment.NewLine +
                    "It is strongly recommended to re-mesh this model in order to get updated elements." + Environment.NewLine;
                }
                else
                {
                    message += "<WARNING>There are updates to the support elements and/or its dependencies." +
                               Environment.NewLine +
                               Environment.NewLine +
                               "It is strongly recommended to re-save the compute file to get updated support elements." +
                               Environment.NewLine;
                }
                
            }
            return message;
        }
        
        protected override bool PostMesh(out string errmsg, RFCBackgroundWorker bw = null)
        {
            base.PostMesh(out errmsg, bw);

            SolidJointer = StagedSolidJointer.Create(this, _cad_graph, bw);
            if (SolidJointer == null || !SolidJointer.JointMesh())
            {
                errmsg = "Error jointing the mesh";
                return false;
            }

            if (SupportElements != null)
            {
                SupportElements.detach();
            }

            SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, SolidJointer);
            if (_cad_graph.Nodes.Any(n => CAD3DGraph.IsSupportRole(n.Role)))
            {
                SupportElements.SetRegenAllSupports();
            }

            var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            SupportElements.SetVersion(ver);

            DischargeElements = new DischargeElementGenerator(_cad_graph, this);
            
            InitializeJointElementGenerator();

            errmsg = "";
            return true;
        }

        public void InitializeJointElementGenerator()
        {
            if (_staged_project != null && _cad_graph != null && SolidJointer != null)
            {
                JointElements = new JointElementGenerator(_staged_project, _cad_graph, this, SolidJointer);
            }
        }

        public IReadOnlyList<int> GetElementAtStage(int eID, Stage s)
        {
            if (eID < 0 || Elements.Count <= eID || !_eID_to_uID.ContainsKey(eID))
            {
                return new List<int>();
            }
            
            if (SolidJointer == null || !SolidJointer.HasJoints() || s == null)
            {
                return Elements[eID];
            }

            var jointed_element = SolidJointer.GetJointedElement(eID, s);
            if (jointed_element == null)
            {
                return Elements[eID];
            }

            return jointed_element;
        }

        public void postComputefile()
        {
        }

        /********************************************
         *
         *  SUPPORT ELEMENT GENERATOR IMPLEMENTATION
         *
         ********************************************/
        public StagedSolidJointer SolidJointer { get; private set; }

        public SupportElementGenerator SupportElements { get; private set; }

        public DischargeElementGenerator DischargeElements { get; private set; }

        public JointElementGenerator JointElements { get; private set; }
    }
}
