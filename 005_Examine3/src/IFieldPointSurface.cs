/*
 * Describes a field point surface: its node, triangle mesh and field points, which element indices
 * lie outside the ground surface or are excavated in each stage, and a keyed map from point index
 * to UID strings.
 */
using devDept.Geometry;
using EntityOperators.Map;
using System.Collections.Generic;

namespace Examine3
{
    public interface IFieldPointSurface
    {
        LORRAVIA.FieldPointNode FieldPointSurfaceNode { get; }

        HashSet<int> FieldPointElementsOutsideBoundsOfGroundSurface { get; set; }

        Dictionary<LORRAVIA.Stage, HashSet<int>> ExcavatedFieldPointElements { get; set; }

        IReadOnlyList<IndexTriangle> MeshTriangles { get; set; }

        List<Point3D> FieldPoints { get; set; }

        List<Point3D> CleanFieldPoints { get; }

        KeyedHashset<int, string> FieldPointIndexToUIDs { get; set; }
    }
}
