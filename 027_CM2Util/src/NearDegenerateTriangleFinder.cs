/*
 * Flags triangles that are degenerate or nearly so, one at a time through IsDegen or over an
 * indexed mesh through Get, which returns the positions of flagged triangles in mts. Both public
 * entry points raise the aspect tolerance to just above 1 before calling one shared private test.
 * That test checks for a short side first, then the ratio of the longest side to the
 * triangle-inequality slack, then an optional area floor.
 */
using System;
using System.Collections.Generic;
using EntityOperators;
using devDept.Geometry;
using EntityOperators.Map;
using static EntityOperators.MeshUtility;
using ntd = System.Double;

// ReSharper disable SuggestBaseTypeForParameter
// ReSharper disable ParameterHidesMember
// ReSharper disable BuiltInTypeReferenceStyle
// ReSharper disable UseIndexedProperty
// ReSharper disable LocalVariableHidesMember
// ReSharper disable RedundantBoolCompare
// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global
// ReSharper disable TooWideLocalVariableScope
// ReSharper disable IdentifierTypo
// ReSharper disable CommentTypo


namespace CM2Util
{
  public class NearDegenerateTriangleFinder
  {
    public static List<int> Get(IList<IndexTriangle> mts, IList<Point3D> pts,
      double len_tol = 0.01, double asp_tol = 35, double abs_area_tol = -1)
    {
      if (mts is null ||
          pts is null)
        return null;
      // An equilateral triangle gives a ratio of exactly 1, the lowest possible, so a tolerance at
      // or below 1 would flag almost every triangle.
      var min_asp_tol = 1.000000001;
      asp_tol = asp_tol < min_asp_tol ? min_asp_tol : asp_tol;
      // A non-positive area tolerance, such as the default -1, switches the area check off.
      var comp_area = abs_area_tol > 0;
      var ret = new List<int>();
      for (var i = 0; i < mts.Count; i++)
      {
        var mt = mts[i];
        if (mt == (IndexTriangle)null)
          continue;
        if (!pts.IsValidIndex(mt.V1, mt.V2, mt.V3))
          continue;
        var p0 = pts[mt.V1];
        var p1 = pts[mt.V2];
        var p2 = pts[mt.V3];
        if (is_degen(p0, p1, p2, len_tol, asp_tol, comp_area, abs_area_tol))
          ret.Add(i);
      }
      return ret;
    }
    public static bool IsDegen(Point3D p0, Point3D p1, Point3D p2, double len_tol = 0.01, double asp_tol = 35, double abs_area_tol = -1)
    {
      var min_asp_tol = 1.000000001;
      asp_tol = asp_tol < min_asp_tol ? min_asp_tol : asp_tol;
      return is_degen(p0, p1, p2, len_tol, asp_tol, abs_area_tol > 0, abs_area_tol);
    }
    private static bool is_degen(Point3D p0, Point3D p1, Point3D p2, double len_tol = 0.01,
      double asp_tol = 35, bool comp_area = false, double abs_area_tol = -1)
    {
      if (p0 == null)
        return false;
      if (p1 == null)
        return false;
      if (p2 == null)
        return false;
      /*
       deg tri: includes at least two coincident vertices or three collinear vertices
       near deg tri: one or more of the side lengths becomes small
     */
      var l01 = new Segment3D(p0, p1).Length;
      if (l01 < len_tol)
        return true;
      var l12 = new Segment3D(p1, p2).Length;
      if (l12 < len_tol)
        return true;
      var l20 = new Segment3D(p2, p0).Length;
      if (l20 < len_tol)
        return true;
      // After these steps max holds the shortest side and min the longest, despite the names.
      var max = Double.MaxValue;
      var min = Double.MinValue;
      max = max > l01 ? l01 : max;
      min = min < l01 ? l01 : min;
      max = max > l12 ? l12 : max;
      min = min < l12 ? l12 : min;
      max = max > l20 ? l20 : max;
      min = min < l20 ? l20 : min;
      // diff is the middle side, and bar is shortest plus middle minus longest, the slack in the
      // triangle inequality, which nears zero for collinear points.
      var diff = Math.Abs(l01 + l12 + l20 - min - max);
      var bar = Math.Abs(diff + max - min);
      bar = bar < 1e-09 ? 1e-09 : bar;
      // Sides 3, 4, 5 give 5 / 2 = 2.5 and pass the default 35, while sides 1, 1, 1.99 give 1.99 /
      // 0.01 = 199 and are flagged.
      if (asp_tol < min / bar)
        return true;
      if (comp_area && Utility.TriangleArea(p0, p1, p2) < abs_area_tol)
        return true;
      return false;
    }
  }
}
