using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using JointBlock_Model;
using JointBlock_Model.Model;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// Reads the model graph GarveNixNodeWriter wrote: the framework's nodes through the base
    /// reader, then the program's own. Unknown node types are skipped.
    /// </summary>
    public class GarveNixNodeReader : NodeReader
    {
        public GarveNixProject GarveNixProj => project as GarveNixProject;

        public GarveNixNodeReader(Project project_) : base(project_)
        {
        }

        protected override void ReadHeader(System.IO.Stream stream, string rootLabel, out string log)
        {
            base.ReadHeader(stream, rootLabel ?? GarveNixNodeWriter.GARVENIX_MODEL_GRAPH_FILE_ROOT_LABEL, out log);
        }

        protected override bool ReadNode(string nodeType, out CAD3DNode newn, out bool skipNode, out List<string> parents, out List<string> children, GeometryNodesReadArgs readArgs)
        {
            if (base.ReadNode(nodeType, out newn, out skipNode, out parents, out children, readArgs))
            {
                (newn as GeometryNode)?.AppliedProperties.Arxive();
                return skipNode;
            }

            skipNode = false;
            switch (nodeType)
            {
                case ResultsNode.NodeFileLabel:
                    newn = LoadResultsNode(out parents, out children);
                    break;
                case HeatMapQueryNode.NodeFileLabel:
                    newn = LoadHeatMapNode(out parents, out children);
                    break;
                case JointSurfaceGeometryNode.NodeFileLabel:
                    newn = LoadJointSurfaceGeometryNode(out parents, out children);
                    break;
                case JointSurfaceOperationNode.NodeFileLabel:
                    newn = LoadJointSurfaceOperationNode(out parents, out children);
                    break;
                default:
                    skipNode = true;
                    break;
            }

            (newn as GeometryNode)?.AppliedProperties.Arxive();
            return true;
        }

        void ApplyProperties(GeometryNode n, List<Tuple<string, string>> appliedProperties)
        {
            foreach (var entry in appliedProperties)
            {
                if (stages.Contains(entry.Item1))
                    n.ApplyProperty(stages[entry.Item1], entry.Item2 == NULL_UID ? null : propertyData[entry.Item2]);
            }
        }

        Dictionary<string, string> ReadMap(string label)
        {
            var map = new Dictionary<string, string>();
            SerialHierarchicalObjectElement shMap = _shCurrentNodeObject.ReadObjectElement(label);
            if (shMap == null)
                return map;
            int count = shMap.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = shMap.ReadString();
                map[key] = shMap.ReadString();
            }
            return map;
        }

        /// <summary>
        /// The blocks are not in the graph file: they come back with the results files.
        /// </summary>
        CAD3DNode LoadResultsNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label,
                out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            var measured = ReadMap(ResultsNode.ENGINE_ID_MEASURED_DATA_FILE_LABEL);
            var synthetic = ReadMap(ResultsNode.ENGINE_ID_SYNTHETIC_DATA_FILE_LABEL);
            var addedSurface = ReadMap(ResultsNode.ENGINE_ID_ADDED_SURFACE_DATA_FILE_LABEL);

            ResultsNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new ResultsNode(UID, Name, null, measured, synthetic, addedSurface, null, null, cad_project.GeomGraph, false);
                n.IsSelected = isSelected;
            }));
            return n;
        }

        CAD3DNode LoadHeatMapNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label,
                out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            HeatMapQueryNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new HeatMapQueryNode(UID, Name, origEntity, cleanEntity, cad_project.GeomGraph, false);
                ApplyProperties(n, appliedProperties);
                n.IsSelected = isSelected;
            }));
            return n;
        }

        CAD3DNode LoadJointSurfaceGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label,
                out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            JointSurfaceGeometryNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new JointSurfaceGeometryNode(UID, Name, cleanEntity as Mesh, null, cad_project.GeomGraph);
                ApplyProperties(n, appliedProperties);
                n.IsSelected = isSelected;
            }));
            return n;
        }

        /// <summary>
        /// The operation has made its joint surfaces already; it comes back with no input.
        /// </summary>
        CAD3DNode LoadJointSurfaceOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

            JointSurfaceOperationNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new JointSurfaceOperationNode(UID, Name, null, null, cad_project.GeomGraph);
            }));
            return n;
        }
    }
}
