/*
 * Groups the triangles of a restored mesh by the imprinter mesh that covers them. Each imprinter
 * is wrapped once in an ImprintAreaQuery. Each per-triangle call tests the triangle's three
 * vertices against the imprinters in list order, and adds the triangle index to ComponentToMtIndex
 * under every matching imprinter's index. A triangle that no imprinter covers goes under the key
 * equal to the imprinter count, so with three imprinters it lands under key 3.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using GeneralLib;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.Imprinting
{
    public class ComponentsToMeshIndexBuilder
    {
        private readonly Mesh _restored;

        /// <summary>
        /// Keys are imprinter positions in the constructor's sequence, plus the imprinter count for
        /// unmatched triangles; values are restored-triangle indices, accumulated across calls.
        /// </summary>
        public KeyedHashset<int, int> ComponentToMtIndex { get; } = new KeyedHashset<int, int>();

        /// <summary>
        /// The list order fixes the imprinter indices used as keys.
        /// </summary>
        private readonly List<ImprintAreaQuery> _imprinters = new List<ImprintAreaQuery>();

        public ComponentsToMeshIndexBuilder(Mesh restored, IEnumerable<Mesh> imprinters)
        {
            _restored = restored;
            // Every ImprintAreaQuery regenerates its mesh and copies its vertices here, so that
            // cost is paid once, not per query.
            _imprinters.AddRange(imprinters.Select(i => new ImprintAreaQuery(i)));
        }

        public void FindImprinterByIndex(int triOnRestoredIdx)
        {
            // An index outside the restored mesh's triangle list throws instead of being recorded.
            if (!_restored.Triangles.ValidIndex(triOnRestoredIdx))
                throw new System.ArgumentOutOfRangeException("triOnRestoredIdx");

            IndexTriangle triOnRestored = _restored.Triangles[triOnRestoredIdx];
            // A triangle covered by several imprinters is added under each of their keys.
            FindImprintersByIndex(triOnRestored).ForEach(
                imprinter =>
                {
                    ComponentToMtIndex.Add(imprinter, triOnRestoredIdx);
                }
            );
        }

        /// <summary>
        /// Unlike the private variant, this returns only the first covering imprinter, or the
        /// imprinter count when none covers the triangle.
        /// </summary>
        public int FindImprinterByIndex(IndexTriangle triOnRestored)
        {
            Point3D pt1 = _restored.Vertices[triOnRestored.V1];
            Point3D pt2 = _restored.Vertices[triOnRestored.V2];
            Point3D pt3 = _restored.Vertices[triOnRestored.V3];
            int imprinterIdx = 0;

            foreach (ImprintAreaQuery imprinter in _imprinters)
            {
                if (imprinter.TriangleInside(pt1, pt2, pt3))
                    return imprinterIdx;

                imprinterIdx++;
            }

            return imprinterIdx;
        }

        private IEnumerable<int> FindImprintersByIndex(IndexTriangle triOnRestored)
        {
            Point3D pt1 = _restored.Vertices[triOnRestored.V1];
            Point3D pt2 = _restored.Vertices[triOnRestored.V2];
            Point3D pt3 = _restored.Vertices[triOnRestored.V3];
            int imprinterIdx = 0;
            bool imprinterFound = false;

            foreach (ImprintAreaQuery imprinter in _imprinters)
            {
                if (imprinter.TriangleInside(pt1, pt2, pt3))
                {
                    imprinterFound = true;
                    yield return imprinterIdx;
                }
                imprinterIdx++;
            }

            // The imprinter count serves as the "no imprinter" key, one past the last real index.
            if (!imprinterFound)
                yield return imprinterIdx;
        }

        public class ImprintAreaQuery
        {
            private readonly Mesh _mesh;
            public readonly HashSet<Point3D> _vertices = new HashSet<Point3D>();

            public ImprintAreaQuery(Mesh imprintingMesh)
            {
                _mesh = imprintingMesh;
                // The mesh is regenerated before BoxMin and BoxMax are read by the bounding-box
                // test.
                _mesh.Regen(0.0);

                // Membership uses Point3D equality, so a restored vertex matches only if it equals
                // an imprinter vertex exactly.
                _vertices.AddRange(imprintingMesh.Vertices);
            }

            public Point3D BBoxMin => _mesh.BoxMin;
            public Point3D BBoxMax => _mesh.BoxMax;

            /// <summary>
            /// Check if the imprinter mesh's vertices contains all of them.
            /// </summary>
            public bool TriangleInside(Point3D pt1, Point3D pt2, Point3D pt3)
            {
                // first, do the cheap check
                if (!InsideBoundingBoxChecker.PointInsideBoundingBox((pt1 + pt2 + pt3) / 3.0, 
                                                                     BBoxMin, 
                                                                     BBoxMax))
                    return false;

                // simply check if the three points both contained in the imprinter mesh
                if (_vertices.Contains(pt1) && _vertices.Contains(pt2) && _vertices.Contains(pt3))
                    return true;

                // finally see if three points encapsulate by the imprinter's triangle
                return _mesh.Triangles.Any(
                    tri => InsideTriangleChecker.InsideTargetTriangle(_mesh.Vertices[tri.V1],
                                                                      _mesh.Vertices[tri.V2],
                                                                      _mesh.Vertices[tri.V3],
                                                                      pt1, pt2, pt3)
                );
            }
        }
    }
}
