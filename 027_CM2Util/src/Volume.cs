using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators;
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
  /// <summary>
  /// Turns a triangle surface into tetrahedral volumes and finds their boundaries; the surface is
  /// shifted by the offset only while meshing.
  /// </summary>
  public class Volume : VolumeSkin
  {
    public Volume(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr,
      PartitionSettings pset, Shell shell, Point3D offset = null, Misc.UpdateProgressCallBack pcb = null)
      : base(mts, pts, idx2colr, pset, shell, offset, pcb)
    {
    }
    /// <summary>
    /// Takes the triangles (with their points and index-to-colour map) that the volumes are to be
    /// built from and gives those to keep; false stops the run.
    /// </summary>
    public delegate bool RemoveTrianglesDelegate(IList<IndexTriangle> in_triangles, IList<Point3D> in_points, KeyedHashset<int, int> in_idx2colr,
      out IList<IndexTriangle> out_triangles, out IList<Point3D> out_points, out KeyedHashset<int, int> out_idx2colr);

    /// <summary>
    /// When set, it filters the retriangulated triangles before they are tetrahedralized.
    /// </summary>
    public RemoveTrianglesDelegate RemoveTriangleDelegate { get; set; }

    public override bool Run(Messenger msg = null)
    {
      msg?.Update("Find Volumes...\n");
      // Short-circuits, so a failed step skips the later ones and the whole run returns false.
      return
        preProc() &&
        TetrahedralizeRetriangulateAndIntersect(_offset) &&
        postProc();
    }
    protected override bool postProc()
    {
      // Without a domain from the tetra step there are no boundaries to find, so this reports
      // failure.
      return DInfo != null ? DInfo.FindBoundaries(PSet?.Msg, _pcb) : false;
    }
    public bool TetrahedralizeRetriangulateAndIntersect(Point3D offset = null, DebugInfo dbi = null)
    {
      // The missing-settings check only runs when a messenger exists, so without one a null TSet
      // is not caught here.
      if (PSet?.Msg != null)
        if (PSet.TSet == null)
        {
          PSet?.Msg?.Update("Data Error: null tetra mesh settings\n");
          return false;
        }
      // Points and ROI move by -offset before meshing and by +offset afterwards; both moves must
      // stay paired or the output ends up shifted.
      TranslateIPts(offset, -1);
      ROI?.Translate(offset, -1);
      if (!RetriangulateAndIntersect(null, dbi))
      {
        ROI?.Translate(offset, 1);
        return false;
      }
      if (Misc.Abort(_pcb, 60, "Creating volumes..."))
      {
        ROI?.Translate(offset, 1);
        return false;
      }
      IList<IndexTriangle> mts = _omts;
      IList<Point3D> pts = _opts;
      KeyedHashset<int, int> idx2colr = Colr2Idx.InverseMap(0);
      if (RemoveTriangleDelegate != null && !RemoveTriangleDelegate(_omts, _opts, idx2colr, out mts, out pts, out idx2colr))
      {
        ROI?.Translate(offset, 1);
        return false;
      }
      TetraMesh tetraMesh = getTetraMesh(
        mts, pts, idx2colr, RemoveTriangleDelegate != null ? idx2colr.InverseMap(0) : Colr2Idx);
      // The tetra mesh is built from the retriangulated output (_omts, _opts), not the input, so
      // retriangulation must come first.
      if (tetraMesh == null || !tetraMesh.Run(PSet, _pcb))
      {
        ROI?.Translate(offset, 1);
        return false;
      }
      tetraMesh.TranslateOPts(offset, 1);
      ROI?.Translate(offset, 1);
      if (Misc.Abort(_pcb, 90)) return false;
      // DInfo is set even when Create returns null, so a later postProc sees that failure.
      return (DInfo = Domain.Info.Create(tetraMesh)) != null;
    }
    protected virtual TetraMesh getTetraMesh(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr, KeyedHashset<int, int> colr2idx)
    {
      var tetraMesh = new TetraMesh(mts, pts);
      {
        tetraMesh.Idx2Colr = idx2colr;
        tetraMesh.Colr2Idx = colr2idx;
      }
      return tetraMesh;
    }
    public Domain.Info DInfo { get; protected set; }
    /// <summary>
    /// Turns each disjoint triangle group to face outward, judged by the opposite vertex vvv2ov
    /// stores for a triangle's sorted vertex triple.
    /// </summary>
    public static void FixNormals(IList<IndexTriangle> imts, out List<IndexTriangle> omts,
      IList<Point3D> pts, KeyedHashset<(int, int, int), int> vvv2ov, out Point3D tpt, bool use_centre = true)
    {
      omts = null;
      tpt = null;
      if (imts is null || vvv2ov is null)
        return;
      // Copies the triangles so grouping and reorientation leave the input list as it is.
      Tri.FindDisjoint(imts.Select(
        mt => new IndexTriangle(mt.V1, mt.V2, mt.V3)).ToList(), out var dmtss, null, null, 2);
      if (dmtss is null)
        return;
      foreach (var dmts in dmtss)
      {
        if (dmts is null)
          continue;
        var reverse = false;
        var ii = -1;
        foreach (var mt in dmts)
        {
          ii++;
          var vvv = Tri.Ordered(mt.V1, mt.V2, mt.V3);
          // Only a triangle with exactly one opposite vertex gives an unambiguous side to test
          // against.
          if (vvv.IsInvalid() || !vvv2ov.TryGetValue(vvv, out var ov) ||
            ov is null || ov.Count != 1)
            continue;
          var ov0 = ov.First();
          if (!pts.IsValidIndex(mt.V1, mt.V2, mt.V3, ov0))
            continue;
          var p0 = pts[mt.V1];
          var p1 = pts[mt.V2];
          var p2 = pts[mt.V3];
          // normal
          var nor = new Vector3D(p0, p1, p2);
          // can be zero due to collapsed points
          if (nor.IsZero)
            continue;
          // unit normal
          nor.Normalize();
          var cpt = pts[ov0];
          // reference point: centroid of the triangle and its opposite vertex, or the opposite vertex itself
          if (use_centre)
            tpt = (p0 + p1 + p2 + cpt) / 4;
          else
            tpt = cpt;
          var xyz = tpt - p0;
          // inner product of nor and xyz
          var ntt = Vector3D.Dot(nor, xyz);
          // can be zero when the reference point is coplanar with the triangle
          if (Math.Abs(ntt) < 1e-06)
            continue;
          // A negative dot puts the reference point behind the normal, so the triangle already
          // faces away from it and is kept as it is.
          reverse = ntt < 0;
          break;
        }
        // If no triangle passed the tests, ii still points at the last one with reverse false, so
        // that triangle is flipped and seeds orientation.
        if (dmts.IsValidIndex(ii))
        {
          // Swapping V1 and V3 reverses the winding, and so the normal, before the rest of the
          // group is oriented to match.
          if (!reverse)
          {
            var t = dmts[ii];
            var tmp = t.V1;
            t.V1 = t.V3;
            t.V3 = tmp;
          }
          dmts.OrientTriangles(ii);
        }
      }
      // tpt holds the reference point of the last group that found one, not of every group.
      omts = dmtss
        .SelectMany(dmt => dmt).ToList();
    }
  }
}
