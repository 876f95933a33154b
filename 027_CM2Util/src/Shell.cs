/*
 * Keeps a list of meshes with an integer set named Colrs, and can move every mesh's vertices by a
 * scaled offset.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace CM2Util
{
    public class Shell
    {
        public List<Mesh> Meshes;

        public HashSet<int> Colrs;

        /// <summary>
        /// Reads the first mesh or null; assigning a non-null mesh leaves it as the list's only
        /// entry.
        /// </summary>
        public Mesh Mesh
        {
            get => (Meshes != null && Meshes.Count > 0)
                            ? Meshes.First() : null;
            set
            {
                if (value == null)
                    return;

                if( Meshes == null)
                    Meshes = new List<Mesh>();
                else
                    Meshes.Clear();

                Meshes.Add(value);
            }
        }

        public bool IsValid()
        {
            // Both Meshes and Colrs must exist and be non-empty.
            return Meshes != null && Meshes.Count > 0 
                && Colrs != null && Colrs.Count > 0;
        }

        public void Translate(Point3D pt, double scalar = 1)
        {
            if (Meshes == null || pt == null)
                return;

            foreach (var m in Meshes.WhereInstanced())
            {
                Point3D offset = pt * scalar;
                // Each vertex array is replaced with one shifted by pt times scalar, e.g. (1,2,0)
                // with scalar 2 moves every vertex by (2,4,0).
                m.Vertices = m.Vertices.Select( v => v + offset ).ToArray();
            }
        }

    }
}
