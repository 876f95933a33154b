/*
 * Serializes the project's geometry graph into a hierarchical object document, with one child
 * object per graph node. WriteBody walks the nodes in graph order. For each node it opens a child
 * object, stores it in _shCurrentNodeObject and calls WriteNode, then clears the field and closes
 * the object. WriteNode first offers the node to the base writer and otherwise picks a Create
 * method by runtime type. Each Create method appends values in a fixed sequence, so a reader has
 * to consume them in exactly that order. Collections are written as a count followed by the items,
 * and an absent sub-object is still opened, but under NULL_LABEL instead of its normal label.
 */
using devDept.Geometry;
using devDept.Serialization;
using EntityOperators.Map;
using LORRAVIA;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using static LORRAVIA.BoundaryApplicationGeometryNode;

namespace Examine3
{
    /// <summary>
    /// Extends the base node writer with Examine3 node types, its own document root label and an
    /// extra version entry in the header.
    /// </summary>
    public class Examine3NodeWriter : NodeWriter
    {
        public const string Examine3_MODEL_GRAPH_FILE_VERSION_LABEL = "Examine3_MODEL_GRAPH_FILE_VERSION";
        public const double Examine3_MODEL_GRAPH_FILE_VERSION = 2.008;

        /// <summary>
        /// Passed to WriteHeaderWithRootLabel in WriteHeader, so every document this writer
        /// produces starts under this root.
        /// </summary>
        public const string Examine3_MODEL_GRAPH_FILE_ROOT_LABEL = "Examine3_MODEL_GRAPH";

        /// <summary>
        /// Labels for optional child objects, used only when the value they wrap is present.
        /// </summary>
        private const string FIELD_POINTS_LABEL = "Field Points";
        private const string MESH_TRIANGLES_LABEL = "Mesh Triangles";
        private const string MESH_NODES_LABEL = "Mesh Nodes";
        private const string AUTOMATIC_MESH_SETTINGS_LABEL = "AutomaticMeshSettings";
        private const string OUTLINE_POINTS_LABEL = "Outline Points";
        /// <summary>
        /// Used as the child-object label in place of the normal one when the wrapped value is
        /// null, so a reader can tell an absent sub-object from a present one.
        /// writePointIndexToUIDs also writes it in place of null or empty UID strings.
        /// </summary>
        private const string NULL_LABEL = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";

        public Examine3NodeWriter(Project project_) : base(project_)
        {
            // Count is an int, so this keeps the node count at construction time; nodes added to
            // the graph afterwards are not reflected in it.
            numGeomNodes = project.GeomGraph.Nodes.Count;
        }

        protected override void WriteHeader(Stream geometry_stream)
        {
            // The root label has to be in place before the version entry is added to the same
            // document.
            base.WriteHeaderWithRootLabel(geometry_stream, Examine3_MODEL_GRAPH_FILE_ROOT_LABEL);
            _shDoc.addVersionMetadata("EXAMINE3_FILE_VERSION", 1.025, "F3");
        }

        protected override bool WriteNode(string nodeType, CAD3DNode node)
        {
            // Node types the base writer knows are finished there, and returning at once keeps
            // them from also getting an Examine3 layout.
            if (base.WriteNode(nodeType, node))
                return true;

            // The type patterns are tested top to bottom and the first match wins.
            // StressRibbonQueryNode is passed to CreatePolylineQueryNode, so it is a
            // PolylineQueryNode. It is tested first so the less specific branch does not catch it
            // and drop its ribbon fields.
            if (node is EmbeddedImprintNode embeddedImprintNode)
                CreateEmbeddedImprintedNode(embeddedImprintNode);
            else if (node is StressRibbonQueryNode stressRibbonQueryNode)
                CreateStressRibbonQueryNode(stressRibbonQueryNode);
            else if (node is PolylineQueryNode polylineQueryNode)
                CreatePolylineQueryNode(polylineQueryNode);
            else if (node is IsosurfaceNode isosurfaceNode)
                CreateIsosurfaceNode(isosurfaceNode);
            else if (node is ModelFacetQueryOperationNode modelFacetQueryOperationNode)
                CreateModelFacetQueryOperationNode(modelFacetQueryOperationNode);
            else if (node is ModelFacetQueryNode modelFacetQueryNode)
                CreateModelFacetQueryNode(modelFacetQueryNode);
            else if (node is Examine3LoadOperationNode loadOperationNode)
                CreateLoadOperationNode(loadOperationNode);
            else if (node is LoadGeometryNode loadGeometryNode)
                CreateLoadGeometryNode(loadGeometryNode);
            else if (node is MeshRefinementNode meshRefinementNode)
                CreateMeshRefinementGeometryNode(meshRefinementNode);
            else if (node is JointSurfaceOperationNode jointSurfaceOperationNode)
                CreateJointSurfaceOperationNode(jointSurfaceOperationNode);
            else if (node is JointNode jointNode)
                CreateJointNode(jointNode);
            else if (node is GroundSurfaceOperationNode groundSurfaceOperationNode)
                CreateGroundSurfaceOperationNode(groundSurfaceOperationNode);
            else if (node is GroundSurfaceNode groundSurfaceNode)
                CreateGroundSurfaceNode(groundSurfaceNode);
            else if (node is FieldPointsSurfaceOperationNode fieldPointsSurfaceOperationNode)
                CreateFieldPointsSurfaceOperationNode(fieldPointsSurfaceOperationNode);
            else if (node is FieldPointsSurfaceNode fieldPointsSurfaceNode)
                CreateFieldPointsSurfaceNode(fieldPointsSurfaceNode);
            else if (node is StressGridPlaneFieldPointNode stressGridPlaneNode)
                CreateStressGridPlaneNode(stressGridPlaneNode);
            else if (node is StressGridBoxFieldPointNode stressGridBoxNode)
                CreateStressGridBoxNode(stressGridBoxNode);
            else if (node is PolylineFieldPointNode polylineFieldPointNode)
                CreatePolylineFieldPointNode(polylineFieldPointNode);
            else if (node is FieldPointCloudNode fieldPointCloudNode)
                CreateFieldPointCloudNode(fieldPointCloudNode);
            else if (node is ContourPlaneNode contourPlaneNode)
                CreateContourPlaneNode(contourPlaneNode);
            else if (node is Examine3PlaneQueryNode planeQueryNode)
                CreatePlaneQueryNode(planeQueryNode);

            // The result reports only that the node was non-null, not whether a branch matched. A
            // node of an unlisted type still yields true, and its object is left with no content.
            return node is not null;
        }


        protected override void WriteBody(object sender, DoWorkEventArgs e)
        {
            // The sender must be an RFCBackgroundWorker; any other sender gives null here.
            var bw = sender as RFCBackgroundWorker;
            Stopwatch sw = new Stopwatch();
            sw.Restart();

            // Without a worker nothing is written, no progress is reported and Result is never
            // set.
            if (bw == null)
                return;

            // The whole write loop is handed to the handler's ExecOnGUI as one delegate, so all
            // nodes are written within that single call.
            bw.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                //write out the per-node xml files
                for (int nodeIndex = 0; nodeIndex < project.GeomGraph.Nodes.Count; ++nodeIndex)
                {
                    CAD3DNode node = project.GeomGraph.Nodes[nodeIndex];
                    // The label defaults to the full runtime type name, and a non-empty FileLabel
                    // replaces it.
                    string nodeTypeLabel = node.GetType().ToString();
                    if (node.FileLabel != "")
                        nodeTypeLabel = node.FileLabel;

                    // Every Create method writes into _shCurrentNodeObject, so it must be set
                    // before WriteNode runs. It is cleared before the object is closed so that no
                    // later write lands in a finished object.
                    _shCurrentNodeObject = _shRootObject.beginWriteNewObject(nodeTypeLabel);
                    WriteNode(nodeTypeLabel, node);
                    // KeepAlive is called once after the node is written and again after the
                    // progress check, each time with 1000.
                    bw.LongActionHandler.KeepAlive(1000L);
                    _shCurrentNodeObject = null;
                    _shRootObject.endWriteNewObject();

                    //periodically update progress
                    if (bw is not null && sw.ElapsedMilliseconds > 100)
                    {
                        // Progress is reported at most once per 100 ms elapsed. It uses the index
                        // before the node counts as done and is clamped to at least 1. For
                        // example, with 50 nodes, index 0 gives 0, which becomes 1, and index 49
                        // gives 98.
                        int pct = Math.Max(1, (int)(100.0 * ((double)nodeIndex / (double)project.GeomGraph.Nodes.Count)));
                        bw.ReportProgress(pct);
                        sw.Restart();
                    }

                    bw.LongActionHandler.KeepAlive(1000L);
                }
                //finish progress report
                if (bw is not null)
                {
                    // The loop never reports 100 on its own, so completion is reported here.
                    // Result becomes true only after every node has been written.
                    bw.ReportProgress(100);
                    bw.Result = true;
                }
            }));
        }

        private void CreateLoadOperationNode(Examine3LoadOperationNode n)
        {
            // The load version entry is added to the document each time a load operation node is
            // written, so a graph with several such nodes calls this several times.
            _shDoc.addVersionMetadata("RFC_LOAD_VERSION_LABEL", 1.002, "F3");
            // The applicator data comes first, and the wizard parameters follow inside the same
            // node object.
            CreatePropertyApplicatorNode(n);
            // A missing parameter set is replaced by a default instance that is stored back on the
            // node. Saving therefore changes the node, and the reader always finds a parameter
            // block.
            if (n.bc_application_parameters == null)
                n.bc_application_parameters = new BCApplicationWizardParameters();
            n.bc_application_parameters.Write(_shCurrentNodeObject);
        }

        /// <summary>
        /// Writes UID, name, role, the parent count with each parent UID, then the child count with
        /// each child UID. The counts tell a reader how many UIDs to read next. For example, one
        /// parent and two children give 3, 1, 3, 2 and 3 more values after the role.
        /// </summary>
        protected void CreateCommonMeshNodeData(CAD3DNode n, SerialHierarchicalObjectElement xNode)
        {
            xNode.Write(n.UID);
            xNode.Write(n.Name);
            xNode.Write(n.Role);

            xNode.Write(n.Parents.Count);
            foreach (CAD3DNode parent in n.Parents)
                xNode.Write(parent.UID);

            xNode.Write(n.Children.Count);
            foreach (CAD3DNode child in n.Children)
                xNode.Write(child.UID);
        }

        private void CreatePolylineQueryNode(PolylineQueryNode n)
        {
            // Layout: common geometry data, the outline vertices, the results material, the sample
            // location enum as an int, and then the sample count.
            CreateCommonGeometryNodeData(n);
            LORRAVIAEntityFactoryWriter.CreateXElementForVertices(n.Outline, _shCurrentNodeObject);
            _shCurrentNodeObject.Write(n.ResultsMaterial);
            _shCurrentNodeObject.Write((int)n.SampleGenerationLocation);
            _shCurrentNodeObject.Write(n.NumSamples);
        }

        private void CreateStressRibbonQueryNode(StressRibbonQueryNode n)
        {
            // The full polyline query layout comes first, so a reader parses a ribbon as a
            // polyline query and then reads the fields below.
            CreatePolylineQueryNode(n);

            _shCurrentNodeObject.WriteEnum(n.FlowIntegrationMethod);
            _shCurrentNodeObject.Write(n.UseCustomStepSize);
            _shCurrentNodeObject.Write(n.CustomStepSize);

            // The bounds go out as six doubles, Min X, Y, Z and then Max X, Y, Z.
            _shCurrentNodeObject.Write(n.Min.X);
            _shCurrentNodeObject.Write(n.Min.Y);
            _shCurrentNodeObject.Write(n.Min.Z);

            _shCurrentNodeObject.Write(n.Max.X);
            _shCurrentNodeObject.Write(n.Max.Y);
            _shCurrentNodeObject.Write(n.Max.Z);

            // The stress grid box is stored only by UID, not embedded, so the reader has to
            // resolve it against the other nodes.
            _shCurrentNodeObject.Write(n.StressGridBox.UID);

            // Length-prefixed, so zero magnitudes write just 0.
            _shCurrentNodeObject.Write(n.MajorMagnitudes.Length);
            for (var i = 0; i < n.MajorMagnitudes.Length; ++i)
                _shCurrentNodeObject.Write(n.MajorMagnitudes[i]);

            // For each location: X, Y and Z, then the index count and the indices. A location with
            // three indices writes 3 + 1 + 3 = 7 values.
            _shCurrentNodeObject.Write(n.SampleLocations.Count);  

            foreach (var sampleLocation in n.SampleLocations)
            {
                _shCurrentNodeObject.Write(sampleLocation.Item1.X);
                _shCurrentNodeObject.Write(sampleLocation.Item1.Y);
                _shCurrentNodeObject.Write(sampleLocation.Item1.Z);
                _shCurrentNodeObject.Write(sampleLocation.Item2.Count);
                foreach (var index in sampleLocation.Item2)
                    _shCurrentNodeObject.Write(index);
            }
        }

        private void CreateIsosurfaceNode(IsosurfaceNode n)
        {
            CreateCommonGeometryNodeData(n);
            // The isosurface data sits in its own Data child. The begin/end pair must stay
            // balanced so that later writes go back to the node object.
            SerialHierarchicalObjectElement isosurfaceData = _shCurrentNodeObject.beginWriteNewObject("Data");
            n.Data.ToSerialObject(isosurfaceData, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        private void CreateLoadGeometryNode(LoadGeometryNode n)
        {
            // A load geometry node adds nothing of its own to the boundary application geometry
            // layout.
            CreateBoundaryApplicationGeometryNode(n);
        }

        protected void CreateEmbeddedImprintedNode(EmbeddedImprintNode n)
        {
            // Only the common node data is written; an embedded imprint carries no further fields
            // here.
            CreateCommonNodeData(n);
        }

        private void CreateMeshRefinementGeometryNode(MeshRefinementNode n)
        {
            CreateCommonGeometryNodeData(n);
            // Two flags follow the common geometry data, IsUsed first and then RegionHasBeenUsed.
            _shCurrentNodeObject.Write(n.IsUsed);
            _shCurrentNodeObject.Write(n.RegionHasBeenUsed);
        }

        private void CreateModelFacetQueryOperationNode(ModelFacetQueryOperationNode n)
        {
            // An operation node writes common node data, while the query node below writes common
            // geometry data; both then add a material.
            CreateCommonNodeData(n);
            _shCurrentNodeObject.Write(n.ResultMaterial);
        }

        private void CreateModelFacetQueryNode(ModelFacetQueryNode n)
        {
            CreateCommonGeometryNodeData(n);
            _shCurrentNodeObject.Write(n.ResultsMaterial);
        }

        protected void writeTriangleIndexToUIDs(string[] triangle_index_to_uid)
        {
            // A present array writes its length and then one UID per triangle index under
            // TriangleMapping. A null array leaves an empty NULL_LABEL object. The object is
            // closed in both cases.
            var xChild = _shCurrentNodeObject.beginWriteNewObject(triangle_index_to_uid is null ? NULL_LABEL : "TriangleMapping");
            if (triangle_index_to_uid is not null)
            {
                xChild.Write(triangle_index_to_uid.Length);
                for (int i = 0; i < triangle_index_to_uid.Length; ++i)
                    xChild.Write(triangle_index_to_uid[i]);
            }
            _shCurrentNodeObject.endWriteNewObject();
        }

        protected void writePointIndexToUIDs(KeyedHashset<int, string> vid2uids)
        {
            // A present map writes its entry count, then for each entry the key, the number of
            // UIDs and the UIDs. An entry whose set is null writes a count of 0 and nothing after
            // it. For example, key 7 with {"a", ""} writes 7, 2, "a", NULL_LABEL.
            var xChild = _shCurrentNodeObject.beginWriteNewObject(vid2uids is null ? NULL_LABEL : "PointIndexToUIDs");

            if (vid2uids is not null)
            {
                xChild.Write(vid2uids.Count);
                foreach (var keyvaluepair in vid2uids)
                {
                    var key = keyvaluepair.Key;
                    var value = keyvaluepair.Value;

                    xChild.Write(key);
                    if (value is null)
                        xChild.Write(0);
                    else
                    {
                        xChild.Write(value.Count);
                        foreach (var v in value)
                            xChild.Write(string.IsNullOrEmpty(v) ? NULL_LABEL : v);
                    }
                }
            }
            _shCurrentNodeObject.endWriteNewObject();
        }

        protected void CreateJointSurfaceOperationNode(JointSurfaceOperationNode jointOperationNode)
        {
            CreateCommonNodeData(jointOperationNode);
            // The joint property is stored by its ID only, so it is resolved again when the file
            // is read.
            _shCurrentNodeObject.Write(jointOperationNode.JointProperty.ID);
            _shCurrentNodeObject.Write(jointOperationNode.IsParentDeletable);
            _shCurrentNodeObject.Write(jointOperationNode.NewJointName);
            _shCurrentNodeObject.WriteEnum(jointOperationNode.NewJointEdgeConditions);
        }

        protected void CreateJointNode(JointNode jointNode)
        {
            // After the common geometry data come the edge conditions, the triangle mesh object,
            // the node mesh object and finally the triangle-to-UID mapping.
            CreateCommonGeometryNodeData(jointNode);

            //write all the information needed to duplicate the node and its mesh
            _shCurrentNodeObject.WriteEnum(jointNode.JointEdgeConditions);

            // Absent triangles still open and close an object, under NULL_LABEL, so a reader finds
            // the same number of child objects either way.
            var JointMeshTriangles = _shCurrentNodeObject.beginWriteNewObject(jointNode.JointMeshTriangles is null ? NULL_LABEL : MESH_TRIANGLES_LABEL);
            if (jointNode.JointMeshTriangles is not null)
                jointNode.JointMeshTriangles.toSerialObject(JointMeshTriangles, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            var JointMeshNodes = _shCurrentNodeObject.beginWriteNewObject(jointNode.JointMeshNodes is null ? NULL_LABEL : MESH_NODES_LABEL);            
            // Whether the node mesh is written and its label both depend on the nodes themselves.
            if (jointNode.JointMeshNodes is not null)
                jointNode.JointMeshNodes.toSerialObject(JointMeshNodes, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
            writeTriangleIndexToUIDs(jointNode.TriangleIndexToUID);
        }

        protected void CreateFieldPointsSurfaceOperationNode(FieldPointsSurfaceOperationNode fieldPointsSurfaceOperationNode)
        {
            CreateCommonNodeData(fieldPointsSurfaceOperationNode);

            //write all the information needed to duplicate the node and its mesh
            _shCurrentNodeObject.Write(fieldPointsSurfaceOperationNode.IsParentDeletable);
        }

        protected void CreateFieldPointsSurfaceNode(FieldPointsSurfaceNode n)
        {
            CreateCommonGeometryNodeData(n);

            // The null-conditional call skips serialization when the collection is absent and
            // leaves an empty NULL_LABEL object.
            var fieldPointNode = _shCurrentNodeObject.beginWriteNewObject(n.FieldPoints is null ? NULL_LABEL : FIELD_POINTS_LABEL);
            n.FieldPoints?.toSerialObject(fieldPointNode, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            var trianglesNode = _shCurrentNodeObject.beginWriteNewObject(n.MeshTriangles is null ? NULL_LABEL : MESH_TRIANGLES_LABEL);
            n.MeshTriangles?.toSerialObject(trianglesNode, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            // The flag sits between the triangle mesh object and the point index map, and a reader
            // must expect it there.
            _shCurrentNodeObject.Write(n.RefineAroundStressGrid);
            writePointIndexToUIDs(n.FieldPointIndexToUIDs);

            var meshSettingsNode = _shCurrentNodeObject.beginWriteNewObject(n.MeshSettings is null ? NULL_LABEL : AUTOMATIC_MESH_SETTINGS_LABEL);
            n.MeshSettings?.toSerialObject(meshSettingsNode, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            // A null collection is written as a count of 0, so a reader cannot tell it from an
            // empty one. Each entry is keyed by its key's UID, followed by the value count and the
            // values.
            _shCurrentNodeObject.Write(n.ExcavatedFieldPointElements is null ? 0 : n.ExcavatedFieldPointElements.Count);
            if (n.ExcavatedFieldPointElements is not null)
            {
                foreach (var kv in n.ExcavatedFieldPointElements)
                {
                    _shCurrentNodeObject.Write(kv.Key.UID);
                    _shCurrentNodeObject.Write(kv.Value.Count);
                    foreach (var v in kv.Value)
                        _shCurrentNodeObject.Write(v);
                }
            }

            // The same count-then-items form with no nested counts, and 0 for null.
            _shCurrentNodeObject.Write(n.FieldPointElementsOutsideBoundsOfGroundSurface is null ? 0 : n.FieldPointElementsOutsideBoundsOfGroundSurface.Count);
            if (n.FieldPointElementsOutsideBoundsOfGroundSurface is not null)
            {
                foreach (var v in n.FieldPointElementsOutsideBoundsOfGroundSurface)
                    _shCurrentNodeObject.Write(v);
            }
        }

        protected void CreateGroundSurfaceOperationNode(GroundSurfaceOperationNode groundSurfaceOpNode)
        {
            // Only common node data is written for ground surface operations.
            CreateCommonNodeData(groundSurfaceOpNode);
        }

        protected void CreateGroundSurfaceNode(GroundSurfaceNode groundSurfaceNode)
        {
            // Only common geometry data is written for ground surfaces.
            CreateCommonGeometryNodeData(groundSurfaceNode);
        }

        protected void CreateContourPlaneNode(ContourPlaneNode n)
        {
            CreateCommonGeometryNodeData(n);
            // The plane data is wrapped in its own ContourPlaneNodeData child object.
            SerialHierarchicalObjectElement plane = _shCurrentNodeObject.beginWriteNewObject("ContourPlaneNodeData");
            n.PlaneData.ToSerialObject(plane, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        protected void CreatePlaneQueryNode(Examine3PlaneQueryNode n)
        {
            CreateCommonGeometryNodeData(n);

            var BinFile = new EyeshotBinWriter(_shDoc, _shCurrentNodeObject, project);
            // The plane is written first and the results material after it.
            LORRAVIAEntityFactoryWriter.CreateXElementForPlane(n.Plane, _shCurrentNodeObject);
            _shCurrentNodeObject.Write(n.ResultsMaterial);
        }

        protected void CreateStressGridPlaneNode(StressGridPlaneFieldPointNode n)
        {
            // Mesh type and the two spacings come first. From the primitive parameters onward the
            // sequence matches CreateFieldPointsSurfaceNode, except that the parameters object is
            // inserted first and the settings come from AutomaticMeshSettings.
            CreateCommonGeometryNodeData(n);
            _shCurrentNodeObject.WriteEnum(n.MeshType);
            _shCurrentNodeObject.Write(n.GridSpacingWidth);
            _shCurrentNodeObject.Write(n.GridSpacingHeight);

            // The child is labelled with the parameters' own TypeLabel, which lets a reader tell
            // which parameter type follows.
            var gppNode = _shCurrentNodeObject.beginWriteNewObject(n.GeometryPrimitiveParameters is null ? NULL_LABEL : n.GeometryPrimitiveParameters.TypeLabel);
            n.GeometryPrimitiveParameters?.toSerialObject(gppNode, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();


            var fieldPointNode = _shCurrentNodeObject.beginWriteNewObject(n.FieldPoints is null ? NULL_LABEL : FIELD_POINTS_LABEL);
            n.FieldPoints?.toSerialObject(fieldPointNode, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            var trianglesNode = _shCurrentNodeObject.beginWriteNewObject(n.MeshTriangles is null ? NULL_LABEL : MESH_TRIANGLES_LABEL);
            n.MeshTriangles?.toSerialObject(trianglesNode, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            _shCurrentNodeObject.Write(n.RefineAroundStressGrid);
            writePointIndexToUIDs(n.FieldPointIndexToUIDs);

            var meshSettingsNode = _shCurrentNodeObject.beginWriteNewObject(n.AutomaticMeshSettings is null ? NULL_LABEL : AUTOMATIC_MESH_SETTINGS_LABEL);
            n.AutomaticMeshSettings?.toSerialObject(meshSettingsNode, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            _shCurrentNodeObject.Write(n.ExcavatedFieldPointElements is null ? 0 : n.ExcavatedFieldPointElements.Count);
            if (n.ExcavatedFieldPointElements is not null)
            {
                foreach (var kv in n.ExcavatedFieldPointElements)
                {
                    _shCurrentNodeObject.Write(kv.Key.UID);
                    _shCurrentNodeObject.Write(kv.Value.Count);
                    foreach (var v in kv.Value)
                        _shCurrentNodeObject.Write(v);
                }
            }

            _shCurrentNodeObject.Write(n.FieldPointElementsOutsideBoundsOfGroundSurface is null ? 0 : n.FieldPointElementsOutsideBoundsOfGroundSurface.Count);
            if (n.FieldPointElementsOutsideBoundsOfGroundSurface is not null)
            {
                foreach (var v in n.FieldPointElementsOutsideBoundsOfGroundSurface)
                    _shCurrentNodeObject.Write(v);
            }
        }

        protected void CreateStressGridBoxNode(StressGridBoxFieldPointNode n)
        {
            CreateCommonGeometryNodeData(n);
            // A box writes three spacings and, unlike the plane, no mesh triangles, point index
            // map, mesh settings or excavation lists.
            _shCurrentNodeObject.Write(n.GridSpacingX);
            _shCurrentNodeObject.Write(n.GridSpacingY);
            _shCurrentNodeObject.Write(n.GridSpacingZ);

            var gppNode = _shCurrentNodeObject.beginWriteNewObject(n.GeometryPrimitiveParameters is null ? NULL_LABEL : n.GeometryPrimitiveParameters.TypeLabel);
            n.GeometryPrimitiveParameters?.toSerialObject(gppNode, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            var fieldPointNode = _shCurrentNodeObject.beginWriteNewObject(n.FieldPoints is null ? NULL_LABEL : FIELD_POINTS_LABEL);
            n.FieldPoints?.toSerialObject(fieldPointNode, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            _shCurrentNodeObject.Write(n.RefineAroundStressGrid);

            // The transformation count goes into the Transformations child, and each matrix is
            // passed to the document's matrixToBinary in list order.
            var transformationsToCurrentViewNode = _shCurrentNodeObject.beginWriteNewObject("Transformations");
            transformationsToCurrentViewNode.Write(n.Transformations.Count);
            foreach (Transformation transformation in n.Transformations)
                _shDoc.matrixToBinary(transformation.Matrix);
            _shCurrentNodeObject.endWriteNewObject();
        }

        protected void CreatePolylineFieldPointNode(PolylineFieldPointNode n)
        {
            CreateCommonGeometryNodeData(n);

            // The sample type and count come before the outline and field point objects.
            _shCurrentNodeObject.WriteEnum(n.SampleType);
            _shCurrentNodeObject.Write(n.NumSamples);

            var outlineNode = _shCurrentNodeObject.beginWriteNewObject(n.Outline is null ? NULL_LABEL : OUTLINE_POINTS_LABEL);
            n.Outline?.toSerialObject(outlineNode, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            var fieldPointNode = _shCurrentNodeObject.beginWriteNewObject(n.FieldPoints is null ? NULL_LABEL : FIELD_POINTS_LABEL);
            n.FieldPoints?.toSerialObject(fieldPointNode, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        protected void CreateFieldPointCloudNode(FieldPointCloudNode n)
        {
            CreateCommonGeometryNodeData(n);

            //write the field points
            _shCurrentNodeObject.Write(n.FieldPoints.Count);
            foreach (Point3D pt in n.FieldPoints)
                _shDoc.pointToBinary(pt);
        }
        /// <summary>
        /// Writes the surface mesh to its own file, apart from the node document, and only when the
        /// model graph reports that a mesh exists. Otherwise no file is written.
        /// </summary>
        public void SaveMeshNodes(string meshFileName)
        {
            Examine3Project projectx = project as Examine3Project;
            if (projectx.Examine3ModelGraph.DoesMeshExist)
            {
                projectx.Examine3ModelGraph.SurfaceMesh.WriteMesh(meshFileName);
            }
        }
    }
}
