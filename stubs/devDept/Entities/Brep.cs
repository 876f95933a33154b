// Stand-in for devDept.Eyeshot.Entities.Brep (outside library not served by any registry): a boundary
// representation: vertices, edges and faces, each face a surface with its tessellation. Meshing, areas, segment
// and plane queries work on the faces' tessellations; building and trimming faces (the modelling kernel) is a plain
// stand-in, so a Brep has only the faces it was given (CreateBox gives the six flat ones).
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class Brep : Entity, IFace
    {
        /// <summary>An edge of the boundary: the indices of its end vertices.</summary>
        public class Edge
        {
            public Edge(int start, int end)
            {
                Start = start;
                End = end;
            }

            public int Start { get; set; }

            public int End { get; set; }
        }

        /// <summary>A face of the boundary: its surface, the surfaces it is made of and its tessellation.</summary>
        public class Face
        {
            public Face(Surface surface)
            {
                Surface = surface;
                Parametric = new[] { surface };
                Tessellation = new[] { surface.ConvertToMesh() };
            }

            public Surface Surface { get; set; }

            public Surface[] Parametric { get; set; }

            public Mesh[] Tessellation { get; set; }
        }

        public Brep() : base(entityNatureType.Surface)
        {
            Faces = new Face[0];
            Edges = new Edge[0];
            Vertices = new Point3D[0];
        }

        public Brep(Point3D[] vertices, Edge[] edges, Face[] faces) : this(vertices, edges, faces, null, false, 0) { }

        /// <summary>A boundary of the given parts; with rebuild the faces are tessellated again.</summary>
        public Brep(Point3D[] vertices, Edge[] edges, Face[] faces, TextureMappingData textureMapping, bool rebuild, double tolerance) : this()
        {
            Vertices = vertices;
            Edges = edges;
            Faces = faces;
            TextureMapping = textureMapping;
            if (rebuild)
                Rebuild(tolerance, false);
            UpdateBoundingBox(null);
        }

        /// <summary>Copy constructor: the faces are shared.</summary>
        public Brep(Brep another) : base(another)
        {
            Edges = another.Edges;
            Faces = another.Faces;
            TextureMapping = another.TextureMapping;
        }

        public Edge[] Edges { get; set; }

        public Face[] Faces { get; set; }

        public TextureMappingData TextureMapping { get; set; }

        /// <summary>Tessellates every face again from its surface.</summary>
        public void Rebuild(double tolerance, bool checkTopology)
        {
            foreach (Face f in Faces)
            {
                if (f.Surface != null)
                    f.Tessellation = new[] { f.Surface.ConvertToMesh(tolerance) };
            }
        }

        /// <summary>The faces' tessellations as one mesh.</summary>
        public Mesh ConvertToMesh(double chordalError = 0, double angularTolerance = 0, Mesh.natureType nature = Mesh.natureType.Plain, bool weld = true, TextureMappingData textureMapping = null, linearUnitsType units = default(linearUnitsType))
        {
            var mesh = new Mesh(nature) { Color = Color, ColorMethod = ColorMethod, LayerName = LayerName };
            foreach (Mesh m in Faces.SelectMany(f => f.Tessellation ?? new Mesh[0]))
                mesh.MergeWith(new Mesh(m.Vertices.Select(p => (Point3D)p.Clone()).ToArray(), m.Triangles.Select(t => new IndexTriangle(t.V1, t.V2, t.V3)).ToArray()));
            if (weld)
                mesh.Weld();
            if (Mesh.IsSmoothNature(nature))
                mesh.UpdateNormals();
            return mesh;
        }

        public Mesh[] GetPolygonMeshes() => Faces.SelectMany(f => f.Tessellation ?? new Mesh[0]).ToArray();

        /// <summary>Whether the welded faces bound a volume.</summary>
        public bool IsClosed => Faces.Length > 0 && ConvertToMesh().IsClosed;

        /// <summary>The area of the faces and its centroid.</summary>
        public double GetArea(ref Point3D centroid)
        {
            double area = 0, x = 0, y = 0, z = 0;
            foreach (Face f in Faces)
            {
                if (f.Surface == null)
                    continue;
                Point3D c = null;
                double a = f.Surface.GetArea(ref c);
                area += a;
                x += a * c.X;
                y += a * c.Y;
                z += a * c.Z;
            }
            centroid = area > 0 ? new Point3D(x / area, y / area, z / area) : new Point3D(0, 0, 0);
            return area;
        }

        public IList<HitTriangle> FindClosestTriangle(Transformation transformation, Segment3D segment) => ConvertToMesh().FindClosestTriangle(transformation, segment);

        public ICurve[] Section(Plane plane, double tolerance) => ConvertToMesh().Section(plane, tolerance);

        public override void TransformBy(Transformation xform)
        {
            foreach (Face f in Faces)
            {
                f.Surface?.TransformBy(xform);
                if (f.Tessellation != null)
                {
                    foreach (Mesh m in f.Tessellation)
                        m.TransformBy(xform);
                }
            }
            base.TransformBy(xform);
        }

        public override object Clone() => new Brep(this);

        /// <summary>A box from the origin to (width, depth, height) with its six flat faces.</summary>
        public static Brep CreateBox(double width, double depth, double height, double tolerance = 0)
        {
            var corners = new[]
            {
                new Point3D(0, 0, 0), new Point3D(width, 0, 0), new Point3D(width, depth, 0), new Point3D(0, depth, 0),
                new Point3D(0, 0, height), new Point3D(width, 0, height), new Point3D(width, depth, height), new Point3D(0, depth, height)
            };
            var edges = new[] { new Edge(0, 1), new Edge(1, 2), new Edge(2, 3), new Edge(3, 0), new Edge(4, 5), new Edge(5, 6), new Edge(6, 7), new Edge(7, 4), new Edge(0, 4), new Edge(1, 5), new Edge(2, 6), new Edge(3, 7) };
            // Each face's plane has its normal pointing out of the box.
            var faces = new[]
            {
                new Face(new PlanarSurf(new Plane(new Point3D(0, 0, 0), Vector3D.AxisY, Vector3D.AxisX), 0, 0, depth, width)),
                new Face(new PlanarSurf(new Plane(new Point3D(0, 0, height), Vector3D.AxisX, Vector3D.AxisY), 0, 0, width, depth)),
                new Face(new PlanarSurf(new Plane(new Point3D(0, 0, 0), Vector3D.AxisX, Vector3D.AxisZ), 0, 0, width, height)),
                new Face(new PlanarSurf(new Plane(new Point3D(0, depth, 0), Vector3D.AxisZ, Vector3D.AxisX), 0, 0, height, width)),
                new Face(new PlanarSurf(new Plane(new Point3D(0, 0, 0), Vector3D.AxisZ, Vector3D.AxisY), 0, 0, height, depth)),
                new Face(new PlanarSurf(new Plane(new Point3D(width, 0, 0), Vector3D.AxisY, Vector3D.AxisZ), 0, 0, depth, height))
            };
            return new Brep(corners, edges, faces);
        }
    }
}
