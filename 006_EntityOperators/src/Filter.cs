/*
 * Geometric predicates and mesh clean-up helpers: tests for coincident edges and planes,
 * compaction of vertex lists so only points used by triangles or tetrahedra remain, and
 * per-coordinate rounding of points. Both FilterOutUnusedVertices overloads follow one scheme:
 * mark referenced indices in an old-to-new map, renumber the survivors in ascending order while
 * dropping null points, then rewrite each element through the map.
 */
using devDept.Geometry;
using System;
using System.Linq;
using System.Collections.Generic;

namespace EntityOperators
{
	public static class Filter
	{
		/// <summary>
		/// Returns true when the distances from a0 and a1 to their projections onto segment b0-b1
		/// sum to less than a very small bound; an edge shorter than 1e-6 never overlaps.
		/// </summary>
		public static bool EdgesOverlap(Point3D a0, Point3D a1, Point3D b0, Point3D b1)
		{
			if (a0.AreTheSame(a1, 1e-6) || b0.AreTheSame(b1, 1e-6)) { return false; }
			var l = new Segment3D(b0, b1);
			var c0 = new Vector3D(a0.ProjectTo(l), a0);
			var c1 = new Vector3D(a1.ProjectTo(l), a1);
			return c0.Length + c1.Length < 2.220446049250313e-13;
		}

		public static bool PlanesOverlap(Plane plane_a, Plane plane_b, double tol = 1e-4)
		{
			// A missing plane or normal counts as no overlap.
			if (plane_a?.AxisZ == null || plane_b?.AxisZ == null) { return false; }
			// Coplanar test: the normals are parallel within tol and plane_b's origin lies within
			// tol of plane_a.
			return Vector3D.AreParallel(plane_a.AxisZ, plane_b.AxisZ, tol) && Math.Abs(plane_a.DistanceTo(plane_b.Origin)) < tol;
		}

		/// <summary>
		/// Example: five points and one triangle (0,2,4) give v2v [0,-1,1,-1,2], three output
		/// points and the triangle (0,1,2). Returns true only if at least one triangle and three
		/// points survive.
		/// </summary>
		public static bool FilterOutUnusedVertices(this IList<IndexTriangle> imts, IList<Point3D> ipts, out List<IndexTriangle> omts, out List<Point3D> opts, out int[] v2v)
		{
			omts = null;
			opts = null;
			v2v = null;
			if (imts == null || ipts == null)
			{
				return false;
			}

			// -1 marks an input point that no kept triangle uses; after the renumbering pass,
			// every other entry holds that point's new index.
			v2v = Enumerable.Repeat(-1, ipts.Count).ToArray();
			foreach (IndexTriangle mt in imts.Where(mt => mt != null && ipts.IsValidIndex(mt.V1, mt.V2, mt.V3)))
			{
				v2v[mt.V1] = mt.V1;
				v2v[mt.V2] = mt.V2;
				v2v[mt.V3] = mt.V3;
			}

			opts = new List<Point3D>();
			int index = 0;
			// Walks v2v in ascending order, so kept points keep their relative order; each write
			// goes to the element that was just read.
			foreach (int v in v2v.Where(v => v != -1))
			{
				Point3D pt = ipts[v];
				if (pt == null) { v2v[v] = -1; continue; }
				v2v[v] = index++;
				opts.Add(pt);
			}

			omts = new List<IndexTriangle>();
			foreach (IndexTriangle mt in imts)
			{
				if (mt == null || !ipts.IsValidIndex(mt.V1, mt.V2, mt.V3)) { continue; }
				int new_v1 = v2v[mt.V1];
				int new_v2 = v2v[mt.V2];
				int new_v3 = v2v[mt.V3];
				// Triangles that touch a null point are dropped.
				if (new_v1 == -1 || new_v2 == -1 || new_v3 == -1) { continue; }
				omts.Add(new IndexTriangle(new_v1, new_v2, new_v3));
			}
			return omts != null && omts.Count > 0 && opts != null && opts.Count >= 3 && v2v != null && v2v.Length == ipts.Count;
		}

		/// <summary>
		/// Tetrahedral counterpart using the same mapping scheme, but it needs at least four
		/// surviving points and stores v2v as a list.
		/// </summary>
		public static bool FilterOutUnusedVertices(IList<(int, int, int, int)> itets, IList<Point3D> ipts, out List<(int, int, int, int)> otets, out List<Point3D> opts, out List<int> v2v)
		{
			otets = null;
			opts = null;
			v2v = null;
			if (itets == null || ipts == null)
			{
				return false;
			}

			v2v = ipts.Select(v => -1).ToList();
			foreach ((int a, int b, int c, int d) in itets.Where(tet => !tet.IsInvalid() && ipts.IsValidIndex(tet.Item1, tet.Item2, tet.Item3, tet.Item4)))
			{
				v2v[a] = a;
				v2v[b] = b;
				v2v[c] = c;
				v2v[d] = d;
			}

			opts = new List<Point3D>();
			// Snapshot of the used indices, taken before v2v is rewritten below.
			int[] ids = v2v.Where(v => v != -1).ToArray();
			for (int i = 0; i < ids.Length; i++)
			{
				int old_id = ids[i];
				Point3D pt = ipts[old_id];
				if (pt == null) { v2v[old_id] = -1; continue; }
				// Uses the count of kept points, so a null point that is skipped leaves no gap in the
				// numbering.
				v2v[old_id] = opts.Count;
				opts.Add(pt);
			}

			otets = new List<(int, int, int, int)>();
			foreach ((int a, int b, int c, int d) in itets.Where(tet => !tet.IsInvalid() && ipts.IsValidIndex(tet.Item1, tet.Item2, tet.Item3, tet.Item4)))
			{
				int new_v1 = v2v[a];
				int new_v2 = v2v[b];
				int new_v3 = v2v[c];
				int new_v4 = v2v[d];
				if (new_v1 == -1 || new_v2 == -1 || new_v3 == -1 || new_v4 == -1) { continue; }
				otets.Add((new_v1, new_v2, new_v3, new_v4));
			}
			return otets != null && otets.Count > 0 && opts != null && opts.Count >= 4 && v2v != null && v2v.Count == ipts.Count;
		}

		/// <summary>
		/// Null in gives null out; Math.Round uses its default round-half-to-even here, so 0.125
		/// rounded to two decimals gives 0.12.
		/// </summary>
		public static Point3D RoundedOffPoint3D(this Point3D input, int decimals)
		{
			Point3D output = null;
			if (input != null)
			{
				output = new Point3D(Math.Round(input.X, decimals), Math.Round(input.Y, decimals), Math.Round(input.Z, decimals));
			}
			return output;
		}
	}
}
