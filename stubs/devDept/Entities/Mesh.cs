// Stand-in for devDept.Eyeshot.Entities.Mesh (outside library not served by any registry): a triangle mesh: its
// vertices, index triangles, normals and texture coordinates, with the mesh operations the suite calls worked out
// on that data (welding, merging, normals, orientation, ray and segment tests, plane sections and cuts, connected
// parts, volume) and the primitive builders (box, sphere, cylinder, cone, torus, spring, arrow, planar faces); as a
// solid it is its triangles as one portion. Texture and material mapping and drawing are plain stand-ins.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot.Entities
{
    public class Mesh : IIsosurface, IFace
    {
        /// <summary>What each triangle carries besides its vertex indices (colour, normals, texture coordinates).</summary>
        public enum natureType
        {
            Plain,
            Smooth,
            ColorPlain,
            ColorSmooth,
            MulticolorPlain,
            MulticolorSmooth,
            RichPlain,
            RichSmooth,
            PlainMesh,
            PlainVisualization,
            PlainWireframe,
            Solid
        }

        /// <summary>Which edges are drawn.</summary>
        public enum edgeStyleType
        {
            None,
            Free,
            Sharp,
            Overlay
        }

        #region Constructors

        public Mesh() : this(natureType.Plain) { }

        public Mesh(natureType nature) : this(nature, edgeStyleType.Sharp) { }

        public Mesh(natureType nature, edgeStyleType edgeStyle) : base(entityNatureType.Surface)
        {
            MeshNature = nature;
            EdgeStyle = edgeStyle;
            SmoothingAngle = DefaultSmoothingAngle;
            Vertices = new Point3D[0];
            Triangles = new IndexTriangle[0];
        }

        /// <summary>A mesh with room for the given numbers of vertices and triangles (the slots are null).</summary>
        public Mesh(int vertexCount, int triangleCount) : this(vertexCount, triangleCount, natureType.Plain) { }

        public Mesh(int vertexCount, int triangleCount, natureType nature) : this(vertexCount, triangleCount, nature, edgeStyleType.Sharp) { }

        public Mesh(int vertexCount, int triangleCount, natureType nature, edgeStyleType edgeStyle) : this(nature, edgeStyle)
        {
            Vertices = new Point3D[vertexCount];
            Triangles = new IndexTriangle[triangleCount];
        }

        /// <summary>A mesh on the given vertices and triangles; arrays are kept as they are, other lists are copied.</summary>
        public Mesh(IEnumerable<Point3D> vertices, IEnumerable<IndexTriangle> triangles) : this(vertices, triangles, natureType.Plain) { }

        public Mesh(IEnumerable<Point3D> vertices, IEnumerable<IndexTriangle> triangles, natureType nature) : this(nature)
        {
            Vertices = vertices as Point3D[] ?? vertices.ToArray();
            Triangles = triangles as IndexTriangle[] ?? triangles.ToArray();
            UpdateBoundingBox(null);
        }

        /// <summary>Copy constructor: deep copies of the vertices, triangles, normals and texture coordinates.</summary>
        public Mesh(Mesh another) : base(another)
        {
            MeshNature = another.MeshNature;
            EdgeStyle = another.EdgeStyle;
            SmoothingAngle = another.SmoothingAngle;
            Triangles = another.Triangles?.Select(t => (IndexTriangle)t?.Clone()).ToArray();
            Normals = another.Normals?.Select(n => (Vector3D)n?.Clone()).ToArray();
            TextureCoords = another.TextureCoords?.ToArray();
            Edges = another.Edges?.Select(e => (IndexLine)e?.Clone()).ToArray();
        }

        #endregion

        #region Data

        /// <summary>The default angle (radians) between faces above which an edge is sharp.</summary>
        public const double DefaultSmoothingAngle = Math.PI / 6;

        public IndexTriangle[] Triangles { get; set; }

        /// <summary>For smooth natures the normals the triangles' N indices point to; otherwise one per vertex when computed.</summary>
        public Vector3D[] Normals { get; set; }

        public PointF[] TextureCoords { get; set; }

        /// <summary>The edges drawn for this mesh (see ComputeEdges).</summary>
        public IndexLine[] Edges { get; set; }

        public natureType MeshNature { get; set; }

        public edgeStyleType EdgeStyle { get; set; }

        /// <summary>Angle (radians) between the normals of two neighbouring triangles above which their edge is sharp.</summary>
        public double SmoothingAngle { get; set; }

        /// <summary>The three corner points of a triangle.</summary>
        public Point3D[] GetTriangleVertices(int triangleIndex)
        {
            IndexTriangle t = Triangles[triangleIndex];
            return new[] { Vertices[t.V1], Vertices[t.V2], Vertices[t.V3] };
        }

        /// <summary>A copy with its own vertices, triangles, normals and texture coordinates.</summary>
        public override object Clone()
        {
            var copy = (Mesh)base.Clone();
            copy.Triangles = Triangles?.Select(t => (IndexTriangle)t?.Clone()).ToArray();
            copy.Normals = Normals?.Select(n => (Vector3D)n?.Clone()).ToArray();
            copy.TextureCoords = TextureCoords?.ToArray();
            copy.Edges = Edges?.Select(e => (IndexLine)e?.Clone()).ToArray();
            return copy;
        }

        public override void TransformBy(Transformation xform)
        {
            base.TransformBy(xform);
            if (Normals != null)
            {
                foreach (Vector3D n in Normals)
                {
                    if (n == null)
                        continue;
                    n.TransformBy(xform);
                    n.Normalize();
                }
            }
        }

        /// <summary>The mesh itself: a mesh is already its own tessellation.</summary>
        public Mesh[] GetPolygonMeshes()
        {
            return new[] { this };
        }

        #endregion

        #region Editing

        /// <summary>Appends the other mesh's vertices and triangles (its triangles re-indexed), then optionally welds.</summary>
        public void MergeWith(Mesh other, bool weld = false, bool updateNormals = false)
        {
            if (other == null)
                return;
            int offset = Vertices?.Length ?? 0;
            var vertices = new List<Point3D>(Vertices ?? new Point3D[0]);
            vertices.AddRange(other.Vertices.Select(p => (Point3D)p.Clone()));
            var triangles = new List<IndexTriangle>(Triangles ?? new IndexTriangle[0]);
            foreach (IndexTriangle t in other.Triangles)
            {
                var copy = (IndexTriangle)t.Clone();
                copy.V1 += offset;
                copy.V2 += offset;
                copy.V3 += offset;
                triangles.Add(copy);
            }
            Vertices = vertices.ToArray();
            Triangles = triangles.ToArray();
            if (weld)
                Weld();
            if (updateNormals)
                UpdateNormals();
            UpdateBoundingBox(null);
        }

        /// <summary>Appends the meshes of a face entity (a triangle or a quad), then optionally welds.</summary>
        public void MergeWith(IFace other, bool weld)
        {
            foreach (Mesh mesh in other.GetPolygonMeshes())
                MergeWith(mesh, weld);
        }

        /// <summary>Merges vertices with equal coordinates into one and re-indexes the triangles; unused vertices go.</summary>
        public void Weld()
        {
            if (Vertices == null || Triangles == null)
                return;
            var index = new Dictionary<Point3D, int>();
            var map = new int[Vertices.Length];
            var kept = new List<Point3D>();
            var used = new bool[Vertices.Length];
            foreach (IndexTriangle t in Triangles)
            {
                used[t.V1] = true;
                used[t.V2] = true;
                used[t.V3] = true;
            }
            for (int i = 0; i < Vertices.Length; i++)
            {
                if (!used[i] || Vertices[i] == null)
                {
                    map[i] = -1;
                    continue;
                }
                int j;
                if (!index.TryGetValue(Vertices[i], out j))
                {
                    j = kept.Count;
                    index.Add(Vertices[i], j);
                    kept.Add(Vertices[i]);
                }
                map[i] = j;
            }
            foreach (IndexTriangle t in Triangles)
            {
                t.V1 = map[t.V1];
                t.V2 = map[t.V2];
                t.V3 = map[t.V3];
            }
            Vertices = kept.ToArray();
            if (Normals != null && Normals.Length != Vertices.Length && !IsSmoothNature(MeshNature))
                Normals = null;
        }

        /// <summary>Reverses every triangle, so the normals point the other way.</summary>
        public void FlipNormal()
        {
            if (Triangles != null)
            {
                foreach (IndexTriangle t in Triangles)
                    t.FlipNormal();
            }
            if (Normals != null)
            {
                foreach (Vector3D n in Normals)
                    n?.Negate();
            }
        }

        /// <summary>
        /// Makes neighbouring triangles wind the same way (each shared edge is walked in opposite directions), then
        /// turns each closed part so its normals point outwards (positive volume).
        /// </summary>
        public void FixNormals()
        {
            if (Triangles == null || Triangles.Length == 0)
                return;
            var edgeTriangles = new Dictionary<long, List<int>>();
            for (int i = 0; i < Triangles.Length; i++)
            {
                foreach (var e in TriangleEdges(Triangles[i]))
                {
                    long key = EdgeKey(e.Item1, e.Item2);
                    List<int> list;
                    if (!edgeTriangles.TryGetValue(key, out list))
                        edgeTriangles.Add(key, list = new List<int>(2));
                    list.Add(i);
                }
            }
            var visited = new bool[Triangles.Length];
            for (int seed = 0; seed < Triangles.Length; seed++)
            {
                if (visited[seed])
                    continue;
                var part = new List<int>();
                var queue = new Queue<int>();
                queue.Enqueue(seed);
                visited[seed] = true;
                bool closed = true;
                while (queue.Count > 0)
                {
                    int i = queue.Dequeue();
                    part.Add(i);
                    foreach (var e in TriangleEdges(Triangles[i]))
                    {
                        List<int> neighbours = edgeTriangles[EdgeKey(e.Item1, e.Item2)];
                        if (neighbours.Count != 2)
                            closed = false;
                        foreach (int j in neighbours)
                        {
                            if (visited[j])
                                continue;
                            visited[j] = true;
                            // The neighbour walks the shared edge the same way round: it is flipped.
                            if (TriangleEdges(Triangles[j]).Any(f => f.Item1 == e.Item1 && f.Item2 == e.Item2))
                                Triangles[j].FlipNormal();
                            queue.Enqueue(j);
                        }
                    }
                }
                if (closed && SignedVolume(part) < 0)
                {
                    foreach (int i in part)
                        Triangles[i].FlipNormal();
                }
            }
            if (Normals != null)
                UpdateNormals();
        }

        /// <summary>Recomputes the normals: one per vertex (the area-weighted mean of the triangles around it).</summary>
        public void UpdateNormals()
        {
            if (Vertices == null || Triangles == null)
                return;
            var normals = new Vector3D[Vertices.Length];
            for (int i = 0; i < normals.Length; i++)
                normals[i] = new Vector3D(0, 0, 0);
            foreach (IndexTriangle t in Triangles)
            {
                Vector3D n = TriangleNormal(Vertices[t.V1], Vertices[t.V2], Vertices[t.V3], false);
                foreach (int v in new[] { t.V1, t.V2, t.V3 })
                {
                    normals[v].X += n.X;
                    normals[v].Y += n.Y;
                    normals[v].Z += n.Z;
                }
            }
            foreach (Vector3D n in normals)
            {
                if (!n.IsZero)
                    n.Normalize();
            }
            Normals = normals;
            foreach (IndexTriangle t in Triangles)
            {
                var s = t as SmoothTriangle;
                if (s != null)
                {
                    s.N1 = t.V1;
                    s.N2 = t.V2;
                    s.N3 = t.V3;
                }
                var rs = t as RichSmoothTriangle;
                if (rs != null)
                {
                    rs.N1 = t.V1;
                    rs.N2 = t.V2;
                    rs.N3 = t.V3;
                }
            }
        }

        /// <summary>
        /// The edges to draw: the free edges (used by one triangle) and, unless EdgeStyle is Free, the sharp edges
        /// (between triangles whose normals differ by more than SmoothingAngle).
        /// </summary>
        public void ComputeEdges()
        {
            var edges = new List<IndexLine>();
            if (Triangles != null && EdgeStyle != edgeStyleType.None)
            {
                var edgeTriangles = new Dictionary<long, List<int>>();
                var order = new List<long>();
                for (int i = 0; i < Triangles.Length; i++)
                {
                    foreach (var e in TriangleEdges(Triangles[i]))
                    {
                        long key = EdgeKey(e.Item1, e.Item2);
                        List<int> list;
                        if (!edgeTriangles.TryGetValue(key, out list))
                        {
                            edgeTriangles.Add(key, list = new List<int>(2));
                            order.Add(key);
                        }
                        list.Add(i);
                    }
                }
                double cosLimit = Math.Cos(SmoothingAngle);
                foreach (long key in order)
                {
                    List<int> list = edgeTriangles[key];
                    bool draw = list.Count == 1;
                    if (!draw && EdgeStyle != edgeStyleType.Free && list.Count == 2)
                    {
                        Vector3D n1 = TriangleNormal(Triangles[list[0]], true);
                        Vector3D n2 = TriangleNormal(Triangles[list[1]], true);
                        draw = Vector3D.Dot(n1, n2) < cosLimit;
                    }
                    else if (list.Count > 2)
                        draw = true;
                    if (draw)
                        edges.Add(new IndexLine((int)(key >> 32), (int)(key & 0xffffffff)));
                }
            }
            Edges = edges.ToArray();
        }

        /// <summary>The connected parts (triangles sharing vertices), each as a mesh of its own; this mesh when it is one part.</summary>
        public Mesh[] SplitDisjoint()
        {
            if (Triangles == null || Triangles.Length == 0)
                return new[] { this };
            var parent = Enumerable.Range(0, Vertices.Length).ToArray();
            Func<int, int> find = null;
            find = v =>
            {
                while (parent[v] != v)
                {
                    parent[v] = parent[parent[v]];
                    v = parent[v];
                }
                return v;
            };
            foreach (IndexTriangle t in Triangles)
            {
                parent[find(t.V2)] = find(t.V1);
                parent[find(t.V3)] = find(t.V1);
            }
            var groups = new Dictionary<int, List<IndexTriangle>>();
            var order = new List<int>();
            foreach (IndexTriangle t in Triangles)
            {
                int root = find(t.V1);
                List<IndexTriangle> list;
                if (!groups.TryGetValue(root, out list))
                {
                    groups.Add(root, list = new List<IndexTriangle>());
                    order.Add(root);
                }
                list.Add(t);
            }
            if (order.Count == 1)
                return new[] { this };
            return order.Select(root => SubMesh(groups[root])).ToArray();
        }

        /// <summary>A mesh of the given triangles of this one, with only the vertices they use.</summary>
        private Mesh SubMesh(IList<IndexTriangle> triangles)
        {
            var map = new Dictionary<int, int>();
            var vertices = new List<Point3D>();
            Func<int, int> remap = v =>
            {
                int j;
                if (!map.TryGetValue(v, out j))
                {
                    j = vertices.Count;
                    map.Add(v, j);
                    vertices.Add((Point3D)Vertices[v].Clone());
                }
                return j;
            };
            var tris = new List<IndexTriangle>();
            foreach (IndexTriangle t in triangles)
            {
                var copy = (IndexTriangle)t.Clone();
                copy.V1 = remap(t.V1);
                copy.V2 = remap(t.V2);
                copy.V3 = remap(t.V3);
                tris.Add(copy);
            }
            var mesh = new Mesh(vertices.ToArray(), tris.ToArray(), MeshNature)
            {
                Color = Color,
                ColorMethod = ColorMethod,
                LayerName = LayerName,
                EdgeStyle = EdgeStyle,
                SmoothingAngle = SmoothingAngle
            };
            return mesh;
        }

        #endregion

        #region Queries

        /// <summary>Whether the point is inside the closed mesh (a ray from it crosses the surface an odd number of times).</summary>
        public bool IsPointInside(Point3D point)
        {
            if (Vertices == null || Triangles == null || Triangles.Length == 0)
                return false;
            if (BoxMin != null && BoxMax != null &&
                (point.X < BoxMin.X || point.Y < BoxMin.Y || point.Z < BoxMin.Z || point.X > BoxMax.X || point.Y > BoxMax.Y || point.Z > BoxMax.Z))
                return false;
            // A slightly skewed direction keeps the ray off edges and vertices of axis-aligned meshes.
            var direction = new Vector3D(0.5773502691896258, 0.5773502691896258 * 1.0000013, 0.5773502691896258 * 0.9999987);
            int crossings = 0;
            foreach (IndexTriangle t in Triangles)
            {
                double s;
                if (RayTriangle(point, direction, Vertices[t.V1], Vertices[t.V2], Vertices[t.V3], out s) && s > 0)
                    crossings++;
            }
            return crossings % 2 == 1;
        }

        /// <summary>The triangles the segment crosses, nearest to its start first.</summary>
        public IList<HitTriangle> FindClosestTriangle(Transformation transformation, Segment3D segment)
        {
            var hits = new List<Tuple<double, HitTriangle>>();
            if (Vertices == null || Triangles == null)
                return new List<HitTriangle>();
            Vector3D direction = segment.P1 - segment.P0;
            for (int i = 0; i < Triangles.Length; i++)
            {
                IndexTriangle t = Triangles[i];
                Point3D a = Vertices[t.V1], b = Vertices[t.V2], c = Vertices[t.V3];
                if (transformation != null)
                {
                    a = transformation * a;
                    b = transformation * b;
                    c = transformation * c;
                }
                double s;
                if (RayTriangle(segment.P0, direction, a, b, c, out s) && s >= 0 && s <= 1)
                    hits.Add(Tuple.Create(s, new HitTriangle(this, i, segment.P0 + direction * s, s * direction.Length)));
            }
            return hits.OrderBy(h => h.Item1).Select(h => h.Item2).ToList();
        }

        /// <summary>The enclosed volume (positive when the normals point outwards) and its centroid.</summary>
        public double GetVolume(out Point3D centroid)
        {
            double volume = 0, cx = 0, cy = 0, cz = 0;
            if (Triangles != null)
            {
                foreach (IndexTriangle t in Triangles)
                {
                    Point3D a = Vertices[t.V1], b = Vertices[t.V2], c = Vertices[t.V3];
                    double v = Vector3D.Dot(a, Vector3D.Cross(b, c)) / 6.0;
                    volume += v;
                    cx += v * (a.X + b.X + c.X) / 4.0;
                    cy += v * (a.Y + b.Y + c.Y) / 4.0;
                    cz += v * (a.Z + b.Z + c.Z) / 4.0;
                }
            }
            centroid = volume != 0 ? new Point3D(cx / volume, cy / volume, cz / volume) : new Point3D(0, 0, 0);
            return volume;
        }

        /// <summary>The total area of the triangles.</summary>
        public double GetArea()
        {
            double area = 0;
            if (Triangles != null)
            {
                foreach (IndexTriangle t in Triangles)
                    area += TriangleNormal(Vertices[t.V1], Vertices[t.V2], Vertices[t.V3], false).Length / 2.0;
            }
            return area;
        }

        /// <summary>Nothing to build: the segment and point searches here walk every triangle.</summary>
        public void BuildOctree(int maxTrianglesPerLeaf = 0)
        {
        }

        #endregion

        /// <summary>Whether every edge is shared by exactly two triangles (the mesh bounds a volume).</summary>
        public bool IsClosed
        {
            get
            {
                if (Triangles == null || Triangles.Length == 0)
                    return false;
                var count = new Dictionary<long, int>();
                foreach (IndexTriangle t in Triangles)
                {
                    foreach (var e in TriangleEdges(t))
                    {
                        long key = EdgeKey(e.Item1, e.Item2);
                        int c;
                        count.TryGetValue(key, out c);
                        count[key] = c + 1;
                    }
                }
                return count.Values.All(c => c == 2);
            }
        }

        /// <summary>Whether the mesh has vertices, at least one triangle and only triangles on existing vertices.</summary>
        public override bool IsValid()
        {
            if (!base.IsValid() || Triangles == null || Triangles.Length == 0)
                return false;
            int n = Vertices.Length;
            return Triangles.All(t => t != null && t.V1 >= 0 && t.V1 < n && t.V2 >= 0 && t.V2 < n && t.V3 >= 0 && t.V3 < n);
        }

        /// <summary>
        /// The free boundary of the mesh as loops of vertex indices, each in the direction its triangles walk it and
        /// ending with its first index again (the extrusion walls read a loop so closed as closed; the flag is not
        /// used by this stand-in).
        /// </summary>
        public List<List<int>> FindContours(bool closeLoops)
        {
            var next = new Dictionary<int, List<int>>();
            foreach (var e in BoundaryEdges())
            {
                List<int> list;
                if (!next.TryGetValue(e.Item1, out list))
                    next.Add(e.Item1, list = new List<int>());
                list.Add(e.Item2);
            }
            var loops = new List<List<int>>();
            while (next.Count > 0)
            {
                int start = next.Keys.First();
                var loop = new List<int> { start };
                int current = start;
                while (true)
                {
                    List<int> list;
                    if (!next.TryGetValue(current, out list))
                        break;
                    int to = list[list.Count - 1];
                    list.RemoveAt(list.Count - 1);
                    if (list.Count == 0)
                        next.Remove(current);
                    if (to == start)
                        break;
                    loop.Add(to);
                    current = to;
                }
                loop.Add(start);
                loops.Add(loop);
            }
            return loops;
        }

        /// <summary>The triangles of the flat face the triangle belongs to: those reached across edges whose normals are within the angle (radians) of its normal.</summary>
        public List<int> GetFaceTriangles(int triangleIndex, double angleTolerance)
        {
            var neighbours = new Dictionary<long, List<int>>();
            for (int i = 0; i < Triangles.Length; i++)
            {
                foreach (var e in TriangleEdges(Triangles[i]))
                {
                    long key = EdgeKey(e.Item1, e.Item2);
                    List<int> list;
                    if (!neighbours.TryGetValue(key, out list))
                        neighbours.Add(key, list = new List<int>(2));
                    list.Add(i);
                }
            }
            Vector3D seed = TriangleNormal(Triangles[triangleIndex], true);
            double cosLimit = Math.Cos(angleTolerance);
            var face = new List<int>();
            var seen = new HashSet<int> { triangleIndex };
            var queue = new Queue<int>();
            queue.Enqueue(triangleIndex);
            while (queue.Count > 0)
            {
                int i = queue.Dequeue();
                face.Add(i);
                foreach (var e in TriangleEdges(Triangles[i]))
                {
                    foreach (int j in neighbours[EdgeKey(e.Item1, e.Item2)])
                    {
                        if (seen.Add(j) && Vector3D.Dot(seed, TriangleNormal(Triangles[j], true)) >= cosLimit)
                            queue.Enqueue(j);
                    }
                }
            }
            return face;
        }

        /// <summary>
        /// Turns the (flat, open) mesh into the closed prism it sweeps when moved along the vector: the mesh, its
        /// moved copy and side walls along its free boundary, all facing outwards.
        /// </summary>
        public void ExtrudePlanar(Vector3D amount)
        {
            SweepBoundary(1, (p, k) => p + amount, true);
        }

        /// <summary>
        /// Turns the (flat, open) mesh into the solid it sweeps when turned about the axis through the centre:
        /// first turned by the start angle, then swept through the delta angle (radians) in the given number of
        /// slices; the end faces close it unless it turns all the way round.
        /// </summary>
        public void RevolvePlanar(double startAngle, double deltaAngle, Vector3D axis, Point3D center, int slices, natureType nature)
        {
            slices = Math.Max(1, slices);
            TransformBy(new Rotation(startAngle, axis, center));
            bool full = Math.Abs(deltaAngle) >= 2 * Math.PI - 1e-12;
            SweepBoundary(slices, (p, k) =>
            {
                Point3D q = (Point3D)p.Clone();
                q.TransformBy(new Rotation(deltaAngle * k / slices, axis, center));
                return q;
            }, !full);
            MeshNature = nature;
            if (IsSmoothNature(nature))
                UpdateNormals();
        }

        /// <summary>The boundary edges in the direction their triangle walks them.</summary>
        private List<Tuple<int, int>> BoundaryEdges()
        {
            var count = new Dictionary<long, int>();
            foreach (IndexTriangle t in Triangles)
            {
                foreach (var e in TriangleEdges(t))
                {
                    long key = EdgeKey(e.Item1, e.Item2);
                    int c;
                    count.TryGetValue(key, out c);
                    count[key] = c + 1;
                }
            }
            var edges = new List<Tuple<int, int>>();
            foreach (IndexTriangle t in Triangles)
            {
                foreach (var e in TriangleEdges(t))
                {
                    if (count[EdgeKey(e.Item1, e.Item2)] == 1)
                        edges.Add(e);
                }
            }
            return edges;
        }

        /// <summary>
        /// Sweeps the mesh: copies of its vertices at steps 1..steps (placed by the function), walls along the free
        /// boundary between consecutive steps and, with caps, the mesh itself at step 0 and at the last step. A sweep
        /// without caps whose last step comes back onto step 0 (a full turn) is joined up instead.
        /// </summary>
        private void SweepBoundary(int steps, Func<Point3D, int, Point3D> place, bool caps)
        {
            if (Vertices == null || Triangles == null)
                return;
            int n = Vertices.Length;
            List<Tuple<int, int>> boundary = BoundaryEdges();
            var vertices = new List<Point3D>(Vertices);
            int lastStep = caps ? steps : steps - 1;
            for (int k = 1; k <= lastStep; k++)
                vertices.AddRange(Vertices.Select(p => place(p, k)));
            Func<int, int, int> at = (v, k) => (caps || k < steps ? k : 0) * n + v;
            var triangles = new List<IndexTriangle>();
            if (caps)
            {
                foreach (IndexTriangle t in Triangles)
                {
                    triangles.Add(new IndexTriangle(t.V1, t.V3, t.V2));
                    triangles.Add(new IndexTriangle(at(t.V1, steps), at(t.V2, steps), at(t.V3, steps)));
                }
            }
            for (int k = 0; k < steps; k++)
            {
                foreach (var e in boundary)
                {
                    int a = at(e.Item1, k), b = at(e.Item2, k), c = at(e.Item2, k + 1), d = at(e.Item1, k + 1);
                    triangles.Add(new IndexTriangle(a, b, c));
                    triangles.Add(new IndexTriangle(a, c, d));
                }
            }
            Vertices = vertices.ToArray();
            Triangles = triangles.ToArray();
            FixNormals();
            if (Normals != null)
                UpdateNormals();
            UpdateBoundingBox(null);
        }

        #region Plane sections and cuts

        /// <summary>The curves where the plane crosses the mesh, as linear paths (closed where the section closes).</summary>
        public ICurve[] Section(Plane plane, double tolerance = 0)
        {
            return Section(plane.Equation);
        }

        /// <summary>The curves where the plane crosses the mesh, as linear paths (closed where the section closes).</summary>
        public ICurve[] Section(PlaneEquation plane, LinkedList<SharedEdge>[] edges = null)
        {
            var segments = new List<Tuple<Point3D, Point3D>>();
            if (Vertices == null || Triangles == null)
                return new ICurve[0];
            foreach (IndexTriangle t in Triangles)
            {
                Tuple<Point3D, Point3D> seg = TrianglePlaneSegment(Vertices[t.V1], Vertices[t.V2], Vertices[t.V3], plane);
                if (seg != null)
                    segments.Add(seg);
            }
            return ChainSegments(segments).Select(chain => (ICurve)new LinearPath(chain)).ToArray();
        }

        /// <summary>
        /// Removes the part of the mesh in front of the plane (on the side its normal points to). With closed set,
        /// the cut is capped with the section where it forms closed loops.
        /// </summary>
        public booleanFailureType CutBy(Plane plane, bool closed = false)
        {
            if (Vertices == null || Triangles == null || Triangles.Length == 0)
                return booleanFailureType.ItemDoesNotExist;
            PlaneEquation eq = plane.Equation;
            double[] d = Vertices.Select(p => p == null ? 0 : eq.DistanceTo(p)).ToArray();
            if (Triangles.All(t => d[t.V1] <= 0 && d[t.V2] <= 0 && d[t.V3] <= 0) ||
                Triangles.All(t => d[t.V1] >= 0 && d[t.V2] >= 0 && d[t.V3] >= 0))
                return booleanFailureType.CuttingPlaneOutsideObject;

            var vertices = new List<Point3D>(Vertices);
            var triangles = new List<IndexTriangle>();
            var cutPoints = new Dictionary<long, int>();
            var sectionSegments = new List<Tuple<Point3D, Point3D>>();
            Func<int, int, int> cut = (i, j) =>
            {
                long key = EdgeKey(i, j);
                int k;
                if (!cutPoints.TryGetValue(key, out k))
                {
                    double s = d[i] / (d[i] - d[j]);
                    k = vertices.Count;
                    vertices.Add(Vertices[i] + (Vertices[j] - Vertices[i]) * s);
                    cutPoints.Add(key, k);
                }
                return k;
            };
            foreach (IndexTriangle t in Triangles)
            {
                int[] v = { t.V1, t.V2, t.V3 };
                int front = v.Count(i => d[i] > 0);
                if (front == 0)
                {
                    triangles.Add(t);
                    continue;
                }
                if (front == 3)
                    continue;
                // The polygon of the triangle's part behind the plane, in the triangle's winding.
                var polygon = new List<int>();
                for (int e = 0; e < 3; e++)
                {
                    int i = v[e], j = v[(e + 1) % 3];
                    if (d[i] <= 0)
                        polygon.Add(i);
                    if ((d[i] < 0 && d[j] > 0) || (d[i] > 0 && d[j] < 0))
                        polygon.Add(cut(i, j));
                }
                var onPlane = polygon.Where(i => i >= Vertices.Length || d[i] == 0).ToList();
                if (onPlane.Count == 2)
                    sectionSegments.Add(Tuple.Create(vertices[onPlane[0]], vertices[onPlane[1]]));
                for (int k = 1; k + 1 < polygon.Count; k++)
                    triangles.Add(new IndexTriangle(polygon[0], polygon[k], polygon[k + 1]));
            }
            if (closed)
            {
                foreach (List<Point3D> loop in ChainSegments(sectionSegments))
                {
                    if (loop.Count < 4 || loop[0] != loop[loop.Count - 1])
                        continue;
                    int offset = vertices.Count;
                    var ring = loop.Take(loop.Count - 1).ToList();
                    vertices.AddRange(ring);
                    foreach (IndexTriangle t in TriangulatePolygon(ring, null, plane.AxisZ))
                        triangles.Add(new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset));
                }
            }
            Vertices = vertices.ToArray();
            Triangles = triangles.ToArray();
            Weld();
            if (Normals != null)
                UpdateNormals();
            UpdateBoundingBox(null);
            return booleanFailureType.CorrectlyExecuted;
        }

        #endregion

        #region Stand-ins for rendering and solid modelling

        /// <summary>Texture mapping only changes how the mesh is drawn: nothing is done here.</summary>
        public void ApplyTextureMapping(textureMappingType mappingType, double scaleU, double scaleV)
        {
        }

        /// <summary>Sets the material name; the texture mapping only changes how the mesh is drawn.</summary>
        public void ApplyMaterial(string materialName, textureMappingType mappingType, double scaleU, double scaleV)
        {
            MaterialName = materialName;
        }

        /// <summary>The mesh as a solid: its triangles, on copies of its vertices, as the solid's one portion, with vertex normals.</summary>
        public Solid ConvertToSolid(double tolerance = 0)
        {
            var portion = new Solid.Portion(Vertices.Select(p => (Point3D)p.Clone()).ToArray(), Triangles, 0);
            portion.UpdateNormals();
            return new Solid(false, null, new[] { portion });
        }

        #endregion

        #region Primitives

        /// <summary>A box with one corner at the origin and the opposite one at (width, depth, height).</summary>
        public static Mesh CreateBox(double width, double depth, double height, natureType nature = natureType.Plain)
        {
            var p = new[]
            {
                new Point3D(0, 0, 0), new Point3D(width, 0, 0), new Point3D(width, depth, 0), new Point3D(0, depth, 0),
                new Point3D(0, 0, height), new Point3D(width, 0, height), new Point3D(width, depth, height), new Point3D(0, depth, height)
            };
            var t = new[]
            {
                new IndexTriangle(0, 2, 1), new IndexTriangle(0, 3, 2), // bottom
                new IndexTriangle(4, 5, 6), new IndexTriangle(4, 6, 7), // top
                new IndexTriangle(0, 1, 5), new IndexTriangle(0, 5, 4), // front
                new IndexTriangle(1, 2, 6), new IndexTriangle(1, 6, 5), // right
                new IndexTriangle(2, 3, 7), new IndexTriangle(2, 7, 6), // back
                new IndexTriangle(3, 0, 4), new IndexTriangle(3, 4, 7)  // left
            };
            return Build(p, t, nature);
        }

        /// <summary>A sphere around the origin: slices around the Z axis, stacks from pole to pole.</summary>
        public static Mesh CreateSphere(double radius, int slices, int stacks, natureType nature = natureType.Smooth)
        {
            slices = Math.Max(3, slices);
            stacks = Math.Max(2, stacks);
            var p = new List<Point3D> { new Point3D(0, 0, -radius) };
            for (int i = 1; i < stacks; i++)
            {
                double phi = -Math.PI / 2 + Math.PI * i / stacks;
                for (int j = 0; j < slices; j++)
                {
                    double theta = 2 * Math.PI * j / slices;
                    p.Add(new Point3D(radius * Math.Cos(phi) * Math.Cos(theta), radius * Math.Cos(phi) * Math.Sin(theta), radius * Math.Sin(phi)));
                }
            }
            p.Add(new Point3D(0, 0, radius));
            int top = p.Count - 1;
            var t = new List<IndexTriangle>();
            for (int j = 0; j < slices; j++)
                t.Add(new IndexTriangle(0, 1 + (j + 1) % slices, 1 + j));
            for (int i = 0; i < stacks - 2; i++)
            {
                int r0 = 1 + i * slices, r1 = r0 + slices;
                for (int j = 0; j < slices; j++)
                {
                    int j1 = (j + 1) % slices;
                    t.Add(new IndexTriangle(r0 + j, r0 + j1, r1 + j1));
                    t.Add(new IndexTriangle(r0 + j, r1 + j1, r1 + j));
                }
            }
            int last = 1 + (stacks - 2) * slices;
            for (int j = 0; j < slices; j++)
                t.Add(new IndexTriangle(last + j, last + (j + 1) % slices, top));
            return Build(p, t, nature);
        }

        /// <summary>A closed cylinder of the given radius from axis point 0 to axis point 1.</summary>
        public static Mesh CreateCylinder(double radius, Point3D axis0, Point3D axis1, int slices, natureType nature = natureType.Smooth)
        {
            return CreateCone(radius, radius, axis0, axis1, slices, nature);
        }

        /// <summary>A closed cylinder of the given radius and height standing on the origin along Z.</summary>
        public static Mesh CreateCylinder(double radius, double height, int slices, natureType nature = natureType.Smooth)
        {
            return CreateCone(radius, radius, new Point3D(0, 0, 0), new Point3D(0, 0, height), slices, nature);
        }

        /// <summary>A closed (truncated) cone from axis point 0 (bottom radius) to axis point 1 (top radius); a zero radius ends in a tip.</summary>
        public static Mesh CreateCone(double bottomRadius, double topRadius, Point3D axis0, Point3D axis1, int slices, natureType nature = natureType.Smooth, edgeStyleType edgeStyle = edgeStyleType.Sharp)
        {
            slices = Math.Max(3, slices);
            Vector3D axis = axis1 - axis0;
            Vector3D u, v;
            Frame(axis, out u, out v);
            var p = new List<Point3D>();
            var t = new List<IndexTriangle>();
            Func<Point3D, double, int> ring = (center, r) =>
            {
                int start = p.Count;
                if (r == 0)
                {
                    p.Add((Point3D)center.Clone());
                    return start;
                }
                for (int j = 0; j < slices; j++)
                {
                    double a = 2 * Math.PI * j / slices;
                    p.Add(center + u * (r * Math.Cos(a)) + v * (r * Math.Sin(a)));
                }
                return start;
            };
            int b = ring(axis0, bottomRadius);
            int top = ring(axis1, topRadius);
            Func<int, double, int, int> at = (start, r, j) => r == 0 ? start : start + j % slices;
            for (int j = 0; j < slices; j++)
            {
                int b0 = at(b, bottomRadius, j), b1 = at(b, bottomRadius, j + 1);
                int t0 = at(top, topRadius, j), t1 = at(top, topRadius, j + 1);
                if (bottomRadius != 0)
                    t.Add(new IndexTriangle(b0, b1, t0 == t1 ? t0 : t1));
                if (topRadius != 0)
                    t.Add(new IndexTriangle(b0, t1, t0));
            }
            if (bottomRadius != 0)
            {
                int c = p.Count;
                p.Add((Point3D)axis0.Clone());
                for (int j = 0; j < slices; j++)
                    t.Add(new IndexTriangle(c, b + (j + 1) % slices, b + j));
            }
            if (topRadius != 0)
            {
                int c = p.Count;
                p.Add((Point3D)axis1.Clone());
                for (int j = 0; j < slices; j++)
                    t.Add(new IndexTriangle(c, top + j, top + (j + 1) % slices));
            }
            Mesh mesh = Build(p, t, nature);
            mesh.EdgeStyle = edgeStyle;
            return mesh;
        }

        /// <summary>A torus around the Z axis through the origin: stacks around the axis, subdivisions around the tube.</summary>
        public static Mesh CreateTorus(double majorRadius, double minorRadius, int stacks, int subdivisions, natureType nature = natureType.Smooth)
        {
            stacks = Math.Max(3, stacks);
            subdivisions = Math.Max(3, subdivisions);
            var p = new List<Point3D>();
            for (int i = 0; i < stacks; i++)
            {
                double a = 2 * Math.PI * i / stacks;
                for (int j = 0; j < subdivisions; j++)
                {
                    double b = 2 * Math.PI * j / subdivisions;
                    double r = majorRadius + minorRadius * Math.Cos(b);
                    p.Add(new Point3D(r * Math.Cos(a), r * Math.Sin(a), minorRadius * Math.Sin(b)));
                }
            }
            var t = new List<IndexTriangle>();
            for (int i = 0; i < stacks; i++)
            {
                int i1 = (i + 1) % stacks;
                for (int j = 0; j < subdivisions; j++)
                {
                    int j1 = (j + 1) % subdivisions;
                    int a = i * subdivisions + j, b = i1 * subdivisions + j, c = i1 * subdivisions + j1, e = i * subdivisions + j1;
                    t.Add(new IndexTriangle(a, b, c));
                    t.Add(new IndexTriangle(a, c, e));
                }
            }
            return Build(p, t, nature);
        }

        /// <summary>A helical spring around the Z axis from the origin: a tube of wireRadius along a helix of the given radius.</summary>
        public static Mesh CreateSpring(double radius, double wireRadius, int sides, int rings, double pitch, double turns, natureType nature = natureType.Smooth)
        {
            sides = Math.Max(3, sides);
            int steps = Math.Max(2, (int)Math.Ceiling(rings * turns));
            double total = 2 * Math.PI * turns;
            var p = new List<Point3D>();
            for (int i = 0; i <= steps; i++)
            {
                double a = total * i / steps;
                var center = new Point3D(radius * Math.Cos(a), radius * Math.Sin(a), pitch * a / (2 * Math.PI));
                var tangent = new Vector3D(-radius * Math.Sin(a), radius * Math.Cos(a), pitch / (2 * Math.PI));
                Vector3D u, v;
                Frame(tangent, out u, out v);
                for (int j = 0; j < sides; j++)
                {
                    double b = 2 * Math.PI * j / sides;
                    p.Add(center + u * (wireRadius * Math.Cos(b)) + v * (wireRadius * Math.Sin(b)));
                }
            }
            var t = new List<IndexTriangle>();
            for (int i = 0; i < steps; i++)
            {
                for (int j = 0; j < sides; j++)
                {
                    int j1 = (j + 1) % sides;
                    int a = i * sides + j, b = (i + 1) * sides + j, c = (i + 1) * sides + j1, e = i * sides + j1;
                    t.Add(new IndexTriangle(a, e, c));
                    t.Add(new IndexTriangle(a, c, b));
                }
            }
            return Build(p, t, nature);
        }

        /// <summary>An arrow from the point along the direction: a cylinder (radius, length) then a cone (radius, height) ending in the tip.</summary>
        public static Mesh CreateArrow(Point3D point, Vector3D direction, double cylinderRadius, double cylinderLength, double coneRadius, double coneHeight, int slices = 10, natureType nature = natureType.Smooth, edgeStyleType edgeStyle = edgeStyleType.Sharp)
        {
            var dir = (Vector3D)direction.Clone();
            dir.Normalize();
            Point3D neck = point + dir * cylinderLength;
            Mesh arrow = CreateCone(cylinderRadius, cylinderRadius, point, neck, slices, nature, edgeStyle);
            arrow.MergeWith(CreateCone(coneRadius, 0, neck, neck + dir * coneHeight, slices, nature, edgeStyle));
            if (IsSmoothNature(nature))
                arrow.UpdateNormals();
            return arrow;
        }

        /// <summary>A flat face filling the closed outline (first and last point may repeat).</summary>
        public static Mesh CreatePlanar(IList<Point3D> outline, natureType nature = natureType.Plain)
        {
            return CreatePlanar(outline, null, nature);
        }

        /// <summary>A flat face filling the outer outline minus the inner ones.</summary>
        public static Mesh CreatePlanar(IList<Point3D> outer, IList<IList<Point3D>> inner, natureType nature)
        {
            var ring = OpenRing(outer);
            var holes = inner?.Select(OpenRing).Where(h => h.Count >= 3).ToList() ?? new List<List<Point3D>>();
            Vector3D normal = PolygonNormal(ring);
            var vertices = new List<Point3D>(ring.Select(q => (Point3D)q.Clone()));
            foreach (var h in holes)
                vertices.AddRange(h.Select(q => (Point3D)q.Clone()));
            List<IndexTriangle> triangles = TriangulatePolygon(ring, holes, normal);
            return Build(vertices, triangles, nature);
        }

        /// <summary>A flat face on the given corner points; the name becomes the mesh's material name.</summary>
        public static Mesh CreateFaceFromVertices(string materialName, params Point3D[] vertices)
        {
            Mesh mesh = CreatePlanar(vertices, natureType.Plain);
            mesh.MaterialName = materialName;
            return mesh;
        }

        #endregion

        #region Helpers

        internal static bool IsSmoothNature(natureType nature)
        {
            return nature == natureType.Smooth || nature == natureType.ColorSmooth || nature == natureType.MulticolorSmooth || nature == natureType.RichSmooth;
        }

        private static Mesh Build(IEnumerable<Point3D> vertices, IEnumerable<IndexTriangle> triangles, natureType nature)
        {
            var mesh = new Mesh(vertices.ToArray(), triangles.ToArray(), nature);
            if (IsSmoothNature(nature))
                mesh.UpdateNormals();
            return mesh;
        }

        private static IEnumerable<Tuple<int, int>> TriangleEdges(IndexTriangle t)
        {
            yield return Tuple.Create(t.V1, t.V2);
            yield return Tuple.Create(t.V2, t.V3);
            yield return Tuple.Create(t.V3, t.V1);
        }

        /// <summary>One key for the edge whichever way it is walked (smaller index in the high half).</summary>
        internal static long EdgeKey(int a, int b)
        {
            int lo = Math.Min(a, b), hi = Math.Max(a, b);
            return ((long)lo << 32) | (uint)hi;
        }

        private double SignedVolume(IEnumerable<int> triangles)
        {
            double volume = 0;
            foreach (int i in triangles)
            {
                IndexTriangle t = Triangles[i];
                volume += Vector3D.Dot(Vertices[t.V1], Vector3D.Cross(Vertices[t.V2], Vertices[t.V3])) / 6.0;
            }
            return volume;
        }

        private Vector3D TriangleNormal(IndexTriangle t, bool unit)
        {
            return TriangleNormal(Vertices[t.V1], Vertices[t.V2], Vertices[t.V3], unit);
        }

        internal static Vector3D TriangleNormal(Point3D a, Point3D b, Point3D c, bool unit)
        {
            Vector3D n = Vector3D.Cross(b - a, c - a);
            if (unit && !n.IsZero)
                n.Normalize();
            return n;
        }

        /// <summary>Möller-Trumbore: whether the line origin + s * direction crosses the triangle, and at which s.</summary>
        internal static bool RayTriangle(Point3D origin, Vector3D direction, Point3D a, Point3D b, Point3D c, out double s)
        {
            s = 0;
            Vector3D e1 = b - a, e2 = c - a;
            Vector3D pv = Vector3D.Cross(direction, e2);
            double det = Vector3D.Dot(e1, pv);
            if (Math.Abs(det) < 1e-300)
                return false;
            double inv = 1.0 / det;
            Vector3D tv = origin - a;
            double u = Vector3D.Dot(tv, pv) * inv;
            if (u < 0 || u > 1)
                return false;
            Vector3D qv = Vector3D.Cross(tv, e1);
            double v = Vector3D.Dot(direction, qv) * inv;
            if (v < 0 || u + v > 1)
                return false;
            s = Vector3D.Dot(e2, qv) * inv;
            return true;
        }

        /// <summary>Two unit vectors square to the axis and to each other.</summary>
        internal static void Frame(Vector3D axis, out Vector3D u, out Vector3D v)
        {
            var w = (Vector3D)axis.Clone();
            if (w.IsZero)
                w = Vector3D.AxisZ;
            w.Normalize();
            Vector3D helper = Math.Abs(w.Z) < 0.9 ? Vector3D.AxisZ : Vector3D.AxisX;
            u = Vector3D.Cross(helper, w);
            u.Normalize();
            v = Vector3D.Cross(w, u);
            v.Normalize();
        }

        /// <summary>The segment where the plane crosses the triangle, or null.</summary>
        private static Tuple<Point3D, Point3D> TrianglePlaneSegment(Point3D a, Point3D b, Point3D c, PlaneEquation plane)
        {
            var p = new[] { a, b, c };
            var d = p.Select(plane.DistanceTo).ToArray();
            var points = new List<Point3D>();
            for (int e = 0; e < 3; e++)
            {
                int i = e, j = (e + 1) % 3;
                if (d[i] == 0)
                    points.Add(p[i]);
                if ((d[i] < 0 && d[j] > 0) || (d[i] > 0 && d[j] < 0))
                {
                    // Interpolated from the same end whichever triangle the edge belongs to, so both give the same point.
                    if (Precedes(p[j], p[i]))
                    {
                        int swap = i;
                        i = j;
                        j = swap;
                    }
                    points.Add(p[i] + (p[j] - p[i]) * (d[i] / (d[i] - d[j])));
                }
            }
            if (points.Count != 2 || points[0] == points[1])
                return null;
            // A triangle edge lying in the plane is shared by two triangles: it is taken once, from the one behind.
            if (d.Count(x => x == 0) == 2 && d.Any(x => x > 0))
                return null;
            return Tuple.Create(points[0], points[1]);
        }

        private static bool Precedes(Point3D a, Point3D b)
        {
            if (a.X != b.X)
                return a.X < b.X;
            if (a.Y != b.Y)
                return a.Y < b.Y;
            return a.Z < b.Z;
        }

        /// <summary>Joins segments end to end into polylines; a chain that comes back to its start is closed (last point = first).</summary>
        internal static List<List<Point3D>> ChainSegments(IList<Tuple<Point3D, Point3D>> segments)
        {
            var ends = new Dictionary<Point3D, List<int>>();
            Action<Point3D, int> add = (p, i) =>
            {
                List<int> list;
                if (!ends.TryGetValue(p, out list))
                    ends.Add(p, list = new List<int>());
                list.Add(i);
            };
            for (int i = 0; i < segments.Count; i++)
            {
                add(segments[i].Item1, i);
                add(segments[i].Item2, i);
            }
            var used = new bool[segments.Count];
            var chains = new List<List<Point3D>>();
            Func<Point3D, int> next = p =>
            {
                foreach (int i in ends[p])
                {
                    if (!used[i])
                        return i;
                }
                return -1;
            };
            // Open chains start at points with one free segment; what remains afterwards are loops.
            var starts = Enumerable.Range(0, segments.Count).OrderBy(i => ends[segments[i].Item1].Count == 1 || ends[segments[i].Item2].Count == 1 ? 0 : 1).ToList();
            foreach (int s in starts)
            {
                if (used[s])
                    continue;
                used[s] = true;
                Point3D first = segments[s].Item1, last = segments[s].Item2;
                if (ends[last].Count == 1 && ends[first].Count != 1)
                {
                    Point3D swap = first;
                    first = last;
                    last = swap;
                }
                var chain = new List<Point3D> { first, last };
                int k;
                while ((k = next(last)) >= 0)
                {
                    used[k] = true;
                    last = segments[k].Item1 == last ? segments[k].Item2 : segments[k].Item1;
                    chain.Add(last);
                    if (last == first)
                        break;
                }
                chains.Add(chain.Select(p => (Point3D)p.Clone()).ToList());
            }
            return chains;
        }

        private static List<Point3D> OpenRing(IList<Point3D> points)
        {
            var ring = points.Where(p => p != null).ToList();
            if (ring.Count > 1 && ring[0] == ring[ring.Count - 1])
                ring.RemoveAt(ring.Count - 1);
            return ring;
        }

        /// <summary>Newell's normal of a polygon (unit; Z when degenerate).</summary>
        internal static Vector3D PolygonNormal(IList<Point3D> ring)
        {
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                Point3D a = ring[i], b = ring[(i + 1) % ring.Count];
                x += (a.Y - b.Y) * (a.Z + b.Z);
                y += (a.Z - b.Z) * (a.X + b.X);
                z += (a.X - b.X) * (a.Y + b.Y);
            }
            var n = new Vector3D(x, y, z);
            if (n.IsZero)
                return Vector3D.AxisZ;
            n.Normalize();
            return n;
        }

        /// <summary>
        /// Ear-clipping triangulation of a planar polygon with holes (holes joined to the outline by bridges). The
        /// indices count the outer ring's points first, then each hole's in turn; the triangles face the normal.
        /// </summary>
        internal static List<IndexTriangle> TriangulatePolygon(IList<Point3D> outer, IList<List<Point3D>> holes, Vector3D normal)
        {
            Vector3D u, v;
            Frame(normal, out u, out v);
            Func<Point3D, Point2D> flat = p => new Point2D(Vector3D.Dot(p, u), Vector3D.Dot(p, v));
            var pts = new List<Point2D>(outer.Select(flat));
            var ring = Enumerable.Range(0, outer.Count).ToList();
            if (SignedArea(ring, pts) < 0)
                ring.Reverse();
            if (holes != null)
            {
                // Holes are bridged in order of their rightmost point, right to left.
                var holeRings = new List<List<int>>();
                foreach (var h in holes)
                {
                    int start = pts.Count;
                    pts.AddRange(h.Select(flat));
                    var hr = Enumerable.Range(start, h.Count).ToList();
                    if (SignedArea(hr, pts) > 0)
                        hr.Reverse();
                    holeRings.Add(hr);
                }
                foreach (var hr in holeRings.OrderByDescending(r => r.Max(i => pts[i].X)))
                {
                    int hi = hr.OrderByDescending(i => pts[i].X).First();
                    Point2D hp = pts[hi];
                    int best = -1;
                    double bestDistance = double.MaxValue;
                    for (int k = 0; k < ring.Count; k++)
                    {
                        Point2D rp = pts[ring[k]];
                        double dist = Point2D.DistanceSquared(rp, hp);
                        if (dist < bestDistance && BridgeIsClear(hp, rp, ring, hr, pts))
                        {
                            bestDistance = dist;
                            best = k;
                        }
                    }
                    if (best < 0)
                        continue;
                    int h0 = hr.IndexOf(hi);
                    var bridged = new List<int>();
                    bridged.AddRange(ring.Take(best + 1));
                    for (int k = 0; k <= hr.Count; k++)
                        bridged.Add(hr[(h0 + k) % hr.Count]);
                    bridged.Add(ring[best]);
                    bridged.AddRange(ring.Skip(best + 1));
                    ring = bridged;
                }
            }
            var triangles = new List<IndexTriangle>();
            int guard = ring.Count * ring.Count + 10;
            while (ring.Count > 3 && guard-- > 0)
            {
                bool clipped = false;
                for (int k = 0; k < ring.Count; k++)
                {
                    int a = ring[(k + ring.Count - 1) % ring.Count], b = ring[k], c = ring[(k + 1) % ring.Count];
                    if (Cross(pts[a], pts[b], pts[c]) <= 0)
                        continue;
                    bool inside = false;
                    foreach (int q in ring)
                    {
                        if (q == a || q == b || q == c || pts[q] == pts[a] || pts[q] == pts[b] || pts[q] == pts[c])
                            continue;
                        if (InTriangle(pts[q], pts[a], pts[b], pts[c]))
                        {
                            inside = true;
                            break;
                        }
                    }
                    if (inside)
                        continue;
                    triangles.Add(new IndexTriangle(a, b, c));
                    ring.RemoveAt(k);
                    clipped = true;
                    break;
                }
                if (!clipped)
                {
                    // Only degenerate corners are left: they are dropped.
                    ring.RemoveAt(0);
                }
            }
            if (ring.Count == 3 && Cross(pts[ring[0]], pts[ring[1]], pts[ring[2]]) > 0)
                triangles.Add(new IndexTriangle(ring[0], ring[1], ring[2]));
            return triangles;
        }

        private static double SignedArea(IList<int> ring, IList<Point2D> pts)
        {
            double area = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                Point2D a = pts[ring[i]], b = pts[ring[(i + 1) % ring.Count]];
                area += a.X * b.Y - b.X * a.Y;
            }
            return area / 2;
        }

        private static double Cross(Point2D a, Point2D b, Point2D c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        private static bool InTriangle(Point2D p, Point2D a, Point2D b, Point2D c)
        {
            return Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
        }

        private static bool BridgeIsClear(Point2D from, Point2D to, IList<int> ring, IList<int> hole, IList<Point2D> pts)
        {
            foreach (var r in new[] { ring, hole })
            {
                for (int i = 0; i < r.Count; i++)
                {
                    Point2D a = pts[r[i]], b = pts[r[(i + 1) % r.Count]];
                    // Nor may the bridge pass through a vertex (as from a hole's corner across the hole).
                    double length = Point2D.DistanceSquared(from, to), along = (a.X - from.X) * (to.X - from.X) + (a.Y - from.Y) * (to.Y - from.Y);
                    if (a != from && a != to && Math.Abs(Cross(from, to, a)) <= 1e-9 * length && along > 0 && along < length)
                        return false;
                    if (a == from || b == from || a == to || b == to)
                        continue;
                    if (Cross(from, to, a) * Cross(from, to, b) < 0 && Cross(a, b, from) * Cross(a, b, to) < 0)
                        return false;
                }
            }
            return true;
        }

        #endregion
    }
}
