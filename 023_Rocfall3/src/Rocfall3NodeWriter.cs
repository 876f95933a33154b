using LORRAVIA;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using static LORRAVIA.LORRAVIAEntityFactoryReader;

namespace Rocfall3
{
    /// <summary>
    /// Node writer for Rocfall3 model graphs
    /// </summary>
    public class Rocfall3NodeWriter : NodeWriter
    {
        // 1. Constants
        public const string ROCFALL3_MODEL_GRAPH_FILE_VERSION_LABEL = "ROCFALL3_MODEL_GRAPH_FILE_VERSION";
        public const double ROCFALL3_MODEL_GRAPH_FILE_VERSION = 1.0;
        public const string ROCFALL3_MODEL_GRAPH_FILE_ROOT_LABEL = "ROCFALL3_MODEL_GRAPH";

        /// <summary>
        /// Initializes a new instance of the Rocfall3NodeWriter class
        /// </summary>
        /// <param name="project_">The project to write</param>
        public Rocfall3NodeWriter(Project project_) : base(project_)
        {
            numGeomNodes = project.GeomGraph.Nodes.Count;
        }

        /// <summary>
        /// Writes the header portion of the file
        /// </summary>
        /// <param name="geometry_stream">The geometry stream to write to</param>
        protected override void WriteHeader(Stream geometry_stream)
        {
            // The root label written here must match the label the matching reader expects, or the
            // saved graph cannot be located on load.
            base.WriteHeaderWithRootLabel(geometry_stream, ROCFALL3_MODEL_GRAPH_FILE_ROOT_LABEL);
            // The file version metadata is written separately from the graph version constant; the
            // value is written with three decimals ("F3"), so 1.009 is stored as "1.009" rather
            // than rounded.
            _shDoc.addVersionMetadata("ROCFALL3_FILE_VERSION", 1.009, "F3");
      }

        /// <summary>
        /// Writes a node to the output stream
        /// </summary>
        /// <param name="nodeType">Type of the node</param>
        /// <param name="node">The node to write</param>
        /// <returns>True if node was handled, false otherwise</returns>
        protected override bool WriteNode(string nodeType, CAD3DNode node)
        {
            // The base writer gets first chance at every node; only node types it does not handle
            // fall through to the Rocfall-specific writers below.
            if (base.WriteNode(nodeType, node))
            {
                return true;
            }
            

            // The order of these type tests matters if any of these node classes derive from one
            // another: the first matching test wins, so a subclass must be tested before its base
            // class.
            if (node is SeederNode)  CreateSeederNode((SeederNode)node);
            else if (node is BarrierNode) CreateBarrierNode((BarrierNode)node);
            else if (node is ContourPlaneNode) CreateContourPlaneNode((ContourPlaneNode)node);
            else if (node is RocfallSlopeNode) CreateSlopeNode((RocfallSlopeNode)node);
            else if (node is RocfallSlopeOperationNode) CreateSlopeOperationNode((RocfallSlopeOperationNode)node);
            else if (node is HeatMapQueryNode) CreateHeatMapNode((HeatMapQueryNode)node);
            else if (node is MaterialRegionNode) CreateMaterialRegionNode((MaterialRegionNode)node);
            else if (node is AutoAssignedMaterialRegionNode) CreateAutoAssignedMaterialRegionNode((AutoAssignedMaterialRegionNode)node);
            else if (node is RockPathsNode) CreateRockPathsNode((RockPathsNode)node);
            else if (node is BarrierResultsNode) CreateBarrierResultNode((BarrierResultsNode)node);

            // Any non-null node that reaches this point reports true, even if none of the type
            // tests above matched and nothing extra was written for it.
            if (node == null)
            {
                return false;
            }

            return true;
        }

       protected override void WriteBody(object sender, DoWorkEventArgs e)
        {
            RFCBackgroundWorker bw = sender as RFCBackgroundWorker;
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            
            if (bw != null)
            {
                // All node writing runs on the GUI thread through the long-action handler, so the
                // loop must keep calling KeepAlive to stop the handler from treating the save as
                // stalled.
                bw.LongActionHandler.ExecOnGUI(new Action(delegate
                {
                    for (int i = 0; i < project.GeomGraph.Nodes.Count; i++)
                    {
                        CAD3DNode node = project.GeomGraph.Nodes[i];
                        string cls_type = node.GetType().ToString();

                        // A non-empty FileLabel overrides the runtime type name as the object
                        // label, so renaming a node class does not change its stored label when a
                        // FileLabel is set.
                        if (node.FileLabel != "") cls_type = node.FileLabel;
                        // Each node is wrapped in its own object; beginWriteNewObject and
                        // endWriteNewObject must stay paired for every iteration, or the nested
                        // structure of the file breaks.
                        _shCurrentNodeObject = _shRootObject.beginWriteNewObject(cls_type);

                        WriteNode(cls_type, node);
                        
                        bw.LongActionHandler.KeepAlive(1000);
                        

                        // Clearing the current node object before closing it stops a later write
                        // from landing in a node that has already been closed.
                        _shCurrentNodeObject = null;
                        _shRootObject.endWriteNewObject();

                        // Progress is reported at most about every 100 ms to limit GUI updates
                        // during large saves.
                        if (bw != null && sw.ElapsedMilliseconds > 100)
                        {
                            // The percentage uses the index before this node is finished and is
                            // never below 1. For example, node 50 of 200 reports 25.
                            int p = (int)Math.Max(1, (100.0 * (i / (double)project.GeomGraph.Nodes.Count)));
                            bw.ReportProgress(p);

                            sw.Restart();
                        }
                        bw.LongActionHandler.KeepAlive(1000);
                    }

                    if (bw != null)
                    {
                        // 100 is reported and the result set only after every node has been
                        // written; if there are no nodes, the loop is skipped and this still runs.
                        bw.ReportProgress(100);
                        bw.Result = true;
                    }
                }));
            }
        }

        #region Geometry

        /// <summary>
        /// Creates and serializes a slope operation node
        /// </summary>
        /// <param name="n">The slope operation node to serialize</param>
        protected void CreateSlopeOperationNode(RocfallSlopeOperationNode n)
        {
            CreateCommonNodeData(n);
        }

        /// <summary>
        /// Creates and serializes a slope node
        /// </summary>
        /// <param name="n">The slope node to serialize</param>
        protected void CreateSlopeNode(RocfallSlopeNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// Creates and serializes a polyline query node
        /// </summary>
        /// <param name="n">The polyline query node to serialize</param>
        private void CreatePolylineQueryNode(PolylineQueryNode n)
        {
            CreateCommonGeometryNodeData(n);

            // Vertices are written first, then material, sample location and sample count; a
            // reader must consume them in this same order.
            LORRAVIAEntityFactoryWriter.CreateXElementForVertices(n.Outline, _shCurrentNodeObject);

            _shCurrentNodeObject.Write(n.ResultsMaterial);
            // The location enum is stored as its integer value, so reordering that enum would
            // change the meaning of files that are already saved.
            _shCurrentNodeObject.Write((int)n.SampleGenerationLocation);
            _shCurrentNodeObject.Write(n.NumSamples);
        }

        /// <summary>
        /// Creates and serializes a seeder node
        /// </summary>
        /// <param name="n">The seeder node to serialize</param>
        protected void CreateSeederNode(SeederNode n)
        {
            CreateCommonGeometryNodeData(n);

            // The seeder type is written before its parameters so a reader can know which
            // parameter layout to expect.
            SerialHierarchicalObjectElement shProperties = _shCurrentNodeObject.beginWriteNewObject("SeederProperty");
            shProperties.WriteEnum(n.seederType);
            n.seederParameters.toSerialObject(shProperties, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        /// <summary>
        /// Creates and serializes a barrier node
        /// </summary>
        /// <param name="n">The barrier node to serialize</param>
        protected void CreateBarrierNode(BarrierNode n)
        {
            CreateCommonGeometryNodeData(n);

            // This label equals BarrierData.FILELABEL; keep the two in step.
            SerialHierarchicalObjectElement shProperties = _shCurrentNodeObject.beginWriteNewObject("Barrier Property");
            n.barrierParameters.toSerialObject(shProperties, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        /// <summary>
        /// Creates and serializes a contour plane node
        /// </summary>
        /// <param name="n">The contour plane node to serialize</param>
        protected void CreateContourPlaneNode(ContourPlaneNode n)
        {
            CreateCommonGeometryNodeData(n);

            SerialHierarchicalObjectElement shPlaneData = _shCurrentNodeObject.beginWriteNewObject("ContourPlaneNodeData");
            n.PlaneData.ToSerialObject(shPlaneData, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        /// <summary>
        /// Creates and serializes a heatmap query node
        /// </summary>
        /// <param name="n">The heatmap query node to serialize</param>
        protected void CreateHeatMapNode(HeatMapQueryNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// Creates and serializes a rock paths node
        /// </summary>
        /// <param name="n">The rock paths node to serialize</param>
        protected void CreateRockPathsNode(RockPathsNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// Creates and serializes a barrier result node
        /// </summary>
        /// <param name="n">The barrier result node to serialize</param>
        protected void CreateBarrierResultNode(BarrierResultsNode n)
        {
            CreateCommonGeometryNodeData(n);

            SerialHierarchicalObjectElement shProperties = _shCurrentNodeObject.beginWriteNewObject("BarrierResultNode");
            // A data object is built from the node's barrier ID, options, polyline points and
            // results model, so these values are written together as one block.
            BarrierResultsNodeData data = new BarrierResultsNodeData(n.barrierNodeID, n.Options, n.polyline_points, n.barrierResultsModel);
            data.ToSerialObject(shProperties, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        /// <summary>
        /// Creates and serializes a material region node
        /// </summary>
        /// <param name="n">The material region node to serialize</param>
        protected void CreateMaterialRegionNode(MaterialRegionNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        /// <summary>
        /// Creates and serializes an auto-assigned material region node
        /// </summary>
        /// <param name="n">The auto-assigned material region node to serialize</param>
        protected void CreateAutoAssignedMaterialRegionNode(AutoAssignedMaterialRegionNode n)
        {
            CreateCommonGeometryNodeData(n);

            SerialHierarchicalObjectElement shAssignedData = _shCurrentNodeObject.beginWriteNewObject("AutoAssignedMaterialRegionData");
            n.AssignedData.ToSerialObject(shAssignedData, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        #endregion
    }
}
