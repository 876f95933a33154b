/*
 * Builds one combined mesh from a set of graph geometry nodes and keeps it together with the
 * FaceColouredBoundaryMap and the int-to-int keyed set that the map's CleanConcat produced.
 * Instances come only from the static Try method, which returns false and leaves the out value
 * null when the map cannot be created or cannot concatenate.
 */
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using EntityOperators.Map;
using LORRAVIA;

namespace LORRAVIA.Imprinting
{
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
            if (map == null || !map.CleanConcat(out var triangles, out var vertices, out var kvPair))
            {
                return false;
            }

            Mesh m = new Mesh(vertices, triangles);
            // The new mesh is regenerated before it is wrapped, so callers receive it already
            // regenerated.
            m.Regen(0);
            mesh = new ConcatenatedMesh(m, map, kvPair);
            return true;
        }
    }
}
