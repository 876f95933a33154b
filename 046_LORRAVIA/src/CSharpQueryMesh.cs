/*
 * Wraps an Eyeshot mesh with an R-tree over its triangles, so a box query returns triangle indices
 * that GetTriangleVertices turns into corner points. The concatenated variant gets its mesh from
 * ConcatenatedMesh, which merges graph geometry nodes through a face-coloured boundary map. That
 * map and the index-to-colour table are kept next to the merged mesh. The tree is built once, in
 * the constructor.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using Dallatix.RTree;
using Dallatix.RTree.RStarTree;
using System;
using System.Collections.Generic;
using Point = System.Tuple<devDept.Geometry.Point3D, int>;

namespace LORRAVIA
{
	public class RTreeQueryableMesh : IRTreeRectangleQueryable
    {
		protected IList<IndexTriangle> m_mts;
		protected IList<Point3D> m_pts;

		public Mesh Mesh { get; }

		public RTree<int> RTree { get; }

		public RTreeQueryableMesh(Mesh mesh)
		{
			m_mts = mesh.Triangles;
			m_pts = mesh.Vertices;
			Mesh = mesh;
			// Indices returned by the tree are positions in m_mts, which is the form
			// GetTriangleVertices expects.
			RTree = RTreeUtility.BuildTree(m_mts, m_pts);
		}

        public List<int> GetRTreeHitsBox(Rectangle box)
        {
            return RTree.Intersects(box);
        }

        /// <summary>
        /// Get the vertices of the triangle.
        /// </summary>
        /// <param name="triangleIdx"></param>
        /// <returns></returns>
        public (Point3D, Point3D, Point3D) GetTriangleVertices(int triangleIdx)
		{
            // An index outside the triangle list throws instead of returning a partial triple.
            if (!m_mts.IsValidIndex(triangleIdx))
			{
                throw new ArgumentOutOfRangeException();
			}

            var tri = m_mts[triangleIdx];
            var p0 = m_pts[tri.V1];
            var p1 = m_pts[tri.V2];
            var p2 = m_pts[tri.V3];
            return (p0, p1, p2);
        }
    }

    public class RTreeQueryableConcatenatedMesh : RTreeQueryableMesh
    {
        public ConcatenatedMesh ConcatMesh { get; }

        /// <summary>
        /// The base constructor builds the R-tree over the merged mesh, so query hits index its
        /// triangles.
        /// </summary>
        public RTreeQueryableConcatenatedMesh(ConcatenatedMesh concatMesh) : base (concatMesh.Mesh)
        {
            ConcatMesh = concatMesh;
        }
    }

    public class ConcatenatedMesh
    {
        public FaceColouredBoundaryMap Map { get; }

        public KeyedHashset<int, int> IndexToColorMap { get; }

        public Mesh Mesh { get; }

        private ConcatenatedMesh(Mesh mesh, FaceColouredBoundaryMap map, KeyedHashset<int, int> idx2Color)
        {
            Mesh = mesh;
            Map = map;
            IndexToColorMap = idx2Color;
        }

        public static bool TryBuildCleanConcatenatedMeshFromGeometryNodes(IEnumerable<IGraphGeometryNode> nodes, out ConcatenatedMesh mesh)
        {
            mesh = null;

            FaceColouredBoundaryMap map = FaceColouredBoundaryMap.Create(nodes, null);

            List<IndexTriangle> triangles;
            List<Point3D> vertices;
            KeyedHashset<int, int> idx2Color;

            // A null map and a failed CleanConcat both return false, and mesh stays null.
            if (map == null || !map.CleanConcat(out triangles, out vertices, out idx2Color))
            {
                return false;
            }

            var concatMesh = new Mesh(vertices, triangles);
            concatMesh.Regen(0);

            mesh = new ConcatenatedMesh(concatMesh, map, idx2Color);
            return true;
        }
    }
}
