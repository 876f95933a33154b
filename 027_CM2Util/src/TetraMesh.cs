/*
 * Builds a tetrahedral volume mesh from surface triangles and points by driving a native mesher
 * (CM2TetMeshCLI) stored in Settings. The input is serialized, the mesher is configured and run,
 * and GetMesh reads the tetrahedra and vertices back with unused vertices filtered out. Run(pset)
 * repeats meshing and, in strict mode, sends reported pathology sites to Repair, whose output
 * triangles, points and colours become the next pass's input. After a run, the properties query
 * the same mesher for pathologies, unenforced entities, tet domains and quality, and derive maps
 * keyed by tets or vertex-ordered triangles. MetricUtility lays out six metric values per vertex
 * and fills their diagonal.
 */
using CM2Interop;
using EntityOperators;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using static CM2Util.VolumeSkin;
using devDept.Geometry;
using static EntityOperators.MeshUtility;


namespace CM2Util
{
  public class TetraMesh : CM2Base
  {
    /// <summary>
    /// Pairs of vertex id and target size; applyMetrics turns every size into a metric, but sends
    /// only the ids whose size is positive.
    /// </summary>
    public IEnumerable<Tuple<int, double>> Metrics = null;
    public TetraSettings Settings = null;
    /// <summary>
    /// Filled by GetMesh; each index refers to _opts after unused vertices were removed.
    /// </summary>
    private List<(int, int, int, int)> _tets;
    /// <summary>
    /// Vertex map from Filter.FilterOutUnusedVertices, indexed by vertex ids as reported by the
    /// mesher; UnEnforcedEdges and UnEnforcedVids translate those ids through it.
    /// </summary>
    private List<int> _v2v;

    #region PUBLIC C1
    public TetraMesh(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts) : base(mts, pts) { }
    #endregion PUBLIC C1

    #region PUBLIC METHODS
    /// <summary>
    /// Returns false on a null pset, an abort from the progress callback, a failed mesh pass, null
    /// pathologies or a failed repair. It returns true only when tets exist and at least four
    /// output points remain.
    /// </summary>
    public bool Run(PartitionSettings pset, Misc.UpdateProgressCallBack pcb = null)
    {
      if (pset == null)
        return false;
      Settings = pset.TSet;
      var msg = pset.Msg;

      // Iterate until no pathologies are found.
      var iter = 0;
      while (true)
      {
        iter++;
        if (Misc.Abort(pcb, -1, "Creating volumes... Iteration " + iter))
          return false;
        // Meshes the current IMTs and IPts, so after a repair each pass uses the repaired input.
        if (!Run(msg))
          return false;

        var pfs = this.Pathologies;
        if (pfs == null)
        {
          msg?.Update("null pfs");
          return false;
        }
        // A non-strict setting accepts the mesh even when pathology sites remain.
        if (pfs.Count == 0 || !pset.TSet.Strict)
          break;

        var status = "Fixing " + pfs.Count + " small gaps...";
        // From the third iteration on the status gets the longer-wait note, e.g. iteration 3 gives
        // "Fixing 5 small gaps... This may take a while...".
        status     += iter > 2 ? " This may take a while..." : "";
        if (Misc.Abort(pcb, -1, status))
          return false;
        // Repair gets the current input, colour map and pathology sites; its output triangles and
        // points replace the input, and the colour map is rebuilt from its Colr2Idx.
        var rep = new Repair(IMTs, IPts, Idx2Colr, pset, pfs, pcb);
        if (!rep.Run(msg))
          return false;
        IMTs = rep.OMTs.ToList();
        IPts = rep.OPts.ToList();
        Idx2Colr = Misc.IdxToColour(rep.Colr2Idx);
      }
      return Tets != null && Tets.Count > 0 && OPts != null && OPts.Count >= 4;
    }

    public override bool Run(Messenger msg = null)
    {
      return run(IMTs, IPts, msg);
    }

    public bool Refine(Messenger msg = null)
    {
      return run(IMTs, OPts, msg);
    }

    /// <summary>
    /// Validates settings and input, serializes triangles to uint indices and points to doubles,
    /// configures and runs the mesher, then reads the result into _tets, _opts and _v2v. Returns
    /// false on any missing data, a mesher failure, an error code or a cancelled warning.
    /// </summary>
    protected virtual bool run(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, Messenger msg = null)
    {
      msg?.Update("__Tetrahedralize__\n");

      if (Settings == null)
      {
        msg?.Update("Data Error: null settings\n");
        return false;
      }

      if (mts == null || !mts.Any() || pts == null || !pts.Any())
      {
        msg?.Update("Data Error: null mts or pts\n");
        return false;
      }

      var sts = mts.Serialize()?.Select(id => (uint)id)?.ToList();
      var svs = pts.Serialize()?.ToList();
      if (sts == null || svs == null)
      {
        msg?.Update("Data Error: null sts or svs\n");
        return false;
      }
      msg?.Update("Triangles: " + mts.Count() + " Vertices: " + pts.Count() + "\n");

      // Set C++ CM2TetMesh.
      var cm = this.TetraMesher;       // ! CM MUST BE RESET OR ELSE FIND MULTIPLE TETS ARE OBTAINED.
      // A newly created mesher is stored in Settings, so TetraMesher, and therefore applyMetrics
      // below, sees the same instance; creation has to come before applyMetrics or no metrics are
      // sent.
      cm?.Reset();
      if (cm == null)
        cm = this.Settings.TetraMesher = new CM2TetMeshCLI();

      cm.Set(CM2TetMeshCLI.MeshDef.SURF_TRIS, sts);
      cm.Set(CM2TetMeshCLI.MeshDef.MESH_VERTICES, svs);

      this.applyMetrics();
      cm.Set(CM2TetMeshCLI.Settings.FILTER, false);
      cm.Set(CM2TetMeshCLI.Settings.SUBDOMAIN_TVT_FORCING, this.Settings.SubDomainForcing);
      cm.Set(CM2TetMeshCLI.Settings.OPTIMIZE_LEVEL, this.Settings.OptimLevel);
      cm.Set(CM2TetMeshCLI.Settings.MESH_MAX_GRADATION, this.Settings.MaxGradation);
      cm.Set(CM2TetMeshCLI.Settings.MESH_SHAPE_QUALITY_WEIGHT, this.Settings.ShapeQualityWeight);
      cm.Set(CM2TetMeshCLI.Settings.TET_LENGTH_UPPER_BOUND, this.Settings.LengthUpperBound);

      // RunSafe returning false stops here, before error and warning codes are read.
      if (!cm.RunSafe())
      {
        msg?.Update("Mesh has run into an error");
        return false;
      }
      this.ECode = cm.GetError();
      this.WCode = cm.GetWarning();
      msg?.Update((ECode != CM2TetMeshCLI.ErrCode.NO_ERROR) ? CM2TetMeshCLI.ErrMsg(ECode) + "\n" : "");
      msg?.Update((WCode != CM2TetMeshCLI.WarnCode.NO_WARNING) ? CM2TetMeshCLI.WarMsg(WCode) + "\n" : "");
      // A cancelled run clears the cancel flag on the mesher before returning false, so a later
      // run on the same mesher can proceed.
      if (WCode == CM2TetMeshCLI.WarnCode.CANCELLED ||
          ECode != CM2TetMeshCLI.ErrCode.NO_ERROR)
      {
        cm.ClearCancel();
        return false;
      }

      // Result depends on GetMesh, which also fails when the mesher returns no vertices.
      return GetMesh(cm, out _tets, out _opts, out _v2v);
    }

    /// <summary>
    /// Returns false with no mesher, no Metrics or fewer than four entries, since IsotropicMetrics
    /// needs at least four. With convert on, a size d becomes 1/d², e.g. 0.5 gives 4. Null pairs
    /// and non-positive sizes are left out of the id list only.
    /// </summary>
    protected virtual bool applyMetrics()
    {
      var cm = TetraMesher;
      if (cm == null || Metrics == null)
        return false;
      List<double> metrics;
      if (!MetricUtility.IsotropicMetrics(Metrics.Select(kv => kv.Item2).ToArray(), out metrics, true))
        return false;
      var vids = Metrics.Where(kv => kv != null && kv.Item2 > 0.0)
                        .Select(kv => kv.Item1)
                        .Select(vid => (uint)vid)
                        .ToList();
      cm.Set(CM2TetMeshCLI.MeshDef.METRICS, metrics);
      cm.Set(CM2TetMeshCLI.MeshDef.METRIC_VIDS, vids);
      return true;
    }

    #endregion PUBLIC METHODS

    #region PROPERTIES

    /// <summary>
    /// Splits every tet into faces with Tet.ToTris and rebuilds the list on each access; Distinct
    /// drops only faces repeated with the same vertex order as ToTris returns them.
    /// </summary>
    public override IReadOnlyList<IndexTriangle> OMTs
    {
      get
      {
        if (_tets == null)
          return null;
        var mts = new List<(int, int, int)>();
        (int, int, int)[] tmts;
        foreach (var tet in _tets)
          if (Tet.ToTris(tet.Item1, tet.Item2, tet.Item3, tet.Item4, out tmts))
            mts.AddRange(tmts);
        return new List<IndexTriangle>(
          mts.Distinct().Select(tri => new IndexTriangle(tri.Item1, tri.Item2, tri.Item3)));
      }
    }

    #region PATHOLOGIES
    /// <summary>
    /// Read from the mesher on every access and null when there is no mesher; the setter discards
    /// its value.
    /// </summary>
    public override IList<int> Pathologies
    {
      get
      {
        var cm = TetraMesher;
        if (cm == null)
          return null;
        var tmp_ = new List<uint>();
        cm.Get(CM2TetMeshCLI.MeshDef.PATHOLOGY_SITES, tmp_);
        return tmp_.Select(pf => (int)pf).ToArray();
      }
      set { }
    }

    /// <summary>
    /// Ids index the input triangles, which UnEnforcedMTs uses to pick a subset of IMTs.
    /// </summary>
    public IList<int> UnEnforcedMTids
    {
      get
      {
        var cm = TetraMesher;
        if (cm == null)
          return null;
        var tmp_ = new List<uint>();
        cm.Get(CM2TetMeshCLI.MeshDef.UNENFORCED_TRI_IDS, tmp_);
        return tmp_.Select(mtid => (int)mtid).ToArray();
      }
    }
    public IList<IndexTriangle> UnEnforcedMTs => this.IMTs.SubSet(UnEnforcedMTids);

    /// <summary>
    /// The mesher returns edges as a flat list of vertex id pairs; an odd count gives null. Pairs
    /// outside _v2v are skipped, and each kept pair is mapped and ordered, e.g. ids 3 and 7 become
    /// Edge.Ordered(_v2v[3], _v2v[7]); invalid edges are dropped.
    /// </summary>
    public IList<(int, int)> UnEnforcedEdges
    {
      get
      {
        var cm = TetraMesher;
        if (cm == null || this._v2v == null)
          return null;
        var tmp_ = new List<uint>();
        cm.Get(CM2TetMeshCLI.MeshDef.UNENFORCED_SEG_IDS, tmp_);
        if (tmp_.Count % 2 != 0)
          return null;
        var edges = new List<(int, int)>();
        for (var i = 0; i < tmp_.Count; i += 2)
        {
          var ivert = (int)tmp_[i];
          var ivers = (int)tmp_[i + 1];
          if (this._v2v.IsValidIndex(ivert, ivers))
          {
            var edg = Edge.Ordered(this._v2v[ivert], this._v2v[ivers]);
            if (!edg.IsInvalid())
              edges.Add(edg);
          }
        }
        return edges;
      }
    }


    /// <summary>
    /// Ids outside _v2v are skipped, and the rest are mapped through it.
    /// </summary>
    public IList<int> UnEnforcedVids
    {
      get
      {
        var cm = TetraMesher;
        if (cm == null || this._v2v == null)
          return null;
        var unenfs = new List<uint>();
        cm.Get(CM2TetMeshCLI.MeshDef.UNENFORCED_VERT_IDS, unenfs);
        return unenfs.Select(vid => (int)vid)
             .Where(vid => this._v2v.IsValidIndex(vid))
             .Select(vid => this._v2v[vid])
             .ToArray();
      }
    }
    #endregion PATHOLOGIES


    /// <summary>
    /// Null when Settings is null, which makes every mesher-backed property return null.
    /// </summary>
    public CM2TetMeshCLI TetraMesher => this.Settings?.TetraMesher;

    // the order of tets does not change on encoding/decoding to/from c++
    public IReadOnlyList<(int, int, int, int)> Tets => _tets;
    public IReadOnlyList<int> V2V => _v2v;

    /// <summary>
    /// Per-tet domains from the mesher, in tet order, then overridden by TetID2CorrectedDom; e.g.
    /// the pair (5, 2) sets tet 5 to domain 2. Pairs that are invalid or point past the array are
    /// ignored. A new array is built on each access.
    /// </summary>
    public int[] TetID2Dom
    {
      get
      {
        var cm = TetraMesher;
        if (cm == null)
          return null;
        var tmp_ = new List<uint>();
        cm.Get(CM2TetMeshCLI.MeshDef.TET_DOMS, tmp_);
        var t2d = tmp_.Select(i => (int)i).ToArray();
        if (this.TetID2CorrectedDom != null)
        {
          foreach (var kv in this.TetID2CorrectedDom.Where
            (kv => !kv.IsInvalid() && t2d.IsValidIndex(kv.Item1)))
            t2d[kv.Item1] = kv.Item2;
        }
        return t2d;
      }
    }

    /// <summary>
    /// Null unless Tets and the domain array have equal length; Dictionary.Add requires every tet
    /// tuple in Tets to be distinct.
    /// </summary>
    public Dictionary<(int, int, int, int), int> Tet2Dom
    {
      get
      {
        var t2d = TetID2Dom;
        if (Tets == null || t2d == null || Tets.Count != t2d.Length)
          return null;
        var d = new Dictionary<(int st, int nd, int rd, int th), int>();
        for (var i = 0; i < Tets.Count; i++)
          d.Add(Tets[i], t2d[i]);
        return d;
      }
    }
    /// <summary>
    /// Pairs of tet index and domain that TetID2Dom applies over the mesher's domains.
    /// </summary>
    public List<(int, int)> TetID2CorrectedDom { get; set; }
    public List<double> TetID2Q
    {
      get
      {
        var cm = TetraMesher;
        if (cm == null)
          return null;
        var tmp_ = new List<double>();
        cm.Get(CM2TetMeshCLI.MeshDef.TET_QUALITY, tmp_);
        return tmp_;
      }
    }

    /// <summary>
    /// Null unless Tets and the quality list have equal length; a repeated tet keeps the quality of
    /// its first occurrence.
    /// </summary>
    public Dictionary<(int, int, int, int), double> Tet2Q
    {
      get
      {
        var t2q = TetID2Q;
        if (Tets == null || t2q == null || Tets.Count != t2q.Count)
          return null;
        var qof = new Dictionary<(int st, int nd, int rd, int th), double>();
        for (var i = 0; i < Tets.Count; i++)
        {
          var tid = Tets[i];
          var qid = t2q[i];
          if (!qof.ContainsKey(tid))
            qof.Add(tid, qid);
        }
        return qof;
      }
    }

    /// <summary>
    /// Each tet is added under its domain value through KeyedList.Add, with the same length check
    /// as Tet2Dom.
    /// </summary>
    public KeyedList<int, (int, int, int, int)> Dom2Tets
    {
      get
      {
        var t2d = TetID2Dom;
        if (Tets == null || t2d == null || Tets.Count != t2d.Length)
          return null;
        var d2t = new KeyedList<int, (int, int, int, int)>();
        for (var i = 0; i < Tets.Count; i++)
          d2t.Add(t2d[i], Tets[i]);
        return d2t;
      }
    }
    /// <summary>
    /// Adds tet indices rather than tuples, so it needs only the domain array and not Tets.
    /// </summary>
    public KeyedList<int, int> Dom2TetIDs
    {
      get
      {
        var t2d = TetID2Dom;
        if (t2d == null)
          return null;
        var d2t = new KeyedList<int, int>();
        for (var i = 0; i < t2d.Length; i++)
          d2t.Add(t2d[i], i);
        return d2t;
      }
    }

    /// <summary>
    /// Uses Colr2Idx when set, or else derives it from Idx2Colr. Each valid input triangle index is
    /// mapped, as a vertex-ordered triple, to its colour; indices outside IMTs are skipped.
    /// </summary>
    public KeyedHashset<(int, int, int), int> Tri2Colr
    {
      get
      {
        var col2idx = this.Colr2Idx == null ?
          Misc.ColourToIdx(Idx2Colr) : Colr2Idx;

        if (col2idx == null)
          return null;
        var tri2col = new KeyedHashset<(int, int, int), int>();
        foreach (var kv in col2idx)
        {
          var col = kv.Key;
          var idxs = kv.Value;
          if (idxs != null)
            foreach (var idx in idxs)
              if (this.IMTs.IsValidIndex(idx))
              {
                var mt = this.IMTs[idx];
                var tri = Tri.Ordered(mt.V1, mt.V2, mt.V3);
                if (!tri.IsInvalid())
                  tri2col.Add(tri, col);
              }
        }
        return tri2col;
      }
    }

    /// <summary>
    /// Collects the indices of tets whose four vertices all index into _opts and lets
    /// Tri.TriToTidMap build the map from _tets and those indices.
    /// </summary>
    public KeyedHashset<(int, int, int), int> Tri2TetIDs
    {
      get
      {
        if (Tets == null)
          return null;
        var gts = new List<int>();
        for (var tid = 0; tid < Tets.Count; tid++)
        {
          var tet = Tets[tid];
          if (!tet.IsInvalid())
          {
            var st = tet.Item1;
            var nd = tet.Item2;
            var rd = tet.Item3;
            var th = tet.Item4;
            if (this._opts.IsValidIndex(st, nd, rd, th))
              gts.Add(tid);
          }
        }
        return Tri.TriToTidMap(this._tets, gts);
      }
    }
    /// <summary>
    /// Adds the four faces (st,nd,rd), (nd,rd,th), (rd,th,st) and (th,st,nd) of each tet as ordered
    /// triples, so a face shared by two tets maps to both. A tet is skipped if it is invalid, has
    /// an index outside _opts or has any invalid face.
    /// </summary>
    public KeyedHashset<(int, int, int), (int, int, int, int)> Tri2Tets
    {
      get
      {
        if (Tets == null)
          return null;
        var tri2tet = new KeyedHashset<(int, int, int), (int, int, int, int)>();
        foreach (var tet in Tets)
        {
          if (tet.IsInvalid())
            continue;
          var st = tet.Item1;
          var nd = tet.Item2;
          var rd = tet.Item3;
          var th = tet.Item4;
          if (this._opts.IsValidIndex(st, nd, rd, th))
          {
            var tri1 = Tri.Ordered(st, nd, rd);
            var tri2 = Tri.Ordered(nd, rd, th);
            var tri3 = Tri.Ordered(rd, th, st);
            var tri4 = Tri.Ordered(th, st, nd);
            if (!tri1.IsInvalid() && !tri2.IsInvalid() && !tri3.IsInvalid() && !tri4.IsInvalid())
            {
              tri2tet.Add(tri1, tet);
              tri2tet.Add(tri2, tet);
              tri2tet.Add(tri3, tet);
              tri2tet.Add(tri4, tet);
            }
          }
        }
        return tri2tet;
      }
    }
    #endregion PROPERTIES

    #region STATIC METHODS

    /// <summary>
    /// All outputs start as null and stay null if the mesher is null. Vertices come as consecutive
    /// triples, so the count must be a positive multiple of three, e.g. 12 doubles give 4 points.
    /// Tets come as quadruples; ones with an index outside the points are dropped. Finally unused
    /// vertices are removed, which also produces the vertex map.
    /// </summary>
    public static bool GetMesh(CM2TetMeshCLI tmr, out List<(int, int, int, int)> tets,
        out List<Point3D> opts, out List<int> v2v)
    {
      tets = null;
      opts = null;
      v2v = null;

      if (tmr == null)
        return false;

      // 1. Get vertex data.
      var zyx = new List<double>();
      tmr.Get(CM2TetMeshCLI.MeshDef.MESH_VERTICES, zyx);

      if (zyx.Count == 0 || zyx.Count % 3 != 0)
        return false;

      opts = new List<Point3D>();
      for (var i = 0; i < zyx.Count; i += 3)
        opts.Add(new Point3D(zyx[i], zyx[i + 1], zyx[i + 2]));

      // 2. Get tetrahedra data.
      var tmp_ = new List<uint>();
      tmr.Get(CM2TetMeshCLI.MeshDef.MESH_TETRA, tmp_);

      if (tmp_.Count % 4 != 0)
        return false;

      tets = new List<(int, int, int, int)>();
      for (var i = 0; i < tmp_.Count; i += 4)
      {
        var st = (int)tmp_[i];
        var nd = (int)tmp_[i + 1];
        var rd = (int)tmp_[i + 2];
        var th = (int)tmp_[i + 3];
        if (opts.IsValidIndex(st, nd, rd, th))
          tets.Add((st, nd, rd, th));
      }

      // 3. Remove unused vertices.
      return Filter.FilterOutUnusedVertices(tets, opts, out tets, out opts, out v2v);
    }

    #endregion STATIC METHODS

    /// <summary>
    /// Metrics are stored as six doubles per vertex, in the order xx, xy, yy, xz, yz, zz that
    /// SetMetric writes.
    /// </summary>
    public class MetricUtility
    {
      /// <summary>
      /// Checks that the whole six-value block exists, e.g. vid 2 needs indices 12 to 17.
      /// </summary>
      public static bool BasicAccessCheck(List<double> metrics, int vid)
      {
        if (metrics == null)
          return false;
        var sid = vid * 6;
        return metrics.IsValidIndex(sid, sid + 5);
      }

      public static bool SetMetric(List<double> metrics, int vid, double xx, double xy, double yy, double xz, double yz, double zz)
      {
        if (!BasicAccessCheck(metrics, vid))
          return false;
        var sid = vid * 6;
        metrics[sid] = xx;
        metrics[sid + 1] = xy;
        metrics[sid + 2] = yy;
        metrics[sid + 3] = xz;
        metrics[sid + 4] = yz;
        metrics[sid + 5] = zz;
        return true;
      }

      /// <summary>
      /// Writes only offsets 0, 2 and 5, the diagonal, and leaves the off-diagonal values as they
      /// were.
      /// </summary>
      public static bool SetDiagonal(List<double> metrics, int vid, double xx, double yy, double zz)
      {
        if (!BasicAccessCheck(metrics, vid))
          return false;
        var sid = vid * 6;
        metrics[sid    ] = xx;
        metrics[sid + 2] = yy;
        metrics[sid + 5] = zz;
        return true;
      }

      public static bool SetDiagonal(List<double> metrics, int vid, double d)
      {
        if (!BasicAccessCheck(metrics, vid))
          return false;
        var sid = vid * 6;
        metrics[sid]     = d;
        metrics[sid + 2] = d;
        metrics[sid + 5] = d;
        return true;
      }

      /// <summary>
      /// Needs at least four nodes. With convert on, a length d is stored as 1/d², e.g. 2 gives
      /// 0.25. Off-diagonal entries stay zero.
      /// </summary>
      public static bool UniformMetrics(int n_nodes, double d, out List<double> metrics, bool convert = true)
      {
        metrics = null;
        if (n_nodes < 4)
          return false;
        d = convert ? (1 / d) / d : d;
        metrics = Enumerable.Repeat(0.0, n_nodes * 6).ToList();
        for (int i = 0; i < n_nodes; i++)
          SetDiagonal(metrics, i, d);
        return metrics != null && metrics.Count == n_nodes * 6;
      }

      /// <summary>
      /// Same as UniformMetrics, but with one length per vertex; fewer than four lengths fails.
      /// </summary>
      public static bool IsotropicMetrics(IList<double> ds, out List<double> metrics, bool convert = true)
      {
        metrics = null;
        if (ds == null || ds.Count < 4)
          return false;
        metrics = Enumerable.Repeat(0.0, ds.Count * 6).ToList();
        for (int i = 0; i < ds.Count; i++)
        {
          var d = ds[i];
          d = convert ? (1 / d) / d : d;
          SetDiagonal(metrics, i, d);
        }
        return metrics != null && metrics.Count == ds.Count * 6;
      }

      /// <summary>
      /// Gives each output point the mean length of its incident edges, using unique edges of the
      /// faces of all tets. Lengths are paired with edges by position, so their counts must match.
      /// Points missing from the vertex-to-edge map stay zero, and an empty edge list for any point
      /// fails the call. For example, edges of length 1, 2 and 3 at one vertex give 2.
      /// </summary>
      public static bool AverageLengthPerNode(TetraMesh tm, out double[] avg_ls)
      {
        avg_ls = null;

        if (tm == null)
          return false;
        if (tm.Tets == null || tm.Tets.Count == 0 || tm.OPts == null || tm.OPts.Count == 0)
          return false;

        var pts = tm.OPts.ToArray();

        var tris = new List<(int, int, int)>();
        (int, int, int)[] tmts;
        foreach(var tet in tm.Tets)
          if (Tet.ToTris(tet.Item1, tet.Item2, tet.Item3, tet.Item4, out tmts, pts))
            tris.AddRange(tmts);

        var edges = tris.Select(tmt => new IndexTriangle(tmt.Item1, tmt.Item2, tmt.Item3))
                     .ToArray()
                     .UniqueEdges();

        var medges = edges.VertToEdgeMap();

        if (medges == null)
          return false;

        var les = edges.EdgeLength(pts);
        if (les == null || les.Count != edges.Count)
          return false;

        var edg2l = new Dictionary<(int, int), double>();
        var iedge = 0;
        foreach (var edge in edges)
        {
          edg2l.Add(edge, les[iedge]);
          iedge++;
        }
        avg_ls = Enumerable.Repeat(0.0, pts.Length).ToArray();

        foreach (var item in medges)
        {
          var ipt = item.Key;
          if (!avg_ls.IsValidIndex(ipt))
            continue;

          var icnts = item.Value;
          if (icnts == null || icnts.Count == 0)
            return false;

          var ls = 0.0;
          foreach (var val in icnts)
          {
            if (edg2l.TryGetValue(val, out double l))
              ls += l;
          }
          avg_ls[ipt] = (double)ls / icnts.Count;
        }

        return avg_ls != null && avg_ls.Length == tm.OPts.Count;
      }
    } // metric utility    

    public class X
    {
    }
  }
}
