// Stand-in for devDept.Eyeshot.Entities.FemMesh (outside library not served by any registry): a finite element mesh:
// nodes (its vertices) and elements; its triangles are the element faces on the mesh's boundary (faces no two
// elements share).
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Fem;
using devDept.Geometry;

namespace devDept.Eyeshot.Entities
{
    public class FemMesh : Mesh
    {
        /// <summary>A mesh with room for the given numbers of nodes and elements (the slots are null).</summary>
        public FemMesh(int nodeCount, int elementCount) : base(nodeCount, 0)
        {
            Elements = new Element[elementCount];
        }

        public FemMesh(IList<Point3D> nodes, IList<Element> elements) : base(natureType.Plain)
        {
            Vertices = nodes.ToArray();
            Elements = elements.ToArray();
            Regen(0);
        }

        /// <summary>Copy constructor: the elements are shared.</summary>
        public FemMesh(FemMesh another) : base(another)
        {
            Elements = another.Elements?.ToArray();
        }

        public Element[] Elements { get; set; }

        /// <summary>Removes the nodes no element uses and renumbers the elements' node indices.</summary>
        public void DeleteUnusedNodes()
        {
            var used = new SortedSet<int>(Elements.Where(e => e != null).SelectMany(e => e.Connection));
            var map = new Dictionary<int, int>();
            var kept = new List<Point3D>();
            foreach (int n in used)
            {
                map[n] = kept.Count;
                kept.Add(Vertices[n]);
            }
            foreach (Element e in Elements.Where(e => e != null))
            {
                for (int k = 0; k < e.Connection.Length; k++)
                    e.Connection[k] = map[e.Connection[k]];
            }
            Vertices = kept.ToArray();
        }

        /// <summary>The triangles of the boundary: the corner faces of the tetrahedra (and the element triangles) that belong to one element only.</summary>
        public override void Regen(double chordalErr)
        {
            if (Elements != null && Vertices != null && Elements.All(e => e != null))
            {
                var faces = new Dictionary<string, IndexTriangle>();
                var count = new Dictionary<string, int>();
                foreach (Element e in Elements)
                {
                    int[] c = e.Connection;
                    IEnumerable<int[]> elementFaces;
                    if (c.Length >= 4)
                        elementFaces = new[] { new[] { c[0], c[2], c[1] }, new[] { c[0], c[1], c[3] }, new[] { c[0], c[3], c[2] }, new[] { c[1], c[2], c[3] } };
                    else if (c.Length == 3)
                        elementFaces = new[] { c };
                    else
                        continue;
                    foreach (int[] f in elementFaces)
                    {
                        string key = string.Join(",", f.OrderBy(v => v));
                        int n;
                        count.TryGetValue(key, out n);
                        count[key] = n + 1;
                        faces[key] = new IndexTriangle(f[0], f[1], f[2]);
                    }
                }
                Triangles = faces.Where(f => count[f.Key] == 1).Select(f => f.Value).ToArray();
                if (Triangles.Length > 0)
                    FixNormals();
            }
            UpdateBoundingBox(null);
        }

        public override void Regen(RegenParams data)
        {
            Regen(0);
        }

        public override object Clone() => new FemMesh(this);
    }
}
