using System.Collections.Generic;

using devDept.Geometry;

namespace LORRAVIA.Bolts
{
  /// <summary>
  /// Expected to return one point for each bolt passed in.
  /// </summary>
  public interface ISnappingLocationsFindable
  {
    /// <summary>
    /// Fetch one for each bolt
    /// </summary>
    /// <param name="rTreeMesh">one that has not broken down into triangles, yet.
    /// </param>
    /// <returns>Output list of nodes that are not to be matter with again
    /// </returns>
    List<Point3D> FindSnappingLoactions(IEnumerable<ImportedBoltGeometryData> bolts, RTreeQueryableMesh rTreeMesh);
  }
}
