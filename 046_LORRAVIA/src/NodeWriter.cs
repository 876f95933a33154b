/*
 * Serializes a project's geometry graph into a serial hierarchical document, and separately stores
 * per-node entity, sub-entity and fid-to-uid data in database tables. SaveGeometryNodes drives the
 * file path in a fixed order: the header creates the document and root object, the body opens one
 * child object per graph node on the GUI thread, WriteNode picks a writer by the node's label, and
 * the footer ends the save. Every Create method writes into the shared _shCurrentNodeObject, so it
 * is only valid between the body's begin and end calls for a node. Each writer emits its fields in
 * a fixed order that a reader must match, and it writes a fixed sentinel string wherever a value
 * is absent. save_geometries_in_database replaces rows by node UID and then deletes rows whose UID
 * is no longer in the graph.
 */
using System;
using System.IO;

using System.Windows;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using devDept.Eyeshot.Entities;
using System.Linq;
using devDept.Eyeshot;
using devDept.Geometry;
using LORRAVIA.StageFactors;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using LORRAVIA.IO;
using LORRAVIA.Bolts;

namespace LORRAVIA
{
    /// <summary>
    /// Abstract base writer. Its protected and virtual members let a derived class change how
    /// single node types, the header or the footer are written, while sharing the node layout code
    /// below.
    /// </summary>
    public abstract class NodeWriter : IDisposable
    {
        /// <summary>
        /// Both project fields come from the same constructor argument through an as cast, so
        /// either is null if that object does not implement the matching interface. The constructor
        /// dereferences project, and the header dereferences staged_project.
        /// </summary>
        protected ICAD3DProject project;
        protected IStagedProject staged_project;

        /// <summary>
        /// Created by the header on every save and read by every writer afterwards. The database
        /// helpers also pass it to entity serialization, so it holds whatever document the last
        /// header created, or null if no header has run yet.
        /// </summary>
        protected SerialHierarchicalDocumentWithMetadata _shDoc;
        /// <summary>
        /// Root object of the current document. The header writes graph-level values into it, and
        /// the body opens one child object per node under it.
        /// </summary>
        protected SerialHierarchicalObjectElement _shRootObject;
        /// <summary>
        /// Target of every Create method. It is set to the node's child object before WriteNode
        /// runs and reset to null right after, so a Create method called outside that window
        /// dereferences null.
        /// </summary>
        protected SerialHierarchicalObjectElement _shCurrentNodeObject;

        /// <summary>
        /// Node count fixed at construction and written in the header, while the body iterates the
        /// live Nodes collection. The graph must therefore not gain or lose nodes between
        /// construction and saving, or the header count and the written objects disagree.
        /// </summary>
        protected int numGeomNodes;

         //Header Version Labels
        public const string RFC_CAD_MODEL_GRAPH_FILE_VERSION_LABEL = "RFC_CAD_MODEL_GRAPH_FILE_VERSION";
        public const Double RFC_CAD_MODEL_GRAPH_FILE_VERSION = 1.0;
        public const string RFC_CAD_MODEL_GRAPH_FILE_ROOT_LABEL = "RFC_CAD_GRAPH";
        public const string RFC_TET_MESH = "RFC_TET_MESH";
        private const string UNFILTERED_POINTS = "Unfiltered Points";
        private const string FILTERED_POINTS = "Filtered Points";

        public NodeWriter(Project project_)
        {
            project = project_ as ICAD3DProject;
            staged_project = project_ as IStagedProject;

            // Counts the nodes by enumerating the graph once. The header writes this value so that
            // a reader knows how many node objects follow the root values.
            numGeomNodes = 0;
            foreach(CAD3DNode node in project.GeomGraph.Nodes)
            {
                String label = node.FileLabel;
                numGeomNodes++;
            }
        }

        public void Dispose()
        {
        }

        //Returns true if a valid node type is found; false otherwise.
        //Unknown node type returns false.  
        protected virtual bool WriteNode(string nodeType, CAD3DNode node)
        {
            // The label chosen in WriteBody selects the writer. Each case casts with as, so a node
            // whose runtime type does not match its label reaches the writer as null. Several
            // labels share one writer: LinerBCGeometryNode uses the boundary application writer,
            // LinerBCOperationNode the property applicator writer, and GeometryLessNode only the
            // common geometry data. Only the default case returns false.
            bool ret = true;
            switch (nodeType)
            {
                case "BoundaryApplicationGeometryNode":
                    BoundaryApplicationGeometryNode boundaryApplicationNodePointer = node as BoundaryApplicationGeometryNode;
                    CreateBoundaryApplicationGeometryNode(boundaryApplicationNodePointer);
                    break;
                case "BoreholeSurfaceNode":
                    BoreholeSurfaceNode boreholeSurfaceNodePointer = node as BoreholeSurfaceNode;
                    CreateBoreholeSurfaceNode(boreholeSurfaceNodePointer);
                    break;
                case "DerivedGeometryNode":
                    DerivedGeometryNode derivedNodePointer = node as DerivedGeometryNode;
                    CreateDerivedGeometryNode(derivedNodePointer);
                    break;
                case "SplittedGeometryNode":
                    SplittedGeometryNode splittedNodePointer = node as SplittedGeometryNode;
                    CreateSplittedGeometryNode(splittedNodePointer);
                    break;
                case "ImprintVertexNode":
                    ImprintVertexNode ivNodePointer = node as ImprintVertexNode;
                    CreateImprintVertexNode(ivNodePointer);
                    break;
                case "ImprintEdgeNode":
                    ImprintEdgeNode ieNodePointer = node as ImprintEdgeNode;
                    CreateImprintEdgeNode(ieNodePointer);
                    break;
                case "SimplifyTriangulationOperationNode":
                    SimplifyTriangulationOperationNode simplifyTriangulationOperationNodePointer = node as SimplifyTriangulationOperationNode;
                    CreateSimplifyTriangulationOperationNode(simplifyTriangulationOperationNodePointer);
                    break;
                case "GeometryRepairOperationNode":
                    GeometryRepairOperationNode repairOperationNodePointer = node as GeometryRepairOperationNode;
                    CreateGeometryRepairOperationNode(repairOperationNodePointer);
                    break;
                case "GeometryRemeshAndRepairAllOperationNode":
                    GeometryRemeshAndRepairAllOperationNode remeshAndRepairOperationNodePointer = node as GeometryRemeshAndRepairAllOperationNode;
                    CreateGeometryRemeshAndRepairAllOperationNode(remeshAndRepairOperationNodePointer);
                    break;
                case "CollapseSmallVolumesOperationNode":
                    CollapseSmallVolumesOperationNode collapseSmallVolumesOperationNodePointer = node as CollapseSmallVolumesOperationNode;
                    CreateCollapseSmallVolumesOperationNode(collapseSmallVolumesOperationNodePointer);
                    break;
                case "FastCollapseVolumesOperationNode":
                    CreateFastCollapseVolumesOperationNode(node as FastCollapseVolumesOperationNode);
                    break;
                case "ExternalExtensionNode":
                    CreateExternalExtensionNode(node as ExternalExtensionNode);
                   break;
                case "RemeshOperationNode":
                    CreateRemeshOperationNode(node as RemeshOperationNode);
                    break;
                case "MergeOperationNode":
                    CreateMergeOperationNode(node as MergeOperationNode);
                    break;
                case "CreateVolumeOperationNode":
                    CreateVolumeOperationNode(node as CreateVolumeOperationNode);
                    break;
                case "SplitSurfaceOperationNode":
                    CreateSplitSurfaceOperationNode(node as SplitSurfaceOperationNode);
                    break;
                case "PredividedExternalPieceNode":
                    PredividedExternalPieceNode predividePieceNodePointer = node as PredividedExternalPieceNode;
                    CreatePredividedExternalPieceNode(predividePieceNodePointer);
                    break;
                case "RS2SplittedNode":
                    RS2SplittedNode rs2NodePointer = node as RS2SplittedNode;
                    CreateRS2SplittedNode(rs2NodePointer);
                    break;
                case "ExternalPresplittedNode":
                    ExternalPresplittedNode externalPresplittedNodePointer = node as ExternalPresplittedNode;
                    CreateExternalPresplittedNode(externalPresplittedNodePointer);
                    break;
                case "ExternalSplitterNode":
                    ExternalSplitterNode externalSplitterNodePointer = node as ExternalSplitterNode;
                    CreateExternalSplitterNode(externalSplitterNodePointer);
                    break;
                case "LeanExternalSplitterNode":
                     LeanExternalSplitterNode lean_externalSplitterNodePointer = node as LeanExternalSplitterNode;
                     CreateLeanExternalSplitterNode(lean_externalSplitterNodePointer); 
                     break;
                case "DivideAllOperationNode":
                    CreateDivideAllOperationNode(node as DivideAllOperationNode);
                    break;
                case "ExternalLessDivideAllOperationNode":
                    CreateExternalLessDivideAllOperationNode(node as ExternalLessDivideAllOperationNode);
                    break;
                case "PrimitiveGeomNode":
                    PrimitiveGeomNode primitiveNodePointer = node as PrimitiveGeomNode;
                    CreatePrimitiveGeomNode(primitiveNodePointer);
                    break;
                case "DifferenceNode":
                    DifferenceNode differenceNodePointer = node as DifferenceNode;
                    CreateDifferenceNode(differenceNodePointer);
                    break;
                case "IntersectionNode":
                    IntersectionNode intersectionNodePointer = node as IntersectionNode;
                    CreateIntersectionNode(intersectionNodePointer);
                    break;
                case "LoftNode":
                    LoftNode loftNodePointer = node as LoftNode;
                    CreateLoftNode(loftNodePointer);
                    break;
                case "ReverseCurveNode":
                    ReverseCurveNode reverseCurveNodePointer = node as ReverseCurveNode;
                    CreateReverseCurveNode(reverseCurveNodePointer);
                    break;
                case "ExtractBoundingCurveNode":
                    ExtractBoundingCurveNode extractCurveNodePointer = node as ExtractBoundingCurveNode;
                    CreateExtractBoundingCurveNode(extractCurveNodePointer);
                    break;
                case "SplitterNode":
                    SplitterNode splitNodePointer = node as SplitterNode;
                    CreateSplitterNode(splitNodePointer);
                    break;
                case "ExtrusionNode":
                    ExtrusionNode extrusionNodePointer = node as ExtrusionNode;
                    CreateExtrusionNode(extrusionNodePointer);
                    break;
                case "RevolveNode":
                    RevolveNode revolveNodePointer = node as RevolveNode;
                    CreateRevolveNode(revolveNodePointer);
                    break;
                case "CopyNode":
                    CopyNode copyNodePointer = node as CopyNode;
                    CreateCopyNode(copyNodePointer);
                    break;
                case "CreateComponentsOperationNode":
                    CreateComponentsOperationNode createCompNodePointer = node as CreateComponentsOperationNode;
                    CreateCreateComponentsOperationNode(createCompNodePointer);
                    break;
                case "MultipleComponentGeometryNode":
                    MultipleComponentGeometryNode multipleGeometryNodePointer = node as MultipleComponentGeometryNode;
                    CreateMultipleComponentGeometryNode(multipleGeometryNodePointer);
                    break;
                case "DiscardedOperationNode":
                    DiscardedOperationNode discardedOperationPointer = node as DiscardedOperationNode;
                    CreateDiscardedOperationNode(discardedOperationPointer);
                    break;
                case "DiscardedGeometryNode":
                    DiscardedGeometryNode discardedGeometryPointer = node as DiscardedGeometryNode;
                    CreateDiscardedGeometryNode(discardedGeometryPointer);
                    break;
                case "GeometryLessNode":
                    CreateCommonGeometryNodeData(node as GeometryLessNode);
                    break;
                case "SweepNode":
                    SweepNode sweepNodePointer = node as SweepNode;
                    CreateSweepNode(sweepNodePointer);
                    break;
                case "SeismicDataNode":
                    SeismicDataNode seismicNodePointer = node as SeismicDataNode;
                    CreateSeismicDataNode(seismicNodePointer);
                    break;
                case "TransformationNode":
                    TransformationNode transformationNodePointer = node as TransformationNode;
                    CreateTransformationNode(transformationNodePointer);
                    break;
                case "SubEntityTransformationNode":
                    SubEntityTransformationNode subEntityTransformationNodePointer = node as SubEntityTransformationNode;
                    CreateSubEntityTransformationNode(subEntityTransformationNodePointer);
                    break;
                case "UnionNode":
                    UnionNode unionNodePointer = node as UnionNode;
                    CreateUnionNode(unionNodePointer);
                    break;
                case "CreatePlanarPolygonNode":
                    CreatePlanarPolygonNode planarPolygonNodePointer = node as CreatePlanarPolygonNode;
                    CreatePlanarPolygonNode(planarPolygonNodePointer);
                    break;
                case "PropertyApplicatorNode":
                    PropertyApplicatorNode propertyApplicatorNodePointer = node as PropertyApplicatorNode;
                    CreatePropertyApplicatorNode(propertyApplicatorNodePointer);
                    break;
                case "SegmentNode":
                    SegmentNode segmentNodePointer = node as SegmentNode;
                    CreateSegmentNode(segmentNodePointer);
                    break;
                case "SectionGeomByPlaneNode":
                    SectionGeomByPlaneNode  sectionGeomNodePointer = node as SectionGeomByPlaneNode;
                    CreateSectionGeomByPlaneNode (sectionGeomNodePointer);
                    break;
                case "WaterSurfaceOperationNode":
                    WaterSurfaceOperationNode waterSurfaceNodePointer = node as WaterSurfaceOperationNode;
                    CreateWaterSurfaceOperationNode(waterSurfaceNodePointer);
                    break;
                case "WaterSurfaceGeometryNode":
                    WaterSurfaceGeometryNode waterSurfaceGeometryNodePointer = node as WaterSurfaceGeometryNode;
                    CreateWaterSurfaceGeometryNode(waterSurfaceGeometryNodePointer);
                    break;
                case "WaterSurfaceByLocationNode":
                    WaterSurfaceByLocationNode waterSurfaceByLocationNodePointer = node as WaterSurfaceByLocationNode;
                    CreateWaterSurfaceByLocationNode(waterSurfaceByLocationNodePointer);
                    break;
                case "AnnotationNode":
                    AnnotationNode  annotationNodePointer = node as AnnotationNode;
                    CreateAnnotationGeometryNode(annotationNodePointer);
                    break;
                case "TopographicNode":
                    TopographicNode topographicAnnotationPointer = node as TopographicNode;
                    CreateTopographicAnnotationNode(topographicAnnotationPointer);
                    break;
                // Liner BC geometry is written with exactly the boundary application layout, so
                // both labels produce the same field sequence in the file.
                case "LinerBCGeometryNode":
                    LinerBCGeometryNode linerBCNodePointer = node as LinerBCGeometryNode;
                    CreateBoundaryApplicationGeometryNode(linerBCNodePointer);
                    break;
                case "LinerBCOperationNode":
                    LinerBCOperationNode linerBCOpNodePointer = node as LinerBCOperationNode;
                    // Liner BC operations reuse the property applicator layout, so their object
                    // holds sub-entity pieces, the property ID, the stage pair and the applied
                    // geometry block.
                    CreatePropertyApplicatorNode(linerBCOpNodePointer);
                    break;
                case "DigitalTerrainModelNode":
                    DigitalTerrainModelNode DTMNodePointer = node as DigitalTerrainModelNode;
                    CreateDigitalTerrainModelNode(DTMNodePointer);
                    break;
                case "ElevationMapNode":
                    ElevationMapNode elevationMapNodePointer = node as ElevationMapNode;
                    CreateElevationMapNode(elevationMapNodePointer);
                    break;
                case "SectionNode":
                    SectionNode sectionNodePointer = node as SectionNode;
                    CreateSectionNode(sectionNodePointer);
                    break;
                case "SectionPlaneNode":
                    SectionPlaneNode spnPointer = node as SectionPlaneNode;
                    CreateSectionPlaneNode(spnPointer);
                    break;
                case "MultiSectionNode":
                    MultiSectionNode msnPointer =  node as MultiSectionNode;
                    CreateMultiSectionNode(msnPointer);
                    break;
                case "MultiSectionOperationNode":
                    MultiSectionOperationNode msonPointer = node as MultiSectionOperationNode;
                    CreateMultiSectionOperationNode(msonPointer);
                    break;
                case "VisualizationNode":
                    VisualizationNode visInfo = node as VisualizationNode;
                    CreateVisualizationNode(visInfo);
                    break;
                case "SectionCutNode":
                    SectionCutNode sCutNodePtr = node as SectionCutNode;
                    CreateSectionCutNode(sCutNodePtr);
                    break;
                case "ExternalGraphSimplificationOperationNode":
                    CreateExternalGraphSimplificationOperationNode(node as ExternalGraphSimplificationOperationNode);
                    break;
                case "SurfaceFromContoursOperationNode":
                    SurfaceFromContoursOperationNode contOped = node as SurfaceFromContoursOperationNode;
                    CreateSurfaceFromContoursOperationNode(contOped);
                    break;
                case "SurfaceFromPointsOperationNode":
                    SurfaceFromPointsOperationNode pointsOped = node as SurfaceFromPointsOperationNode;
                    CreateSurfaceFromPointsOperationNode(pointsOped);
                    break;
                case "PersistentJointSurfaceGeometryNode":
                    CreatePersistentJointSurfaceGeometryNode(node as PersistentJointSurfaceGeometryNode);
                    break;
                case "PersistentJointSurfaceOperationNode":
                    CreatePersistentJointSurfaceOperationNode(node as PersistentJointSurfaceOperationNode);
                    break;
                case "ImportedBoltGeometryNode":
                    CreateImportedBoltGeometryNode(node as ImportedBoltGeometryNode);
                    break;
                default:
                    ret = false;
                    break;
            }
            return ret;
        }

        private void CreateImportedBoltGeometryNode(ImportedBoltGeometryNode node)
        {
            // Each guard returns before anything is written. A bolt node with no list, with any
            // null entry or with no property therefore leaves its object empty, yet WriteNode
            // still reports the label as handled.
            if (node?.BoltGeometryDataList == null)
            {
                return;
            }

            if (node.BoltGeometryDataList.Any(boltGeometryData => boltGeometryData == null))
            {
                return;
            }

            if (node.Property == null)
            {
                return;
            }

            // Layout: common geometry data, the bolt count, six coordinates per bolt (start X, Y,
            // Z, then end X, Y, Z), the imported bolt data ID, the install and removal stage UIDs,
            // and the auto-remove flag. Example: two bolts write the count 2 followed by twelve
            // coordinate values.
            CreateCommonGeometryNodeData(node);

            _shCurrentNodeObject.Write(node.BoltGeometryDataList.Count);

            foreach (var boltGeometryData in node.BoltGeometryDataList)
            {
                _shCurrentNodeObject.Write(boltGeometryData.StartX);
                _shCurrentNodeObject.Write(boltGeometryData.StartY);
                _shCurrentNodeObject.Write(boltGeometryData.StartZ);
                _shCurrentNodeObject.Write(boltGeometryData.EndX);
                _shCurrentNodeObject.Write(boltGeometryData.EndY);
                _shCurrentNodeObject.Write(boltGeometryData.EndZ);
            }

            _shCurrentNodeObject.Write(node.Property.ImportedBoltData.ID);
            _shCurrentNodeObject.Write(node.Property.StagingSettings.InstallStage.UID);
            _shCurrentNodeObject.Write(node.Property.StagingSettings.RemovalStage.UID);
            _shCurrentNodeObject.Write(node.BoltAppProps.AutoRemoveInExcavated);
        }

        private void CreateRS2SplittedNode(RS2SplittedNode rs2_splitted_node)
        {
            // RS2 split nodes are written with exactly the predivided external piece layout,
            // including its trailing sentinel.
            CreatePredividedExternalPieceNode(rs2_splitted_node);
        }

        /// <summary>
        /// The order of steps matters. The header creates _shDoc and _shRootObject, which the body
        /// writes into. The body runs as a long action with progress. The BC propagation hook runs
        /// before the footer so that its output is still inside the open document. The footer
        /// receives leave_open unchanged. project must be a Project, because its long action
        /// handler is reached through a cast.
        /// </summary>
        public void SaveGeometryNodes(Stream stream, bool leave_open)
        {
            // Write the header (includes the Graph and Root Object creation methods).
            WriteHeader(stream);

            //Create the actual nodes themselves
            (project as Project).LongActionHandler.SetupLongAction("Writing geometry nodes", true);

            (project as Project).LongActionHandler.DoLongAction(WriteBody, null);
            (project as Project).LongActionHandler.KeepAlive(1000);

            //Write Propagation BC mapping if needed.
            WriteBCPropagationMaps();

            //Write the closing tag and Serial Header Doc.
            WriteFooter(leave_open);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. Any exception during the save is passed on
        /// to the caller, since a failed save may leave a partial or empty file.
        /// </summary>
        public virtual void SaveGeometryNodes(string geomFileName)
        {
            try
            {
                // Opened with FileMode.Create through the Alphaleonis file API. The using block
                // disposes the stream after the save, and leave_open is passed as false.
                using (Stream outStream = Alphaleonis.Win32.Filesystem.File.Open(geomFileName, FileMode.Create))
                {
                    SaveGeometryNodes(outStream, false);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void save_geometries_in_database(Database database)
        {
            if (database == null)
                new ArgumentNullException(nameof(database));

            // Geometry nodes supply both entity and sub-entity rows. Each helper deletes the
            // existing rows for the UIDs it writes before inserting, so a node never gets two
            // rows.
            var nodes_for_write_entities = project?.GeomGraph?.Nodes?.OfType<GeometryNode>();
            if (nodes_for_write_entities != null && nodes_for_write_entities.Any())
            {
                save_entities(database, nodes_for_write_entities);
                save_subentities(database, nodes_for_write_entities);
            }

            // Only FidMappedOperationNode instances carry fid-to-uid maps, so only they are handed
            // to save_fids2uids.
            var fids2uids = project?.GeomGraph?.Nodes?.OfType<FidMappedOperationNode>();
            if (fids2uids != null && fids2uids.Any())
                save_fids2uids(database, fids2uids);

            // Collects every non-empty node UID in the graph. The three blocks below delete rows
            // whose uid is not in this set. Example: if the entities table holds a, b and c and
            // the graph has nodes a and c, the row for b is removed.
            var uids = project?.GeomGraph?.Nodes?.Select(node => node?.UID)?.Where(uid => !string.IsNullOrEmpty(uid));
            // uids is null only when the project, graph or node list is missing, and then nothing
            // is pruned. An empty graph gives an empty set, so every row of each existing table is
            // removed.
            if (uids == null)
                return;

            // The create_table calls above run only when matching nodes exist, so a table may be
            // absent and is checked before it is read.
            if (database.exist_table("entities"))
            {
                IEnumerable<string> old_uids = database.get_all_table_entries<string>("entities", "uid").Except(uids);
                database.remove_entries_by_value("entities", "uid", old_uids.ToArray());
            }

            if (database.exist_table("subentities"))
            {
                IEnumerable<string> old_uids = database.get_all_table_entries<string>("subentities", "uid").Except(uids);
                database.remove_entries_by_value("subentities", "uid", old_uids.ToArray());
            }

            if (database.exist_table("fid2uids"))
            {
                IEnumerable<string> old_uids = database.get_all_table_entries<string>("fid2uids", "uid").Except(uids);
                database.remove_entries_by_value("fid2uids", "uid", old_uids.ToArray());
            }
        }

        #region WriteXMLHelper

        //Gets attributes from the root node for a CADModelGraph
        //Formats for file writing if desired
        //Called by project with it's own file writer
        //The method should not call the doc.endSave() method, or close the stream.  That is the job of the writer.
        //Also, remember, if you format - use the F3 format...
        protected void WriteHeaderWithRootLabel(Stream geometry_stream, string rootLabel)
        {
            // Returns a version number, version label, and root label associated with this document.
            // This root label is the opening XML tag that should be used for the main hierarchical object
            // that is returned, which in our case should be "RFC_CAD_GRAPH".  This function call also creates the root
            // XML object itself, which we should then write to.
            string rootLabelToUse;

            // The Eyeshot version is stored as plain metadata. The numbered versions below use the
            // format string F3, which gives three decimals, so 1.0 is written as 1.000 and 1.006
            // stays 1.006.
            string eyeshotLiteralVersionLabel = LORRAVIAPersisterConstants.GetEyeshotVersion();

            //Create the CADModel Serial Header Document
            _shDoc = new SerialHierarchicalDocumentWithMetadata();
            _shDoc.Metadata.Add("EYESHOT_VERSION_LABEL", eyeshotLiteralVersionLabel);
            _shDoc.addVersionMetadata("RFC_SUBENTITY_VERSION_LABEL", 1.006, "F3");
            _shDoc.addVersionMetadata("RFC_GEOMETRY_NODE_VERSION_LABEL", 1.005, "F3");
            _shDoc.addVersionMetadata("RFC_SEGMENT_NODE_VERSION_LABEL", 1.0, "F3");
            _shDoc.addVersionMetadata("RFC_FID_MAPPED_OPERATION_NODE_VERSION_LABEL", 1.0, "F3");
            _shDoc.addVersionMetadata("RFC_SENSOR_DATA_VERSION", 1.0, "F3");
            _shDoc.addVersionMetadata("EYESHOT_FILE_WRITER_VERSION_LABEL", 1.005, "F3");
            _shDoc.addVersionMetadata("RFC_CORE_VERSION_LABEL", 3.001, "F3");
            _shDoc.addVersionMetadata("CM2_SETTINGS_VERSION_LABEL", 1.002, "F3");


            // Requires staged_project. The excavated material's ID is stored in the document's
            // arbitrary data rather than with any node.
            _shDoc.ArbitraryData.Add("EXCAVATED_MATERIAL_ID", staged_project.ExcavatedMaterialOb().ID);

            // beginSave opens the root object on the stream under the given label. The values
            // written next form the root's payload in this order: global offset X, Y and Z, the
            // node count, then the external UID or the sentinel.
            _shRootObject = _shDoc.beginSave(geometry_stream, rootLabel, out rootLabelToUse);

            //Write The Global Offset
            _shRootObject.Write(project.GeomGraph.GlobalOffset.X);
            _shRootObject.Write(project.GeomGraph.GlobalOffset.Y);
            _shRootObject.Write(project.GeomGraph.GlobalOffset.Z);

            //Write The Number of GeomNodes
            _shRootObject.Write(numGeomNodes);

            //Write the External UID if any
            if (project.GeomGraph.External == null)
            {
                // The sentinel string stands for an absent external reference. The same literal
                // marks every missing value in the writers below, so a reader must test for it
                // before parsing a UID.
                _shRootObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                _shRootObject.Write(project.GeomGraph.External.UID );
            }           
        }

        //Gets attributes from the header of the file
        //Formats for file writing if desired
        //Called by project with it's own file writer
        //The method should not call the doc.endSave() method, or close the stream.  That is the job of the writer.
        //Also, remember, if you format - use the F3 format...
        protected virtual void WriteHeader(Stream geometry_stream)
        {
            // The base header uses the standard graph root label. A derived writer can override
            // this method to pass a different label to WriteHeaderWithRootLabel.
            WriteHeaderWithRootLabel(geometry_stream, RFC_CAD_MODEL_GRAPH_FILE_ROOT_LABEL);
        }
        
        //Gets attributes from the CADModel.
        //Formats for file writing if desired
        //Called by project with it's own file writer.
        //Worker is required to get it's own begin invoke if it's running UI calls...
        protected virtual void WriteBody(object sender, DoWorkEventArgs e)
        {
            RFCBackgroundWorker bw = sender as RFCBackgroundWorker;

            // The stopwatch throttles progress reports: a report is sent only after more than 100
            // ms have passed since the last report or since the start.
            var stopwatch = new Stopwatch();

            stopwatch.Restart();

            // Without an RFCBackgroundWorker sender, the method returns before writing any node,
            // which leaves the root object with no child objects.
            if (bw == null)
                return;

            // All node writing is marshalled onto the GUI thread through ExecOnGUI. The graph is
            // read and the document written there, with KeepAlive calls before and after each
            // node's writer.
            bw.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                for (int i = 0; i < project.GeomGraph.Nodes.Count(); i++)
                {
                    CAD3DNode node = project.GeomGraph.Nodes[i];
                    // The child object is labelled with the node's FileLabel. It falls back to the
                    // runtime type name when that label is empty. The same string then selects the
                    // writer in WriteNode.
                    string nodeLabel = node.GetType().ToString();

                    if (node.FileLabel != "")
                    {
                        nodeLabel = node.FileLabel;
                    }

                    //Write the Node Specific data
                    //This also writes the nodeLabel
                    _shCurrentNodeObject = _shRootObject.beginWriteNewObject(nodeLabel);

                    bw.LongActionHandler.KeepAlive(1000);

                    // The returned flag is ignored, so an unrecognized label still produces an
                    // opened and closed object with no payload.
                    WriteNode(nodeLabel, node);

                    bw.LongActionHandler.KeepAlive(1000);

                    // Cleared before the object is closed, so any later write outside a node
                    // window fails on null instead of landing in a finished object.
                    _shCurrentNodeObject = null;

                    //End the Node
                    _shRootObject.endWriteNewObject();


                    if (bw != null && stopwatch.ElapsedMilliseconds > 100)
                    {

                        // Progress is the share of nodes already finished, raised to at least 1.
                        // Example: at i = 5 of 20 nodes, 100 * 5 / 20 = 25. At i = 0 the result 0
                        // is raised to 1.
                        int progressToDisplay = Math.Max(1 , (int)(100.0 * ((double)i / (double)project.GeomGraph.Nodes.Count())));

                        bw.ReportProgress(progressToDisplay);

                        stopwatch.Restart();
                    }

                    bw.LongActionHandler.KeepAlive(1000);
                }

                if (bw != null)
                {
                    // The final 100 and a true Result are reported only after every node has been
                    // written inside the GUI call.
                    bw.ReportProgress(100);
                    bw.Result = true;
                }
            }));
        }

        //Ends the document.
        //Actually just calls doc.endSave
        protected virtual void WriteFooter(bool leave_open)
        {
            // Closes the document begun by the header. leave_open comes straight from
            // SaveGeometryNodes.
            _shDoc.endSave(leave_open);
        }
        
        //This base method creates the common node data to write to the XML file.
        //Also creates the common node XML contents for all CAD Nodes.
        //More specific node types have their own methods for creation and
        //more data to that XML node.
        protected void CreateCommonNodeData(CAD3DNode n)
        {
            // Common layout for every node: UID, name, role, the parent count and parent UIDs, the
            // child count and child UIDs, then the grouping count and stage/group pairs. A null
            // node writes nothing.
            if (n == null) return;

            _shCurrentNodeObject.Write(n.UID);
            _shCurrentNodeObject.Write(n.Name);

            _shCurrentNodeObject.Write(n.Role);

            if (n.Parents == null)
            {
                _shCurrentNodeObject.Write(0);
            }
            else
            {
                // Null parents are skipped in both the count and the loop, so the count always
                // equals the number of UIDs that follow. Example: parents [A, null, B] write 2,
                // then A's UID, then B's UID.
                _shCurrentNodeObject.Write(n.Parents.Count(node => node != null));
                foreach (CAD3DNode parentNode in n.Parents)
                {
                    if (parentNode != null)
                    {
                        _shCurrentNodeObject.WriteStringOrDefault(parentNode.UID);
                    }
                }
            }

            if (n.Children == null)
            {
                _shCurrentNodeObject.Write(0);
            }
            else
            {
                // Children follow the same rule as parents: nulls are left out of both the count
                // and the list, and a null collection writes 0.
                _shCurrentNodeObject.Write(n.Children.Count(node => node !=null));
                foreach (CAD3DNode childNode in n.Children)
                {
                    if (childNode != null)
                    {
                        _shCurrentNodeObject.WriteStringOrDefault(childNode.UID);
                    }
                }
            }

            // Grouping is written as the count, followed by one stage UID and group GUID pair per
            // stage in stage order. A stage with a null group writes an empty string in place of
            // the GUID.
            _shCurrentNodeObject.Write(n.NodeGrouping.Count);
            foreach (var groupPair in n.NodeGrouping.OrderedStageValues())
            {
                _shCurrentNodeObject.Write(groupPair.Key.UID);
                _shCurrentNodeObject.Write(groupPair.Value != null ? groupPair.Value.GUID : "");
            }
        }

        protected void createFidMappedOperationNOde(FidMappedOperationNode n)
        {
            // Fid-mapped operation nodes put only the common data into the file. Their fid-to-uid
            // maps are stored in the database through save_fids2uids.
            CreateCommonNodeData(n);
        }

        protected void CreateDifferenceNode(DifferenceNode n)
        {
            CreateCommonNodeData(n);
        }

        protected void CreateIntersectionNode(IntersectionNode n)
        {
            CreateCommonNodeData(n);
        }

        protected void CreateLoftNode(LoftNode n)
        {
            CreateCommonNodeData(n);
            // Loft settings follow the common data in this order: degree, then the top and bottom
            // closing flags.
            _shCurrentNodeObject.Write(n.Degree);
            _shCurrentNodeObject.Write(n.CloseTop);
            _shCurrentNodeObject.Write(n.CloseBottom);
        }

        protected void CreateCommonGeometryNodeData(GeometryNode n)
        {
            // Geometry layout: common data, the label count and each label, the external-divided
            // flag, the applied properties block, the selection flag, then the volume.
            CreateCommonNodeData(n);
                        
            // A null label list writes count 0, the same as an empty list, so a reader cannot tell
            // the two apart.
            if (n.Labels == null)
            {
                _shCurrentNodeObject.Write(0);
            }
            else
            {
                _shCurrentNodeObject.Write(n.Labels.Count);
                foreach (LabelModel label in n.Labels)
                {
                    CreateLabelModel(label);
                }
            }

            _shCurrentNodeObject.Write(CAD3DGraph.GetIsExternalDivided(n));
            if (n.AppliedProperties == null)
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                _shCurrentNodeObject.Write("AppliedProperties");
                // Arxive runs before Count is read, so the count and the stage entries written
                // below reflect the property map as that call leaves it.
                n.AppliedProperties.Arxive();
                _shCurrentNodeObject.Write(n.AppliedProperties.Count);

                //Write the property for each stage.
                foreach (var propPair in n.AppliedProperties.OrderedStageValues())
                {
                    _shCurrentNodeObject.Write(propPair.Key.UID);
                    // Excavation and dummy properties are written as the sentinel instead of an
                    // ID. Value is read here without a null check, so every stage entry must hold
                    // a property.
                    if ((propPair.Value.PropertyType == "ExcavationMaterial") || (propPair.Value.PropertyType == "DummyProperty"))
                    {
                        _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                    }
                    else
                    {
                        _shCurrentNodeObject.Write(propPair.Value.ID);
                    }                    
                }
            }
            
            _shCurrentNodeObject.Write(n.IsSelected);
            _shCurrentNodeObject.Write(n.Volume);
        }
        
        protected void WriteEntityPiece(EntityPiece piece)
        {
            // An entity piece is three values: the UID of its view-independent node, its entity
            // level as an int, and its RefID.
            _shCurrentNodeObject.Write(piece.ViewIndependentNode.UID);
            _shCurrentNodeObject.Write((int)piece.EntityLevel);
            _shCurrentNodeObject.Write(piece.RefID);
        }

        protected void CreateSegmentPath(SegmentPath p)
        {
            // Segment path layout: name, the path node UID or the sentinel, the user-defined and
            // custom-vector flags, the custom vector's three components, then the curve written as
            // Eyeshot elements.
            _shCurrentNodeObject.Write(p.Name);

            if (p.PathNode == null)
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                _shCurrentNodeObject.Write(p.PathNode.UID);
            }

            _shCurrentNodeObject.Write(p.IsUserDefined);
            _shCurrentNodeObject.Write(p.IsCustomVector);
            _shCurrentNodeObject.Write(p.CustomVector.X);
            _shCurrentNodeObject.Write(p.CustomVector.Y);
            _shCurrentNodeObject.Write(p.CustomVector.Z);

            // A new binary writer is bound to the current node object, so the curve's element data
            // is written inside this node's object.
            EyeshotBinWriter bin_writer = new EyeshotBinWriter(_shDoc, _shCurrentNodeObject, project);
            bin_writer.WriteElements(p.Curve as Entity);
        }

        protected void CreateReverseCurveNode(ReverseCurveNode n)
        {
            CreateCommonNodeData(n);
        }

        protected void CreateExtractBoundingCurveNode(ExtractBoundingCurveNode n)
        {
            CreateCommonNodeData(n);
        }

        protected void CreateSplitterNode(SplitterNode n)
        {
            // Splitters write no fields beyond the common node data. Their mapping data is stored
            // in the database.
            createFidMappedOperationNOde(n);
        }

        protected void CreateDivideAllOperationNode(DivideAllOperationNode n)
        {
            createFidMappedOperationNOde(n);
        }

        protected void CreateExternalLessDivideAllOperationNode(ExternalLessDivideAllOperationNode n)
        {
            createFidMappedOperationNOde(n);
        }

        protected void CreateExtrusionNode(ExtrusionNode n)
        {
            CreateCommonNodeData(n);
            // The extrusion direction is written as three components, then offset, depth and the
            // close-volume flag, with no marker between them.
            _shCurrentNodeObject.Write(n.Direction.X);
            _shCurrentNodeObject.Write(n.Direction.Y);
            _shCurrentNodeObject.Write(n.Direction.Z);
            _shCurrentNodeObject.Write(n.Offset);
            _shCurrentNodeObject.Write(n.Depth);
            _shCurrentNodeObject.Write(n.CloseVolume);
        }

        protected void CreateRevolveNode(RevolveNode n)
        {
            CreateCommonNodeData(n);
            // Revolve fields are written as raw values: start and delta angle, then axis and
            // center as three components each, then the slice count and the tolerance.
            _shCurrentNodeObject.Write(n._startAngle);
            _shCurrentNodeObject.Write(n._deltaAngle);
            _shCurrentNodeObject.Write(n._revolvingAxis.X);
            _shCurrentNodeObject.Write(n._revolvingAxis.Y);
            _shCurrentNodeObject.Write(n._revolvingAxis.Z);
            _shCurrentNodeObject.Write(n._center.X);
            _shCurrentNodeObject.Write(n._center.Y);
            _shCurrentNodeObject.Write(n._center.Z);
            _shCurrentNodeObject.Write(n._slices);
            _shCurrentNodeObject.Write(n._tolerance);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Checked on the earliest point.")]
        protected void CreateCopyNode(CopyNode n)
        {
            // Same field sequence as the create-components writer, followed by the profile's UID,
            // so Profile must be set.
            CreateCommonNodeData(n);
            _shCurrentNodeObject.Write(n._firstPoint.X);
            _shCurrentNodeObject.Write(n._firstPoint.Y);
            _shCurrentNodeObject.Write(n._firstPoint.Z);
            _shCurrentNodeObject.Write(n._secondPoint.X);
            _shCurrentNodeObject.Write(n._secondPoint.Y);
            _shCurrentNodeObject.Write(n._secondPoint.Z);
            _shCurrentNodeObject.Write(n._firstVector.X);
            _shCurrentNodeObject.Write(n._firstVector.Y);
            _shCurrentNodeObject.Write(n._firstVector.Z);
            _shCurrentNodeObject.Write(n._secondVector.X);
            _shCurrentNodeObject.Write(n._secondVector.Y);
            _shCurrentNodeObject.Write(n._secondVector.Z);
            _shCurrentNodeObject.Write(n._firstCopies);
            _shCurrentNodeObject.Write(n._secondCopies);
            _shCurrentNodeObject.Write(n._firstSpacing);
            _shCurrentNodeObject.Write(n._secondSpacing);
            _shCurrentNodeObject.Write(n._twoD);

            //Write the Profile
            _shCurrentNodeObject.Write(n.Profile.UID);
        }

        protected void CreateCreateComponentsOperationNode(CreateComponentsOperationNode n)
        {
            CreateCommonNodeData(n);
            // The order is first and second point, first and second vector, the two copy values,
            // the two spacing values, then the 2D flag, all without markers. A reader must follow
            // this exact order.
            _shCurrentNodeObject.Write(n._firstPoint.X);
            _shCurrentNodeObject.Write(n._firstPoint.Y);
            _shCurrentNodeObject.Write(n._firstPoint.Z);
            _shCurrentNodeObject.Write(n._secondPoint.X);
            _shCurrentNodeObject.Write(n._secondPoint.Y);
            _shCurrentNodeObject.Write(n._secondPoint.Z);
            _shCurrentNodeObject.Write(n._firstVector.X);
            _shCurrentNodeObject.Write(n._firstVector.Y);
            _shCurrentNodeObject.Write(n._firstVector.Z);
            _shCurrentNodeObject.Write(n._secondVector.X);
            _shCurrentNodeObject.Write(n._secondVector.Y);
            _shCurrentNodeObject.Write(n._secondVector.Z);
            _shCurrentNodeObject.Write(n._firstCopies);
            _shCurrentNodeObject.Write(n._secondCopies);
            _shCurrentNodeObject.Write(n._firstSpacing);
            _shCurrentNodeObject.Write(n._secondSpacing);
            _shCurrentNodeObject.Write(n._twoD);
        }

        protected void CreateMultipleComponentGeometryNode(MultipleComponentGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        protected void CreateExternalGraphSimplificationOperationNode(ExternalGraphSimplificationOperationNode n)
        {
            createFidMappedOperationNOde(n);
        }

        protected void CreateDiscardedOperationNode(DiscardedOperationNode n)
        {
            CreateCommonNodeData(n);
        }

        protected void CreateDiscardedGeometryNode(DiscardedGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        protected void CreateSweepNode(SweepNode n)
        {
            CreateCommonNodeData(n);
            // Only X and Y of the profile offset are written, while the profile normal gets all
            // three components. A reader must follow the same uneven layout.
            _shCurrentNodeObject.Write(n.CloseVolume);
            _shCurrentNodeObject.Write(n.ReversePath);
            _shCurrentNodeObject.Write(n.ProfileOffset.X);
            _shCurrentNodeObject.Write(n.ProfileOffset.Y);
            _shCurrentNodeObject.Write(n.ProfileNormal.X);
            _shCurrentNodeObject.Write(n.ProfileNormal.Y);
            _shCurrentNodeObject.Write(n.ProfileNormal.Z);
            _shCurrentNodeObject.Write(n.ProfileRollAngleRadians);
        }

        protected void CreateSeismicDataNode(SeismicDataNode n)
        {
            // After the common data come the descriptive settings, clustering parameters, value
            // range, contour settings, colour, point list, and the optional start and end dates.
            CreateCommonNodeData(n);

            _shCurrentNodeObject.Write(n.NodeData.FileTitle);
            _shCurrentNodeObject.Write(n.NodeData.MapType);
            _shCurrentNodeObject.Write(n.NodeData.ClustersShouldBeShown);
            _shCurrentNodeObject.Write(n.NodeData.DataValuesExist);
            // The clustering method is stored as its int value, so the enum's numbering is part of
            // the file format.
            _shCurrentNodeObject.Write((int)n.NodeData.clusteringMethodEnum);            
            _shCurrentNodeObject.Write(n.NodeData.DisplayPoints);
            _shCurrentNodeObject.Write(n.NodeData.ScaleFactor);
            _shCurrentNodeObject.Write(n.NodeData.eps);
            _shCurrentNodeObject.Write(n.NodeData.minPts);
            _shCurrentNodeObject.Write(n.NodeData.minValue);
            _shCurrentNodeObject.Write(n.NodeData.maxValue);
            _shCurrentNodeObject.Write(n.NodeData.ContourPoints);
            _shCurrentNodeObject.Write(n.NodeData.ContourClusters);
            // The colour is passed to the document's conversion method, not written through the
            // node object like the other fields.
            _shDoc.colourToBinary(n.NodeData.CurrentColour);

            // A null point list writes count 0. Otherwise each point is four values: X, Y, Z and
            // W. Example: three points write 3 followed by twelve values.
            if (n.NodeData.UnfilteredLocationsAndValues == null)
            {
                _shCurrentNodeObject.Write(0);
            }
            else
            {
                _shCurrentNodeObject.Write(n.NodeData.UnfilteredLocationsAndValues.Count);
                foreach (Point4D location in n.NodeData.UnfilteredLocationsAndValues)
                {
                    _shCurrentNodeObject.Write(location.X);
                    _shCurrentNodeObject.Write(location.Y);
                    _shCurrentNodeObject.Write(location.Z);
                    _shCurrentNodeObject.Write(location.W);
                }
            }
            // Dates are written as DateTime ticks, in 100-nanosecond units, or as the sentinel
            // when absent. A reader must check for the sentinel string before reading a number.
            if (n.NodeData.StartDate.HasValue == false)
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                _shCurrentNodeObject.Write(n.NodeData.StartDate.Value.Ticks);
            }

            if (n.NodeData.EndDate.HasValue == false)
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                _shCurrentNodeObject.Write(n.NodeData.EndDate.Value.Ticks);
            }
        }

        protected virtual void CreateLoadOperationNode(LoadOperationNode n)
        {
            // Registers the load version metadata on the document each time a load node is
            // written, after the header has already run.
            _shDoc.addVersionMetadata("RFC_LOAD_VERSION_LABEL", 1.002, "F3");
            CreatePropertyApplicatorNode(n);
            // Missing parameters are created on the node itself in surface mode before writing, so
            // saving changes the in-memory node.
            if (n.bc_application_parameters == null)
            {
                n.bc_application_parameters = new BCApplicationWizardParameters();
                n.bc_application_parameters.mode = BCGeometryApplicationMode.Surface;
            }
            n.bc_application_parameters.Write(_shCurrentNodeObject);
        }

        protected virtual void CreateLoadGeometryNode(LoadGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);
        }

        protected void CreateTransformationNode(TransformationNode n)
        {
            CreateCommonNodeData(n);

            // A present matrix writes the marker TransformationMatrix and then 16 values row by
            // row: [0,0], [0,1], [0,2], [0,3], then row 1, and so on. A missing matrix writes only
            // the sentinel.
            if (n.Transformation != null)
            {
                _shCurrentNodeObject.Write("TransformationMatrix");
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        _shCurrentNodeObject.Write(n.Transformation[i, j]);
                    }
                }
            }
            else
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
        }

        protected void CreateSubEntityTransformationNode(SubEntityTransformationNode n)
        {
            CreateCommonNodeData(n);

            // Same transformation block as the transformation writer, followed by the entity piece
            // count and each piece in the three-value piece layout.
            if (n.Transformation != null)
            {
                _shCurrentNodeObject.Write("TransformationMatrix");
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        _shCurrentNodeObject.Write(n.Transformation[i, j]);
                    }
                }
            }
            else
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }

            _shCurrentNodeObject.Write(n.Pieces.Count);

            foreach (EntityPiece i in n.Pieces)
            {
                WriteEntityPiece(i);
            }
        }

        protected void CreateUnionNode(UnionNode n)
        {
            createFidMappedOperationNOde(n);

        }

        protected void CreateSegmentNode(SegmentNode n)
        {
            // Checked before any write, so a null segment node leaves its object empty.
            if (n == null) return;
            //Segment Node Arguments

            CreateCommonNodeData(n);
            CreateSegmentPath(n.Path);
            _shCurrentNodeObject.Write(n.SegmentLengths.Count);
            foreach (double length in n.SegmentLengths)
            {
                _shCurrentNodeObject.Write(length);
            }
            _shCurrentNodeObject.Write(n.DirectionFlipped);
            // The parent volume UID is written only when both the volume and its UID are present.
            // Otherwise the sentinel is written.
            _shCurrentNodeObject.Write(n.ParentVolume?.UID != null ? n.ParentVolume.UID : "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
        }

        protected void CreateSectionGeomByPlaneNode(SectionGeomByPlaneNode n)
        {
            CreateCommonNodeData(n);
        }

        protected void CreatePlanarPolygonNode(CreatePlanarPolygonNode n)
        {
            CreateCommonNodeData(n);
        }

        //Base Class for Every Property Creation Node
        protected void CreatePropertyApplicatorNode(PropertyApplicatorNode n)
        {
            // Property applicator layout: common data, the sub-entity piece count and pieces, the
            // applied property ID, the install and removal stage UIDs, then the applied geometry
            // block or the sentinel. AppliedProperty and Duration must be set.
            CreateCommonNodeData(n);

            //Write the sub entity pieces for mapping the query geom to
            _shCurrentNodeObject.Write(n.SubEntityPieces.Count);
            foreach (EntityPiece piece in n.SubEntityPieces)
            {
                WriteEntityPiece(piece);
            }
            
            //Write the ID of the Closed Props that are applied
            _shCurrentNodeObject.Write(n.AppliedProperty.ID);

            // A missing or empty install stage is written as Stage.BEFORE_FIRST, and a missing or
            // empty removal stage as Stage.AFTER_LAST. A reader therefore always gets two stage
            // UIDs.
            if(n.Duration.InstallationStage==null || string.IsNullOrEmpty(n.Duration.InstallationStage.UID))
            {
                _shCurrentNodeObject.Write(Stage.BEFORE_FIRST.UID);
            }
            else
            {
                _shCurrentNodeObject.Write(n.Duration.InstallationStage.UID);
            }
            if (n.Duration.RemovalStage == null || string.IsNullOrEmpty(n.Duration.RemovalStage.UID))
            {
                _shCurrentNodeObject.Write(Stage.AFTER_LAST.UID);
            }
            else
            {
                _shCurrentNodeObject.Write(n.Duration.RemovalStage.UID);
            }

            //This is only filled if the Applied Property is BC or Load.
            //Non-null if defined by global surface, and non-empty
            if (n.AppliedGeometry!=null && n.AppliedGeometry.Any())
            {
                // Each applied geometry entry is written as an entity through its own binary
                // writer, its entity level as an int, then a count and list of indices. Example:
                // one entry with indices 4 and 7 writes the marker, 1, the entity, the level, 2,
                // 4, 7.
                _shCurrentNodeObject.Write("HasAppliedGeometry");
                _shCurrentNodeObject.Write(n.AppliedGeometry.Count());
                foreach(Tuple<Entity, EntityLevel, List<int>> entityInfo in n.AppliedGeometry)
                {
                    EyeshotBinWriter bin_writer = new EyeshotBinWriter(_shDoc, _shCurrentNodeObject, project);
                    bin_writer.WriteElements(entityInfo.Item1);                   
                    _shCurrentNodeObject.Write((int)entityInfo.Item2);
                    _shCurrentNodeObject.Write(entityInfo.Item3.Count());
                    foreach( int index in entityInfo.Item3)
                    {
                        _shCurrentNodeObject.Write(index);
                    }
                }
            }
            //Don't waste disk space
            else
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
        }

        protected void CreateWaterSurfaceOperationNode(WaterSurfaceOperationNode n)
        {
            CreateCommonNodeData(n);
            // WaterProperty must be set. Its ID follows the common data, then the parent-deletable
            // flag.
            _shCurrentNodeObject.Write(n.WaterProperty.ID);
            _shCurrentNodeObject.Write(n.IsParentDeletable);
        }

        protected void CreateBoreholeApplicationNode(BoreholeApplicationNode n)
        {
            CreateCommonNodeData(n);
        }
  
        protected void CreateDerivedGeometryNode(DerivedGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        protected void CreateBoreholeSurfaceNode(BoreholeSurfaceNode n)
        {
            CreateCommonGeometryNodeData(n);
            // Each material is written as its ID, or as the sentinel when missing, with the
            // positive side first.
            string prop_pos_id = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";
            if (n.MaterialPositive != null)
                prop_pos_id = n.MaterialPositive.ID;
            _shCurrentNodeObject.Write(prop_pos_id);

            string prop_neg_id = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";
            if (n.MaterialNegative != null)
                prop_neg_id = n.MaterialNegative.ID;
            _shCurrentNodeObject.Write(prop_neg_id);
        }

        //Base class for PrimitivesCreation plus an abstract method for PrimitiveParameters
        protected void CreatePrimitiveGeomNode(PrimitiveGeomNode n)
        {
            CreateCommonGeometryNodeData(n);
            // Primitive parameters are written as a nested object after the geometry data, not as
            // flat values.
            create_primitive_parameters(n.GeometryPrimitiveParameters);
        }

        protected void create_primitive_parameters(PrimitiveParameters primParam)
        {
            string heading = null;
            // A null parameter set still opens and closes a nested object, headed by the sentinel
            // and with no content, so the reader sees the same object structure either way.
            if (primParam == null)
            {
                heading = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";
            }
            else
            {
                heading = primParam.TypeLabel;
            }

            SerialHierarchicalObjectElement primObject = _shCurrentNodeObject.beginWriteNewObject(heading);
            if (primParam != null)
            {
                primParam.toSerialObject(primObject, _shDoc);
            }

            //End the Primitive
            _shCurrentNodeObject.endWriteNewObject();
        }

        protected void CreateSplittedGeometryNode(SplittedGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
        }
        
        protected void CreateImprintVertexNode(ImprintVertexNode n)
        {
            createFidMappedOperationNOde(n);
        }
        
        protected void CreateImprintEdgeNode(ImprintEdgeNode n)
        {
            createFidMappedOperationNOde(n);
        }
        
        protected void CreateSimplifyTriangulationOperationNode(SimplifyTriangulationOperationNode n)
        {
            // Settings and the to-fix list each go into their own nested object. The repair and
            // remesh-and-repair writers that follow use this same layout.
            CreateCommonNodeData(n);
            
            //Write The Geom Settings
            SerialHierarchicalObjectElement geomElement = _shCurrentNodeObject.beginWriteNewObject("GeomSettings");
            n.GeomSettings.toSerialObject(geomElement, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            //Write The ToFix list
            SerialHierarchicalObjectElement toFixElement = _shCurrentNodeObject.beginWriteNewObject("ToFixList");
            // The to-fix count is written into the nested list object rather than the node object,
            // followed by each entry serialized with the project.
            toFixElement.Write(n.ToFix.Count);
            foreach(EntityToFix toFix in n.ToFix)
            {
                toFix.toSerialObject(toFixElement, _shDoc, project);
            }
            _shCurrentNodeObject.endWriteNewObject();
        }
        
        protected void CreateGeometryRepairOperationNode(GeometryRepairOperationNode n)
        {
            // Same two nested objects, GeomSettings and ToFixList, as the simplify triangulation
            // writer.
            CreateCommonNodeData(n);

            //Write The Geom Settings
            SerialHierarchicalObjectElement geomElement = _shCurrentNodeObject.beginWriteNewObject("GeomSettings");
            n.GeomSettings.toSerialObject(geomElement, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            //Write The ToFix list
            SerialHierarchicalObjectElement toFixElement = _shCurrentNodeObject.beginWriteNewObject("ToFixList");
            toFixElement.Write(n.ToFix.Count);
            foreach (EntityToFix toFix in n.ToFix)
            {
                toFix.toSerialObject(toFixElement, _shDoc, project);
            }
            _shCurrentNodeObject.endWriteNewObject();
        }
        
        protected void CreateGeometryRemeshAndRepairAllOperationNode(GeometryRemeshAndRepairAllOperationNode n)
        {
            // Same two nested objects, GeomSettings and ToFixList, as the simplify triangulation
            // writer.
            CreateCommonNodeData(n);

            //Write The Geom Settings
            SerialHierarchicalObjectElement geomElement = _shCurrentNodeObject.beginWriteNewObject("GeomSettings");
            n.GeomSettings.toSerialObject(geomElement, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();

            //Write The ToFix list
            SerialHierarchicalObjectElement toFixElement = _shCurrentNodeObject.beginWriteNewObject("ToFixList");
            toFixElement.Write(n.ToFix.Count);
            foreach (EntityToFix toFix in n.ToFix)
            {
                toFix.toSerialObject(toFixElement, _shDoc, project);
            }
            _shCurrentNodeObject.endWriteNewObject();
        }
        
        
        protected void CreateCollapseSmallVolumesOperationNode(CollapseSmallVolumesOperationNode n)
        {
            // Layout: common data, the settings marker with a nested Settings object or the
            // sentinel, a nested CollapsedVolumes object, then the log text or the sentinel.
            CreateCommonNodeData(n);
        
            //Write Settings
            if (n.Settings == null)
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                // The plain Settings marker comes before the nested object of the same name, which
                // separates it from the sentinel in the value stream.
                _shCurrentNodeObject.Write("Settings");
                SerialHierarchicalObjectElement settingsObject = _shCurrentNodeObject.beginWriteNewObject("Settings");
                CM2SettingsFileIO.WritePartitionSettings(n.Settings, settingsObject, _shDoc);
                _shCurrentNodeObject.endWriteNewObject();
            }

            //Write the Collapsed Volumes
            SerialHierarchicalObjectElement collapsedVolumesElement = _shCurrentNodeObject.beginWriteNewObject("CollapsedVolumes");
            var collapsedVolumes = n.getCollapsedVolumes();
            collapsedVolumesElement.Write(collapsedVolumes.Count);
            // Each collapsed volume is a triple: the first string or the sentinel, the count and
            // list of parent strings with null entries written as the sentinel, then the third
            // string or the sentinel. The parent list must not be null. Example: (v1, [p1, null],
            // null) writes v1, 2, p1, sentinel, sentinel.
            foreach (Tuple<string , IReadOnlyList<string> , string> volume in collapsedVolumes)
            {
                if(volume.Item1==null)
                {
                    collapsedVolumesElement.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                }
                else
                {
                    collapsedVolumesElement.Write(volume.Item1);
                }
                collapsedVolumesElement.Write(volume.Item2.Count);
                foreach(string parent in volume.Item2)
                {
                    if(parent==null)
                    {
                        collapsedVolumesElement.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                    }
                    else
                    {
                        collapsedVolumesElement.Write(parent);
                    }
                }
                if(volume.Item3==null)
                {
                    collapsedVolumesElement.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                }
                else
                {
                    collapsedVolumesElement.Write(volume.Item3);
                }
            }
            _shCurrentNodeObject.endWriteNewObject();

            //Write the Log
            if (n.Log == null)
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                _shCurrentNodeObject.Write(n.Log);
            }
        }

        protected void CreateFastCollapseVolumesOperationNode(FastCollapseVolumesOperationNode n)
        {
            createFidMappedOperationNOde(n);
        }

        protected void CreateExternalExtensionNode(ExternalExtensionNode n)
        {
            createFidMappedOperationNOde(n);
        }

        protected void CreateRemeshOperationNode(RemeshOperationNode n)
        {
            createFidMappedOperationNOde(n);
        }

        protected void CreateMergeOperationNode(MergeOperationNode n)
        {
            CreateCommonNodeData(n);
        }

        protected void CreateVolumeOperationNode(CreateVolumeOperationNode n)
        {
            CreateCommonNodeData(n);
        }

        protected void CreateSplitSurfaceOperationNode(SplitSurfaceOperationNode n)
        {
            // The null check comes before any write. The option follows the common data through
            // WriteEnum.
            if (n == null) return;

            CreateCommonNodeData(n);
            _shCurrentNodeObject.WriteEnum(n.Option);
        }

        protected void CreatePredividedExternalPieceNode(PredividedExternalPieceNode n)
        {
            CreateCommonGeometryNodeData(n);
            // A sentinel always follows the geometry data, with no condition, so a reader consumes
            // one extra value for this node type and for RS2 split nodes.
            _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
        }

        protected void CreateExternalSplitterNode(ExternalSplitterNode n)
        {
            CreateSplitterNode(n);
        }

        protected void CreateExternalPresplittedNode(ExternalPresplittedNode n)
        {
            // Presplitted nodes reduce to the splitter layout through the external splitter
            // writer.
            CreateExternalSplitterNode(n);
        }

        private void CreateLeanExternalSplitterNode(LeanExternalSplitterNode n)
        {
            CreateSplitterNode(n);
            // After the splitter's common data, the node writes its own internal nodes into the
            // same object, using the project and the document.
            n.saveInternalNodes(project, _shCurrentNodeObject, _shDoc);
        }
        
        protected void CreateBoundaryApplicationGeometryNode(BoundaryApplicationGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
            // AppliedOn is stored as its int value, so the enum's numbering is part of the file
            // format. The marker and the index list follow it.
            _shCurrentNodeObject.Write((int)n.AppliedOn);
            _shCurrentNodeObject.Write("HasSubEntityPieceIdxs");
            _shCurrentNodeObject.Write(n.SubEntityPieceIdx.Count);
            foreach (int idx in n.SubEntityPieceIdx)
            {
                _shCurrentNodeObject.Write(idx);
            }
        }

        //Isolated this method so we can change how we write the Labels in Version 2.0
        protected void CreateLabelModel(LabelModel model)
        {
            // A null label writes only the sentinel. Otherwise the full runtime type name is
            // written first, followed by the label's own serialized fields.
            if (model == null)
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                return;
            }

            _shCurrentNodeObject.Write(model.GetType().ToString());
            model.toSerialObject(_shCurrentNodeObject, _shDoc);
        }

        protected void CreateWaterSurfaceGeometryNode(WaterSurfaceGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
        }
        
        protected void CreateWaterSurfaceByLocationNode(WaterSurfaceByLocationNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        protected void CreateAnnotationGeometryNode(AnnotationNode n)
        {
            CreateCommonGeometryNodeData(n);
            // The nested object's heading is the file label of the annotation type, so each
            // annotation kind gets a differently named block.
            string headingLabel = EnumViewConverter.GetEnumFileLabel(n.Params.type);
            SerialHierarchicalObjectElement annotationData = _shCurrentNodeObject.beginWriteNewObject(headingLabel);
            n.Params.toSerialObject(annotationData, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        protected void CreateTopographicAnnotationNode(TopographicNode n)
        {
            CreateCommonGeometryNodeData(n);
            //Write Topographic specific data
            SerialHierarchicalObjectElement topographicData = _shCurrentNodeObject.beginWriteNewObject("TopoGraphicAnnotationViewOptions");     
            // ViewOptions must be set. The options are serialized into their own nested object
            // after the geometry data.
            n.ViewOptions.toSerialObject(topographicData, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Checked at the earliest point.")]
        protected void CreateDigitalTerrainModelNode(DigitalTerrainModelNode n)
        {
            // Point data is split across two blocks. The W values come right after the geometry
            // data, and the X, Y, Z values come last, after the dates and the filter range, so a
            // reader joins them by index. Example: two points write 2, W0, W1, then later the
            // marker, 2, X0, Y0, Z0, X1, Y1, Z1.
            CreateCommonGeometryNodeData(n);

            // A null array writes count 0 here and the sentinel in the later coordinate block.
            if (n.UnfilteredLocationsAndValues == null)
            {
                _shCurrentNodeObject.Write(0);
            }
            else
            {
                _shCurrentNodeObject.Write(n.UnfilteredLocationsAndValues.Length);
                foreach (Point4D location in n.UnfilteredLocationsAndValues)
                {
                    _shCurrentNodeObject.Write(location.W);
                }
            }
            
            _shCurrentNodeObject.Write(n.FileTitle);
            _shCurrentNodeObject.Write(n.MapType);

            // Dates use the same ticks-or-sentinel encoding as the seismic writer.
            if (n.StartDate.HasValue == false)
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                _shCurrentNodeObject.Write(n.StartDate.Value.Ticks);
            }
            if (n.EndDate.HasValue == false)
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                _shCurrentNodeObject.Write(n.EndDate.Value.Ticks);
            }

            _shCurrentNodeObject.Write(n.FilterMinMapValue);
            _shCurrentNodeObject.Write(n.FilterMaxMapValue);

            if (n.UnfilteredLocationsAndValues==null)
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                _shCurrentNodeObject.Write("UnfilteredLocationsAndValues");
                _shCurrentNodeObject.Write(n.UnfilteredLocationsAndValues.Length);
                for (int i = 0; i < n.UnfilteredLocationsAndValues.Length; i++)
                {
                    _shCurrentNodeObject.Write(n.UnfilteredLocationsAndValues[i].X);
                    _shCurrentNodeObject.Write(n.UnfilteredLocationsAndValues[i].Y);
                    _shCurrentNodeObject.Write(n.UnfilteredLocationsAndValues[i].Z);
                }
            }
        }

        protected void CreateElevationMapNode(ElevationMapNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        protected void CreateVisualizationNode(VisualizationNode n)
        {
            // The display geometries are copied to an array and written through one binary writer
            // as a single batch after the common data.
            CreateCommonNodeData(n);
            //Display Geoms
            EyeshotBinWriter bin_writer = new EyeshotBinWriter(_shDoc, _shCurrentNodeObject, project);
            bin_writer.WriteElements(n.DisplayGeoms.ToArray());
        }

        protected void CreateSectionCutNode(SectionCutNode n)
        {
            CreateCommonNodeData(n);
            // The cut plane is written as the first four values of its equation array, followed by
            // the count and list of cut geometry node IDs.
            double[] vals = n.CutPlane.Plane.Equation.ToArray();
            for (int i = 0; i < 4; i++)
            {
                _shCurrentNodeObject.Write(vals[i]);
            }
            _shCurrentNodeObject.Write(n.CutGeometryNodeIDS.Count);
            for (int i = 0; i < n.CutGeometryNodeIDS.Count; i++)
            {
                _shCurrentNodeObject.Write(n.CutGeometryNodeIDS[i]);
            }
        }

        //Additions for Stage
        protected void CreateNoEntityGeometryNodeData(GeometryNode n)
        {
            //Write the Heading
            CreateCommonNodeData(n);

            //Write Out the Labels
            CreateLabelModel(n.Labels.Any() ? n.Labels.First() : null);

            // Differs from the common geometry layout: only the first label is written, or the
            // sentinel when there is none, and no count precedes it. Arxive is not called, a null
            // property for a stage writes the sentinel, and Volume is not written. Labels itself
            // must not be null.
            _shCurrentNodeObject.Write(CAD3DGraph.GetIsExternalDivided(n));
            if (n.AppliedProperties == null)
            {
                _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
            }
            else
            {
                _shCurrentNodeObject.Write("AppliedProperties");
                _shCurrentNodeObject.Write(n.AppliedProperties.Count);

                //Write the property for each stage.
                foreach (var propPair in n.AppliedProperties.OrderedStageValues())
                {
                    _shCurrentNodeObject.Write(propPair.Key.UID);
                    if (propPair.Value == null)
                    {
                        _shCurrentNodeObject.Write("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");
                    }
                    else
                    {
                        _shCurrentNodeObject.Write(propPair.Value.ID);
                    }
                }
            }
            
            _shCurrentNodeObject.Write(n.IsSelected);
        }
        
        /// <summary>
        /// Layout: common data, the external-divided flag, the selection flag, then the ID of the
        /// property applied at the project's first stage. At least one stage must exist, and that
        /// stage must have a property.
        /// </summary>
        protected void CreateBoreholeNode(BoreholeNode n)
        {
            //Create Common ID
            CreateCommonNodeData(n);
            
            //Write whether the primitive is external
            _shCurrentNodeObject.Write(CAD3DGraph.GetIsExternalDivided(n));

            //Write Selected
            _shCurrentNodeObject.Write(n.IsSelected);

            //Write the property ID of the first stage
            _shCurrentNodeObject.Write(n.AppliedProperties[this.staged_project.Stages[0]].ID);
        }

        protected virtual void CreateSectionNode(SectionNode sen)
        {
            CreateCommonNodeData(sen);
            // The section data is referenced by its ID only.
            _shCurrentNodeObject.Write(sen.SingleSectionData.ID);
        }

        protected virtual void CreateSectionPlaneNode(SectionPlaneNode section_plane_node)
        {
            CreateCommonNodeData(section_plane_node);
            // Section plane fields: display name, colour as separate R, G and B values, x and y
            // position, then strike in degrees.
            _shCurrentNodeObject.Write(section_plane_node.section_data.display_name);
            _shCurrentNodeObject.Write(section_plane_node.section_data.color.R);
            _shCurrentNodeObject.Write(section_plane_node.section_data.color.G);
            _shCurrentNodeObject.Write(section_plane_node.section_data.color.B);
            _shCurrentNodeObject.Write(section_plane_node.section_data.x);
            _shCurrentNodeObject.Write(section_plane_node.section_data.y);
            _shCurrentNodeObject.Write(section_plane_node.section_data.strike_degrees);
        }

        private void CreateMultiSectionNode(MultiSectionNode msn)
        {
            CreateCommonNodeData(msn);
            // The multi-section data is referenced by its ID only.
            _shCurrentNodeObject.Write(msn.MultiSectionData.ID);
        }

        protected void CreateMultiSectionOperationNode(MultiSectionOperationNode mson)
        {
            CreateCommonNodeData(mson);
            // The child section list is written as a count followed by each child's ID.
            _shCurrentNodeObject.Write(mson.LstSingleSectionChildren.Count);
            foreach (SingleSectionData ssd in mson.LstSingleSectionChildren)
            {
                _shCurrentNodeObject.Write(ssd.ID);
            }
        }

        protected void CreateSurfaceFromContoursOperationNode(SurfaceFromContoursOperationNode sfcn)
        {
            CreateCommonNodeData(sfcn);
            // Contour surface settings follow the common data: the edge flag, then the minimum and
            // maximum filter distances.
            _shCurrentNodeObject.Write(sfcn.addEdge);
            _shCurrentNodeObject.Write(sfcn.minFilterDistance);
            _shCurrentNodeObject.Write(sfcn.maxFilterDistance);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Checked on the earliest point.")]
        protected void CreateSurfaceFromPointsOperationNode(SurfaceFromPointsOperationNode sfpn)
        {
            CreateCommonNodeData(sfpn);
            // The flags come first, then the interpolation method and resolution type through
            // WriteEnum, then the simplification settings in a nested object.
            _shCurrentNodeObject.Write(sfpn.interpolateOn);
            _shCurrentNodeObject.Write(sfpn.extrapolateOn);
            _shCurrentNodeObject.WriteEnum(sfpn.interpMethod);
            _shCurrentNodeObject.WriteEnum(sfpn.resolutionType);
            
            // When no simplification parameters are set, a default parameter object is serialized,
            // so the nested PCSimplificationSettings block is always present with content.
            SerialHierarchicalObjectElement final_sim_params_ob = _shCurrentNodeObject.beginWriteNewObject("PCSimplificationSettings");
            (sfpn.PCSimplificationParameters ?? new PointCloudSimplificationParameters()).toSerialObject(final_sim_params_ob, _shDoc);
            _shCurrentNodeObject.endWriteNewObject();
        }

        protected void CreatePersistentJointSurfaceGeometryNode(PersistentJointSurfaceGeometryNode n)
        {
            CreateCommonGeometryNodeData(n);
        }

        protected void CreatePersistentJointSurfaceOperationNode(PersistentJointSurfaceOperationNode n)
        {
            // Joint surface operations write only the common node data.
            CreateCommonNodeData(n);
        }

        private void save_entities(Database database, IEnumerable<GeometryNode> nodes_for_write_entities)
        {
            // Creates the entities table before filtering, so the table exists even when no node
            // qualifies.
            database.create_table<EntityTable>("entities");

            // Only nodes with a UID and at least one clean entity are stored. Other nodes keep any
            // row they already have, unless pruning removes it later.
            var valids_nodes = nodes_for_write_entities.Where(node => node != null
                                                                   && !string.IsNullOrEmpty(node.UID)
                                                                   && node.getAreAnyCleanEntities());
            if (!valids_nodes.Any())
                return;

            string[] uids_in_table = database.get_values_that_exist_in_table<string>("entities",
                                                                                     "uid",
                                                                                     valids_nodes
                                                                                        .Select(n => n.UID)
                                                                                        .ToArray()).ToArray();

            // Existing rows for these UIDs are deleted before the insert, so each save replaces a
            // node's row instead of adding a second one.
            database.remove_entries_by_value("entities", "uid", uids_in_table);

            var values_for_upload = valids_nodes.Select(n =>
            {
                // Clean entities are serialized with the project and the current _shDoc, then
                // compressed with LZ4 before storage.
                byte[] bytes = EntityTable.ToBytes(project, _shDoc, n.CleanEntities?.ToArray());
                return new EntityTable
                {
                    uid = n.UID,
                    serialized = LZ4.LZ4Codec.Wrap(bytes,
                                                   0,
                                                   int.MaxValue)
                };
            }).ToArray();

            database.add_table_entries("entities", values_for_upload);
        }

        private void save_subentities(Database database, IEnumerable<GeometryNode> nodes_for_write_subentities)
        {
            database.create_table<SubEntityTable>("subentities");

            // A node qualifies with a non-empty UID and a non-null Sub. The null-conditional
            // checks also skip null nodes.
            var valid_nodes = nodes_for_write_subentities.Where(node => !string.IsNullOrEmpty(node?.UID)
                                                                     && node?.Sub != null);
            if (!valid_nodes.Any())
                return;

            string[] uids_in_table = database.get_values_that_exist_in_table<string>("subentities",
                                                                                     "uid",
                                                                                     valid_nodes.Select(n => n.UID)
                                                                                                .ToArray()).ToArray();

            // Same replace rule as for entities: the matching rows are removed first, then the new
            // rows are added.
            database.remove_entries_by_value("subentities", "uid", uids_in_table);

            // Any map serializer that returns null is stored as a compressed empty array, so all
            // five columns are filled for every row.
            var empty = new byte[] { };

            var values_for_upload = valid_nodes.Select(n => new SubEntityTable
            {
                uid = n.UID,
                point_to_mesh_triangles = LZ4.LZ4Codec.Wrap(n.Sub.SerializePtToMt() ?? empty, 0, int.MaxValue),
                mesh_triangles_to_face = LZ4.LZ4Codec.Wrap(n.Sub.SerializeMtToFace() ?? empty, 0, int.MaxValue),
                face_to_contour_edges = LZ4.LZ4Codec.Wrap(n.Sub.SerializeFaceToContours() ?? empty, 0, int.MaxValue),
                face_to_components = LZ4.LZ4Codec.Wrap(n.Sub.SerializeFaceToComponent() ?? empty, 0, int.MaxValue),
                vertex_pairs_to_edge = LZ4.LZ4Codec.Wrap(n.Sub.SerializeEdgeVertsToEdgeID() ?? empty, 0, int.MaxValue)
            }).ToArray();

            database.add_table_entries("subentities", values_for_upload);
        }

        private void save_fids2uids(Database database, IEnumerable<FidMappedOperationNode> fids2uids)
        {
            database.create_table<Fid2UidsTable>("fid2uids");

            // Only nodes with a UID and at least one fid entry are considered for the fid2uids
            // table.
            var valids_nodes = fids2uids.Where(node => !string.IsNullOrEmpty(node?.UID)
                                                     && node?.Fid2Uidx?.Any() == true);

            if (!valids_nodes.Any())
                return;

            string[] uids_in_table = database.get_values_that_exist_in_table<string>("fid2uids",
                                                                                     "uid",
                                                                                     valids_nodes.Select(n => n.UID)
                                                                                                 .ToArray()).ToArray();

            database.remove_entries_by_value("fid2uids", "uid", uids_in_table);

            // One parser is shared by all nodes. ToArray below runs the selector one node at a
            // time, and the writer is reset before each node writes.
            ByteParser byte_parser = new ByteParser();

            var values_for_upload = valids_nodes.Select(n =>
            {
                byte_parser.ResetWriter(0);

                // A node whose Write returns false contributes no row. The null is filtered out
                // before the upload.
                if (!n.Write(byte_parser.Writer, _shDoc))
                    return null;

                // The compressed bytes are split using the argument 500000000, and only the first
                // five parts are stored. Missing parts become empty arrays. Example: three parts
                // fill columns one to three and leave four and five empty.
                var splits = GeneralLib.EnumerableExtension.Split(LZ4.LZ4Codec.Wrap(byte_parser.ToBytes(), 0, int.MaxValue),
                                                                    500000000).ToArray();
                var empty = new byte[] { };

                var value = new Fid2UidsTable
                {
                    uid = n.UID,
                    serialized_part1 = splits?.ElementAtOrDefault(0)?.ToArray() ?? empty,
                    serialized_part2 = splits?.ElementAtOrDefault(1)?.ToArray() ?? empty,
                    serialized_part3 = splits?.ElementAtOrDefault(2)?.ToArray() ?? empty,
                    serialized_part4 = splits?.ElementAtOrDefault(3)?.ToArray() ?? empty,
                    serialized_part5 = splits?.ElementAtOrDefault(4)?.ToArray() ?? empty
                };

                // An empty first part means there is no stored data, so the node is dropped from
                // the upload.
                if (value.serialized_part1.Length == 0)
                    return null;

                return value;

            }).Where(item => item != null).ToArray();

            database.add_table_entries("fid2uids", values_for_upload);
        }

        /// <summary>
        /// Empty hook that SaveGeometryNodes calls between the body and the footer. A derived
        /// writer can override it to add BC propagation data inside the still-open document.
        /// </summary>
        protected virtual void WriteBCPropagationMaps() { }

        #endregion
    }
}
