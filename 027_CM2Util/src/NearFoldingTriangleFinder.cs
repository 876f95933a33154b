/*
 * Finds pairs of triangles that share an edge and whose normals point almost opposite ways, so the
 * surface folds back on itself there. Only edges used by exactly two triangles are checked. Pairs
 * with an unusable index or a zero normal are skipped, and each result tuple holds the two
 * triangle positions in mts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using static EntityOperators.MeshUtility;
using ntd = System.Double;


namespace CM2Util
{
  public class NearFoldingTriangleFinder
  {
    public static HashSet<Tuple<int, int>> Get(IList<IndexTriangle> mts,
      IList<Point3D> pts, double na = 0.95)
    {
      if (mts is null ||
          pts is null)
        return null;
      na = na < 0 ? 0 : na;
      na = na > 1 ? 1 : na;
      // The fraction scales π, so the default 0.95 flags normals more than about 171 degrees
      // apart.
      var ang = Math.PI * na;
      var e2ts = Edge.EdgeToMTMap(mts, null);
      if (e2ts is null)
        return null;
      var ret = new HashSet<Tuple<int, int>>();
      foreach (var e2t in e2ts)
      {
        var t = e2t.Value;
        if (t is null || t.Count != 2) continue;
        var t0 = t.First();
        var t1 = t.Last();
        if (!mts.IsValidIndex(t0, t1)) continue;
        var mt0 = mts[t0];
        var mt1 = mts[t1];
        if (!pts.IsValidIndex(mt0.V1, mt0.V2, mt0.V3, mt1.V1, mt1.V2, mt1.V3))
          continue;
        var nor = new Vector3D(pts[mt0.V1], pts[mt0.V2], pts[mt0.V3]);
        if (nor.IsZero)
          continue;
        var nor1 = new Vector3D(pts[mt1.V1], pts[mt1.V2], pts[mt1.V3]);
        if (nor1.IsZero)
          continue;
        nor.Normalize();
        nor1.Normalize();
        var hoo = Vector3D.AngleBetween(nor, nor1);
        if (Math.Abs(hoo) > ang)
          ret.Add(Tuple.Create(t0, t1));
      }
      return ret;
    }
  }
}
