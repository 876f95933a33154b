/*
 * Extends the framework's CAD graph with factory methods that build joint, bolt, shotcrete and
 * support-pressure nodes and register them. Joint data nodes are added directly. Operation nodes
 * must succeed in perform() first, or nothing is added and the method returns null. Applicators
 * are attached to their parent geometry before they perform and detached if perform fails. Every
 * new node gets a fresh GUID as its UID, except synthetic joints, which take the caller's. An
 * operation and its children are added together, inside a long node-list operation when the base
 * class asks for one.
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
    /// The model graph of the jointed block program: the framework's geometry graph with the
    /// joints (measured, synthetic, drawn as surfaces, and their traces), bolts, shotcrete and
    /// support pressures added to it.
    /// </summary>
    public class GarveNixModelGraph : CAD3DGraph
    {
        /// <summary>
        /// Created once in the constructor with this graph and returned by borehole_container for
        /// the life of the graph.
        /// </summary>
        readonly BoreholeContainer _boreholeContainer;

        public GarveNixModelGraph(GarveNixProject proj, ILongActionHandler longActionHandler, GeometrySettings settings)
            : base(proj, longActionHandler, settings)
        {
            _boreholeContainer = new BoreholeContainer(this);
        }

        public GarveNixProject GarveNixProj
        {
            // This is a direct cast, so it throws InvalidCastException when StagedProject is not a
            // GarveNixProject.
            get { return (GarveNixProject)StagedProject; }
        }

        /// <summary>
        /// The boreholes and their settings, which the project saves with its settings.
        /// </summary>
        public override BoreholeContainer borehole_container { get => _boreholeContainer; }

        #region CAD3DGraph
        /// <summary>
        /// Changing the external changes the blocks, so it invalidates the results.
        /// </summary>
        public override void SetAffectsFlagsForCommonActions(UndoableAction action, object extra_param = null)
        {
            // No other action type gets flags here, and a SetExternalAction marks Mesh as well as
            // Results.
            if (action is SetExternalAction)
            {
                action.Affects["Mesh"] = true;
                action.Affects["Results"] = true;
            }
        }

        protected override void updateIsExternalPiece(bool isExternal, params CAD3DNode[] nodes)
        {
        }

        public override UndoableAction DeleteMultipleNodesAction(IReadOnlyList<CAD3DNode> nodes)
        {
            // Returns the GarveNix subclass, whose constructor also sets the Results flag from its
            // sub-actions.
            return new DeleteMultipleNodesAction(nodes, this);
        }
        #endregion

        #region Joints
        public IList<JointSurfaceGeometryNode> getOriginalJointSurfaceGeometryNodes()
        {
            // Each call builds a new list of the nodes of that type, subclasses included; later
            // changes to the graph do not alter a list already returned.
            return GeometryNodeEnumerator.OfType<JointSurfaceGeometryNode>().ToList();
        }

        public IList<MeasuredJointsNode> getOriginalMeasuredJointNodes()
        {
            return GeometryNodeEnumerator.OfType<MeasuredJointsNode>().ToList();
        }

        public IList<SyntheticJointsNode> getOriginalSyntheticJointNodes()
        {
            return GeometryNodeEnumerator.OfType<SyntheticJointsNode>().ToList();
        }

        /// <summary>
        /// Adds the measured joints of the data as a new node.
        /// </summary>
        public MeasuredJointsNode addMeasuredJointNode(string name, MeasuredJointData data)
        {
            // The same GUID is the node's UID and the key under which NodeNames stores the
            // requested name.
            string uid = Guid.NewGuid().ToString();
            var n = new MeasuredJointsNode(uid, NodeNames.AddOrMakeUniqueName(uid, name), null, data, this);
            NodesWritable.Add(n);
            return n;
        }

        /// <summary>
        /// Adds a synthetic joint set as a new node with the given UID.
        /// </summary>
        public SyntheticJointsNode addSyntheticJointNode(string guid, string name, SyntheticJointData data, SyntheticJointParameters parameters)
        {
            // Unlike addMeasuredJointNode, the UID is the caller's guid rather than a fresh one,
            // and it is also the key for the unique name.
            var n = new SyntheticJointsNode(guid, NodeNames.AddOrMakeUniqueName(guid, name), null, data, parameters, this);
            NodesWritable.Add(n);
            return n;
        }

        /// <summary>
        /// Makes joint surfaces from the geometry; null when none could be made.
        /// </summary>
        public JointSurfaceOperationNode addJointSurfaceOperationNode(IEnumerable<GeometryNode> gns, JointData interfaceProperty, out string log)
        {
            log = null;
            // Null input returns null and leaves log null; only a failed perform sets the message.
            if (gns == null || interfaceProperty == null)
                return null;

            // ToArray copies the sequence, so the node holds a fixed array of the geometry given
            // at this moment.
            var n = new JointSurfaceOperationNode(Guid.NewGuid().ToString(), "<joint surfaces>", gns.ToArray(), interfaceProperty, this);
            // The node performs before it is added, so a node that fails is never added to the
            // graph.
            if (!n.perform())
            {
                log = "No joint surface could be made from the selected geometry.";
                return null;
            }
            addOperationWithChildren(n);
            return n;
        }

        /// <summary>
        /// Adds the joint traces as one joint trace node; null when there are none.
        /// </summary>
        public JointTraceOperationNode addJointTrace(IEnumerable<LinearPath> jointTraceList)
        {
            var n = new JointTraceOperationNode(Guid.NewGuid().ToString(), "<joint traces>", jointTraceList, this);
            // Unlike the joint surface path, a failed trace operation returns null and leaves no
            // log.
            if (!n.perform())
                return null;
            addOperationWithChildren(n);
            return n;
        }
        #endregion

        #region Supports
        public JointBlockBoltOperationNode addBoltToGraph(EntityPiece piece, BoltApplicationProperties boltAppProps, Point3D location, BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration)
        {
            // The single bolt is wrapped in one-element lists, and the map {0: 0} ties location 0
            // to piece 0, so it takes the same path as a pattern with one point.
            var parents = new List<GeometryNode>() { piece.ViewIndependentNode };
            var pieces = new List<EntityPiece>() { piece };
            var locations = new List<Point3D>() { location };
            var point_to_entity_piece = new Dictionary<int, int>() { { 0, 0 } };

            return addBoltPatternToGraph(parents, pieces, locations, point_to_entity_piece, boltAppProps, appliedProperty, duration);
        }

        public JointBlockBoltOperationNode addBoltPatternToGraph(List<GeometryNode> parents, List<EntityPiece> pieces, List<Point3D> locations, Dictionary<int, int> point_to_entity_piece,
            BoltApplicationProperties boltAppProps, BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration,
            GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null)
        {
            var n = new JointBlockBoltOperationNode(Guid.NewGuid().ToString(), "<bolt pattern>", parents, pieces, locations, point_to_entity_piece,
                appliedProperty, boltAppProps, duration, this, imprint_operand, imprint_nodes, params_);
            // The role is set before addApplicator, so the node already has it when it is
            // attached, performs and is added.
            n.Role = BOUNDARY_ROLE;
            // Null means perform failed and the node has been detached again from every parent.
            return addApplicator(n, parents) ? n : null;
        }

        public SupportPressureOperationNode AddSupportPressure(IList<GeometryNode> parents, IList<EntityPiece> surface, IList<EntityPiece> edges, IList<EntityPiece> vertices, PropertyData appliedProperty,
            BoundaryApplicationDuration duration, GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null)
        {
            // Pieces merges the surface, edge and vertex lists into one list, in that order.
            var n = new SupportPressureOperationNode(Guid.NewGuid().ToString(), "<support pressure>", parents, Pieces(surface, edges, vertices),
                appliedProperty, duration, this, imprint_operand, imprint_nodes, params_);
            n.Role = BOUNDARY_ROLE;
            return addApplicator(n, parents) ? n : null;
        }

        public ShotcreteOperationNode AddShotcrete(IList<GeometryNode> parents, IList<EntityPiece> surface, IList<EntityPiece> edges, IList<EntityPiece> vertices,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null,
            BCApplicationWizardParameters params_ = null)
        {
            // Built the same way as support pressure: merged pieces, boundary role, and
            // attach-perform-add through addApplicator.
            var n = new ShotcreteOperationNode(Guid.NewGuid().ToString(), "<shotcrete>", parents, Pieces(surface, edges, vertices),
                appliedProperty, duration, this, imprint_operand, imprint_nodes, params_);
            n.Role = BOUNDARY_ROLE;
            return addApplicator(n, parents) ? n : null;
        }

        /// <summary>
        /// Concatenates surface, then edges, then vertices; a null list adds nothing, so three
        /// nulls give an empty list.
        /// </summary>
        static List<EntityPiece> Pieces(IList<EntityPiece> surface, IList<EntityPiece> edges, IList<EntityPiece> vertices)
        {
            var pieces = new List<EntityPiece>();
            if (surface != null) pieces.AddRange(surface);
            if (edges != null) pieces.AddRange(edges);
            if (vertices != null) pieces.AddRange(vertices);
            return pieces;
        }

        /// <summary>
        /// Attaches the applicator to its parents and adds it with its children; when it makes
        /// nothing it is detached again.
        /// </summary>
        bool addApplicator(OperationNode n, IEnumerable<GeometryNode> parents)
        {
            // Attaching first means the node is already hooked to every parent when perform runs.
            foreach (GeometryNode gn in parents)
                gn.attachOperation(n);

            if (!n.perform())
            {
                // On failure every parent is detached again, so no parent keeps an operation that
                // made nothing.
                foreach (GeometryNode gn in parents)
                    gn.detachOperation(n);
                return false;
            }
            // Only a successful applicator reaches the node list, together with the children
            // perform made.
            addOperationWithChildren(n);
            return true;
        }
        #endregion

        void addOperationWithChildren(OperationNode n)
        {
            // For example, an operation with 3 children passes the count 4. If the base class says
            // that count needs it, the adds are bracketed by the begin and end long-operation
            // calls.
            bool bLongOp = getShouldBeginLongNodeListOperation(1 + n.Children.Count); if (bLongOp) beginLongNodeListOperation();
            // The operation is added before its children, each child in the order it appears in
            // n.Children.
            NodesWritable.Add(n);
            foreach (CAD3DNode child in n.Children)
                NodesWritable.Add(child);
            if (bLongOp) endLongNodeListOperation();
        }
    }
}
