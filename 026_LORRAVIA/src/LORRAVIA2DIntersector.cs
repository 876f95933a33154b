using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Intersection points along one segment of a polyline. The three lists stay parallel: the same
    /// index gives the point, its relative distance and its UID.
    /// </summary>
    public class ListLORRAVIA2DIntersectionPoint
    {
        private List<LORRAVIA2DPoint> _points = new List<LORRAVIA2DPoint>();
        private List<double> _relativeIntersectionDistance = new List<double>();
        private List<string> _pointUIDs = new List<string>();
        public string Vertex1UID;
        public string Vertex2UID;

        /// <summary>
        /// The segment start point is stored at distance 0.0 under vertex1UID. Vertex2UID (the
        /// segment end) is only kept as a field and is never part of the lists, so the end point is
        /// never inserted.
        /// </summary>
        public ListLORRAVIA2DIntersectionPoint(LORRAVIA2DPoint pt, string vertex1UID, string vertex2UID)
        {
            _points.Add(pt);
            _relativeIntersectionDistance.Add(0.0);
            _pointUIDs.Add(vertex1UID);
            Vertex1UID = vertex1UID;
            Vertex2UID = vertex2UID;
        }

        /// <summary>
        /// Keeps points ordered by relative distance along the segment; index 0 is the segment
        /// start and is never replaced. A point within eps of a neighbour is not inserted; the
        /// neighbour's UID is returned instead, so both crossing segments map to one shared vertex.
        /// </summary>
        public void InsertPointSortedAndNoDuplicates(LORRAVIA2DPoint pt, double relativeIntersectionDistance, double eps, out string intersectedUID)
        {
            var isAdded = false;
            intersectedUID = null;
            for (int i = 1; i < _points.Count; i++)
            {
                // Inserts before the first entry whose distance is not smaller. Example: with
                // distances {0, 0.4, 0.8}, a new point at 0.6 goes to index 2, between 0.4 and
                // 0.8.
                if (relativeIntersectionDistance - _relativeIntersectionDistance[i] <= 0)
                {
                    // The candidate is compared with both neighbours at the insertion slot, since
                    // a near-equal point may lie on either side of the new distance.
                    if (!pt.IsEqualTo(_points[i], eps)) // do not insert any duplicates
                    {
                        if (!pt.IsEqualTo(_points[i - 1], eps)) // do not insert any duplicates
                        {
                            _points.Insert(i, pt);
                            _relativeIntersectionDistance.Insert(i, relativeIntersectionDistance);
                            intersectedUID = Guid.NewGuid().ToString();
                            _pointUIDs.Insert(i, intersectedUID);
                        }
                        else
                        {
                            intersectedUID = _pointUIDs[i - 1];
                        }
                    }
                    else
                    {
                        intersectedUID = _pointUIDs[i];
                    }
                    
                    isAdded = true;
                    break;
                }
            }

            // The distance is larger than every stored one, so the point belongs at the end unless
            // it matches the current last point.
            if (!isAdded)
            {
                if (!pt.IsEqualTo(_points.Last(), eps)) // do not insert any duplicates
                {
                    _points.Add(pt);
                    _relativeIntersectionDistance.Add(relativeIntersectionDistance);
                    intersectedUID = Guid.NewGuid().ToString();
                    _pointUIDs.Add(intersectedUID);
                } else
                {
                    intersectedUID = _pointUIDs.Last();
                }
            }
        }

        public bool AnyIntersected()
        {
            return _points.Count > 1; // There must be at least two points because the first point will always be in the list
        }

        public int GetNumPoints() { return _points.Count; }

        public IntersectedPoint GetIntersectedPoint(int index)
        {
            return new IntersectedPoint(_points[index]);
        }

        public double GetIntersectionRelativeDistance(int index)
        {
            return _relativeIntersectionDistance[index];
        }

        public string GetIntersectionUID(int index)
        {
            return _pointUIDs[index];
        }
    }

    /// <summary>
    /// One entry per segment of the base polyline. The entry at index i covers the points i to i+1,
    /// and segment i's Vertex2UID is the same string as segment i+1's Vertex1UID.
    /// </summary>
    public class PolylineIntersectionPoints : List<ListLORRAVIA2DIntersectionPoint>
    {
        private Intersecting2DPolyline _poly;
        private Polyline2DNode _nodeForPoly;
        public Intersecting2DPolyline Poly { get { return _poly; } }

        public PolylineIntersectionPoints(Intersecting2DPolyline poly, Polyline2DNode node)
        {
            _poly = poly;
            _nodeForPoly = node;

            // One UID is made per base point, so neighbouring segments share the UID of their
            // common vertex.
            List<string> vertexUIDs = new List<string>();
            var pts = _poly.BasePoints; // all points in the base polygon, including the endpoint, which is also the startpoint for closed polygons
            for (int i = 0; i < pts.Count; i++)
            {
                vertexUIDs.Add(Guid.NewGuid().ToString());
            }

            for (int i = 0; i < pts.Count - 1; i++) // the last element is not directly added but is rather added with the last array, that's why we subtract one from 'Count'-1
            {
                var ld = new ListLORRAVIA2DIntersectionPoint(pts[i], vertexUIDs[i], vertexUIDs[i + 1]);
                Add(ld);
            }
        }

        /// <summary>
        /// Resolves UIDs in the order the rebuilt polyline will have: each segment start, then its
        /// intersections by distance, then the final end vertex. The running vertexIndex must
        /// therefore match the order of the points passed to AddIntersectionPointsPreSorted.
        /// </summary>
        public void RecreatePoly(VertexIntersectionMapper intersectionMapper)
        {
            var vertexIndex = 0;

            var intersectionDict = new Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>>();
            for (int i = 0; i < Count; i++)
            {
                var intersectionList = this[i];
                intersectionMapper.ResolveUID(intersectionList.Vertex1UID, _nodeForPoly, vertexIndex++);
                var intersectionPoints = new List<Tuple<double, LORRAVIA2DPoint>>(); // important that this is not null as the nodes also check for intersections between them in case of T-joints (intersections in the end point)

                // if two intersections intersect in the same point there will be two entries with the intersections and only slightly differing relative intersection distance (the first mathing point will be used as point)
                for (int iPoint = 1; iPoint < intersectionList.GetNumPoints(); iPoint++)
                {
                    intersectionPoints.Add(new Tuple<double, LORRAVIA2DPoint>(intersectionList.GetIntersectionRelativeDistance(iPoint), intersectionList.GetIntersectedPoint(iPoint)));
                    intersectionMapper.ResolveUID(intersectionList.GetIntersectionUID(iPoint), _nodeForPoly, vertexIndex++);
                }

                // Segments with no intersections are left out of the dictionary, so its keys are
                // only the segment indices that gain points.
                if (intersectionPoints.Any())
                {
                    intersectionDict[i] = intersectionPoints;
                }
            }

            // add last vertex (right now we assume that no last vertex is an intersect. This isn't true, because at T-fittings the last node belongs to another polyline, is not unique to this polyline and is an intersection for this polyline)
            intersectionMapper.ResolveUID(this.Last().Vertex2UID, _nodeForPoly, vertexIndex);

            // recreate graph
            _poly.AddIntersectionPointsPreSorted(intersectionDict);
        }
    }

    public class LORRAVIAPolylineIntersector
    {
        /// <summary>
        /// Checks each pair of distinct segments of one open polyline. Adjacent segments are also
        /// paired, and their shared endpoint is handled through the endpoint-equality mappings.
        /// </summary>
        public void intersect(PolylineIntersectionPoints poly, double eps, VertexIntersectionMapper intersectionMapper)
        {
            if (poly.Poly.IsPolygon)
                return;
            if (poly.Poly.BasePoints.Count < 3)
                return; // forward line segments don't need to be checked for self-intersection

            for (int v1 = 0; v1 < poly.Poly.BasePoints.Count - 1; v1++)
            {
                // v2 starts at v1 + 1, so each pair is tested once and no segment is tested
                // against itself.
                for (int v2 = v1 + 1; v2 < poly.Poly.BasePoints.Count - 1; v2++)
                {
                    Get2SegmentsIntersections(poly.Poly, poly.Poly, v1, v2,  poly[v1], poly[v2], eps, intersectionMapper);
                }
            }
        }

        /// <summary>
        /// Self-intersections are inserted first when requested, so the crossings between the two
        /// polylines are sorted in with the points already there.
        /// </summary>
        public void intersect(PolylineIntersectionPoints poly1, PolylineIntersectionPoints poly2, double eps, VertexIntersectionMapper intersectionMapper, bool do_self_intersect_first = true)
        {
            // An eps of zero means "derive it"; the larger epsilon of the two polylines is used so
            // that both tolerances are covered.
            if (eps == 0)
            {
                eps = BCGeometry.GetEpsilon(poly1.Poly); // lmaxDif is preferred over eps (because it works better with the line intersector)
                eps = Math.Max(eps, BCGeometry.GetEpsilon(poly2.Poly)); // lmaxDif is prefered over eps (because it works better with the line intersector)
            }

            if (do_self_intersect_first)
            {
                if (!poly1.Poly.IsPolygon)
                {
                    intersect(poly1, eps, intersectionMapper);
                }
                if (!poly2.Poly.IsPolygon)
                {
                    intersect(poly2, eps, intersectionMapper);
                }
            }

            // epsilon environment for the point is (y1, x1-eps) for (y2, x2+eps)
            // so the black box (max horizontal point-point distance results from obtuse triangles
            //          __ _ _ _ _ _ _ _ _ _ _ _ O __          
            //         |                                     |
            //         |                          |          |
            //    m    P1                                    | m
            //   e     |       x                  |          | e
            //   t     |  X                                  P2  t
            //   e     |                          |          |  e
            //   r      ___ _ _ _ _ _ _ _ _ _ _ _ O  __|       r
            //                         l m a x
            //    For the above module it is sufficient if both modules are made on the maximum height.
            //    Or could it be that two branches intersect at distance 2 * (lmax+eps)?
            //    NO!

            // early break if we do not intersect because of the the epsilon environment
            if (poly1.Poly.GetMinX() - eps > poly2.Poly.GetMaxX() ||
                poly1.Poly.GetMaxX() + eps < poly2.Poly.GetMinX() ||
                poly1.Poly.GetMinY() - eps > poly2.Poly.GetMaxY() ||
                poly1.Poly.GetMaxY() + eps < poly2.Poly.GetMinY())
                return;

            for (int v1 = 0; v1 < poly1.Poly.BasePoints.Count - 1; v1++)
            {
                for (int v2 = 0; v2 < poly2.Poly.BasePoints.Count - 1; v2++)
                {
                    Get2SegmentsIntersections(poly1.Poly, poly2.Poly, v1, v2, poly1[v1], poly2[v2], eps, intersectionMapper);
                }
            }
        }

        /// <summary>
        /// Returns, for two given line segments (each defined by two entries in the poly vertex list), zero, one or two intersection points.
        /// When there is a single intersection point, this will always be pt 0 of the result.
        /// </summary>
        private void Get2SegmentsIntersections(Intersecting2DPolyline iPoly, Intersecting2DPolyline jPoly, 
                                               int iv1, int jv1, ListLORRAVIA2DIntersectionPoint iArInt, ListLORRAVIA2DIntersectionPoint jArInt, double eps, VertexIntersectionMapper intersectionMapper)
        {
            var polyI = iPoly.BasePoints;
            var polyJ = jPoly.BasePoints;

            // Add branches by intersection points:
            // We're going sequentially  through all lines and insert the new points in the array of points
            // This way we have two branches always implicitely in the overall polyline (except for the very first point)
            if (iv1 == polyI.Count - 1 && !iPoly.IsPolygon)
                return;
            if (jv1 == polyJ.Count - 1 && !jPoly.IsPolygon) // this relies on correct input data; consecutive duplicate points are not checked across two different lists
                return;

            var iv2 = iv1 == polyI.Count - 1 ? 0 : iv1 + 1; // take next point or first point depending on if we are at the last index
            var jv2 = jv1 == polyJ.Count - 1 ? 0 : jv1 + 1; // take next point or first point depending on if we are at the last index

            var A = polyI[iv1];
            var B = polyI[iv2];
            var C = polyJ[jv1];
            var D = polyJ[jv2];
            //some start checks like points on the same place or bounding box checks

            if (A.IsEqualTo(B, eps))
                return;
            if (C.IsEqualTo(D, eps))
                return;

            var minX = Math.Min(A.X, B.X) - eps;
            var maxX = Math.Max(A.X, B.X) + eps;
            var minX2 = Math.Min(C.X, D.X) - eps;
            var maxX2 = Math.Max(C.X, D.X) + eps;
            var minY = Math.Min(A.Y, B.Y) - eps;
            var maxY = Math.Max(A.Y, B.Y) + eps;
            var minY2 = Math.Min(C.Y, D.Y) - eps;
            var maxY2 = Math.Max(C.Y, D.Y) + eps;

            // Per-segment box rejection with eps, done before the more expensive line
            // intersection.
            if (minX > maxX2 || maxX < minX2 || minY > maxY2 || maxY < minY2)
                return;

            int odd;
            LORRAVIA2DPoint ret;
            double u1;
            double u2;

            // odd is the intersection count from LineIntersection. Here 0 is treated as the
            // collinear/overlap case and 1 as a single crossing; u1 and u2 are the relative
            // positions on AB and CD.
            odd = BCGeometry.LineIntersection(A, B, C, D, out ret, out u1, eps, out u2);

            // only IF line is collinear:
            // - 4 options for INSERT new vertex
            // - 4 options for mapping uids
            // - 2 options to mapp 1 vertex to polyJ with intersection
            // - 2 options to mapp 1 vertex to polyI with intersection
            if (odd == 0)
            {
                var isIaEqualJa = A.IsEqualTo(C, eps);
                var isIaEqualJd = A.IsEqualTo(D, eps);
                var isIbEqualJa = B.IsEqualTo(C, eps);
                var isIbEqualJd = B.IsEqualTo(D, eps);
                // Overlap case: each endpoint of one segment that lies on the other segment is
                // inserted there, unless it already coincides with an endpoint. Otherwise the
                // insertion would duplicate a vertex that the equality mappings below already
                // link.
                if (!isIaEqualJa && !isIbEqualJa) // 11-22
                {
                    // u1 is overwritten by CheckPointOnLine with the position of the tested point,
                    // so each branch uses its own relative distance.
                    if (BCGeometry.CheckPointOnLine(C, A, B, ref u1, eps))
                    {
                        LORRAVIA2DPoint retA = new LORRAVIA2DPoint(C.X, C.Y);
                        iArInt.InsertPointSortedAndNoDuplicates(retA, u1, eps, out var intersectedUID);
                        intersectionMapper.AddNewMapping(intersectedUID, jArInt.Vertex1UID);
                    }
                }

                if (!isIaEqualJd && !isIbEqualJd)  // 12-21
                {
                    if (BCGeometry.CheckPointOnLine(D, A, B, ref u1, eps))
                    {
                        LORRAVIA2DPoint retB = new LORRAVIA2DPoint(D.X, D.Y);
                        iArInt.InsertPointSortedAndNoDuplicates(retB, u1, eps, out var intersectedUID);
                        intersectionMapper.AddNewMapping(intersectedUID, jArInt.Vertex2UID);
                    }
                }

                if (!isIaEqualJa && !isIaEqualJd)  // 11-12
                {
                    if (BCGeometry.CheckPointOnLine(A, C, D, ref u1, eps))
                    {
                        LORRAVIA2DPoint retC = new LORRAVIA2DPoint(A.X, A.Y);
                        jArInt.InsertPointSortedAndNoDuplicates(retC, u1, eps, out var intersectedUID);
                        intersectionMapper.AddNewMapping(intersectedUID, iArInt.Vertex1UID);
                    }
                }

                if (!isIbEqualJa && !isIbEqualJd)   // 21-22
                {
                    if (BCGeometry.CheckPointOnLine(B, C, D, ref u1, eps))
                    {
                        LORRAVIA2DPoint retD = new LORRAVIA2DPoint(B.X, B.Y);
                        jArInt.InsertPointSortedAndNoDuplicates(retD, u1, eps, out var intersectedUID);
                        intersectionMapper.AddNewMapping(intersectedUID, iArInt.Vertex2UID);
                    }
                }

                // Endpoints that coincide are linked directly, since no new point is inserted for
                // them.
                if (isIaEqualJa)
                    intersectionMapper.AddNewMapping(iArInt.Vertex1UID, jArInt.Vertex1UID);
                if (isIaEqualJd)
                    intersectionMapper.AddNewMapping(iArInt.Vertex1UID, jArInt.Vertex2UID);
                if (isIbEqualJa)
                    intersectionMapper.AddNewMapping(iArInt.Vertex2UID, jArInt.Vertex1UID);
                if (isIbEqualJd)
                    intersectionMapper.AddNewMapping(iArInt.Vertex2UID, jArInt.Vertex2UID);
            }
            // For line intersections:
            // - 4 options for add if line since at least a shared point endpoint
            // - 4 options for mapping uids
            else if (odd == 1)
            {
                // A crossing that lands on an endpoint is not inserted into that segment, because
                // the endpoint vertex already exists; only its UID is used for the mapping.
                var isRetEqualA = ret.IsEqualTo(A, eps);
                var isRetEqualB = ret.IsEqualTo(B, eps);
                var isRetEqualC = ret.IsEqualTo(C, eps);
                var isRetEqualD = ret.IsEqualTo(D, eps);

                string intersectedUIDI = null;
                string intersectedUIDJ = null;

                if (!isRetEqualA && !isRetEqualB)
                {
                    iArInt.InsertPointSortedAndNoDuplicates(ret, u1, eps, out intersectedUIDI);
                }

                if (!isRetEqualC && !isRetEqualD)
                {
                    jArInt.InsertPointSortedAndNoDuplicates(ret, u2, eps, out intersectedUIDJ);
                }

                // Both sides got an interior point: the two new UIDs are linked.
                if (intersectedUIDI != null && intersectedUIDJ != null)
                {
                    intersectionMapper.AddNewMapping(intersectedUIDI, intersectedUIDJ);
                    return;
                } else if (intersectedUIDI != null && intersectedUIDJ == null)
                {
                    if (isRetEqualC)
                    {
                        intersectionMapper.AddNewMapping(intersectedUIDI, jArInt.Vertex1UID);
                        return;
                    } else if (isRetEqualD)
                    {
                        intersectionMapper.AddNewMapping(intersectedUIDI, jArInt.Vertex2UID);
                        return;
                    }
                }
                else if (intersectedUIDI == null && intersectedUIDJ != null)
                {
                    if (isRetEqualA)
                    {
                        intersectionMapper.AddNewMapping(intersectedUIDJ, iArInt.Vertex1UID);
                        return;
                    } else if (isRetEqualB)
                    {
                        intersectionMapper.AddNewMapping(intersectedUIDJ, iArInt.Vertex2UID);
                        return;
                    }
                }
                else if (A.IsEqualTo(C, eps))
                {
                    intersectionMapper.AddNewMapping(iArInt.Vertex1UID, jArInt.Vertex1UID);
                }
                else if (A.IsEqualTo(D, eps))
                {
                    intersectionMapper.AddNewMapping(iArInt.Vertex1UID, jArInt.Vertex2UID);
                }
                else if (B.IsEqualTo(C, eps))
                {
                    intersectionMapper.AddNewMapping(iArInt.Vertex2UID, jArInt.Vertex1UID);
                }
                else if (B.IsEqualTo(D, eps))
                {
                    intersectionMapper.AddNewMapping(iArInt.Vertex2UID, jArInt.Vertex2UID);
                }
            }
        }
    }
}
