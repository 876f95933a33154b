/*
 * Scores triangles by shape and turns those scores into length estimates for meshing.
 * triangle_quality computes one score and also returns the side lengths, perimeter and area.
 * WeightedLength averages a chosen per-triangle length, weighted by that score.
 * GetIntersectTolerance and GetRemeshSize scale, clamp or floor that average and report their
 * choice through an optional Messenger. Null inputs, invalid vertex indices and null points give
 * zero quality or are skipped rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;
using LORRAVIA;
using EntityOperators;
using EntityOperators.Map;

namespace CM2Util
{
  public class Metric
  {
    public enum LengthType
    {
      [DescriptionWithFileLabel("Min", "Min")] Min,
      [DescriptionWithFileLabel("Max", "Max")] Max,
      [DescriptionWithFileLabel("Avg", "Avg")] Avg
    }

    public class X
    {
    }

    /// <summary>
    /// With this factor an equilateral triangle of side s and area √3/4·s² scores
    /// 4√3·(√3/4·s²)/(s·3s) = 1, while a flat triangle scores 0.
    /// </summary>
    public static double SQRT3_BY_4 = Math.Sqrt(3.0) * 4.0;

    #region TriangleQuality

    // side leghths and perimeter are returned too
    private static double triangle_quality(Point3D v1, Point3D v2, Point3D v3, out double l12, out double l23, out double l31, out double p, out double a)
    {
      // The score is area times 4√3, divided by the longest side and by the perimeter. When all
      // three vertices coincide both divisors are zero and the result is NaN, which WeightedLength
      // skips.
      a = Utility.TriangleArea(v1, v2, v3);
            
      l12 = CustomVector.AbsDist(v1, v2);
      l23 = CustomVector.AbsDist(v2, v3);
      l31 = CustomVector.AbsDist(v3, v1);

      var max = l12 < l23 ? l23 : l12;
      max = max < l31 ? l31 : max;

      p = l12 + l23 + l31;

      return SQRT3_BY_4 * a / max / p;
    }

    public static double TriangleQuality(Point3D v1, Point3D v2, Point3D v3)
    {
      if (v1 == null || v2 == null || v3 == null) return 0.0;

      double a, b, c, d, e;
      return triangle_quality(v1, v2, v3, out a,out b,out c,out d,out e);
    }

    public static double TriangleQuality(IndexTriangle mt, IList<Point3D> pts)
    {
      if(mt == null || pts == null) return 0.0;

      if (!pts.IsValidIndex(mt.V1, mt.V2, mt.V3)) return 0.0;

      return TriangleQuality(pts[mt.V1], pts[mt.V2], pts[mt.V3]);
    }

    public static double[] TriangleQuality(IList<IndexTriangle> mts, IList<Point3D> pts)
    {
      if(mts == null || pts == null) return null;

      // Keeps one entry per input triangle, with 0 for null or out-of-range ones, so the results
      // line up with mts by index.
      return mts.Select(mt =>
      {
        if (mt == null) return 0.0;
        if (!pts.IsValidIndex(mt.V1, mt.V2, mt.V3)) return 0.0;                
        return TriangleQuality(pts[mt.V1],pts[mt.V2],pts[mt.V3]);
      }).ToArray();
    }

    /// <summary>
    /// Returns Σ q·l / Σ q over usable triangles, where q is the shape score and l the min, max or
    /// mean side. Example: scores 1 and 0.5 with mean sides 2 and 4 give (2 + 2) / 1.5 ≈ 2.67, so
    /// well-shaped triangles count more.
    /// </summary>
    public static double WeightedLength(LengthType type, IList<IndexTriangle> mts, IList<Point3D> pts)
    {
      if (mts == null || pts == null) return 0.0;

      var ws = 0.0;
      var ls = 0.0;

      foreach(var mt in mts)
      {
        if (mt == null) continue;
        if (!pts.IsValidIndex(mt.V1, mt.V2, mt.V3)) continue;

        var t1 = pts[mt.V1];
        var t2 = pts[mt.V2];
        var t3 = pts[mt.V3];

        if(t1 == null || t2 == null || t3 == null) continue;

        var l12 = 0.0; var l23 = 0.0; var l31 = 0.0; var p = 0.0; var a = 0.0;            
        var q = triangle_quality(t1, t2, t3, out l12, out l23, out l31, out p, out a);
        if (double.IsNaN(q)) continue;

        ws += q;

        var l = 0.0;
        switch (type)
        {
          case LengthType.Min:
            var min = l12 < l23 ? l12 : l23;
            min = l31 < min ? l31 : min;
            l = min;
            break;

          case LengthType.Max:
            var max = l12 > l23 ? l12 : l23;
            max = l31 > max ? l31 : max;
            l = max;
            break;

          case LengthType.Avg:
          default:
            l = p/3.0;
            break;
        }
        ls += q*l;
      }// foreach

      // The floor keeps the division finite: with no usable triangles ls is 0, so the result is 0
      // rather than NaN.
      ws = ws < 1.0e-6 ? 1.0e-6 : ws;

      return ls/ws;
    }
    #endregion


    #region Tolerance and Remesh Size
    public static double GetIntersectTolerance(IntersectSettings settings, IList<IndexTriangle> mts, IList<Point3D> pts, double scalar = 1.0e-3, Messenger msg = null)
    {
      // Without settings the fixed 1e-6 is returned, not the min parameter.
      if (settings == null) return 1.0e-6;
      return GetIntersectTolerance(settings.ToleranceOption,mts,pts,settings.Tol,settings.MinTol,settings.MaxTol,scalar, msg);
    }

    public static double GetIntersectTolerance(IntersectSettings.ToleranceOptions op, IList<IndexTriangle> mts, IList<Point3D> pts, double tol, double min = 1.0e-6, double max = Double.MaxValue, double scalar = 1.0e-3, Messenger msg = null)
    {
      if (mts == null || pts == null) return min;

      // Custom keeps the tol passed in, and so does Low when no edge lengths come back. The other
      // cases replace it with a mesh length times scalar.
      switch (op)
      {
        case IntersectSettings.ToleranceOptions.High:
          tol = WeightedLength(LengthType.Avg, mts, pts) * scalar;
          break;
        case IntersectSettings.ToleranceOptions.Medium:
          tol = WeightedLength(LengthType.Min, mts, pts) * scalar;
          break;
        case IntersectSettings.ToleranceOptions.Low:
          var w = EntityOperators.MeshUtility.Edge.EdgeLength(mts, pts);
          if (w != null && w.Count > 0) 
            tol = w.Min() * scalar;                  
          break;
        case IntersectSettings.ToleranceOptions.Custom:
          break;
      }//switch
      // inform
      msg?.Update("Tolerance Option: " + op.ToString() + "\n");
      // The reported value comes before clamping to [min, max], so it can differ from the returned
      // one.
      msg?.Update("Suggested Tolerance:" + tol.ToString() + "\n");

      tol = tol < min ? min : tol;
      tol = tol > max ? max : tol;

      return tol;
    }

    public static double GetRemeshSize(LengthType type, IList<IndexTriangle> mts, IList<Point3D> pts, double min = 0.01, Messenger msg = null)
    {
      if (mts == null || pts == null) return min;

      var len = WeightedLength(type, mts, pts);

      msg?.Update("Auto Remesh Size Type: " + type.ToString() + "\n");
      msg?.Update("Suggested Remesh Size Length:" + len.ToString() + "\n");

      // Only a lower bound applies here; an empty mesh gives 0 from WeightedLength and so returns
      // min.
      return len < min ? min : len;
    }

    #endregion


  }//Metrics
}
