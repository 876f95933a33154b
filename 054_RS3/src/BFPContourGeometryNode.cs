/*
 * Builds a polyline query object for the results of one beam segment or one pattern location of a
 * PFP object, taking its points from the results metadata held by the parent
 * BFPContourOperationNode. The static getSectionsSegments runs before the base constructor and
 * picks the point source by the type of the parent's geometry node. For beams it uses mesh points
 * looked up through the operation's cached segments; for PFP nodes it uses the node locations of
 * the section elements. The constructor then derives the identifier pair through assignIndex and
 * replaces the inherited labels with one BFPContourLabelModel per path vertex.
 */
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace RS3 {

    public class BFPContourGeometryNode : LineQueryBase {
        public BFPContourGeometryNode(string uid, string name, CAD3DGraph graph, BFPContourOperationNode parentOperation, int index, bool initializeLater) :
        this(uid, name, null, graph, parentOperation, index, initializeLater) {

        }

        /// <summary>
        /// The point list is computed statically from parentOperation and index before the base
        /// class is built, so for a beam parent the operation must already have gathered its
        /// segments.
        /// </summary>
        public BFPContourGeometryNode(string uid, string name, LabelModel label, CAD3DGraph graph, BFPContourOperationNode parentOperation, int index, bool initializeLater) :
            base(uid, name, getSectionsSegments(parentOperation, index), label, graph, 5, false, initializeLater) {
            this.FileLabel = "BFPContourGeometryNode";

            if (parentOperation != null) {
                this.growParents(1);
                this.ParentOperation = parentOperation;
            }

            // For a beam parent, index is a segment index; for a PFP parent, it is a pattern
            // location (see assignIndex).
            assignIndex(parentOperation.BFPNode, index, out int indexIntoPattern, out int standaloneBeamSegmentIndex);

            this.StandaloneBeamSegmentIndex = standaloneBeamSegmentIndex;
            this.BFPID = new ResultsBeamsForepolesPilesMetaData.BFPIdentifier(parentOperation.BFPNode.UID, indexIntoPattern);

            // Move labels around
            this.Labels.Clear();
            // Each vertex of the computed path gets its own label with a fresh GUID and its vertex
            // position i, so a path of 4 points yields labels 0 to 3.
            for (int i = 0; i < base.Path.Vertices.Count(); i++) {
                BFPContourLabelModel labelModel = new BFPContourLabelModel(System.Guid.NewGuid().ToString(), base.Path.Vertices[i], this, i);
                this.Labels.Add(labelModel);
            }
        }

        /// <summary>
        /// Splits one index into the pair stored on the node: a beam parent with index 3 gives
        /// pattern index 0 and segment 3, a PFP parent with index 3 gives pattern index 3 and
        /// segment -1, and any other node type gives -1 for both.
        /// </summary>
        public static void assignIndex(GeometryNode geomNode, int indexToAssign, out int indexIntoPattern,
            out int standaloneBeamSegmentIndex) {
            if (geomNode is BeamGeometryNode) {
                indexIntoPattern = 0;
                standaloneBeamSegmentIndex = indexToAssign;
            } else if (geomNode is PFPGeometryNode) {
                indexIntoPattern = indexToAssign;
                standaloneBeamSegmentIndex = -1;
            } else {
                indexIntoPattern = -1;
                standaloneBeamSegmentIndex = -1;
            }
        }

        /// <summary>
        /// Adds one fixed data type code to the caller's set; entries already in the set stay.
        /// </summary>
        public override void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
    {
        requiredSolidDataTypes.Add(0x2F);
    }

    #region Results

    public ResultsBeamsForepolesPilesMetaData.BFPIdentifier BFPID {
            get; private set;
        }

        public int StandaloneBeamSegmentIndex {
            get; private set;
        }

        #endregion Results

        #region Resuls Gathering
        /// <summary>
        /// Returns null when the parent geometry node is neither a beam nor a PFP node.
        /// </summary>
        public static List<Point3D> getSectionsSegments(BFPContourOperationNode parentOperation, int index)
        {
            List<Point3D> path = null;
            if ((parentOperation.BFPNode) is LORRAVIA.BeamGeometryNode) {
                path = getBeamSectionsSegments(parentOperation, index);
            } else if ((parentOperation.BFPNode) is PFPGeometryNode) {
                path = getPFPSectionsSegments(parentOperation.BeamsForepolesPilesResultsMetaData, parentOperation.BFPNode.UID, index);
            }
            return path;
        }

        public static List<Point3D> getBeamSectionsSegments(BFPContourOperationNode parentOperation, int segmentIndex)
        {
            List<Point3D> path = new List<Point3D>();


            // Reads the operation's cached segment list, so gatherSections must have run on
            // parentOperation; the node order in the segment becomes the path order.
            IReadOnlyList<ResultsBeamsForepolesPilesMetaData.NodeInSortedBFP> nodesInSegment = parentOperation.getNodesInSegment(segmentIndex);
            for (int j = 0; j < nodesInSegment.Count; ++j)
            {
                // Node IDs are one-based while mesh points are indexed from zero: node ID 12 reads
                // mesh point 11.
                ulong nodindex = ((ulong)nodesInSegment[j].nodeID - 1ul);
                Point3D loc = parentOperation.BeamsForepolesPilesResultsMetaData.CachedResults.getMeshPoint(nodindex);
                path.Add(loc);
            }



            return path;
        }
        /// <summary>
        /// Walks every element of every section in order, taking each element's first node location
        /// plus its third when present, then closes the path with the second location of the very
        /// last element. Two sections of one element each, with no third location, give three
        /// points: start of element one, start of element two, end of element two.
        /// </summary>
        public static List<Point3D> getPFPSectionsSegments(ResultsBeamsForepolesPilesMetaData bfpResultsMetaData, string pfpGeometryNodeID, int indexIntoPattern)
        {
            List<Point3D> path = new List<Point3D>();
            ResultsBeamsForepolesPilesMetaData.BFPIdentifier bfpID = new ResultsBeamsForepolesPilesMetaData.BFPIdentifier(pfpGeometryNodeID, indexIntoPattern);
            int numSections = bfpResultsMetaData.getBFPNumSections(bfpID);
            List<ResultsBeamsForepolesPilesMetaData.BFPSection> sections = new List<ResultsBeamsForepolesPilesMetaData.BFPSection>();
            for (int m = 0; m < numSections; m++) {
                ResultsBeamsForepolesPilesMetaData.BFPSection section = bfpResultsMetaData.getBFPSection(bfpID, m);
                sections.Add(section);
            }

            Point3D lastPoint = null;
            for (int m = 0; m < numSections; m++) {
                for (int n = 0; n < sections[m].elements.Count; n++) {
                    path.Add(sections[m].elements[n].nodeLocations.Item1);

                    if (sections[m].elements[n].nodeLocations.Item3 != null) {
                        path.Add(sections[m].elements[n].nodeLocations.Item3);
                    }

                    if ((m == (numSections - 1)) && (n == sections[m].elements.Count - 1)) {
                        lastPoint = sections[m].elements[n].nodeLocations.Item2;
                    }
                }
            }
            path.Add(lastPoint);

            return path;
        }
        #endregion Results Gathering

        #region ID Getters
        /// <summary>
        /// Builds the child ID from the pattern or segment index, a dash and the parent UID: index
        /// 2 on UID "A" gives "2-A".
        /// </summary>
        public static string getBFPContourGeometryNodeID(BoundaryApplicationGeometryNode bfpNode, int indexIntoPattern)
        {
            return indexIntoPattern.ToString() + "-" + bfpNode.UID;
        }

        #endregion IDGetters

        /// <summary>
        /// Intersection is done against the bounding volume instead of the mesh itself.
        /// </summary>
        public override void IntersectWithMesh() {
            this.IntersectWithBoundingVolume();
        }
    }
}
