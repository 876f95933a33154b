using System.Collections.Generic;
using JointBlock_Model.Model;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// Writes the model graph of the jointed block program: the framework's nodes through the
    /// base writer, then the program's own.
    /// </summary>
    public class GarveNixNodeWriter : NodeWriter
    {
        public const string GARVENIX_MODEL_GRAPH_FILE_ROOT_LABEL = "GARVENIX_MODEL_GRAPH";

        public GarveNixNodeWriter(Project project_) : base(project_)
        {
        }

        /// <summary>
        /// The root label must be the one GarveNixNodeReader looks for.
        /// </summary>
        protected override void WriteHeader(System.IO.Stream geometry_stream)
        {
            base.WriteHeaderWithRootLabel(geometry_stream, GARVENIX_MODEL_GRAPH_FILE_ROOT_LABEL);
            _shDoc.addVersionMetadata(PersisterConstants.GARVENIX_FILE_VERSION_LABEL, PersisterConstants.GARVENIX_FILE_VERSION, "F3");
        }

        protected override bool WriteNode(string nodeType, CAD3DNode node)
        {
            if (base.WriteNode(nodeType, node))
                return true;

            if (node is ResultsNode) CreateResultsNode((ResultsNode)node);
            else if (node is HeatMapQueryNode) CreateCommonGeometryNodeData((HeatMapQueryNode)node);
            else if (node is JointSurfaceGeometryNode) CreateCommonGeometryNodeData((JointSurfaceGeometryNode)node);
            else if (node is JointSurfaceOperationNode) CreateCommonNodeData(node);
            else return false;

            return true;
        }

        /// <summary>
        /// The common data, then the three maps from engine joint IDs to the IDs of the joints'
        /// data, each as a labelled count of key and value pairs.
        /// </summary>
        protected void CreateResultsNode(ResultsNode n)
        {
            CreateCommonGeometryNodeData(n);
            WriteMap(ResultsNode.ENGINE_ID_MEASURED_DATA_FILE_LABEL, n.jointEngineIDToMeasuredDataID);
            WriteMap(ResultsNode.ENGINE_ID_SYNTHETIC_DATA_FILE_LABEL, n.jointEngineIDToSyntheticDataID);
            WriteMap(ResultsNode.ENGINE_ID_ADDED_SURFACE_DATA_FILE_LABEL, n.jointEngineIDToAddedSurfaceDataID);
        }

        void WriteMap(string label, Dictionary<string, string> map)
        {
            SerialHierarchicalObjectElement shMap = _shCurrentNodeObject.beginWriteNewObject(label);
            shMap.Write(map.Count);
            foreach (KeyValuePair<string, string> pair in map)
            {
                shMap.Write(pair.Key);
                shMap.Write(pair.Value);
            }
            _shCurrentNodeObject.endWriteNewObject();
        }
    }
}
