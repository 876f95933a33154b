/*
 * Builds and edits coloured contour geometry for a triangulated surface that has a scalar value at
 * each vertex. Each source triangle can be clipped against the first supplied half-space, then
 * sliced into one polygon per value interval of a ContourRange, and each slice is ear-clipped into
 * colour triangles. contourTriangleForPolygons does the clipping and passes one or two
 * sub-triangles to contour2DTriangleForPolygons. That method calls contourTriangleInInterval and
 * interpolateInTriangle2D, then appends the results to shared dictionaries and lists while holding
 * a lock on the ContourRange. The mesh keeps three triangle sets, each with three unshared
 * vertices per triangle: the base textured Mesh, the colour triangles and the yield triangles.
 * SectionCut trims all three sets against a plane, and SplitContourPolygons packs the stored
 * polygons into batches bounded by vertex count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Mesh subclass coloured by layer that also holds contour polygons keyed by interval index
    /// plus separate colour and yield triangle lists, filled by contourTriangle or the copying
    /// constructors and trimmed by SectionCut.
    /// </summary>
    public class ContourSurfaceMesh : Mesh, IApplyTextureWhenSetAsViewedGeometry
    {
        #region ContourSurfaceMesh

        public bool is_rebuilding;

        /// <summary>
        /// Polygons grouped under the index of the ContourRange sample interval they fall in;
        /// contourTriangle appends here and CopyFrom replaces the whole dictionary.
        /// </summary>
        protected Dictionary<int, List<ContourPolygon>> _contourPolygons = new Dictionary<int, List<ContourPolygon>>();
        protected List<Point3D> _colPoints = new List<Point3D>();// store generated vertices grouped by triangle, no vertex share with others
        /// <summary>
        /// Triangle indices are absolute positions in _colPoints; cutColourTriangleBy relies on
        /// that when it reads colPoints[V1], [V2] and [V3].
        /// </summary>
        protected List<ColorTriangle> _colTris = new List<ColorTriangle>();
        protected List<Point3D> _yieldPoints = new List<Point3D>();// store generated vertices grouped by triangle, no vertex share with others
        /// <summary>
        /// Same layout as _colTris but for the yield surface, with indices into _yieldPoints.
        /// </summary>
        protected List<ColorTriangle> _yieldTris = new List<ColorTriangle>();
        #region constructor
        /// <summary>
        /// Starts as an empty plain-coloured mesh with zero-length vertex and triangle arrays, so
        /// base-class members never see null arrays; colour comes from the layer.
        /// </summary>
        public ContourSurfaceMesh() : base(natureType.ColorPlain)
        {
            Vertices = new Point3D[0];
            Triangles = new IndexTriangle[0];
            is_rebuilding = false;
            ColorMethod = colorMethodType.byLayer;
        }
        /// <summary>
        /// Copies the four lists into new list instances, so later additions by the caller do not
        /// reach this mesh; contour polygons and the base vertex and triangle arrays stay empty.
        /// </summary>
        public ContourSurfaceMesh(List<Point3D> colPoints, List<ColorTriangle> colTris, List<Point3D> yieldPoints, List<ColorTriangle> yieldTris) : this()
        {
            _colPoints = new List<Point3D>(colPoints);
            _colTris = new List<ColorTriangle>(colTris);

            _yieldPoints = new List<Point3D>(yieldPoints);
            _yieldTris = new List<ColorTriangle>(yieldTris);
        }
        /// <summary>
        /// Runs the empty constructor first so every field has a value, then CopyFrom replaces the
        /// lists and arrays with new containers built from mesh.
        /// </summary>
        public ContourSurfaceMesh(ContourSurfaceMesh mesh) : this()
        {
            CopyFrom(mesh);
        }
        #endregion

        #region contour operation
        /// <summary>
        /// Hook for subclasses: the vector returned is added to every vertex of a newly built
        /// contour polygon before it is stored; the base version returns a zero vector, so polygons
        /// stay where they were sliced.
        /// </summary>
        public virtual Vector3D getOffset(ContourPolygon poly)
        {
            return new Vector3D(0, 0, 0);
        }
        /// <summary>
        /// The base version has no range and returns null, so callers must handle a null result.
        /// </summary>
        public virtual ContourRange GetContourRange()
        {
            return null;
        }

        public int PolyCount()
        {
            return _contourPolygons.Values.Sum((List<ContourPolygon> poly) => poly.Count());
        }
        /// <summary>
        /// Polygons built by contour2DTriangleForPolygons carry a closing repeat of their first
        /// vertex, so a four-corner slice contributes 5 to this count.
        /// </summary>
        public int PolyCountVerts()
        {
            return _contourPolygons.Values.Sum((List<ContourPolygon> poly) => poly.Sum((ContourPolygon cPoly) => cPoly.Vertices.Count()));
        }

        #region contour attributes
        /// <summary>
        /// Read-only view over the live dictionary; the lists inside it can still be changed by
        /// anyone who holds them.
        /// </summary>
        public IReadOnlyDictionary<int, List<ContourPolygon>> ContourPolygons
        {
            get
            {
                return _contourPolygons;
            }
        }
        /// <summary>
        /// These views wrap the current lists; SectionCut and CopyFrom assign new lists to the
        /// fields, so a view obtained earlier keeps showing the old list.
        /// </summary>
        public IReadOnlyList<Point3D> ColPoints
        {
            get
            {
                return _colPoints;
            }
        }
        public IReadOnlyList<ColorTriangle> ColTris
        {
            get
            {
                return _colTris;
            }
        }
        public IReadOnlyList<Point3D> YieldPoints
        {
            get
            {
                return _yieldPoints;
            }
        }
        public IReadOnlyList<ColorTriangle> YieldTris
        {
            get
            {
                return _yieldTris;
            }
        }
        #endregion

        #endregion

        #region contour operation
        /// <summary>
        /// Slices one triangle and stores the results in this mesh's own polygon dictionary and
        /// colour lists, with getOffset supplying each polygon's shift.
        /// </summary>
        public void contourTriangle(List<Tuple<Point3D, Vector3D>> halfSpaces, Vector3D normal, Point3D[] v, double[] d, int eID, ContourRange contourRange)
        {

            Func<ContourPolygon, Vector3D> offsetDelegate = (ContourPolygon poly) =>
            {
                return getOffset(poly);
            };

            contourTriangleForPolygons(halfSpaces, normal, v, d, eID, contourRange, offsetDelegate, _contourPolygons, _colPoints, _colTris);
        }
        /// <summary>
        /// Runs the same slicing as contourTriangle but sends polygons to the caller's dictionary;
        /// the colour vertices and triangles built along the way go into local lists that are
        /// discarded on return.
        /// </summary>
        public void getContourPolygons(List<Tuple<Point3D, Vector3D>> halfSpaces, Vector3D normal, Point3D[] v, double[] d, int eID, ContourRange contourRange, Dictionary<int, List<ContourPolygon>> polygons)
        {

            Func<ContourPolygon, Vector3D> offsetDelegate = (ContourPolygon poly) =>
            {
                return getOffset(poly);
            };

            List<Point3D> vertices = new List<Point3D>();
            List<ColorTriangle> triangles = new List<ColorTriangle>();
            contourTriangleForPolygons(halfSpaces, normal, v, d, eID, contourRange, offsetDelegate, polygons, vertices, triangles);
        }
        /// <summary>
        /// generate contour polygons by contour the triangle, assumption: all points in one triangle has non-zero distance
        /// </summary>
        /// <param name="halfSpaces"></param>
        /// <param name="v"></param>
        /// <param name="d"></param>
        /// <param name="eID"></param>
        /// <param name="polygons"></param>
        public static void contourTriangleForPolygons(List<Tuple<Point3D, Vector3D>> halfSpaces, Vector3D normal, Point3D[] v, double[] d, int eID, ContourRange contourRange, Func<ContourPolygon, Vector3D> offsetFunc, Dictionary<int, List<ContourPolygon>> polygons, List<Point3D> vertices, List<ColorTriangle> triangles)
        {
            //Do contouring, for every 3 vertices, the z coordinate, to get contour polygons.
            //Also get contour points and contour triangles with respect of color.

            int halfSpacesCount = 0;
            // A null list means no clipping: with a count of zero, every vertex counts as inside
            // below and the whole triangle is sliced.
            if (halfSpaces != null)
            {
                halfSpacesCount = halfSpaces.Count;
            }

            // All 2D work happens in the triangle's own plane; contour2DTriangleForPolygons lifts
            // slice points back to 3D with plane.PointAt.
            Plane plane = new Plane(v[0], v[1], v[2]);

            // The projected corners keep the order of v, so the same index addresses proj_v and d.
            Point2D[] proj_v = new Point2D[3] { plane.Project(v[0]), plane.Project(v[1]), plane.Project(v[2]) };

            // Holds each half-space's boundary line inside the triangle plane in 2D coordinates.
            // When the planes are not sloping, the entry is a zero-length segment at
            // double.MinValue coordinates if v[0] lies behind the half-space plane, and at
            // double.MaxValue otherwise.
            Segment2D[] halfSpaceLine = new Segment2D[halfSpacesCount];
            for (int i = 0; i < halfSpacesCount; ++i)
            {
                if (Plane.Intersection(plane, new Plane(halfSpaces[i].Item1, halfSpaces[i].Item2), out Segment3D line) == planeIntersectionType.Sloping)
                {
                    Segment2D line2 = new Segment2D(plane.Project(line.P0), plane.Project(line.P1));
                    halfSpaceLine[i] = line2;
                }
                else
                {
                    Plane pl = new Plane(halfSpaces[i].Item1, halfSpaces[i].Item2);
                    if (pl.DistanceTo(v[0]) < -2.220446049250313e-16)
                    {
                        Segment2D line2 = new Segment2D(new Point2D(double.MinValue, double.MinValue), new Point2D(double.MinValue, double.MinValue));
                        halfSpaceLine[i] = line2;
                    }
                    else
                    {
                        Segment2D line2 = new Segment2D(new Point2D(double.MaxValue, double.MaxValue), new Point2D(double.MaxValue, double.MaxValue));
                        halfSpaceLine[i] = line2;
                    }

                }
            }

            // Classifies vertices against the first half-space only, because Math.Min caps the
            // loop at one. A vertex is inside unless the dot product of its offset from the
            // half-space point with the half-space direction falls below a tiny negative
            // tolerance, so points on the boundary count as inside.
            int onHalfSpacePointsCount = 0;
            bool[] bVertexOnHalfSpace = new bool[3];
            for (int i = 0; i < 3; ++i)
            {
                bVertexOnHalfSpace[i] = true;
                for (int j = 0; j < Math.Min(halfSpacesCount, 1); j++)
                {
                    if (Vector3D.Dot(new Vector3D(halfSpaces[j].Item1, v[i]), halfSpaces[j].Item2) < -2.220446049250313e-16)
                    {
                        bVertexOnHalfSpace[i] = false;
                        break;
                    }
                }

                if (bVertexOnHalfSpace[i])
                {
                    ++onHalfSpacePointsCount;
                }
            }

            Point2D[] polygon2D = new Point2D[3];
            double[] polygonV = new double[3];
            // Zero inside vertices produce nothing; one gives the corner sub-triangle, two give a
            // quad split into two triangles, and three pass the triangle through unclipped.
            if (onHalfSpacePointsCount != 0)
            {
                if (onHalfSpacePointsCount == 1)
                {
                    // Builds the corner triangle at inside vertex i. Each cut point is where an
                    // edge from i crosses the half-space line, and its value is interpolated
                    // linearly by t, the crossing's position along the edge as returned by
                    // Project. Example: d[i]=2, d[index1i]=6 and t=0.25 give 2+0.25·4=3.
                    for (int i = 0; i < 3; ++i)
                    {
                        if (bVertexOnHalfSpace[i])
                        {
                            int index1i = (i + 1) % 3;
                            int index2i = (i + 2) % 3;
                            polygon2D[0] = proj_v[i];
                            polygonV[0] = d[i];

                            Segment2D l1n1 = new Segment2D(proj_v[i], proj_v[index1i]);
                            Point2D intersection;
                            Segment2D.IntersectionLine(l1n1, halfSpaceLine[0], out intersection);
                            double t1 = l1n1.Project(intersection);
                            polygon2D[1] = intersection;
                            polygonV[1] = d[i] + t1 * (d[index1i] - d[i]);

                            Segment2D l1n2 = new Segment2D(proj_v[i], proj_v[index2i]);
                            Point2D intersection1;
                            Segment2D.IntersectionLine(l1n2, halfSpaceLine[0], out intersection1);
                            double t2 = l1n2.Project(intersection1);
                            polygon2D[2] = intersection1;
                            polygonV[2] = d[i] + t2 * (d[index2i] - d[i]);
                        }
                    }

                    contour2DTriangleForPolygons(plane, normal, polygon2D, polygonV, eID, contourRange, offsetFunc, polygons, vertices, triangles);
                }
                else if (onHalfSpacePointsCount == 2)
                {
                    // Here i is the outside vertex. The remaining quad runs index1i, index2i,
                    // intersection1 (on edge i→index2i) and intersection (on edge i→index1i). It
                    // is split along the diagonal index1i–intersection1 into two triangles, and
                    // each is sliced separately.
                    for (int i = 0; i < 3; ++i)
                    {
                        if (!bVertexOnHalfSpace[i])
                        {
                            int index1i = (i + 1) % 3;
                            int index2i = (i + 2) % 3;
                            Segment2D l1n1 = new Segment2D(proj_v[i], proj_v[index1i]);
                            Point2D intersection;
                            Segment2D.IntersectionLine(l1n1, halfSpaceLine[0], out intersection);
                            double t1 = l1n1.Project(intersection);

                            Segment2D l1n2 = new Segment2D(proj_v[i], proj_v[index2i]);
                            Point2D intersection1;
                            Segment2D.IntersectionLine(l1n2, halfSpaceLine[0], out intersection1);
                            double t2 = l1n2.Project(intersection1);


                            polygon2D[0] = proj_v[index1i];
                            polygonV[0] = d[index1i];

                            polygon2D[1] = intersection1;
                            polygonV[1] = d[i] + t2 * (d[index2i] - d[i]);

                            polygon2D[2] = intersection;
                            polygonV[2] = d[i] + t1 * (d[index1i] - d[i]);

                            contour2DTriangleForPolygons(plane, normal, polygon2D, polygonV, eID, contourRange, offsetFunc, polygons, vertices, triangles);

                            polygon2D[0] = proj_v[index1i];
                            polygonV[0] = d[index1i];

                            polygon2D[1] = proj_v[index2i];
                            polygonV[1] = d[index2i];

                            polygon2D[2] = intersection1;
                            polygonV[2] = d[i] + t2 * (d[index2i] - d[i]);

                            contour2DTriangleForPolygons(plane, normal, polygon2D, polygonV, eID, contourRange, offsetFunc, polygons, vertices, triangles);
                        }
                    }
                }
                else
                {
                    // All three vertices are inside, so the projected triangle and the caller's
                    // own d array go straight through; d therefore comes back clamped by the next
                    // method.
                    contour2DTriangleForPolygons(plane, normal, proj_v, d, eID, contourRange, offsetFunc, polygons, vertices, triangles);
                }
            }
        }

        /// <summary>
        /// Slices one 2D triangle into one polygon per ContourRange sample interval it touches, and
        /// appends each polygon, its lifted vertices and its colour triangles to the shared
        /// outputs. Does nothing when plane, normal, d or contourRange is null.
        /// </summary>
        public static void contour2DTriangleForPolygons(Plane plane, Vector3D normal, Point2D[] v, double[] d, int eID, ContourRange contourRange, Func<ContourPolygon, Vector3D> offsetFunc, Dictionary<int, List<ContourPolygon>> polygons, List<Point3D> vertices, List<ColorTriangle> triangles)
        {
            if (plane == null || normal == null || d == null || contourRange == null)
            {
                return;
            }

            Vector3D nullOffset = new Vector3D(0, 0, 0);

            double min;
            double max;

            // min and max come from the range's source data and only matter for the two Allow
            // flags below.
            contourRange.getMinMaxFromSource(out min, out max);

            // Clamps d in place. Values beyond the source max or min are first pulled to it when
            // the matching flag allows, then every value is forced into the current stage range.
            // Example: stage range [0,10] and d={-3,4,12} become {0,4,10}.
            for (int i = 0; i < d.Length; i++)
            {
                if (contourRange.AllowGreaterThanMax && d[i] > max)
                {
                    d[i] = max;
                }
                else if (contourRange.AllowLessThanMin && d[i] < min)
                {
                    d[i] = min;
                }

                d[i] = Math.Max(d[i], contourRange.ThisStageMin);
                d[i] = Math.Min(d[i], contourRange.ThisStageMax);
            }

            // The triangle's value span decides which intervals can intersect it.
            double v_value_min = Math.Min(d[0], Math.Min(d[1], d[2]));
            double v_value_max = Math.Max(d[0], Math.Max(d[1], d[2]));

            {
                int numSamples = contourRange.Samples.Count<ContourRangeSampleBase>();
                // The interval index i serves as both the dictionary key and the colour index; the
                // last interval is flagged so that contourTriangleInInterval marks no boundary
                // edges for it.
                for (int i = 0; i < numSamples; ++i)
                {
                    double ival_min = contourRange.SamplesGeneric[i].GetMin();
                    double ival_max = contourRange.SamplesGeneric[i].GetMax();

                    // Skips intervals lying wholly above or below the triangle's span; touching at
                    // an end still counts.
                    if (ival_min > v_value_max || v_value_min > ival_max)
                        continue;

                    contourTriangleInInterval(v, d, ival_min, ival_max, i == numSamples-1, out Point2D[] vs, out bool[] isEdgeAContourBoundary, out List<IndexTriangle> triOrder);
                    // vs ends with a repeat of its first point, so a length of 2 or less means at
                    // most one distinct point and no area.
                    if (2 >= vs.Length)
                    {
                        continue;
                    }

                    // ElementID, Normal and the boundary flags come straight from the inputs, and
                    // every Displacements entry is set to a NaN vector.
                    ContourPolygon poly = new ContourPolygon();
                    poly.ElementID = eID;
                    poly.IsContourBoundary = isEdgeAContourBoundary;
                    poly.Displacements = new Vector3D[vs.Length];
                    poly.Values = new double[vs.Length];
                    poly.Normal = normal;

                    // The offset is computed once per polygon and added to every lifted vertex;
                    // when offsetFunc runs, Vertices and Values are still unset.
                    Vector3D offset = nullOffset;
                    if (offsetFunc != null)
                    {
                        offset = offsetFunc(poly);
                    }
                    Point3D[] polyVerts = new Point3D[vs.Length];
                    for (int j = 0; j < vs.Length; ++j)
                    {
                        polyVerts[j] = plane.PointAt(vs[j]) + offset;
                    }
                    poly.Vertices = polyVerts;
                    // Values are interpolated from the clamped triangle values at every slice
                    // point, including the closing repeat; a collapsed 2D triangle yields NaN
                    // here.
                    for (int j = 0; j < vs.Length; ++j)
                    {
                        poly.Displacements[j] = new Vector3D(double.NaN, double.NaN, double.NaN);

                        double v_j = interpolateInTriangle2D(v, d, vs[j]);
                        poly.Values[j] = v_j;
                    }

                    // Locking on the shared contourRange serialises concurrent callers that append
                    // to the same polygons, vertices and triangles. vid_offset is read inside the
                    // lock so the triangle indices match the block of vertices just appended.
                    lock (contourRange)
                    {
                        if (!polygons.TryGetValue(i, out List<ContourPolygon> ps))
                        {
                            ps = new List<ContourPolygon>();
                            polygons.Add(i, ps);
                        }
                        var colr = ColourManagement.ConvertColour(contourRange.getColourForIntervalIndex(i));
                        int vid_offset = vertices.Count;
                        if (poly.Vertices != null)
                        {
                            vertices.AddRange(poly.Vertices);
                        }
                        // triOrder indexes ring points from 0, so shifting by vid_offset makes the
                        // indices absolute in vertices. The closing repeat point is appended as
                        // well, but no triangle uses it. Example: with 12 existing vertices, a
                        // local triangle (0,1,2) becomes (12,13,14).
                        var colr_tris = triOrder?.Select(tri => new ColorTriangle(tri.V1 + vid_offset, tri.V2 + vid_offset, tri.V3 + vid_offset, colr));
                        if (colr_tris != null)
                        {
                            triangles.AddRange(colr_tris);
                        }
                        ps.Add(poly);
                    } // lock ends
                }
            }
        }

        /// <summary>
        /// Walks the triangle boundary v0→v1→v2→v0 and collects points in travel order. It keeps
        /// each vertex whose value lies in [intervalMin, intervalMax] and each point where an edge
        /// crosses intervalMin or intervalMax strictly inside the edge. The result is the convex
        /// part of the triangle where the linear value falls in the interval. Outputs the closed
        /// point ring, one boundary flag per edge, and ear-clipped triangles over the ring indices.
        /// </summary>
        public static void contourTriangleInInterval(Point2D[] v, double[] d, double intervalMin, double intervalMax, bool isLargestInterval, out Point2D[] polygon2D, out bool[] isEdgeAContourBoundary, out List<IndexTriangle> tris)
        {
            tris = new List<IndexTriangle>();
            // A triangle cut by a band of a linear field has at most five corners, so six slots
            // are enough.
            Point2D[] verts = new Point2D[6];
            for (int i = 0; i < verts.Length; ++i)
            {
                verts[i] = new Point2D();
            }
            // isVertMax[k] marks ring points lying on the intervalMax level; two consecutive
            // marked points form an edge along the upper contour line.
            bool[] isVertMax = new bool[14];
            for (int i = 0; i < isVertMax.Length; ++i)
            {
                isVertMax[i] = false;
            }
            int vertCount = 0;
            // A vertex is kept when its value lies in the closed interval; exact equality with
            // intervalMax marks it as lying on the upper level.
            if (intervalMin <= d[0] && d[0] <= intervalMax)
            {
                verts[vertCount].X = v[0].X;
                verts[vertCount].Y = v[0].Y;
                if (d[0] == intervalMax)
                {
                    isVertMax[vertCount] = true;
                }
                ++vertCount;
            }
            
            // Crossings on an edge are emitted in travel order: on a rising edge the min crossing
            // comes before the max crossing, and on a falling edge the max comes first. Equal end
            // values add no crossings. Example: d0=0, d1=10 and interval [2,4] give t=0.2, then
            // t=0.4, both measured from v0.
            if (d[0] < d[1])
            {
                if (d[0] < intervalMin && intervalMin < d[1])
                {
                    double t = (intervalMin - d[0]) / (d[1] - d[0]);
                    verts[vertCount] = (v[1] - v[0]) * t + v[0];
                    ++vertCount;
                }
                if (d[0] < intervalMax && intervalMax < d[1])
                {
                    double t = (intervalMax - d[0]) / (d[1] - d[0]);
                    verts[vertCount] = (v[1] - v[0]) * t + v[0];
                    isVertMax[vertCount] = true;
                    ++vertCount;
                }
            }
            else if (d[1] < d[0])
            {
                // On a falling edge t is still measured from v[0]; dividing by the negative d1-d0
                // keeps it in (0,1).
                if (d[1] < intervalMax && intervalMax < d[0])
                {
                    double t = (intervalMax - d[0]) / (d[1] - d[0]);
                    verts[vertCount] = (v[1] - v[0]) * t + v[0];
                    isVertMax[vertCount] = true;
                    ++vertCount;
                }
                if (d[1] < intervalMin && intervalMin < d[0])
                {
                    double t = (intervalMin - d[0]) / (d[1] - d[0]);
                    verts[vertCount] = (v[1] - v[0]) * t + v[0];
                    ++vertCount;
                }
            }

            
            if (intervalMin <= d[1] && d[1] <= intervalMax)
            {
                verts[vertCount].X = v[1].X;
                verts[vertCount].Y = v[1].Y;
                if (d[1] == intervalMax)
                {
                    isVertMax[vertCount] = true;
                }
                ++vertCount;
            }
            
            // Same crossing rule for edge v1→v2, with t measured from v[1].
            if (d[1] < d[2])
            {
                if (d[1] < intervalMin && intervalMin < d[2])
                {
                    double t = (intervalMin - d[1]) / (d[2] - d[1]);
                    verts[vertCount] = (v[2] - v[1]) * t + v[1];
                    ++vertCount;
                }
                if (d[1] < intervalMax && intervalMax < d[2])
                {
                    double t = (intervalMax - d[1]) / (d[2] - d[1]);
                    verts[vertCount] = (v[2] - v[1]) * t + v[1];
                    isVertMax[vertCount] = true;
                    ++vertCount;
                }
            }
            else if (d[2] < d[1])
            {
                if (d[2] < intervalMax && intervalMax < d[1])
                {
                    double t = (intervalMax - d[1]) / (d[2] - d[1]);
                    verts[vertCount] = (v[2] - v[1]) * t + v[1];
                    isVertMax[vertCount] = true;
                    ++vertCount;
                }
                if (d[2] < intervalMin && intervalMin < d[1])
                {
                    double t = (intervalMin - d[1]) / (d[2] - d[1]);
                    verts[vertCount] = (v[2] - v[1]) * t + v[1];
                    ++vertCount;
                }
            }

            if (intervalMin <= d[2] && d[2] <= intervalMax)
            {
                verts[vertCount].X = v[2].X;
                verts[vertCount].Y = v[2].Y;
                if (d[2] == intervalMax)
                {
                    isVertMax[vertCount] = true;
                }
                ++vertCount;
            }
            
            // Closing edge v2→v0, with t measured from v[2].
            if (d[2] < d[0])
            {
                if (d[2] < intervalMin && intervalMin < d[0])
                {
                    double t = (intervalMin - d[2]) / (d[0] - d[2]);
                    verts[vertCount] = (v[0] - v[2]) * t + v[2];
                    ++vertCount;
                }
                if (d[2] < intervalMax && intervalMax < d[0])
                {
                    double t = (intervalMax - d[2]) / (d[0] - d[2]);
                    verts[vertCount] = (v[0] - v[2]) * t + v[2];
                    isVertMax[vertCount] = true;
                    ++vertCount;
                }
            }
            else if (d[0] < d[2])
            {
                if (d[0] < intervalMax && intervalMax < d[2])
                {
                    double t = (intervalMax - d[2]) / (d[0] - d[2]);
                    verts[vertCount] = (v[0] - v[2]) * t + v[2];
                    isVertMax[vertCount] = true;
                    ++vertCount;
                }
                if (d[0] < intervalMin && intervalMin < d[2])
                {
                    double t = (intervalMin - d[2]) / (d[0] - d[2]);
                    verts[vertCount] = (v[0] - v[2]) * t + v[2];
                    ++vertCount;
                }
            }
            
            // Example: d={0,10,5} and interval [2,4] give four points, namely the min and max
            // crossings on edge 0→1, then the max and min crossings on edge 2→0. Only the two max
            // points are flagged, so ring edge 1 is the contour line at 4. The ring gets one extra
            // slot so its last point repeats the first, while the flags have one entry per real
            // edge.
            polygon2D = new Point2D[vertCount + 1]; //an extra one for "end connect start"
            isEdgeAContourBoundary = new bool[vertCount];

            for (int i = 0; i < vertCount; ++i)
            {
                polygon2D[i] = verts[i];
            }

            // Pairs each real point with its ring index so the ear clipper, which removes points
            // as it works, can still report the original indices.
            List<Tuple<Point2D, int>> polygon2d_with_id = new List<Tuple<Point2D, int>>(polygon2D.Length - 1);
            for (int i = 0; i < polygon2D.Length - 1; ++i)
            {
                polygon2d_with_id.Add(new Tuple<Point2D, int>(polygon2D[i], i));
            }

            tris = ear_clip_triangulate(polygon2d_with_id, polygon2d_with_id.Count);

            // The closing point is written only after triangulation, so the clipper never sees the
            // duplicate.
            polygon2D[polygon2D.Length - 1] = verts[0];

            // Boundary edges are flagged only below the top interval and only when the three
            // values are not all equal to intervalMax; otherwise every flag stays false. Copying
            // isVertMax[0] into the slot after the last point lets the final edge wrap back to
            // point 0.
            if (!isLargestInterval && d.Any(val => val != intervalMax))
            {
                if (isVertMax[0])
                {
                    isVertMax[vertCount] = true;
                }
                ++vertCount;
                for (int i = 0; i < vertCount - 1; ++i)
                {
                    isEdgeAContourBoundary[i] = isVertMax[i] && isVertMax[i + 1];
                }
            }
        }

        /// <summary>
        /// interpolate in triangle
        /// </summary>
        /// <param name="vertexLocation"></param>
        /// <param name="vertexValues"></param>
        /// <param name="sampleLocation"></param>
        /// <returns>in case the triangle is paralleled to z axes, it will return NaN</returns>
        public static double interpolateInTriangle2D(Point2D[] vertexLocation, double[] vertexValues, Point2D sampleLocation)
        {
            // Fits the plane a·x + b·y + c·value + d = 0 through the three (x, y, value) points
            // using edge sums (Newell's method), then solves it for the value at sampleLocation. c
            // is twice the signed 2D area, so a collapsed triangle leaves c at 0 and the result
            // NaN. Example: points (0,0), (1,0), (0,1) with values 0, 1, 2 give a=-1, b=-2, c=1
            // and d=0, so (0.5,0.5) yields 1.5.
            double result = double.NaN;
            double a = 0;
            double b = 0;
            double c = 0;
            double d = 0;

            for (int i = 0; i < 3; ++i)
            {
                int j = (i + 1) % 3;
                a += (vertexLocation[i].Y - vertexLocation[j].Y) * (vertexValues[i] + vertexValues[j]);
                b += (vertexValues[i] - vertexValues[j]) * (vertexLocation[i].X + vertexLocation[j].X);
                c += (vertexLocation[i].X - vertexLocation[j].X) * (vertexLocation[i].Y + vertexLocation[j].Y);
            }
            d = -a * vertexLocation[0].X - b * vertexLocation[0].Y - c * vertexValues[0];

            if (c != 0)
            {
                result = (-a * sampleLocation.X - b * sampleLocation.Y - d) / c;
            }

            return result;
        }


        /// <summary>
        /// cut texture triangle by plane
        /// </summary>
        /// <param name="plane">cutting plane</param>
        /// <param name="tri">original texture triangle</param>
        /// <param name="vertices"></param>
        /// <param name="normals"></param>
        /// <param name="textureCoords"></param>
        /// <param name="normalPerVertex">true normal with per vertex, false normal with per triangle</param>
        /// <param name="singleTriMeshBuffer">optimization for object crieation (two less objects are crieated every cut call)</param>
        /// <param name="newTriangles"></param>
        /// <param name="newVertices"></param>
        /// <param name="newNormals"></param>
        /// <param name="newTextureCoords"></param>
        public static void cutTextureTriangleBy(Plane plane, IndexTriangle tri, Point3D[] vertices, Vector3D[] normals, PointF[] textureCoords, bool normalPerVertex, Mesh singleTriMeshBuffer, List<IndexTriangle> newTriangles, List<Point3D> newVertices, List<Vector3D> newNormals, List<PointF> newTextureCoords)
        {
            //check whether the triangle need to be cut
            int side1 = ContourSurfaceMesh.CheckPointOnSideOfPlane(vertices[tri.V1], plane);
            // A side of zero or below is kept and a positive side is cut away. norm, built from
            // the three corners, is also the per-triangle normal; a null or zero norm drops the
            // triangle without producing any output.
            int side2 = ContourSurfaceMesh.CheckPointOnSideOfPlane(vertices[tri.V2], plane);
            int side3 = ContourSurfaceMesh.CheckPointOnSideOfPlane(vertices[tri.V3], plane);

            Vector3D norm = new Vector3D(vertices[tri.V1], vertices[tri.V2], vertices[tri.V3]);

            if (norm != null && !norm.IsZero)
            {
                //the triangle is in the side that we want to keep
                if (side1 <= 0 && side2 <= 0 && side3 <= 0)
                {
                    Vector3D normTriangle = null;
                    Vector3D normVertex1 = null;
                    Vector3D normVertex2 = null;
                    Vector3D normVertex3 = null;
                    if (normals != null)
                    {
                        if (normalPerVertex)
                        {
                            normVertex1 = normals[tri.V1];
                            normVertex2 = normals[tri.V2];
                            normVertex3 = normals[tri.V3];
                        }
                        else
                        {
                            normTriangle = norm;
                        }
                    }

                    PointF info1 = PointF.Empty;
                    PointF info2 = PointF.Empty;
                    PointF info3 = PointF.Empty;
                    if (textureCoords != null)
                    {
                        info1 = textureCoords[tri.V1];
                        info2 = textureCoords[tri.V2];
                        info3 = textureCoords[tri.V3];
                    }

                    #region add to the new list points
                    ContourSurfaceMesh.AddTextureTriToListPoints(normTriangle, vertices[tri.V1], normVertex1, info1,
                                                            vertices[tri.V2], normVertex2, info2,
                                                            vertices[tri.V3], normVertex3, info3,
                                                            newVertices, newTriangles,
                                                            newNormals, newTextureCoords);
                    #endregion
                }
                //the triangle need to be cut
                else
                {

                    // The shared buffer is loaded with this one triangle and CutBy replaces its
                    // vertices and triangles; when the cut does not report success, the triangle
                    // contributes nothing to the result.
                    singleTriMeshBuffer.Vertices = new Point3D[3] {vertices[tri.V1],
                                                                   vertices[tri.V2],
                                                                   vertices[tri.V3]};


                    singleTriMeshBuffer.Triangles = new IndexTriangle[1] { new IndexTriangle(0, 1, 2) };

                    if (singleTriMeshBuffer.CutBy(plane) == booleanFailureType.Success)
                    {
                        // A plane through the first corner with the triangle normal gives 2D
                        // coordinates, which are used to interpolate texture coordinates at new
                        // cut points.
                        Plane plane2 = new Plane(vertices[tri.V1], norm);
                        Point2D[] v2 = new Point2D[3] {plane2.Project(vertices[tri.V1]),
                                                           plane2.Project(vertices[tri.V2]),
                                                           plane2.Project(vertices[tri.V3])};

                        int[] v2Id = new int[3] { tri.V1, tri.V2, tri.V3 };

                        double[] d_u = null;


                        double[] d_v = null;

                        if (textureCoords != null)
                        {
                            d_u = new double[3] {textureCoords[tri.V1].X,
                                                 textureCoords[tri.V2].X,
                                                 textureCoords[tri.V3].X};


                            d_v = new double[3] {textureCoords[tri.V1].Y,
                                                 textureCoords[tri.V2].Y,
                                                 textureCoords[tri.V3].Y};

                        }

                        // Each piece of the cut triangle is emitted as a separate triangle with
                        // three new vertices.
                        foreach (IndexTriangle itri in singleTriMeshBuffer.Triangles)
                        {
                            Point3D[] vs = new Point3D[3] { singleTriMeshBuffer.Vertices[itri.V1],
                                                                singleTriMeshBuffer.Vertices[itri.V2],
                                                                singleTriMeshBuffer.Vertices[itri.V3]};

                            Vector3D normSingleTriangle = null;
                            Vector3D[] normVertices = new Vector3D[3];
                            if (!normalPerVertex)
                            {
                                normSingleTriangle = norm;
                            }
                            PointF[] v_coords = new PointF[3];

                            for (int i = 0; i < 3; ++i)
                            {
                                int vId = -1;
                                for (int j = 0; j < 3; ++j)
                                {
                                    // An output point that coincides exactly with an original
                                    // corner reuses that corner's normal and texture coordinate;
                                    // any other point is a cut point and gets the triangle normal
                                    // and interpolated UV.
                                    if (Point3D.DistanceSquared(vs[i], vertices[v2Id[j]]) == 0.0)
                                    {
                                        vId = j;
                                        break;
                                    }
                                }
                                if (vId == -1)
                                {
                                    //calcuation
                                    // per vertex normal can not be interpolated because it breaks the mesh logic (normal indicates the surface direction)
                                    // so, we use the per triangle normal. The outcome might have some flaws but it's a acceptable approach.
                                    // Notes: the original mesh should contain per triangle nomral in this case to avoid single vertex normal is interpolrotioned
                                    // otherwise special care needs to be taken.
                                    if (normalPerVertex && normals != null)
                                    {
                                        normVertices[i] = norm;
                                    }
                                    if (textureCoords != null)
                                    {
                                        Point2D pt2d = plane2.Project(vs[i]);
                                        // u and v are interpolated separately as two scalar fields
                                        // over the projected original triangle, then narrowed to
                                        // float.
                                        double v_u = ContourSurfaceMesh.interpolateInTriangle2D(v2, d_u, pt2d);
                                        double v_v = ContourSurfaceMesh.interpolateInTriangle2D(v2, d_v, pt2d);
                                        v_coords[i] = new PointF(Convert.ToSingle(v_u), Convert.ToSingle(v_v));
                                    }
                                }
                                else
                                {
                                    if (normalPerVertex && normals != null)
                                    {
                                        normVertices[i] = normals[v2Id[vId]];
                                    }

                                    if (textureCoords != null)
                                    {
                                        v_coords[i] = textureCoords[v2Id[vId]];
                                    }
                                }

                            }

                            ContourSurfaceMesh.AddTextureTriToListPoints(normSingleTriangle, vs[0], normVertices[0], v_coords[0],
                                                                    vs[1], normVertices[1], v_coords[1],
                                                                    vs[2], normVertices[2], v_coords[2],
                                                                    newVertices, newTriangles,
                                                                    newNormals, newTextureCoords);

                        }
                    }

                }



            }

        }


        /// <summary>
        /// Colour counterpart of cutTextureTriangleBy for one triangle indexing into colPoints:
        /// kept triangles are copied, straddling ones go through CutBy on the shared buffer, and
        /// each output triangle gets three new points in newPoints with the source colour. The
        /// three-argument Color.FromArgb makes the rebuilt colour fully opaque.
        /// </summary>
        public static void cutColourTriangleBy(Plane plane, ColorTriangle tri, List<Point3D> colPoints, Mesh singleTriMeshBuffer, List<ColorTriangle> newTris, List<Point3D> newPoints)
        {
            //check whether the triangle need to be cut
            Color c = Color.FromArgb((int)tri.R, (int)tri.G, (int)tri.B);
            ColorTriangle newtri = new ColorTriangle(tri.V1, tri.V2, tri.V3, c);
            Point3D p1 = colPoints[newtri.V1];
            Point3D p2 = colPoints[newtri.V2];
            Point3D p3 = colPoints[newtri.V3];


            int side1 = ContourSurfaceMesh.CheckPointOnSideOfPlane(p1, plane);
            int side2 = ContourSurfaceMesh.CheckPointOnSideOfPlane(p2, plane);
            int side3 = ContourSurfaceMesh.CheckPointOnSideOfPlane(p3, plane);

            //the triangle is in the side that we want to keep
            if (side1 <= 0 && side2 <= 0 && side3 <= 0)
            {
                #region add to the new list points
                AddColourTriToListPoints(p1, p2, p3, c, newPoints, newTris);
                #endregion
            }
            //the triangle need to be cut
            else
            {

                singleTriMeshBuffer.Vertices = new Point3D[3] {p1,
                                                               p2,
                                                               p3};


                singleTriMeshBuffer.Triangles = new IndexTriangle[1] { new IndexTriangle(0, 1, 2) };


                if (singleTriMeshBuffer.CutBy(plane) == booleanFailureType.Success)
                {
                    foreach (IndexTriangle itri in singleTriMeshBuffer.Triangles)
                    {
                        Point3D vnew1 = singleTriMeshBuffer.Vertices[itri.V1];
                        Point3D vnew2 = singleTriMeshBuffer.Vertices[itri.V2];
                        Point3D vnew3 = singleTriMeshBuffer.Vertices[itri.V3];

                        AddColourTriToListPoints(vnew1, vnew2, vnew3, c, newPoints, newTris);

                    }
                }
            }
        }
        // cut the mesh, keep the left side of the plane
        public virtual void SectionCut(Plane plane)
        {
            // Normals are read per vertex when there is exactly one per vertex, and otherwise one
            // per triangle.
            bool normalPerVertex = (Normals != null && Normals.Length == Vertices.Length);
            // One scratch mesh is reused for every triangle cut in all three passes.
            Mesh singleTriMeshBuffer = new Mesh();

            //contour surface triangle
            singleTriMeshBuffer.Vertices = new Point3D[3] { Point3D.Origin,
                                                           Point3D.Origin,
                                                           Point3D.Origin };


            singleTriMeshBuffer.Triangles = new IndexTriangle[1] { new IndexTriangle(0, 1, 2) };

            List<Point3D> newVertices = new List<Point3D>();
            List<IndexTriangle> newTriangles = new List<IndexTriangle>();
            List<Vector3D> newNormals = Normals == null ? null : new List<Vector3D>();
            List<PointF> newTextureCoords = TextureCoords == null ? null : new List<PointF>();

            // Every triangle is re-emitted with its own three vertices, so the rebuilt mesh shares
            // no vertices even if the input did.
            foreach (IndexTriangle tri in Triangles)
            {
                ContourSurfaceMesh.cutTextureTriangleBy(plane, tri, Vertices, Normals, TextureCoords, normalPerVertex, singleTriMeshBuffer, newTriangles, newVertices, newNormals, newTextureCoords);
            }

            // The base arrays are replaced only after the loop, because cutTextureTriangleBy reads
            // the old Vertices, Normals and TextureCoords throughout it.
            Vertices = newVertices.ToArray();
            Triangles = newTriangles.ToArray();
            Normals = newNormals?.ToArray();
            TextureCoords = newTextureCoords?.ToArray();

            //contour colour triangle
            List<Point3D> newColPoints = new List<Point3D>();
            // Colour triangles are cut against the old _colPoints, and the fields are swapped only
            // after every triangle has been processed.
            List<ColorTriangle> newColTris = new List<ColorTriangle>();
            foreach (ColorTriangle tri in ColTris)
            {
                ContourSurfaceMesh.cutColourTriangleBy(plane, tri, _colPoints, singleTriMeshBuffer, newColTris, newColPoints);
            }
            _colPoints = newColPoints;
            _colTris = newColTris;


            //yield surface triangle
            List<Point3D> newYieldPoints = new List<Point3D>();
            // The yield triangles go through the same cut against the old _yieldPoints before both
            // yield fields are replaced.
            List<ColorTriangle> newYieldTris = new List<ColorTriangle>();
            foreach (ColorTriangle tri in YieldTris)
            {
                ContourSurfaceMesh.cutColourTriangleBy(plane, tri, _yieldPoints, singleTriMeshBuffer, newYieldTris, newYieldPoints);
            }
            _yieldPoints = newYieldPoints;
            _yieldTris = newYieldTris;
        }

        /// <summary>
        /// Appends three new vertices and one triangle over them. Normals get a single entry when
        /// normalTriangle is given and three per-vertex entries otherwise. SectionCut uses the same
        /// form for every triangle of a mesh, so the list stays either one-per-triangle or
        /// one-per-vertex.
        /// </summary>
        protected static void AddTextureTriToListPoints(Vector3D normalTriangle,
                                                 Point3D p1, Vector3D normalVertex1, PointF textureCoordVertex1,
                                                 Point3D p2, Vector3D normalVertex2, PointF textureCoordVertex2,
                                                 Point3D p3, Vector3D normalVertex3, PointF textureCoordVertex3,
                                                 List<Point3D> vertices, List<IndexTriangle> triangles,
                                                 List<Vector3D> normals, List<PointF> textureCoords)
        {
            int count = vertices.Count();
            vertices.Add(p1);
            vertices.Add(p2);
            vertices.Add(p3);
            
            IndexTriangle itri = new IndexTriangle(count, count + 1, count + 2);
            triangles.Add(itri);

            if (normals != null)
            {
                if (normalTriangle == null)
                {
                    normals.Add(normalVertex1);
                    normals.Add(normalVertex2);
                    normals.Add(normalVertex3);
                }
                else
                {
                    normals.Add(normalTriangle);
                }
            }

            if (textureCoords != null)
            {
                textureCoords.Add(textureCoordVertex1);
                textureCoords.Add(textureCoordVertex2);
                textureCoords.Add(textureCoordVertex3);
            }
        }

        /// <summary>
        /// Appends three new points and one colour triangle whose indices are absolute positions in
        /// pts.
        /// </summary>
        protected static void AddColourTriToListPoints(Point3D p1, Point3D p2, Point3D p3, Color colour, List<Point3D> pts, List<ColorTriangle> tris)
        {
            int count = pts.Count();
            pts.Add(p1);
            pts.Add(p2);
            pts.Add(p3);
            ColorTriangle itri = new ColorTriangle(count, count + 1, count + 2, colour);
            tris.Add(itri);
        }

        /// <summary>
        /// The determinant equals pointDelta · (AxisX × AxisY), a scaled signed distance from the
        /// plane; the comparison is exact, so only points lying precisely on the plane return 0.
        /// </summary>
        protected static int CheckPointOnSideOfPlane(Point3D pt, Plane plane)
        {
            Point3D pointDelta = pt - plane.Origin;
            Point3D axisX = plane.AxisX.AsPoint;
            Point3D axisY = plane.AxisY.AsPoint;
            double aux = Matrix.Determinant3(new double[,] {{pointDelta.X, pointDelta.Y, pointDelta.Z},
                                                                    {axisX.X, axisX.Y, axisX.Z},
                                                                    {axisY.X, axisY.Y, axisY.Z} });

            if (aux < 0)
            {
                return -1;//on the left side (opposite to normal side)
            }

            if (aux == 0)
            {
                return 0;//on the plane
            }

            return 1;//on the right side (normal side)
        }

        #endregion

        #region trangulate

        /// <summary>
        /// Recursive ear clipping: finds the interior angle at every point, clips the point with
        /// the smallest angle together with its two neighbours, removes it and repeats until three
        /// points remain. Triangles keep the ring's winding and carry the stored original indices
        /// rather than list positions. The list passed in is emptied down to three entries.
        /// </summary>
        private static List<IndexTriangle> ear_clip_triangulate(List<Tuple<Point2D, int>> polygon2D, int vCount)
        {
            List<IndexTriangle> tris = new List<IndexTriangle>();

            if (polygon2D.Count < 3)
            {
                return tris;
            }

            if (polygon2D.Count == 3)
            {
                tris.Add(new IndexTriangle(polygon2D[0].Item2, polygon2D[1].Item2, polygon2D[2].Item2));
                return tris;
            }

            // Choose the vertex with the smallest angle to clip
            List<Tuple<int, double>> angles = new List<Tuple<int, double>>();

            // Uses the law of cosines on squared lengths: a0 and a1 are the two edges meeting at
            // point i and a2 is the chord between its neighbours, so cos = (a0 + a1 - a2) /
            // (2√(a0·a1)). Example: legs of length 1 and 1 give a2=2, cos=0 and an angle of π/2.
            for (int i = 0; i < polygon2D.Count; ++i)
            {
                int id = polygon2D[i].Item2;
                double angle = 0.0;

                // The last point and the first point take their missing neighbour from the other
                // end of the list.
                if (i == polygon2D.Count - 1)
                {
                    double a0 = Math.Pow(polygon2D[i - 1].Item1.X - polygon2D[i].Item1.X, 2) + Math.Pow(polygon2D[i - 1].Item1.Y - polygon2D[i].Item1.Y, 2);
                    double a1 = Math.Pow(polygon2D[i].Item1.X - polygon2D[0].Item1.X, 2) + Math.Pow(polygon2D[i].Item1.Y - polygon2D[0].Item1.Y, 2);
                    double a2 = Math.Pow(polygon2D[0].Item1.X - polygon2D[i - 1].Item1.X, 2) + Math.Pow(polygon2D[0].Item1.Y - polygon2D[i - 1].Item1.Y, 2);
                    angle = Math.Acos((a2 - a0 - a1) / (-2 * Math.Sqrt(a0 * a1)));//the cosine law
                }
                else if (i == 0)
                {
                    double a0 = Math.Pow(polygon2D[polygon2D.Count - 1].Item1.X - polygon2D[i].Item1.X, 2) + Math.Pow(polygon2D[polygon2D.Count - 1].Item1.Y - polygon2D[i].Item1.Y, 2);
                    double a1 = Math.Pow(polygon2D[i].Item1.X - polygon2D[i + 1].Item1.X, 2) + Math.Pow(polygon2D[i].Item1.Y - polygon2D[i + 1].Item1.Y, 2);
                    double a2 = Math.Pow(polygon2D[i + 1].Item1.X - polygon2D[polygon2D.Count - 1].Item1.X, 2) + Math.Pow(polygon2D[i + 1].Item1.Y - polygon2D[polygon2D.Count - 1].Item1.Y, 2);
                    angle = Math.Acos((a2 - a0 - a1) / (-2 * Math.Sqrt(a0 * a1)));//the cosine law
                }
                else
                {
                    double a0 = Math.Pow(polygon2D[i - 1].Item1.X - polygon2D[i].Item1.X, 2) + Math.Pow(polygon2D[i - 1].Item1.Y - polygon2D[i].Item1.Y, 2);
                    double a1 = Math.Pow(polygon2D[i].Item1.X - polygon2D[i + 1].Item1.X, 2) + Math.Pow(polygon2D[i].Item1.Y - polygon2D[i + 1].Item1.Y, 2);
                    double a2 = Math.Pow(polygon2D[i + 1].Item1.X - polygon2D[i - 1].Item1.X, 2) + Math.Pow(polygon2D[i + 1].Item1.Y - polygon2D[i - 1].Item1.Y, 2);
                    angle = Math.Acos((a2 - a0 - a1) / (-2 * Math.Sqrt(a0 * a1)));//the cosine law
                }

                angles.Add(new Tuple<int, double>(id, angle));
            }

            // After sorting by descending angle, the last entry is the sharpest corner;
            // OrderByDescending is stable, so ties keep their original order.
            angles = angles.OrderByDescending(i => i.Item2).ToList();

            int removeId = angles[angles.Count - 1].Item1; //the angle is the smallest


            int i1 = 0;
            int i2 = 0;
            // Finds the chosen point's neighbours by ring position, wrapping at both ends, then
            // removes the point.
            for (int i = 0; i < polygon2D.Count; ++i)
            {
                if (polygon2D[i].Item2 == removeId)
                {
                    if (0 == i)
                    {
                        i1 = polygon2D[polygon2D.Count - 1].Item2;
                        i2 = polygon2D[i + 1].Item2;
                    }
                    else if (i == polygon2D.Count - 1)
                    {
                        i1 = polygon2D[i - 1].Item2;
                        i2 = polygon2D[0].Item2;
                    }
                    else
                    {
                        i1 = polygon2D[i - 1].Item2;
                        i2 = polygon2D[i + 1].Item2;
                    }

                    polygon2D.RemoveAt(i);
                }
            }

            tris.Add(new IndexTriangle(i1, removeId, i2));

            tris.AddRange(ear_clip_triangulate(polygon2D, vCount));
            return tris;
        }
        #region Convexity Check

        /// <summary>
        /// Zero, which marks collinear corners, counts as the same turn as a positive value.
        /// </summary>
        private static bool convex_helper(double val)
        {
            return val >= 0;
        }

        /// <summary>
        /// 2D cross product of edges v1→v2 and v2→v3; its sign gives the turn direction at v2.
        /// </summary>
        private static double perp_dot(Point2D v1, Point2D v2, Point2D v3)
        {
            return (v2.X - v1.X) * (v3.Y - v2.Y) - (v2.Y - v1.Y) * (v3.X - v2.X);
        }

        /// <summary>
        /// Reports convex when every corner, wrapping round the ring, turns the same way as the
        /// corner at point 1; three points always count as convex.
        /// </summary>
        private static bool check_convex(List<Point2D> polygon2D)
        {
            if (polygon2D.Count == 3)
            {
                return true;
            }

            bool sign = convex_helper(perp_dot(polygon2D[0], polygon2D[1], polygon2D[2]));
            for (int i = 1; i < polygon2D.Count; ++i)
            {
                if (polygon2D.Count - 1 == i)
                {
                    if (sign != convex_helper(perp_dot(polygon2D[i], polygon2D[0], polygon2D[1])))
                    {
                        return false;
                    }
                }
                else if (polygon2D.Count - 2 == i)
                {
                    if (sign != convex_helper(perp_dot(polygon2D[i], polygon2D[i + 1], polygon2D[0])))
                    {
                        return false;
                    }
                }
                else
                {
                    if (sign != convex_helper(perp_dot(polygon2D[i], polygon2D[i + 1], polygon2D[i + 2])))
                    {
                        return false;
                    }
                }

            }
            return true;
        }
        #endregion

        /// <summary>
        /// Packs the stored polygons into a list of dictionaries, each holding at most max_vs
        /// polygon vertices in total and keeping the interval keys. Returns null for missing or
        /// empty input, a range with no data, or max_vs below 3. Leaves out stages drawn in the
        /// no-data colour, polygons with fewer than three vertices, and polygons that alone exceed
        /// max_vs.
        /// </summary>
        public static List<IReadOnlyDictionary<int, List<ContourPolygon>>> SplitContourPolygons(IReadOnlyDictionary<int, List<ContourPolygon>> cpolys, ContourRange r, int max_vs)
        {
            if (cpolys == null || cpolys.Count == 0 || r == null || r.ThisStageDistr.num_data == 0)
            {
                return null;
            }

            if (max_vs < 3)
            {
                return null;
            }

            Dictionary<int, List<ContourPolygon>> result = new Dictionary<int, List<ContourPolygon>>();
            List<IReadOnlyDictionary<int, List<ContourPolygon>>> results = new List<IReadOnlyDictionary<int, List<ContourPolygon>>> { result };
            int cvert_count = 0;
            foreach (var kvp in cpolys)
            {
                int stage = kvp.Key;
                if (r.getColourForIntervalIndex(stage) == ContourRange.NO_DATA_COLOUR ||
                    kvp.Value == null || kvp.Value.Count == 0)
                    continue;

                // The lookup uses the newest batch, so a stage that continues after a split keeps
                // filling that batch; a stage whose polygons are all skipped still leaves an empty
                // list there.
                if (!result.TryGetValue(stage, out List<ContourPolygon> polys))
                {
                    polys = new List<ContourPolygon>();
                    result.Add(stage, polys);
                }

                foreach (ContourPolygon poly in kvp.Value)
                {
                    if (poly.Vertices == null || poly.Vertices.Length < 3)
                        continue;
                    int poly_vcount = poly.Vertices.Length;
                    if (poly_vcount > max_vs)
                        continue;
                    // When a polygon would push the running total past max_vs, a new batch starts
                    // with this polygon's stage and its vertex count. Example: max_vs=10 and
                    // polygons of 4, 4 and 4 vertices give batches of 8 and 4.
                    cvert_count += poly_vcount;
                    if (cvert_count > max_vs)
                    {
                        cvert_count = poly_vcount;
                        result = new Dictionary<int, List<ContourPolygon>>();
                        polys = new List<ContourPolygon>();
                        result.Add(stage, polys);
                        results.Add(result);
                    }
                    polys.Add(poly);
                }
            }

            return results;
        }
        /// <summary>
        /// Replaces every list, array and the polygon dictionary with new containers built from
        /// other, so later additions or removals on either mesh leave the other's containers
        /// unchanged. Normals and TextureCoords keep their current values when other has none.
        /// </summary>
        public virtual void CopyFrom(ContourSurfaceMesh other)
        {
            this._colPoints = new List<Point3D>(other.ColPoints);
            this._colTris = new List<ColorTriangle>(other.ColTris);

            this._yieldPoints = new List<Point3D>(other.YieldPoints);
            this._yieldTris = new List<ColorTriangle>(other.YieldTris);

            // copy mesh stuff
            this.Vertices = new List<Point3D>(other.Vertices).ToArray();
            this.Triangles = new List<IndexTriangle>(other.Triangles).ToArray();
            if (other.Normals != null)
            {
                this.Normals = new List<Vector3D>(other.Normals).ToArray();
            }
            if (other.TextureCoords != null)
            {
                this.TextureCoords = new List<PointF>(other.TextureCoords).ToArray();
            }
            this._contourPolygons = other._contourPolygons.ToDictionary(kvp => kvp.Key, kvp => new List<ContourPolygon>(kvp.Value));
        }

        #region Common queries
        /// <summary>
        /// True once any yield triangle is stored; SectionCut can empty the list again.
        /// </summary>
        public bool HasYieldTriangles()
        {
            return _yieldTris.Any();
        }
        #endregion
        #endregion
        #endregion


        #region Contour Texture Related Ownership Needed

        /// <summary>
        /// Always reports false for this mesh.
        /// </summary>
        public bool ApplyTextureWhenSetAsViewedGeometry => false;

        #endregion
    }
}
