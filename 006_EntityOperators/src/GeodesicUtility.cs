/*
 * Mesh helpers over index triangles and a shared point list. They rebuild one triangle's boundary
 * contour with extra points inserted along it, split the triangles touching a vertex path into
 * groups on each side, and test whether a vertex pair follows a triangle's winding. On missing
 * input they return null, leave the out values null or return false.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Linq;
using System.Collections.Generic;

namespace EntityOperators
{
	public static class GeodesicUtility
	{
		/// <summary>
		/// Merges the triangle's own boundary parameters with the closest-point parameters of every
		/// point mapped to each non-degenerate edge, sorts them, and returns the contour points
		/// closed by repeating the first. Example with tol 0.001: the sorted parameters 0, 0.0005,
		/// 1, 1.0008, 2 keep 0, 1 and 2.
		/// </summary>
		public static List<Point3D> UpdateContour(IEnumerable<(int, int)> edges, Map.MtoN<(int, int), Point3D> edge_pts, IList<IndexTriangle> mts, IList<Point3D> pts, int mtid, double tol = 0.001)
		{
			if (edges == null || edge_pts == null || mts == null || pts == null || !mts.IsValidIndex(mtid))
			{
				return null;
			}

			IndexTriangle tri = mts[mtid];
			LinearPath lp = tri.ToLinearPath(pts, true);
			List<double> lp_pts = tri.Parameterize(pts);
			if (lp == null || lp_pts == null)
			{
				return null;
			}

			double param = 0.0;
			foreach (var edge in edges.Where(edge => !edge.IsInvalid()))
			{
				// An edge whose two ends are the same vertex adds no points.
				if (edge.Item1 == edge.Item2) { continue; }
				foreach (Point3D pt in edge_pts.Forward[edge])
				{
					lp.ClosestPointTo(pt, out param);
					lp_pts.Add(param);
				}
			}

			// Parameters within tol of the previously kept parameter are dropped.
			List<double> kept = new List<double>();
			foreach (double t in lp_pts.OrderBy(t => t))
			{
				if (kept.Count == 0 || t - kept[kept.Count - 1] > tol) { kept.Add(t); }
			}
			List<Point3D> output = kept.Select(t => lp.PointAt(t)).ToList();
			output.Add(output[0]); // close contour
			return output;
		}

		/// <summary>
		/// Collects every triangle touching a path vertex and splits them with FindDisjoint,
		/// passing the path's edges. forward and reverse stay null when the input is missing or no
		/// group is found.
		/// </summary>
		public static void FacesOnEitherSideOfPath(Mesh mesh, IEnumerable<int> path, out List<int> forward, out List<int> reverse)
		{
			forward = null;
			reverse = null;
			if (mesh == null || path == null)
			{
				return;
			}

			Map.KeyedHashset<int, int> v2t = mesh.VertToMTMap();
			if (v2t == null)
			{
				return;
			}

			HashSet<int> exclude = new HashSet<int>(path);
			var exclude_edges = exclude.ToEdges(true);
			if (exclude_edges == null)
			{
				return;
			}

			HashSet<(int, int)> exclude_edges_set = new HashSet<(int, int)>(exclude_edges);
			HashSet<int> candidates = new HashSet<int>();
			foreach (int v in exclude)
			{
				if (v2t.TryGetValue(v, out HashSet<int> mtids))
				{
					foreach (int mtid in mtids)
					{
						candidates.Add(mtid);
					}
				}
			}

			mesh.Triangles.FindDisjoint(out List<List<int>> disjoint_edge_groups, candidates, exclude_edges_set, 2);
			if (disjoint_edge_groups == null || disjoint_edge_groups.Count == 0) { return; }

			// With one group only forward is set; with two, the first group is forward and the
			// last is reverse.
			switch (disjoint_edge_groups.Count)
			{
				case 1:
					forward = disjoint_edge_groups.First();
					return;
				case 2:
					reverse = disjoint_edge_groups.Last();
					forward = disjoint_edge_groups.First();
					return;
				// For three or more groups, the first group whose triangles contain every path
				// edge becomes reverse, and all other groups are merged into forward.
				default:
					forward = new List<int>();
					foreach (List<int> group in disjoint_edge_groups)
					{
						IEnumerable<IndexTriangle> gis = group.Select(mtid => mesh.Triangles[mtid]);
						HashSet<(int, int)> eg_set = new HashSet<(int, int)>(); // edge group
						foreach (IndexTriangle gi in gis)
						{
							foreach (var t in gi.ToEdges(true))
							{
								if (exclude_edges_set.Contains(t))
								{
									eg_set.Add(t);
								}
							}
						}

						if (exclude_edges_set.Count == eg_set.Count && reverse == null)
						{
							reverse = group;
							continue;
						}
						forward.AddRange(group);
						continue;
					}
					return;
			}
		}

		// returns false for input entity/ids that are null
		// assumes that vertices already exist
		public static bool CheckDirection(Mesh mesh, int index, int v0, int v1)
		{
			bool correct_orientation = false;
			if (mesh != null && index != -1 && v0 != -1 && v1 != -1)
			{
				IndexTriangle orig_tri = mesh.Triangles[index];
				// True when v0 to v1 is one of the directed edges V1→V2, V2→V3 or V3→V1; for the
				// triangle (4,7,9), (7,9) gives true and (9,7) gives false.
				correct_orientation = v0 == orig_tri.V1 && v1 == orig_tri.V2 ||
									  v0 == orig_tri.V2 && v1 == orig_tri.V3 ||
									  v0 == orig_tri.V3 && v1 == orig_tri.V1;
			}
			return correct_orientation;
		}
	}
}
