using devDept.Geometry;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	/// <summary>
	/// Extension functions converting triangles and tetrahedra into node index lists for mesh elements
	/// </summary>
	public static class CM2IGLMesherExtension
	{

		/// <summary>
		/// Convert input non-empty triangle into a list of triangle vertices with the 2nd and 3rd vertices swapped,
		/// followed by the mid-side vertices when requested.
		/// </summary>
		/// <param name="tri"></param>
		/// <param name="num_face_nodes"></param>
		/// <param name="nidxs"></param>
		/// <param name="edge2mid"></param>
		/// <returns></returns>
		public static bool TriToIntArray(this (int, int, int) tri, int num_face_nodes, bool has_mid_side_nodes, Dictionary<(int, int), int> edge2mid, out List<int> nidxs)
		{
			// Stays null when the triangle is rejected, so a caller checking only the out list
			// sees no nodes.
			nidxs = null;
			if (MeshUtility.IsInvalid(tri))
			{
				return false;
			}
			int a = tri.Item1;
			// The second and third vertices are swapped here, so the corner order and every
			// mid-side edge below follow a, c, b of the input.
			int b = tri.Item3;
			int c = tri.Item2;
			// The capacity is only a hint; the list always holds three corners and, with mid-side
			// nodes, six entries.
			nidxs = new List<int>(num_face_nodes) { a, b, c };
			if (has_mid_side_nodes)
			{
				// Mid-side nodes were requested but there is no edge map to look them up in, so
				// the triangle is rejected.
				if (edge2mid == null)
				{
					return false;
				}
				var ab_edge = MeshUtility.Edge.Ordered(a, b, true);
				var bc_edge = MeshUtility.Edge.Ordered(b, c, true);
				var ca_edge = MeshUtility.Edge.Ordered(c, a, true);

				// Every edge must already have a mid-side node; one missing edge rejects the whole
				// triangle rather than giving a partial quadratic element.
				if (MeshUtility.IsInvalid(ab_edge) || !edge2mid.TryGetValue(ab_edge, out int ab) ||
					MeshUtility.IsInvalid(bc_edge) || !edge2mid.TryGetValue(bc_edge, out int bc) ||
					MeshUtility.IsInvalid(ca_edge) || !edge2mid.TryGetValue(ca_edge, out int ca))
				{
					return false;
				}

				// Mid-side nodes follow the corner order: ab, then bc, then ca.
				nidxs.Add(ab);
				nidxs.Add(bc);
				nidxs.Add(ca);
			}
			return nidxs != null;
		}

		/// <summary>
		/// Convert input tetrahedron to <paramref name="es"/>, which can be directly used to construct a Mesh3D
		/// </summary>
		/// <param name="ts"></param>
		/// <param name="pts"></param>
		/// <param name="es"></param>
		/// <param name="t2eid"></param>
		public static void ConvertTH4(this IEnumerable<(int, int, int, int)> ts, IList<Point3D> pts, out List<List<int>> es, out Dictionary<(int, int, int, int), int> t2eid)
		{
			es = null;
			t2eid = null;
			if (ts == null || pts == null)
			{
				return;
			}
			// The value is the element id, which equals the insertion order, so a repeated
			// tetrahedron keeps its first id.
			t2eid = new Dictionary<(int, int, int, int), int>();
			foreach (var t in ts)
			{
				if (!pts.IsValidIndex(t.Item1, t.Item2, t.Item3, t.Item4))
				{
					continue;
				}
				Point3D t1 = pts[t.Item1];
				Point3D t2 = pts[t.Item2];
				Point3D t3 = pts[t.Item3];
				Point3D t4 = pts[t.Item4];
				if (t1 == null || t2 == null || t3 == null || t4 == null)
				{
					continue;
				}
				if (!t2eid.ContainsKey(t))
				{
					t2eid.Add(t, t2eid.Count);
				}
			}
			// The same second and third vertex swap as for triangles. The output follows
			// dictionary order, which matches the ids only while nothing is removed from the
			// dictionary.
			es = t2eid.Select(kv => new List<int> { kv.Key.Item1, kv.Key.Item3, kv.Key.Item2, kv.Key.Item4 }).ToList();
		}

		/// <summary>
		/// Convert input tetrahedron to <paramref name="es"/>, which can be directly used to construct a Mesh3D
		/// </summary>
		/// <param name="ts"></param>
		/// <param name="pts"></param>
		/// <param name="es"></param>
		/// <param name="t2eid"></param>
		public static void ConvertTH10(this IEnumerable<(int, int, int, int)> ts, IList<Point3D> pts, out List<List<int>> es, out Dictionary<(int, int, int, int), int> t2eid, out Dictionary<(int, int), int> vv2vid)
		{
			es = null;
			t2eid = null;
			vv2vid = null;
			if (ts == null || pts == null)
			{
				return;
			}
			es = new List<List<int>>();
			t2eid = new Dictionary<(int, int, int, int), int>();
			vv2vid = new Dictionary<(int, int), int>();
			foreach (var t in ts)
			{
				// A repeated tetrahedron is skipped before any mid-side points are added, so pts
				// never gets points it does not need.
				if (!pts.IsValidIndex(t.Item1, t.Item2, t.Item3, t.Item4) || t2eid.ContainsKey(t))
				{
					continue;
				}
				int v1 = t.Item1;
				int v2 = t.Item3;
				int v3 = t.Item2;
				int v4 = t.Item4;
				Point3D t1 = pts[v1];
				Point3D t2 = pts[v2];
				Point3D t3 = pts[v3];
				Point3D t4 = pts[v4];
				if (t1 == null || t2 == null || t3 == null || t4 == null)
				{
					continue;
				}
				(int, int) v12 = MeshUtility.Edge.Ordered(v1, v2, true);
				(int, int) v23 = MeshUtility.Edge.Ordered(v2, v3, true);
				(int, int) v31 = MeshUtility.Edge.Ordered(v3, v1, true);
				(int, int) v14 = MeshUtility.Edge.Ordered(v1, v4, true);
				(int, int) v24 = MeshUtility.Edge.Ordered(v2, v4, true);
				(int, int) v34 = MeshUtility.Edge.Ordered(v3, v4, true);

				if (MeshUtility.IsInvalid(v12) || MeshUtility.IsInvalid(v23) || MeshUtility.IsInvalid(v31) || MeshUtility.IsInvalid(v14) || MeshUtility.IsInvalid(v24) || MeshUtility.IsInvalid(v34))
				{
					continue;
				}
				//add mid side vertices
				if (!vv2vid.TryGetValue(v12, out int v12_vid))
				{
					// A new mid-side node takes the next index in pts, which grows as it goes; an
					// edge shared between tetrahedra reuses its first node.
					v12_vid = pts.Count;
					vv2vid.Add(v12, v12_vid);
					pts.Add((t1 + t2) / 2);
				}
				if (!vv2vid.TryGetValue(v23, out int v23_vid))
				{
					v23_vid = pts.Count;
					vv2vid.Add(v23, v23_vid);
					pts.Add((t2 + t3) / 2);
				}
				if (!vv2vid.TryGetValue(v31, out int v31_vid))
				{
					v31_vid = pts.Count;
					vv2vid.Add(v31, v31_vid);
					pts.Add((t3 + t1) / 2);
				}
				if (!vv2vid.TryGetValue(v14, out int v14_vid))
				{
					v14_vid = pts.Count;
					vv2vid.Add(v14, v14_vid);
					pts.Add((t1 + t4) / 2);
				}
				if (!vv2vid.TryGetValue(v24, out int v24_vid))
				{
					v24_vid = pts.Count;
					vv2vid.Add(v24, v24_vid);
					pts.Add((t2 + t4) / 2);
				}
				if (!vv2vid.TryGetValue(v34, out int v34_vid))
				{
					v34_vid = pts.Count;
					vv2vid.Add(v34, v34_vid);
					pts.Add((t3 + t4) / 2);
				}
				// The id is recorded only after all six edges pass, so ids stay dense and match
				// the positions in es.
				t2eid.Add(t, t2eid.Count);
				es.Add(new List<int> {
					v1,v2,v3,v4,v12_vid,v23_vid,v31_vid,v14_vid,v24_vid,v34_vid
				});
			}
		}
	}
}
