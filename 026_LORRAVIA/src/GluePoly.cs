/*
 * Tracks a polyline being traced over the segments of the existing polylines in the database,
 * snapping each picked point to the nearest segment. BeginPolyConstruction has to run first to
 * fill the model segment list. SetFirstPointPermanent then snaps the first point, splits the hit
 * segment there when the point falls between vertices, and collects the candidate segments
 * touching it. Each SetSecondPoint call snaps only to those candidates, pushes a vertex when the
 * snap lands on a new vertex, pops the newest one when the user walks back along the previous
 * segment, and recomputes candidates from the newest vertex. Separately, the static
 * GetNewLinesFromConnectedSegments chains selected segments into vertex lists through
 * ConnectedVertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Holds data about the current geometry of a model.
    /// </summary>
    /// <remarks>Primarily used by GluePoly to glue conditions on the current glue point.</remarks>
    public class GluePoly
    {
        /// <summary>
        /// Storage class for a solo in-model polyline segment.
        /// </summary>
        public class PolylineSegment
        {
            /// <summary>
            /// The indices stay -1 when not set; the split-segment constructor fills only one of
            /// the two vertex indices, so -1 marks the end that is a snapped point rather than a
            /// stored polyline vertex.
            /// </summary>
            public readonly int Vertex1Index = -1;
            public readonly int Vertex2Index = -1;
            public readonly int SegmentIndex = -1;

            public readonly LORRAVIA2DPoint Vertex1;
            public readonly LORRAVIA2DPoint Vertex2;
            public Polyline2DNode PolylineNode;

            /// <summary>
            /// Wraps segment segmentID as vertices segmentID and segmentID + 1, so segmentID must
            /// be below the vertex count minus one; e.g. segment 2 spans vertices 2 and 3.
            /// </summary>
            public PolylineSegment(Polyline2DNode polylineNode, int segmentID)
            {
                PolylineNode = polylineNode;

                Vertex1Index = segmentID;
                Vertex2Index = segmentID + 1;
                SegmentIndex = segmentID;

                Vertex1 = PolylineNode.Polyline.GetVertex(Vertex1Index);
                Vertex2 = PolylineNode.Polyline.GetVertex(Vertex2Index);
            }

            /// <summary>
            /// Builds one half of a segment split at intersectedPoint: realVertexIsFirst puts the
            /// real vertex at Vertex1 and the point at Vertex2, otherwise the reverse. SegmentIndex
            /// still names the original segment.
            /// </summary>
            public PolylineSegment(Polyline2DNode polylineNode, bool realVertexIsFirst, int realVertexIndex,
                LORRAVIA2DPoint intersectedPoint, int segmentIndex)
            {
                PolylineNode = polylineNode;
                SegmentIndex = segmentIndex;

                if (realVertexIsFirst)
                {
                    Vertex1Index = realVertexIndex;
                    Vertex1 = polylineNode.Polyline.GetVertex(Vertex1Index);
                    Vertex2 =  intersectedPoint;
                }
                else
                {
                    Vertex2Index = realVertexIndex;
                    Vertex2 = polylineNode.Polyline.GetVertex(Vertex2Index);
                    Vertex1 = intersectedPoint;
                }
            }
        }

        //Index of first selected node, as well as the segment with which the vertex lies on.
        protected Polyline2DNode _firstPointNode;
        /// <summary>
        /// Stays -1 until setFirstPoint snaps to a segment.
        /// </summary>
        protected int _firstPointSegmentIndex = -1;
        protected Polyline2DNode _secondPointNode;
        protected int _secondPointSegmentIndex = -1;

        public LORRAVIA2DPoint FirstPoint { get; protected set; }
        public Polyline2DNode FirstPointNode { get { return _firstPointNode; } }
        public int FirstPointSegmentIndex { get { return _firstPointSegmentIndex; } }

        public LORRAVIA2DPoint SecondPoint { get; protected set; }
        public Polyline2DNode SecondPointNode { get { return _secondPointNode; } }
        public int SecondPointSegmentIndex { get { return _secondPointSegmentIndex; } }

        /// <summary>
        /// A copy of _modelSegments made by SetFirstPointPermanent, with the segment under the
        /// first point split in two. _segmentCandidates holds indices into this list, so it must
        /// not be reordered between setSegmentCandidates and SetSecondPoint.
        /// </summary>
        protected List<PolylineSegment> _segmentsForFirstPoint;
        /// <summary>
        /// One entry for each segment of each polyline node, appended only by
        /// BeginPolyConstruction.
        /// </summary>
        List<PolylineSegment> _modelSegments = new List<PolylineSegment>();
        public IReadOnlyList<PolylineSegment> SegmentsToCheck { get { return _segmentsForFirstPoint; } }
        List<int> _segmentCandidates = new List<int>();

        /// <summary>
        /// The traced path so far, starting with the snapped first point. _previousSegments holds,
        /// for each later vertex, the candidate index it was reached through, so it has one entry
        /// fewer and the two lists are pushed and popped together.
        /// </summary>
        protected List<LORRAVIA2DPoint> _verticesSelected = new List<LORRAVIA2DPoint>();
        public IReadOnlyList<LORRAVIA2DPoint> SelectedVertices { get { return _verticesSelected; } }
        
        List<int> _previousSegments = new List<int>();
        public IReadOnlyList<int> SelectedSegments { get { return _previousSegments; } }

        public bool IsConstructionReversed = false;

        ConnectedVertices _vertexConnections;
        CAD2DDatabase _database;

        /// <summary>
        /// FirstPointSet fires at the end of every setFirstPoint, temporary or permanent;
        /// SecondPointSet fires on every SetSecondPoint call, including the early return when a
        /// path vertex is picked again.
        /// </summary>
        public RFCGenericEventHandler FirstPointSet;
        public RFCGenericEventHandler SecondPointSet;

        public GluePoly(CAD2DDatabase database, ConnectedVertices vertexConnections)
        {
            _database = database;
            _vertexConnections = vertexConnections;
        }

        public GluePoly(GluePoly other)
        {
            Copy(other);
        }

        /// <summary>
        /// The selected-vertex, previous-segment, candidate and first-point segment lists get new
        /// list objects, while _modelSegments, _vertexConnections and the PolylineSegment objects
        /// themselves are shared with other.
        /// </summary>
        public void Copy(GluePoly other)
        {
            FirstPoint = other.FirstPoint;
            SecondPoint = other.SecondPoint;
            _firstPointNode = other._firstPointNode;
            _secondPointNode = other._secondPointNode;
            _segmentCandidates = new List<int>(other._segmentCandidates);
            _verticesSelected = new List<LORRAVIA2DPoint>(other._verticesSelected);
            _previousSegments = new List<int>(other._previousSegments);
            _vertexConnections = other._vertexConnections;
            _modelSegments = other._modelSegments;
            _segmentsForFirstPoint = other._segmentsForFirstPoint == null ? null : new List<PolylineSegment>(other._segmentsForFirstPoint);
        }

        /// <summary>
        /// Returns the distance from point to its closest point on the segment. vertexIndex is the
        /// index of the end it landed on, or -1 when it landed between the ends or on a split end
        /// with no stored index.
        /// </summary>
        protected double snapPointToSegment(PolylineSegment segment, 
            LORRAVIA2DPoint point, out LORRAVIA2DPoint snappedPoint, out bool closestWasVertex, out int vertexIndex)
        {
            snappedPoint = BCGeometry.GetClosestPointOnSegment(point, segment.Vertex1, segment.Vertex2, out closestWasVertex);
            if(!closestWasVertex)
            {
                vertexIndex = -1;
            }
            else
            {
                vertexIndex = snappedPoint == segment.Vertex1 ? segment.Vertex1Index : segment.Vertex2Index;
            }
            return snappedPoint.DistanceTo(point);
        }

        /// <summary>
        /// Runs the same snap and reset as the permanent version, including FirstPointSet, but
        /// leaves _segmentsForFirstPoint and _segmentCandidates unchanged.
        /// </summary>
        public void SetFirstPointTemp(LORRAVIA2DPoint pt)
        {
            setFirstPoint(pt, out bool ptIsOnVertex, out PolylineSegment segment, out LORRAVIA2DPoint snappedPt, out int snapPointIndex);
        }

        protected void setFirstPoint(LORRAVIA2DPoint pt, 
            out bool startPointIsOnVertex, out PolylineSegment intersectedSegment, out LORRAVIA2DPoint pointOnLine, out int snapPointIndex)
        {
            // Choosing a new first point discards the whole traced path and the second point.
            _verticesSelected.Clear();
            _previousSegments.Clear();
            
            SecondPoint = null;
            _secondPointNode = null;
            
            startPointIsOnVertex = false;
            var minDistance = double.PositiveInfinity;

            pointOnLine = null;
            intersectedSegment = null;
            snapPointIndex = -1;
            // Linear scan of all model segments in which ties keep the earlier segment because the
            // comparison is strict. With an empty list the outputs stay null and -1.
            foreach (var modelSegment in _modelSegments)
            {
                LORRAVIA2DPoint snappedPoint;
                bool ptIsOnVertex;
                int snappedPointIndex;

                var lastDistance = snapPointToSegment(modelSegment, pt, out snappedPoint, out ptIsOnVertex, out snappedPointIndex);

                if (lastDistance < minDistance)
                {
                    minDistance = lastDistance;
                    pointOnLine = snappedPoint;
                    startPointIsOnVertex = ptIsOnVertex;
                    _firstPointNode = modelSegment.PolylineNode;
                    _firstPointSegmentIndex = modelSegment.SegmentIndex;
                    intersectedSegment = modelSegment;
                    snapPointIndex = snappedPointIndex;
                }
            }

            FirstPoint = pointOnLine;
            // The snapped first point becomes the first entry of the path.
            _verticesSelected.Add(pointOnLine);
            FirstPointSet?.Invoke();
        }
        public void SetFirstPointPermanent(LORRAVIA2DPoint pt) 
        {
            setFirstPoint(pt, 
                out bool startPointIsOnVertex, out PolylineSegment intersectedSegment, out LORRAVIA2DPoint pointOnLine, out int snapPointIndex);
            
            // Starts from a copy of the list, so the split below leaves _modelSegments untouched.
            _segmentsForFirstPoint = new List<PolylineSegment>(_modelSegments);
            
            // A first point inside a segment replaces that segment with its two halves meeting at
            // the point, so both halves can be reached from it; e.g. a click inside segment 3
            // yields halves (vertex 3, point) and (point, vertex 4).
            if(!startPointIsOnVertex && intersectedSegment != null)
            {
                _segmentsForFirstPoint.Remove(intersectedSegment);
                _segmentsForFirstPoint.Add(
                    new PolylineSegment(intersectedSegment.PolylineNode, true,
                    intersectedSegment.Vertex1Index, pointOnLine, intersectedSegment.SegmentIndex));
                _segmentsForFirstPoint.Add(
                    new PolylineSegment(intersectedSegment.PolylineNode, false,
                    intersectedSegment.Vertex2Index, pointOnLine, intersectedSegment.SegmentIndex));
            }

            // Candidates are the segments touching the first point; snapPointIndex is -1 when the
            // point is not on a vertex.
            setSegmentCandidates(pointOnLine, Tuple.Create(snapPointIndex, _firstPointNode));
        }

        public void SetSecondPoint(LORRAVIA2DPoint pt)
        {
            bool ptIsOnVertex = false;
            var snappedSegmentID = -1;
            var minDistance = double.PositiveInfinity;

            LORRAVIA2DPoint pointOnLine = null;

            int snapPointIndex = -1;
            // Only segments reachable from the newest path vertex are considered, so the second
            // point cannot jump to an unconnected part of the model.
            foreach (var possibleSegmentID in _segmentCandidates)
            {
                // Requires SetFirstPointPermanent to have run, since _segmentCandidates indexes
                // _segmentsForFirstPoint.
                var segment = _segmentsForFirstPoint[possibleSegmentID];
                bool segmentPtOnVertex;
                int snappedPointIndex;
                var lastDistance = snapPointToSegment(segment, pt, out LORRAVIA2DPoint snappedPoint, out segmentPtOnVertex, out snappedPointIndex);

                if (lastDistance < minDistance)
                {
                    minDistance = lastDistance;
                    pointOnLine = snappedPoint;
                    ptIsOnVertex = segmentPtOnVertex;
                    _secondPointNode = _segmentsForFirstPoint[possibleSegmentID].PolylineNode;
                    _secondPointSegmentIndex = _segmentsForFirstPoint[possibleSegmentID].SegmentIndex;
                    
                    snappedSegmentID = possibleSegmentID;
                    snapPointIndex = snappedPointIndex;
                }
            }
            SecondPoint = pointOnLine;
            bool vertexChange = false;

            // Landing on a path vertex either steps back once, when it is not the newest vertex
            // and was reached along the last step's segment, or returns without recomputing
            // candidates. Landing on a new vertex pushes it together with the segment used to
            // reach it.
            if(ptIsOnVertex)
            {
                if(_verticesSelected.Contains(pointOnLine))
                {
                    if (_verticesSelected.Last() != pointOnLine //If not the last vertex in the total polyline...
                        && snappedSegmentID == _previousSegments.Last()) //AND is walking to the same segment...
                    {
                        CollectionUtil.RemoveLast(_verticesSelected);
                        CollectionUtil.RemoveLast(_previousSegments);
                        vertexChange = true;
                    }
                    else
                    {
                        SecondPointSet?.Invoke();
                        return; //If it is the last vertex, must have finished a closed polygon
                    }
                }
                else
                {
                    _previousSegments.Add(snappedSegmentID);

                    _verticesSelected.Add(pointOnLine);
                    vertexChange = true;
                }
            }
            else if(_previousSegments.Any())
            {
                // Off a vertex, moving back onto the segment that led to the newest vertex undoes
                // that step; e.g. a path A,B that reached B via segment 5, with a snap inside
                // segment 5, pops B and its segment.
                if (snappedSegmentID == _previousSegments.Last())
                {
                    CollectionUtil.RemoveLast(_verticesSelected);
                    CollectionUtil.RemoveLast(_previousSegments);

                    vertexChange = true;
                }
            }

            // Candidates are rebuilt only when the path changed, from its newest vertex; while the
            // point only slides along a segment, the current candidates are kept.
            if(vertexChange)
            {
                setSegmentCandidates(_verticesSelected.Last(), Tuple.Create(snapPointIndex, _secondPointNode));
            }
            
            SecondPointSet?.Invoke();
        }

        /// <summary>
        /// A segment qualifies when either end equals ptToCheck, or when either end is reported as
        /// connected to the (node, index) vertex in pointDefinition.
        /// </summary>
        protected void setSegmentCandidates(LORRAVIA2DPoint ptToCheck, Tuple<int, Polyline2DNode> pointDefinition)
        {
            _segmentCandidates.Clear();

            for (var segmentID = 0; segmentID < _segmentsForFirstPoint.Count; segmentID++)
            {
                var segment = _segmentsForFirstPoint[segmentID];
                if(segment.Vertex1 == ptToCheck || segment.Vertex2 == ptToCheck
                    || _vertexConnections.AreVerticesConnected(segment.PolylineNode, segment.Vertex1Index, pointDefinition.Item2, pointDefinition.Item1)
                    || _vertexConnections.AreVerticesConnected(segment.PolylineNode, segment.Vertex2Index, pointDefinition.Item2, pointDefinition.Item1))
                {
                    _segmentCandidates.Add(segmentID);
                }
            }
        }

        /// <summary>
        /// Appends one PolylineSegment for each segment index from 0 to GetNumSegments() - 1 of
        /// every returned polyline node; the list is not cleared first.
        /// </summary>
        public void BeginPolyConstruction()
        {
            foreach(var node in _database.GetNodes(typeof(Polyline2DNode), true).OfType<Polyline2DNode>())
            {
                for(int i=0;i<node.Polyline.GetNumSegments();i++)
                {
                    _modelSegments.Add(new PolylineSegment(node, i));
                }
            }
        }

        /// <summary>
        /// Copies the selected vertices, so reading the polyline does not change the path; the live
        /// second point is added at the end when one is set.
        /// </summary>
        public LORRAVIA2DPolyline GetPolyline()
        {
            var points = new List<LORRAVIA2DPoint>(_verticesSelected);
            if(SecondPoint != null)
            {
                points.Add(SecondPoint);
            }
            return new LORRAVIA2DPolyline(points, false);
        }

        /// <summary>
        /// Sets only FirstPoint and its node; the segment index and the path lists are left as they
        /// are.
        /// </summary>
        public void AttachToVertex(Tuple<Polyline2DNode, int> vertexToAttach)
        {
            FirstPoint = vertexToAttach.Item1.Polyline.GetVertex(vertexToAttach.Item2);
            _firstPointNode = vertexToAttach.Item1;
        }

        /// <summary>
        /// With two or more vertices, the first becomes FirstPoint and the first path entry, the
        /// middle ones follow it, and the last becomes SecondPoint outside the path, as GetPolyline
        /// expects; e.g. four vertices give a path of three plus SecondPoint. With fewer than two
        /// vertices, nothing changes.
        /// </summary>
        public void AttachToVertices(List<Tuple<Polyline2DNode, int>> verticesToAttach)
        {
            if (verticesToAttach.Count > 1)
            {
                var firstVertex = verticesToAttach.First();
                FirstPoint = firstVertex.Item1.Polyline.GetVertex(firstVertex.Item2);
                _firstPointNode = firstVertex.Item1;

                _verticesSelected.Add(FirstPoint);

                for (int v = 1; v < verticesToAttach.Count - 1; v++)
                {
                    var vertex = verticesToAttach[v];
                    _verticesSelected.Add(vertex.Item1.Polyline.GetVertex(vertex.Item2));
                }

                var secondVertex = verticesToAttach.Last();
                SecondPoint = secondVertex.Item1.Polyline.GetVertex(secondVertex.Item2);
                _secondPointNode = secondVertex.Item1;
            }
        }

        /// <summary>
        /// A chain of (node, vertex index) pairs grown by joining segments end to end; only its
        /// first and last entries take part in joins.
        /// </summary>
        protected struct SegmentBuilder
        {
            public List<Tuple<Polyline2DNode, int>> CurrentVertices;

            Tuple<Polyline2DNode, int> firstVertex
            {
                get
                {
                    return CurrentVertices.First();
                }
            }
            Tuple<Polyline2DNode, int> secondVertex
            {
                get
                {
                    return CurrentVertices.Last();
                }
            }
            /// <summary>
            /// Starts the chain with both ends of one segment, vertices i and i + 1 of the node.
            /// </summary>
            public SegmentBuilder(Tuple<Polyline2DNode, int> firstSegment)
            {
                CurrentVertices = new List<Tuple<Polyline2DNode, int>>(2);
                CurrentVertices.Add(Tuple.Create(firstSegment.Item1, firstSegment.Item2));
                CurrentVertices.Add(Tuple.Create(firstSegment.Item1, firstSegment.Item2 + 1));
            }

            /// <summary>
            /// Tests the four end pairings in order and joins at the first connected one, reversing
            /// this chain where needed so the joined ends meet in the middle. E.g. with A..B and
            /// C..D where A connects to C, the result is B..A,C..D; both joined vertices are kept.
            /// </summary>
            public bool TryAddSegment(SegmentBuilder otherSegment, ConnectedVertices vertexConnections)
            {
                if(vertexConnections.AreVerticesConnected(firstVertex, otherSegment.firstVertex))
                {
                    CurrentVertices.Reverse();
                    CurrentVertices.AddRange(otherSegment.CurrentVertices);
                    return true;
                }
                if (vertexConnections.AreVerticesConnected(firstVertex, otherSegment.secondVertex))
                {
                    CurrentVertices.InsertRange(0, otherSegment.CurrentVertices);
                    return true;
                }
                if (vertexConnections.AreVerticesConnected(secondVertex, otherSegment.firstVertex))
                {
                    CurrentVertices.AddRange(otherSegment.CurrentVertices);
                    return true;
                }
                if (vertexConnections.AreVerticesConnected(secondVertex, otherSegment.secondVertex))
                {
                    CurrentVertices.Reverse();
                    CurrentVertices.InsertRange(0, otherSegment.CurrentVertices);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Keys that are not polyline nodes are ignored, and each selected segment index starts its
        /// own chain.
        /// </summary>
        public static List<List<Tuple<Polyline2DNode, int>>> GetNewLinesFromConnectedSegments(Dictionary<CAD2DGeometryNode, HashSet<int>> selectedSegments, ConnectedVertices vertexConnections)
        {
            var segments = new List<SegmentBuilder>();
            
            foreach(var selectedNode in selectedSegments)
            {
                var polyNode = selectedNode.Key as Polyline2DNode;
                if(polyNode != null)
                {
                    foreach (var segmentID in selectedNode.Value)
                    {
                        segments.Add(new SegmentBuilder(Tuple.Create(polyNode, segmentID)));
                    }
                }
            }

            //Join segements
            bool moreSegmentsToClean = true;
            // Each pass merges the first joinable pair, scanning a then b, removes the absorbed
            // chain and restarts. Passes repeat until a full scan finds nothing, which costs
            // roughly cubic time in the number of segments.
            while(moreSegmentsToClean)
            {
                moreSegmentsToClean = false;
                var segmentToRemove = -1;
                for (int a = 0; a < segments.Count - 1; a++)
                {
                    for (int b = a + 1; b < segments.Count; b++)
                    {
                        // TryAddSegment changes segments[a]'s list in place, so the merge persists
                        // even though the indexer returns a struct copy.
                        if (segments[a].TryAddSegment(segments[b], vertexConnections))
                        {
                            segmentToRemove = b;
                            break;
                        }
                    }
                    
                    // Only one merge happens per pass, because removing b shifts every later
                    // index.
                    if(segmentToRemove >= 0)
                    {
                        break;
                    }
                }

                if(segmentToRemove >= 0)
                {
                    moreSegmentsToClean = true;
                    segments.RemoveAt(segmentToRemove);
                }
            }

            return segments.Select(sb => sb.CurrentVertices).ToList();
        }
    }
}
