/*
 * Restores the jointed block model graph from a stream. ReadNode first lets the base reader handle
 * a node type label; otherwise it sends the label to one loader per program node type. Each loader
 * reads the current node object field by field, in exactly the order GarveNixNodeWriter wrote it,
 * so any change to a writer method must be mirrored in its loader. Every loader builds its node
 * inside project.LongActionHandler.ExecOnGUI and returns parent and child lists through its out or
 * ref parameters. Stored property references are IDs resolved against propertyData, and stage keys
 * are resolved through stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock_Model;
using JointBlock_Model.Model;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// Reads the model graph GarveNixNodeWriter wrote: the framework's nodes through the base
    /// reader, then the program's own, each in the order its writer wrote it. The entities come
    /// from the geometry database after the nodes are linked. Unknown node types are skipped.
    /// </summary>
    public class GarveNixNodeReader : NodeReader
    {
        /// <summary>
        /// Null when the project passed to the constructor is not a GarveNixProject, so callers
        /// must tolerate a missing project-specific library.
        /// </summary>
        public GarveNixProject GarveNixProj => project as GarveNixProject;

        public GarveNixNodeReader(Project project_) : base(project_)
        {
        }

        protected override void ReadHeader(System.IO.Stream stream, string rootLabel, out string log)
        {
            // A null root label falls back to the label GarveNixNodeWriter.WriteHeader passes to
            // WriteHeaderWithRootLabel, so a caller need not know it to read a file this program
            // wrote.
            base.ReadHeader(stream, rootLabel ?? GarveNixNodeWriter.GARVENIX_MODEL_GRAPH_FILE_ROOT_LABEL, out log);
        }

        protected override bool ReadNode(string nodeType, out CAD3DNode newn, out bool skipNode, out List<string> parents, out List<string> children, GeometryNodesReadArgs readArgs)
        {
            // The base reader gets the first chance at every label, so framework node types never
            // reach the switch below; a node it builds still has its applied properties archived
            // before returning.
            if (base.ReadNode(nodeType, out newn, out skipNode, out parents, out children, readArgs))
            {
                (newn as GeometryNode)?.AppliedProperties.Arxive();
                return true;
            }

            // The base call has already assigned skipNode, newn, parents and children as out
            // values; skipNode is reset here so that only the default case below marks a node as
            // skipped.
            skipNode = false;
            switch (nodeType)
            {
                // Each case label must equal the node type label stored in the file for that node
                // kind, or the node falls to the default case and is skipped.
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
                case MeasuredJointsNode.NodeFileLabel:
                    newn = LoadMeasuredJointsNode(out parents, out children);
                    break;
                case SyntheticJointsNode.NodeFileLabel:
                    newn = LoadSyntheticJointsNode(out parents, out children);
                    break;
                case JointTraceNode.NodeFileLabel:
                    newn = LoadJointTraceNode(out parents, out children);
                    break;
                case JointTraceOperationNode.NodeFileLabel:
                    newn = LoadJointTraceOperationNode(out parents, out children);
                    break;
                // Labels written as string literals still have to match the stored type label
                // character for character; a renamed class does not change them.
                case "JointBlockBoltOperationNode":
                    newn = LoadBoltOperationNode(out parents, out children);
                    break;
                case "BoltGeometryNode":
                    newn = LoadBoltGeometryNode(out parents, out children);
                    break;
                case "ShotcreteOperationNode":
                    newn = LoadShotcreteOperationNode(out parents, out children);
                    break;
                case "ShotcreteGeometryNode":
                    newn = LoadShotcreteGeometryNode(out parents, out children);
                    break;
                case "SupportPressureOperationNode":
                    newn = LoadSupportPressureOperationNode(out parents, out children);
                    break;
                // This loader and the imported-bolt one take parents and children by ref, which
                // compiles only because the earlier base.ReadNode call definitely assigned both as
                // out values.
                case LoadGeometryNode.NodeFileLabel:
                    newn = LoadLoadGeometryNode(ref parents, ref children);
                    break;
                case "ImportedBoltGeometryNode":
                    // When GarveNixProj is null, the loader receives a null bolt properties
                    // library instead of failing here.
                    newn = LoadImportedBoltGeometryNode(ref parents, ref children, GarveNixProj?.BoltPropertiesLibrary);
                    break;
                case PWPPointSetNode.NodeFileLabel:
                    newn = LoadPWPPointSetNode(out parents, out children);
                    break;
                case "BoreholeNode":
                    newn = LoadBoreholeNode(out parents, out children);
                    break;
                case "BoreholeApplicationNode":
                    newn = LoadBoreholeApplicationNode(out parents, out children);
                    break;
                case SlopeLimitOperationNode.FILE_LABEL:
                    newn = LoadSlopeLimitOperationNode(out parents, out children);
                    break;
                // Five slope limit labels share one loader, which is given the label itself and
                // picks the concrete node class from it.
                case SlopeLimitGeometryNode.FILE_LABEL:
                case SlopeLimitAreaNode.FILE_LABEL:
                case SlopeLimitEntityNode.FILE_LABEL:
                case SlopeLimitNonProjectionSurfaceNode.FILE_LABEL:
                case SlopeLimitZLimitSurfaceNode.FILE_LABEL:
                    newn = LoadSlopeLimitGeometryNode(nodeType, out parents, out children);
                    break;
                // For an unknown label, newn keeps whatever the base call assigned, and skipNode
                // tells the caller to drop the node.
                default:
                    skipNode = true;
                    break;
            }

            (newn as GeometryNode)?.AppliedProperties.Arxive();
            // True is returned even for a skipped label, so the caller must check skipNode rather
            // than the return value to know whether a node was produced.
            return true;
        }

        /// <summary>
        /// Each pair holds a stage key and a property ID. Pairs whose stage is not in stages are
        /// ignored. For a known stage, the NULL_UID marker applies a null property, and any other
        /// ID is looked up directly in propertyData without a Contains check.
        /// </summary>
        void ApplyProperties(GeometryNode n, List<Tuple<string, string>> appliedProperties)
        {
            foreach (var entry in appliedProperties)
            {
                if (stages.Contains(entry.Item1))
                    n.ApplyProperty(stages[entry.Item1], entry.Item2 == NULL_UID ? null : propertyData[entry.Item2]);
            }
        }

        /// <summary>
        /// The property of a stored ID; the null marker or an ID not in the library gives null.
        /// </summary>
        PropertyData FindProperty(string id)
        {
            // For example, "abc" present in propertyData returns its entry; null, NULL_UID or an
            // ID absent from the table returns null, and callers then cast the result with as.
            return id != null && id != NULL_UID && propertyData.Contains(id) ? propertyData[id] : null;
        }

        /// <summary>
        /// Bolts read from the file follow their operation's locations again, as new ones do.
        /// </summary>
        protected override void PostProcessToolData(ICAD3DProject project)
        {
            // The base post-processing runs first; afterwards every BoltGeometryNode in the graph,
            // whichever loader built it, gets a location listener.
            base.PostProcessToolData(project);
            foreach (BoltGeometryNode bolt in project.GeomGraph.Nodes.OfType<BoltGeometryNode>())
                bolt.AddLocationListener();
        }

        /// <summary>
        /// Reads a labelled sub-object holding a count followed by that many key and value strings,
        /// which is the layout WriteMap produces.
        /// </summary>
        Dictionary<string, string> ReadMap(string label)
        {
            var map = new Dictionary<string, string>();
            SerialHierarchicalObjectElement shMap = _shCurrentNodeObject.ReadObjectElement(label);
            // A missing element gives an empty map rather than an error, so a node stored without
            // one of its maps still loads.
            if (shMap == null)
                return map;
            int count = shMap.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = shMap.ReadString();
                // If a key repeats, the later value overwrites the earlier one, so the map can
                // hold fewer entries than count.
                map[key] = shMap.ReadString();
            }
            return map;
        }

        /// <summary>
        /// The blocks are not in the graph file: they come back with the results files.
        /// </summary>
        CAD3DNode LoadResultsNode(out List<string> parents, out List<string> children)
        {
            // Entities, label, sub-entities and applied properties are read only to advance past
            // the common geometry data; the results node is built without them.
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label,
                out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            // The three maps are read in the same order CreateResultsNode writes them: measured,
            // synthetic, then added surface.
            var measured = ReadMap(ResultsNode.ENGINE_ID_MEASURED_DATA_FILE_LABEL);
            var synthetic = ReadMap(ResultsNode.ENGINE_ID_SYNTHETIC_DATA_FILE_LABEL);
            var addedSurface = ReadMap(ResultsNode.ENGINE_ID_ADDED_SURFACE_DATA_FILE_LABEL);

            ResultsNode n = null;
            // The node is created inside the GUI action and captured in n; the method returns
            // whatever that action assigned.
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Passing false as the last argument here matches the other geometry loaders that
                // pass false and differs from the slope limit and bolt loaders that pass true.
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
                // Unlike most loaders here, the stored role is not assigned to this node.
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
                // Only the clean entity is kept, and only when it is a Mesh; any other entity type
                // reaches the constructor as null.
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
            // The single string after the common data is the ID written by WritePropertyID.
            // NULL_UID, an unknown ID, or a property that is not JointData all give a null joint
            // property.
            JointData jointProperty = FindProperty(_shCurrentNodeObject.ReadString()) as JointData;

            JointSurfaceOperationNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new JointSurfaceOperationNode(UID, Name, null, jointProperty, cad_project.GeomGraph);
                n.Role = Role;
            }));
            return n;
        }

        CAD3DNode LoadMeasuredJointsNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label,
                out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);
            // The measured joint data ID follows the common geometry data, as in
            // CreateMeasuredJointsNode; a property of another type becomes null through the cast.
            MeasuredJointData data = FindProperty(_shCurrentNodeObject.ReadString()) as MeasuredJointData;

            MeasuredJointsNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new MeasuredJointsNode(UID, Name, null, data, cad_project.GeomGraph);
                n.Role = Role;
                ApplyProperties(n, appliedProperties);
                n.IsSelected = isSelected;
            }));
            return n;
        }

        CAD3DNode LoadSyntheticJointsNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label,
                out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);
            SyntheticJointData data = FindProperty(_shCurrentNodeObject.ReadString()) as SyntheticJointData;

            SyntheticJointParameters parameters = null;
            // The writer stores either NULL_UID, meaning no parameters, or a different tag string
            // followed by the points. Any value other than NULL_UID is therefore taken as a point
            // block.
            if (_shCurrentNodeObject.ReadString() != NULL_UID)
            {
                // For example, a count of 2 is followed by six doubles, X, Y and Z for each point,
                // giving two Point3D values.
                int count = _shCurrentNodeObject.ReadInt32();
                var points = new List<Point3D>(count);
                for (int i = 0; i < count; i++)
                {
                    double x = _shCurrentNodeObject.ReadDouble();
                    double y = _shCurrentNodeObject.ReadDouble();
                    double z = _shCurrentNodeObject.ReadDouble();
                    points.Add(new Point3D(x, y, z));
                }
                parameters = new SyntheticJointParameters(points);
            }

            SyntheticJointsNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new SyntheticJointsNode(UID, Name, null, data, parameters, cad_project.GeomGraph);
                n.Role = Role;
                ApplyProperties(n, appliedProperties);
                n.IsSelected = isSelected;
            }));
            return n;
        }

        CAD3DNode LoadJointTraceNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label,
                out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            JointTraceNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The trace node starts with an empty entity list; its entities are not taken from
                // the common geometry data read above.
                n = new JointTraceNode(UID, Name, new List<Entity>(), cad_project.GeomGraph);
                n.Role = Role;
                ApplyProperties(n, appliedProperties);
                n.IsSelected = isSelected;
            }));
            return n;
        }

        CAD3DNode LoadJointTraceOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // The traces are read as Eyeshot elements from the current node object. Only
            // LinearPath entities are kept, so any other entity type stored there is dropped
            // without notice.
            List<LinearPath> traces = new EyeshotBinReader(_shDoc, _shCurrentNodeObject).LoadElements().OfType<LinearPath>().ToList();

            JointTraceOperationNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new JointTraceOperationNode(UID, Name, traces, cad_project.GeomGraph);
                n.Role = Role;
            }));
            return n;
        }

        /// <summary>
        /// The bolt properties, the common applicator data, the application parameters, then the
        /// bolt locations and the piece index of each.
        /// </summary>
        CAD3DNode LoadBoltOperationNode(out List<string> parents, out List<string> children)
        {
            // The bolt application properties come first in the stream, before the common
            // applicator data, because CreateBoltOperationNode writes them before
            // CreatePropertyApplicatorNode; reading them later would misalign every following
            // field.
            BoltApplicationProperties boltAppProps = new BoltApplicationProperties();
            boltAppProps.fromSerialObject(_shCurrentNodeObject, _shDoc);
            // The applicator node is only a carrier: its UID, name, role, pieces, property and
            // duration are copied into the bolt operation node built below.
            PropertyApplicatorNode applicator = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;
            BCApplicationWizardParameters parameters = new BCApplicationWizardParameters();
            parameters.Read(_shCurrentNodeObject);

            // Locations are a count followed by X, Y and Z doubles for each; for example, three
            // locations take one Int32 and nine doubles.
            int count = _shCurrentNodeObject.ReadInt32();
            var locations = new List<Point3D>(count);
            for (int i = 0; i < count; i++)
            {
                double x = _shCurrentNodeObject.ReadDouble();
                double y = _shCurrentNodeObject.ReadDouble();
                double z = _shCurrentNodeObject.ReadDouble();
                locations.Add(new Point3D(x, y, z));
            }
            // The location-to-piece table is a count followed by that many pairs of Int32 values.
            // A repeated location index keeps the last piece index read.
            count = _shCurrentNodeObject.ReadInt32();
            var locationToPiece = new Dictionary<int, int>(count);
            for (int i = 0; i < count; i++)
            {
                int location = _shCurrentNodeObject.ReadInt32();
                locationToPiece[location] = _shCurrentNodeObject.ReadInt32();
            }

            JointBlockBoltOperationNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The operation node starts with an empty geometry list and the locations and
                // piece table read above; its target geometry is not restored here.
                n = new JointBlockBoltOperationNode(applicator.UID, applicator.Name, new List<GeometryNode>(), applicator.SubEntityPieces, locations, locationToPiece,
                    applicator.AppliedProperty, boltAppProps, applicator.Duration, cad_project.GeomGraph, null, null, parameters);
                n.Role = applicator.Role;
            }));
            return n;
        }

        /// <summary>
        /// The boundary geometry data, the bolts' start and end points and each bolt's piece index.
        /// </summary>
        CAD3DNode LoadBoltGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub,
                out EntityLevel appliedOn, out List<int> subEntitiesIdx);

            // Each point list is prefixed with a count read from the node object, but the points
            // themselves are read through _shDoc.pointFromBinary, matching the writer's
            // pointToBinary calls.
            int count = _shCurrentNodeObject.ReadInt32();
            var startLocations = new List<Point3D>(count);
            for (int i = 0; i < count; i++)
                startLocations.Add(_shDoc.pointFromBinary());
            count = _shCurrentNodeObject.ReadInt32();
            var endLocations = new List<Point3D>(count);
            for (int i = 0; i < count; i++)
                endLocations.Add(_shDoc.pointFromBinary());
            // boltToPiece is positional: entry i is the piece index for bolt i, in the order the
            // writer iterated BoltIndexToPieceIndex.
            count = _shCurrentNodeObject.ReadInt32();
            var boltToPiece = new List<int>(count);
            for (int i = 0; i < count; i++)
                boltToPiece.Add(_shCurrentNodeObject.ReadInt32());

            BoltGeometryNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Start and end lists are passed as read, with no check that their counts agree
                // with each other or with boltToPiece.
                n = new BoltGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, null, startLocations, endLocations, boltToPiece, true);
                n.Role = Role;
                ApplyProperties(n, appliedProperties);
                n.IsSelected = isSelected;
            }));
            return n;
        }

        CAD3DNode LoadShotcreteOperationNode(out List<string> parents, out List<string> children)
        {
            // The stream holds the common applicator data followed by the application parameters.
            // The version metadata the writer adds goes to the document, so nothing extra is read
            // from the node object first.
            PropertyApplicatorNode applicator = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;
            BCApplicationWizardParameters parameters = new BCApplicationWizardParameters();
            // The parameters are always present in the stream, because the writer substitutes
            // default Surface-mode parameters when a node has none.
            parameters.Read(_shCurrentNodeObject);

            ShotcreteOperationNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new ShotcreteOperationNode(applicator.UID, applicator.Name, new List<GeometryNode>(), applicator.SubEntityPieces, applicator.AppliedProperty, applicator.Duration,
                    cad_project.GeomGraph, null, null, parameters);
                n.Role = applicator.Role;
            }));
            return n;
        }

        CAD3DNode LoadShotcreteGeometryNode(out List<string> parents, out List<string> children)
        {
            LoadCommonBoundaryApplicationGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label, out bool isExternalDivided,
                out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub,
                out EntityLevel appliedOn, out List<int> subEntitiesIdx);

            ShotcreteGeometryNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new ShotcreteGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx, label, cad_project.GeomGraph, false);
                n.Role = Role;
                ApplyProperties(n, appliedProperties);
                n.IsSelected = isSelected;
            }));
            return n;
        }

        /// <summary>
        /// A support pressure is read as the load it was written as.
        /// </summary>
        CAD3DNode LoadSupportPressureOperationNode(out List<string> parents, out List<string> children)
        {
            // The fields read here, applicator data then parameters, have to line up with what
            // CreateLoadOperationNode writes for the node.
            PropertyApplicatorNode applicator = LoadPropertyApplicatorNode(out parents, out children) as PropertyApplicatorNode;
            BCApplicationWizardParameters parameters = new BCApplicationWizardParameters();
            parameters.Read(_shCurrentNodeObject);

            SupportPressureOperationNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The node is rebuilt with an empty geometry list, as the other operation loaders
                // do, and takes its identity from the carrier applicator node.
                n = new SupportPressureOperationNode(applicator.UID, applicator.Name, new List<GeometryNode>(), applicator.SubEntityPieces, applicator.AppliedProperty, applicator.Duration,
                    cad_project.GeomGraph, null, null, parameters);
                n.Role = applicator.Role;
            }));
            return n;
        }

        CAD3DNode LoadPWPPointSetNode(out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label,
                out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            PWPPointSetNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // Applied properties and the selection flag are restored, but the label and
                // external-division flag read above are not used.
                n = new PWPPointSetNode(UID, Name, origEntity, cleanEntity, cad_project.GeomGraph);
                n.Role = Role;
                ApplyProperties(n, appliedProperties);
                n.IsSelected = isSelected;
            }));
            return n;
        }

        /// <summary>
        /// The common data, whether it is externally divided and selected, and the ID of its
        /// borehole property; a borehole is read unselected.
        /// </summary>
        CAD3DNode LoadBoreholeNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            bool isExternalDivided = _shCurrentNodeObject.ReadBoolean();
            // The second boolean, the stored selection state, is read only to keep the stream
            // aligned; its value is discarded.
            _shCurrentNodeObject.ReadBoolean();
            BoreholeData data = FindProperty(_shCurrentNodeObject.ReadString()) as BoreholeData;
            // When the borehole property ID cannot be resolved to BoreholeData, the loader returns
            // null after reading its fields, and ReadNode still reports true with skipNode false.
            if (data == null)
                return null;

            BoreholeNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The node is constructed without the stored name and is attached to the graph's
                // borehole container.
                n = new BoreholeNode(UID, data, cad_project.GeomGraph.borehole_container, true);
                CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                // The borehole property goes to every stage at once instead of through a per-stage
                // applied list, which this node's stream does not hold.
                n.ApplyPropertyForAllStages(data);
                n.IsSelected = false;
            }));
            return n;
        }

        CAD3DNode LoadSlopeLimitOperationNode(out List<string> parents, out List<string> children)
        {
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);
            // A property of another type is cast to null here, so the operation is then built with
            // no slope limit property.
            PropertyData slopeLimitProperty = FindProperty(_shCurrentNodeObject.ReadString()) as SlopeLimitData;
            // The deletable flag follows the property ID, matching the order in
            // CreateSlopeLimitOperationNode.
            bool isParentDeletable = _shCurrentNodeObject.ReadBoolean();

            SlopeLimitOperationNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new SlopeLimitOperationNode(UID, Name, slopeLimitProperty, cad_project.GeomGraph, isParentDeletable);
                n.Role = Role;
            }));
            return n;
        }

        /// <summary>
        /// The slope limit geometry nodes are written with the common geometry data only; the
        /// label gives the kind.
        /// </summary>
        CAD3DNode LoadSlopeLimitGeometryNode(string nodeType, out List<string> parents, out List<string> children)
        {
            LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
                out Entity origEntity, out Entity cleanEntity, out LabelModel label,
                out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out SubEntityList sub);

            SlopeLimitGeometryNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                // The graph is fetched inside the GUI action, so every branch below uses the same
                // instance.
                CAD3DGraph graph = cad_project.GeomGraph;
                switch (nodeType)
                {
                    // The four specialised kinds take a null label and a trailing null argument;
                    // only the general case below passes the stored label.
                    case SlopeLimitAreaNode.FILE_LABEL:
                        n = new SlopeLimitAreaNode(UID, Name, origEntity, cleanEntity, null, graph, true, null);
                        break;
                    case SlopeLimitEntityNode.FILE_LABEL:
                        n = new SlopeLimitEntityNode(UID, Name, origEntity, cleanEntity, null, graph, true, null);
                        break;
                    case SlopeLimitNonProjectionSurfaceNode.FILE_LABEL:
                        n = new SlopeLimitNonProjectionSurfaceNode(UID, Name, origEntity, cleanEntity, null, graph, true, null);
                        break;
                    case SlopeLimitZLimitSurfaceNode.FILE_LABEL:
                        n = new SlopeLimitZLimitSurfaceNode(UID, Name, origEntity, cleanEntity, null, graph, true, null);
                        break;
                    // The plain slope limit geometry label reaches this branch, since ReadNode
                    // only sends the five slope limit labels here.
                    default:
                        n = new SlopeLimitGeometryNode(UID, Name, origEntity, cleanEntity, label, null, graph, true);
                        break;
                }
                // External division is set after construction, through the graph's static helper,
                // for every kind built above.
                CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                ApplyProperties(n, appliedProperties);
                n.IsSelected = isSelected;
            }));
            return n;
        }

        CAD3DNode LoadBoreholeApplicationNode(out List<string> parents, out List<string> children)
        {
            // Only the common node data is stored for this node; it starts with an empty geometry
            // list and is attached to the borehole container.
            LoadCommonNodeData(out string UID, out string Name, out string Role, out parents, out children);

            BoreholeApplicationNode n = null;
            project.LongActionHandler.ExecOnGUI(new Action(() =>
            {
                n = new BoreholeApplicationNode(UID, Name, new List<GeometryNode>(), cad_project.GeomGraph.borehole_container);
                n.Role = Role;
            }));
            return n;
        }
    }
}
