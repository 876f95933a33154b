/*
 * Helpers for colour maps between triangle indices and colour ids, mesh concatenation, subset
 * extraction with renumbering, abort checks, bounding-box centres, default outputs and input
 * checks. Every Concat overload ends in a tuple version, which appends vertices and triangles,
 * shifts vertex indices by the points already gathered and records each triangle's colour.
 * CleanConcat passes that result through Repair.BasicCleanUp. CommonChecks serializes triangles
 * and points for the mesher and logs each failure through a Messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using EntityOperators;
using EntityOperators.Map;
using CM2Interop;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace CM2Util
{
  public static class Misc 
  {
    public static KeyedHashset<int, int> IdxToColour(KeyedHashset<int, int> colr2idx)
    {
      return colr2idx?.InverseMap();
    }

    /// <summary>
    /// Gives every triangle index 0..n-1 the single colour colr, and n below 1 gives null.
    /// ColourToIdx(n, colr) builds the same relation keyed by colour.
    /// </summary>
    public static KeyedHashset<int, int> IdxToColour(int n = 1, int colr = 0)
    {
      if (n < 1) return null;

      var idx2colr = new KeyedHashset<int, int>();

      for(var i = 0; i < n; i++)
      {
        idx2colr.Add(i, colr);
      }

      return idx2colr;
    }

    public static KeyedHashset<int, int> ColourToIdx(KeyedHashset<int, int> idx2colr)
    {
      return idx2colr?.InverseMap();
    }

    public static KeyedHashset<int, int> ColourToIdx(int n = 1, int colr = 0)
    {
      if (n < 1) return null;

      return new KeyedHashset<int, int>()
      {
        {colr, new HashSet<int>(Enumerable.Range(0, n))}
      };
    }

    public static void Concat(IEnumerable<Mesh> ms, out List<IndexTriangle> cmts, out List<Point3D> cpts)
    {
      // Null meshes are dropped before conversion, so they take no colour; each remaining mesh
      // contributes its Triangles and Vertices.
      Concat(ms?.Where(m => m != null)?.Select(m => new Tuple<IList<IndexTriangle>, IList<Point3D>>(m.Triangles, m.Vertices)), out cmts,out cpts);
    }

    public static void Concat(IEnumerable<Mesh> ms, out List<IndexTriangle> cmts, out List<Point3D> cpts, out KeyedHashset<int, int> idx2colr, int start_id = 0, int start_c = 0)
    {
      Concat(ms?.Where(m => m != null)?.Select(m => new Tuple<IList<IndexTriangle>, IList<Point3D>>(m.Triangles, m.Vertices)), out cmts, out cpts, out idx2colr,start_id,start_c);
    }

    /// <summary>
    /// Concatenates the meshes, each taking the next colour, and cleans the result: coincident
    /// vertices are welded and duplicate and degenerate triangles removed, the orientation kept.
    /// idx2colr maps each cleaned triangle to the colours of the meshes it came from.
    /// </summary>
    public static bool CleanConcat(IEnumerable<Mesh> ms, out List<IndexTriangle> cmts, out List<Point3D> cpts, out KeyedHashset<int, int> idx2colr)
    {
      Concat(ms, out List<IndexTriangle> mts, out List<Point3D> pts, out KeyedHashset<int, int> concat_idx2colr);
      return Repair.BasicCleanUp(mts, out cmts, pts, out cpts, concat_idx2colr, out idx2colr, null, false, true, false);
    }

    public static void Concat(IEnumerable<Tuple<IList<IndexTriangle>, IList<Point3D>>> ms,
                              out List<IndexTriangle> cmts, out List<Point3D> cpts)
    {
      KeyedHashset<int, int> idx2colr;
      Concat(ms, out cmts, out cpts,out idx2colr); // consistency
    }
    public static void Concat(IEnumerable<Tuple<IList<IndexTriangle>,IList<Point3D>>> ms, 
                              out List<IndexTriangle> cmts, out List<Point3D> cpts, out KeyedHashset<int, int> idx2colr, int start_id = 0, int start_c = 0)
    {
      // The outputs stay null when ms is null; otherwise they are non-null, possibly empty.
      cmts = null; cpts = null; idx2colr = null;
      if (ms == null) return;

      cmts = new List<IndexTriangle>();
      cpts = new List<Point3D>();
      idx2colr = new KeyedHashset<int, int>();

      var offset = start_c;

      foreach(var w in ms)
      {
        var mts = w.Item1;
        var pts = w.Item2;

        // Skipped entries do not advance the colour, so colours stay consecutive over the meshes
        // actually added.
        if (mts == null || pts == null) continue;

        // start_id shifts only the keys of idx2colr, not positions in cmts. Example: after a first
        // mesh of 2 triangles and 4 vertices with start_id 10, the second mesh's vertex 0 becomes
        // 4 and its triangles are keyed from 12.
        var ts_offset = cmts.Count + start_id;
        var pt_offset = cpts.Count;

        cmts.AddRange(mts.Select(mt =>
          new IndexTriangle(mt.V1 + pt_offset, mt.V2 + pt_offset, mt.V3 + pt_offset)));

        cpts.AddRange(pts);
               
        for(var i = 0; i < mts.Count; i++)
          idx2colr.Add(i + ts_offset, offset);
        offset++;
      }
    }

    public static void Concat(IEnumerable<Tuple<IList<IndexTriangle>, IList<Point3D>, KeyedHashset<int, int>>> ms,
                              out List<IndexTriangle> cmts, out List<Point3D> cpts, out KeyedHashset<int, int> idx2colr)
    {
      cmts = null; cpts = null; idx2colr = null;
      if (ms == null) return;

      cmts = new List<IndexTriangle>();
      cpts = new List<Point3D>();
      idx2colr = new KeyedHashset<int, int>();

      foreach (var t in ms)
      {
        var mts = t.Item1;
        var pts = t.Item2;
        var mid2c = t.Item3;

        // Each mesh must carry a colour map with exactly one key per triangle, otherwise the whole
        // mesh is skipped.
        if (mts == null || pts == null || mid2c == null || mid2c.Keys.Count != mts.Count) continue;

        var ts_offset = cmts.Count;
        var pt_offset = cpts.Count;
        
        cmts.AddRange(mts.Select(mt =>
            new IndexTriangle(mt.V1 + pt_offset, mt.V2 + pt_offset, mt.V3 + pt_offset)));
        cpts.AddRange(pts);

        // Colours are copied unchanged rather than numbered per mesh, so equal colour ids from
        // different meshes stay equal; only the triangle keys are shifted.
        foreach (var kv in mid2c)
        {
          if (kv.Value == null) continue;
          idx2colr.Add(kv.Key + ts_offset, kv.Value);
        }
      }
    }

    public static KeyedHashset<int, int> SubSet(KeyedHashset<int, int> k2vs, IEnumerable<int> keys, bool reset_key)
    {
      if (k2vs == null) return null;
      // Without reset the original keys are kept. With reset, the keys found are renumbered 0, 1,
      // 2 in the order given, and missing or null entries take no number.
      if (!reset_key) return k2vs.SubSet(keys);

      var k = 0;
      var kvs = new KeyedHashset<int, int>();

      foreach(var ikey in keys)
      {
        HashSet<int> ib;
        if (!k2vs.TryGetValue(ikey, out ib) || ib == null) continue;
        kvs.Add(k++, ib);
      }

      return kvs;
    }

    /// <summary>
    /// Collects the triangles of the given colours into omts, numbered in first-seen order. o2n
    /// maps old to new index, and colr2idx_out maps each colour to new indices. A triangle listed
    /// under two requested colours is added once but appears under both.
    /// </summary>
    public static bool SubSet(IList<IndexTriangle> imts, out List<IndexTriangle> omts, 
                              KeyedHashset<int, int> colr2idx_in, out KeyedHashset<int, int> colr2idx_out,
                              IEnumerable<int> colrs, out Dictionary<int, int> o2n)
    {
      omts = null; colr2idx_out = null; o2n = null;
      if (imts == null || colr2idx_in == null || colrs == null) return false;

      omts = new List<IndexTriangle>();
      colr2idx_out = new KeyedHashset<int, int>();
      o2n = new Dictionary<int, int>();

      // ids within colors
      foreach (var colr in colrs)
      {
        HashSet<int> ids;
        if (!colr2idx_in.TryGetValue(colr, out ids) || ids == null) continue;

        foreach(var id in ids)
        {
          if (!imts.IsValidIndex(id)) continue;

          // track mt ids
          int new_id = -1;
          if(! o2n.TryGetValue(id, out new_id))
          {
            // o2n grows by one per new triangle, so its count is the next free index.
            new_id = o2n.Keys.Count; // keys are ids
            o2n.Add(id, new_id);
            omts.Add(imts[id]);
          }
          colr2idx_out.Add(colr, new_id);
        }
      }// foreach

      // Returns false when nothing was selected, even though the outputs are already created.
      return omts.Count > 0 && omts.Count == o2n.Count && colr2idx_out.Count > 0;
    }
    

    #region Aborting Computation
    // prog_call_back(progress,text): progress in percent, text: current doing field
    public delegate bool UpdateProgressCallBack(int progress = -1, String txt = null);

    /// <summary>
    /// Without a callback the computation never aborts; otherwise the callback's return value is
    /// passed through.
    /// </summary>
    public static bool Abort(UpdateProgressCallBack pcb, int progress = -1, String txt = null)
    {
      if(pcb == null) return false;

      return pcb.Invoke(progress, txt);
    }
    #endregion

    public static Point3D GetBoundingBoxCentre(IEnumerable<Mesh> ms)
    {
      if(ms == null) return null;

      // Only the two corners of each mesh's box are kept. The box around all corners equals the
      // box around all vertices, so its centre is the overall centre.
      var pts = new List<Point3D>();
      foreach (var m in ms)
      {
        var bvs = m?.Vertices;
        if (bvs == null || bvs.Length == 0) continue;
        Point3D ll, ur;
        Utility.BoundingBox(bvs, out ll, out ur);
        
        if (ll == null || ur == null) continue;
        pts.Add(ll);
        pts.Add(ur);
      }
      return GetBoundingBoxCentre(pts);
    }

    public static Point3D GetBoundingBoxCentre(IList<Point3D> pts)
    {
      if (pts == null || pts.Count == 0) return null;

      Point3D ll, ur;
      Utility.BoundingBox(pts, out ll, out ur);

      if (ll == null || ur == null) return null;

      // The midpoint of the box: corners (0,0,0) and (2,4,6) give (1,2,3).
      return (ll + ur) / 2.0;
    }
    

    #region Default Results
    public static void DefaultOutput(out List<IndexTriangle> mts, out List<Point3D> pts)
    {
      pts = null; mts = null;
    }

    public static void DefaultOutput(out KeyedHashset<int,int> colr2idx, out int ecode, out int wcode)
    {
      // Both codes start at Int32.MaxValue, and the map is null until a caller assigns real
      // results.
      colr2idx = null; ecode = Int32.MaxValue; wcode = Int32.MaxValue;
    }

    public static void DefaultOutput(out List<IndexTriangle> mts, out List<Point3D> pts,
                                     out KeyedHashset<int, int> colr2idx, out int ecode, out int wcode)
    {
      DefaultOutput(out mts, out pts);
      DefaultOutput(out colr2idx, out ecode, out wcode);
    }
        
    #endregion

    public static bool CommonChecks(IList<IndexTriangle> mts, IList<Point3D> pts, ICM2Settings settings, Messenger msg,
      out List<UInt32> sts, out List<double> svs)
    {
      sts = null; svs = null;
      if (settings == null) {
        msg?.Update("Data Error: null settings\n");
        return false;
      }

      if (mts == null || pts == null)
      {
        msg?.Update("Data Error: null mts or pts\n");
        return false;
      }
      
      // Triangle indices are serialized and cast to UInt32, and points are serialized to doubles;
      // a null from either fails the check.
      sts = mts.Serialize()?.Select(id => (UInt32)id).ToList();
      svs = pts.Serialize()?.ToList();      

      if (sts == null || svs == null)
      {
        msg?.Update("Data Error: null sts or svs\n");
        return false;
      }
      
      // inform
      msg?.Update("Triangles: " + mts.Count.ToString() 
              + " Vertices: " + pts.Count.ToString()+"\n");

      // An empty mesh returns false even though sts and svs are already set and the counts logged.
      return mts.Count > 0 && pts.Count > 0;
    }//CommonChecks

    public static bool CommonChecks(this CM2BaseCLI mesher, ICM2Settings settings)
    {
      // Only null-checks the mesher and the settings; no other state is inspected.
      if (mesher == null || settings == null) return false;

      return true;
    }
  }// Misc
}
