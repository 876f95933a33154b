/*
 * Rebuilds the query geometry nodes on an embedded liner or joint surface each time perform runs,
 * one for each matching layer. The parent geometry node is stored as Parents[0] and read back
 * through type-testing properties. Whichever results metadata is non-null picks the branch. Liner
 * results give one child per liner layer of the parent's lining. Joint results give one per
 * interface layer, or a single child for a joint surface parent.
 */
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace RS3
{
    /// <summary>
    /// This is an <see cref="OperationNode"/> that generates <see cref="EmbeddedLineQueryGeometryNode"/>s on one <see cref="LinerGeometryNode"/>/<see cref="JointSurfaceGeometryNode"/>
    /// and one <see cref="GeometryNode"/> object (line or surface) that this surface is embedded into. It maps all <see cref="ResultsLiners"/>/<see cref="ResultsJoints"/>
    /// on the <see cref="LinerGeometryNode"/>/<see cref="JointSurfaceGeometryNode"/> in question to the corresponding <see cref="GeometryNode"/> guide surface
    /// </summary>
    [Obsolete]
    public class EmbeddedLineQueryOperationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {
        // This is guaranteed to be a line or surface
        public GeometryNode SurfaceGeometryNode { get { return Parents[0] as GeometryNode; } }
        // Can either be linerGeometryNode or jointGeometryNode
        public LinerGeometryNode LinerNode { get { return Parents[0] as LinerGeometryNode; } }
        /// <summary>
        /// Like LinerNode, this is an as cast on the first parent, so it is null when the parent
        /// has another type; perform relies on this to choose between the lining and joint-surface
        /// cases.
        /// </summary>
        public JointSurfaceGeometryNode JointNode { get { return Parents[0] as JointSurfaceGeometryNode; } }
        public ResultsLinersMetaData LinersResultsMetaData { get; private set; }
        public ResultsJointsMetaData JointsResultsMetaData { get; private set; }
        public virtual IReadOnlyList<Point3D> Vertices { get; private set; }
        public virtual PolylineQueryNode.SampleType SampleGenerationLocation { get; set; }
        public virtual int NumSamples { get; set; }
        /// <summary>
        /// The three public constructors fix the allowed pairings: liner parent with liner results,
        /// liner parent with joint results, and joint surface parent with joint results; each
        /// passes null for the other metadata.
        /// </summary>
        public EmbeddedLineQueryOperationNode(string uid, string name, LinerGeometryNode linerGeometryNode, ResultsLinersMetaData linersResultsMetaData, IReadOnlyList<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, CAD3DGraph graph)
            : this(uid, name, linerGeometryNode, linersResultsMetaData, null, vertices, sampleGenerationLocation, numSamples, graph) { }
        public EmbeddedLineQueryOperationNode(string uid, string name, LinerGeometryNode linerGeometryNode, ResultsJointsMetaData jointsResultsMetaData, IReadOnlyList<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, CAD3DGraph graph)
            : this(uid, name, linerGeometryNode, null, jointsResultsMetaData, vertices, sampleGenerationLocation, numSamples, graph) { }
        public EmbeddedLineQueryOperationNode(string uid, string name, JointSurfaceGeometryNode jointGeometryNode, ResultsJointsMetaData jointsResultsMetaData, IReadOnlyList<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, CAD3DGraph graph)
            : this(uid, name, jointGeometryNode, null, jointsResultsMetaData, vertices, sampleGenerationLocation, numSamples, graph) { }
        private EmbeddedLineQueryOperationNode(string uid, string name, GeometryNode geometryNode, ResultsLinersMetaData linersResultsMetaData, ResultsJointsMetaData jointsResultsMetaData, IReadOnlyList<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, CAD3DGraph graph)
            : base(uid, name, graph)
        {
            Role = CAD3DGraph.OPERATION_ROLE;
            FileLabel = "EmbeddedLineQueryOperationNode";
            LinersResultsMetaData = linersResultsMetaData;
            JointsResultsMetaData = jointsResultsMetaData;
            Vertices = vertices;
            SampleGenerationLocation = sampleGenerationLocation;
            NumSamples = numSamples;
            // The parent link is made only for a non-null geometry node.
            if (geometryNode != null)
            {
                addParent(geometryNode);
            }
        }

        public override bool perform()
        {
            // Clear children first
            clearChildren();
            // Liner results are checked first; the joint branch runs only when no liner results
            // metadata is set.
            if (LinersResultsMetaData != null)
            {
                if (LinerNode != null)
                {
                    // The lining is the LiningData applied by the operation that created the liner
                    // node.
                    LiningData lining = (LinerNode.ParentOperation as LinerOperationNode).AppliedProperty as LiningData;
                    // The index i is the layer's position in the whole composition, not among
                    // matching layers. For a composition of liner layer, interface, liner layer,
                    // liner results produce children at 0 and 2, and joint results produce one
                    // child at 1, each named from i and the count of 3.
                    for (int i = 0; i < lining.Composition.Count; ++i)
                    {
                        if (lining.Composition[i].Item is LinerLayerData)
                        {
                            // Each child gets a fresh GUID as its identifier, so ids change on
                            // every perform.
                            string id = System.Guid.NewGuid().ToString();
                            string name = EmbeddedLineQueryGeometryNode.getgetEmbeddedLineQueryGeometryNodeName(SurfaceGeometryNode.Name, i, lining.Composition.Count);
                            EmbeddedLineQueryGeometryNode embeddedLineQueryNode = new EmbeddedLineQueryGeometryNode(id, name, GeomGraph, this, i, Results.Material.LINERS, false);
                            addChild(embeddedLineQueryNode);
                        }
                    }
                }
            }
            else if (JointsResultsMetaData != null)
            {
                if (LinerNode != null)
                {
                    LiningData lining = (LinerNode.ParentOperation as LinerOperationNode).AppliedProperty as LiningData;
                    for (int i = 0; i < lining.Composition.Count; ++i)
                    {
                        if (lining.Composition[i].Item is InterfaceData)
                        {
                            string id = System.Guid.NewGuid().ToString();
                            string name = EmbeddedLineQueryGeometryNode.getgetEmbeddedLineQueryGeometryNodeName(SurfaceGeometryNode.Name, i, lining.Composition.Count);
                            EmbeddedLineQueryGeometryNode embeddedLineQueryNode = new EmbeddedLineQueryGeometryNode(id, name, GeomGraph, this, i, Results.Material.JOINTS, false);
                            addChild(embeddedLineQueryNode);
                        }
                    }
                }
                else if (JointNode != null)
                {
                    // A joint surface parent has no composition here, so it yields a single child
                    // at index 0 of 1.
                    string id = System.Guid.NewGuid().ToString();
                    string name = EmbeddedLineQueryGeometryNode.getgetEmbeddedLineQueryGeometryNodeName(SurfaceGeometryNode.Name, 0, 1);
                    EmbeddedLineQueryGeometryNode embeddedLineQueryNode = new EmbeddedLineQueryGeometryNode(id, name, GeomGraph, this, 0, Results.Material.JOINTS, false);
                    addChild(embeddedLineQueryNode);
                }
            }

            // Reports success in every case, including when no branch produced any child.
            return true;
        }
    }
}
