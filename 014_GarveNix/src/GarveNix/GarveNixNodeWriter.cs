using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using JointBlock_Model.Model;
using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// Writes the model graph of the jointed block program: the framework's nodes through the
    /// base writer, then the program's own. The nodes' entities go to the geometry database, not
    /// into the node objects; GarveNixNodeReader reads each object in the order written here.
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

        /// <summary>
        /// Derived types are tested before their bases: the first match writes the node.
        /// </summary>
        protected override bool WriteNode(string nodeType, CAD3DNode node)
        {
            if (base.WriteNode(nodeType, node))
                return true;

            if (node is ResultsNode) CreateResultsNode((ResultsNode)node);
            else if (node is HeatMapQueryNode) CreateCommonGeometryNodeData((HeatMapQueryNode)node);
            else if (node is JointSurfaceGeometryNode) CreateCommonGeometryNodeData((JointSurfaceGeometryNode)node);
            else if (node is JointSurfaceOperationNode) CreateJointSurfaceOperationNode((JointSurfaceOperationNode)node);
            else if (node is MeasuredJointsNode) CreateMeasuredJointsNode((MeasuredJointsNode)node);
            else if (node is SyntheticJointsNode) CreateSyntheticJointsNode((SyntheticJointsNode)node);
            else if (node is JointTraceNode) CreateCommonGeometryNodeData((JointTraceNode)node);
            else if (node is JointTraceOperationNode) CreateJointTraceOperationNode((JointTraceOperationNode)node);
            else if (node is JointBlockBoltOperationNode) CreateBoltOperationNode((JointBlockBoltOperationNode)node);
            else if (node is BoltGeometryNode) CreateBoltGeometryNode((BoltGeometryNode)node);
            else if (node is ShotcreteOperationNode) CreateShotcreteOperationNode((ShotcreteOperationNode)node);
            else if (node is ShotcreteGeometryNode) CreateBoundaryApplicationGeometryNode((ShotcreteGeometryNode)node);
            else if (node is SupportPressureOperationNode) CreateSupportPressureOperationNode((SupportPressureOperationNode)node);
            else if (node is LoadGeometryNode) CreateLoadGeometryNode((LoadGeometryNode)node);
            else if (node is PWPPointSetNode) CreateCommonGeometryNodeData((PWPPointSetNode)node);
            else if (node is BoreholeNode) CreateBoreholeNode((BoreholeNode)node);
            else if (node is BoreholeApplicationNode) CreateBoreholeApplicationNode((BoreholeApplicationNode)node);
            else if (node is SlopeLimitOperationNode) CreateSlopeLimitOperationNode((SlopeLimitOperationNode)node);
            else if (node is SlopeLimitGeometryNode) CreateCommonGeometryNodeData((SlopeLimitGeometryNode)node);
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

        /// <summary>
        /// The ID of a property, or the null marker when there is none.
        /// </summary>
        void WritePropertyID(PropertyData property)
        {
            _shCurrentNodeObject.Write(property?.ID ?? NodeReader.NULL_UID);
        }

        /// <summary>
        /// The common data and the joint property the surfaces take.
        /// </summary>
        protected void CreateJointSurfaceOperationNode(JointSurfaceOperationNode n)
        {
            CreateCommonNodeData(n);
            WritePropertyID(n.JointProperty);
        }

        /// <summary>
        /// The common geometry data and the ID of the measured joint data; the joint meshes are
        /// the node's entities.
        /// </summary>
        protected void CreateMeasuredJointsNode(MeasuredJointsNode n)
        {
            CreateCommonGeometryNodeData(n);
            WritePropertyID(n.measuredJointData);
        }

        /// <summary>
        /// The common geometry data, the ID of the set's property, then the points the set is
        /// generated at as a count and X, Y, Z each, or the null marker when it has none.
        /// </summary>
        protected void CreateSyntheticJointsNode(SyntheticJointsNode n)
        {
            CreateCommonGeometryNodeData(n);
            WritePropertyID(n.SyntheticJointData);

            List<Point3D> points = n.syntheticJointParameters?.Points;
            if (points == null)
            {
                _shCurrentNodeObject.Write(NodeReader.NULL_UID);
                return;
            }
            _shCurrentNodeObject.Write("SyntheticJointParameters");
            _shCurrentNodeObject.Write(points.Count);
            foreach (Point3D p in points)
            {
                _shCurrentNodeObject.Write(p.X);
                _shCurrentNodeObject.Write(p.Y);
                _shCurrentNodeObject.Write(p.Z);
            }
        }

        /// <summary>
        /// The common data and the traces the operation adds.
        /// </summary>
        protected void CreateJointTraceOperationNode(JointTraceOperationNode n)
        {
            CreateCommonNodeData(n);
            new EyeshotBinWriter(_shDoc, _shCurrentNodeObject, project).WriteElements(n.Traces.Cast<Entity>().ToArray());
        }

        /// <summary>
        /// The bolt properties come before the common applicator data, then the application
        /// parameters and the bolt locations with the index of the piece each is on.
        /// </summary>
        protected void CreateBoltOperationNode(JointBlockBoltOperationNode n)
        {
            _shDoc.addVersionMetadata("RFC_BOLT_VERSION_LABEL", 1.001, "F3");

            n.BoltAppProps.toSerialObject(_shCurrentNodeObject, _shDoc);

            CreatePropertyApplicatorNode(n);

            if (n.bc_application_parameters == null)
            {
                n.bc_application_parameters = new BCApplicationWizardParameters();
                n.bc_application_parameters.mode = BCGeometryApplicationMode.Surface;
            }
            n.bc_application_parameters.Write(_shCurrentNodeObject);

            IReadOnlyList<Point3D> locations = n.Locations ?? new List<Point3D>();
            _shCurrentNodeObject.Write(locations.Count);
            foreach (Point3D p in locations)
            {
                _shCurrentNodeObject.Write(p.X);
                _shCurrentNodeObject.Write(p.Y);
                _shCurrentNodeObject.Write(p.Z);
            }
            IReadOnlyDictionary<int, int> locationToPiece = n.LocationToPieceIndex ?? new Dictionary<int, int>();
            _shCurrentNodeObject.Write(locationToPiece.Count);
            foreach (KeyValuePair<int, int> pair in locationToPiece)
            {
                _shCurrentNodeObject.Write(pair.Key);
                _shCurrentNodeObject.Write(pair.Value);
            }
        }

        /// <summary>
        /// The boundary geometry data, the start and end points of the bolts (each as a count
        /// followed by the points) and the piece index of each bolt.
        /// </summary>
        protected void CreateBoltGeometryNode(BoltGeometryNode n)
        {
            CreateBoundaryApplicationGeometryNode(n);

            _shCurrentNodeObject.Write(n.StartLocations.Count);
            foreach (Point3D p in n.StartLocations)
                _shDoc.pointToBinary(p);
            _shCurrentNodeObject.Write(n.EndLocations.Count);
            foreach (Point3D p in n.EndLocations)
                _shDoc.pointToBinary(p);

            _shCurrentNodeObject.Write(n.BoltIndexToPieceIndex.Count);
            foreach (int i in n.BoltIndexToPieceIndex)
                _shCurrentNodeObject.Write(i);
        }

        /// <summary>
        /// The common applicator data and the application parameters.
        /// </summary>
        protected void CreateShotcreteOperationNode(ShotcreteOperationNode n)
        {
            _shDoc.addVersionMetadata(PersisterConstants.GARVENIX_SHOTCRETE_VERSION_LABEL, PersisterConstants.GARVENIX_SHOTCRETE_VERSION, "F3");
            CreatePropertyApplicatorNode(n);
            if (n.bc_application_parameters == null)
            {
                n.bc_application_parameters = new BCApplicationWizardParameters();
                n.bc_application_parameters.mode = BCGeometryApplicationMode.Surface;
            }
            n.bc_application_parameters.Write(_shCurrentNodeObject);
        }

        /// <summary>
        /// The common data, the ID of the slope limit property and whether the surface it was
        /// made from may be deleted.
        /// </summary>
        protected void CreateSlopeLimitOperationNode(SlopeLimitOperationNode n)
        {
            CreateCommonNodeData(n);
            WritePropertyID(n.slopeLimitProperty);
            _shCurrentNodeObject.Write(n.IsParentDeletable);
        }

        /// <summary>
        /// A support pressure is written as a load.
        /// </summary>
        protected void CreateSupportPressureOperationNode(SupportPressureOperationNode n)
        {
            _shDoc.addVersionMetadata(PersisterConstants.GARVENIX_SUPPORT_PRESSURE_VERSION_LABEL, PersisterConstants.GARVENIX_SUPPORT_PRESSURE_VERSION, "F3");
            CreateLoadOperationNode(n);
        }
    }
}
