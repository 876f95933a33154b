using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Region = devDept.Eyeshot.Entities.Region;
using Vector3D = devDept.Geometry.Vector3D;
using LORRAVIA;

namespace TunnelDesigner
{
	/// <summary>
	/// The mesh boundary methods assume triangle vertex indices point into the given point list.
	/// </summary>
	public class Geometer
	{
		public static double RELATIVE_EPSILON = 0.002;
		/// <summary>
		/// The tolerance scales with size: a box diagonal of 50 gives 0.002 * 50 = 0.1.
		/// </summary>
		public static double getTolerance(Brep sol)
		{
			// A missing box is filled by a coarse regen and a bounding-box update before the
			// diagonal is read.
			if (null == sol.BoxMin)
			{
				sol.RegenNoChanges(0.1);
				sol.UpdateBoundingBox();
			}

			double diag_dist = sol.BoxSize.Diagonal;

			return RELATIVE_EPSILON * diag_dist;

		}
		public static List<ICurve> getBoundingCurvesManifold(Mesh mesh)
		{
			return getBoundingCurvesManifold(mesh.Vertices, mesh.Triangles);
		}
		/// <summary>
		/// Each index loop becomes one LinearPath, in the same order as the loops were connected.
		/// </summary>
		public static List<ICurve> getBoundingCurvesManifold(IReadOnlyList<Point3D> pts, IReadOnlyList<IndexTriangle> triangles)
		{
			var poly_indices = getBoundingCurveManifoldVertexIndices(pts, triangles);
			var poly_entities = new List<ICurve>(poly_indices.Count);

			foreach (var inds in poly_indices)
			{
				var path_pts = new Point3D[inds.Count];
				for (int i = 0; i < path_pts.Length; i++)
					path_pts[i] = pts[inds[i]];
				ICurve path = new LinearPath(path_pts);
				poly_entities.Add(path);
			}

			return poly_entities;
		}
		public static List<List<int>> getBoundingCurveManifoldVertexIndices(IReadOnlyList<Point3D> pts, IReadOnlyList<IndexTriangle> triangles)
		{
			var edges = getBoundingEdgesVertexIndices(pts, triangles);
			return connectManifoldEdges(edges);
		}
		/**
	 * Returns set of edges on the boundary
	 * of the triangular mesh.
	 * 
	 * If the mesh is a manifold then the set of boundary
	 * edges is (should be?) a collection of contiguous
	 * closed curves.  These are the border curves of the
	 * manifold.
	 * 
	 * If the mesh is just a soup of triangles, then the
	 * set of boundary edges...? USELESS
	 * 
	 * Specifically, edges that are only connected to a
	 * single triangle.
	 */
		public static HashSet<Tuple<int, int>> getBoundingEdgesVertexIndices(IReadOnlyList<Point3D> pts, IReadOnlyList<IndexTriangle> triangles)
		{
			HashSet<Tuple<int, int>> boundary_edges = new HashSet<Tuple<int, int>>();

			// initial population of edges using all triangles and
			// shared edges (added twice)
			foreach (IndexTriangle tri in triangles)
			{
				Tuple<int, int>[] edges = new Tuple<int, int>[3];

				edges[0] = Tuple.Create(tri.V1, tri.V2);
				if (edges[0].Item2 < edges[0].Item1)
					edges[0] = Tuple.Create(tri.V2, tri.V1);
				edges[1] = Tuple.Create(tri.V2, tri.V3);
				if (edges[1].Item2 < edges[1].Item1)
					edges[1] = Tuple.Create(tri.V3, tri.V2);
				edges[2] = Tuple.Create(tri.V1, tri.V3);
				if (edges[2].Item2 < edges[2].Item1)
					edges[2] = Tuple.Create(tri.V3, tri.V1);

				boundary_edges.Add(edges[0]);
				boundary_edges.Add(edges[1]);
				boundary_edges.Add(edges[2]);
			}

			// remove shared edges
			Dictionary<Tuple<int, int>, int> boundary_edge_ref_count = new Dictionary<Tuple<int, int>, int>();
			// The first time an edge is seen it is counted once; any later time removes it, so
			// edges used by two or more triangles drop out.
			foreach (IndexTriangle tri in triangles)
			{
				Tuple<int, int>[] edges = new Tuple<int, int>[3];

				// get edges, canonicalized
				edges[0] = Tuple.Create(tri.V1, tri.V2);
				if (edges[0].Item2 < edges[0].Item1)
					edges[0] = Tuple.Create(tri.V2, tri.V1);
				edges[1] = Tuple.Create(tri.V2, tri.V3);
				if (edges[1].Item2 < edges[1].Item1)
					edges[1] = Tuple.Create(tri.V3, tri.V2);
				edges[2] = Tuple.Create(tri.V1, tri.V3);
				if (edges[2].Item2 < edges[2].Item1)
					edges[2] = Tuple.Create(tri.V3, tri.V1);

				for (int i = 0; i < 3; i++)
				{
					int count = -1;
					// if vertex exists already, increment the ref count for
					// the edge. otherwise, add the edge, with count = 1.

					if (boundary_edge_ref_count.TryGetValue(edges[i], out count))
					{
						boundary_edge_ref_count[edges[i]] = count + 1;
						boundary_edges.Remove(edges[i]);
					}
					else
						boundary_edge_ref_count.Add(edges[i], 1);
				}

			}

			// all the shared edges are removed by now, leaving only
			// boundary edges in the set.
			return boundary_edges;
		}

		/// <summary>
		/// Edges are joined into chains greedily in set order. An edge that touches an end of an
		/// existing chain is attached to that chain, and the chain is rebuilt as a new list. An
		/// edge that touches nothing starts a new two-point chain.
		/// </summary>
		public static List<List<int>> connectManifoldEdges(ICollection<Tuple<int, int>> edges)
		{
			var poly_edge_indices = new List<List<int>>();

			foreach (Tuple<int, int> ind in edges)
			{
				List<Tuple<short, List<int>>> found_adjacent_polygon = new List<Tuple<short, List<int>>>();

				foreach (List<int> eindlist in poly_edge_indices)
				{
					// Tag meanings: 2 means the edge ends at the chain head, 1 means it starts at
					// the head, 0 means it starts at the tail, and 3 means it ends at the tail.
					if (ind.Item2 == eindlist.First())
						found_adjacent_polygon.Add(Tuple.Create((short)2, eindlist));
					else if (ind.Item1 == eindlist.First())
						found_adjacent_polygon.Add(Tuple.Create((short)1, eindlist));
					else if (ind.Item1 == eindlist.Last())
						found_adjacent_polygon.Add(Tuple.Create((short)0, eindlist));
					else if (ind.Item2 == eindlist.Last())
						found_adjacent_polygon.Add(Tuple.Create((short)3, eindlist));
				}

				if (0 < found_adjacent_polygon.Count)
				{
					// join edge to path containing item tuple item.
					// prepend to left or append to right
					List<int> new_path = new List<int>();

					switch (found_adjacent_polygon[0].Item1)
					{
						case 2:
							new_path.Add(ind.Item1);
							new_path.AddRange(found_adjacent_polygon[0].Item2);
							break;
						case 1:
							// The chain is reversed so that its head becomes the tail, and the
							// edge's other end is appended after it.
							for (int i = found_adjacent_polygon[0].Item2.Count - 1; 0 <= i; i--)
							{
								new_path.Add(found_adjacent_polygon[0].Item2[i]);
							}
							new_path.Add(ind.Item2);
							break;
						case 0:
							new_path.AddRange(found_adjacent_polygon[0].Item2);
							new_path.Add(ind.Item2);
							break;
						case 3:
							new_path.Add(ind.Item1);
							for (int i = found_adjacent_polygon[0].Item2.Count - 1; 0 <= i; i--)
							{
								new_path.Add(found_adjacent_polygon[0].Item2[i]);
							}
							break;
					}
					poly_edge_indices.Remove(found_adjacent_polygon[0].Item2);


					// in some cases we might have two paths that can be adjacent.
					// since they are disjoint coming in, there never can be three.
					// so, do this twice to gracefully handle some illegal input
					if (2 == found_adjacent_polygon.Count)
					{
						switch (found_adjacent_polygon[1].Item1)
						{
							case 2:
								for (int i = 1; i < found_adjacent_polygon[1].Item2.Count; i++)
								{
									new_path.Add(found_adjacent_polygon[1].Item2[i]);
								}
								break;
							case 1:
								for (int i = 1; i < found_adjacent_polygon[1].Item2.Count; i++)
								{
									new_path.Insert(0, found_adjacent_polygon[1].Item2[i]);
								}
								break;
							case 0:
								for (int i = found_adjacent_polygon[1].Item2.Count - 2; 0 <= i; i--)
								{
									new_path.Insert(0, found_adjacent_polygon[1].Item2[i]);
								}
								break;
							case 3:
								for (int i = found_adjacent_polygon[1].Item2.Count - 2; 0 <= i; i--)
								{
									new_path.Add(found_adjacent_polygon[1].Item2[i]);
								}
								break;
						}

						poly_edge_indices.Remove(found_adjacent_polygon[1].Item2);
					}

					// add new path
					poly_edge_indices.Add(new_path);
				}
				else
				{
					// add a new 2-pnt path
					poly_edge_indices.Add(new List<int> { ind.Item1, ind.Item2 });
				}
			}
			return poly_edge_indices;
		}
		
		/// <summary>
		/// The result translates by translation minus start_point after rotating about X by plunge
		/// and then about Z by trend. The angles are passed to Rotation unchanged.
		/// </summary>
		public static Transformation GetEntityOrientation(LinearDirection orientation_, Point3D start_point, Point3D translation)
		{
			double trend = orientation_.Trend;
			double plunge = orientation_.Plunge;

			Rotation trendRotation = new Rotation(trend, Vector3D.AxisZ);
			Rotation plungeRotation = new Rotation(plunge, Vector3D.AxisX);

			var trans = new Translation(
				translation.X - start_point.X,
				translation.Y - start_point.Y,
				translation.Z - start_point.Z);
			return trans * trendRotation * plungeRotation;
		}
		/// <summary>
		/// Orient the entity by trend and plunge using the specified start point and translation value.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="orientation_"></param>
		/// <param name="start_point"></param>
		/// <param name="translation"></param>
		/// <returns>Oriented entity</returns>
		public static Entity OrientEntity(Entity e, LinearDirection orientation_, Point3D start_point, Point3D translation)
		{
			var new_ent = e.Clone() as Entity;
			var trans = GetEntityOrientation(orientation_, start_point, translation);
			new_ent.TransformBy(trans);
			new_ent.RegenNoChanges(0.01);
			return new_ent;
		}
		/// <summary>
		/// This function performs a relative tolerance calculation using epsilon, returning the relative tolerance capped at the specified upper bound.
		/// </summary>
		/// <param name="curve">The entity used to perform this function</param>
		/// <returns>Returns the smaller of the relative tolerance and the specified upper bound.</returns>
		public static double getTolerance(ICurve curve)
		{
			try
			{
				var nurbs = curve.GetNurbsForm();
				nurbs.ControlBoundingBox(out var min_, out var max_);
				double rel_tol = Geometer.RELATIVE_EPSILON * min_.DistanceTo(max_);
				double too_small = 0.0500;
				if (rel_tol > too_small)
					return too_small;
				else
					return rel_tol;
			}
			catch (Exception ex) { var msg = ex.Message; return 2.220446049250313e-16; }
		}
		/// <summary>
		/// This function performs a relative tolerance calculation using epsilon and the largest distance from the first point.
		/// </summary>
		/// <param name="verts">The collection of Point3D objects used to perform this function</param>
		/// <returns>Returns the relative tolerance, or the relative epsilon if the collection is empty.</returns>
		public static double getTolerance(IEnumerable<Point3D> verts)
		{
			if (!verts.Any()) return RELATIVE_EPSILON;
			double max_dist = 0.0000;
			var first = verts.First();
			foreach (var v in verts)
			{
				double distance = first.DistanceTo(v);
				max_dist = Math.Max(max_dist, distance);
			}

			return RELATIVE_EPSILON * max_dist;
		}
		/// <summary>
		/// Update the bounding box of the object. This function assumes the regen operation has previously completed.
		/// </summary>
		/// <param name="ent">The entity used to perform this function</param>
		/// <param name="tp">TraversalParams object in which to perform the operation</param>
		/// <returns>True if operation is successful, false if parameters are null or contain a null value</returns>
		public static bool UpdateBoundingBox(Entity ent, TraversalParams tp = null)
		{
			if (null == ent) return false;
			if (ent.BoxMin == null || ent.BoxMax == null)
			{
				try { ent.UpdateBoundingBox(tp); } catch (NullReferenceException ex) { return false; }
			}
			return ent.BoxMin != null && ent.BoxMax != null;
		}
	}
}
