using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Entity = devDept.Eyeshot.Entities.Entity;
using EntityOperators;

namespace LORRAVIA
{
	public static partial class Geometer
	{
		/// <summary>
		/// Converts entity to mesh if it's the right type, clones the entity, doesn't change the original
		/// </summary>
		/// <param name="ent"></param>
		/// <returns></returns>
		public static Mesh ConvertToMesh(this Entity ent, double? tol = null, bool removeUnusedVertices = false, bool regen = true)
		{
			// Anything without faces, such as curves, yields null.
			if (!(ent is IFace))
			{
				return null;
			}

			if (!(ent is Mesh))
				UpdateBoundingBox(ent);

			Mesh mesh = null;
			if (ent is Region r)
			{
				// Region tolerance comes from the region itself when its box exists, otherwise
				// from its vertices, otherwise a tiny fixed fallback.
				var tol1 = ent.BoxMin != null && ent.BoxMax != null
					? getTolerance(r)
					: ent.Vertices != null
						? getTolerance(new List<Point3D>(ent.Vertices))
						: 0.0000000149011612f;

				mesh = r.ConvertToMesh(tol1, Mesh.natureType.Smooth);
			}
			else if (ent is Mesh)
			{
				mesh = ent.Clone() as Mesh;
				UpdateBoundingBox(mesh); // convert might be expensive, might already have more accurate box
			}
			else if (ent is Solid s)
			{
				mesh = MeshUtility.ConvertFromSolid(s);
			}
			else if (ent is Brep brp)
			{
				// An explicit tol wins over any tolerance derived from the bounding box or
				// vertices.
				var tol1 = tol.HasValue
					? tol.Value
					: ent.BoxMin != null && ent.BoxMax != null
						? getTolerance(new List<Point3D> { ent.BoxMin, ent.BoxMax })
						: ent.Vertices != null
							? getTolerance(new List<Point3D>(ent.Vertices))
							: 0.0000000149011612f;

				var tol2 = tol.HasValue
					? tol.Value
					: ent.BoxMin != null && ent.BoxMax != null
						? getTolerance(new List<Point3D> { ent.BoxMin, ent.BoxMax })
						: ent.Vertices != null
							? getTolerance(new List<Point3D>(ent.Vertices))
							: 0.0000000149011612f;

				mesh = brp.ConvertToMesh(tol1, tol2, Mesh.natureType.Smooth);
			}
			else
			{
				if (ent is Surface surf)
				{
					double tol1;
					if (tol.HasValue)
						tol1 = tol.Value;
					else if (ent.BoxMin != null && ent.BoxMax != null)
						tol1 = getTolerance(new List<Point3D> { ent.BoxMin, ent.BoxMax });
					else if (ent.Vertices != null)
						tol1 = getTolerance(new List<Point3D>(ent.Vertices));
					else
					{
						// getTolerance on a surface may throw, so it falls back to the same tiny
						// fixed tolerance.
						try
						{
							tol1 = getTolerance(surf);
						}
						catch (Exception)
						{
							tol1 = 0.0000000149011612f;
						}
					}

					mesh = surf.ConvertToMesh(tol1, tol1, Mesh.natureType.Smooth, false);
				}
			}

			if (null != mesh)
			{
				if (removeUnusedVertices)
				{
					// Compacts the vertex array and renumbers the triangles to match, so both
					// arrays are replaced together.
					Filter.FilterOutUnusedVertices(mesh.Triangles, mesh.Vertices, out var triangles, out var vertices, out _);
					mesh.Vertices = vertices.ToArray();
					mesh.Triangles = triangles.ToArray();
				}
				if (regen)
					mesh.Regen(0.0);
			}

			return mesh;
		}

		/// <summary>
		/// Returns null for null input, closed shapes, or open surfaces whose mesh has no boundary
		/// curves. An existing Region is returned as is, not cloned.
		/// </summary>
		public static Region ConvertToRegion(Entity e)
		{
			Region region = null;
			if (null != e)
			{
				if (e is Region r)
				{
					region = r;
				}
				else if (IsOpenSurface(e))
				{
					Mesh m = Geometer.ConvertToMesh(e);
					if (null == m) return region;

					var bdy = getBoundingCurves(m);
					if (null != bdy && bdy.Count > 0)
						region = new Region(bdy);
				}
				else if (e is ICurve c)
					region = new Region(c);
			}
			return region;
		}

		public static Solid ConvertToSolid(Entity e)
		{
			if (e is Solid s)
			{
				// Returns the same Solid instance after regenerating it, unlike ConvertToMesh,
				// which clones.
				MeshUtility.EntityRegen(e, 0);
				return s;
			}
			else
			{
				var mesh = ConvertToMesh(e);
				return MeshUtility.ConvertFromMesh(mesh);
			}
		}

		public static bool IsCurvePlanar(Entity e)
		{
			var planar = false;
			// MultiLinearPath is always treated as non-planar. Zero-length curve domains are also
			// rejected.
			if (null != e && !(e is MultiLinearPath))
			{
				Plane plane = null;
				if (e is ICurve c && 0.0 < c.Domain.Length)
					planar = c.IsPlanar(getTolerance(c), out plane);
			}
			return planar;
		}

		/// <summary>
		/// Given an IFace or ICurve, returns a set of outer and inner boundaries.
		/// If e is a mesh, returns False
		/// </summary>
		/// <param name="e">IFace or ICurve</param>
		/// <param name="outer"></param>
		/// <param name="inners"></param>
		/// <returns>False if either it's not an IFace, ICurve, or doesn't have a boundary</returns>
		public static bool GetContoursPlanarEntity(Entity e, out ICurve outer, out List<ICurve> inners)
		{
			outer = null;
			inners = null;
			if (null == e) return false;
			else if (!(e is ICurve) && false == IsOpenSurface(e)) // if it's not ICurve or OpenSurface, then it's a mesh or some other shape with no intrinsic boundary
				return false;
			else if (e is ICurve && false == IsCurvePlanar(e))	// check if curve is planar
				return false;
			else if (IsOpenSurface(e) &&
				false == IsOpenSurfacePlanar(e, out Plane p))	// check if surface is planar
				return false;

			List<ICurve> bdy = null;
			if (e is ICurve)
			{
				// handle single curve characteristics
				bdy = (e as ICurve).GetIndividualCurves().ToList();
				UtilityEx.SortAndOrient(bdy);
			}
			else
			{
				Mesh m = Geometer.ConvertToMesh(e);
				if (null == m) return false;

				bdy = getBoundingCurves(m);
			}

			if (null == bdy || false == bdy.Any()) return false;

			GetOuterInnerContours(bdy, out outer, out inners);
			return true;
		}

		public static bool GetOuterInnerContours(List<ICurve> contours, out ICurve outer, out List<ICurve> inners)
		{
            outer = null;
            inners = null;

            // Sorting and orienting through Region normalizes contour direction before choosing
            // the outer one.
            Region r = new Region(contours);
            r.SortAndOrient();

            var contoursList = r.ContourList;
            // The outer contour is the one with the largest bounding-box diagonal after conversion
            // to NURBS. All others become inners, even if they are disjoint rather than holes.
            int outerI = 0;
            var outerCrv = contoursList[outerI].GetNurbsForm();
            // A single tolerance, taken from the first contour, is used to regenerate every
            // contour so their box sizes are comparable.
            var tol = getTolerance(outerCrv);
            outerCrv.Regen(tol);
            double max_dia = outerCrv.BoxSize.Diagonal;
            for (int i = 1; i < contoursList.Count(); i++)
			{
                var crv = contoursList[i].GetNurbsForm();
                crv.Regen(tol);
                if (crv.BoxSize.Diagonal > max_dia)
				{
                    outerI = i;
                    max_dia = crv.BoxSize.Diagonal;
                }
            }

            outer = contoursList[outerI];
            inners = new List<ICurve>();
            for (int i = 0; i < contoursList.Count(); i++)
            {
                if (i != outerI)
					inners.Add(contoursList[i]);
            }
            return true;
		}

		/// <summary>
		/// returns true if mesh, solid, or brep is closed, or if surface is closeU and closeV
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public static bool IsClosedSurface(this Entity e)
		{
			if (e is Mesh && e as Mesh is var m && m.IsClosed ||
				e is Solid && e as Solid is var s && s.IsClosed ||
				e is Brep && e as Brep is var b && b.IsClosed ||
				e is Surface && e as Surface is var surf && surf.IsClosedU && surf.IsClosedV)
				return true;

			return false;
		}

		/// <summary>
		/// profiles curve to XY plane as a mesh, else returns input
		/// </summary>
		/// <param name="input"></param>
		/// <param name="close_volume"></param>
		/// <returns></returns>
		public static Entity ProfileEntity(Entity input, bool close_volume)
		{
			// Only closed curves with close_volume set are triangulated; everything else passes
			// through unchanged.
			if (input is ICurve crv && crv.IsClosedICurve() && close_volume)
			{
				return crv.TriangulatePlanar(0.001);
			}

			return input;
		}

		/// <summary>
		/// Compares X, then Y, then Z. It returns true for identical points, which makes this a
		/// total order used for edge keys.
		/// </summary>
		public static bool lexicographicPointLessThanOrEqualTo(Point3D v0, Point3D v1)
		{
			if (v0.X < v1.X)
				return true;
			else if (v1.X < v0.X)
				return false;
			else
			{
				if (v0.Y < v1.Y)
					return true;
				else if (v1.Y < v0.Y)
					return false;
				else
					return v0.Z <= v1.Z;
			}
		}

		/// <summary>
		/// Makes every triangle wind the same way as its neighbours by flood-filling across shared
		/// edges, one connected patch at a time. Each patch keeps the winding of its first
		/// triangle, so the result is consistent but not necessarily outward-facing. Any exception
		/// leaves the mesh untouched.
		/// </summary>
		public static void orientNormalsConsistently(Mesh mesh, bool nonManifoldOkay = false)
		{
			if (null == mesh?.Triangles || !mesh.Triangles.Any())
				return;

			try
			{
				IndexTriangle[] triangles = new IndexTriangle[mesh.Triangles.Length];

				// create a map from each edge to its neighboring triangles
				Dictionary<Tuple<int, int>, TrianglesAdjacentToEdge> edge_to_triangles = new Dictionary<Tuple<int, int>, TrianglesAdjacentToEdge>();
				// First pass: key every edge by its vertex ids in lexicographic point order, so
				// both triangles sharing an edge hit the same key. wasOriented records whether the
				// triangle walks the edge in that order. A third triangle on the same edge
				// overwrites triangle1, so only two neighbours per edge are ever tracked.
				for (int i = 0; i < triangles.Length; ++i)
				{
					// for each of the three edges in the triangle
					int[] tri_i= new int[] { mesh.Triangles[i].V1, mesh.Triangles[i].V2, mesh.Triangles[i].V3 };
					Point3D[] v = new Point3D[] { mesh.Vertices[tri_i[0]], mesh.Vertices[tri_i[1]], mesh.Vertices[tri_i[2]] };
					for (int j = 0; j < 3; ++j)
					{
						// lexicographically orient the edge by its two vertices
						bool wasOriented = true;
						int ev0, ev1;
						// Ties go to the <= branch, so an edge whose ends share coordinates still
						// gets one fixed key.
						if (true == lexicographicPointLessThanOrEqualTo(v[j], v[(j + 1) % 3]))
						{
							wasOriented = true;
							ev0 = tri_i[j];
							ev1 = tri_i[(j + 1) % 3];
						}
						else
						{
							wasOriented = false;
							ev0 = tri_i[(j + 1) % 3];
							ev1 = tri_i[j];
						}
						var oriented_edge = Tuple.Create(ev0, ev1);

						// add edge to map or add triangle to edge's list of incident triangles
						TrianglesAdjacentToEdge edge_to_tris = null;
						if (edge_to_triangles.TryGetValue(oriented_edge, out edge_to_tris))
						{
							edge_to_tris.triangle1 = i;
							edge_to_tris.orientation1 = wasOriented;
						}
						else
						{
							edge_to_tris = new TrianglesAdjacentToEdge();
							edge_to_tris.triangle0 = i;
							edge_to_tris.orientation0 = wasOriented;
							edge_to_triangles.Add(oriented_edge, edge_to_tris);
						}
					}
				}

				// iterate over map and, beginning at an unvisited triangle, move to neighbors
				Boolean[] isChecked = new Boolean[triangles.Length];
				// Stack-based fill instead of recursion, so large patches cannot overflow the call
				// stack.
				for (int i = 0; i < isChecked.Length; ++i) isChecked[i] = false;

				Stack<int> s = new Stack<int>();
				for (int i = 0; i < triangles.Length; ++i)
				{
					if (!isChecked[i])
					{
						// orient triangle arbitrarily
						triangles[i] = new IndexTriangle(mesh.Triangles[i].V1, mesh.Triangles[i].V2, mesh.Triangles[i].V3);
						s.Push(i);

						while (s.Any())
						{
							int currentIndex = s.Peek();
							List<int> recentlyAdded = new List<int>();
							isChecked[currentIndex] = true;

							// Uses the already re-wound triangle, so wasOriented reflects the
							// winding this triangle will be written with.
							int[] tri_i = new int[] { triangles[currentIndex].V1, triangles[currentIndex].V2, triangles[currentIndex].V3 };
							Point3D[] v = new Point3D[] { mesh.Vertices[tri_i[0]], mesh.Vertices[tri_i[1]], mesh.Vertices[tri_i[2]] };
							for (int j = 0; j < 3; ++j)
							{
								// lexicographically orient the edge by its two vertices
								bool wasOriented = true;
								int ev0, ev1;
								if (true == lexicographicPointLessThanOrEqualTo(v[j], v[(j + 1) % 3]))
								{
									wasOriented = true;
									ev0 = tri_i[j];
									ev1 = tri_i[(j + 1) % 3];
								}
								else
								{
									wasOriented = false;
									ev0 = tri_i[(j + 1) % 3];
									ev1 = tri_i[j];
								}
								var oriented_edge = Tuple.Create(ev0, ev1);

								// add edge to map or add triangle to edge's list of incident triangles
								TrianglesAdjacentToEdge edge_to_tris = null;
								if (edge_to_triangles.TryGetValue(oriented_edge, out edge_to_tris))
								{
									// determine which index is the next index
									int newIndex = -1;
									bool newOrientation = false;

									// Refreshes this triangle's stored orientation on the edge,
									// since it may have been flipped after the first pass.
									if (edge_to_tris.triangle0 == currentIndex)
									{
										// index corresponds to this edge/triangle pair
										edge_to_tris.orientation0 = wasOriented;

										newIndex = edge_to_tris.triangle1;
										newOrientation = edge_to_tris.orientation1;
									}
									else if (edge_to_tris.triangle1 == currentIndex)
									{
										edge_to_tris.orientation1 = wasOriented;

										newIndex = edge_to_tris.triangle0;
										newOrientation = edge_to_tris.orientation0;
									}

									// if newIndex is good (not -1) and it is unchecked, check it, else do nothing
									if (newIndex != -1 && false == isChecked[newIndex])
									{
										// two cases - orientation of neighbor correspond to this edge's orientation, else not
										if (newOrientation == wasOriented)
										{
											// reverse newIndex's orientation and add it
											triangles[newIndex] = new IndexTriangle(mesh.Triangles[newIndex].V3, mesh.Triangles[newIndex].V2, mesh.Triangles[newIndex].V1);
										}
										else
										{
											triangles[newIndex] = new IndexTriangle(mesh.Triangles[newIndex].V1, mesh.Triangles[newIndex].V2, mesh.Triangles[newIndex].V3);
										}
										recentlyAdded.Add(newIndex);
									}
								}
							}
							// Pops before pushing new neighbours. Peek was used above, so the
							// current index is still on top here.
							s.Pop();

							// add all triangles recently added
							foreach (int i2 in recentlyAdded)
							{
								s.Push(i2);
							}
						}
					}
				}

				// assuming everything goes well, set triangles
				mesh.Triangles = triangles;
				mesh.Regen(0);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Compares the squared length against 1 ± tolerance. With tolerance 0.01, lengths from
		/// about 0.995 to 1.005 pass.
		/// </summary>
		public static bool isNormalCorrectLength(Vector3D normal, double tolerance = 0.0000000149011612f)
		{
			return normal != null && 1.0 - tolerance <= normal.LengthSquared && normal.LengthSquared <= 1.0 + tolerance;
		}

		/// <summary>
		/// Looks up the shared edge joining two vertex ids, smaller id first
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <param name="edges"></param>
		/// <param name="edge"></param>
		/// <returns>The edge, or null if not found</returns>
		public static SharedEdge GetEdgeWithVertices(int a, int b, LinkedList<SharedEdge>[] edges, out SharedEdge edge)
		{
			edge = null;
			if (-1 != a && -1 != b && a != b)
			{
				// Edges are stored with the smaller vertex id first. Invalid, -1 or equal ids
				// return null, and lookup exceptions are swallowed into null.
				var smaller = a < b ? a : b;
				var larger = a > b ? a : b;
				try
				{
					edge = Utility.GetEdge(smaller, larger, edges);
				}
				catch { }
			}

			return edge;
		}

		/// <summary>
		/// Given a mesh's triangle id, returns the angle of its normal from the XY plane.
		/// </summary>
		/// <param name="m">Mesh</param>
		/// <param name="mtid">Valid mesh triangle id</param>
		/// <param name="angle">Angle in radians</param>
		/// <returns>False if error</returns>
		public static bool AngleFromXY(Mesh m, int mtid, out double angle)
		{
			angle = double.NaN;
			var tris = m?.Triangles;
			var pnts = m?.Vertices;
			if (null == tris || null == pnts || false == tris.IsValidIndex(mtid)) return false;

			var tri = tris[mtid];
			if (!pnts.IsValidIndex(tri.V1, tri.V2, tri.V3)) return false;

			// The normal comes from the triangle's vertex order, so a reversed winding flips the
			// sign of the angle.
			Vector3D norm = new Vector3D(pnts[tri.V1], pnts[tri.V2], pnts[tri.V3]);
			if (norm.IsZero) return false;

			norm.Normalize();

			angle = norm.AngleFromXY;

			return !double.IsNaN(angle);
		}

		public static bool IsTriangleVertical(Mesh m, int mtid, double angle_tol = 0.01)
		{
			if (!AngleFromXY(m, mtid, out double angle)) return false;

			double abs_angle = Math.Abs(angle);
			// Counts the triangle when its normal lies within angle_tol of the XY plane in either
			// direction, near 0 or near π.
			return abs_angle < angle_tol || Math.PI - abs_angle < angle_tol;
		}

		public static bool NotSurface(Mesh m, int mtid, double angle_tol = 0.1)
		{
			if (!AngleFromXY(m, mtid, out double angle)) return false;

			// The comparison is not taken on the absolute value, so every negative angle counts as
			// below the tolerance.
			return angle < angle_tol;
		}

		/// <summary>
		/// Returns true to keep walking. Zero-length edges are skipped over, not added. A parallel
		/// edge is added and the walk continues, and the first non-parallel edge stops the walk.
		/// </summary>
		private static bool continue_connected_colinear_edge(HashSet<(int, int)> es, int v0, int v1, IList<Point3D> vs, Vector3D vec, double tol)
		{
			Vector3D dirLine = new Vector3D(vs[v0], vs[v1]);

			if (dirLine.IsZero)
				return true;

			dirLine.Normalize();

			// Found! check this edge and all parallel edges connected to it
			if (Vector3D.AreParallel(dirLine, vec, tol))
			{
				var orderedEdge = MeshUtility.Edge.Ordered(v0, v1);
				if (!orderedEdge.IsInvalid())
					es.Add(orderedEdge);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Given a logical EntityPiece (has a node and subentity id associated with its entity, i.e. it is not outside the macro of an entity)
		/// it will return all connected edges of the same direction
		/// </summary>
		/// <param name="pc"></param>
		/// <returns></returns>
		public static List<EntityPiece> GetConnectedColinearEdges(EntityPiece pc)
		{ 
			var sub = pc?.Node?.Sub;
			if (null == sub || null == sub.EdgeVertsToEdgeID)
				return null;

			var entity = pc.Node.Entity;
			if (null == entity)
				return null;

			if (!(pc.Entity is LinearPath path) || null == path.StartPoint || null == path.EndPoint)
				return null;

			Vector3D vec = new Vector3D(path.StartPoint, path.EndPoint);
			if (vec.IsZero)
				return null;

			vec.Normalize();

			// Get the ID of subEntity (line or triangle) in mesh
			var edgeIds = sub.EdgeVertsToEdgeID.Reverse[pc.RefID];
			if (edgeIds.IsInvalid())
				return null;

			var tol = 0.001;
			IList<Point3D> vertices = null;
			HashSet<(int, int)> orderedVertIDPairs = null;
			List<EntityPiece> conns = new List<EntityPiece>();

			// If it is a line
			if (entity is LinearPath entityPath)
			{
				vertices = entityPath.Vertices;

				if (!vertices.IsValidIndex(edgeIds.Item1, edgeIds.Item2))
					return null;

				orderedVertIDPairs = new HashSet<(int, int)>();

				bool isCurveClosed = (entityPath as ICurve).IsClosedICurve();

				// The walk runs forward from the higher endpoint and backward from the lower one.
				// On a closed path both walks wrap modulo the vertex count. On an open path with 5
				// vertices and edge (1,2), the forward walk checks 2 edges and the backward walk
				// checks 1.
				int max = edgeIds.Item1 < edgeIds.Item2 ? edgeIds.Item2 : edgeIds.Item1;
				int min = edgeIds.Item1 < edgeIds.Item2 ? edgeIds.Item1 : edgeIds.Item2;

				var remainingVertsToCheckFwd = isCurveClosed
					? vertices.Count - 1
					: vertices.Count - 1 - max;

				var remainingVertsToCheckBack = isCurveClosed
					? vertices.Count - 1
					: min;

				// Move forward check
				for (int j = 0; j < remainingVertsToCheckFwd; j++)
				{
					int v0 = (max + j) % vertices.Count;
					int v1 = (max + j + 1) % vertices.Count;

					if (!continue_connected_colinear_edge(orderedVertIDPairs, v0, v1, vertices, vec, tol))
						break;
				}

				// Move back check
				for (var i = 0; i < remainingVertsToCheckBack; i++)
				{
					int v0 = ((min - i - 1) + vertices.Count) % vertices.Count;
					int v1 = ((min - i) + vertices.Count) % vertices.Count;

					if (!continue_connected_colinear_edge(orderedVertIDPairs, v0, v1, vertices, vec, tol))
						break;
				}
			}
			else if (entity is IFace)
			{
				ControlMesh controlMesh = sub.Mesh;
				vertices = controlMesh?.Vs;

				if (vertices == null || !vertices.IsValidIndex(edgeIds.Item1, edgeIds.Item2))
					return null;

				// Breadth-first search over adjacent edges. The UniqueQueue's Visited set collects
				// every edge ever enqueued, including the start edge, and becomes the result.
				UniqueQueue<(int, int)> Q = new UniqueQueue<(int, int)>(edgeIds);

				while (Q.Count > 0)
				{
					var surroundingPair = Q.Dequeue();

					var adjEdges = controlMesh.QueryAdjE(surroundingPair);

					if (adjEdges != null)
					{
						foreach (var edge in adjEdges)
						{
							if (edge.IsInvalid())
								continue;

							// Only edges known to the sub entity list are considered
							if (!sub.EdgeVertsToEdgeID.Forward.ContainsKey(edge))
								continue;

							// This check may be redundant:
							if (!controlMesh.Vs.IsValidIndex(edge.Item1, edge.Item2))
								continue;

							// If checking for parallelness, only add the edge to our Queue if it is parallel with our vector
							Vector3D dirLine = new Vector3D(controlMesh.Vs[edge.Item1], controlMesh.Vs[edge.Item2]);

							if (dirLine.IsZero)
								continue;

							dirLine.Normalize();

							// Found! add this edge and all parallel edges connected to it to the Queue
							if (Vector3D.AreParallel(vec, dirLine, tol))
							{
								Q.Enqueue(edge);
							}
						}
					}
				}

				orderedVertIDPairs = Q.Visited;
			}

			if (null != orderedVertIDPairs)
			{
				foreach (var orderedPair in orderedVertIDPairs)
				{
					// Negative edge ids from the map are skipped.
					int edgeRefID = sub.EdgeVertsToEdgeID.Forward[orderedPair];
					if (edgeRefID >= 0)
						conns.Add(new EntityPiece(sub.SuperEntity, EntityLevel.EDGE, edgeRefID));
				}
			}

			return conns;
		}
		
		/// <summary>
		/// Returns an empty list, never null, when there is no sub, no map, or no component for the
		/// face.
		/// </summary>
		public static List<EntityPiece> GetFacesOfTheSameComponent(EntityPiece input)
		{
			var outputList = new List<EntityPiece>();

			var sub = input?.Node?.Sub;
			if (null == sub) return outputList;

			// works on faces or facets
			if (input.Node.Entity is IFace)
			{
				if (null == sub.FaceToComponentMap) return outputList;

				int origFaceRefId = input.RefID;
				if (!sub.FaceToComponentMap.TryGetValue(origFaceRefId, out var componentID)) return outputList;

				// loop through all faces in our product set, add those that match to the output list
				foreach (var compFace in sub.FaceToComponentMap)
				{
					if (compFace.Value == componentID)
					{
						outputList.Add(new EntityPiece(input.Node, EntityLevel.FACE, compFace.Key));
					}
				}
			}

			return outputList;
		}

		// get all box corners of mesh, etc.
		public static Point3D[] getBoxCorners(Entity e)
		{
			// Returns null when the bounding box cannot be updated.
			if (!UpdateBoundingBox(e))
				return null;

			var low = e.BoxMin;
			var high = e.BoxMax;
			return getBoxCorners(low, high);
		}

		public static Point3D[] getBoxCorners(Point3D p1, Point3D p2)
		{
			// The first four corners are the bottom face at p1.Z, and the last four are the same
			// XY order at p2.Z.
			return new Point3D[] {
				new Point3D(p1.X, p1.Y, p1.Z),
				new Point3D(p2.X, p1.Y, p1.Z),
				new Point3D(p2.X, p2.Y, p1.Z),
				new Point3D(p1.X, p2.Y, p1.Z),

				new Point3D(p1.X, p1.Y, p2.Z),
				new Point3D(p2.X, p1.Y, p2.Z),
				new Point3D(p2.X, p2.Y, p2.Z),
				new Point3D(p1.X, p2.Y, p2.Z)
			};
		}
	}
}
