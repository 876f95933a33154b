/*
 * Samples a polyline across one liner or joint layer and, for each sample point, finds the finite
 * elements of that layer whose triangle contains the point. Layer IDs come lazily from the parent
 * EmbeddedLineQueryOperationNode's results metadata, chosen by the material passed in as LINERS or
 * JOINTS, and are cached in a field on first use. IntersectWithMesh drives the work: it
 * regenerates samples and labels, rebuilds the drawn path, gathers the layer's elements and runs a
 * coplanarity test followed by a 2D same-side test for every sample and element pair. The element
 * IDs found are appended to each sample's collection, and GeometryUpdated is raised at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using LORRAVIA.DataModel;

namespace RS3
{
    /// <summary>
    /// Contains data needed to get stress/stain at points along a surface. Point generation is based on properties stored in the parent.
    /// </summary>
    /// <description>
    /// Contains data needed to get stress/stain at points along a surface. Point generation is based on properties stored in the parent.
    /// </description>
    [Obsolete]
    public class EmbeddedLineQueryGeometryNode : PolylineQueryNode, IHaveParentsRequiredImmediately
    {
        /// <summary>
        /// Takes its vertices, sample placement and sample count from the parent operation, so the
        /// parent must not be null here; the material enum is passed to the base as an int and read
        /// back by RS3ResultsMaterial.
        /// </summary>
        public EmbeddedLineQueryGeometryNode(string uid, string name, CAD3DGraph graph, EmbeddedLineQueryOperationNode parentOperation,
            int linerLayerIndex, Results.Material rs3ResultMaterial, bool initializeLater)
            : base(uid, name, parentOperation.Vertices, parentOperation.SampleGenerationLocation, parentOperation.NumSamples, graph, Convert.ToInt32(rs3ResultMaterial), initializeLater)
        {
            construct(parentOperation, linerLayerIndex);
        }

        /// <summary>
        /// Builds the node from explicit geometry with no parent operation, so
        /// EmbeddedLineQueryParentOp stays null and any later layer-ID lookup through it has no
        /// source.
        /// </summary>
        public EmbeddedLineQueryGeometryNode(string uid, string name, CAD3DGraph graph, List<Point3D> vertices, SampleType sampleGenerationLocation,
            int numSamples, int linerLayerIndex, Results.Material rs3ResultMaterial, bool initializeLater)
            : base(uid, name, vertices, sampleGenerationLocation, numSamples, graph, Convert.ToInt32(rs3ResultMaterial), initializeLater)
        {
            construct(null, linerLayerIndex);
        }

        /// <summary>
        /// Shared tail of both constructors; the parent link is made only when a parent operation
        /// is given.
        /// </summary>
        private void construct(EmbeddedLineQueryOperationNode parentOperation, int linerLayerIndex)
        {
            FileLabel = "EmbeddedLineQueryGeometryNode";

            if (parentOperation != null)
            {
                // Runs before ParentOperation is assigned and only on the path that has a parent,
                // so a parentless node calls neither.
                growParents(1);
                ParentOperation = parentOperation;
            }

            LinerLayerIndex = linerLayerIndex;
            // Make sure we don't serialize labels until we have figured out a sane way to do so
            RequiresLabels = false;
        }

#region Properties

        /// <summary>
        /// Index of the layer within the stack whose elements are queried; it is only passed to the
        /// metadata lookups, not range-checked here.
        /// </summary>
        public int LinerLayerIndex { get; private set; }

        /// <summary>
        /// Yields null when no parent was set or when the parent is not an
        /// EmbeddedLineQueryOperationNode.
        /// </summary>
        public EmbeddedLineQueryOperationNode EmbeddedLineQueryParentOp
        {
            get { return ParentOperation as EmbeddedLineQueryOperationNode; }
        }

        /// <summary>
        /// Casts back the int handed to the base constructor, so it returns the same enum value the
        /// constructor received.
        /// </summary>
        public Results.Material RS3ResultsMaterial
        {
            get { return (Results.Material)ResultsMaterial; }
        }

        /// <summary>
        /// Adds this node's single required solid data type code to the caller's set; duplicates
        /// are absorbed by the HashSet.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            requiredSolidDataTypes.Add(47ul);
        }
#endregion Properties

        /// <summary>
        /// LINERS looks up IDs by the parent's liner node UID and JOINTS by the parent's surface
        /// geometry node UID, each with LinerLayerIndex; any other material leaves the field null.
        /// </summary>
        private void lazyInitializeLinerOrJointIDs()
        {
            switch (RS3ResultsMaterial)
            {
                case Results.Material.LINERS:
                    _linerOrJointIDs = EmbeddedLineQueryParentOp.LinersResultsMetaData.getLayerIDsForLinerGeometryNodeLayer(EmbeddedLineQueryParentOp.LinerNode.UID, LinerLayerIndex);
                    break;
                case Results.Material.JOINTS:
                    _linerOrJointIDs = EmbeddedLineQueryParentOp.JointsResultsMetaData.getLayerIDsForJointGeometryNodeLayer<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier>(EmbeddedLineQueryParentOp.SurfaceGeometryNode.UID, LinerLayerIndex);
                    break;
            }
        }

        /// <summary>
        /// Cache of layer IDs; null means not yet looked up, so a lookup that returns null is
        /// simply retried on the next call.
        /// </summary>
        private HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier> _linerOrJointIDs;
        /// <summary>
        /// Fills the cache on first call and returns the same set afterwards, so changes to
        /// LinerLayerIndex or the parent after that first call are not picked up.
        /// </summary>
        private HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier> getLinerOrJointIDs()
        {
            if (_linerOrJointIDs == null)
            {
                lazyInitializeLinerOrJointIDs();
            }

            return _linerOrJointIDs;
        }

        /// <summary>
        /// Does per-sample point location against the layer's elements, so the cost grows with
        /// samples times elements; results are added to SampleLocations only when a mesh and stored
        /// mesh entities exist.
        /// </summary>
        public override void IntersectWithMesh()
        {
            // Make sure we have sample locations
            generateSampleLocations();

            // Regenerate entity
            ((LinearPath)Entity).Vertices = SampleLocations.Select(sample => sample.Item1).ToArray();
            // Rebuilds the display entity after its vertices are replaced by the sample points so
            // the drawn path matches the new samples.
            Entity.Regen(0);


            // The mesh node positions used in the containment test are read through this
            // project-wide results cache.
            ResultsCache cache = ((RS3ModelGraph)GeomGraph).RS3Proj.CachedResults;

            // Without a mesh or stored mesh entities the samples keep no element IDs, but the
            // geometry-updated event below still fires.
            if (FEMesh != null && cache.getHasStoredMeshEntities())
            {
                // Gathered once outside the sample loop so every sample is tested against the same
                // deduplicated element set.
                HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement> elementsInLayer = getElementsInLayer();


                // The index i ties each sample to its own collection in Item2, which receives the
                // IDs of every element containing it.
                for (int i = 0; i < SampleLocations.Count; i++)
                {
                    // Collects hits for this sample only; a point on a shared edge or vertex can
                    // match more than one element.
                    List<int> elementsToQuery = new List<int>();
                    Point3D sampleLoc = SampleLocations[i].Item1;
                    foreach (ResultsLinersMetaData.LinerPlanarStackSectionLayerElement element in elementsInLayer)
                    {
                        // Each element is treated as a triangle using its first three node
                        // locations.
                        var nodeLocations = element.getNodeLocations(cache);
                        {
                            // First filter: the sample must lie in the element's plane, within an
                            // absolute tolerance of 1e-05 on the sideOfTriangle result; elements
                            // the sample does not lie against are skipped here.
                            if (Math.Abs(Geometer.sideOfTriangle(nodeLocations.Item1, nodeLocations.Item2, nodeLocations.Item3, sampleLoc)) < 1e-05)
                            {
                                // Projects the triangle and the sample into the triangle's own
                                // plane so containment reduces to a 2D test.
                                Plane plane = new Plane(nodeLocations.Item1, nodeLocations.Item2, nodeLocations.Item3);
                                Point2D p1 = plane.Project(nodeLocations.Item1);
                                Point2D p2 = plane.Project(nodeLocations.Item2);
                                Point2D p3 = plane.Project(nodeLocations.Item3);
                                Point2D sample = plane.Project(sampleLoc);

                                // Each sideN gives which side of an edge the opposite vertex lies
                                // on; it sets the reference sign for that edge.
                                double side1 = Geometer.sideOfEdge(p2, p3, p1);
                                double side2 = Geometer.sideOfEdge(p3, p1, p2);
                                double side3 = Geometer.sideOfEdge(p1, p2, p3);

                                // The sample is tested against the same three edges in the same
                                // order so each sampleN pairs with sideN.
                                double sample1 = Geometer.sideOfEdge(p2, p3, sample);
                                double sample2 = Geometer.sideOfEdge(p3, p1, sample);
                                double sample3 = Geometer.sideOfEdge(p1, p2, sample);

                                // Small tolerance for the sign-product test below.
                                const double kEPS2 = 1.490116119385e-08;
                                bool intersect1 = -kEPS2 < (side1 * sample1);
                                bool intersect2 = -kEPS2 < (side2 * sample2);
                                bool intersect3 = -kEPS2 < (side3 * sample3);

                                // A positive product means the sample is on the same side of that
                                // edge as the opposite vertex; a zero product, as for a sample
                                // exactly on an edge, still passes because it exceeds -kEPS2. For
                                // triangle (0,0),(1,0),(0,1), sample (0.2,0.2) passes all three
                                // edges, while (1,1) fails the edge opposite (0,0).
                                if (intersect1 && intersect2 && intersect3)
                                {
                                    // Item5 of the element's ID tuple is the value stored as the
                                    // element index for result lookups.
                                    elementsToQuery.Add(element.elementID.Item5);
                                }
                            }
                        }
                    }

                    // Appends rather than replaces, so calling this again without fresh sample
                    // collections adds the IDs again.
                    foreach (int index in elementsToQuery)
                    {
                        SampleLocations[i].Item2.Add(index);
                    }
                }
            }

            // The event passes null as its arguments.
            if (GeometryUpdated != null)
                GeometryUpdated.Invoke(this, null);
        }

        /// <summary>
        /// Resolves every cached layer ID to its layer and unions their elements; the HashSet drops
        /// elements that appear in more than one layer.
        /// </summary>
        private HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement> getElementsInLayer()
        {
            HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement> elementsInLayer = new HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement>();
            // Relies on the lazy ID cache, so the parent operation and its metadata must be
            // available on first call.
            HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier> linerOrJointIDs = getLinerOrJointIDs();
            foreach (ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier id in linerOrJointIDs)
            {
                ResultsLinersMetaData.LinerPlanarStackSectionLayer layer = null;
                switch (RS3ResultsMaterial)
                {
                    case Results.Material.LINERS:
                        layer = EmbeddedLineQueryParentOp.LinersResultsMetaData.getLayerFromLayerID(id);
                        break;
                    case Results.Material.JOINTS:
                        layer = EmbeddedLineQueryParentOp.JointsResultsMetaData.getLayerFromLayerID(id as ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier);
                        break;
                }
                // IDs that resolve to no layer are skipped rather than treated as an error.
                if (layer != null)
                {
                    foreach (ResultsLinersMetaData.LinerPlanarStackSectionLayerElement element in layer.elements)
                    {
                        elementsInLayer.Add(element);
                    }
                }
            }

            return elementsInLayer;
        }

        /// <summary>
        /// Calls the base to compute sample points, then adds one label per sample carrying its
        /// index.
        /// </summary>
        public override void generateSampleLocations()
        {
            base.generateSampleLocations();

            for (int i = 0; i < SampleLocations.Count; i++)
            {
                // Each label gets a new GUID string as its ID plus the sample point and its
                // position in SampleLocations.
                LineQueryLabelModel label = new LineQueryLabelModel(Guid.NewGuid().ToString(), SampleLocations[i].Item1, this, i);
                Labels.Add(label);
            }
        }

        /// <summary>
        /// Uses the shorter name when the stack has one layer and a 1-based layer number otherwise:
        /// ("Roof", 0, 1) gives "Roof Line Query", ("Roof", 2, 4) gives "Roof Layer 3 Line Query".
        /// </summary>
        public static string getgetEmbeddedLineQueryGeometryNodeName(string surfaceName, int layerIndex, int totalLayerCount)
        {
            string name;
            if (totalLayerCount == 1)
            {
                name = surfaceName + " Line Query";
            }
            else
            {
                name = surfaceName + " Layer " + (layerIndex + 1) + " Line Query";
            }
            return name;
        }
    }
}
