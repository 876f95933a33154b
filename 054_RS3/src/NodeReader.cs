/*
 * Reads a saved geometry construction graph from a file or stream into the project's geometry
 * graph. ReadGeometryNodes opens the hierarchical document, and ReadHeader takes the global
 * offset, the node count and the external UID. ReadBody then reads one object per node on the
 * long-action worker, and ReadNode dispatches each object by its label to a Load method that reads
 * the fields in a fixed order through the shared _shCurrentNodeObject cursor and builds the node
 * through ExecOnGUI. Each kept node waits in the UID map and in parentsChildren until all objects
 * are read; then EnsureNodeLists and LoadParentsChildren link the nodes by UID and add them to the
 * graph, and fid maps and entities are read from the geometry database. Every Load method must
 * consume exactly the fields its type's object holds, in order, or each later read of that object
 * is misaligned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA.Bolts;
using LORRAVIA.IO;

namespace LORRAVIA
{
    /// <summary>
    /// Base reader for the geometry construction graph written by NodeWriter: it reads the header,
    /// one object per node (in the layout the writer gives each node type), the propagation-map hook
    /// and the document metadata, then links the nodes to their parents and children by UID and adds
    /// them to the project's graph. The node entities are not in the node objects: they are read from
    /// the geometry database (the "entities", "subentities" and "fid2uids" tables) after linking.
    /// Program readers override ReadNode for their own node types and call this one first.
    /// </summary>
    public abstract class NodeReader
    {
        #region Nested Types

        /// <summary>
        /// Data a caller may ask for after a read; the base reader gathers none.
        /// </summary>
        public class SupplementaryData
        {
        }

        /// <summary>
        /// Arguments of the node reading pass: the number of node objects to read (a reader may
        /// raise it while reading).
        /// </summary>
        public class GeometryNodesReadArgs
        {
            /// <summary>
            /// Set from the header's node count before ReadBody runs. ReadBody loops this many
            /// times, but it stops early when the document yields no further object.
            /// </summary>
            public int numNodes;
        }

        #endregion

        /// <summary>
        /// Written in place of a UID or ID that is not set.
        /// </summary>
        public const string NULL_UID = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";

        #region Instance Data

        protected Project project;
        /// <summary>
        /// ReadGeometryNodes uses cad_project.GeomGraph at once, so a read needs a project that
        /// implements ICAD3DProject. staged_project supplies the stages for ReadStage and for
        /// imported bolt properties; either cast gives null when the project lacks that interface.
        /// </summary>
        protected ICAD3DProject cad_project;
        protected IStagedProject staged_project;

        /// <summary>
        /// The project's stages and properties, keyed by UID and ID.
        /// </summary>
        protected StageList stages = new StageList();
        /// <summary>
        /// Filled from the property library in the constructor. FindProperty and
        /// ApplyCommonGeometryNodeData look IDs up only here, so a property added to the library
        /// after the reader is built is not found and resolves to null.
        /// </summary>
        protected PropertyList propertyData = new PropertyList();

        /// <summary>
        /// The nodes read so far, keyed by UID, and the parent and child UIDs of each.
        /// </summary>
        protected IDNodeMap nodes_mightNotContainYourNode = new IDNodeMap();
        /// <summary>
        /// Each kept node with the parent and child UIDs its object listed. Linking is done only
        /// after every object is read, so a UID may name a node whose object comes later in the
        /// file.
        /// </summary>
        protected List<Tuple<CAD3DNode, List<string>, List<string>>> parentsChildren = new List<Tuple<CAD3DNode, List<string>, List<string>>>();

        /// <summary>
        /// Opened by ReadHeader and closed by endLoad. It is also passed to the nested
        /// fromSerialObject readers and gives the version metadata and colours.
        /// </summary>
        protected SerialHierarchicalDocumentWithMetadata _shDoc;
        /// <summary>
        /// Root object of the document: its sequential reads give the header fields and then the
        /// node objects, one ReadObjectElement call per node.
        /// </summary>
        protected SerialHierarchicalObjectElement _shRootObject;
        /// <summary>
        /// The object of the node being read. ReadBody sets it before each ReadNode call and clears
        /// it afterwards, and every Load helper reads its fields from it in order.
        /// </summary>
        protected SerialHierarchicalObjectElement _shCurrentNodeObject;

        /// <summary>
        /// Header values kept between ReadHeader and the rest of ReadGeometryNodes. The offset goes
        /// to the graph, the count becomes numNodes, and the external UID is null when the null
        /// marker was written.
        /// </summary>
        private Vector3D _globalOffset;
        private int _numGeomNodes;
        private string _externalUID;
        /// <summary>
        /// Stage groups by node UID. LoadCommonNodeData fills an entry as the object is read,
        /// before the node exists, and ApplyNodeGrouping hands it over once ReadBody keeps the
        /// node. A repeated UID overwrites the earlier entry.
        /// </summary>
        private readonly Dictionary<string, List<Tuple<string, string>>> _nodeGroupings = new Dictionary<string, List<Tuple<string, string>>>();
        /// <summary>
        /// Messages gathered during the read and appended to the returned log at the end.
        /// addLogMessageIfNotAlreadyPresent adds each text at most once, so a problem repeated on
        /// many nodes gives one line.
        /// </summary>
        private readonly List<string> _logMessages = new List<string>();

        #endregion

        /// <summary>
        /// The project database the node entities are read from after the nodes; without it the
        /// nodes stay without entities until they are loaded from elsewhere.
        /// </summary>
        public Database geometry_database { get; set; }

        /// <summary>
        /// When set, only the nodes are read: no entities, sub-entities or tool data.
        /// </summary>
        public bool OnlyLoadNodeMetaData { get; set; }

        public NodeReader(Project project_)
        {
            // The stages and the property library are copied into keyed lists here, so lookups by
            // stage UID and property ID use these lists. A project without stages or a library
            // leaves the matching list empty.
            project = project_;
            cad_project = project_ as ICAD3DProject;
            staged_project = project_ as IStagedProject;

            if (staged_project?.Stages != null)
            {
                foreach (Stage s in staged_project.Stages)
                    stages.Add(s);
            }
            if (cad_project?.PropertyLibrary != null)
            {
                foreach (PropertyData pd in cad_project.PropertyLibrary)
                    propertyData.Add(pd);
            }
        }

        #region Reading

        /// <summary>
        /// Reads the graph file at the path. A missing file gives false.
        /// </summary>
        public bool ReadGeometryNodes(string geomFileName, out string log)
        {
            // A missing file gives false with an empty log. A header that can't be read also gives
            // false, but it sets a message.
            log = "";
            if (!Alphaleonis.Win32.Filesystem.File.Exists(geomFileName))
                return false;

            // Opened read-only with FileShare.Read so other readers can keep the file open. The
            // using block disposes the stream after the read, which is why leave_open is passed as
            // false.
            using (Stream stream = Alphaleonis.Win32.Filesystem.File.Open(geomFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return ReadGeometryNodes(stream, out log, false);
            }
        }

        /// <summary>
        /// Reads the graph from a seekable stream into the project's graph. With full_load every
        /// node's entities are read from the geometry database, otherwise only those the graph
        /// needs at once. Returns false when the header can't be read.
        /// </summary>
        public bool ReadGeometryNodes(Stream stream, out string log, bool leave_open = false, bool full_load = false)
        {
            log = "";
            // The graph stays dormant while nodes are added and linked. Each of the three return
            // statements below sets IsDormant back to false first.
            CAD3DGraph graph = cad_project.GeomGraph;
            graph.IsDormant = true;

            try
            {
                // ReadHeader leaves _shRootObject null when the document can't be opened under the
                // root label. The log from beginLoad is then returned, or a default message when
                // that log is empty.
                ReadHeader(stream, null, out log);
                if (_shRootObject == null)
                {
                    graph.IsDormant = false;
                    if (string.IsNullOrEmpty(log))
                        log = "The geometry could not be read.";
                    return false;
                }

                // The stored global offset is restored on the graph before any node is read,
                // without raising notifications.
                graph.loadGlobalOffsetWithoutNotify(_globalOffset);

                // The header's count bounds the node loop. DoLongAction runs ReadBody with these
                // arguments as its DoWorkEventArgs argument, and ReadBody builds each node through
                // ExecOnGUI.
                GeometryNodesReadArgs args = new GeometryNodesReadArgs { numNodes = _numGeomNodes };
                project.LongActionHandler.SetupLongAction("Reading geometry nodes", true, false, null);
                project.LongActionHandler.DoLongAction(ReadBody, args);
                project.LongActionHandler.KeepAlive(1000);

                // The propagation maps come after the node objects, so they are read after the
                // body and before endLoad. The base reader's version reads nothing.
                ReadBCPropagationMaps();

                _shDoc.endLoad(leave_open);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException)
            {
                // Only I/O, access and invalid-data errors are caught here; they give false with
                // the exception's message as the log. Any other exception is not caught and leaves
                // this method.
                graph.IsDormant = false;
                log = e.Message;
                return false;
            }

            // All the linking is run through ExecOnGUI. EnsureNodeLists runs first so that the UID
            // map holds every node LoadParentsChildren may look up.
            project.LongActionHandler.SetupLongAction("Establishing relationship between nodes", false, false, null);
            project.LongActionHandler.DoLongAction((sender, e) =>
            {
                project.LongActionHandler.ExecOnGUI(() =>
                {
                    EnsureNodeLists();
                    LoadParentsChildren();
                });
            }, null);

            // The external node is set only when a UID was written and a node with that UID was
            // kept. The cast gives null when that node is not a GeometryNode.
            if (_externalUID != null && nodes_mightNotContainYourNode.Contains(_externalUID))
                graph.setExternal(nodes_mightNotContainYourNode[_externalUID] as GeometryNode);

            // Entities are read only when a database is set and OnlyLoadNodeMetaData is off. The
            // fid maps are loaded first, and then either every node's geometry or only what the
            // graph needs at once.
            if (!OnlyLoadNodeMetaData && geometry_database != null)
            {
                LoadFidMaps(geometry_database);
                if (full_load)
                    NodeGeometryDynamicLoadingFreeing.read_all_nodes(geometry_database, graph, false);
                else
                    NodeGeometryDynamicLoadingFreeing.read_nodes_required_immediately(geometry_database, graph, false);
            }

            // These hooks run after linking and entity loading, so they can resolve references to
            // other nodes. Both are empty in the base reader.
            PostProcessToolData(cad_project);
            UpdateBCConnections(cad_project);

            graph.IsDormant = false;

            // The gathered messages are joined after the existing log, one per line, and empty
            // entries are dropped. For example, an empty log and two messages give just the two
            // messages on two lines.
            if (_logMessages.Any())
                log = string.Join(Environment.NewLine, new[] { log }.Concat(_logMessages).Where(m => !string.IsNullOrEmpty(m)));
            return true;
        }

        /// <summary>
        /// Opens the document and reads the header the writer puts before the nodes: the global
        /// offset, the node count and the UID of the external node. A null root label reads the
        /// common RFC graph label.
        /// </summary>
        protected virtual void ReadHeader(Stream stream, string rootLabel, out string log)
        {
            // A null label reads under the writer's common graph root label; program readers can
            // pass their own.
            if (rootLabel == null)
                rootLabel = NodeWriter.RFC_CAD_MODEL_GRAPH_FILE_ROOT_LABEL;

            _shDoc = new SerialHierarchicalDocumentWithMetadata();
            _shRootObject = _shDoc.beginLoad(stream, rootLabel, out log);
            if (_shRootObject == null)
                return;

            // The header layout is three doubles for the offset, the node count as Int32, then the
            // external UID string. It must match the order the writer uses.
            double x = _shRootObject.ReadDouble();
            double y = _shRootObject.ReadDouble();
            double z = _shRootObject.ReadDouble();
            _globalOffset = new Vector3D(x, y, z);
            _numGeomNodes = _shRootObject.ReadInt32();
            string externalUID = _shRootObject.ReadString();
            // The null marker stands for no external node, so it becomes null here and the
            // external node is not set.
            _externalUID = externalUID == NULL_UID ? null : externalUID;
        }

        /// <summary>
        /// Reads the node objects on the long-action worker. A node that is read and not skipped
        /// is kept with its parent and child UIDs for linking, and gets its stage groups.
        /// </summary>
        protected virtual void ReadBody(object sender, DoWorkEventArgs e)
        {
            // Progress is reported only when the sender is an RFCBackgroundWorker. With any other
            // sender the nodes are still read, but nothing is reported.
            RFCBackgroundWorker bw = sender as RFCBackgroundWorker;
            GeometryNodesReadArgs args = e.Argument as GeometryNodesReadArgs;

            // Progress is reported at most about every 100 ms rather than once per node. For
            // example, with 500 nodes a report at i = 250 sends 50; at i = 0 the Max gives 1
            // instead of 0.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Restart();

            for (int i = 0; i < args.numNodes; i++)
            {
                // A null object means the document holds fewer objects than the header counted.
                // The loop stops, and the nodes read so far are kept.
                _shCurrentNodeObject = _shRootObject.ReadObjectElement();
                if (_shCurrentNodeObject == null)
                    break;

                string nodeType = _shCurrentNodeObject.Label;
                // The object's label names the node type. Program readers override ReadNode, call
                // this class's version first, and read the types it leaves unhandled.
                ReadNode(nodeType, out CAD3DNode newn, out bool skipNode, out List<string> parents, out List<string> children, args);

                // A skipped or null node is dropped with its UIDs and groups. Nodes that name it
                // as parent or child are simply not linked to it, because LoadParentsChildren
                // checks that each UID was read.
                if (!skipNode && newn != null)
                {
                    nodes_mightNotContainYourNode.Add(newn);
                    // Null UID lists become empty lists so that LoadParentsChildren can iterate
                    // them without a check.
                    parentsChildren.Add(new Tuple<CAD3DNode, List<string>, List<string>>(newn, parents ?? new List<string>(), children ?? new List<string>()));
                    ApplyNodeGrouping(newn);
                }
                // Cleared after each node; the helpers read from it only during a ReadNode call.
                _shCurrentNodeObject = null;

                project.LongActionHandler.KeepAlive(1000);
                if (bw != null && stopwatch.ElapsedMilliseconds > 100)
                {
                    bw.ReportProgress(Math.Max(1, (int)(100.0 * i / args.numNodes)));
                    stopwatch.Restart();
                }
            }

            if (bw != null)
            {
                // After the loop, 100 is reported and the result is set to true, whether the loop
                // ran to the count or stopped early.
                bw.ReportProgress(100);
                bw.Result = true;
            }
        }

        /// <summary>
        /// Reads one node object of the given type. Returns true when the type is one of the
        /// common node types, with skipNode set when no node was made; false leaves the type to
        /// the program reader.
        /// </summary>
        protected virtual bool ReadNode(string nodeType, out CAD3DNode newn, out bool skipNode, out List<string> parents, out List<string> children, GeometryNodesReadArgs readArgs)
        {
            // The out lists and newn get defaults before the switch. Each Load method replaces the
            // lists with the ones it read.
            parents = new List<string>();
            children = new List<string>();
            newn = null;

            // Each label selects the layout its type was written in. Types that share a layout are
            // passed to one Load method, which tells them apart by nodeType.
            switch (nodeType)
            {
                // Boundary applications and liner boundary conditions share one layout; the flag
                // only chooses which node class is built.
                case "BoundaryApplicationGeometryNode":
                    newn = LoadBoundaryApplicationGeometryNode(out parents, out children, false);
                    break;
                case "LinerBCGeometryNode":
                    newn = LoadBoundaryApplicationGeometryNode(out parents, out children, true);
                    break;
                case "BoreholeSurfaceNode":
                    newn = LoadBoreholeSurfaceNode(out parents, out children);
                    break;
                // These geometry types hold only the common geometry data, with one extra string
                // for RS2SplittedNode.
                case "DerivedGeometryNode":
                case "SplittedGeometryNode":
                case "RS2SplittedNode":
                case "MultipleComponentGeometryNode":
                case "DiscardedGeometryNode":
                case "GeometryLessNode":
                case "WaterSurfaceGeometryNode":
                case "WaterSurfaceByLocationNode":
                case "ElevationMapNode":
                case "PersistentJointSurfaceGeometryNode":
                    newn = LoadCommonLayoutGeometryNode(nodeType, out parents, out children);
                    break;
                case "PrimitiveGeomNode":
                    newn = LoadPrimitiveGeomNode(out parents, out children);
                    break;
                case "AnnotationNode":
                    newn = LoadAnnotationNode(out parents, out children);
                    break;
                case "TopographicNode":
                    newn = LoadTopographicNode(out parents, out children);
                    break;
                case "DigitalTerrainModelNode":
                    newn = LoadDigitalTerrainModelNode(out parents, out children);
                    break;
                // These operation types hold only the common node data; their inputs are their
                // parents, which are linked later.
                case "ImprintVertexNode":
                case "ImprintEdgeNode":
                case "SplitterNode":
                case "DivideAllOperationNode":
                case "ExternalLessDivideAllOperationNode":
                case "ExternalGraphSimplificationOperationNode":
                case "FastCollapseVolumesOperationNode":
                case "ExternalExtensionNode":
                case "RemeshOperationNode":
                case "UnionNode":
                case "LeanExternalSplitterNode":
                case "DifferenceNode":
                case "IntersectionNode":
                case "ReverseCurveNode":
                case "ExtractBoundingCurveNode":
                case "MergeOperationNode":
                case "CreateVolumeOperationNode":
                case "DiscardedOperationNode":
                case "SectionGeomByPlaneNode":
                case "CreatePlanarPolygonNode":
                case "PersistentJointSurfaceOperationNode":
                    newn = LoadCommonLayoutOperationNode(nodeType, out parents, out children);
                    break;
                case "SplitSurfaceOperationNode":
                    newn = LoadSplitSurfaceOperationNode(out parents, out children);
                    break;
                case "SimplifyTriangulationOperationNode":
                case "GeometryRepairOperationNode":
                case "GeometryRemeshAndRepairAllOperationNode":
                    newn = LoadRepairOperationNode(nodeType, out parents, out children);
                    break;
                case "CollapseSmallVolumesOperationNode":
                    newn = LoadCollapseSmallVolumesOperationNode(out parents, out children);
                    break;
                case "LoftNode":
                    newn = LoadLoftNode(out parents, out children);
                    break;
                case "ExtrusionNode":
                    newn = LoadExtrusionNode(out parents, out children);
                    break;
                case "RevolveNode":
                    newn = LoadRevolveNode(out parents, out children);
                    break;
                case "CopyNode":
                case "CreateComponentsOperationNode":
                    newn = LoadCopyLayoutNode(nodeType, out parents, out children);
                    break;
                case "SweepNode":
                    newn = LoadSweepNode(out parents, out children);
                    break;
                case "SeismicDataNode":
                    newn = LoadSeismicDataNode(out parents, out children);
                    break;
                case "TransformationNode":
                case "SubEntityTransformationNode":
                    newn = LoadTransformationNode(nodeType, out parents, out children);
                    break;
                case "SegmentNode":
                    newn = LoadSegmentNode(out parents, out children);
                    break;
                case "PropertyApplicatorNode":
                    newn = LoadPropertyApplicatorNode(out parents, out children);
                    break;
                case "LinerBCOperationNode":
                    newn = LoadLinerBCOperationNode(out parents, out children);
                    break;
                case "WaterSurfaceOperationNode":
                    newn = LoadWaterSurfaceOperationNode(out parents, out children);
                    break;
                case "SectionNode":
                    // These two loaders take the lists by ref, but they still replace them with
                    // the lists they read.
                    newn = LoadSectionNode(ref parents, ref children);
                    break;
                case "SectionPlaneNode":
                    newn = LoadSectionPlaneNode(out parents, out children);
                    break;
                case "MultiSectionNode":
                    newn = LoadMultiSectionNode(out parents, out children);
                    break;
                case "MultiSectionOperationNode":
                    newn = LoadMultiSectionOperationNode(ref parents, ref children);
                    break;
                case "VisualizationNode":
                    newn = LoadVisualizationNode(out parents, out children);
                    break;
                case "SectionCutNode":
                    newn = LoadSectionCutNode(out parents, out children);
                    break;
                case "SurfaceFromContoursOperationNode":
                    newn = LoadSurfaceFromContoursOperationNode(out parents, out children);
                    break;
                case "SurfaceFromPointsOperationNode":
                    newn = LoadSurfaceFromPointsOperationNode(out parents, out children);
                    break;
                // An unknown label returns false with skipNode set, so an override can read the
                // object itself. This method reads none of the object's fields.
                default:
                    skipNode = true;
                    return false;
            }

            // A known type whose loader made no node counts as skipped, so ReadBody does not keep
            // it.
            skipNode = newn == null;
            return true;
        }

        /// <summary>
        /// Called once every node is read and before linking: puts every node kept for linking
        /// into the UID map. Program readers extend it to drop nodes whose references are gone.
        /// </summary>
        protected virtual void EnsureNodeLists()
        {
            // Drops entries without a node, then makes sure every remaining node is in the UID
            // map. Nodes kept by ReadBody are already there, and the check keeps a node from being
            // added twice.
            parentsChildren.RemoveAll(entry => entry.Item1 == null);
            foreach (var entry in parentsChildren)
            {
                if (!nodes_mightNotContainYourNode.Contains(entry.Item1))
                    nodes_mightNotContainYourNode.Add(entry.Item1);
            }
        }

        /// <summary>
        /// Links each node to the parents and children named in its object that were read, and
        /// adds it to the graph.
        /// </summary>
        protected void LoadParentsChildren()
        {
            // Each node is linked in the order it was read. A parent or child UID that names no
            // kept node is ignored.
            foreach (var entry in parentsChildren)
            {
                CAD3DNode node = entry.Item1;
                foreach (string parentUID in entry.Item2)
                {
                    // A parent is added only when its UID was read and the node does not already
                    // have a parent with that UID. A UID listed twice is therefore linked once.
                    if (nodes_mightNotContainYourNode.Contains(parentUID) && !node.Parents.Any(p => p != null && p.UID == parentUID))
                    {
                        node.addParent(nodes_mightNotContainYourNode[parentUID]);
                        project.LongActionHandler.KeepAlive(1000);
                    }
                }
                foreach (string childUID in entry.Item3)
                {
                    // The same rule holds for children: the UID must have been read and must not
                    // already be among the node's children.
                    if (nodes_mightNotContainYourNode.Contains(childUID) && !node.Children.Any(c => c != null && c.UID == childUID))
                    {
                        node.addChild(nodes_mightNotContainYourNode[childUID]);
                        project.LongActionHandler.KeepAlive(1000);
                    }
                }
                // addExistingConnectedNode is called only for nodes the graph does not yet hold.
                // Linking alone may not have placed the node in the graph.
                if (!cad_project.GeomGraph.Nodes.Contains(node))
                {
                    cad_project.GeomGraph.addExistingConnectedNode(node);
                    project.LongActionHandler.KeepAlive(1000);
                }
            }
            // The bounding box is computed once, after every node has been added.
            cad_project.GeomGraph.computeBoundingBox();
        }

        /// <summary>
        /// Reads what WriteBCPropagationMaps wrote after the nodes; the base writer writes nothing.
        /// </summary>
        protected virtual void ReadBCPropagationMaps()
        {
        }

        /// <summary>
        /// Runs after linking, for node data that refers to other nodes; nothing in the base.
        /// </summary>
        protected virtual void PostProcessToolData(ICAD3DProject project)
        {
        }

        /// <summary>
        /// Runs last, to update boundary-condition links between nodes; nothing in the base.
        /// </summary>
        protected virtual void UpdateBCConnections(ICAD3DProject project)
        {
        }

        /// <summary>
        /// The base reader gathers no supplementary data, so nothing is filled in.
        /// </summary>
        public void getSupplementaryData(SupplementaryData supplementaryData)
        {
        }

        /// <summary>
        /// Reads the fid-to-uid maps of the fid-mapped operation nodes from the "fid2uids" table.
        /// </summary>
        private void LoadFidMaps(Database database)
        {
            // Without the fid-to-uid table there are no maps to read, and the fid-mapped nodes
            // keep whatever they have.
            if (!database.exist_table(Fid2UidsTable.TableName))
                return;

            // The fid-mapped nodes now in the graph, keyed by UID. Nodes with an empty UID are
            // left out, because they can't match a row.
            var fidNodes = cad_project.GeomGraph.Nodes.OfType<FidMappedOperationNode>().Where(n => !string.IsNullOrEmpty(n.UID)).ToDictionary(n => n.UID);
            if (!fidNodes.Any())
                return;

            ByteParser byteParser = new ByteParser();
            // Only the rows whose uid column matches one of these nodes are fetched.
            foreach (Fid2UidsTable row in database.get_values_by_column<Fid2UidsTable, string>(Fid2UidsTable.TableName, "uid", fidNodes.Keys.ToArray()))
            {
                // A map is stored across up to five byte columns. The non-null parts are joined in
                // column order into one buffer; for example, parts of 4 bytes, null and 3 bytes
                // give a 7-byte buffer.
                byte[] packed = new[] { row.serialized_part1, row.serialized_part2, row.serialized_part3, row.serialized_part4, row.serialized_part5 }
                    .Where(part => part != null)
                    .SelectMany(part => part)
                    .ToArray();
                // Rows with no bytes, or whose UID matches no node, are skipped.
                if (packed.Length == 0 || !fidNodes.TryGetValue(row.uid, out FidMappedOperationNode node))
                    continue;
                // The joined buffer is unwrapped with LZ4. The node reads its own map from the
                // result only when the parser accepts the bytes.
                if (byteParser.SetReader(LZ4.LZ4Codec.Unwrap(packed)))
                    node.Read(byteParser.Reader, _shDoc);
            }
        }

        #endregion

        #region Common Data

        /// <summary>
        /// The data every node object starts with: UID, name, role, the parent and child UIDs,
        /// then the node's group at each stage (kept and given to the node once it is made).
        /// </summary>
        protected void LoadCommonNodeData(out string UID, out string Name, out string Role, out List<string> parents, out List<string> children)
        {
            // Every node object starts with this block in this order: UID, name, role, the parent
            // count and UIDs, the child count and UIDs, then the group count and pairs.
            UID = _shCurrentNodeObject.ReadString();
            Name = _shCurrentNodeObject.ReadString();
            Role = _shCurrentNodeObject.ReadString();

            int parentCount = _shCurrentNodeObject.ReadInt32();
            parents = new List<string>(parentCount);
            for (int i = 0; i < parentCount; i++)
                parents.Add(_shCurrentNodeObject.ReadString());

            int childCount = _shCurrentNodeObject.ReadInt32();
            children = new List<string>(childCount);
            for (int i = 0; i < childCount; i++)
                children.Add(_shCurrentNodeObject.ReadString());

            // The groups are stored as (stage UID, group GUID) pairs. They are held by node UID
            // because the node is built only after its object has been read.
            int groupCount = _shCurrentNodeObject.ReadInt32();
            List<Tuple<string, string>> groups = new List<Tuple<string, string>>(groupCount);
            for (int i = 0; i < groupCount; i++)
            {
                string stageUID = _shCurrentNodeObject.ReadString();
                string groupGUID = _shCurrentNodeObject.ReadString();
                groups.Add(new Tuple<string, string>(stageUID, groupGUID));
            }
            _nodeGroupings[UID] = groups;
        }

        /// <summary>
        /// Gives the node the groups read with its common data; an empty GUID means no group.
        /// </summary>
        private void ApplyNodeGrouping(CAD3DNode node)
        {
            // A node with no stored groups, or an empty list, keeps its default grouping.
            if (!_nodeGroupings.TryGetValue(node.UID, out var groups) || groups.Count == 0)
                return;

            // Defined groups are only available when the project is a CAD3DProject; otherwise
            // every GUID resolves to no group.
            var definedGroups = (cad_project as CAD3DProject)?.DefinedGroups;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                foreach (var entry in groups)
                {
                    // A stage UID that the reader's stage list does not find is skipped, so its
                    // group is not applied.
                    Stage stage = stages[entry.Item1];
                    if (stage == null)
                        continue;
                    // An empty GUID, or one that matches no defined group, is passed to the node
                    // as null, meaning no group at that stage.
                    GroupModel group = string.IsNullOrEmpty(entry.Item2) ? null : definedGroups?.FirstOrDefault(g => g.GUID == entry.Item2);
                    node.UpdateNodeGrouping(stage, group);
                }
            });
        }

        /// <summary>
        /// The common data of a geometry node: the common node data, its labels, whether it is
        /// externally divided, its property ID at each stage, whether it is selected, and its
        /// volume. The entities come from the geometry database later, so both are null here, as is
        /// the sub-entity list.
        /// </summary>
        protected void LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out List<string> parents, out List<string> children,
            out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
            out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub)
        {
            // Same layout as the overload below; the stored volume is read and discarded.
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label,
                out isExternalDivided, out appliedProperties, out isSelected, out sub, out double _);
        }

        protected void LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out List<string> parents, out List<string> children,
            out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
            out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub, out double volume)
        {
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);

            // Several labels may be stored, but only the first non-null one is kept. The rest are
            // still read so that the cursor moves past them; for example, null, A, B gives A.
            int labelCount = _shCurrentNodeObject.ReadInt32();
            label = null;
            for (int i = 0; i < labelCount; i++)
            {
                LabelModel read = LoadLabelModel();
                if (label == null)
                    label = read;
            }

            isExternalDivided = _shCurrentNodeObject.ReadBoolean();
            appliedProperties = ReadAppliedProperties();
            isSelected = _shCurrentNodeObject.ReadBoolean();
            // The volume comes last in this layout. LoadCommonLayoutGeometryNode treats NaN as no
            // stored volume.
            volume = _shCurrentNodeObject.ReadDouble();

            // Entities and sub-entities are read from the geometry database after linking, so the
            // nodes are built with nulls here.
            origEntity = null;
            cleanEntity = null;
            sub = null;
        }

        /// <summary>
        /// The geometry node data written without a volume and with exactly one label slot.
        /// </summary>
        protected void LoadNoEntityCommonGeometryNodeData(out string UID, out string Name, out string Role, out List<string> parents, out List<string> children,
            out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
            out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub)
        {
            // Unlike the full layout, there is no label count and no volume. The single label slot
            // can still hold the null marker, which gives no label.
            LoadCommonNodeData(out UID, out Name, out Role, out parents, out children);
            label = LoadLabelModel();
            isExternalDivided = _shCurrentNodeObject.ReadBoolean();
            appliedProperties = ReadAppliedProperties();
            isSelected = _shCurrentNodeObject.ReadBoolean();

            origEntity = null;
            cleanEntity = null;
            sub = null;
        }

        /// <summary>
        /// The geometry node data of a boundary application: the common geometry data, the entity
        /// level it is applied on and the indices of the sub-entity pieces.
        /// </summary>
        protected void LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out List<string> parents, out List<string> children,
            out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
            out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub,
            out EntityLevel appliedOn, out List<int> subEntitiesIdx)
        {
            LoadCommonGeometryNodeData(out UID, out Name, out Role, out parents, out children, out origEntity, out cleanEntity, out label,
                out isExternalDivided, out appliedProperties, out isSelected, out sub);

            // The entity level is stored as its Int32 value.
            appliedOn = (EntityLevel)_shCurrentNodeObject.ReadInt32();
            subEntitiesIdx = new List<int>();
            // Indices follow only after the HasSubEntityPieceIdxs marker. Any other string there
            // means no indices, and nothing more is read for them.
            if (_shCurrentNodeObject.ReadString() == "HasSubEntityPieceIdxs")
            {
                int count = _shCurrentNodeObject.ReadInt32();
                for (int i = 0; i < count; i++)
                    subEntitiesIdx.Add(_shCurrentNodeObject.ReadInt32());
            }
        }

        /// <summary>
        /// The property ID at each stage, as (stage UID, property ID) pairs; NULL_UID stands for
        /// no property. A null marker in place of the list gives no pairs.
        /// </summary>
        private List<Tuple<string, string>> ReadAppliedProperties()
        {
            List<Tuple<string, string>> appliedProperties = new List<Tuple<string, string>>();
            // Any string other than the null marker stands in for the list, and the pair count and
            // pairs follow it.
            if (_shCurrentNodeObject.ReadString() == NULL_UID)
                return appliedProperties;

            int count = _shCurrentNodeObject.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string stageUID = _shCurrentNodeObject.ReadString();
                string propertyID = _shCurrentNodeObject.ReadString();
                appliedProperties.Add(new Tuple<string, string>(stageUID, propertyID));
            }
            return appliedProperties;
        }

        /// <summary>
        /// Reads a label written as its type name followed by its own data; the null marker gives
        /// no label.
        /// </summary>
        private LabelModel LoadLabelModel()
        {
            // A label is stored as its type name followed by its own fields. The null marker gives
            // no label, and nothing more is read.
            string typeName = _shCurrentNodeObject.ReadString();
            if (typeName == NULL_UID)
                return null;

            // The name is resolved first as given and then inside LabelModel's assembly, so a name
            // without an assembly part can still be found. A type that is not a LabelModel is
            // skipped with one log message.
            Type type = Type.GetType(typeName) ?? typeof(LabelModel).Assembly.GetType(typeName);
            if (type == null || !typeof(LabelModel).IsAssignableFrom(type))
            {
                addLogMessageIfNotAlreadyPresent("A label of an unknown kind was not read.");
                return null;
            }

            LabelModel label;
            // The parameterless constructor is used, even when it is not public. Without one, an
            // uninitialized instance is made, so field initializers don't run and only what
            // fromSerialObject sets is filled in.
            try
            {
                label = (LabelModel)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                label = (LabelModel)FormatterServices.GetUninitializedObject(type);
            }
            // The label reads its own fields from the same node object, right after its type name.
            label.fromSerialObject(_shCurrentNodeObject, _shDoc);
            return label;
        }

        /// <summary>
        /// Gives a geometry node what the common geometry data holds: role, external division,
        /// the property at each stage, selection and the stored volume.
        /// </summary>
        private void ApplyCommonGeometryNodeData(GeometryNode node, string Role, bool isExternalDivided, List<Tuple<string, string>> appliedProperties, bool isSelected)
        {
            // Gives the node its external-division flag, role, property per stage and selection
            // state. Unlike the node's stage groups, these are applied while the node is built.
            CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
            node.Role = Role;
            foreach (Tuple<string, string> applied in appliedProperties)
            {
                // Pairs for stages the reader does not know are dropped. The null marker or an
                // unknown property ID applies null at that stage.
                if (!stages.Contains(applied.Item1))
                    continue;
                PropertyData property = applied.Item2 != NULL_UID && propertyData.Contains(applied.Item2) ? propertyData[applied.Item2] : null;
                node.ApplyProperty(stages[applied.Item1], property);
            }
            node.IsSelected = isSelected;
        }

        /// <summary>
        /// Reads an entity piece: the UID of its node, its entity level and its ID. The node must
        /// have been read already; otherwise no piece is made.
        /// </summary>
        protected EntityPiece LoadEntityPiece(SerialHierarchicalObjectElement element, SerialHierarchicalDocumentWithMetadata doc)
        {
            // An entity piece is stored as its node's UID, its entity level and its reference ID.
            string nodeUID = element.ReadString();
            EntityLevel level = (EntityLevel)element.ReadInt32();
            int refID = element.ReadInt32();

            // The node is looked up first among the nodes read so far, then in the graph. If it is
            // in neither, or is not a GeometryNode, no piece is made and the callers drop it.
            GeometryNode node = nodes_mightNotContainYourNode.Contains(nodeUID)
                ? nodes_mightNotContainYourNode[nodeUID] as GeometryNode
                : cad_project.GeomGraph.getNodeFromID(nodeUID) as GeometryNode;
            return node == null ? null : new EntityPiece(node, level, refID);
        }

        /// <summary>
        /// The stage of a stored UID; the sentinels keep their meaning and an unknown UID gives
        /// AFTER_LAST.
        /// </summary>
        private Stage ReadStage()
        {
            // The UID is resolved by the staged project, so this needs a project that implements
            // IStagedProject.
            return staged_project.GetStage(_shCurrentNodeObject.ReadString());
        }

        /// <summary>
        /// Reads a date written as its ticks, or the null marker for no date.
        /// </summary>
        private DateTime? ReadDateOrNull()
        {
            // When the null marker is next, the result is null. Otherwise an Int64 is read as
            // ticks; for example, 0 ticks gives DateTime.MinValue.
            if (_shCurrentNodeObject.ReadStringIfNext(NULL_UID))
                return null;
            return new DateTime(_shCurrentNodeObject.ReadInt64());
        }

        private Point3D ReadPoint3D()
        {
            double x = _shCurrentNodeObject.ReadDouble();
            double y = _shCurrentNodeObject.ReadDouble();
            double z = _shCurrentNodeObject.ReadDouble();
            return new Point3D(x, y, z);
        }

        private Vector3D ReadVector3D()
        {
            double x = _shCurrentNodeObject.ReadDouble();
            double y = _shCurrentNodeObject.ReadDouble();
            double z = _shCurrentNodeObject.ReadDouble();
            return new Vector3D(x, y, z);
        }

        private Transformation ReadTransformationMatrix()
        {
            if (_shCurrentNodeObject.ReadString() == NULL_UID)
                return null;

            // The null marker gives no transformation. Any other string is followed by 16 doubles,
            // stored row by row.
            double[,] matrix = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    matrix[i, j] = _shCurrentNodeObject.ReadDouble();
            return new Transformation(matrix);
        }

        private PropertyData FindProperty(string id)
        {
            // A null ID, the null marker and an ID not in the reader's property list all give
            // null.
            return id != null && id != NULL_UID && propertyData.Contains(id) ? propertyData[id] : null;
        }

        protected bool determine_sub_entity_construction(Entity input, SubEntityList sub)
        {
            // True for a face that comes with a sub-entity list, for a linear path and for a
            // point; a null entity gives false.
            return input != null && ((input is IFace && sub != null) || input is LinearPath || input is devDept.Eyeshot.Entities.Point);
        }

        /// <summary>
        /// Adds the message to the read log once.
        /// </summary>
        protected void addLogMessageIfNotAlreadyPresent(string message)
        {
            if (!_logMessages.Contains(message))
                _logMessages.Add(message);
        }

        /// <summary>
        /// Reads primitive parameters from their object, whose label names their kind; the null
        /// marker or an unknown kind gives null.
        /// </summary>
        protected PrimitiveParameters load_primitive_parameters(SerialHierarchicalObjectElement element)
        {
            // A null element gives null. Otherwise the element's label picks the parameter class.
            if (element == null)
                return null;

            PrimitiveParameters parameters = null;
            switch (element.Label)
            {
                case "BoxParameters":
                    parameters = new PrimitiveBoxParameters(); break;
                case "CylinderParameters":
                    parameters = new PrimitiveCylinderParameters(); break;
                case "ConeParameters":
                    parameters = new PrimitiveConeParameters(); break;
                case "SphereParameters":
                    parameters = new PrimitiveSphereParameters(); break;
                case "TorusParameters":
                    parameters = new PrimitiveTorusParameters(); break;
                case "SpringParameters":
                    parameters = new PrimitiveSpringParameters(); break;
                case "EllipsoidParameters":
                    parameters = new PrimitiveEllipsoidParameters(); break;
                case "PolylineParameters":
                    parameters = new PolylineParameters(); break;
            }

            // An unknown label leaves the parameters null, and none of the element's fields are
            // read.
            parameters?.fromSerialObject(element, _shDoc);
            return parameters;
        }

        #endregion

        #region Geometry Nodes

        /// <summary>
        /// The geometry nodes written with the common geometry data only.
        /// </summary>
        private CAD3DNode LoadCommonLayoutGeometryNode(string nodeType, out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList _, out double volume);
            // An RS2SplittedNode holds one more string after the common data. It is read and
            // dropped to keep the cursor aligned.
            if (nodeType == "RS2SplittedNode")
                _shCurrentNodeObject.ReadString();

            CAD3DGraph graph = cad_project.GeomGraph;
            GeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                switch (nodeType)
                {
                    case "DerivedGeometryNode":
                        node = new DerivedGeometryNode(UID, Name, origEntity, cleanEntity, label, null, graph, true, false);
                        break;
                    case "SplittedGeometryNode":
                        node = new SplittedGeometryNode(UID, Name, origEntity, cleanEntity, label, null, graph, false, volume);
                        break;
                    case "RS2SplittedNode":
                        node = new RS2SplittedNode(UID, Name, origEntity, cleanEntity, label, graph, false);
                        break;
                    case "MultipleComponentGeometryNode":
                        // A multiple-component node starts with an empty entity list, and its one
                        // label, if any, is wrapped in an array.
                        node = new MultipleComponentGeometryNode(UID, Name, new List<Entity>(), label == null ? null : new[] { label }, null, graph, true, false);
                        break;
                    case "DiscardedGeometryNode":
                        node = new DiscardedGeometryNode(UID, Name, origEntity, cleanEntity, null, graph);
                        break;
                    case "GeometryLessNode":
                        node = new GeometryLessNode(UID, Name, graph);
                        break;
                    case "WaterSurfaceGeometryNode":
                        node = new WaterSurfaceGeometryNode(UID, Name, origEntity, cleanEntity, label, null, graph, false);
                        break;
                    case "WaterSurfaceByLocationNode":
                        node = new WaterSurfaceByLocationNode(UID, Name, origEntity, cleanEntity, label, graph, false);
                        break;
                    case "ElevationMapNode":
                        node = new ElevationMapNode(UID, Name, origEntity, cleanEntity, graph, false);
                        break;
                    case "PersistentJointSurfaceGeometryNode":
                        node = new PersistentJointSurfaceGeometryNode(UID, Name, Role, origEntity, cleanEntity, graph);
                        break;
                }
                // The clean entity is still null at this point, because entities are loaded from
                // the database after linking.
                GeometryNode.SetEntityData(cleanEntity, node);
                ApplyCommonGeometryNodeData(node, Role, isExternalDivided, appliedProperties, isSelected);
                // NaN means no volume was stored, so the node keeps its own. Any other value is
                // set; for example, 12.5 calls UpdateVolume(12.5).
                if (!double.IsNaN(volume))
                    node.UpdateVolume(volume);
            });
            return node;
        }

        private CAD3DNode LoadBoundaryApplicationGeometryNode(out List<string> parents, out List<string> children, bool isLinerBC)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList _,
                out EntityLevel appliedOn, out List<int> subEntitiesIdx);

            GeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // Both classes get the same data; the liner boundary condition is built with a
                // different constructor.
                if (isLinerBC)
                    node = new LinerBCGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, false);
                else
                    node = new BoundaryApplicationGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, true, false);
                GeometryNode.SetEntityData(cleanEntity, node);
                ApplyCommonGeometryNodeData(node, Role, isExternalDivided, appliedProperties, isSelected);
            });
            return node;
        }

        private CAD3DNode LoadBoreholeSurfaceNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList _);
            // After the common data come two property IDs: first the material on the positive
            // side, then the material on the negative side. Each resolves to null when it is not
            // found.
            PropertyData materialPositive = FindProperty(_shCurrentNodeObject.ReadString());
            PropertyData materialNegative = FindProperty(_shCurrentNodeObject.ReadString());

            BoreholeSurfaceNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new BoreholeSurfaceNode(UID, Name, origEntity, cleanEntity, label, null, materialPositive, materialNegative, cad_project.GeomGraph, false);
                GeometryNode.SetEntityData(cleanEntity, node);
                ApplyCommonGeometryNodeData(node, Role, isExternalDivided, appliedProperties, isSelected);
            });
            return node;
        }

        private CAD3DNode LoadPrimitiveGeomNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList _);
            // The parameters are a nested object whose label names the primitive kind.
            PrimitiveParameters parameters = load_primitive_parameters(_shCurrentNodeObject.ReadObjectElement());

            PrimitiveGeomNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new PrimitiveGeomNode(UID, Name, origEntity, cleanEntity, label, cad_project.GeomGraph, true, false, parameters);
                GeometryNode.SetEntityData(cleanEntity, node);
                ApplyCommonGeometryNodeData(node, Role, isExternalDivided, appliedProperties, isSelected);
            });
            return node;
        }

        private CAD3DNode LoadAnnotationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList _);

            AnnotationParameters parameters = null;
            SerialHierarchicalObjectElement element = _shCurrentNodeObject.ReadObjectElement();
            if (element != null)
            {
                // The element's label is the annotation type's file label. It is mapped back to
                // the enum, and new parameters of that type then read the element.
                eAnnotationType type = (eAnnotationType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(eAnnotationType), element.Label);
                parameters = AnnotationParameters.CreateNewParameters(type);
                parameters.fromSerialObject(element, _shDoc);
            }

            AnnotationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new AnnotationNode(UID, Name, origEntity, cleanEntity, label, cad_project.GeomGraph, EntityLevel.NONE, parameters);
                GeometryNode.SetEntityData(cleanEntity, node);
                ApplyCommonGeometryNodeData(node, Role, isExternalDivided, appliedProperties, isSelected);
            });
            return node;
        }

        private CAD3DNode LoadTopographicNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList _);
            // The view options are read from a nested object labelled
            // TopoGraphicAnnotationViewOptions; without it, the node keeps its default view
            // options.
            SerialHierarchicalObjectElement element = _shCurrentNodeObject.ReadObjectElement("TopoGraphicAnnotationViewOptions");

            TopographicNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // The node is built from Guid.Parse(UID), so the UID must be a GUID string. Its
                // name is set afterwards.
                node = new TopographicNode(Guid.Parse(UID), cleanEntity, cad_project.GeomGraph);
                node.Name = Name;
                if (element != null)
                    node.ViewOptions.fromSerialObject(element, _shDoc);
                ApplyCommonGeometryNodeData(node, Role, isExternalDivided, appliedProperties, isSelected);
            });
            return node;
        }

        private CAD3DNode LoadDigitalTerrainModelNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList _);

            // The values come first, then the file title, map type, start and end dates and filter
            // range, then the locations.
            int valueCount = _shCurrentNodeObject.ReadInt32();
            double[] values = new double[valueCount];
            for (int i = 0; i < valueCount; i++)
                values[i] = _shCurrentNodeObject.ReadDouble();

            string fileTitle = _shCurrentNodeObject.ReadString();
            string mapType = _shCurrentNodeObject.ReadString();
            DateTime? startDate = ReadDateOrNull();
            DateTime? endDate = ReadDateOrNull();
            double filterMin = _shCurrentNodeObject.ReadDouble();
            double filterMax = _shCurrentNodeObject.ReadDouble();

            Point4D[] locations = null;
            // Locations follow only when the next string is not the null marker; otherwise the
            // node gets null locations.
            if (_shCurrentNodeObject.ReadString() != NULL_UID)
            {
                int count = _shCurrentNodeObject.ReadInt32();
                locations = new Point4D[count];
                for (int i = 0; i < count; i++)
                {
                    Point3D p = ReadPoint3D();
                    // Each location's W is the value at the same index. Locations beyond the value
                    // count get 0; for example, with 3 values and 5 locations, indices 3 and 4 get
                    // 0.
                    locations[i] = new Point4D(p.X, p.Y, p.Z, i < valueCount ? values[i] : 0);
                }
            }

            DigitalTerrainModelNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new DigitalTerrainModelNode(UID, Name, cad_project.GeomGraph, locations, filterMin, filterMax, fileTitle, mapType, startDate, endDate);
                ApplyCommonGeometryNodeData(node, Role, isExternalDivided, appliedProperties, isSelected);
            });
            return node;
        }

        private CAD3DNode LoadSeismicDataNode(out List<string> parents, out List<string> children)
        {
            // A seismic node has only the common node data, not the geometry data, so no property,
            // selection or label is read.
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

            SeismicData data = new SeismicData();
            data.FileTitle = _shCurrentNodeObject.ReadString();
            data.MapType = _shCurrentNodeObject.ReadString();
            data.ClustersShouldBeShown = _shCurrentNodeObject.ReadBoolean();
            data.DataValuesExist = _shCurrentNodeObject.ReadBoolean();
            data.clusteringMethodEnum = (ClusteringMethods)_shCurrentNodeObject.ReadInt32();
            data.DisplayPoints = _shCurrentNodeObject.ReadBoolean();
            data.ScaleFactor = _shCurrentNodeObject.ReadDouble();
            data.eps = _shCurrentNodeObject.ReadDouble();
            data.minPts = _shCurrentNodeObject.ReadDouble();
            data.minValue = _shCurrentNodeObject.ReadDouble();
            data.maxValue = _shCurrentNodeObject.ReadDouble();
            data.ContourPoints = _shCurrentNodeObject.ReadBoolean();
            data.ContourClusters = _shCurrentNodeObject.ReadBoolean();
            // The colour is read through the document rather than through the node object.
            data.CurrentColour = _shDoc.colourFromBinary();

            // Each unfiltered point is stored as three coordinates followed by its value, which
            // becomes W.
            int count = _shCurrentNodeObject.ReadInt32();
            data.UnfilteredLocationsAndValues = new List<Point4D>(count);
            for (int i = 0; i < count; i++)
            {
                Point3D p = ReadPoint3D();
                double w = _shCurrentNodeObject.ReadDouble();
                data.UnfilteredLocationsAndValues.Add(new Point4D(p.X, p.Y, p.Z, w));
            }
            data.StartDate = ReadDateOrNull();
            data.EndDate = ReadDateOrNull();

            SeismicDataNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new SeismicDataNode(UID, Name, cad_project.GeomGraph, data);
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadVisualizationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // The display entities are stored inline in the node object; null entities are
            // dropped.
            List<Entity> displayGeoms = new EyeshotBinReader(_shDoc, _shCurrentNodeObject).LoadElements().Where(e => e != null).ToList();

            VisualizationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new VisualizationNode(UID, Name, displayGeoms, null, cad_project.GeomGraph);
                node.Role = Role;
            });
            return node;
        }

        #endregion

        #region Operation Nodes

        /// <summary>
        /// The operation nodes written with the common node data only (the fid-mapped ones get
        /// their maps from the database after linking). Their inputs are their parents, linked
        /// later, so none is given here.
        /// </summary>
        private CAD3DNode LoadCommonLayoutOperationNode(string nodeType, out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // A lean external splitter's internal pieces are not read, and the log gets one
            // message however many such nodes there are.
            if (nodeType == "LeanExternalSplitterNode")
                addLogMessageIfNotAlreadyPresent("The internal pieces of an external splitter were not read.");

            CAD3DGraph graph = cad_project.GeomGraph;
            CAD3DNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                switch (nodeType)
                {
                    case "ImprintVertexNode":
                        node = new ImprintVertexNode(UID, Name, null, null, graph);
                        break;
                    case "ImprintEdgeNode":
                        node = new ImprintEdgeNode(UID, Name, null, null, graph);
                        break;
                    case "SplitterNode":
                        node = new SplitterNode(UID, Name, null, null, graph);
                        break;
                    case "DivideAllOperationNode":
                        node = new DivideAllOperationNode(UID, Name, null, null, graph);
                        break;
                    case "ExternalLessDivideAllOperationNode":
                        node = new ExternalLessDivideAllOperationNode(UID, Name, null, null, graph);
                        break;
                    case "ExternalGraphSimplificationOperationNode":
                        node = new ExternalGraphSimplificationOperationNode(UID, Name, graph, null, null, null);
                        break;
                    case "FastCollapseVolumesOperationNode":
                        node = new FastCollapseVolumesOperationNode(UID, Name, null, graph);
                        break;
                    case "ExternalExtensionNode":
                        node = new ExternalExtensionNode(UID, Name, null, graph);
                        break;
                    case "RemeshOperationNode":
                        node = new RemeshOperationNode(UID, Name, null, graph);
                        break;
                    case "UnionNode":
                        node = new UnionNode(UID, Name, null, graph);
                        break;
                    case "LeanExternalSplitterNode":
                        node = new LeanExternalSplitterNode(UID, Name, null, new IDNodeLightMap(graph), graph);
                        break;
                    case "DifferenceNode":
                        node = new DifferenceNode(UID, Name, null, null, false, graph);
                        break;
                    case "IntersectionNode":
                        node = new IntersectionNode(UID, Name, null, null, graph);
                        break;
                    case "ReverseCurveNode":
                        node = new ReverseCurveNode(UID, Name, new List<GeometryNode>(), graph);
                        break;
                    case "ExtractBoundingCurveNode":
                        node = new ExtractBoundingCurveNode(UID, Name, new List<GeometryNode>(), graph);
                        break;
                    case "MergeOperationNode":
                        node = new MergeOperationNode(UID, Name, null, graph);
                        break;
                    case "CreateVolumeOperationNode":
                        node = new CreateVolumeOperationNode(UID, Name, graph);
                        break;
                    case "DiscardedOperationNode":
                        node = new DiscardedOperationNode(UID, Name, null, graph);
                        break;
                    case "SectionGeomByPlaneNode":
                        node = new SectionGeomByPlaneNode(UID, Name, null, null, graph);
                        break;
                    case "CreatePlanarPolygonNode":
                        node = new CreatePlanarPolygonNode(UID, Name, null, -1, graph);
                        break;
                    case "PersistentJointSurfaceOperationNode":
                        node = new PersistentJointSurfaceOperationNode(UID, Name, null, null, Stage.BEFORE_FIRST, Stage.AFTER_LAST, graph);
                        break;
                }
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadSplitSurfaceOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // The split option is read as an enum value right after the common data.
            var option = _shCurrentNodeObject.ReadEnum<SplitSurfaceOperationNode.SplitOption>();

            SplitSurfaceOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new SplitSurfaceOperationNode(UID, Name, null, cad_project.GeomGraph, option);
                node.Role = Role;
            });
            return node;
        }

        /// <summary>
        /// Simplification and repair nodes: the common node data, their geometry settings and
        /// the list of entities to fix.
        /// </summary>
        private CAD3DNode LoadRepairOperationNode(string nodeType, out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

            // The settings keep their defaults when no settings object is stored.
            GeometrySettings settings = new GeometrySettings();
            SerialHierarchicalObjectElement settingsElement = _shCurrentNodeObject.ReadObjectElement();
            if (settingsElement != null)
                settings.fromSerialObject(settingsElement, _shDoc);

            List<EntityToFix> toFix = new List<EntityToFix>();
            // The entities to fix are a count followed by that many entries, each read from the
            // same nested object.
            SerialHierarchicalObjectElement toFixElement = _shCurrentNodeObject.ReadObjectElement();
            if (toFixElement != null)
            {
                int count = toFixElement.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    EntityToFix entity = new EntityToFix(null, null);
                    entity.fromSerialObject(toFixElement, _shDoc);
                    toFix.Add(entity);
                }
            }

            CAD3DNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                switch (nodeType)
                {
                    case "SimplifyTriangulationOperationNode":
                        node = new SimplifyTriangulationOperationNode(UID, Name, settings, toFix, false, cad_project.GeomGraph, null);
                        break;
                    case "GeometryRepairOperationNode":
                        node = new GeometryRepairOperationNode(UID, Name, settings, toFix, false, cad_project.GeomGraph, null);
                        break;
                    case "GeometryRemeshAndRepairAllOperationNode":
                        node = new GeometryRemeshAndRepairAllOperationNode(UID, Name, settings, toFix, false, cad_project.GeomGraph, null);
                        break;
                }
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadCollapseSmallVolumesOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

            // Partition settings are read only when a string other than the null marker is
            // followed by a Settings object; otherwise they stay null.
            CM2Util.VolumeSkin.PartitionSettings settings = null;
            if (_shCurrentNodeObject.ReadString() != NULL_UID)
            {
                SerialHierarchicalObjectElement settingsElement = _shCurrentNodeObject.ReadObjectElement("Settings");
                if (settingsElement != null)
                    settings = CM2SettingsFileIO.ReadPartitionSettings(settingsElement, _shDoc);
            }

            // Each collapsed volume is stored as its UID, its parents' UIDs and its target UID.
            // The null marker in any of these becomes null.
            List<Tuple<string, List<string>, string>> collapsedVolumes = new List<Tuple<string, List<string>, string>>();
            SerialHierarchicalObjectElement volumesElement = _shCurrentNodeObject.ReadObjectElement("CollapsedVolumes");
            if (volumesElement != null)
            {
                int count = volumesElement.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string volume = NullIfMarker(volumesElement.ReadString());
                    int parentCount = volumesElement.ReadInt32();
                    List<string> volumeParents = new List<string>(parentCount);
                    for (int j = 0; j < parentCount; j++)
                        volumeParents.Add(NullIfMarker(volumesElement.ReadString()));
                    string target = NullIfMarker(volumesElement.ReadString());
                    collapsedVolumes.Add(new Tuple<string, List<string>, string>(volume, volumeParents, target));
                }
            }
            // The operation's log comes last. The null marker gives a null log.
            string log = NullIfMarker(_shCurrentNodeObject.ReadString());

            CollapseSmallVolumesOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new CollapseSmallVolumesOperationNode(UID, Name, settings, new List<GeometryNode>(), cad_project.GeomGraph);
                node.loadFromFile(collapsedVolumes, log);
                node.Role = Role;
            });
            return node;
        }

        /// <summary>
        /// The null marker stands for an unset string.
        /// </summary>
        private static string NullIfMarker(string text)
        {
            return text == NULL_UID ? null : text;
        }

        private CAD3DNode LoadLoftNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // The loft has its degree and its top and bottom closing flags; its sections are its
            // parents, linked later.
            int degree = _shCurrentNodeObject.ReadInt32();
            bool closeTop = _shCurrentNodeObject.ReadBoolean();
            bool closeBottom = _shCurrentNodeObject.ReadBoolean();

            LoftNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new LoftNode(UID, Name, new List<ObservableIndexedGeometryNode>(), degree, closeTop, closeBottom, cad_project.GeomGraph);
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadExtrusionNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // The direction, offset, depth and closing flag are stored in this order.
            Vector3D direction = ReadVector3D();
            double offset = _shCurrentNodeObject.ReadDouble();
            double depth = _shCurrentNodeObject.ReadDouble();
            bool closeVolume = _shCurrentNodeObject.ReadBoolean();

            ExtrusionNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new ExtrusionNode(UID, Name, null, direction, offset, depth, closeVolume, cad_project.GeomGraph);
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadRevolveNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // The start angle, angle swept, axis, centre, slice count and tolerance are stored in
            // this order.
            double startAngle = _shCurrentNodeObject.ReadDouble();
            double deltaAngle = _shCurrentNodeObject.ReadDouble();
            Vector3D revolvingAxis = ReadVector3D();
            Point3D center = ReadPoint3D();
            int slices = _shCurrentNodeObject.ReadInt32();
            double tolerance = _shCurrentNodeObject.ReadDouble();

            RevolveNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new RevolveNode(UID, Name, null, cad_project.GeomGraph, startAngle, deltaAngle, revolvingAxis, center, slices, tolerance);
                node.Role = Role;
            });
            return node;
        }

        /// <summary>
        /// Copy and create-components nodes share the copy layout; a copy node adds the UID of
        /// its profile.
        /// </summary>
        private CAD3DNode LoadCopyLayoutNode(string nodeType, out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // Both copy types store two points, two vectors, two copy counts, two spacings and a
            // two-dimensional flag.
            Point3D firstPoint = ReadPoint3D();
            Point3D secondPoint = ReadPoint3D();
            Vector3D firstVector = ReadVector3D();
            Vector3D secondVector = ReadVector3D();
            int firstCopies = _shCurrentNodeObject.ReadInt32();
            int secondCopies = _shCurrentNodeObject.ReadInt32();
            double firstSpacing = _shCurrentNodeObject.ReadDouble();
            double secondSpacing = _shCurrentNodeObject.ReadDouble();
            bool twoD = _shCurrentNodeObject.ReadBoolean();
            // Only a CopyNode stores a profile UID after the shared fields.
            string profileUID = nodeType == "CopyNode" ? _shCurrentNodeObject.ReadString() : null;

            CAD3DNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                if (nodeType == "CopyNode")
                    node = new CopyNode(UID, Name, profileUID, cad_project.GeomGraph, firstPoint, secondPoint, firstVector, secondVector, firstCopies, secondCopies, firstSpacing, secondSpacing, twoD);
                else
                    node = new CreateComponentsOperationNode(UID, Name, null, cad_project.GeomGraph, firstPoint, secondPoint, firstVector, secondVector, firstCopies, secondCopies, firstSpacing, secondSpacing, twoD);
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadSweepNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            bool closeVolume = _shCurrentNodeObject.ReadBoolean();
            bool reversePath = _shCurrentNodeObject.ReadBoolean();
            double offsetX = _shCurrentNodeObject.ReadDouble();
            double offsetY = _shCurrentNodeObject.ReadDouble();
            Vector3D profileNormal = ReadVector3D();
            double rollAngle = _shCurrentNodeObject.ReadDouble();

            SweepNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new SweepNode(UID, Name, null, null, closeVolume, reversePath, new Point2D(offsetX, offsetY), profileNormal, rollAngle, cad_project.GeomGraph);
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadTransformationNode(string nodeType, out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // The transformation comes first and may be null. A sub-entity transformation then
            // stores its pieces.
            Transformation transformation = ReadTransformationMatrix();

            List<EntityPiece> pieces = null;
            if (nodeType == "SubEntityTransformationNode")
            {
                int count = _shCurrentNodeObject.ReadInt32();
                pieces = new List<EntityPiece>(count);
                for (int i = 0; i < count; i++)
                {
                    // Pieces whose node has not been read yet and is not in the graph are dropped.
                    EntityPiece piece = LoadEntityPiece(_shCurrentNodeObject, _shDoc);
                    if (piece != null)
                        pieces.Add(piece);
                }
            }

            CAD3DNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                if (nodeType == "SubEntityTransformationNode")
                    node = new SubEntityTransformationNode(UID, Name, null, pieces, transformation, cad_project.GeomGraph);
                else
                    node = new TransformationNode(UID, Name, null, transformation, cad_project.GeomGraph);
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadSegmentNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

            string pathName = _shCurrentNodeObject.ReadString();
            string pathNodeUID = _shCurrentNodeObject.ReadString();
            bool isUserDefined = _shCurrentNodeObject.ReadBoolean();
            bool isCustomVector = _shCurrentNodeObject.ReadBoolean();
            Vector3D customVector = ReadVector3D();
            // The path curve is the first entity stored inline. It is passed as an ICurve, which
            // gives null when the entity is not a curve.
            Entity curve = new EyeshotBinReader(_shDoc, _shCurrentNodeObject).LoadElements().FirstOrDefault();

            int count = _shCurrentNodeObject.ReadInt32();
            List<double> segmentLengths = new List<double>(count);
            for (int i = 0; i < count; i++)
                segmentLengths.Add(_shCurrentNodeObject.ReadDouble());
            bool directionFlipped = _shCurrentNodeObject.ReadBoolean();
            string parentVolumeUID = _shCurrentNodeObject.ReadString();

            // The path node and the parent volume are resolved only among the nodes read earlier.
            // The UID of a later or absent node gives null.
            GeometryNode pathNode = nodes_mightNotContainYourNode.Contains(pathNodeUID) ? nodes_mightNotContainYourNode[pathNodeUID] as GeometryNode : null;
            GeometryNode parentVolume = nodes_mightNotContainYourNode.Contains(parentVolumeUID) ? nodes_mightNotContainYourNode[parentVolumeUID] as GeometryNode : null;

            SegmentNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                SegmentPath path = new SegmentPath(pathName, curve as ICurve, pathNode, isUserDefined, isCustomVector, customVector);
                node = new SegmentNode(UID, Name, parentVolume, path, segmentLengths, directionFlipped, cad_project.GeomGraph);
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadSurfaceFromContoursOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            bool addEdge = _shCurrentNodeObject.ReadBoolean();
            double minFilterDistance = _shCurrentNodeObject.ReadDouble();
            double maxFilterDistance = _shCurrentNodeObject.ReadDouble();

            SurfaceFromContoursOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new SurfaceFromContoursOperationNode(UID, Name, null, null, addEdge, minFilterDistance, maxFilterDistance, null, null, cad_project.GeomGraph);
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadSurfaceFromPointsOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            bool interpolateOn = _shCurrentNodeObject.ReadBoolean();
            bool extrapolateOn = _shCurrentNodeObject.ReadBoolean();
            SurfaceInterpolationMethod interpMethod = _shCurrentNodeObject.ReadEnum<SurfaceInterpolationMethod>();
            SurfaceResolutionType resolutionType = _shCurrentNodeObject.ReadEnum<SurfaceResolutionType>();

            PointCloudSimplificationParameters simplification = new PointCloudSimplificationParameters();
            SerialHierarchicalObjectElement element = _shCurrentNodeObject.ReadObjectElement("PCSimplificationSettings");
            if (element != null)
                simplification.fromSerialObject(element, _shDoc);

            SurfaceFromPointsOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new SurfaceFromPointsOperationNode(UID, Name, null, null, null, interpolateOn, extrapolateOn, interpMethod, resolutionType, simplification, null, cad_project.GeomGraph);
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadSectionCutNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // The cutting plane is stored as the four coefficients of its equation, followed by
            // the UIDs of the geometry it cuts.
            double a = _shCurrentNodeObject.ReadDouble();
            double b = _shCurrentNodeObject.ReadDouble();
            double c = _shCurrentNodeObject.ReadDouble();
            double d = _shCurrentNodeObject.ReadDouble();
            int count = _shCurrentNodeObject.ReadInt32();
            List<string> cutGeometryNodeIDs = new List<string>(count);
            for (int i = 0; i < count; i++)
                cutGeometryNodeIDs.Add(_shCurrentNodeObject.ReadString());

            SectionCutNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new SectionCutNode(UID, Name, new GuidePlane(new Plane(a, b, c, d)), cutGeometryNodeIDs, null, cad_project.GeomGraph);
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadWaterSurfaceOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // The water property ID resolves to null when it is not found; the deletable-parent
            // flag follows it.
            PropertyData waterProperty = FindProperty(_shCurrentNodeObject.ReadString());
            bool isParentDeletable = _shCurrentNodeObject.ReadBoolean();

            WaterSurfaceOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new WaterSurfaceOperationNode(UID, Name, waterProperty, cad_project.GeomGraph, isParentDeletable);
                node.Role = Role;
            });
            return node;
        }

        #endregion

        #region Property Applicators

        /// <summary>
        /// The property applicator layout: the common node data, the entity pieces it is applied
        /// to, its property ID, its install and removal stages and, for boundary conditions and
        /// loads, the geometry it is applied on. Program readers make their own operation node from
        /// the node this gives.
        /// </summary>
        protected CAD3DNode LoadPropertyApplicatorNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

            // Pieces whose node can't be found are dropped, so the list may be shorter than the
            // count.
            int pieceCount = _shCurrentNodeObject.ReadInt32();
            List<EntityPiece> pieces = new List<EntityPiece>(pieceCount);
            for (int i = 0; i < pieceCount; i++)
            {
                EntityPiece piece = LoadEntityPiece(_shCurrentNodeObject, _shDoc);
                if (piece != null)
                    pieces.Add(piece);
            }

            PropertyData appliedProperty = FindProperty(_shCurrentNodeObject.ReadString());
            // The install and removal stages are read as UIDs and resolved by the staged project.
            Stage installStage = ReadStage();
            Stage removalStage = ReadStage();
            BoundaryApplicationDuration duration = new BoundaryApplicationDuration(installStage, removalStage);

            List<Tuple<Entity, EntityLevel, List<int>>> appliedGeometry = null;
            // Applied geometry is stored only after the HasAppliedGeometry marker. Each entry
            // holds an inline entity, its level and its indices.
            if (_shCurrentNodeObject.ReadString() == "HasAppliedGeometry")
            {
                int count = _shCurrentNodeObject.ReadInt32();
                appliedGeometry = new List<Tuple<Entity, EntityLevel, List<int>>>(count);
                for (int i = 0; i < count; i++)
                {
                    Entity entity = new EyeshotBinReader(_shDoc, _shCurrentNodeObject).LoadElements().FirstOrDefault();
                    EntityLevel level = (EntityLevel)_shCurrentNodeObject.ReadInt32();
                    int indexCount = _shCurrentNodeObject.ReadInt32();
                    List<int> indices = new List<int>(indexCount);
                    for (int j = 0; j < indexCount; j++)
                        indices.Add(_shCurrentNodeObject.ReadInt32());
                    appliedGeometry.Add(new Tuple<Entity, EntityLevel, List<int>>(entity, level, indices));
                }
            }

            PropertyApplicatorNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                // Without applied geometry the node is built from the pieces alone; otherwise the
                // geometry-taking constructor is used.
                if (appliedGeometry == null)
                    node = new PropertyApplicatorNode(UID, Name, new List<GeometryNode>(), pieces, appliedProperty, duration, cad_project.GeomGraph);
                else
                    node = new PropertyApplicatorNode(UID, Name, new List<GeometryNode>(), pieces, appliedGeometry, appliedProperty, duration, cad_project.GeomGraph);
                node.Role = Role;
            });
            return node;
        }

        private CAD3DNode LoadLinerBCOperationNode(out List<string> parents, out List<string> children)
        {
            // A liner boundary condition uses the property applicator layout. The applicator read
            // there only carries the fields into the new node.
            PropertyApplicatorNode applicator = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            LinerBCOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new LinerBCOperationNode(applicator.UID, applicator.Name, new List<GeometryNode>(), applicator.SubEntityPieces, applicator.AppliedProperty, applicator.Duration, cad_project.GeomGraph);
                node.Role = applicator.Role;
            });
            return node;
        }

        /// <summary>
        /// A load operation: the property applicator layout followed by its application
        /// parameters, which files before load version 1.001 do not have.
        /// </summary>
        protected CAD3DNode LoadLoadOperationNode(ref List<string> parents, ref List<string> children)
        {
            // The load version is read from the document's metadata before the node fields. It
            // decides whether application parameters follow.
            double version = _shDoc.getVersionMetadata("RFC_LOAD_VERSION_LABEL");
            PropertyApplicatorNode applicator = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;

            LoadOperationNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new LoadOperationNode(applicator.UID, applicator.Name, new List<GeometryNode>(), applicator.SubEntityPieces, applicator.AppliedProperty, applicator.Duration, cad_project.GeomGraph);
                node.Role = applicator.Role;
            });

            // When the node has no parameters, Surface-mode defaults are made. Files below 1.001
            // keep them; for example, version 1.0 leaves Surface, while 1.001 reads the stored
            // parameters over it.
            if (node.bc_application_parameters == null)
            {
                node.bc_application_parameters = new BCApplicationWizardParameters();
                node.bc_application_parameters.mode = BCGeometryApplicationMode.Surface;
            }
            if (version >= 1.001)
                node.bc_application_parameters.Read(_shCurrentNodeObject);
            return node;
        }

        /// <summary>
        /// A load geometry: the boundary application layout.
        /// </summary>
        protected CAD3DNode LoadLoadGeometryNode(ref List<string> parents, ref List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList _,
                out EntityLevel appliedOn, out List<int> subEntitiesIdx);

            LoadGeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new LoadGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, node);
                ApplyCommonGeometryNodeData(node, Role, isExternalDivided, appliedProperties, isSelected);
            });
            return node;
        }

        /// <summary>
        /// Imported bolts: the common geometry data, each bolt's start and end, the bolt property
        /// ID, the install and removal stages and whether the bolts are removed in excavations. A
        /// node written without its bolts or property has an empty object and gives no node.
        /// </summary>
        protected CAD3DNode LoadImportedBoltGeometryNode(ref List<string> parents, ref List<string> children, System.ComponentModel.ICollectionView boltPropsLibrary)
        {
            // An empty object holds no bolts or property, so no node is made and nothing is read.
            if (_shCurrentNodeObject.getIsEndOfObject())
                return null;

            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList _);

            int count = _shCurrentNodeObject.ReadInt32();
            List<ImportedBoltGeometryData> bolts = new List<ImportedBoltGeometryData>(count);
            for (int i = 0; i < count; i++)
            {
                Point3D start = ReadPoint3D();
                Point3D end = ReadPoint3D();
                bolts.Add(new ImportedBoltGeometryData(start, end));
            }
            // Then come the bolt property ID, the install and removal stages, and the flag for
            // removal in excavations.
            string boltDataID = _shCurrentNodeObject.ReadString();
            Stage installStage = ReadStage();
            Stage removalStage = ReadStage();
            bool autoRemoveInExcavated = _shCurrentNodeObject.ReadBoolean();

            // The bolt property is looked up by ID in the given library. If it is not there, the
            // node is not made and the log gets one message.
            BoltData boltData = boltPropsLibrary?.Cast<object>().OfType<BoltData>().FirstOrDefault(b => b.ID == boltDataID);
            if (boltData == null)
            {
                addLogMessageIfNotAlreadyPresent("Imported bolts whose bolt property is missing were not read.");
                return null;
            }

            ImportedBoltGeometryNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                ImportedBoltProperty property = new ImportedBoltProperty(staged_project.Stages, boltPropsLibrary, boltData, installStage, removalStage);
                node = new ImportedBoltGeometryNode(UID, Name, cleanEntity, cad_project.GeomGraph, bolts, property);
                node.BoltAppProps.AutoRemoveInExcavated = autoRemoveInExcavated;
                CAD3DGraph.SetIsExternalDivided(node, isExternalDivided);
                node.IsSelected = isSelected;
            });
            return node;
        }

        #endregion

        #region Sections

        /// <summary>
        /// A section node: the common node data and the ID of its section data.
        /// </summary>
        protected CAD3DNode LoadSectionNode(ref List<string> parents, ref List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // The section data must be SingleSectionData; any other or unknown ID passes null to
            // the node.
            SingleSectionData sectionData = FindProperty(_shCurrentNodeObject.ReadString()) as SingleSectionData;

            CAD3DNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = InstantiateSectionNode(UID, Name, sectionData);
                node.Role = Role;
            });
            return node;
        }

        /// <summary>
        /// Program readers override this to build their own section node type from the same data.
        /// </summary>
        protected virtual CAD3DNode InstantiateSectionNode(string UID, string name, SingleSectionData singleSectionData)
        {
            return new SectionNode(UID, name, singleSectionData, cad_project.GeomGraph);
        }

        /// <summary>
        /// A multi-section operation: the common node data and the IDs of its sections' data.
        /// </summary>
        protected CAD3DNode LoadMultiSectionOperationNode(ref List<string> parents, ref List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            int count = _shCurrentNodeObject.ReadInt32();
            List<SingleSectionData> sections = new List<SingleSectionData>(count);
            for (int i = 0; i < count; i++)
            {
                // IDs that don't resolve to SingleSectionData are skipped, so the list may be
                // shorter than the count.
                if (FindProperty(_shCurrentNodeObject.ReadString()) is SingleSectionData section)
                    sections.Add(section);
            }

            CAD3DNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = InstantiateMultiSectionOperationNode(UID, Name, sections);
                node.Role = Role;
            });
            return node;
        }

        protected virtual CAD3DNode InstantiateMultiSectionOperationNode(string UID, string name, IList<SingleSectionData> lstChildren)
        {
            return new MultiSectionOperationNode(UID, name, null, lstChildren, cad_project.GeomGraph);
        }

        private CAD3DNode LoadMultiSectionNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            MultiSectionData sectionData = FindProperty(_shCurrentNodeObject.ReadString()) as MultiSectionData;

            MultiSectionNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new MultiSectionNode(UID, Name, sectionData, cad_project.GeomGraph);
                node.Role = Role;
            });
            return node;
        }

        /// <summary>
        /// A section plane: the common node data, its display name, colour (R, G, B), position and
        /// strike.
        /// </summary>
        protected virtual CAD3DNode LoadSectionPlaneNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            string displayName = _shCurrentNodeObject.ReadString();
            // The colour is three bytes, red, green and blue; FromArgb with three values gives an
            // opaque colour.
            byte r = _shCurrentNodeObject.ReadByte();
            byte g = _shCurrentNodeObject.ReadByte();
            byte b = _shCurrentNodeObject.ReadByte();
            double x = _shCurrentNodeObject.ReadDouble();
            double y = _shCurrentNodeObject.ReadDouble();
            double strike = _shCurrentNodeObject.ReadDouble();

            SectionPlaneNodeData data = new SectionPlaneNodeData
            {
                display_name = displayName,
                color = System.Drawing.Color.FromArgb(r, g, b),
                x = x,
                y = y,
                strike_degrees = strike
            };

            SectionPlaneNode node = null;
            project.LongActionHandler.ExecOnGUI(() =>
            {
                node = new SectionPlaneNode(UID, displayName, cad_project.GeomGraph, data);
                node.Role = Role;
            });
            return node;
        }

        #endregion
    }
}
