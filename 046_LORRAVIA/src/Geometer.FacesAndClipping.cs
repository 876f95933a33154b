/*
 * Geometry helpers for Eyeshot meshes. They convert meshes to and from flat coordinate and index
 * lists, build display entities from selected face, edge and vertex pieces, classify points
 * against a mesh, and clip line segments. The clipping path runs from
 * clipLineSegmentToConvexPolyhedron, which orients each face toward the rest of the mesh, into
 * clipLineSegmentToHalfspace. That method uses sideOfTriangle to place each endpoint and
 * lineSegmentPlaneIntersection to find crossings, and lineSegmentPlaneIntersection in turn solves
 * the crossing with linePlaneIntersection. InsideMesh works alone, combining bounding-box tests, a
 * per-triangle surface test and the mesh's own IsPointInside.
 */
using devDept.Eyeshot.Entities;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using LinearPath = devDept.Eyeshot.Entities.LinearPath;

namespace LORRAVIA
{
    public static partial class Geometer
    {
        /// <summary>
        /// Flattens a mesh into vertCoords, with x, y, z for each vertex so vertex k starts at slot
        /// 3*k, and triVerts, with three vertex indices per kept triangle. Every vertex is copied
        /// even if no kept triangle uses it, so indices in triVerts stay valid against vertCoords;
        /// getMeshFromFaces reverses this.
        /// </summary>
        public static void getFacesFromMesh(devDept.Eyeshot.Entities.Mesh mesh, out IList<double> vertCoords, out IList<int> triVerts)
        {
            // Get the coordinates for all of the vertices.
            int numVertices = mesh.Vertices.Length;
            vertCoords = new List<double>(3 * numVertices);
            for (int i = 0; i < mesh.Vertices.Length; i++)
            {
                vertCoords.Add(mesh.Vertices[i].X);
                vertCoords.Add(mesh.Vertices[i].Y);
                vertCoords.Add(mesh.Vertices[i].Z);
            }

            // Get the indices defining the triangular faces.
            int numTriangles = mesh.Triangles.Length;
            triVerts = new List<int>(3 * numTriangles);
            for (int i = 0; i < mesh.Triangles.Length; i++)
            {
                int v1 = mesh.Triangles[i].V1, v2 = mesh.Triangles[i].V2, v3 = mesh.Triangles[i].V3;
                // A triangle is dropped when any two indices coincide, e.g. (4, 4, 7), since it
                // has no area; triVerts can therefore end up shorter than 3 * numTriangles.
                if (v1 != v2 && v2 != v3 && v3 != v1)
                {
                    triVerts.Add(mesh.Triangles[i].V1);
                    triVerts.Add(mesh.Triangles[i].V2);
                    triVerts.Add(mesh.Triangles[i].V3);
                }
            }
        }

        /// <summary>
        /// Rebuilds a mesh from flat lists in the layout getFacesFromMesh produces. Returns null
        /// when either list is null, there are fewer than 3 coordinates, or there are no triangle
        /// indices. Integer division drops trailing partial entries: 7 coordinates give 2 vertices
        /// and 8 indices give 2 triangles. Indices are not range-checked here;
        /// areObjectsNonNullAndIndicesValid can check them first.
        /// </summary>
        public static devDept.Eyeshot.Entities.Mesh getMeshFromFaces(List<double> vertCoords, IList<int> triVerts)
        {
            if (vertCoords == null || vertCoords.Count < 3 || triVerts == null || triVerts.Count == 0)
            {
                return null;
            }
            int numVertices = vertCoords.Count / 3;
            Point3D[] vertices = new Point3D[numVertices];
            for (int i = 0; i < numVertices; i++)
            {
                // Vertex i reads slots 3i to 3i+2, e.g. i = 2 reads slots 6, 7 and 8.
                vertices[i] = new Point3D(vertCoords[3 * i], vertCoords[3 * i + 1], vertCoords[3 * i + 2]);
            }

            int numTriangles = triVerts.Count / 3;
            IndexTriangle[] triangles = new IndexTriangle[numTriangles];
            for (int i = 0; i < numTriangles; i++)
            {
                triangles[i] = new IndexTriangle(triVerts[3 * i], triVerts[3 * i + 1], triVerts[3 * i + 2]);
            }

            var mesh = new devDept.Eyeshot.Entities.Mesh(numVertices, numTriangles) { Vertices = vertices, Triangles = triangles };
            // InsideMesh relies on this same call to fill in BoxMin and BoxMax when they are
            // unset, so the mesh is regenerated before being handed back.
            mesh.Regen(0.0);

            return mesh;
        }

        /// <summary>
        /// True only when both lists are non-null, no vertex is null, and every triangle is
        /// non-null with all three indices in [0, vertices.Count). An empty triangle list with
        /// non-null vertices gives true because All is true on an empty sequence; an index equal to
        /// Count, e.g. 5 with 5 vertices, gives false.
        /// </summary>
        public static bool areObjectsNonNullAndIndicesValid(IReadOnlyList<Point3D> vertices, IReadOnlyList<IndexTriangle> triangles)
        {
            bool valid = false;
            if (vertices != null && triangles != null)
            {
                if (vertices.All(v => v != null))
                {
                    valid = triangles.All(t => t != null && 0 <= t.V1 && t.V1 < vertices.Count && 0 <= t.V2 && t.V2 < vertices.Count && 0 <= t.V3 && t.V3 < vertices.Count);
                }
            }
            return valid;
        }


        /// <summary>
        /// Builds display entities from pieces, each paired with its level and the indices into eps
        /// of the pieces it came from. Faces become meshes split into disjoint groups, all edges
        /// become one MultiLinearPath, and all vertices one point cloud, added in that order. A
        /// piece that is null, has a null node or Sub, or has another level contributes nothing.
        /// </summary>
        public static List<Tuple<Entity, EntityLevel, List<int>>> getEntityFromEntityPieces(IList<EntityPiece> eps)
        {
            List<Tuple<Entity, EntityLevel, List<int>>> entities = new List<Tuple<Entity, EntityLevel, List<int>>>();

            var tris = new List<IndexTriangle>();
            var verts = new List<Point3D>();
            var linePaths = new List<LinearPath>();
            // pointVerts and pointToEpInds grow together, as do tris and facetToEpInds, so
            // position k in one names the piece for position k in the other.
            var pointVerts = new List<Point3D>(eps.Count);
            var facetToEpInds = new List<int>();
            var pointToEpInds = new List<int>();

            for (int i = 0; i < eps.Count; i++)
            {
                var ep = eps[i];
                var cdb = ep?.ViewIndependentNode?.Sub;
                if (cdb != null)
                {
                    switch (ep.EntityLevel)
                    {
                        case EntityLevel.FACE:
                            {
                                var msh = ConvertToMesh(ep.Entity);
                                if (msh != null)
                                {
                                    foreach (var tri in msh.Triangles)
                                    {
                                        // Each triangle gets three fresh vertices, not shared with
                                        // other triangles, so triangle t uses vertices 3t, 3t+1
                                        // and 3t+2; shared corners are merged later by CleanMesh.
                                        var ind = verts.Count; // Index of the first vertex of this new triangle.
                                        verts.Add(msh.Vertices[tri.V1]);
                                        verts.Add(msh.Vertices[tri.V2]);
                                        verts.Add(msh.Vertices[tri.V3]);
                                        tris.Add(new IndexTriangle(ind, ind + 1, ind + 2));
                                        facetToEpInds.Add(i);
                                    }
                                }
                                break;
                            }
                        case EntityLevel.EDGE:
                            {
                                var lp = cdb.GetEdgeLinearPath(ep.RefID);
                                if (lp != null)
                                {
                                    // The piece index travels in EntityData so it can be read back
                                    // after the paths are grouped.
                                    lp.EntityData = new List<int>() { i };
                                    linePaths.Add(lp);
                                }
                                break;
                            }
                        case EntityLevel.VERTEX:
                            {
                                var vert = cdb.GetVert(ep.RefID);
                                if (vert != null)
                                {
                                    pointVerts.Add(vert);
                                    pointToEpInds.Add(i);
                                }
                                break;
                            }
                        default:
                            break;
                    }
                }
            }


            if (tris.Count > 0 && verts.Count > 0)
            {
                // When CleanMesh returns false, no face entity is produced at all.
                if (MeshUtility.CleanMesh(verts, tris, out List<Point3D> cleanVerts, out List<IndexTriangle> cleanTriangles, out int[] cleanVertexMap))
                {
                    // Each original triangle is rewritten through cleanVertexMap into clean vertex
                    // indices so it can be matched to clean triangles. When two pieces yield the
                    // same clean triangle, the first piece index is kept. A lookup later finds an
                    // entry only where a clean triangle equals a remapped one under
                    // IndexTriangle's equality.
                    var cleanTrianglesToEpIndex = new Dictionary<IndexTriangle, int>();

                    for (int i = 0; i < tris.Count; i++)
                    {
                        var tri = tris[i];
                        var epIndex = facetToEpInds[i];
                        var cleanTri = new IndexTriangle(cleanVertexMap[tri.V1], cleanVertexMap[tri.V2], cleanVertexMap[tri.V3]);
                        if (!cleanTrianglesToEpIndex.ContainsKey(cleanTri))
                        {
                            cleanTrianglesToEpIndex.Add(cleanTri, epIndex);
                        }
                    }

                    // Each group from FindDisjoint becomes its own mesh. Every mesh gets the whole
                    // clean vertex array so its triangle indices stay valid, and it may carry
                    // vertices it never uses.
                    MeshUtility.Tri.FindDisjoint(cleanTriangles, out List<List<IndexTriangle>> resultMeshes);
                    var newVerts = cleanVerts.ToArray();
                    foreach (var mesh_tris in resultMeshes)
                    {
                        var mesh = new devDept.Eyeshot.Entities.Mesh(newVerts, mesh_tris);
                        // A set, so a piece is listed once per mesh even when it supplies many
                        // triangles.
                        var epIndicesSet = new HashSet<int>();
                        foreach (var tri in mesh_tris)
                        {
                            if (cleanTrianglesToEpIndex.TryGetValue(tri, out int epInd))
                            {
                                epIndicesSet.Add(epInd);
                            }
                        }
                        entities.Add(new Tuple<Entity, EntityLevel, List<int>>(mesh, EntityLevel.FACE, epIndicesSet.ToList()));
                    }
                }
            }

            if (linePaths != null && linePaths.Count > 0)
            {
                // All linear paths go into a single group, so one MultiLinearPath is produced
                // however many edges there are, and its index list follows path order.
                var linearPathGroups = new List<List<LinearPath>>();
                var linearPathGroup = new List<LinearPath>();
                foreach (var lp in linePaths)
                {
                    linearPathGroup.Add(lp);
                }
                linearPathGroups.Add(linearPathGroup);
                foreach (var g in linearPathGroups)
                {
                    var msh = new MultiLinearPath(g);
                    var epIndices = new List<int>(g.Count);
                    foreach (var lp in g)
                    {
                        // Each EntityData holds the one-element list set when the path was
                        // collected.
                        epIndices.AddRange(lp.EntityData as List<int>);
                    }
                    entities.Add(new Tuple<Entity, EntityLevel, List<int>>(msh, EntityLevel.EDGE, epIndices));
                }
            }

            if (pointVerts.Count > 0)
            {
                // Cloud order matches pointToEpInds, so point k came from piece pointToEpInds[k].
                var pc = new PointCloud(pointVerts).ConvertToFastPointCloud();
                pc.LineWeightMethod = colorMethodType.byLayer;
                pc.LineWeight = 10.0f;
                entities.Add(new Tuple<Entity, EntityLevel, List<int>>(pc, EntityLevel.VERTEX, pointToEpInds));
            }
            return entities;
        }

        /// <summary>
        /// Builds a mesh for one tetrahedral element from the first four vertex indices of
        /// Elements[elementIndex]. Points are cloned so the tetrahedron holds its own Point3D
        /// instances, not the caller's. An element with fewer than four entries, or an index out of
        /// range, throws from the indexer.
        /// </summary>
        public static Mesh getTetElementAsMeshEntity(IReadOnlyList<Point3D> Vertices, IReadOnlyList<IReadOnlyList<int>> Elements, int elementIndex)
        {
            var el = Elements[elementIndex];
            var tet = new tetrahedron(Vertices[el[0]].Clone() as Point3D,
                                      Vertices[el[1]].Clone() as Point3D,
                                      Vertices[el[2]].Clone() as Point3D,
                                      Vertices[el[3]].Clone() as Point3D);
            return tet.getMesh();
        }
        /// <summary>
        /// Same as the overload above, for array and List inputs.
        /// </summary>
        public static Mesh getTetElementAsMeshEntity(Point3D[] Vertices, List<int>[] Elements, int elementIndex)
        {
            var el = Elements[elementIndex];
            var tet = new tetrahedron(Vertices[el[0]].Clone() as Point3D,
                                      Vertices[el[1]].Clone() as Point3D,
                                      Vertices[el[2]].Clone() as Point3D,
                                      Vertices[el[3]].Clone() as Point3D);
            return tet.getMesh();
        }

        /// <summary>
        /// Classifies p as EXTERIOR, BOUNDARY or INTERIOR against the mesh. epsilon is used when
        /// positive, otherwise the default tolerance. A point outside the eps-padded bounding box
        /// is EXTERIOR with no further tests. Inside it, the surface check runs first, and
        /// IsPointInside decides INTERIOR only when the point is not on the surface. The mesh
        /// itself may be regenerated when its box is unset.
        /// </summary>
        public static GeometricContainment InsideMesh(Point3D p, Mesh mesh, double epsilon = -1.0)
        {
            double eps = (0.0 < epsilon ? epsilon : 1.490116119385e-08);
            var containment = GeometricContainment.EXTERIOR;
            if (mesh.BoxMax == null || mesh.BoxMin == null)
            {
                mesh.Regen(0.0);
            }
            if (mesh.BoxMin.X - eps <= p.X && p.X <= mesh.BoxMax.X + eps &&
                mesh.BoxMin.Y - eps <= p.Y && p.Y <= mesh.BoxMax.Y + eps &&
                mesh.BoxMin.Z - eps <= p.Z && p.Z <= mesh.BoxMax.Z + eps)
            {
                // Strategy:
                // If point is directly on one of the surface triangles return eBoundary, explicitly,
                //     otherwise
                // Use Eyeshot Function IsPointInside()

                // check if p is on mesh boundary:
                for (int i = 0; i < mesh.Triangles.Length; i++)
                {
                    // A per-triangle box test, padded by eps, skips the plane work for triangles
                    // far from p.
                    Point3D[] pts = { mesh.Vertices[mesh.Triangles[i].V1],
                                      mesh.Vertices[mesh.Triangles[i].V2],
                                      mesh.Vertices[mesh.Triangles[i].V3] };
                    Point3D mintp = new Point3D(Math.Min(pts[0].X, Math.Min(pts[1].X, pts[2].X)),
                                                Math.Min(pts[0].Y, Math.Min(pts[1].Y, pts[2].Y)),
                                                Math.Min(pts[0].Z, Math.Min(pts[1].Z, pts[2].Z)));
                    Point3D maxtp = new Point3D(Math.Max(pts[0].X, Math.Max(pts[1].X, pts[2].X)),
                                                Math.Max(pts[0].Y, Math.Max(pts[1].Y, pts[2].Y)),
                                                Math.Max(pts[0].Z, Math.Max(pts[1].Z, pts[2].Z)));
                    if (mintp.X - eps <= p.X && p.X <= maxtp.X + eps &&
                        mintp.Y - eps <= p.Y && p.Y <= maxtp.Y + eps &&
                        mintp.Z - eps <= p.Z && p.Z <= maxtp.Z + eps)
                    {
                        Plane tri = new Plane(pts[0], pts[1], pts[2]);
                        Point2D pr = tri.Project(p);
                        // Distance from p to its projection onto the triangle's plane; p counts as
                        // on the plane when this is under eps.
                        double distplane = tri.PointAt(pr).DistanceTo(p);
                        if (distplane < eps)
                        {
                            Point2D[] ptproj = new Point2D[3];
                            ptproj[0] = tri.Project(pts[0]);
                            ptproj[1] = tri.Project(pts[1]);
                            ptproj[2] = tri.Project(pts[2]);
                            // With p in the plane, the test becomes 2D: the projected point inside
                            // the projected triangle means p lies on the surface.
                            if (Utility.PointInTriangle(pr.X, pr.Y, ptproj[0].X, ptproj[0].Y, ptproj[1].X, ptproj[1].Y, ptproj[2].X, ptproj[2].Y))
                            {
                                containment = GeometricContainment.BOUNDARY;
                                break;
                            }
                            else
                            {
                                // check if p is really close to any of the edges
                                for (int j = 0; j < 3; j++)
                                {
                                    // A projected point just outside the triangle still counts as
                                    // boundary when within eps of an edge. This break leaves only
                                    // the edge loop; the triangle loop continues, but containment
                                    // stays BOUNDARY because nothing resets it.
                                    if (Utility.IsPointOnSegment(pr, ptproj[j], ptproj[(j + 1) % 3], eps))
                                    {
                                        containment = GeometricContainment.BOUNDARY;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                if (containment != GeometricContainment.BOUNDARY)
                {
                    // IsPointInside is consulted only off the surface, so surface points report
                    // BOUNDARY rather than its answer.
                    if (mesh.IsPointInside(p))
                    {
                        containment = GeometricContainment.INTERIOR;
                    }
                }
            }
            return containment;
        }

        /// <summary>
        /// This function determines on which side of line pt1, pt2 testPt lies.
        /// </summary>
        /// <param name="pt1"> first point to describe a line in 2D define line and sidedness description</param>
        /// <param name="pt2"> second point to describe a line in 2D, define line and sidedness description</param>
        /// <param name="testPt"> point to test for sidedness relative to line pt1 pt2</param>
        public static double sideOfEdge(Point2D pt1, Point2D pt2, Point2D testPt)
        {
            double SMALL_NUM = 1.490116119385e-08;
            // The normal is the edge direction rotated 90 degrees counterclockwise, so dp is
            // positive when testPt lies left of pt1 to pt2.
            var edgeNormal = new Vector2D(-(pt2.Y - pt1.Y), +(pt2.X - pt1.X));
            var ptVec = new Vector2D(pt1, testPt);
            double dp = Vector2D.Dot(edgeNormal, ptVec);
            double edgeLength = edgeNormal.Length, ptVecLength = ptVec.Length;
            // Dividing by both lengths gives the cosine of the angle between normal and ptVec, in
            // [-1, 1]. Example: pt1 (0,0), pt2 (1,0), testPt (0,-2): normal (0,1), ptVec (0,-2),
            // dp = -2, then /1 and /2 gives -1. A length under SMALL_NUM skips its division;
            // testPt equal to pt1, or a zero-length edge, gives 0.
            if (SMALL_NUM < edgeLength) dp /= edgeLength;
            if (SMALL_NUM < ptVecLength) dp /= ptVecLength;
            return dp;
        }

        /// <summary>
        /// 3D counterpart of sideOfEdge: the cosine of the angle between the normal
        /// (pt2-pt1)×(pt3-pt1) and pt1 to testPt, positive on the side from which pt1, pt2, pt3 run
        /// counterclockwise. Example: (0,0,0), (1,0,0), (0,1,0) with testPt (0,0,2): normal
        /// (0,0,1), dp = 2, result 1. It measures direction, not distance, and uses the same
        /// small-length rule.
        /// </summary>
        public static double sideOfTriangle(Point3D pt1, Point3D pt2, Point3D pt3, Point3D testPt)
        {
            double SMALL_NUM = 1.490116119385e-08;
            var edgeNormal = Vector3D.Cross(new Vector3D(pt1, pt2), new Vector3D(pt1, pt3));
            var ptVec = new Vector3D(pt1, testPt);
            double dp = Vector3D.Dot(edgeNormal, ptVec);
            double edgeLength = edgeNormal.Length, ptVecLength = ptVec.Length;
            if (SMALL_NUM < edgeLength) dp /= edgeLength;
            if (SMALL_NUM < ptVecLength) dp /= ptVecLength;
            return dp;
        }

        /// <summary>
        /// Intersects the infinite line through r1 and r2 with the plane through p1, p2, p3; v3 is
        /// the unnormalized plane normal.
        /// </summary>
        public static bool linePlaneIntersection(Point3D r1, Point3D r2, Point3D p1, Point3D p2, Point3D p3, out Point3D intersection_pt)
        {
            //Define plane
            Vector3D v1 = new Vector3D(p1, p2);
            Vector3D v2 = new Vector3D(p1, p3);
            Vector3D v3 = Vector3D.Cross(v1, v2);
            Vector3D p1ToR1 = new Vector3D(p1, r1);
            Vector3D p1ToR2 = new Vector3D(p1, r2);
            return linePlaneIntersection(r1, r2, v1, v2, v3, p1ToR1, p1ToR2, out intersection_pt);
        }

        /// <summary>
        /// Same as above with the plane given directly: AxisZ serves as the normal and Origin as
        /// the reference point.
        /// </summary>
        public static bool linePlaneIntersection(Point3D r1, Point3D r2, Plane plane, out Point3D intersection_pt)
        {
            //Define plane
            Vector3D v1 = plane.AxisX;
            Vector3D v2 = plane.AxisY;
            Vector3D v3 = plane.AxisZ;
            Vector3D p1ToR1 = new Vector3D(plane.Origin, r1);
            Vector3D p1ToR2 = new Vector3D(plane.Origin, r2);
            return linePlaneIntersection(r1, r2, v1, v2, v3, p1ToR1, p1ToR2, out intersection_pt);
        }


        /// <summary>
        /// Only the Z parts matter: d1 = result.Z and d2 = result2.Z are v3 dotted with the offsets
        /// of r1 and r2, their signed plane distances scaled by |v3|. Equal values mean the line
        /// never crosses, so false. Otherwise t = -d1/(d2-d1) and r1 + (r1-r2)*n equals r1 +
        /// t(r2-r1). Example d1 = 1, d2 = -3: n = -0.25, point r1 + 0.25(r2-r1). The point may lie
        /// beyond r1 or r2.
        /// </summary>
        private static bool linePlaneIntersection(Point3D r1, Point3D r2, Vector3D v1, Vector3D v2, Vector3D v3, Vector3D p1ToR1, Vector3D p1ToR2, out Point3D intersection_pt)
        {
            Vector3D result = new Vector3D(Vector3D.Dot(v1, p1ToR1), Vector3D.Dot(v2, p1ToR1), Vector3D.Dot(v3, p1ToR1));
            Vector3D result2 = new Vector3D(Vector3D.Dot(v1, p1ToR2), Vector3D.Dot(v2, p1ToR2), Vector3D.Dot(v3, p1ToR2));
            if (result.Z == result2.Z)
            {
                intersection_pt = null;
                return false;
            }
            else
            {
                double n = result.Z / (result2.Z - result.Z);
                intersection_pt = r1 + ((r1 - r2) * n);
                return true;
            }
        }

        /// <summary>
        /// Classifies segment s1 to s2 against the plane through the three points, appending any
        /// points to the caller's list without clearing it. Returns NONE when the plane has no
        /// usable normal or the segment misses it.
        /// </summary>
        public static LineSegmentPlaneIntersectionType lineSegmentPlaneIntersection(Point3D s1, Point3D s2, Point3D planeP0, Point3D planeP1, Point3D planeP2, List<Point3D> intersection)
        {
            double SMALL_NUM = 1.490116119385e-08;
            // Intersection of a plane and a line segment
            LineSegmentPlaneIntersectionType segmentPlaneIntersectionType = LineSegmentPlaneIntersectionType.NONE;
            // The three-point vector serves as the plane normal once normalized; a failed
            // Normalize leaves the result NONE with nothing appended.
            var planeNormalVec = new Vector3D((Point3D)planeP0.Clone(), (Point3D)planeP1.Clone(), (Point3D)planeP2.Clone());
            if (planeNormalVec.Normalize())
            {
                // Distances are absolute, so an endpoint counts as on the plane when its distance
                // is below SMALL_NUM; endpoint contact is reported as a vertex case before any
                // line intersection is tried.
                double s1Dist = Math.Abs(Vector3D.Dot(new Vector3D(planeP0, s1), planeNormalVec));
                double s2Dist = Math.Abs(Vector3D.Dot(new Vector3D(planeP0, s2), planeNormalVec));
                if (-SMALL_NUM < s1Dist && s1Dist < SMALL_NUM)
                {
                    if (-SMALL_NUM < s2Dist && s2Dist < SMALL_NUM)
                    {
                        // the entire line segment is coplanar
                        intersection.Add(s1);
                        intersection.Add(s2);
                        segmentPlaneIntersectionType = LineSegmentPlaneIntersectionType.COPLANAR;
                    }
                    else
                    {
                        // only the first vertex is coplanar
                        intersection.Add(s1);
                        segmentPlaneIntersectionType = LineSegmentPlaneIntersectionType.FIRST_VERTEX;
                    }
                }
                else if (-SMALL_NUM < s2Dist && s2Dist < SMALL_NUM)
                {
                    // only the second vertex is coplanar
                    intersection.Add(s2);
                    segmentPlaneIntersectionType = LineSegmentPlaneIntersectionType.LAST_VERTEX;
                }
                else
                {
                    Point3D p;
                    if (linePlaneIntersection(s1, s2, planeP0, planeP1, planeP2, out p))
                    {
                        //intersection of s1,s2 with plane (p0,p1,p2) occurs at point 'p' if it exists
                        double intDistS1 = p.DistanceTo(s1);
                        double intDistS2 = p.DistanceTo(s2);
                        // p lies on the line, so the two distances sum to the segment length only
                        // when p sits between the ends. Length 4 with p at 1 and 3 is kept; p 1
                        // beyond s2 gives 5 + 1 = 6 and the result stays NONE.
                        if(intDistS1 + intDistS2 < s1.DistanceTo(s2) + SMALL_NUM)
                        {
                            // intersection pt p is within the s1->s2 line segment
                            intersection.Add(p);
                            segmentPlaneIntersectionType = LineSegmentPlaneIntersectionType.INTERIOR;
                        }
                    }
                }
            }
            return segmentPlaneIntersectionType;
        }

        /// <summary>
        /// Clips segment s0 to s1 in place to the side where sideOfTriangle is at least -SMALL_NUM.
        /// Both ends on that side leave it unchanged; both off set both to null; otherwise the off
        /// end becomes the plane crossing. onlyIntersectsSurface is true only when both ends are
        /// within tolerance of the plane.
        /// </summary>
        public static void clipLineSegmentToHalfspace(ref Point3D s0, ref Point3D s1, Point3D p0, Point3D p1, Point3D p2, out bool onlyIntersectsSurface)
        {
            double SMALL_NUM = 1.490116119385e-08;

            double drsS0 = sideOfTriangle(p0, p1, p2, s0);
            double drsS1 = sideOfTriangle(p0, p1, p2, s1);
            // The tolerance applies to sideOfTriangle's cosine, not a distance, so how near the
            // plane counts as on it depends on the direction from p0.
            bool s0_out = (-SMALL_NUM <= drsS0);
            bool s1_out = (-SMALL_NUM <= drsS1);
            onlyIntersectsSurface = false;

            List<Point3D> intersection = new List<Point3D>();
            if (s0_out)
            {
                if (s1_out)
                {
                    // line segment lies entirely on or outside halfspace.
                    onlyIntersectsSurface = (drsS0 <= SMALL_NUM && drsS1 <= SMALL_NUM);
                    return;
                }
                else if (lineSegmentPlaneIntersection(s0, s1, p0, p1, p2, intersection) != LineSegmentPlaneIntersectionType.NONE)
                {
                    // intersection[0] is the crossing, or s0 itself when s0 is on the plane, which
                    // collapses the segment to a point. With no crossing reported, the segment is
                    // left as it was.
                    s1 = intersection[0];
                    return;
                }
            }
            else
            {
                if (s1_out)
                {
                    if (lineSegmentPlaneIntersection(s0, s1, p0, p1, p2, intersection) != LineSegmentPlaneIntersectionType.NONE)
                    {
                        // Mirror case: s0 is the off end and is replaced; a crossing at s1 makes
                        // s0 equal to s1.
                        s0 = intersection[0];
                        return;
                    }
                }
                else
                {
                    // Both null signals the segment was removed entirely;
                    // clipLineSegmentToConvexPolyhedron stops on this.
                    s0 = null;
                    s1 = null;
                }
            }

        }

        /// <summary>
        /// Clips the segment against every triangle face of poly in turn, each oriented so the kept
        /// side holds the rest of poly; for a closed convex mesh this leaves the part inside. s0
        /// and s1 end null when nothing survives, and onlyIntersectsSurface is true if any face
        /// reported a surface-only contact.
        /// </summary>
        public static void clipLineSegmentToConvexPolyhedron(ref Point3D s0, ref Point3D s1, Mesh poly, out bool onlyIntersectsSurface)
        {
            double SMALL_NUM = 1.490116119385e-08;
            onlyIntersectsSurface = false;
            for (int i = 0; i < poly.Triangles.Length; i++)
            {
                Point3D[] pts = { poly.Vertices[poly.Triangles[i].V1],
                                      poly.Vertices[poly.Triangles[i].V2],
                                      poly.Vertices[poly.Triangles[i].V3] };

                // Unit normal of face i; the Normalize result is ignored, so a degenerate face
                // leaves m zero and no vertex passes the test below.
                Vector3D m = Vector3D.Cross(new Vector3D(pts[0], pts[1]), new Vector3D(pts[0], pts[2]));
                m.Normalize();
                double mDotP = 0.0;
                bool fp = false;
                // Finds the first vertex of another face off face i's plane; the sign of mDotP
                // shows which side of face i the rest of poly lies on. Example: unit cube bottom
                // with normal (0,0,-1) and vertex (0,0,1) gives -1.
                for (int j = 0; j < poly.Triangles.Length && !fp; j++)
                {
                    if (i != j)
                    {
                        Point3D[] pts2 = { poly.Vertices[poly.Triangles[j].V1],
                                      poly.Vertices[poly.Triangles[j].V2],
                                      poly.Vertices[poly.Triangles[j].V3] };

                        for (int k = 0; k < pts2.Length; k++)
                        {
                            Vector3D p = new Vector3D(pts[0], pts2[k]);
                            if (p.Normalize())
                            {
                                mDotP = Vector3D.Dot(m, p);
                                if (SMALL_NUM < Math.Abs(mDotP))
                                {
                                    fp = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (fp)
                {
                    Point3D pA, pB, pC;
                    // Positive means the normal already points toward the rest of poly; otherwise
                    // the winding is reversed, flipping the normal so the kept side is the poly
                    // side.
                    if (0.0 < mDotP)
                    {
                        pA = pts[0];
                        pB = pts[1];
                        pC = pts[2];
                    }
                    else
                    {
                        pA = pts[2];
                        pB = pts[1];
                        pC = pts[0];
                    }
                    bool itJustTouchesSurface = false;
                    clipLineSegmentToHalfspace(ref s0, ref s1, pA, pB, pC, out itJustTouchesSurface);
                    onlyIntersectsSurface = onlyIntersectsSurface || itJustTouchesSurface;
                    if (s0 == null)
                    {
                        // Segment fully clipped away, so the remaining faces are skipped.
                        break;
                    }
                }
                else
                {
                    // With no off-plane vertex found, as for a degenerate face or all-coplanar
                    // vertices, clipping stops and the segment keeps what earlier faces left.
                    break;
                }
            }
        }
    }
}
