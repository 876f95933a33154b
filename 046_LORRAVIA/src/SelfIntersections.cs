/*
 * Finds which triangles of an indexed triangle mesh intersect one another and groups them into
 * connected clusters. The constructor turns a relative tolerance into an absolute one, using
 * either a given domain size or the diagonal of the mesh's bounding box, and every later proximity
 * and side test reads that tolerance. getIntersectingTriangleIndices sweeps the triangles once,
 * using an R-tree of bounding boxes to pick candidate earlier triangles. It hands each candidate
 * pair to doTrianglesIntersect, which counts shared or coincident vertices and then picks a
 * geometric test for 0, 1, 2 or 3 shared vertices. Contact points from the pair tests are appended
 * to a list the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using Dallatix.RTree;

namespace LORRAVIA
{
    public class SelfIntersections
    {
        /// <summary>
        /// Scaled by the domain size to give the absolute tolerance; for example, a mesh whose
        /// bounding diagonal is 500 gets a tolerance of 5E-06.
        /// </summary>
        public const double DEFAULT_RELATIVE_TOLERANCE = 1E-08;
        
        /// <summary>
        /// Length that scales the relative tolerance: either the positive value passed in, or the
        /// diagonal of the box around all vertices that some triangle references.
        /// </summary>
        private double _domainSize;
        private double _tolerance;
        /// <summary>
        /// Squared tolerance, compared with squared distances and with products of two side values,
        /// so no square root is needed.
        /// </summary>
        private double _toleranceSq;

        private IList<Point3D> _vertices;
        /// <summary>
        /// Each entry holds three vertex indices into _vertices; only the first three elements of
        /// each array are read.
        /// </summary>
        private IList<int[]> _triangles;

        public SelfIntersections(IList<Point3D> vertices, IList<int[]> triangles, double domainSize = -1.0, double relativeTolerance = DEFAULT_RELATIVE_TOLERANCE)
        {
            _vertices = vertices;
            _triangles = triangles;

            // A non-positive domainSize, such as the default -1, means the size is measured from
            // the mesh itself.
            if (0.0 < domainSize)
            {
                _domainSize = domainSize;
            }
            else
            {
                // Only vertices referenced by some triangle widen this box, so unreferenced
                // entries in _vertices don't affect the tolerance; vertices spanning (0,0,0) to
                // (3,4,0) give a domain size of 5.
                Point3D minDomain = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                Point3D maxDomain = new Point3D(double.MinValue, double.MinValue, double.MinValue);

                for (int ti = 0; ti < _triangles.Count; ti++)
                {
                    for (int vi = 0; vi < 3; vi++)
                    {
                        minDomain.X = Math.Min(minDomain.X, _vertices[_triangles[ti][vi]].X);
                    }
                    for (int vi = 0; vi < 3; vi++)
                    {
                        minDomain.Y = Math.Min(minDomain.Y, _vertices[_triangles[ti][vi]].Y);
                    }
                    for (int vi = 0; vi < 3; vi++)
                    {
                        minDomain.Z = Math.Min(minDomain.Z, _vertices[_triangles[ti][vi]].Z);
                    }

                    for (int vi = 0; vi < 3; vi++)
                    {
                        maxDomain.X = Math.Max(maxDomain.X, _vertices[_triangles[ti][vi]].X);
                    }
                    for (int vi = 0; vi < 3; vi++)
                    {
                        maxDomain.Y = Math.Max(maxDomain.Y, _vertices[_triangles[ti][vi]].Y);
                    }
                    for (int vi = 0; vi < 3; vi++)
                    {
                        maxDomain.Z = Math.Max(maxDomain.Z, _vertices[_triangles[ti][vi]].Z);
                    }
                }

                _domainSize = minDomain.DistanceTo(maxDomain);
            }

            // With a domain of 5 and the default relative tolerance this gives 5E-08, and 2.5E-15
            // when squared.
            _tolerance = relativeTolerance * _domainSize;
            _toleranceSq = _tolerance * _tolerance;
        }

        /// <summary>
        /// Returns clusters of triangle indices, where two triangles share a cluster when a chain
        /// of intersecting pairs links them; a triangle that intersects nothing is in no cluster.
        /// One point list is appended to allIntersections for each intersecting pair that produced
        /// points, and the list is not cleared first.
        /// </summary>
        public HashSet<HashSet<int>> getIntersectingTriangleIndices(List<List<Point3D>> allIntersections)
        {
            HashSet<HashSet<int>> results = new HashSet<HashSet<int>>();
            // Maps each clustered triangle to the set object it currently belongs to; HashSet has
            // no value equality, so sets are found by reference and growing one in place keeps it
            // findable in results.
            Dictionary<int, HashSet<int>> resultsLookup = new Dictionary<int, HashSet<int>>();

            RTree<int> rTree = new RTree<int>();

            // Each triangle is tested only against triangles already inserted into the tree, so
            // every pair is checked once and no triangle is paired with itself.
            for (int ti = 0; ti < _triangles.Count; ti++)
            {
                Point3D minPoint = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                Point3D maxPoint = new Point3D(double.MinValue, double.MinValue, double.MinValue);
                for (int vi = 0; vi < 3; vi++)
                {
                    minPoint.X = Math.Min(minPoint.X, _vertices[_triangles[ti][vi]].X);
                }
                for (int vi = 0; vi < 3; vi++)
                {
                    minPoint.Y = Math.Min(minPoint.Y, _vertices[_triangles[ti][vi]].Y);
                }
                for (int vi = 0; vi < 3; vi++)
                {
                    minPoint.Z = Math.Min(minPoint.Z, _vertices[_triangles[ti][vi]].Z);
                }

                for (int vi = 0; vi < 3; vi++)
                {
                    maxPoint.X = Math.Max(maxPoint.X, _vertices[_triangles[ti][vi]].X);
                }
                for (int vi = 0; vi < 3; vi++)
                {
                    maxPoint.Y = Math.Max(maxPoint.Y, _vertices[_triangles[ti][vi]].Y);
                }
                for (int vi = 0; vi < 3; vi++)
                {
                    maxPoint.Z = Math.Max(maxPoint.Z, _vertices[_triangles[ti][vi]].Z);
                }

                // Axis-aligned box of the triangle, given as x and y bounds followed by z bounds,
                // in the order this Rectangle constructor takes them.
                Rectangle rTreeRect = new Rectangle(minPoint.X, minPoint.Y, maxPoint.X, maxPoint.Y, minPoint.Z, maxPoint.Z);
                // Candidates are earlier triangles whose boxes overlap this one; box overlap alone
                // proves nothing, so the exact test follows.
                var nbh = rTree.Intersects(rTreeRect);

                foreach(int nti in nbh)
                {
                    // A fresh list per pair, so only this pair's points are recorded.
                    List<Point3D> triangleIntersection = new List<Point3D>();
                    if(doTrianglesIntersect(ti, nti, triangleIntersection))
                    {
                        HashSet<int> result, thisSet;

                        // Make sure the neighbour has a cluster, starting one that holds just
                        // itself if it has none.
                        if (!resultsLookup.TryGetValue(nti, out result))
                        {
                            result = new HashSet<int>();

                            result.Add(nti);
                            results.Add(result);
                            resultsLookup.Add(nti, result);
                        }

                        // If ti already belongs to a different cluster, that cluster is merged
                        // into the neighbour's. With clusters {1,4} and {2,5}, ti=5 and nti=4, the
                        // result is {1,2,4,5}; the old set leaves results and each of its members
                        // is repointed.
                        if (resultsLookup.TryGetValue(ti, out thisSet))
                        {
                            if (thisSet != result)
                            {
                                result.UnionWith(thisSet);
                                results.Remove(thisSet);
                                foreach (int mergedIndex in thisSet)
                                {
                                    resultsLookup[mergedIndex] = result;
                                }
                            }
                        }
                        else
                        {
                            result.Add(ti);
                            resultsLookup.Add(ti, result);
                        }

                        // Pairs decided by the coplanar polygon test add no points, so they join
                        // clusters without adding an entry to allIntersections.
                        if (triangleIntersection.Any())
                        {
                            allIntersections.Add(triangleIntersection);
                        }
                    }
                }

                // Inserted only after testing, so ti never finds itself as a candidate.
                rTree.Add(rTreeRect, ti);
            }

            return results;
        }

        /// <summary>
        /// Decides whether two triangles of the mesh intersect, and appends contact points to
        /// triangleIntersection when some are found. Vertices count as shared when their indices
        /// are equal or their positions are closer than the tolerance.
        /// </summary>
        public bool doTrianglesIntersect(int thisTriIndex, int otherTriIndex, List<Point3D> triangleIntersection)
        {
            // Number of this triangle's vertices matched to some vertex of the other triangle,
            // from 0 to 3; it selects the case below.
            int duplicateFlag = 0;
            int[] thisTriDuplicates = new int[3];
            // thisTriDuplicates[i] holds the index in the other triangle that matches this
            // triangle's vertex i, or -1; only the first match for each vertex is taken.
            for (int i = 0; i < 3; i++)
            {
                thisTriDuplicates[i] = -1;

                for (int j = 0; j < 3; j++)
                {
                    if (_triangles[thisTriIndex][i] == _triangles[otherTriIndex][j])
                    {
                        thisTriDuplicates[i] = j;

                        duplicateFlag++;
                        break;
                    }
                    else if (Point3D.DistanceSquared(_vertices[_triangles[thisTriIndex][i]], _vertices[_triangles[otherTriIndex][j]]) < _toleranceSq)
                    {
                        thisTriDuplicates[i] = j;

                        duplicateFlag++;
                        break;
                    }
                }
            }

            // The same matching in the reverse direction fills otherTriDuplicates without
            // counting; under the distance tolerance the two directions need not mark the same
            // number of vertices.
            int[] otherTriDuplicates = new int[3];
            for (int i = 0; i < 3; i++)
            {
                otherTriDuplicates[i] = -1;

                for (int j = 0; j < 3; j++)
                {
                    if (_triangles[thisTriIndex][j] == _triangles[otherTriIndex][i])
                    {
                        otherTriDuplicates[i] = j;
                        break;
                    }
                    else if (Point3D.DistanceSquared(_vertices[_triangles[thisTriIndex][j]], _vertices[_triangles[otherTriIndex][i]]) < _toleranceSq)
                    {
                        otherTriDuplicates[i] = j;
                        break;
                    }
                }
            }

            bool result = false;
            switch (duplicateFlag)
            {
                // No shared vertices: coplanar triangles get a 2D overlap test, and all other
                // pairs get an edge-against-plane crossing test.
                case 0:

                    // Holds the vertex positions of this triangle at index 0 and of the other
                    // triangle at index 1.
                    var otherTriSides = new List<Point3D>[] 
                    {
                        _triangles[thisTriIndex].Select(vi => _vertices[vi]).ToList(),
                        _triangles[otherTriIndex].Select(vi => _vertices[vi]).ToList()
                    };

                    var result0_commonPlane = new SingleItemBuffer<Plane>();
                    // All six positions, with Union dropping exact duplicates, are checked for
                    // lying in one plane within the tolerance; when they do, that plane is
                    // returned in the buffer.
                    bool complanar = Geometer.IsCoplanar(otherTriSides[0].Union(otherTriSides[1]), _tolerance, result0_commonPlane);

                    if(complanar)
                    {
                        List<Point2D> projTri0 = otherTriSides[0].Select(v => result0_commonPlane.Value.Project(v)).ToList();
                        List<Point2D> projTri1 = otherTriSides[1].Select(v => result0_commonPlane.Value.Project(v)).ToList();

                        // The coplanar branch gives a verdict but records no points.
                        result = Geometer.DoPolygonsIntersect(projTri0, projTri1);
                    }
                    else
                    {
                        // Runs twice with the roles swapped, testing the edges of triangle i
                        // against the plane of triangle j, so a crossing found from either side is
                        // enough.
                        for (int i = 0; i < 2; i++)
                        {
                            int j = (i + 1) % 2;

                            List<Point3D> intersectionPoints = new List<Point3D>();
                            for (int I = 0; I < 3; I++)
                                Geometer.lineSegmentPlaneIntersection(otherTriSides[i][I], otherTriSides[i][(I + 1) % 3], otherTriSides[j][0], otherTriSides[j][1], otherTriSides[j][2], intersectionPoints);

                            Plane secondaryPlane = new Plane(otherTriSides[j][0], otherTriSides[j][1], otherTriSides[j][2]);

                            List<Point2D> projTri = otherTriSides[j].Select(v => secondaryPlane.Project(v)).ToList();
                            List<Point2D> projEdges = intersectionPoints.Select(v => secondaryPlane.Project(v)).ToList();

                            // A crossing point that falls inside triangle j, both projected onto
                            // j's plane and tested with the tolerance, proves the triangles meet;
                            // all crossing points of this pass are then recorded.
                            for (int k = 0; k < projEdges.Count; k++)
                            {
                                if (Geometer.InsidePolygon(projEdges[k], projTri, 1, _tolerance))
                                {
                                    result = true;
                                    triangleIntersection.AddRange(intersectionPoints);

                                    break;
                                }
                            }

                            if (result) break;
                        }
                    }

                    break;
                // One shared vertex: the edge of this triangle opposite that vertex is tested
                // against the wedge that the other triangle forms at the shared vertex.
                case 1:

                    // Ends up holding this triangle's shared vertex, while its two unmatched
                    // vertices fill disjointVertices.
                    Point3D edgeIntersectionPoint = null;
                    Point3D[] disjointVertices = new Point3D[2];
                    for (int i = 0; i < 3; i++)
                    {
                        if (thisTriDuplicates[i] < 0)
                        {
                            if (disjointVertices[0] == null)
                                disjointVertices[0] = _vertices[_triangles[thisTriIndex][i]];
                            else if (disjointVertices[1] == null)
                                disjointVertices[1] = _vertices[_triangles[thisTriIndex][i]];
                        }
                        else
                        {
                            edgeIntersectionPoint = _vertices[_triangles[thisTriIndex][i]];
                        }
                    }

                    Point3D[] disjointVerticesOther = new Point3D[2];
                    for (int i = 0; i < 3; i++)
                    {
                        if (otherTriDuplicates[i] < 0)
                        {
                            if (disjointVerticesOther[0] == null)
                                disjointVerticesOther[0] = _vertices[_triangles[otherTriIndex][i]];
                            else if (disjointVerticesOther[1] == null)
                                disjointVerticesOther[1] = _vertices[_triangles[otherTriIndex][i]];
                        }
                    }

                    // Both unmatched vertices of the other triangle are needed to bound the wedge;
                    // if the reverse matching marked more than one vertex, the pair is reported as
                    // not intersecting.
                    if(disjointVerticesOther[0] != null && disjointVerticesOther[1] != null)
                    {
                        // The vector built from the other triangle's three vertices serves as its
                        // plane normal; when Normalize returns false the pair is reported as not
                        // intersecting.
                        Vector3D triNormal = new Vector3D(_vertices[_triangles[otherTriIndex][0]], _vertices[_triangles[otherTriIndex][1]], _vertices[_triangles[otherTriIndex][2]]);
                        if(triNormal.Normalize())
                        {
                            Plane otherTriPlane = new Plane(_vertices[_triangles[otherTriIndex][0]], triNormal);
                            double[] sides = new double[2]
                            {
                            otherTriPlane.DistanceTo(disjointVertices[0]),
                            otherTriPlane.DistanceTo(disjointVertices[1])
                            };

                            // A product of at most 0 means the opposite edge's ends lie on
                            // different sides of the plane, or one end touches it, so the edge can
                            // reach the other triangle; distances 0.3 and -0.1 give -0.03 and
                            // continue, while 0.3 and 0.2 stop here.
                            if (sides[0] * sides[1] <= 0)
                            {
                                List<Point3D> intersectionPoints = new List<Point3D>();
                                Geometer.lineSegmentPlaneIntersection(disjointVertices[0], disjointVertices[1], _vertices[_triangles[otherTriIndex][0]], _vertices[_triangles[otherTriIndex][1]], _vertices[_triangles[otherTriIndex][2]], intersectionPoints);

                                Point2D projEdgeIntersectionPoint = otherTriPlane.Project(edgeIntersectionPoint);
                                Point2D[] projDisjointVerticesOther = disjointVerticesOther.Select(v => otherTriPlane.Project(v)).ToArray<Point2D>();
                                List<Point2D> projIntersectionPoints = intersectionPoints.Select(v => otherTriPlane.Project(v)).ToList<Point2D>();

                                // edgePatternLine[i] is the side of the other triangle's remaining
                                // vertex relative to the line from the shared vertex through its
                                // vertex i. A point is inside the wedge when, for both lines, its
                                // own side times this value is not below -_toleranceSq.
                                double[] edgePatternLine = new double[2]
                                {
                                Geometer.sideOfEdge(projEdgeIntersectionPoint, projDisjointVerticesOther[0], projDisjointVerticesOther[1]),
                                Geometer.sideOfEdge(projEdgeIntersectionPoint, projDisjointVerticesOther[1], projDisjointVerticesOther[0])
                                };

                                // Two crossing points, so the edge's trace in the plane is a
                                // segment.
                                if (projIntersectionPoints.Count == 2)
                                {
                                    double[][] intersectionPattern = new double[2][];
                                    for (int i = 0; i < 2; i++)
                                    {
                                        intersectionPattern[i] = new double[2];
                                        for (int j = 0; j < 2; j++)
                                        {
                                            intersectionPattern[i][j] = Geometer.sideOfEdge(projEdgeIntersectionPoint, projDisjointVerticesOther[i], projIntersectionPoints[j]);
                                        }
                                    }

                                    // If both points fall outside the same bounding line, the
                                    // segment misses the wedge.
                                    if ((edgePatternLine[0] * intersectionPattern[0][0] < -_toleranceSq && edgePatternLine[0] * intersectionPattern[0][1] < -_toleranceSq) ||
                                        (edgePatternLine[1] * intersectionPattern[1][0] < -_toleranceSq && edgePatternLine[1] * intersectionPattern[1][1] < -_toleranceSq))
                                    {
                                        // NOTE: does not intersect
                                    }
                                    else
                                    {
                                        // If either crossing point lies inside both bounding
                                        // lines, it lies in the wedge.
                                        if ((edgePatternLine[0] * intersectionPattern[0][0] >= -_toleranceSq && edgePatternLine[1] * intersectionPattern[1][0] >= -_toleranceSq) ||
                                            (edgePatternLine[0] * intersectionPattern[0][1] >= -_toleranceSq && edgePatternLine[1] * intersectionPattern[1][1] >= -_toleranceSq))
                                        {
                                            result = true;
                                            triangleIntersection.AddRange(intersectionPoints);
                                        }
                                        else
                                        {
                                            // Otherwise the points lie on either side of the
                                            // wedge. The segment's line is intersected with each
                                            // bounding line as unbounded lines, and the reported
                                            // parameter must be at least -_tolerance for both;
                                            // when LineIntersection returns 0 the entry keeps its
                                            // default of 0, which passes.
                                            double[] edgeLineDist = new double[2];
                                            for (int i = 0; i < 2; i++)
                                            {
                                                SingleItemBuffer<double> iX = new SingleItemBuffer<double>();
                                                SingleItemBuffer<double> iY = new SingleItemBuffer<double>();
                                                SingleItemBuffer<double> ilineParam = new SingleItemBuffer<double>();
                                                SingleItemBuffer<double> iparam0 = new SingleItemBuffer<double>();

                                                if (Geometer.LineIntersection(projEdgeIntersectionPoint.X, projEdgeIntersectionPoint.Y, projDisjointVerticesOther[i].X, projDisjointVerticesOther[i].Y, projIntersectionPoints[0].X, projIntersectionPoints[0].Y, projIntersectionPoints[1].X, projIntersectionPoints[1].Y, iX, iY, ilineParam, _tolerance, iparam0, Geometer.LineType.Line) != 0)
                                                {
                                                    edgeLineDist[i] = ilineParam.Value;
                                                }
                                            }

                                            if (-_tolerance <= edgeLineDist[0] && -_tolerance <= edgeLineDist[1])
                                            {
                                                result = true;
                                                triangleIntersection.AddRange(intersectionPoints);
                                            }
                                        }
                                    }
                                }
                                else if (projIntersectionPoints.Count == 1)
                                {
                                    // A single crossing point must lie inside the wedge for both
                                    // bounding lines, within the tolerance.
                                    double[] edgeLineDist = new double[2];
                                    for (int i = 0; i < 2; i++)
                                    {
                                        edgeLineDist[i] = Geometer.sideOfEdge(projEdgeIntersectionPoint, projDisjointVerticesOther[i], projIntersectionPoints[0]);
                                    }

                                    double[] edgePatternSide = new double[2]
                                {
                                edgePatternLine[0] * edgeLineDist[0],
                                edgePatternLine[1] * edgeLineDist[1]
                                };

                                    if (-_toleranceSq < edgePatternSide[0] && -_toleranceSq < edgePatternSide[1])
                                    {
                                        result = true;
                                        triangleIntersection.AddRange(intersectionPoints);
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Two shared vertices form a common edge. A hit is reported only when this
                // triangle's free vertex lies in the other triangle's plane and on the same side
                // of the common edge as the other triangle's free vertex, so the two triangles
                // fold onto each other.
                case 2:
                {
                    int triPointIndex = -1;
                    for (int i = 0; i < 3; i++)
                    {
                        if (thisTriDuplicates[i] < 0)
                        {
                            triPointIndex = i;
                            break;
                        }
                    }

                    // Despite its name, this holds the other triangle's unmatched vertex index; if
                    // the reverse matching marked all three vertices it stays -1 and the pair is
                    // not reported.
                    int thisTriDisjointIndex = -1;
                    for (int i = 0; i < 3; i++)
                    {
                        if (otherTriDuplicates[i] < 0)
                        {
                            thisTriDisjointIndex = i;
                            break;
                        }
                    }

                    if (triPointIndex != -1 && thisTriDisjointIndex != -1)
                    {
                        Point3D p = _vertices[_triangles[thisTriIndex][triPointIndex]];

                        Vector3D triNormal = new Vector3D(_vertices[_triangles[otherTriIndex][0]], _vertices[_triangles[otherTriIndex][1]], _vertices[_triangles[otherTriIndex][2]]);
                        if (triNormal.Normalize())
                        {
                            Plane otherTriPlane = new Plane(_vertices[_triangles[otherTriIndex][0]], triNormal);
                            if (Math.Abs(otherTriPlane.DistanceTo(p)) < _tolerance)
                            {
                                Point2D projP = otherTriPlane.Project(p);
                                Point2D[] projOtherTri = _triangles[otherTriIndex].Select(vi => otherTriPlane.Project(_vertices[vi])).ToArray<Point2D>();

                                // p0 and p1 are the two remaining vertex indices, which form the
                                // shared edge; unmatched index 2 gives 0 and 1.
                                int p0 = (thisTriDisjointIndex + 1) % 3;
                                int p1 = (thisTriDisjointIndex + 2) % 3;

                                double sideP = Geometer.sideOfEdge(projOtherTri[p0], projOtherTri[p1], projP);
                                double sideVert = Geometer.sideOfEdge(projOtherTri[p0], projOtherTri[p1], projOtherTri[thisTriDisjointIndex]);

                                // A product above -_toleranceSq means the same side, so the
                                // triangles overlap; opposite sides is an ordinary pair of
                                // triangles sharing an edge.
                                if (-_toleranceSq < sideP * sideVert)
                                {
                                    result = true;
                                    triangleIntersection.AddRange(_triangles[thisTriIndex].Select(vi => _vertices[vi]));
                                }
                            }
                        }
                    }

                    break;
                }
                // All three vertices are shared, so the triangles coincide and this triangle's
                // positions are recorded as the contact.
                case 3:
                    result = true;
                    triangleIntersection.AddRange(_triangles[thisTriIndex].Select(vi => _vertices[vi]));

                    break;
                default:
                    break;
            }

            return result;
        }
    }
}
