using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using static EntityOperators.MeshUtility;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rocfall3
{
    /// <summary>
    /// Provides geometry convenience methods and vertices for standard shapes.
    /// These shapes will be the fallback if we can't find an airball file with them on it.
    /// They are also available to the user on the RF2/FX geometry editors.
    /// </summary>
    public class ShapeData
    {
        /// <summary>
        /// Per-axis tolerance on the volume centroid: IsShapeValid uses it as its default and
        /// ScaleShapeMesh passes it explicitly. The test is strict, so with 0.1 a centroid
        /// coordinate of 0.09 passes and one of exactly 0.1 fails.
        /// </summary>
        private const double CENTROID_EPS = 0.1;

        /// <summary>
        /// The value is sqrt(1/3) ≈ 0.57735, so a point whose three coordinates all have this
        /// magnitude has length sqrt(3 × 1/3) = 1; Tetrahedron relies on this to put its corners on
        /// the unit sphere.
        /// </summary>
        private static readonly double sqrt_3 = Math.Sqrt(1.0 / 3.0);
        /// <summary>
        /// Together with tau this sets the two nonzero coordinates of the twelve icosahedron
        /// points. Dividing by sqrt(1 + GoldenRatio²) makes tau² + normalization² = normalization²
        /// × (GoldenRatio² + 1) = 1, so every one of those points has length 1 whatever the exact
        /// constant.
        /// </summary>
        private static readonly double normalization = 1 / Math.Sqrt(1 + Math.Pow(NumericConstants.GoldenRatio, 2));
        /// <summary>
        /// tau / normalization equals GoldenRatio. It must be declared after normalization: static
        /// initializers run in textual order, and reading normalization before it is set would give
        /// 0 and collapse every point built from it.
        /// </summary>
        private static readonly double tau = NumericConstants.GoldenRatio * normalization;

        /// <summary>
        /// The Z group has z = 0 and takes ±tau in x and ±normalization in y; the Y and X groups
        /// below use the same two magnitudes with their own zero coordinate. All twelve must stay
        /// below tau and above Dodecahedron and Icosahedron, which read them during static
        /// initialization.
        /// </summary>
        private static readonly Point3D ZA = new Point3D(tau, normalization, 0);
        private static readonly Point3D ZB = new Point3D(-tau, normalization, 0);
        private static readonly Point3D ZC = new Point3D(-tau, -normalization, 0);
        private static readonly Point3D ZD = new Point3D(tau, -normalization, 0);

        /// <summary>
        /// Y group: y = 0, x takes ±normalization and z takes ±tau.
        /// </summary>
        private static readonly Point3D YA = new Point3D(normalization, 0, tau);
        private static readonly Point3D YB = new Point3D(normalization, 0, -tau);
        private static readonly Point3D YC = new Point3D(-normalization, 0, -tau);
        private static readonly Point3D YD = new Point3D(-normalization, 0, tau);

        /// <summary>
        /// X group: x = 0, y takes ±tau and z takes ±normalization.
        /// </summary>
        private static readonly Point3D XA = new Point3D(0, tau, normalization);
        private static readonly Point3D XB = new Point3D(0, -tau, normalization);
        private static readonly Point3D XC = new Point3D(0, -tau, -normalization);
        private static readonly Point3D XD = new Point3D(0, tau, -normalization);

        /// <summary>
        /// Kept by reference from the constructor and handed out as is by Vertices, so a caller
        /// that edits the returned list changes the shared static shape for every later user.
        /// </summary>
        private readonly List<Point3D> _vertices;
        /// <summary>
        /// Each IndexTriangle holds positions in _vertices; the two lists must stay in step, since
        /// removing or reordering a vertex without updating these triangles points them at the
        /// wrong corners.
        /// </summary>
        private readonly List<IndexTriangle> _triangles;
        /// <summary>
        /// Several 3D shapes share SHAPE_SPHERE here (Tetrahedron, Octahedron, Dodecahedron,
        /// Icosahedron, both icospheres and Sphere), and Cube shares SHAPE_POLY_SQUARE with Square,
        /// so this value does not identify a shape on its own. The field is public and writable.
        /// </summary>
        public RF2ShapeManager.eRF2ShapeType corresponding_rf2_shape; //this is used to find other data about the shape so I only have one file to deal with. This isn't great design but I added it later on when I wanted to get serialized RF2 data

        /// <summary>
        /// Display name such as "Extruded Polygon Square"; ID, not this, is the short upper-case
        /// label.
        /// </summary>
        public String Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// The "Shape" default never survives construction: the only constructor assigns _name
        /// after the field initializers have run.
        /// </summary>
        private String _name = "Shape";

        /// <summary>
        /// Short label such as "CUBE" or "RECTANGLE56", taken from the constructor's file_label
        /// argument.
        /// </summary>
        public String ID
        {
            get
            {
                return _id;
            }
        }
        /// <summary>
        /// Readonly, so the constructor is the only place it can be set; as with _name, its default
        /// is always replaced there.
        /// </summary>
        private readonly String _id = "SHAPE"; //needed for airball file and reporting

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public List<Point3D> Vertices
        {
            get
            {
                return _vertices;
            }
        }
        /// <summary>
        /// Returns the stored list itself; every index refers to a position in Vertices.
        /// </summary>
        public List<IndexTriangle> Triangles
        {
            get
            {
                return _triangles;
            }
        }

        /// <summary>
        /// There should be no reason to access this constructor after ShapeData has been created.
        /// </summary>
        protected ShapeData(String name, String file_label, List<Point3D> vertices, List<IndexTriangle> triangles, RF2ShapeManager.eRF2ShapeType rf2Shape)
        {
            // Arguments are kept as given, with no copy and no check, so callers must pass
            // triangles whose indices fall inside vertices. Each static shape below builds fresh
            // lists for its own call.
            _name = name;
            _id = file_label;
            _vertices = vertices;
            _triangles = triangles;
            corresponding_rf2_shape = rf2Shape;
        }

        /// <summary>
        /// Get a list of all available shapes. This typically gets used to populate a dropdown menu in Rocfall 2 when you try to
        /// create a new rock shape.
        /// </summary>
        /// <returns></returns>
        public static List<ShapeData> GetAllShapes()
        {
            // Builds a new list on each call, but its entries are the same static instances, so an
            // edit to one shape's vertices shows up through every list. The order here, not the
            // order of declaration, sets the order of items: 16 in all, Icosphere32 first and
            // Sphere last.
            return new List<ShapeData>() {
                Icosphere32,
                Icosphere79,
                Tetrahedron,
                Cube,
                Octahedron,
                Dodecahedron,
                Icosahedron,
                Triangle,
                Square,
                Pentagon,
                Hexagon,
                Octagon,
                Rectangle56,
                Rectangle23,
                Rectangle12,
                Sphere };
        }

        /// <summary>
        /// Averages the three corners component by component, but only after
        /// NearDegenerateTriangleFinder.IsDegen, called with the fixed arguments 0.01, 35 and -1,
        /// reports the triple as not degenerate; otherwise it returns null. Example: (0,0,0),
        /// (3,0,0) and (0,3,0) give (1,1,0) when the check passes. Dodecahedron calls this during
        /// static initialization, so a null here would go straight into its vertex list.
        /// </summary>
        public static Point3D TriangleCentroid(Point3D a, Point3D b, Point3D c)
        {
            // Stays null unless the degeneracy check passes, so callers must test the result.
            Point3D centroid = null;

            if (!NearDegenerateTriangleFinder.IsDegen(a, b, c, 0.01, 35, -1))
            {
                centroid = new Point3D();
                centroid.X = (a.X + b.X + c.X) / 3.0;
                centroid.Y = (a.Y + b.Y + c.Y) / 3.0;
                centroid.Z = (a.Z + b.Z + c.Z) / 3.0;
            }

            return centroid;
        }

        /// <summary>
        /// Determine if a mesh is intended to be used as ShapeData. It should have a single connected mesh body,
        /// and a non-zero total volume. By default, shapes should also be centered at 0,0,0.
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static bool IsShapeValid(Mesh m, double tol = CENTROID_EPS)
        {
            // Starts false so that meshes with too few vertices or triangles are rejected without
            // running any check.
            bool valid = false;

            // Requires at least 4 vertices and 3 triangles; IsUserDefinedShapeValid asks for at
            // least 4 triangles instead. Tetrahedron, with 4 of each, meets both counts.
            if (m.Vertices.Length > 3 && m.Triangles.Length > 2)
            {
                Point3D centroid;
                // The absolute value accepts either winding, since a mesh wound inward gives a
                // negative signed volume; only an exactly zero volume fails. GetVolume also fills
                // centroid, which the next three lines compare against tol.
                valid = Math.Abs(m.GetVolume(out centroid)) > 0;
                // Each axis is checked on its own, so a centroid at (0.09, 0.09, 0.09) passes with
                // the default 0.1 even though its distance from the origin is about 0.156.
                valid &= Math.Abs(centroid.X) < tol;
                valid &= Math.Abs(centroid.Y) < tol;
                valid &= Math.Abs(centroid.Z) < tol;
                // From here on each check is joined with the non-short-circuit &=, so every later
                // test, including the self-intersection search, still runs after an earlier one
                // has already made valid false.
                valid &= !Edge.HasNonManifoldEdges(m, false);
                List<int> degenerateTriangles = NearDegenerateTriangleFinder.Get(m.Triangles, m.Vertices);
                // A null result and an empty list both count as no degenerate triangles.
                valid &= (degenerateTriangles == null || !degenerateTriangles.Any());
                valid &= Geometer.IsClosedSurface(m);
                // SelfIntersections receives the raw vertex array and one three-index int array
                // per triangle, in the mesh's own triangle order.
                SelfIntersections selfIsx = new SelfIntersections(m.Vertices, m.Triangles.Select(t => new int[] { t.V1, t.V2, t.V3 }).ToList());
                List<List<Point3D>> selfIsxTris = new List<List<Point3D>>();
                // Fills selfIsxTris in place; any entry at all makes the mesh fail.
                selfIsx.getIntersectingTriangleIndices(selfIsxTris);
                valid &= !selfIsxTris.Any();
            }

            return valid;
        }

        /// <summary>
        /// Determine if a mesh is intended to be used as ShapeData for a user-defined rock shape. 
        /// It should have a single connected mesh body,
        /// and a non-zero total volume. 
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static bool IsUserDefinedShapeValid(Mesh m)
        {
            // Runs the same chain as IsShapeValid minus the three centroid tests, so a user mesh
            // may sit anywhere in space.
            bool valid = false;

            // Four triangles are needed here, against three in IsShapeValid; the vertex minimum is
            // the same.
            if (m.Vertices.Length > 3 && m.Triangles.Length > 3)
            {
                Point3D centroid;
                // centroid is filled here but never read in this method.
                valid = Math.Abs(m.GetVolume(out centroid)) > 0;
                // As in IsShapeValid, &= keeps evaluating each remaining check even once valid is
                // false.
                valid &= !Edge.HasNonManifoldEdges(m, false);
                List<int> degenerateTriangles = NearDegenerateTriangleFinder.Get(m.Triangles, m.Vertices);
                valid &= (degenerateTriangles == null || !degenerateTriangles.Any());
                valid &= Geometer.IsClosedSurface(m);
                SelfIntersections selfIsx = new SelfIntersections(m.Vertices, m.Triangles.Select(t => new int[] { t.V1, t.V2, t.V3 }).ToList());
                List<List<Point3D>> selfIsxTris = new List<List<Point3D>>();
                selfIsx.getIntersectingTriangleIndices(selfIsxTris);
                valid &= !selfIsxTris.Any();
            }

            return valid;
        }

        /// <summary>
        /// Validates against the origin-centred rules and returns null for any mesh that fails.
        /// Otherwise it replaces every vertex with its direction from the origin times scale. The
        /// triangle list is reused unchanged, so vertex i of the result still corresponds to vertex
        /// i of the input.
        /// </summary>
        public static Mesh ScaleShapeMesh(Mesh m, double scale)
        {
            // This also rejects any mesh whose volume centroid is 0.1 or more from the origin on
            // some axis, which matters because the projection below is taken about the origin.
            if (!IsShapeValid(m, CENTROID_EPS))
            {
                return null;
            }
            Point3D[] points = m.Vertices;
            // Fixed at the origin rather than the measured centroid; IsShapeValid has already
            // required the real one to lie within CENTROID_EPS of it on each axis.
            Point3D centroid = new Point3D(0, 0, 0);
            List<Point3D> scaledPoints = new List<Point3D>();
            // Points are appended in input order, which keeps the reused triangle indices pointing
            // at the right vertices.
            foreach (Point3D vertex in points)
            {
                Point3D pt = vertex - centroid;
                // Normalize() works on dir, a vector copy of pt, so each vertex is pushed onto
                // the unit sphere before scaling; the result is a sphere-like shell of radius scale,
                // not a uniform scale of the input shape. A corner at (1,1,1) with scale 2 ends
                // near (1.155,1.155,1.155), length 2.
                Vector3D dir = pt.AsVector;
                dir.Normalize();
                scaledPoints.Add(new Point3D(dir.X * scale, dir.Y * scale, dir.Z * scale));
            }
            // The new Mesh gets the freshly built point list and the input mesh's triangles.
            return new Mesh(scaledPoints, m.Triangles);
        }

        /// <summary>
        /// Built by calling Mesh.CreateSphere(1, 20, 20) twice, once for the vertices and once for
        /// the triangles. The two results must match index for index, so both calls need the same
        /// arguments.
        /// </summary>
        public static ShapeData Sphere
        {
            get;
        } = new ShapeData("Sphere", "SPHERE", Mesh.CreateSphere(1, 20, 20).Vertices.ToList(),
                 Mesh.CreateSphere(1, 20, 20).Triangles.ToList(), RF2ShapeManager.eRF2ShapeType.SHAPE_SPHERE);

        /// <summary>
        /// Corners at (±1, ±1, ±1), giving edge 2 and corner distance √3 ≈ 1.732, more than the
        /// length 1 used by Tetrahedron, Octahedron and Icosahedron. Bit 0 of a vertex index picks
        /// the x sign, bit 1 the y sign and bit 2 the z sign, with 0 meaning positive. The twelve
        /// triangles are two per face; for example (1,0,2) and (1,2,3) cover the z = 1 face.
        /// </summary>
        public static ShapeData Cube
        {
            get;
        } = new ShapeData(
                "Cube",
                "CUBE",
                new List<Point3D> {
                    new Point3D(1, 1, 1), new Point3D(-1, 1, 1), new Point3D(1,-1, 1), new Point3D(-1,-1, 1) ,
                    new Point3D(1, 1,-1), new Point3D(-1, 1,-1), new Point3D(1,-1,-1), new Point3D(-1,-1,-1) },
                new List<IndexTriangle> {
                        new IndexTriangle(1, 0, 2), new IndexTriangle(1, 2, 3), new IndexTriangle(3, 2, 7),
                        new IndexTriangle(2, 6, 7), new IndexTriangle(1, 3, 7), new IndexTriangle(1, 7, 5),
                        new IndexTriangle(0, 6, 2), new IndexTriangle(0, 4, 6), new IndexTriangle(5, 0, 1),
                        new IndexTriangle(5, 4, 0), new IndexTriangle(4, 5, 7), new IndexTriangle(4, 7, 6) },
                RF2ShapeManager.eRF2ShapeType.SHAPE_POLY_SQUARE);

        /// <summary>
        /// Four alternate corners of a cube with each coordinate ±sqrt_3, so every vertex has
        /// length 1. Each pair of corners differs in exactly two signs, so all six edges are
        /// sqrt(8/3) ≈ 1.633; for example (s,s,s) to (-s,-s,s) spans 2s in both x and y.
        /// </summary>
        public static ShapeData Tetrahedron
        {
            get;
        } = new ShapeData(
                "Tetrahedron",
                "TETRAHEDRON",
                new List<Point3D> { new Point3D(sqrt_3, sqrt_3, sqrt_3),
                    new Point3D(-sqrt_3, -sqrt_3, sqrt_3),
                    new Point3D(-sqrt_3, sqrt_3, -sqrt_3),
                    new Point3D(sqrt_3, -sqrt_3, -sqrt_3)},
                new List<IndexTriangle> { new IndexTriangle(0,1,2), new IndexTriangle(0,3,1), new IndexTriangle(2,1,3), new IndexTriangle(3,0,2)},
                RF2ShapeManager.eRF2ShapeType.SHAPE_SPHERE);
                
        /// <summary>
        /// Six unit points on the axes, with indices 4 (+z) and 5 (-z) as apexes. The first four
        /// triangles all use 4 and the last four all use 5, and each joins two neighbours of the
        /// ring 0, 2, 1, 3 (+x, +y, -x, -y).
        /// </summary>
        public static ShapeData Octahedron
        {
            get;
        } = new ShapeData(
                "Octahedron",
                "OCTAHEDRON",
                new List<Point3D> { new Point3D(1,0,0),
                    new Point3D(-1,0,0),
                    new Point3D(0,1,0),
                    new Point3D(0,-1,0),
                    new Point3D(0,0,1),
                    new Point3D(0,0,-1) },
                new List<IndexTriangle> { new IndexTriangle(0,4,2), new IndexTriangle(2, 4, 1),
                    new IndexTriangle(1, 4, 3), new IndexTriangle(3, 4, 0), new IndexTriangle(0, 2, 5),
                    new IndexTriangle(2, 1, 5), new IndexTriangle(1, 3, 5), new IndexTriangle(3, 0, 5) },
                RF2ShapeManager.eRF2ShapeType.SHAPE_SPHERE);

        /// <summary>
        /// Vertex i is the TriangleCentroid of the same three named points, in the same order, that
        /// make Icosahedron triangle i, so the 20 vertices are that solid's face centres. The
        /// centroid of three distinct unit-length points lies strictly inside the unit sphere, so
        /// this shape is smaller than Icosahedron. The 36 index triangles are 12 five-vertex faces
        /// at three triangles each; for example (0,12,4), (0,4,1) and (4,14,1) cover vertices 0, 1,
        /// 4, 12 and 14.
        /// </summary>
        public static ShapeData Dodecahedron
        {
            get;
        } = new ShapeData(
                "Dodecahedron",
                "DODECAHEDRON",
                new List<Point3D> { TriangleCentroid(YA, XA, YD),
                TriangleCentroid(YA, YD, XB),
                TriangleCentroid(YB, YC, XD),
                TriangleCentroid(YB, XC, YC),
                TriangleCentroid(ZA, YA, ZD),
                TriangleCentroid(ZA, ZD, YB),
                TriangleCentroid(ZC, YD, ZB),
                TriangleCentroid(ZC, ZB, YC),
                TriangleCentroid(XA, ZA, XD),
                TriangleCentroid(XA, XD, ZB),
                TriangleCentroid(XB, XC, ZD),
                TriangleCentroid(XB, ZC, XC),
                TriangleCentroid(XA, YA, ZA),
                TriangleCentroid(XD, ZA, YB),
                TriangleCentroid(YA, XB, ZD),
                TriangleCentroid(YB, ZD, XC),
                TriangleCentroid(YD, XA, ZB),
                TriangleCentroid(YC, ZB, XD),
                TriangleCentroid(YD, ZC, XB),
                TriangleCentroid(YC, XC, ZC)
                },
                new List<IndexTriangle> {new IndexTriangle(0,12,4), new IndexTriangle(0,4,1), new IndexTriangle(4,14,1),
                    new IndexTriangle(5,3,15), new IndexTriangle(3,5,2), new IndexTriangle(5,13,2), new IndexTriangle(3,7,19),
                    new IndexTriangle(3,2,7), new IndexTriangle(7,2,17), new IndexTriangle(0,6,16), new IndexTriangle(0,1,6),
                    new IndexTriangle(6,1,18), new IndexTriangle(4,13,5), new IndexTriangle(4,8,13), new IndexTriangle(4,12,8),
                    new IndexTriangle(6,7,17), new IndexTriangle(6,17,16), new IndexTriangle(9,16,17), new IndexTriangle(18,19,11),
                    new IndexTriangle(18,7,19), new IndexTriangle(18,6,7), new IndexTriangle(14,15,10), new IndexTriangle(14,5,15),
                    new IndexTriangle(14,4,5), new IndexTriangle(0,8,12), new IndexTriangle(0,9,8), new IndexTriangle(0,16,9),
                    new IndexTriangle(18,10,11), new IndexTriangle(18,1,10), new IndexTriangle(14,10,1), new IndexTriangle(11,3,19),
                    new IndexTriangle(11,15,3), new IndexTriangle(11,10,15), new IndexTriangle(8,2,13), new IndexTriangle(8,9,2),
                    new IndexTriangle(9,17,2)},
                RF2ShapeManager.eRF2ShapeType.SHAPE_SPHERE);

        /// <summary>
        /// Indices 0-3 are ZA-ZD, 4-7 are YA-YD and 8-11 are XA-XD, all of length 1, joined by 20
        /// triangles. Dodecahedron repeats these 20 corner triples by name, so the tie between its
        /// vertex i and triangle i here holds only while the two orders match.
        /// </summary>
        public static ShapeData Icosahedron
        {
            get;
        } = new ShapeData(
                "Icosahedron",
                "ICOSAHEDRON",
                new List<Point3D> { ZA, ZB, ZC, ZD, YA, YB, YC, YD, XA, XB, XC, XD },
                new List<IndexTriangle> {new IndexTriangle(4,8,7), new IndexTriangle(4,7,9), new IndexTriangle(5,6,11),
                    new IndexTriangle(5,10,6), new IndexTriangle(0,4,3), new IndexTriangle(0,3,5), new IndexTriangle(2,7,1),
                    new IndexTriangle(2,1,6), new IndexTriangle(8,0,11), new IndexTriangle(8,11,1), new IndexTriangle(9,10,3),
                    new IndexTriangle(9,2,10), new IndexTriangle(8,4,0), new IndexTriangle(11,0,5), new IndexTriangle(4,9,3),
                    new IndexTriangle(5,3,10), new IndexTriangle(7,8,1), new IndexTriangle(6,1,11), new IndexTriangle(7,2,9),
                    new IndexTriangle(6,10,2)},
                RF2ShapeManager.eRF2ShapeType.SHAPE_SPHERE);

        /// <summary>
        /// Side length of the unit-circle triangle below: 2 cos(π/6) = √3 ≈ 1.732, the distance
        /// between its lower corners at x = ±cos(π/6). This and triangle_depth must stay above
        /// Triangle, because static initializers run in textual order and moving them below would
        /// build Triangle with a depth of 0.
        /// </summary>
        private static readonly double triangle_edge = 2 * Math.Cos(Math.PI / 6);
        /// <summary>
        /// The extrusion length along y is 0.742515 times the edge, about 1.286, so the two caps
        /// sit at y ≈ ±0.643.
        /// </summary>
        private static readonly double triangle_depth = 0.742515 * triangle_edge;

        /// <summary>
        /// Six vertices: indices 0-2 form the cap at -depth/2 and 3-5 the matching cap at +depth/2,
        /// with corners on the unit circle in the xz-plane at 90°, -30° and 210°. There are eight
        /// triangles: one per cap and two per side rectangle.
        /// </summary>
        public static ShapeData Triangle
        {
            get;
        } = new ShapeData(
                "Extruded Polygon Triangle",
                "TRIANGLE",
                new List<Point3D>
                {
                    new Point3D(0, -triangle_depth / 2, 1),
                    new Point3D(Math.Cos(Math.PI / 6), -triangle_depth / 2, -Math.Sin(Math.PI / 6)),
                    new Point3D(-Math.Cos(Math.PI / 6), -triangle_depth / 2, -Math.Sin(Math.PI / 6)),
                    new Point3D(0, triangle_depth / 2, 1),
                    new Point3D(Math.Cos(Math.PI / 6), triangle_depth / 2, -Math.Sin(Math.PI / 6)),
                    new Point3D(-Math.Cos(Math.PI / 6), triangle_depth / 2, -Math.Sin(Math.PI / 6))
                },
                new List<IndexTriangle>
                {
                    new IndexTriangle(0, 1, 2), new IndexTriangle(2, 1, 5), new IndexTriangle(1, 4, 5), new IndexTriangle(3, 2, 5),
                    new IndexTriangle(3, 0, 2), new IndexTriangle(0, 4, 1), new IndexTriangle(0, 3, 4), new IndexTriangle(5, 4, 3)
                },
                RF2ShapeManager.eRF2ShapeType.SHAPE_POLY_TRIANGLE);

        /// <summary>
        /// Side of the square cross-section, whose corners are (±1, ±1) in x and z.
        /// </summary>
        private static readonly double square_edge = 2 * 1.0;
        /// <summary>
        /// 1.128379 × 2 ≈ 2.2568, so the caps sit at y ≈ ±1.1284.
        /// </summary>
        private static readonly double square_depth = 1.128379 * square_edge;

        /// <summary>
        /// Uses the same index triangles as Cube. These vertices are Cube's after a quarter turn
        /// about the x axis: Cube's z sign becomes the y sign here, and Cube's y sign becomes the z
        /// sign flipped. A rotation keeps each triangle's winding, so the list carries over, and
        /// Rectangle56, Rectangle23 and Rectangle12 reuse it the same way.
        /// </summary>
        public static ShapeData Square
        {
            get;
        } = new ShapeData(
                "Extruded Polygon Square",
                "SQUARE",
                new List<Point3D>
                {
                    new Point3D(1, square_depth/2, -1), new Point3D(-1, square_depth/2, -1), new Point3D(1, square_depth/2, 1), new Point3D(-1, square_depth/2, 1),
                    new Point3D(1, -square_depth/2, -1), new Point3D(-1, -square_depth/2, -1), new Point3D(1, -square_depth/2, 1), new Point3D(-1, -square_depth/2, 1)
                },
                new List<IndexTriangle> {
                    new IndexTriangle(1, 0, 2), new IndexTriangle(1, 2, 3), new IndexTriangle(3, 2, 7), new IndexTriangle(2, 6, 7),
                    new IndexTriangle(1, 3, 7), new IndexTriangle(1, 7, 5), new IndexTriangle(0, 6, 2), new IndexTriangle(0, 4, 6),
                    new IndexTriangle(5, 0, 1), new IndexTriangle(5, 4, 0), new IndexTriangle(4, 5, 7), new IndexTriangle(4, 7, 6)
                },
                RF2ShapeManager.eRF2ShapeType.SHAPE_POLY_SQUARE);

        /// <summary>
        /// 2 sin(4π/5) = 2 sin(36°) ≈ 1.1756, the side of a regular pentagon on the unit circle.
        /// </summary>
        private static readonly double pentagon_edge = 2 * Math.Sin(4 * Math.PI / 5);
        /// <summary>
        /// 1.480061 × 1.1756 ≈ 1.7399, so the caps sit at y ≈ ±0.870.
        /// </summary>
        private static readonly double pentagon_depth = 1.480061 * pentagon_edge;

        /// <summary>
        /// Ten vertices: 0-4 are the cap at -depth/2 and 5-9 the same corners at +depth/2, starting
        /// at (0, 1) in x, z and stepping 72° round the circle. Each cap is a three-triangle fan
        /// from vertex 0 or 5, the two caps wound in opposite senses, and ten triangles close the
        /// five sides, 16 in all.
        /// </summary>
        public static ShapeData Pentagon
        {
            get;
        } = new ShapeData(
                "Extruded Polygon Pentagon",
                "PENTAGON",
                new List<Point3D>
                {
                    new Point3D(0, -pentagon_depth / 2, 1),
                    new Point3D(Math.Sin(2 * Math.PI / 5), -pentagon_depth / 2, Math.Cos(2 * Math.PI / 5)),
                    new Point3D(Math.Sin(4 * Math.PI / 5), -pentagon_depth / 2, -Math.Cos(Math.PI / 5)),
                    new Point3D(-Math.Sin(4 * Math.PI / 5), -pentagon_depth / 2, -Math.Cos(Math.PI / 5)),
                    new Point3D(-Math.Sin(2 * Math.PI / 5), -pentagon_depth / 2, Math.Cos(2 * Math.PI / 5)),
                    new Point3D(0, pentagon_depth / 2, 1),
                    new Point3D(Math.Sin(2 * Math.PI / 5), pentagon_depth / 2, Math.Cos(2 * Math.PI / 5)),
                    new Point3D(Math.Sin(4 * Math.PI / 5), pentagon_depth / 2, -Math.Cos(Math.PI / 5)),
                    new Point3D(-Math.Sin(4 * Math.PI / 5), pentagon_depth / 2, -Math.Cos(Math.PI / 5)),
                    new Point3D(-Math.Sin(2 * Math.PI / 5), pentagon_depth / 2, Math.Cos(2 * Math.PI / 5))
                },
                new List<IndexTriangle>{new IndexTriangle(0, 1, 2), new IndexTriangle(0, 2, 3), new IndexTriangle(0, 3, 4), new IndexTriangle(5, 7, 6),
                    new IndexTriangle(5, 8, 7), new IndexTriangle(5, 9, 8), new IndexTriangle(1, 0, 5), new IndexTriangle(4, 5, 0), new IndexTriangle(4, 9, 5),
                    new IndexTriangle(1, 5, 6), new IndexTriangle(1, 6, 7), new IndexTriangle(1, 7, 2), new IndexTriangle(3, 2, 7), new IndexTriangle(3, 7, 8),
                    new IndexTriangle(3, 8, 9), new IndexTriangle(3, 9, 4)},
                RF2ShapeManager.eRF2ShapeType.SHAPE_POLY_PENTAGON);

        /// <summary>
        /// The side of a regular hexagon on the unit circle equals its radius, 1.
        /// </summary>
        private static readonly double hexagon_edge = 2 * 0.5;
        /// <summary>
        /// 1.818783 × 1 puts the caps at y ≈ ±0.9094.
        /// </summary>
        private static readonly double hexagon_depth = 1.818783 * hexagon_edge;

        /// <summary>
        /// Twelve vertices: 0-5 run round the cap at -depth/2 from (0, -1) in x, z in 60° steps,
        /// and 6-11 are the same corners at +depth/2. Each cap is split along its 0-3 (or 6-9)
        /// diagonal into four triangles, and twelve more form the six sides, 20 in all.
        /// </summary>
        public static ShapeData Hexagon
        {
            get;
        } = new ShapeData(
                "Extruded Polygon Hexagon",
                "HEXAGON",
                new List<Point3D>
                {
                    new Point3D(0, -hexagon_depth / 2, -1),
                    new Point3D(Math.Cos(Math.PI / 6), -hexagon_depth / 2, -Math.Sin(Math.PI / 6)),
                    new Point3D(Math.Cos(Math.PI / 6), -hexagon_depth / 2, Math.Sin(Math.PI / 6)),
                    new Point3D(0, -hexagon_depth / 2, 1),
                    new Point3D(-Math.Cos(Math.PI / 6), -hexagon_depth / 2, Math.Sin(Math.PI / 6)),
                    new Point3D(-Math.Cos(Math.PI / 6), -hexagon_depth / 2, -Math.Sin(Math.PI / 6)),
                    new Point3D(0, hexagon_depth / 2, -1),
                    new Point3D(Math.Cos(Math.PI / 6), hexagon_depth / 2, -Math.Sin(Math.PI / 6)),
                    new Point3D(Math.Cos(Math.PI / 6), hexagon_depth / 2, Math.Sin(Math.PI / 6)),
                    new Point3D(0, hexagon_depth / 2, 1),
                    new Point3D(-Math.Cos(Math.PI / 6), hexagon_depth / 2, Math.Sin(Math.PI / 6)),
                    new Point3D(-Math.Cos(Math.PI / 6), hexagon_depth / 2, -Math.Sin(Math.PI / 6))
                },
                new List<IndexTriangle> {
                    new IndexTriangle(0, 1, 3), new IndexTriangle(1, 2, 3), new IndexTriangle(0, 3, 5), new IndexTriangle(5, 3, 4),
                    new IndexTriangle(6, 9, 7), new IndexTriangle(7, 9, 8), new IndexTriangle(6, 11, 9), new IndexTriangle(11, 10, 9),
                    new IndexTriangle(0, 6, 7), new IndexTriangle(0, 7, 1), new IndexTriangle(1, 7, 8), new IndexTriangle(1, 8, 2),
                    new IndexTriangle(2, 8, 9), new IndexTriangle(2, 9, 3), new IndexTriangle(3, 9, 10), new IndexTriangle(3, 10, 4),
                    new IndexTriangle(4, 10, 11), new IndexTriangle(4, 11, 5), new IndexTriangle(5, 6, 0), new IndexTriangle(5, 11, 6)
                },
                RF2ShapeManager.eRF2ShapeType.SHAPE_POLY_HEXAGON);

        /// <summary>
        /// 2 cos(3π/8) ≈ 0.7654, equal to 2 sin(π/8), the side of a regular octagon on the unit
        /// circle.
        /// </summary>
        private static readonly double octagon_edge = 2 * Math.Cos(3 * Math.PI / 8);
        /// <summary>
        /// 2.479465 × 0.7654 ≈ 1.8977, so the caps sit at y ≈ ±0.9489.
        /// </summary>
        private static readonly double octagon_depth = 2.479465 * octagon_edge;

        /// <summary>
        /// Sixteen vertices: 0-7 run round the cap at -depth/2 at -67.5°, -22.5°, 22.5°, 67.5° and
        /// on to 247.5°, and 8-15 are the same corners at +depth/2, so no corner sits on an axis.
        /// Each cap takes six triangles and each of the eight sides two, 28 in all; the pair
        /// (7,15,8) and (7,8,0) closes the ring back to vertex 0.
        /// </summary>
        public static ShapeData Octagon
        {
            get;
        } = new ShapeData(
                "Extruded Polygon Octagon",
                "OCTAGON",
                new List<Point3D>
                {
                    new Point3D(Math.Cos(1 * (Math.PI / 4) + (1 * (Math.PI / 8))), -octagon_depth / 2,
                        -Math.Sin(1 * (Math.PI / 4) + (1 * (Math.PI / 8)))),
                    new Point3D(Math.Cos(1 * (Math.PI / 4) - (1 * (Math.PI / 8))), -octagon_depth / 2,
                        -Math.Sin(1 * (Math.PI / 4) - (1 * (Math.PI / 8)))),
                    new Point3D(Math.Cos(1 * (Math.PI / 4) - (1 * (Math.PI / 8))), -octagon_depth / 2,
                        Math.Sin(1 * (Math.PI / 4) - (1 * (Math.PI / 8)))),
                    new Point3D(Math.Cos(1 * (Math.PI / 4) + (1 * (Math.PI / 8))), -octagon_depth / 2,
                        Math.Sin(1 * (Math.PI / 4) + (1 * (Math.PI / 8)))),
                    new Point3D(-Math.Cos(1 * (Math.PI / 4) + (1 * (Math.PI / 8))), -octagon_depth / 2,
                        Math.Sin(1 * (Math.PI / 4) + (1 * (Math.PI / 8)))),
                    new Point3D(-Math.Cos(1 * (Math.PI / 4) - (1 * (Math.PI / 8))), -octagon_depth / 2,
                        Math.Sin(1 * (Math.PI / 4) - (1 * (Math.PI / 8)))),
                    new Point3D(-Math.Cos(1 * (Math.PI / 4) - (1 * (Math.PI / 8))), -octagon_depth / 2,
                        -Math.Sin(1 * (Math.PI / 4) - (1 * (Math.PI / 8)))),
                    new Point3D(-Math.Cos(1 * (Math.PI / 4) + (1 * (Math.PI / 8))), -octagon_depth / 2,
                        -Math.Sin(1 * (Math.PI / 4) + (1 * (Math.PI / 8)))),
                    new Point3D(Math.Cos(1 * (Math.PI / 4) + (1 * (Math.PI / 8))), octagon_depth / 2,
                        -Math.Sin(1 * (Math.PI / 4) + (1 * (Math.PI / 8)))),
                    new Point3D(Math.Cos(1 * (Math.PI / 4) - (1 * (Math.PI / 8))), octagon_depth / 2,
                        -Math.Sin(1 * (Math.PI / 4) - (1 * (Math.PI / 8)))),
                    new Point3D(Math.Cos(1 * (Math.PI / 4) - (1 * (Math.PI / 8))), octagon_depth / 2,
                        Math.Sin(1 * (Math.PI / 4) - (1 * (Math.PI / 8)))),
                    new Point3D(Math.Cos(1 * (Math.PI / 4) + (1 * (Math.PI / 8))), octagon_depth / 2,
                        Math.Sin(1 * (Math.PI / 4) + (1 * (Math.PI / 8)))),
                    new Point3D(-Math.Cos(1 * (Math.PI / 4) + (1 * (Math.PI / 8))), octagon_depth / 2,
                        Math.Sin(1 * (Math.PI / 4) + (1 * (Math.PI / 8)))),
                    new Point3D(-Math.Cos(1 * (Math.PI / 4) - (1 * (Math.PI / 8))), octagon_depth / 2,
                        Math.Sin(1 * (Math.PI / 4) - (1 * (Math.PI / 8)))),
                    new Point3D(-Math.Cos(1 * (Math.PI / 4) - (1 * (Math.PI / 8))), octagon_depth / 2,
                        -Math.Sin(1 * (Math.PI / 4) - (1 * (Math.PI / 8)))),
                    new Point3D(-Math.Cos(1 * (Math.PI / 4) + (1 * (Math.PI / 8))), octagon_depth / 2,
                        -Math.Sin(1 * (Math.PI / 4) + (1 * (Math.PI / 8))))
                },
                new List<IndexTriangle> {new IndexTriangle(0,1,3), new IndexTriangle(1,2,3),  new IndexTriangle(0,3,4), new IndexTriangle(0,4,7),
                    new IndexTriangle(4,5,7), new IndexTriangle(5,6,7),  new IndexTriangle(8,11,9), new IndexTriangle(9,11,10), new IndexTriangle(8,12,11),
                    new IndexTriangle(8,15,12), new IndexTriangle(12,15,13), new IndexTriangle(13,15,14),  new IndexTriangle(0,8,9), new IndexTriangle(0,9,1),
                    new IndexTriangle(1,9,10), new IndexTriangle(1,10,2), new IndexTriangle(2,10,11), new IndexTriangle(2,11,3), new IndexTriangle(3,11,12),
                    new IndexTriangle(3,12,4), new IndexTriangle(4,12,13), new IndexTriangle(4,13,5), new IndexTriangle(5,13,14), new IndexTriangle(5,14,6),
                    new IndexTriangle(6,14,15), new IndexTriangle(6,15,7), new IndexTriangle(7,15,8), new IndexTriangle(7,8,0)},
                RF2ShapeManager.eRF2ShapeType.SHAPE_POLY_OCTAGON);

        /// <summary>
        /// Extrusion length 10/6 = 5/3, equal to the cross-section's z extent, so the caps sit at y
        /// = ±5/6.
        /// </summary>
        private static readonly double rectangle56_depth = 10.0 / 6.0;

        /// <summary>
        /// The cross-section is 5/3 along z by 2 along x, a 5:6 ratio, extruded by 5/3; the vertex
        /// order and triangles follow Square.
        /// </summary>
        public static ShapeData Rectangle56
        {
            get;
        } = new ShapeData(
                "Extruded Polygon Rectangle (5:6)",
                "RECTANGLE56",
                new List<Point3D>
                {
                    new Point3D(1, rectangle56_depth/2, -5.0 / 6.0), new Point3D(-1, rectangle56_depth/2, -5.0 / 6.0), new Point3D(1, rectangle56_depth/2, 5.0 / 6.0), new Point3D(-1, rectangle56_depth/2, 5.0 / 6.0),
                    new Point3D(1, -rectangle56_depth/2, -5.0 / 6.0), new Point3D(-1, -rectangle56_depth/2, -5.0 / 6.0), new Point3D(1, -rectangle56_depth/2, 5.0 / 6.0), new Point3D(-1,  -rectangle56_depth/2, 5.0 / 6.0)
                },
                new List<IndexTriangle> {
                    new IndexTriangle(1, 0, 2), new IndexTriangle(1, 2, 3), new IndexTriangle(3, 2, 7), new IndexTriangle(2, 6, 7),
                    new IndexTriangle(1, 3, 7), new IndexTriangle(1, 7, 5), new IndexTriangle(0, 6, 2), new IndexTriangle(0, 4, 6),
                    new IndexTriangle(5, 0, 1), new IndexTriangle(5, 4, 0), new IndexTriangle(4, 5, 7), new IndexTriangle(4, 7, 6)
                },
                RF2ShapeManager.eRF2ShapeType.SHAPE_POLY_RECTANGLE_56);

        /// <summary>
        /// 4/3, equal to the z extent of ±2/3, so the caps sit at y = ±2/3.
        /// </summary>
        private static readonly double rectangle23_depth = 4.0 / 3.0;

        /// <summary>
        /// The cross-section is 4/3 by 2, a 2:3 ratio; the vertex pattern and triangles follow
        /// Square.
        /// </summary>
        public static ShapeData Rectangle23
        {
            get;
        } = new ShapeData(
                "Extruded Polygon Rectangle (2:3)",
                "RECTANGLE23",
                new List<Point3D>
                {
                    new Point3D(1, rectangle23_depth/2, -2.0 / 3.0), new Point3D(-1, rectangle23_depth/2, -2.0 / 3.0), new Point3D(1, rectangle23_depth/2, 2.0 / 3.0), new Point3D(-1, rectangle23_depth/2, 2.0 / 3.0),
                    new Point3D(1, -rectangle23_depth/2, -2.0 / 3.0), new Point3D(-1, -rectangle23_depth/2, -2.0 / 3.0), new Point3D(1, -rectangle23_depth/2, 2.0 / 3.0), new Point3D(-1,  -rectangle23_depth/2, 2.0 / 3.0)
                },
                new List<IndexTriangle> {
                    new IndexTriangle(1, 0, 2), new IndexTriangle(1, 2, 3), new IndexTriangle(3, 2, 7), new IndexTriangle(2, 6, 7),
                    new IndexTriangle(1, 3, 7), new IndexTriangle(1, 7, 5), new IndexTriangle(0, 6, 2), new IndexTriangle(0, 4, 6),
                    new IndexTriangle(5, 0, 1), new IndexTriangle(5, 4, 0), new IndexTriangle(4, 5, 7), new IndexTriangle(4, 7, 6)
                },
                RF2ShapeManager.eRF2ShapeType.SHAPE_POLY_RECTANGLE_23);

        /// <summary>
        /// 1, equal to the z extent of ±0.5, so the caps sit at y = ±0.5.
        /// </summary>
        private static readonly double rectangle12_depth = 1.0 / 1.0;

        /// <summary>
        /// The cross-section is 1 by 2, a 1:2 ratio, so the box measures 2 × 1 × 1; the vertex
        /// pattern and triangles follow Square.
        /// </summary>
        public static ShapeData Rectangle12
        {
            get;
        } = new ShapeData(
                "Extruded Polygon Rectangle (1:2)",
                "RECTANGLE12",
                new List<Point3D>
                {
                    new Point3D(1, rectangle12_depth/2, -0.50), new Point3D(-1, rectangle12_depth/2, -0.50), new Point3D(1, rectangle12_depth/2, 0.50), new Point3D(-1, rectangle12_depth/2, 0.50),
                    new Point3D(1, -rectangle12_depth/2, -0.50), new Point3D(-1, -rectangle12_depth/2, -0.50), new Point3D(1, -rectangle12_depth/2, 0.50), new Point3D(-1,  -rectangle12_depth/2, 0.50)
                },
                new List<IndexTriangle> {
                    new IndexTriangle(1, 0, 2), new IndexTriangle(1, 2, 3), new IndexTriangle(3, 2, 7), new IndexTriangle(2, 6, 7),
                    new IndexTriangle(1, 3, 7), new IndexTriangle(1, 7, 5), new IndexTriangle(0, 6, 2), new IndexTriangle(0, 4, 6),
                    new IndexTriangle(5, 0, 1), new IndexTriangle(5, 4, 0), new IndexTriangle(4, 5, 7), new IndexTriangle(4, 7, 6)
                },
                RF2ShapeManager.eRF2ShapeType.SHAPE_POLY_RECTANGLE_12);

        /// <summary>
        /// 42 points given to six decimals and lying close to length 1. The first 12 are the poles
        /// (0, 0, ±1) plus two rings of five at z ≈ ±0.447, and the other 30 lie between them. For
        /// example, (0.723607, -0.525725, -0.44722) has squared length ≈ 0.5236 + 0.2764 + 0.2000 =
        /// 1.0000. Triangle indices go up to 41, so all 42 points must stay in this order.
        /// </summary>
        public static ShapeData Icosphere79
        {
            get;
        } = new ShapeData(
                "Icosphere (79 Faces)",
                "ICOSPHERE79",
                new List<Point3D>
                {
                new Point3D(0, 0, -1),
                new Point3D(0.723607, -0.525725, -0.44722),
                new Point3D(-0.276388, -0.850649, -0.44722),
                new Point3D(-0.894426, 0, -0.447216),
                new Point3D(-0.276388, 0.850649, -0.44722),
                new Point3D(0.723607, 0.525725, -0.44722),
                new Point3D(0.276388, -0.850649, 0.44722),
                new Point3D(-0.723607, -0.525725, 0.44722),
                new Point3D(-0.723607, 0.525725, 0.44722),
                new Point3D(0.276388, 0.850649, 0.44722),
                new Point3D(0.894426, 0, 0.447216),
                new Point3D(0, 0, 1),
                new Point3D(-0.162456, -0.499995, -0.850654),
                new Point3D(0.425323, -0.309011, -0.850654),
                new Point3D(0.262869, -0.809012, -0.525738),
                new Point3D(0.850648, 0, -0.525736),
                new Point3D(0.425323, 0.309011, -0.850654),
                new Point3D(-0.52573, 0, -0.850652),
                new Point3D(-0.688189, -0.499997, -0.525736),
                new Point3D(-0.162456, 0.499995, -0.850654),
                new Point3D(-0.688189, 0.499997, -0.525736),
                new Point3D(0.262869, 0.809012, -0.525738),
                new Point3D(0.951058, -0.309013, 0),
                new Point3D(0.951058, 0.309013, 0),
                new Point3D(0, -1, 0),
                new Point3D(0.587786, -0.809017, 0),
                new Point3D(-0.951058, -0.309013, 0),
                new Point3D(-0.587786, -0.809017, 0),
                new Point3D(-0.587786, 0.809017, 0),
                new Point3D(-0.951058, 0.309013, 0),
                new Point3D(0.587786, 0.809017, 0),
                new Point3D(0, 1, 0),
                new Point3D(0.688189, -0.499997, 0.525736),
                new Point3D(-0.262869, -0.809012, 0.525738),
                new Point3D(-0.850648, 0, 0.525736),
                new Point3D(-0.262869, 0.809012, 0.525738),
                new Point3D(0.688189, 0.499997, 0.525736),
                new Point3D(0.162456, -0.499995, 0.850654),
                new Point3D(0.52573, 0, 0.850652),
                new Point3D(-0.425323, -0.309011, 0.850654),
                new Point3D(-0.425323, 0.309011, 0.850654),
                new Point3D(0.162456, 0.499995, 0.850654)
                },
                new List<IndexTriangle>
                {
            new IndexTriangle(0, 13, 12),
            new IndexTriangle(1, 13, 15),
            new IndexTriangle(0, 12, 17),
            new IndexTriangle(0, 17, 19),
            new IndexTriangle(0, 19, 16),
            new IndexTriangle(1, 15, 22),
            new IndexTriangle(2, 14, 24),
            new IndexTriangle(3, 18, 26),
            new IndexTriangle(4, 20, 28),
            new IndexTriangle(5, 21, 30),
            new IndexTriangle(1, 22, 25),
            new IndexTriangle(2, 24, 27),
            new IndexTriangle(3, 26, 29),
            new IndexTriangle(4, 28, 31),
            new IndexTriangle(5, 30, 23),
            new IndexTriangle(6, 32, 37),
            new IndexTriangle(7, 33, 39),
            new IndexTriangle(8, 34, 40),
            new IndexTriangle(9, 35, 41),
            new IndexTriangle(10, 36, 38),
            new IndexTriangle(38, 41, 11),
            new IndexTriangle(38, 36, 41),
            new IndexTriangle(36, 9, 41),
            new IndexTriangle(41, 40, 11),
            new IndexTriangle(41, 35, 40),
            new IndexTriangle(35, 8, 40),
            new IndexTriangle(40, 39, 11),
            new IndexTriangle(40, 34, 39),
            new IndexTriangle(34, 7, 39),
            new IndexTriangle(39, 37, 11),
            new IndexTriangle(39, 33, 37),
            new IndexTriangle(33, 6, 37),
            new IndexTriangle(37, 38, 11),
            new IndexTriangle(37, 32, 38),
            new IndexTriangle(32, 10, 38),
            new IndexTriangle(23, 36, 10),
            new IndexTriangle(23, 30, 36),
            new IndexTriangle(30, 9, 36),
            new IndexTriangle(31, 35, 9),
            new IndexTriangle(31, 28, 35),
            new IndexTriangle(28, 8, 35),
            new IndexTriangle(29, 34, 8),
            new IndexTriangle(29, 26, 34),
            new IndexTriangle(26, 7, 34),
            new IndexTriangle(27, 33, 7),
            new IndexTriangle(27, 24, 33),
            new IndexTriangle(24, 6, 33),
            new IndexTriangle(25, 32, 6),
            new IndexTriangle(25, 22, 32),
            new IndexTriangle(22, 10, 32),
            new IndexTriangle(30, 31, 9),
            new IndexTriangle(30, 21, 31),
            new IndexTriangle(21, 4, 31),
            new IndexTriangle(28, 29, 8),
            new IndexTriangle(28, 20, 29),
            new IndexTriangle(20, 3, 29),
            new IndexTriangle(26, 27, 7),
            new IndexTriangle(26, 18, 27),
            new IndexTriangle(18, 2, 27),
            new IndexTriangle(24, 25, 6),
            new IndexTriangle(24, 14, 25),
            new IndexTriangle(14, 1, 25),
            new IndexTriangle(22, 23, 10),
            new IndexTriangle(22, 15, 23),
            new IndexTriangle(15, 5, 23),
            new IndexTriangle(16, 21, 5),
            new IndexTriangle(16, 19, 21),
            new IndexTriangle(19, 4, 21),
            new IndexTriangle(19, 20, 4),
            new IndexTriangle(19, 17, 20),
            new IndexTriangle(17, 3, 20),
            new IndexTriangle(17, 18, 3),
            new IndexTriangle(17, 12, 18),
            new IndexTriangle(12, 2, 18),
            new IndexTriangle(15, 16, 5),
            new IndexTriangle(15, 13, 16),
            new IndexTriangle(13, 0, 16),
            new IndexTriangle(12, 14, 2),
            new IndexTriangle(12, 13, 14),
            new IndexTriangle(13, 1, 14)
                },
                RF2ShapeManager.eRF2ShapeType.SHAPE_SPHERE);

        /// <summary>
        /// 18 points: the six unit axis points plus twelve with two coordinates of magnitude
        /// 0.707107. The 32 triangles come in eight groups of four, one group per octant; the first
        /// group, (0,1,2), (1,3,4), (2,1,4) and (2,4,5), covers x, y, z ≥ 0 using axis points 0, 3
        /// and 5 and the three points between them.
        /// </summary>
        public static ShapeData Icosphere32
        {
            get;
        } = new ShapeData(
                "Icosphere (32 Faces)",
                "ICOSPHERE32",
                new List<Point3D>
                {
                    new Point3D(0.0,1.0,0.0),
                    new Point3D(0.0,0.707107,0.707107),
                    new Point3D(0.707107,0.707107,0.0),
                    new Point3D(0.0,0.0,1.0),
                    new Point3D(0.707107,0.0,0.707107),
                    new Point3D(1.0,0.0,0.0),
                    new Point3D(-1.0,0.0,0.0),
                    new Point3D(-0.707107,0.0,0.707107),
                    new Point3D(-0.707107,0.707107,0.0),
                    new Point3D(0.0,-1.0,0.0),
                    new Point3D(0.0,-0.707107,0.707107),
                    new Point3D(-0.707107,-0.707107,0.0),
                    new Point3D(0.7071007,-0.707107,0.0),
                    new Point3D(0.0,0.0,-1.0),
                    new Point3D(0.0,0.707107,-0.707107),
                    new Point3D(0.707107,0.0,-0.707107),
                    new Point3D(-0.707107,0.0,-0.707107),
                    new Point3D(0.0,-0.707107,-0.707107),
                },
                new List<IndexTriangle>
                {
                    new IndexTriangle(0,1,2),
                    new IndexTriangle(1,3,4),
                    new IndexTriangle(2,1,4),
                    new IndexTriangle(2,4,5),
                    new IndexTriangle(6,7,8),
                    new IndexTriangle(7,3,1),
                    new IndexTriangle(8,7,1),
                    new IndexTriangle(8,1,0),
                    new IndexTriangle(9,10,11),
                    new IndexTriangle(10,3,7),
                    new IndexTriangle(11,10,7),
                    new IndexTriangle(11,7,6),
                    new IndexTriangle(5,4,12),
                    new IndexTriangle(4,3,10),
                    new IndexTriangle(12,4,10),
                    new IndexTriangle(12,10,9),
                    new IndexTriangle(13,14,15),
                    new IndexTriangle(14,0,2),
                    new IndexTriangle(15,14,2),
                    new IndexTriangle(15,2,5),
                    new IndexTriangle(13,16,14),
                    new IndexTriangle(16,6,8),
                    new IndexTriangle(14,16,8),
                    new IndexTriangle(14,8,0),
                    new IndexTriangle(13,17,16),
                    new IndexTriangle(17,9,11),
                    new IndexTriangle(16,17,11),
                    new IndexTriangle(16,11,6),
                    new IndexTriangle(13,15,17),
                    new IndexTriangle(15,5,12),
                    new IndexTriangle(17,15,12),
                    new IndexTriangle(17,12,9)},
                RF2ShapeManager.eRF2ShapeType.SHAPE_SPHERE); //this shape doesn't fit very nicely along the sphere radius, but there isn't much inspection of the shape besides its corners so it is okay
    }
}
