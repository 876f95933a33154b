/*
 * Performs Boolean set operations (union, intersection, difference, split) on meshes by
 * tetrahedralizing their combined, cleaned surfaces and keeping selected tetrahedra, plus a
 * volume-surface crop and triangle-only "conformal" merge and union. Each public Boolean call
 * hands a selector to processTets. The selector calls volumize, which runs a BVol whose postProc
 * builds one winding-number tester per closed input and queries it at every tet centre. The
 * selector turns those results into tet index sets, and processTets splits each set into connected
 * domains, skins each domain into a Mesh and sums its tet volumes. Conformal never builds
 * tetrahedra; it cleans, skins and regroups triangles directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using EntityOperators;
using IGLUtil;
using static EntityOperators.MeshUtility;

namespace CM2Util
{
	using static Misc;

	public class Boolean
	{
		#region Boolean
		public static List<Mesh> Union(Mesh a, Mesh b, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> a == null || b == null ? null : Union(new[] { a, b }, pset, pcb);
		/// <summary>
		/// Each connected piece of the result becomes one mesh; the per-piece volumes are computed
		/// but dropped here. Returns null when the selector or any piece fails.
		/// </summary>
		public static List<Mesh> Union(IList<Mesh> input, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> processTets(input, union, out var volumes, pset, pcb) ?
			volumes.Where(v => v?.Item1 != null).Select(v => v.Item1).ToList() : null;
		/// <summary>
		/// Same as above, but keeps each piece paired with the summed volume of its tetrahedra.
		/// </summary>
		public static bool Union(IList<Mesh> input, out List<Tuple<Mesh, double>> volumes, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> processTets(input, union, out volumes, pset, pcb);

		/// <summary>
		/// Keeps every tet whose centre lies inside at least one closed input. The result is one
		/// tet list, with indices into opts.
		/// </summary>
		protected static bool union(IEnumerable<Mesh> ims, out List<List<(int v0, int v1, int v2, int v3)>> t_sets,
			out List<Point3D> opts, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
		{
			t_sets = null;
			opts = null;
			// Inputs are keyed by their position 0..n-1, so Id2WN keys are those same positions.
			if (ims == null || !volumize(ims.Select((m, index) => new KeyValuePair<int, Mesh>(index, m)).ToDictionary(kv => kv.Key, kv => kv.Value), out var v, null, pset, pcb)) return false;

			var mp = v?.DInfo?.TetraMesher;
			if (mp?.Tets == null || mp.OPts == null) return false;

			var selected = new HashSet<int>();
			// The ids returned are tet indices, because postProc queried the tet centres in Tets
			// order. Open inputs have no winding-number entry and add nothing. A failing query
			// fails the whole union.
			foreach (var wn in v.Id2WN.Values) if (!wn.QueryPointsOf(IGLUtil.WindingNumberBase.Side.Inside, out var ss))
					return false;
				else ss.ForEach(s => selected.Add(s));

			// t_sets always holds exactly one list here, so success rests on OPts having points.
			var ts = new[] { mp.Tets.ToArray().SubSet(selected) }.ToList();
			if ((t_sets = ts).Any()) return (opts = mp.OPts.ToList()).Any();
			return false;
		}
		#endregion Boolean

		#region Non-Manifold Boolean
		public static List<Mesh> NonManifoldUnion(Mesh a, Mesh b, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> a == null || b == null ? null : NonManifoldUnion(new[] { a, b }, pset, pcb);
		public static List<Mesh> NonManifoldUnion(IEnumerable<Mesh> input, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> processTets(input, nonManifoldUnion, out var volumes, pset, pcb) ?
				volumes.Where(v => v?.Item1 != null).Select(v => v.Item1).ToList() : null;
		public static bool NonManifoldUnion(IEnumerable<Mesh> input, out List<Tuple<Mesh, double>> volumes, VolumeSkin.PartitionSettings pset = null,
			Misc.UpdateProgressCallBack pcb = null)
			=> processTets(input, nonManifoldUnion, out volumes, pset, pcb);

		/// <summary>
		/// Decides per mesher domain instead of per tet: one representative centre per domain is
		/// tested against every input with IsPointInside, and the whole domain is kept or dropped.
		/// </summary>
		protected static bool nonManifoldUnion(IEnumerable<Mesh> ims, out List<List<(int v0, int v1, int v2, int v3)>> t_sets,
			out List<Point3D> opts, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
		{
			t_sets = null;
			opts = null;
			if (ims == null || !volumize(ims.Select((m, index) => new KeyValuePair<int, Mesh>(index, m)).ToDictionary(kv => kv.Key, kv => kv.Value), out var v, null, pset, pcb)) return false;

			bool is_inside(Point3D pt)
			{
				if (pt == null) return false;
				foreach (var m in ims) if (m.IsPointInside(pt)) return true;
				return false;
			}

			var mp = v?.DInfo?.TetraMesher;
			if (mp?.Tets == null || mp.OPts == null) return false;
            var dom2tet = mp.Dom2TetIDs;
			if (dom2tet == null) return false;

			var selected = new HashSet<int>();
			foreach (var kv in dom2tet.Where(kv => kv.Value != null && kv.Value.Count > 0))
			{
				// Cancellation is checked once per domain; a true Abort ends the operation with
				// false.
				if (Abort(pcb)) return false;
				Point3D cen = null;
				// Uses the first tet with a non-null centre. If none has one, cen stays null,
				// is_inside returns false and the domain is dropped.
				foreach (var v1 in kv.Value)
				{
					cen = mp.GetTetCentre(v1);
					if (cen != null) break;
				}
				if (is_inside(cen)) foreach (var tid in kv.Value) selected.Add(tid);
			}
			var ts = new[] { mp.Tets.ToArray().SubSet(selected) }.ToList();
			if ((t_sets = ts).Any()) return (opts = mp.OPts.ToList()).Any();
			return false;
		}
		#endregion Non-Manifold Boolean

		#region Intersect
		public static List<Mesh> Intersect(Mesh a, Mesh b, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> a == null || b == null ? null : Intersect(new[] { a, b }, pset, pcb);
		public static List<Mesh> Intersect(IEnumerable<Mesh> input, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> processTets(input, intersect, out var volumes, pset, pcb) ?
			volumes.Where(om => om?.Item1 != null).Select(om => om.Item1).ToList() : null;
		public static bool Intersect(IEnumerable<Mesh> input, out List<Tuple<Mesh, double>> volumes, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> processTets(input, intersect, out volumes, pset, pcb);
		protected static bool intersect(IEnumerable<Mesh> ims, out List<List<(int v0, int v1, int v2, int v3)>> t_sets, out List<Point3D> opts,
			VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
		{
			t_sets = null;
			opts = null;
			if (ims == null || !volumize(ims.Select((m, index) => new KeyValuePair<int, Mesh>(index, m)).ToDictionary(kv => kv.Key, kv => kv.Value),
				out var v, null, pset, pcb)) return false;

			var mp = v?.DInfo?.TetraMesher;
			if (mp?.Tets == null || mp.OPts == null) return false;

			// Starts from every tet index and narrows by each tester. Example: inside A {1,2,3},
			// inside B {2,3,5} gives {2,3}.
			var selected = Enumerable.Range(0, mp.Tets.Count);
			foreach (var wn in v.Id2WN.Values)
			{
				// The running set is checked before each query, so it fails early once no tet is
				// left. selected is a deferred LINQ chain, evaluated at Any and at SubSet.
				if (!selected.Any() || !wn.QueryPointsOf(IGLUtil.WindingNumberBase.Side.Inside, out var ss)) return false;
				selected = selected.Intersect(ss);
			}

			var ts = new[] { mp.Tets.ToArray().SubSet(selected) }.ToList();
			if ((t_sets = ts).Any()) return (opts = mp.OPts.ToList()).Any();
			return false;
		}
		#endregion Intersect

		#region Difference (Subtract)
		public static List<Mesh> Difference(Mesh main, Mesh subt, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> main == null || subt == null ? null : Difference(main, new[] { subt }, pset, pcb);
		public static List<Mesh> Difference(Mesh main, IList<Mesh> subts, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> Difference(main.GetEnumerable().Concat(subts), out var os, pset, pcb) ?
				os.Where(v => v?.Item1 != null).Select(v => v.Item1).ToList() : null;
		public static bool Difference(IEnumerable<Mesh> input, out List<Tuple<Mesh, double>> volumes, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> processTets(input, difference, out volumes, pset, pcb);
		protected static bool difference(IEnumerable<Mesh> ims, out List<List<(int v0, int v1, int v2, int v3)>> t_sets,
			out List<Point3D> opts, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
		{
			t_sets = null;
			opts = null;
			// Needs at least two meshes: position 0 is the body and every later mesh is
			// subtracted.
			if (ims == null || ims.Count() < 2) return false;
			if (!volumize(ims.Select((m, index) => new KeyValuePair<int, Mesh>(index, m)).ToDictionary(kv => kv.Key, kv => kv.Value),
				out var v, null, pset, pcb)) return false;

			var mp = v?.DInfo?.TetraMesher;
			if (mp?.Tets == null || mp.OPts == null) return false;

			// The body must have a tester, which means it is closed, and must contain at least one
			// tet centre.
			if (!v.Id2WN.TryGetValue(0, out var mwn) || !mwn.QueryPointsOf(IGLUtil.WindingNumberBase.Side.Inside, out var ids) || !ids.Any()) return false;
			var selected = ids.AsEnumerable();
			// Example: body {1,2,3,4}, subtractors {3} and {4,7} leave {1,2}. Open subtractors
			// have no tester and remove nothing.
			foreach (var kv in v.Id2WN.Where(kv => kv.Key != 0))
				if (!kv.Value.QueryPointsOf(IGLUtil.WindingNumberBase.Side.Inside, out ids)) return false;
				else selected = selected.Except(ids);

			var ts = new[] { mp.Tets.ToArray().SubSet(selected) }.ToList();
			if ((t_sets = ts).Any()) return (opts = mp.OPts.ToList()).Any();
			return false;
		}
		#endregion Difference

		#region Split
		public static bool Split(Mesh main, Mesh splitter, out List<Mesh> oms, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
		{
			oms = null;
			if (main == null || splitter == null) return false;
			return Split(main, new[] { splitter }, out oms, pset, pcb);
		}
		/// <summary>
		/// Position 0 is split by every splitter; true only if at least one piece is produced.
		/// </summary>
		public static bool Split(Mesh main, IList<Mesh> splitters, out List<Mesh> oms, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
		{
			oms = null;
			return main != null && splitters != null && processTets(main.GetEnumerable().Concat(splitters), split, out var volumes, pset, pcb) &&
				(oms = volumes.Where(v => v?.Item1 != null).Select(v => v.Item1).ToList()) != null && oms.Any();
		}
		public static bool Split(IEnumerable<Mesh> ims, out List<Tuple<Mesh, double>> volumes, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
			=> processTets(ims, split, out volumes, pset, pcb);
		/// <summary>
		/// Splits the body's tets into groups by the set of inputs that contain them, then by
		/// mesher domain. Each group becomes its own tet list.
		/// </summary>
		protected static bool split(IEnumerable<Mesh> ims, out List<List<(int v0, int v1, int v2, int v3)>> t_sets,
			out List<Point3D> opts, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
		{
			t_sets = null;
			opts = null;
			if (ims == null || ims.Count() < 2) return false;
			if (!volumize(ims.Select((m, index) => new KeyValuePair<int, Mesh>(index, m)).ToDictionary(kv => kv.Key, kv => kv.Value), out var v,
				null, pset, pcb)) return false;

			var mp = v?.DInfo?.TetraMesher;
			if (mp?.Tets == null || mp.OPts == null) return false;
			if (!v.Id2WN.TryGetValue(0, out var mwn) || !mwn.QueryPointsOf(IGLUtil.WindingNumberBase.Side.Inside, out var ids) || !ids.Any()) return false;

			// Shared holder read and filled by extractSubsets below.
			var tet_abc = new { tets = mp.Tets.ToArray(), all_sets = new List<List<(int v0, int v1, int v2, int v3)>>(), tetid2d = mp.TetID2Dom };
			var d2tids = new KeyedHashset<int, int>();
			// Key 0 is included, so every body tet is recorded with at least the body's own id.
			foreach (var kv in v.Id2WN)
			{
				if (!kv.Value.QueryPointsOf(IGLUtil.WindingNumberBase.Side.Inside, out var tids)) return false;
				var inter = ids.Intersect(tids);
				if (inter.Any()) foreach (var tid in inter) d2tids.Add(tid, kv.Key);
			}
			// Regroups tets using their set of containing input ids as the key. Example: body 0
			// and splitter 1 give groups {0} (outside the splitter) and {0,1} (inside it).
			var mains_splitters = new MKHashSet<int, int>();
			foreach (var kv in d2tids) mains_splitters.Add(kv.Value, kv.Key);
			// Any group with no valid tet fails the whole split.
			foreach (var kvMs in mains_splitters)
				if (!extractSubsets(kvMs.Value)) return false;

			// Subdivides one group by TetID2Dom domain, skipping out-of-range tet ids. It appends
			// one tet list per domain to all_sets.
			bool extractSubsets(IEnumerable<int> tetids)
			{
				if (tetids == null || !tetids.Any()) return false;
				var mm = new KeyedList<int, int>();
				foreach (var tid in tetids.Where(tetid => tet_abc.tetid2d.IsValidIndex(tetid))) mm.Add(tet_abc.tetid2d[tid], tid);
				foreach (var kv in mm) tet_abc.all_sets.Add(tet_abc.tets.SubSet(kv.Value));
				return mm.Any();
			}

			// At least two lists are required, so a splitter that does not cut the body gives
			// false.
			if ((t_sets = tet_abc.all_sets).Count > 1) return (opts = mp.OPts.ToList()).Any();
			return false;
		}
		#endregion Split

		#region Volume-Surface Intersection
		/// <summary>
		/// Keeps the part of the surface that the closed volume crops, returned as one mesh with
		/// compacted vertices; errmsg explains any false result.
		/// </summary>
		public static bool VolumeSurfaceIntersection(Mesh volume, Mesh surface, out Mesh intersection, out string errmsg,
			VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
		{
			intersection = null;
			errmsg = "";
			if (surface == null || !MeshUtility.IsClosed(volume?.Triangles))
			{
				errmsg = "Please make sure the inputs are valid and the supplied volume is a closed surface";
				return false;
			}
			// The order volume then surface matters: the shell below lists colour 0 with the
			// volume, and the result is read from Colr2Idx key 1.
			Misc.Concat(new[] { volume, surface }, out var mts, out var pts, out var idx2colr, 0, 0);
			if (idx2colr == null || !Repair.BasicCleanUp(mts, out mts, pts, out pts, idx2colr, out idx2colr, null, false, true, false))
			{
				errmsg = "Error pre-processing the input geometries";
				return false;
			}
			var shell = new Shell { Mesh = volume, Colrs = new HashSet<int>(1) { 0 } };
			var ps = pset ?? new VolumeSkin.PartitionSettings(VolumeSkin.PartitionSettings.Quality.Default, null, null, null, false);
			// The bounding-box centre of the cleaned points is passed as the offset, as volumize
			// does.
			var vskin = new VolumeSkin(mts, pts, idx2colr, ps, shell, Misc.GetBoundingBoxCentre(pts), pcb);
			if (Abort(pcb, 25, "Surface cropping") || !vskin.Run(ps.Msg) || vskin.Colr2Idx == null || !vskin.Colr2Idx.TryGetValue(1, out var mtids))
			{
				errmsg = "Error cropping the surface";
				return false;
			}
			// Indices outside OMTs are skipped rather than failing.
			var omts = mtids.Where(mtid => vskin.OMTs.IsValidReadOnlyCollectionIndex(mtid)).Select(mtid => vskin.OMTs[mtid]).ToList();
			if (!Filter.FilterOutUnusedVertices(omts, vskin.OPts.ToArray(), out omts, out var opts, out _))
			{
				errmsg = "Error filtering out the unused vertices";
				return false;
			}
			// A constructor never returns null, so this returns true once reached.
			return (intersection = new Mesh(opts, omts)) != null;
		}
		#endregion Volume-Surface Intersection

		#region Utilities
		/// <summary>
		/// Contract for selectors: on true, t_sets holds tet lists whose vertex indices point into
		/// opts.
		/// </summary>
		protected delegate bool setOperation(IEnumerable<Mesh> ims, out List<List<(int v0, int v1, int v2, int v3)>> t_sets,
			out List<Point3D> opts, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null);

		/// <summary>
		/// Cleans the concatenated meshes and runs a BVol over them. Id2Mesh is set before Run
		/// because postProc reads it. Boolean operations pass no shell.
		/// </summary>
		protected static bool volumize(Dictionary<int, Mesh> id2m, out BVol v, Shell shell = null, VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
		{
			v = null;
			Misc.Concat(id2m?.Values, out var mts, out var pts, out var idx2colr, 0, 0);
			if (idx2colr == null || !Repair.BasicCleanUp(mts, out mts, pts, out pts, idx2colr, out idx2colr, null, false, true, false)) return false;
			var ps = pset ?? new VolumeSkin.PartitionSettings(VolumeSkin.PartitionSettings.Quality.Default, null, null, null, false);
			v = new BVol(mts, pts, idx2colr, ps, shell, Misc.GetBoundingBoxCentre(pts), pcb) { Id2Mesh = id2m };
			return !Abort(pcb, 25, "Creating volumes") && v.Run(ps.Msg);
		}

		/// <summary>
		/// Turns a selector's tet lists into meshes. Any failing domain, or any NaN tet volume,
		/// fails the whole call and discards pieces already built.
		/// </summary>
		protected static bool processTets(IEnumerable<Mesh> ims, setOperation op, out List<Tuple<Mesh, double>> oms,
			VolumeSkin.PartitionSettings pset = null, Misc.UpdateProgressCallBack pcb = null)
		{
			oms = null;
			if (op == null || !op(ims, out var t_sets, out var pts, pset, pcb)) return false;

			oms = new List<Tuple<Mesh, double>>();
			List<List<(int v0, int v1, int v2, int v3)>> domains = null;
			foreach (var ts in t_sets)
			{
				// domains is reused across iterations through ref.
				if (!Tet.FindDisjoint(ts, ref domains)) return false;
				foreach (var dom in domains)
				{
					if (!ProcessDomains(dom, out var mts, pts, out var dpts, out _)) return false;
					// Volumes use pts, because the tet indices refer to the selector's full point
					// list and not to the compacted dpts.
					var vols = dom.Select(t => Tet.GetVolume(t, pts));
					if (vols.Any(vol => double.IsNaN(vol))) return false;
					oms.Add(new Tuple<Mesh, double>(new Mesh(dpts, mts), vols.Sum()));
				}
			}
			return oms.Any();
		}

		/// <summary>
		/// Builds an outward skin mesh for one connected tet set. Fewer than four skin triangles is
		/// rejected, since a single tetrahedron's four faces is the smallest closed triangle
		/// surface. tpt is the point reported by FixNormals.
		/// </summary>
		public static bool ProcessDomains(List<(int v0, int v1, int v2, int v3)> ts, out List<IndexTriangle> omts, List<Point3D> ipts,
			out List<Point3D> opts, out Point3D tpt)
		{
			omts = null;
			opts = null;
			tpt = null;
			var mts = Tri.FindSkin(ts, out KeyedHashset<(int, int, int), int> skin2tet, true);
			if (mts == null || mts.Count < 4 || skin2tet == null || skin2tet.Count == 0) return false;
			Volume.FixNormals(mts, out mts, ipts, skin2tet, out tpt, true);
			if (mts == null) return false;
			// The filter's return value is ignored; the emptiness checks below decide success.
			Filter.FilterOutUnusedVertices(mts, ipts, out omts, out opts, out _);
			return opts != null && opts.Count > 0 && omts != null && omts.Count > 0;
		}

		/// <summary>
		/// Volume whose post-processing adds one winding-number tester per closed input mesh.
		/// </summary>
		protected class BVol : Volume
		{
			public BVol(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr,
				VolumeSkin.PartitionSettings pset, Shell shell, Point3D offset = null, Misc.UpdateProgressCallBack pcb = null)
				: base(mts, pts, idx2colr, pset, shell, offset, pcb)
			{

			}

			public Dictionary<int, Mesh> Id2Mesh { get; set; }
			/// <summary>
			/// Keyed like Id2Mesh, but only closed inputs whose tester ran get an entry.
			/// </summary>
			public Dictionary<int, IGLUtil.WindingNumberBase> Id2WN { get; private set; }

			protected override bool postProc()
			{
				if (DInfo?.TetraMesher?.Tets == null || Id2Mesh == null) return false;
				// Query point i is the centre of tet i, which lets callers read query ids as tet
				// indices.
				var qpts = DInfo.TetraMesher.Tets.Select(tet => DInfo.TetraMesher.GetTetCentre(tet)).ToArray();
				if (qpts.Any(pt => pt == null) || !qpts.CreateQueryData(out var qd)) return false;
				Id2WN = new Dictionary<int, IGLUtil.WindingNumberBase>();

				int pct = 0;
				foreach (var kv in Id2Mesh)
				{
					// Progress is the share of meshes already handled: with 3 meshes it reports 0,
					// 33 and 66.
					if (Abort(_pcb, (int)((100.0 * pct++) / Id2Mesh.Count), "Post Processing...")) return false;
					// Meshes that are open, fail conversion or fail to run are skipped silently;
					// postProc fails only if no tester remains.
					if (MeshUtility.IsClosed(kv.Value?.Triangles) && kv.Value.Convert<IsInsideVolumeCheck>(out IsInsideVolumeCheck wn) && wn.Run(qd))
						Id2WN.Add(kv.Key, wn);
				}
				return Id2WN.Any();
			}
		}

		/// <summary>
		/// Winding-number tester whose accepted range is widened by calibration against its own
		/// surface.
		/// </summary>
		public class IsInsideVolumeCheck : IGLUtil.FastWindingNumber
		{
			public double CalibratedMin { get; protected set; } = DefaultValidMin;
			public double CalibratedMax { get; protected set; } = DefaultValidMax;

			public const double DefaultValidMin = -0.1;
			public const double DefaultValidMax = +1.1;
			protected const double windingNumberEps = 0.1;

			public override bool Sidedness(out List<IGLUtil.WindingNumberBase.Side> sides)
			{
				if (!base.Sidedness(out sides)) return false;
				// Any winding number outside the calibrated range is marked both Outside and
				// Inside.
				for (int i = 0; i < WindingNumbers.Count; i++) if (!validRange(WindingNumbers[i])) sides[i] = IGLUtil.WindingNumberBase.Side.Outside | IGLUtil.WindingNumberBase.Side.Inside;
				return true;
			}

			protected bool validRange(double w)
				=> w >= CalibratedMin && w <= CalibratedMax;

			protected override bool initialize()
				=> base.initialize() && calibrateRange();

			/// <summary>
			/// Samples points just off each triangle on both sides, along the normal scaled by
			/// offset, and widens the range to cover the winding numbers seen there.
			/// </summary>
			protected bool calibrateRange(double offset = 1e-3)
			{
				if (IMTs == null || !IMTs.Any() || IPts == null || !IPts.Any() || double.IsNaN(offset)) return false;
				// Reset first, so earlier calibration cannot leak into this one.
				restoreDefaultMinMax();
				var qpts = new List<Point3D>(IMTs.Count);
				for (int i = 0; i < IMTs.Count; i++)
				{
					var mt = IMTs[i];
					var cen = Tri.GetCentre(mt, IPts);
					if (cen == null) continue;
					var nr = Tri.GetNormal(mt, IPts);
					if (nr == null) continue;
					nr *= offset;
					qpts.Add(cen + nr); qpts.Add(cen - nr);
				}
				// Runs against these sample points only; queries made later replace these winding
				// numbers.
				if (!Run(qpts.ToArray())) return false;
				setValidMin(WindingNumbers.Min());
				setValidMax(WindingNumbers.Max());
				return true;
			}
			protected void restoreDefaultMinMax()
			{
				CalibratedMin = DefaultValidMin;
				CalibratedMax = DefaultValidMax;
			}
			/// <summary>
			/// Both setters only widen, so the range never becomes narrower than [-0.1, 1.1].
			/// Example: seen min -0.3, max 1.05 gives [-0.3, 1.1].
			/// </summary>
			protected void setValidMin(double v)
				=> CalibratedMin = CalibratedMin < v ? CalibratedMin : v;
			protected void setValidMax(double v)
				=> CalibratedMax = v < CalibratedMax ? CalibratedMax : v;
		}

		public static class IsInsideVolumeCheckExtension
		{
			/// <summary>
			/// Reports whether reversing every triangle fits a closed surface better, by comparing
			/// ApproximateError for the mesh and for a copy with reversed vertex order.
			/// </summary>
			public static bool FlipOutward(Mesh m, out bool flip)
			{
				flip = false;
				if (m?.Triangles == null || m.Vertices == null) return false;
				double er, ef;
				if (double.IsNaN(er = ApproximateError(m))) return false;
				if (double.IsNaN(ef = ApproximateError(new Mesh(m.Vertices, m.Triangles.Select(mt => new IndexTriangle(mt.V3, mt.V2, mt.V1)).ToArray())))) return false;
				flip = er > ef;
				return true;
			}

			/// <summary>
			/// Squared distance of the calibrated range from [0, 1]. A correctly oriented closed
			/// surface has winding numbers near 0 and 1, so the clamped range [-0.1, 1.1] gives
			/// 0.02. A reversed one reaches about -1, giving about 0.01 + 1 = 1.01. NaN means
			/// conversion failed.
			/// </summary>
			public static double ApproximateError(Mesh m) =>
				m.Convert<IsInsideVolumeCheck>(out IsInsideVolumeCheck wn) && wn != null ?
				Math.Pow(Math.Abs(wn.CalibratedMax - 1.0), 2.0) + Math.Pow(Math.Abs(wn.CalibratedMin), 2.0) : double.NaN;

			/// <summary>
			/// Runs the tester on prepared query data and returns the ids of points classed Inside.
			/// </summary>
			public static bool PointsInside(IsInsideVolumeCheck wn, IGL_Interop.QueryDataInterop qd, out List<int> ptids)
			{
				ptids = null;
				return wn !=null && qd != null && wn.Run(qd) && wn.QueryPointsOf(IGLUtil.WindingNumberBase.Side.Inside, out ptids);
			}
		}
		#endregion Utilities

		#region Mesh
		public static class MeshExtension
		{
			/// <summary>
			/// Runs FixNormal, then flips every triangle if the reversed orientation scores a lower
			/// error. If the check fails, no flip is made.
			/// </summary>
			public static void fix_normals(Mesh mesh)
			{
				if (mesh == null) return;
				mesh.FixNormal();
				if (!IsInsideVolumeCheckExtension.FlipOutward(mesh, out var flip)) flip = false;
				if (flip) foreach (var mt in mesh.Triangles) mt.FlipNormal();
			}
		}
		#endregion Mesh

		public static class Conformal
		{
			#region Merge
			/// <summary>
			/// Concatenates the meshes and hands the triangle data to the overload below; null on
			/// cancel or null input.
			/// </summary>
			public static List<Mesh> Merge(IEnumerable<Mesh> ms, bool ungroup_disjoint = true, Misc.UpdateProgressCallBack pcb = null)
			{
				if (ms == null) return null;
				if (Abort(pcb, 0, "Merging selected pieces..."))
					return null;
				Misc.Concat(ms, out var mts, out var pts);
				return Merge(mts, pts, ungroup_disjoint, pcb);
			}
			public static List<Mesh> Merge(IList<IndexTriangle> mts, IList<Point3D> pts, bool ungroup_disjoint = true, Misc.UpdateProgressCallBack pcb = null)
			{
				if ((Abort(pcb, 5, "Merging selected pieces...")) ||
					!pts.CleanMesh(mts, out var pts_out, out var mts_out, true) || Abort(pcb, 80))
					return null;
				// Without ungrouping, the whole cleaned soup is returned as one mesh.
				if (!ungroup_disjoint) return new List<Mesh> { new Mesh(pts_out, mts_out) };
				if (!Tri.FindDisjoint(mts_out, out var mps)) return null;
				var ms = new List<Mesh>();
				foreach (var mp in mps)
				{
					if (Abort(pcb, 95)) return null;
					// Pieces that fail cleanup are dropped silently instead of failing the merge.
					if (Repair.BasicCleanUp(mp, out var mts_clean, pts_out, out var pts_clean, null, out var _, null, false, true, true))
						ms.Add(new Mesh(pts_clean, mts_clean));
				}
				return ms;
			}
			#endregion Merge

			#region Union
			/// <summary>
			/// Every input must be closed, or the whole call returns null. Inputs are grouped by
			/// Boundary.FindDisjoint, and each group is unioned on its own.
			/// </summary>
			public static List<Mesh> Union(IEnumerable<Mesh> ms, bool ungroup_disjoint = true, Misc.UpdateProgressCallBack pcb = null)
			{
				if (Abort(pcb, 0, "Unioning selected pieces...") || ms == null) return null;
				// Progress rises from 5 toward 10 while each input is checked: with 4 meshes it
				// reports 5, 6, 7 and 8.
				int ci = 0, cm = ms.Count(); foreach (var m in ms) if (!Abort(pcb, 5 + (int)((5 * ci++) / (double)cm)) && MeshUtility.IsClosed(m?.Triangles)) continue; else return null;
				// A single input is returned as a clone, without any processing.
				if (ci == 1) return new[] { ms.First().Clone() as Mesh }.ToList();
				if (!Boundary.FindDisjoint(ms, out var id2m, out List<List<int>> pairs, true) || Abort(pcb, 20)) return null;

				var merges = new List<Mesh>();
				for (int i = 0; i < pairs.Count; i++)
				{
					if (Abort(pcb, 20 + (int)((80 * i) / (double)pairs.Count))) return null;
					Misc.Concat(pairs[i]?.Select(d => id2m[d]).Where(m => m != null), out var mts, out var pts);
					var sm = Union(mts, pts, ungroup_disjoint, pcb);
					if (sm != null && sm.Any()) merges.AddRange(sm);
				}
				return Abort(pcb, 100) ? null : merges;
			}
			/// <summary>
			/// Cleans the soup, keeps only skin triangles, then optionally splits the skin into
			/// connected pieces.
			/// </summary>
			public static List<Mesh> Union(IList<IndexTriangle> mts, IList<Point3D> pts, bool ungroup_disjoint = true, Misc.UpdateProgressCallBack pcb = null)
			{
				if (Abort(pcb, 5, "Unioning selected pieces...") || !pts.CleanMesh(mts, out var pts_out, out var mts_out, false) || Abort(pcb, 20)) return null;
				if (Abort(pcb, 80) || !Tri.FindSkin(mts_out, out List<IndexTriangle> mts_skin) || pts_out == null || pts_out.Count == 0) return null;
				if (!ungroup_disjoint) return new[] { new Mesh(pts_out, mts_skin) }.ToList();

				if (!Tri.FindDisjoint(mts_skin, out var skin_out, null, null, 2)) return null;
				var ms = new List<Mesh>();
				foreach (var mp in skin_out)
				{
					if (Abort(pcb, 95)) return null;
					if (Repair.BasicCleanUp(mp, out var mts_clean, pts_out, out var pts_clean, null, out var _, null, false, true, true))
					{
						// One piece that is not closed after cleanup fails the whole union.
						if (!MeshUtility.IsClosed(mts_clean)) return null;
						ms.Add(new Mesh(pts_clean, mts_clean));
					}
				}
				return ms;
			}

			/// <summary>
			/// Same grouping as the mesh overload, but keeps colours and volumes. Groups whose
			/// FastUnion fails are left out, and the call fails only if none succeeds.
			/// </summary>
			public static bool Union(IList<ColouredMesh> cms_in, out List<ColouredMesh> cms_out, Misc.UpdateProgressCallBack pcb = null)
			{
				cms_out = null;
				if (Abort(pcb, 0, "Unioning selected pieces...") || cms_in == null || !cms_in.Any()) return false;
				// A single input is recreated through ColouredMesh.Create; success needs exactly
				// one result.
				if (cms_in.Count == 1)
					return (cms_out = cms_in.WhereInstanced().Select(cm => ColouredMesh.Create(cm.Triangles, cm.Vertices, cm.Idx2Colr, cm.Volume)).Where(cm => cm != null).ToList()) != null && cms_out.Count == 1;
				if (!Boundary.FindDisjoint(cms_in, out var id2m, out List<List<int>> pairs, true) || Abort(pcb, 20)) return false;

				cms_out = new List<ColouredMesh>();
				for (int i = 0; i < pairs.Count; i++)
				{
					if (Abort(pcb, 20 + (int)((80 * i) / (double)pairs.Count))) return false;
					if (FastUnion(cms_in.SubSet(pairs[i]), out var cm)) cms_out.Add(cm);
				}
				return !Abort(pcb, 100) && cms_out.Count > 0;
			}
			/// <summary>
			/// Concatenates the coloured meshes, cleans them, and keeps only the skin triangles
			/// with their colour entries. The skin must be closed.
			/// </summary>
			public static bool FastUnion(IEnumerable<ColouredMesh> cms_in, out ColouredMesh cm_out, Misc.UpdateProgressCallBack pcb = null)
			{
				cm_out = null;
				cms_in.Concat(out var mts, out var pts, out var idx2colr);

				if ((Abort(pcb, 5, "Unioning selected pieces...")) || !Repair.BasicCleanUp(mts, out var mts_tmp, pts, out var pts_tmp, idx2colr, out var idx2colr_tmp, null, false, false, false) || Abort(pcb, 20) || !Tri.FindSkin(mts_tmp, out HashSet<int> skins) || pts_tmp == null || pts_tmp.Count == 0 || Abort(pcb, 80))
					return false;
				var mts_clean = mts_tmp.SubSet(skins);
				if (!mts_clean.IsClosed()) return false;
				// The volume is the sum of the inputs' non-NaN volumes, and stays NaN only when
				// every input's volume is NaN.
				var vol = double.NaN;
				var cmsv = cms_in.Where(cm => !double.IsNaN(cm.Volume));
				if (cmsv.Any()) vol = cmsv.Sum(cm => cm.Volume);
				return !Abort(pcb, 100) && (cm_out = ColouredMesh.Create(mts_clean, pts_tmp, Misc.SubSet(idx2colr_tmp, skins, true), vol)) != null;
			}
			#endregion Union
		}

		public class X { }
	}
}
