/*
 * Snaps each bolt's start point to the nearest point on the mesh through the closest-points
 * utility and returns the utility's points as a list.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA.Bolts
{
    public class ClosestPointSnapper : ISnappingLocationsFindable
    {
        public List<Point3D> FindSnappingLoactions(IEnumerable<ImportedBoltGeometryData> bolts, RTreeQueryableMesh rTreeMesh)
        {
            var boltStarts = bolts
                .Select(b => new Point3D(b.StartX, b.StartY, b.StartZ)).ToArray();

            IGLUtil.ClosestPointsUtility.FindClosestPoints(rTreeMesh.Mesh, boltStarts, out var snappedPts);

            return snappedPts.ToList();
        }

    }
}
