using System.Linq;
using devDept.Geometry;
using Dallatix.RTree;

namespace RS3
{
    partial class JointTractionTopography
    {
        public readonly devDept.Eyeshot.Entities.Mesh Mesh;
        public readonly RTree<int> RTree;
        public readonly double Z; //represents a z above the surface

        /// <summary>
        /// Initializes a new instance of the <see cref="T:RS3.JointTractionTopography"/> class with Mesh and Rtree
        /// </summary>
        /// <param name="m">mesh model of the topography</param>
        public static JointTractionTopography Create(devDept.Eyeshot.Entities.Mesh m)
        {
            if (m?.Vertices == null || !m.Vertices.Any())
            {
                return null;
            }

            Point3D min, max;
            devDept.Geometry.Utility.BoundingBox(m.Vertices, out min, out max);
            if(min == null || max == null)
            {
                return null;
            }

            // Puts the point above the highest vertex, e.g. max.Z 10 and min.Z 0 give 20.002.
            var z = (max.Z + 0.001) * 2.0 - min.Z; //some point above the mesh...

            // The tree is built from the same mesh, so a failed build returns no topography.
            var rtree = LORRAVIA.RTreeUtility.BuildTree(m);
            if(rtree == null)
            {
                return null;
            }

            return new JointTractionTopography(m, rtree, z);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JointTractionTopography"/> class with Mesh and Rtree
        /// <param name="m">mesh model of the topography</param>
        /// <param name="rtree">RTree that is built off the mesh</param>
        /// <param name="z">a z-value used for checking</param>
        /// </summary>
        protected JointTractionTopography(devDept.Eyeshot.Entities.Mesh m, RTree<int> rtree, double z)
        {
            Mesh = m;
            RTree = rtree;
            Z = z;
        }
    }
}
