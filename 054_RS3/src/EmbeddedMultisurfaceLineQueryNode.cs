/*
 * Samples a polyline across a liner or joint property layer that may span several surfaces and,
 * for each sample point, records the elements whose triangles contain it. Unlike the
 * single-surface query it has no parent operation: layer IDs are resolved through the project's
 * cached results by layer index and property data ID, then cached on first use. IntersectWithMesh
 * regenerates samples and labels, redraws the path, collects all elements of the matched layers
 * and applies a coplanarity filter followed by a 2D same-side test per sample, appending element
 * IDs to each sample. getSurfaceGeometryNodes maps the same cached IDs back to the distinct
 * surface nodes they refer to.
 */
using System;
using System.Collections.Generic;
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
	public class EmbeddedMultisurfaceLineQueryNode : PolylineQueryNode
	{
        /// <summary>
        /// The graph must be an RS3ModelGraph because RS3Graph casts GeomGraph to it; the material
        /// enum is stored in the base as an int.
        /// </summary>
        public EmbeddedMultisurfaceLineQueryNode(string uid, string name, RS3ModelGraph graph, IReadOnlyList<Point3D> vertices, SampleType sampleGenerationLocation,
            int numSamples, int linerLayerIndex, string propertyDataID, Results.Material rs3ResultMaterial, bool initializeLater)
            : base(uid, name, vertices, sampleGenerationLocation, numSamples, graph, Convert.ToInt32(rs3ResultMaterial), initializeLater)
        {
            // Unlike the single-surface node, nothing here links a parent, so all metadata is
            // reached through the graph's project.
            FileLabel = "EmbeddedMultisurfaceLineQueryNode";
            // Together with PropertyDataID this picks the layers to query across every surface
            // that uses that property.
            LinerLayerIndex = linerLayerIndex;
            PropertyDataID = propertyDataID;
            // Make sure we don't serialize labels until we have figured out a sane way to do so
            RequiresLabels = false;
        }

#region Properties

        public int LinerLayerIndex { get; private set; }

        /// <summary>
        /// Passed unchanged to the metadata lookup; this node does not check it.
        /// </summary>
        public string PropertyDataID { get; private set; }

        /// <summary>
        /// Casts the stored int back to the enum given to the constructor.
        /// </summary>
        public Results.Material RS3ResultsMaterial
        {
            get { return (Results.Material)ResultsMaterial; }
        }
        
        /// <summary>
        /// A hard cast, so it throws if the graph given to the base is not an RS3ModelGraph.
        /// </summary>
        public RS3ModelGraph RS3Graph
        {
            get { return (RS3ModelGraph)GeomGraph; }
        }

        /// <summary>
        /// Requests one solid data type code in the caller's set.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            requiredSolidDataTypes.Add(47ul);
        }

#endregion Properties

        /// <summary>
        /// Looks up layer IDs by property and layer index from the liner or joint metadata; for any
        /// other material the field stays null.
        /// </summary>
        private void lazyInitializeLinerOrJointIDs()
        {
            switch (RS3ResultsMaterial)
            {
                case Results.Material.LINERS:
                    _linerOrJointIDs = RS3Graph.RS3Proj.CachedResults.LinersResultsMetaData.getLayerIDsForPropertyLayer(LinerLayerIndex, PropertyDataID);
                    break;
                case Results.Material.JOINTS:
                    _linerOrJointIDs = RS3Graph.RS3Proj.CachedResults.JointsResultsMetaData.getLayerIDsForPropertyLayer<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier>(LinerLayerIndex, PropertyDataID);
                    break;
            }
        }
        /// <summary>
        /// Null means not yet loaded, so a lookup returning null is repeated on the next access.
        /// </summary>
        private HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier> _linerOrJointIDs;
        /// <summary>
        /// After the first successful lookup the same set is reused, so later results changes are
        /// not seen without a new node.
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
        /// Each sample is checked against every element of the matched layers, so cost is samples
        /// times elements; element IDs are stored only if a mesh and stored mesh entities are
        /// present.
        /// </summary>
        public override void IntersectWithMesh()
        {
            // Make sure we have sample locations
            generateSampleLocations();

            // Regenerate entity
            ((LinearPath)Entity).Vertices = SampleLocations.Select(sample => sample.Item1).ToArray();
            // Regenerates the display entity so the drawn polyline follows the freshly generated
            // sample points.
            Entity.Regen(0);


            // This cache provides both the layer metadata and the node coordinates for each
            // element.
            ResultsCache cache = RS3Graph.RS3Proj.CachedResults;


            // When this is false the samples get no element IDs, yet GeometryUpdated is still
            // raised.
            if (FEMesh != null && cache.getHasStoredMeshEntities())
            {
                // Built once and shared by all samples; elements present in several layers appear
                // only once.
                HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement> elementsInLayer = getElementsInLayer();

                // Sample i's hits go into SampleLocations[i].Item2, keeping points and element IDs
                // aligned.
                for (int i = 0; i < SampleLocations.Count; i++)
                {
                    List<int> elementsToQuery = new List<int>();
                    Point3D sampleLoc = SampleLocations[i].Item1;
                    foreach (ResultsLinersMetaData.LinerPlanarStackSectionLayerElement element in elementsInLayer)
                    {
                        // Only the first three node locations are used, so each element is tested
                        // as a flat triangle.
                        var nodeLocations = element.getNodeLocations(cache);
                        {
                            // A looser coplanarity tolerance than the single-surface query uses,
                            // allowing sample points that sit up to this far off an element's
                            // plane to count as lying on it.
                            const double kEPSForResults = 0.01;
                            if (Math.Abs(Geometer.sideOfTriangle(nodeLocations.Item1, nodeLocations.Item2, nodeLocations.Item3, sampleLoc)) < kEPSForResults)
                            {
                                // Projects into the triangle's plane so the inside test can run in
                                // 2D.
                                Plane plane = new Plane(nodeLocations.Item1, nodeLocations.Item2, nodeLocations.Item3);
                                Point2D p1 = plane.Project(nodeLocations.Item1);
                                Point2D p2 = plane.Project(nodeLocations.Item2);
                                Point2D p3 = plane.Project(nodeLocations.Item3);
                                Point2D sample = plane.Project(sampleLoc);

                                // Reference signs: for each edge, the side on which the third
                                // vertex lies.
                                double side1 = Geometer.sideOfEdge(p2, p3, p1);
                                double side2 = Geometer.sideOfEdge(p3, p1, p2);
                                double side3 = Geometer.sideOfEdge(p1, p2, p3);

                                // The sample's signs against the same edges, paired one-to-one
                                // with side1 to side3.
                                double sample1 = Geometer.sideOfEdge(p2, p3, sample);
                                double sample2 = Geometer.sideOfEdge(p3, p1, sample);
                                double sample3 = Geometer.sideOfEdge(p1, p2, sample);

                                // Products down to -kEPS2 still count as same-side, so samples on
                                // an edge or vertex are kept.
                                const double kEPS2 = 1.490116119385e-08;
                                bool intersect1 = -kEPS2 < (side1 * sample1);
                                bool intersect2 = -kEPS2 < (side2 * sample2);
                                bool intersect3 = -kEPS2 < (side3 * sample3);

                                // The sample is inside or on the triangle only when all three
                                // edges agree; for triangle (0,0),(2,0),(0,2), sample (1,1) lies
                                // on the hypotenuse, gives a zero product there and is accepted.
                                if (intersect1 && intersect2 && intersect3)
                                {
                                    // Item5 of the element ID is what gets recorded for the
                                    // sample's later result lookup.
                                    elementsToQuery.Add(element.elementID.Item5);
                                }
                            }
                        }
                    }

                    // Adds to the sample's existing collection rather than clearing it first.
                    foreach (int index in elementsToQuery)
                    {
                        SampleLocations[i].Item2.Add(index);
                    }
                }
            }
            
            // Raised with null event arguments.
            if (GeometryUpdated != null)
                GeometryUpdated.Invoke(this, null);
        }

        /// <summary>
        /// Unions the elements of every layer resolved from the cached IDs; unresolved IDs are
        /// skipped.
        /// </summary>
        private HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement> getElementsInLayer()
        {
            HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement> elementsInLayer = new HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement>();
            HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier> linerOrJointIDs = getLinerOrJointIDs();
            foreach (ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier id in linerOrJointIDs)
            {
                ResultsLinersMetaData.LinerPlanarStackSectionLayer layer = null;
                switch (RS3ResultsMaterial)
                {
                    case Results.Material.LINERS:
                        layer = RS3Graph.RS3Proj.CachedResults.LinersResultsMetaData.getLayerFromLayerID(id);
                        break;
                    case Results.Material.JOINTS:
                        layer = RS3Graph.RS3Proj.CachedResults.JointsResultsMetaData.getLayerFromLayerID(id as ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier);
                        break;
                }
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
        /// Generates base samples, then adds one label per sample holding its point and index.
        /// </summary>
        public override void generateSampleLocations()
        {
            base.generateSampleLocations();

            for (int i = 0; i < SampleLocations.Count; i++)
            {
                LineQueryLabelModel label = new LineQueryLabelModel(Guid.NewGuid().ToString(), SampleLocations[i].Item1, this, i);
                Labels.Add(label);
            }
        }
        /// <summary>
        /// Item1 of each layer ID is looked up in the graph as a node ID; IDs whose node is missing
        /// or not a GeometryNode are dropped, and the HashSet leaves one entry per surface even
        /// when several layers share it.
        /// </summary>
        public List<GeometryNode> getSurfaceGeometryNodes()
        {
            HashSet<GeometryNode> uniqueSet = new HashSet<GeometryNode>();
            HashSet<ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier> linerOrJointIDs = getLinerOrJointIDs();
            foreach (ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier id in linerOrJointIDs)
            {
                GeometryNode surfaceNode = GeomGraph.getNodeFromID(id.Item1) as GeometryNode;
                if(surfaceNode!=null)
                {
                    uniqueSet.Add(surfaceNode);
                }
            }

            return uniqueSet.ToList();
        }

        /// <summary>
        /// Always includes the 1-based layer number, for example ("Liner", 1) gives "Liner Layer 2
        /// Line Query".
        /// </summary>
        public static string getEmbeddedMultisurfaceLineQueryNodeName(string baseName, int layerIndex)
        {
            string name = baseName + " Layer " + (layerIndex + 1) + " Line Query";
            return name;
        }
    }
}
