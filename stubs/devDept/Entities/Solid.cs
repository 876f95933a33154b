// Stand-in for devDept.Eyeshot.Entities.Solid (outside library not served by any registry): a solid kept as
// portions, each a closed triangle mesh that also holds its boundary as half-edge data (edges, faces, cycles).
// The portions' meshes, the primitives built from meshes, point tests and plane cuts are worked out here; the
// solid booleans and sweeps are plain stand-ins that give no result.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Solid : Entity, IFace
    {
        /// <summary>One half-edge of a portion: its end vertices, its neighbours in its cycle and the faces on its sides.</summary>
        public class EdgeData
        {
            public int Type { get; set; }

            public int BeginVertex { get; set; }

            public int EndVertex { get; set; }

            public int PreviousEdge { get; set; }

            public int NextEdge { get; set; }

            public int PreviousFace { get; set; }

            public int NextFace { get; set; }

            public float Angle { get; set; }
        }

        /// <summary>A face of a portion: its label and its first contour (cycle).</summary>
        public class Face
        {
            public int FaceLabel { get; set; }

            public int FirstContour { get; set; }
        }

        /// <summary>A closed contour of a face: its first half-edge and the face's next contour (-1 for none).</summary>
        public class Cycle
        {
            public int FirstEdge { get; set; }

            public int NextContour { get; set; }
        }

        /// <summary>A connected part of the solid: a mesh whose triangles fill the faces of its half-edge boundary.</summary>
        public class Portion : Mesh
        {
            /// <summary>The portion with the given boundary; its triangles fill each face (the outline minus the face's other contours).</summary>
            public Portion(EdgeData[] edgeDatas, Face[] faces, Cycle[] cycles, Point3D[] vertices, int id) : base(natureType.Plain)
            {
                EdgeDatas = edgeDatas;
                Faces = faces;
                Cycles = cycles;
                Vertices = vertices;
                Id = id;
                Triangles = FillFaces();
                UpdateBoundingBox(null);
            }

            /// <summary>The portion of the triangles: one face, one cycle and three half-edges for each triangle.</summary>
            internal Portion(Point3D[] vertices, IndexTriangle[] triangles, int id) : base(natureType.Plain)
            {
                Vertices = vertices;
                Triangles = triangles.Select(t => new IndexTriangle(t.V1, t.V2, t.V3)).ToArray();
                Id = id;
                BuildHalfEdges();
                UpdateBoundingBox(null);
            }

            public EdgeData[] EdgeDatas { get; set; }

            public Face[] Faces { get; set; }

            public Cycle[] Cycles { get; set; }

            public int Id { get; set; }

            /// <summary>The number of faces of the portion.</summary>
            public int FaceCount => Faces?.Length ?? 0;

            /// <summary>The contours of a face as closed paths: the outline, then the holes (its other contours).</summary>
            public void GetFace(int index, out LinearPath outer, out LinearPath[] inner, double tolerance)
            {
                outer = null;
                inner = new LinearPath[0];
                if (Faces == null || index < 0 || index >= Faces.Length || Cycles == null || EdgeDatas == null || Vertices == null)
                    return;
                var rings = new List<LinearPath>();
                for (int c = Faces[index].FirstContour, guard = 0; c >= 0 && c < Cycles.Length && guard <= Cycles.Length; c = Cycles[c].NextContour, guard++)
                {
                    List<Point3D> ring = CycleVertices(Cycles[c]).Select(v => (Point3D)Vertices[v].Clone()).ToList();
                    if (ring.Count > 0)
                        ring.Add((Point3D)ring[0].Clone());
                    rings.Add(new LinearPath(ring));
                }
                if (rings.Count == 0)
                    return;
                outer = rings[0];
                inner = rings.Skip(1).ToArray();
            }

            /// <summary>The vertex indices of a cycle, walking its half-edges from the first.</summary>
            private List<int> CycleVertices(Cycle cycle)
            {
                var ring = new List<int>();
                int e = cycle.FirstEdge;
                for (int guard = 0; e >= 0 && e < EdgeDatas.Length && guard <= EdgeDatas.Length; guard++)
                {
                    ring.Add(EdgeDatas[e].BeginVertex);
                    e = EdgeDatas[e].NextEdge;
                    if (e == cycle.FirstEdge)
                        break;
                }
                return ring;
            }

            private IndexTriangle[] FillFaces()
            {
                var triangles = new List<IndexTriangle>();
                if (Faces == null || Cycles == null || EdgeDatas == null || Vertices == null)
                    return triangles.ToArray();
                foreach (Face face in Faces)
                {
                    var rings = new List<List<int>>();
                    for (int c = face.FirstContour, guard = 0; c >= 0 && c < Cycles.Length && guard <= Cycles.Length; c = Cycles[c].NextContour, guard++)
                        rings.Add(CycleVertices(Cycles[c]));
                    if (rings.Count == 0 || rings[0].Count < 3)
                        continue;
                    List<int> outer = rings[0];
                    if (outer.Count == 3 && rings.Count == 1)
                    {
                        triangles.Add(new IndexTriangle(outer[0], outer[1], outer[2]));
                        continue;
                    }
                    // Local indices of the ear clipping: the outline's points, then each hole's in turn.
                    var all = new List<int>(outer);
                    var holes = new List<List<Point3D>>();
                    foreach (List<int> hole in rings.Skip(1).Where(r => r.Count >= 3))
                    {
                        all.AddRange(hole);
                        holes.Add(hole.Select(v => Vertices[v]).ToList());
                    }
                    List<Point3D> outline = outer.Select(v => Vertices[v]).ToList();
                    foreach (IndexTriangle t in TriangulatePolygon(outline, holes, PolygonNormal(outline)))
                        triangles.Add(new IndexTriangle(all[t.V1], all[t.V2], all[t.V3]));
                }
                return triangles.ToArray();
            }

            private void BuildHalfEdges()
            {
                int n = Triangles.Length;
                var edges = new EdgeData[3 * n];
                var faces = new Face[n];
                var cycles = new Cycle[n];
                var owner = new Dictionary<Tuple<int, int>, int>();
                for (int t = 0; t < n; t++)
                {
                    int[] v = { Triangles[t].V1, Triangles[t].V2, Triangles[t].V3 };
                    for (int k = 0; k < 3; k++)
                    {
                        edges[3 * t + k] = new EdgeData
                        {
                            BeginVertex = v[k],
                            EndVertex = v[(k + 1) % 3],
                            PreviousEdge = 3 * t + (k + 2) % 3,
                            NextEdge = 3 * t + (k + 1) % 3,
                            NextFace = t,
                            PreviousFace = -1
                        };
                        owner[Tuple.Create(v[k], v[(k + 1) % 3])] = t;
                    }
                    faces[t] = new Face { FaceLabel = t, FirstContour = t };
                    cycles[t] = new Cycle { FirstEdge = 3 * t, NextContour = -1 };
                }
                // The face on the other side of a half-edge is the one walking it the other way.
                foreach (EdgeData e in edges)
                {
                    int other;
                    if (owner.TryGetValue(Tuple.Create(e.EndVertex, e.BeginVertex), out other))
                        e.PreviousFace = other;
                }
                EdgeDatas = edges;
                Faces = faces;
                Cycles = cycles;
            }

            public override object Clone() => new Portion(Vertices.Select(p => (Point3D)p.Clone()).ToArray(), Triangles, Id);
        }

        public Solid() : base(entityNatureType.Surface)
        {
            Portions = new List<Portion>();
            SmoothingAngle = Mesh.DefaultSmoothingAngle;
        }

        public Solid(bool smooth, TextureMappingData textureMapping, IList<Portion> portions) : this()
        {
            TextureMapping = textureMapping;
            Portions = portions.ToList();
            Regen(0);
        }

        /// <summary>Copy constructor: the portions are copied.</summary>
        public Solid(Solid another) : base(another)
        {
            Portions = another.Portions.Select(p => (Portion)p.Clone()).ToList();
            TextureMapping = another.TextureMapping;
            SmoothingAngle = another.SmoothingAngle;
        }

        public List<Portion> Portions { get; set; }

        public TextureMappingData TextureMapping { get; set; }

        /// <summary>Angle (radians) between neighbouring faces above which their edge is drawn sharp.</summary>
        public double SmoothingAngle { get; set; }

        /// <summary>Whether every portion bounds a volume.</summary>
        public bool IsClosed => Portions.Count > 0 && Portions.All(p => p.IsClosed);

        /// <summary>The vertices of all portions.</summary>
        public override void Regen(double chordalErr)
        {
            Vertices = Portions.SelectMany(p => p.Vertices ?? new Point3D[0]).ToArray();
            UpdateBoundingBox(null);
        }

        public override void Regen(RegenParams data)
        {
            Regen(0);
        }

        public override void TransformBy(Transformation xform)
        {
            foreach (Portion p in Portions)
                p.TransformBy(xform);
            Regen(0);
        }

        /// <summary>The portions' triangles as one mesh; with weld coincident vertices are merged.</summary>
        public Mesh ConvertToMesh(bool weld = false)
        {
            var mesh = new Mesh { Color = Color, ColorMethod = ColorMethod, LayerName = LayerName };
            foreach (Portion p in Portions)
                mesh.MergeWith(new Mesh(p.Vertices.Select(v => (Point3D)v.Clone()).ToArray(), p.Triangles.Select(t => new IndexTriangle(t.V1, t.V2, t.V3)).ToArray()));
            if (weld)
                mesh.Weld();
            mesh.UpdateBoundingBox(null);
            return mesh;
        }

        /// <summary>The solid as a mesh (see ConvertToMesh).</summary>
        public Mesh ConvertFromSolid() => ConvertToMesh();

        public Mesh[] GetPolygonMeshes() => Portions.Select(p => new Mesh(p.Vertices, p.Triangles)).ToArray();

        public ICurve[] Section(Plane plane, double tolerance) => ConvertToMesh().Section(plane, tolerance);

        /// <summary>Whether the point is inside one of the portions.</summary>
        public bool IsPointInside(Point3D point) => Portions.Any(p => p.IsPointInside(point));

        /// <summary>Turns every portion inside out.</summary>
        public void FlipNormal()
        {
            foreach (Portion p in Portions)
            {
                p.FlipNormal();
                Portion rebuilt = new Portion(p.Vertices, p.Triangles, p.Id);
                p.EdgeDatas = rebuilt.EdgeDatas;
                p.Faces = rebuilt.Faces;
                p.Cycles = rebuilt.Cycles;
            }
        }

        /// <summary>Texture mapping only changes how the solid is drawn: nothing is done here.</summary>
        public void ApplyTextureMapping(textureMappingType mappingType, double scaleU, double scaleV)
        {
        }

        /// <summary>Removes the part of the solid in front of the plane (where its normal points), capping the cut.</summary>
        public booleanFailureType CutBy(Plane plane)
        {
            Solid[] leftOver;
            return CutBy(plane, true, out leftOver);
        }

        /// <summary>Removes the part of the solid in front of the plane; leftOver is the removed part; with closed the cuts are capped.</summary>
        public booleanFailureType CutBy(Plane plane, bool closed, out Solid[] leftOver)
        {
            leftOver = new Solid[0];
            Mesh mesh = ConvertToMesh(true);
            var flipped = (Plane)plane.Clone();
            flipped.Flip();
            Mesh other = (Mesh)mesh.Clone();
            booleanFailureType result = mesh.CutBy(plane, closed);
            if (result != booleanFailureType.CorrectlyExecuted)
                return result;
            if (other.CutBy(flipped, closed) == booleanFailureType.CorrectlyExecuted)
                leftOver = new[] { FromMesh(other) };
            Portions = FromMesh(mesh).Portions;
            Regen(0);
            return result;
        }

        public override object Clone() => new Solid(this);

        #region Builders

        /// <summary>The solid whose portions are the connected parts of the triangles.</summary>
        public static Solid FromTriangles(IList<Point3D> vertices, IList<IndexTriangle> triangles)
        {
            return FromMesh(new Mesh(vertices.ToArray(), triangles.ToArray()));
        }

        private static Solid FromMesh(Mesh mesh)
        {
            Mesh[] parts = mesh.SplitDisjoint();
            var portions = parts.Select((m, i) => new Portion(m.Vertices, m.Triangles, i)).ToList();
            return new Solid(false, null, portions);
        }

        /// <summary>A box from the origin to (width, depth, height).</summary>
        public static Solid CreateBox(double width, double depth, double height) => FromMesh(Mesh.CreateBox(width, depth, height));

        /// <summary>A cylinder of the radius from axis point 0 to axis point 1.</summary>
        public static Solid CreateCylinder(double radius, Point3D axis0, Point3D axis1, int slices) => FromMesh(Mesh.CreateCylinder(radius, axis0, axis1, slices, Mesh.natureType.Plain));

        /// <summary>A cylinder of the radius and height standing on the origin along Z.</summary>
        public static Solid CreateCylinder(double radius, double height, int slices) => FromMesh(Mesh.CreateCylinder(radius, height, slices, Mesh.natureType.Plain));

        /// <summary>A sphere around the origin.</summary>
        public static Solid CreateSphere(double radius, int slices, int stacks) => FromMesh(Mesh.CreateSphere(radius, slices, stacks, Mesh.natureType.Plain));

        #endregion

        #region Stand-ins for solid modelling

        /// <summary>Solid booleans are not part of this stand-in: the result is empty.</summary>
        public static Solid[] Union(IList<Solid> solids) => new Solid[0];

        /// <summary>Solid booleans are not part of this stand-in: the result is empty.</summary>
        public static Solid[] Union(Solid first, Solid second, double tolerance = 0) => new Solid[0];

        /// <summary>Solid booleans are not part of this stand-in: the result is empty.</summary>
        public static Solid[] Difference(Solid first, Solid second, double tolerance = 0) => new Solid[0];

        /// <summary>Solid booleans are not part of this stand-in: the result is empty.</summary>
        public static Solid[] Intersection(Solid first, Solid second, double tolerance = 0) => new Solid[0];

        /// <summary>Solid booleans are not part of this stand-in: the result is empty.</summary>
        public static Solid[] Intersection<T>(T first, T second, double tolerance = 0) where T : Solid => new Solid[0];

        /// <summary>Sweeping is not part of this stand-in: no solid comes back.</summary>
        public static Solid Sweep(ICurve rail, Region profile, double tolerance) => null;

        #endregion
    }
}
