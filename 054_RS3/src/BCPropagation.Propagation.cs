using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using LORRAVIA;
using Tooler;
using TunnelDesigner;

namespace RS3
{
	public partial class BCPropagation
	{
		private HashSet<GeometryNode> seen;
		private HashSet<GeometryNode> bottom;
		private HashSet<EntityPiece> liner_seen;

		private Point3D GetCentral(Entity ent)
		{
			// Starts from inverted extremes so the first vertex sets both corners; with no
			// vertices the result is the midpoint of MaxValue and MinValue, not a real point.
			Point3D minimum = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
			Point3D maximum = new Point3D(double.MinValue, double.MinValue, double.MinValue);
			foreach (Point3D vertex in ent.Vertices)
			{
				minimum.X = Math.Min(minimum.X, vertex.X);
				minimum.Y = Math.Min(minimum.Y, vertex.Y);
				minimum.Z = Math.Min(minimum.Z, vertex.Z);
				maximum.X = Math.Max(maximum.X, vertex.X);
				maximum.Y = Math.Max(maximum.Y, vertex.Y);
				maximum.Z = Math.Max(maximum.Z, vertex.Z);
			}
			// Returns the bounding box centre, for example X from 0 to 4 gives 2, not the vertex
			// average.
			return (minimum + maximum) / 2.0;
		}

		/// <summary>
		/// Orient the entity with the same global transformations applied to the tunnel model entities.
		/// </summary>
		/// <param name="global_offset">The offset which is needed to undo the defined transformations</param>
		/// <param name="ent">The input entity to be oriented</param>
		public static void OrientWithGlobalTransformations(Vector3D global_offset, ref List<Region> ent, TunnelApplicationSettings data, double tol)
		{
			for (int i = 0; i < ent.Count; i++)
			{
				// The list element is passed through a local, so only in-place changes reach the
				// list; a replaced reference is dropped.
				Entity tmp_ent = ent[i];
				OrientWithGlobalTransformationsAny(global_offset, ref tmp_ent, data, tol);
			}
		}

		/// <summary>
		/// Orient the entity with the same global transformations applied to the tunnel model entities.
		/// </summary>
		/// <param name="global_offset">The offset which is needed to undo the defined transformations</param>
		/// <param name="ent">The input entity to be oriented</param>
		public static void OrientWithGlobalTransformations(Vector3D global_offset, ref ICurve ent, TunnelApplicationSettings data, double tol)
		{
			(ent as Entity).Translate(data.placement.X, data.placement.Y, data.placement.Z);
			(ent as Entity).Rotate(data.orientation.Trend, Vector3D.AxisZ, data.ref_point);
			(ent as Entity).Rotate(data.orientation.Plunge, Vector3D.AxisX, data.ref_point);
			(ent as Entity).Translate(-global_offset.X, -global_offset.Y, -global_offset.Z);
			(ent as Entity).Regen(tol);
		}

		/// <summary>
		/// Orient the entity with the same global transformations applied to the tunnel model entities.
		/// </summary>
		/// <param name="global_offset">The offset which is needed to undo the defined transformations</param>
		/// <param name="ent">The input entity to be oriented</param>
		public static void OrientWithGlobalTransformationsAny(Vector3D global_offset, ref Entity ent, TunnelApplicationSettings data, double tol)
		{
			// Order matters: translate to placement, rotate by trend about Z, then by plunge about
			// X, both around ref_point, then remove global_offset; swapping the rotations changes
			// the result.
			ent.Translate(data.placement.X, data.placement.Y, data.placement.Z);
			ent.Rotate(data.orientation.Trend, Vector3D.AxisZ, data.ref_point);
			ent.Rotate(data.orientation.Plunge, Vector3D.AxisX, data.ref_point);
			ent.Translate(-global_offset.X, -global_offset.Y, -global_offset.Z);
			ent.Regen(tol);
			// Brep topology must be rebuilt after the transform or its faces keep the old
			// geometry.
			if (ent is Brep)
			{
				(ent as Brep).Rebuild(tol, false);
			}
		}

		public Entity ProcessPath(TunnelDesignModel tm, double tol)
		{
			bool IsClockWise = false;
			// The source path and profile are cloned so transforming vertices does not move the
			// tunnel model's own geometry.
			Entity path = (tm.Path.Path as Entity).Clone() as Entity;
			Entity profile = (tm.Profile.OuterCurve2D as Entity).Clone() as Entity;
			path = path.Clone() as Entity;
			profile.Regen(tol);
			Point3D prof_rp = (profile.BoxMax + profile.BoxMin) / 2.0;
			path.Regen(tol);
			List<Point3D> transformed_points = path.Vertices.ToList();
			// Excavation paths use the clockwise frame convention when lifting the 2D profile into
			// 3D.
			IsClockWise = tm.Path.PathType == TunnelPathType.EXTRUDE;
			foreach (Point3D F in transformed_points)
			{
				Transformation profile_t = tm.Profile.GetProfileTransformation();
				Point3D old_ref_pt = tm.Profile.ReferencePt;
				(path as ICurve).ClosestPointTo(F, out double par);
				Vector3D tangent_at = (path as ICurve).TangentAt(par);
				Point3D path_pt = F.Clone() as Point3D;
				// Built per vertex because the path tangent, and so the profile frame, changes
				// along the path.
				var to_3d = TunnelDesigner.Aux.From2DTo3D(old_ref_pt, path_pt, tangent_at, IsClockWise) * profile_t;
				var rev_3D = new Transformation(to_3d.Matrix);
				rev_3D.Invert();
				// Moves the vertex back into the 2D profile plane, shifts it from the profile's
				// reference point to its bounding box centre, then maps it back to 3D; the result
				// is a path through the profile centre, not through the reference point.
				F.TransformBy(rev_3D);
				F.TransformBy(new Translation(prof_rp.X - tm.Profile.ReferencePt2D.X, prof_rp.Y - tm.Profile.ReferencePt2D.Y, 0));
				F.TransformBy(to_3d);
			}
			// The shifted vertices are refitted as a cubic spline, so the returned path passes
			// through them but need not match the original curve type.
			path = Curve.CubicSplineInterpolation(transformed_points);
			path.Regen(tol);
			return path;
		}

		private Tuple<Point3D, Vector3D> GetMeSurfaceQuery(Surface surf)
		{
			double u = (surf.DomainU.t1 + surf.DomainU.t0) / 2;
			double v = (surf.DomainV.t1 + surf.DomainV.t0) / 2;
			Point3D pt = surf.Evaluate(u, v);
			Vector3D normal = surf.Normal(u, v);
			return new Tuple<Point3D, Vector3D>(pt, normal);
		}

		/// <summary>
		/// Do point inversion on the surface with the given query_point.
		/// The projected u,v on the surface are obtained and the normal
		/// vector on that point is returned.
		/// </summary>
		/// <param name="surf">The surface which is used for inversion</param>
		/// <param name="query_point">The 3D query point</param>
		private Vector3D GetMeSurfaceQuery(Surface surf, Point3D query_point)
		{
			double u;
			double v;
			Vector2D result;
			// Tries exact inversion first with tolerance 1e-10, then plain projection; if both
			// fail the normal is taken at whatever u, v the inversion left behind.
			if (surf.PointInversion(query_point, 1e-10, out u, out v, out result))
			{
				return surf.Normal(u, v);
			}
			double pu;
			double pv;
			if (surf.Project(query_point, out pu, out pv))
			{
				return surf.Normal(pu, pv);
			}
			return surf.Normal(u, v);
		}

		private bool IsEdgeOnSurfs(Point3D p, List<Region> surfs)
		{
			foreach (Region surf in surfs)
			{
				// Uses an absolute tolerance of 0.1 model units to the region's plane, so only
				// planar regions are matched and nearby parallel faces can also count.
				if (Math.Abs(surf.Plane.DistanceTo(p)) < 0.1)
				{
					return true;
				}
			}
			return false;
		}

		public IList<EntityPiece> GetEdgeSubents(GeometryNode geometry, List<Region> surfs)
		{
			var ret = new List<EntityPiece>();
			IList<EntityPiece> faces = geometry.Sub.GetFaceEntityPieces();
			foreach (EntityPiece face in faces)
			{
				IList<EntityPiece> edges = geometry.Sub.GetEdgesOnFace(face);
				foreach (EntityPiece edge in edges)
				{
					// Edges whose bounding box was never computed are regenerated first, otherwise
					// the midpoint below would fail.
					if ((edge.Entity as LinearPath).BoxMax == null)
					{
						(edge.Entity as LinearPath).Regen(1e-6);
					}
					Point3D median = ((edge.Entity as LinearPath).BoxMax + (edge.Entity as LinearPath).BoxMin) / 2.0;
					if (IsEdgeOnSurfs(median, surfs))
					{
						ret.Add(edge);
					}
				}
			}

			return ret;
		}

		public IList<IList<Point3D>> GetEdges(GeometryNode geometry, List<Region> surfs, HashSet<IndexTriangle> triangles)
		{
			IList<IList<Point3D>> ret = new List<IList<Point3D>>();
			Mesh mesh = geometry.Sub.Mesh.Input as Mesh;

			foreach (IndexTriangle t in triangles)
			{
				int i = t.V1;
				int j = t.V2;
				int k = t.V3;

				Point3D ij = (mesh.Vertices[i] + mesh.Vertices[j]) / 2;
				Point3D ik = (mesh.Vertices[i] + mesh.Vertices[k]) / 2;
				Point3D jk = (mesh.Vertices[j] + mesh.Vertices[k]) / 2;
				//check the vertex(i, j, k) on model
				IList<Point3D> line_list = new List<Point3D>();
				if (IsEdgeOnSurfs(ij, surfs))
				{
					// Edges shorter than 1e-10 are dropped; each triangle contributes up to three
					// vertex pairs in one flat list, two points per edge.
					if (mesh.Vertices[i].DistanceTo(mesh.Vertices[j]) > 1e-10)
					{
						line_list.Add(mesh.Vertices[i]);
						line_list.Add(mesh.Vertices[j]);
					}
				}

				if (IsEdgeOnSurfs(ik, surfs))
				{
					if (mesh.Vertices[i].DistanceTo(mesh.Vertices[k]) > 1e-10)
					{
						line_list.Add(mesh.Vertices[i]);
						line_list.Add(mesh.Vertices[k]);
					}
				}

				if (IsEdgeOnSurfs(jk, surfs))
				{
					if (mesh.Vertices[j].DistanceTo(mesh.Vertices[k]) > 1e-10)
					{
						line_list.Add(mesh.Vertices[j]);
						line_list.Add(mesh.Vertices[k]);
					}
				}

				if (line_list.Count > 0)
				{
					ret.Add(line_list);
				}
			}

			return ret;
		}

		public IList<Tuple<int, int>> GetEdgeIndx(GeometryNode geometry, List<Region> surfs, HashSet<IndexTriangle> triangles)
		{
			IList<Tuple<int, int>> ret = new List<Tuple<int, int>>();
			Mesh mesh = geometry.Sub.Mesh.Input as Mesh;

			foreach (IndexTriangle t in triangles)
			{
				int i = t.V1;
				int j = t.V2;
				int k = t.V3;

				Point3D ij = (mesh.Vertices[i] + mesh.Vertices[j]) / 2;
				Point3D ik = (mesh.Vertices[i] + mesh.Vertices[k]) / 2;
				Point3D jk = (mesh.Vertices[j] + mesh.Vertices[k]) / 2;
				//check the vertex(i, j, k) on model
				if (IsEdgeOnSurfs(ij, surfs))
				{
					// Here the length cut-off is 0.01, coarser than GetEdges, so short edges found
					// there are dropped here. Shared edges are reported once per adjacent
					// triangle.
					if (mesh.Vertices[i].DistanceTo(mesh.Vertices[j]) > 0.01)
					{
						ret.Add(new Tuple<int, int>(i, j));
					}
				}

				if (IsEdgeOnSurfs(ik, surfs))
				{
					if (mesh.Vertices[i].DistanceTo(mesh.Vertices[k]) > 0.01)
					{
						ret.Add(new Tuple<int, int>(i, k));
					}
				}

				if (IsEdgeOnSurfs(jk, surfs))
				{
					if (mesh.Vertices[j].DistanceTo(mesh.Vertices[k]) > 0.01)
					{
						ret.Add(new Tuple<int, int>(j, k));
					}
				}
			}

			return ret;
		}

		public bool HasTrianglesOnPlane(Mesh face_ent, Plane p)
		{
			for (int i = 0; i < face_ent.Triangles.Length; i++)
			{
				var t = face_ent.Triangles[i];
				int v1 = t.V1;
				int v2 = t.V2;
				int v3 = t.V3;

				Point3D centroid = (face_ent.Vertices[v1] + face_ent.Vertices[v2] + face_ent.Vertices[v3]) / 3.0;
				// True as soon as one triangle centroid lies within 0.1 of the plane; an empty
				// mesh gives false.
				if (Math.Abs(centroid.DistanceTo(p)) < 0.1)
				{
					return true;
				}

			}
			return false;
		}

		/// <summary>
		/// Reapplys an operation to a rs3 model
		/// </summary>
		/// <param name="graph">The rs3 graph</param>
		/// <param name="operation">The operation to be applied</param>
		/// <param name="parents">Model that the operation is applied to</param>
		/// <param name="sub_entities">Subentities that the operation is applied on</param>
		private void ReapplyProp(RS3ModelGraph graph, PropertyApplicatorNode operation, IList<GeometryNode> parents, IList<EntityPiece> sub_entities)
		{
			// The property is cloned so the reapplied operation does not share state with the
			// original node.
			var prop = (operation.AppliedProperty.Clone() as PropertyData);
			var duration = new BoundaryApplicationDuration(operation.Duration);
			switch (operation.FileLabel)
			{
				case nameof(LinerBCOperationNode):
					graph.addLinerBC(parents, sub_entities, prop, duration);
					break;
				case nameof(LinerOperationNode):
					graph.addLiningToGraph(parents, sub_entities, prop as LiningData, duration);
					break;
				case nameof(GWBCOperationNode):
					graph.addGWBC(parents, sub_entities, prop, duration);
					break;
				case nameof(DisplacementOperationNode):
					graph.addDisplacement(parents, sub_entities, prop, duration);
					break;
				case nameof(LoadOperationNode):
					{
						var params_tmp = new BCApplicationWizardParameters((operation as LoadOperationNode).bc_application_parameters);
						graph.AddLoad(parents,
									  sub_entities, new List<EntityPiece>(), new List<EntityPiece>(), prop, duration, null, null, params_tmp);
						break;
					}
				case nameof(PFPOperationNode):
					{
						var pfp_props = new PFPApplicationProperties((operation as PFPOperationNode).PFPAppProps);
						var locations = new List<Point3D>((operation as PFPOperationNode).Locations);
						if (pfp_props.IsPattern)
						{
							//restore the previuos location to piece index dictionary
							var loc_to_pi_index = (operation as PFPOperationNode).LocationToPieceIndex.ToDictionary(entry => entry.Key, entry => entry.Value);
							graph.addPFPPatternToGraph(parents.ToList(), sub_entities.ToList(), locations, loc_to_pi_index, pfp_props, prop as PFPData, duration);
						}
						else
						{
							// A single placement takes the first sub entity and location; empty
							// lists throw here.
							graph.addPFPToGraph(sub_entities.First(), pfp_props, locations.First(), prop as PFPData, duration);
						}
						break;
					}
				case nameof(BoltOperationNode):
					{
						var bolt_props = new BoltApplicationProperties((operation as BoltOperationNode).BoltAppProps);
						var bolt_locations = new List<Point3D>((operation as BoltOperationNode).Locations);
						if (bolt_props.IsPattern)
						{
							//restore the previuos location to piece index dictionary
							var loc_to_pi_index = (operation as BoltOperationNode).LocationToPieceIndex.ToDictionary(entry => entry.Key, entry => entry.Value);
							graph.addBoltPatternToGraph(parents.ToList(),
													   sub_entities.ToList(), bolt_locations, loc_to_pi_index, bolt_props, prop as RS3BoltData, duration);
						}
						else
						{
							var params_tmp = new BCApplicationWizardParameters((operation as BoltOperationNode).bc_application_parameters);

							graph.addBoltToGraph(sub_entities.First(), bolt_props, bolt_locations.First(), prop as RS3BoltData, duration, params_tmp);
						}
						break;
					}
				case nameof(BeamOperationNode):
					{
						// A beam operation without a geometry child has no application properties,
						// so nothing is reapplied.
						if ((operation as BeamOperationNode).Children.Count < 1)
						{
							return;
						}
						var beam_apt = new BeamApplicationProperties(((operation as BeamOperationNode).Children.First() as BeamGeometryNode).BeamAppProps);
						graph.addBeamToGraph(parents.ToList(), sub_entities.ToList(),
										   beam_apt, prop as BeamData, duration);
						break;
					}
				case nameof(DynamicBCOperationNode):
					{
						var dyn_bc_prop = prop as DynamicBCData;
						if (dyn_bc_prop != null)
						{
							// Dynamic BCs take precedence; a property that is neither BC nor load
							// data is ignored.
							graph.addDynamicBC(parents, sub_entities, prop, duration, out string _);
							break;
						}
						var dyn_l_prop = prop as DynamicLoadData;
						if (dyn_l_prop != null)
						{
							graph.addDynamicLoad(parents, sub_entities, prop, duration);
						}
						break;
					}
			}
		}

		/// <summary>
		/// Propagate the geometries in the project to lowest level internal geometries.
		/// </summary>
		/// <param name="project">The project on which the propagation is applied</param>
		public bool PropagateGeometry(RS3Project project)
		{
			// Earlier imprints are cleared first so lookups from a previous run are not mixed with
			// the new results.
			project.RS3ModelGraph.clearImprinted();
			var imprinter = new BCPropagationImprintProcess(project);
			try
			{
				if (!imprinter.ProcessImprintsOnGeometries())
				{
					return false;
				}
				foreach (var result in imprinter.ProcessResults)
				{
					var imprinted_node = new EmbeddedImprintNode(Guid.NewGuid().ToString(),
							  result.Source,
							  result.ImprintedMesh, project.GeomGraph, result.ToHostMapping);
					imprinted_node.Role = "Geology";
					imprinted_node.UpdateVolume(result.Source.Volume);
					project.GeomGraph.addNode(imprinted_node);
					project.RS3ModelGraph.AddImprintedLookup(result.Source, imprinted_node);
					var comp_to_mtindex = result.ComponentsToTrianglesIndex;
					// Tunnel and RS2 split nodes are cut during imprinting, so their component to
					// triangle index has to be rebuilt against the new mesh.
					if (IsTunnelNode(result.Source) || result.Source is RS2SplittedNode)
					{
						comp_to_mtindex = RedefineComponentToMeshTrianglesIndexOnSpecialNode(result.Source, comp_to_mtindex, result.ImprintedMesh, result.ToHostMapping);
					}
					imprinted_node.Sub = new SubEntityList(imprinted_node, false, comp_to_mtindex, null);
				}
			}
			catch (Exception)
			{
				imprinter.Clear();
				return false;
			}
			return true;
		}

		private bool IsTunnelNode(LORRAVIA.GeometryNode a)
		{
			if (a == null)
			{
				return false;
			}

			if (!(a.Role == LORRAVIA.CAD3DGraph.EXCAVATION_ROLE))
			{
				return false;
			}

			//traverste upward until you check over or hit a tunnel
			var bfs_queue = new Stack<GeometryNode>();
			// Uses a stack, so the walk is depth-first despite the name; seen stops cycles between
			// excavation nodes.
			var seen = new HashSet<GeometryNode>();

			bfs_queue.Push(a);

			while (bfs_queue.Count > 0)
			{
				var currentNode = bfs_queue.Pop();
				seen.Add(currentNode); // Mark as visited
				IList<IGraphGeometryNode> parents = currentNode.GetNextParentGeometry();
				foreach (var parent in parents)
				{
					if (parent is TunnelGeometryNode)
					{
						return true; // Stop and return true if a tunnel is found
					}
					// Only climbs through excavation parents; a tunnel reached through any other
					// role is not found.
					if (!seen.Contains<IGraphGeometryNode>(parent) && parent.Role == LORRAVIA.CAD3DGraph.EXCAVATION_ROLE)
					{
						if (parent is GeometryNode parentGeometryNode)
						{
							bfs_queue.Push(parentGeometryNode); // Queue the parent for traversal
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Allows the user to define which entity in the rs3 model graph that the operation will be applied on
		/// </summary>
		/// <param name="operation">The operation to be applied on</param>
		public void PropagateSingleOperation(PropertyApplicatorNode operation)
		{
			var project = operation.GeomGraph.StagedProject as RS3Project;

			MeshMapping mapper = new MeshMapping();
			// Without imprinted geometry there is nothing to map onto, so the bc lookup is left
			// unchanged.
			if (!project.RS3ModelGraph.hasImprinted())
			{
				return;
			}
			var all_imprinted_sub = new List<EntityPiece>();
			var parent_nodes = operation.Parents;//this also contains imprinted nodes, as well as hiden in visibility tree imprinted nodes
			var all_sub_on_operation = operation.SubEntityPieces.Where((i) => i.EntityLevel == EntityLevel.FACE).ToList();
			var load_index = new Dictionary<string, List<int>>();
			var volume_index = new List<int>();
			var surface_index = new List<int>();
			var vertex_index = new List<int>();
			foreach (var p in parent_nodes)
			{
				var geom = p as GeometryNode;
				// Parents hidden from the visibility tree are skipped so their pieces are not
				// added twice alongside the visible nodes they mirror.
				if (geom == null || geom.hide_from_visibility_tree)
				{
					continue;
				}

				var imprinted_node = project.RS3ModelGraph.GetMapped(geom);
				var list = new List<EntityPiece>();
				// GetMapped returns the node itself when it has no imprint, so the operation's own
				// face pieces are reused unchanged.
				if (imprinted_node == geom)//not imprinted!
				{

					foreach (var sub in all_sub_on_operation)
					{
						if (sub.Node.UID == geom.UID)
						{
							list.Add(sub);
						}
					}
					var counter = all_imprinted_sub.Count;
					for (int i = 0; i < list.Count; i++)
					{
						volume_index.Add(counter);
						counter++;
					}
					all_imprinted_sub.AddRange(list);
					//then use the list to set load index
				}
				else if (imprinted_node is EmbeddedImprintNode)
				{
					var imp_node = imprinted_node as EmbeddedImprintNode;
					//mapping
					bool IsImnpactOrJointLoad = operation is LoadOperationNode && !((operation as LoadOperationNode).bc_application_parameters.mode == BCGeometryApplicationMode.Surface);
					// Non-load operations and loads without a search direction fall back to the X
					// axis for face mapping.
					Vector3D search_dir = (operation as LoadOperationNode)?.bc_application_parameters?.search_direction != null ? (operation as LoadOperationNode)?.bc_application_parameters?.search_direction : Vector3D.AxisX;
					list = mapper.MapFaces(geom, all_sub_on_operation, imp_node, IsImnpactOrJointLoad, search_dir);
					var counter = all_imprinted_sub.Count;
					for (int i = 0; i < list.Count; i++)
					{
						volume_index.Add(counter);
						counter++;
					}
					// Face pieces share volume_index across all parents, so after several parents
					// every face load index refers to the full accumulated list.
					all_imprinted_sub.AddRange(list);
				}
				else
				{
					continue;
				}

				foreach (var c in operation.Children)
				{
					if (c is BoundaryApplicationGeometryNode node)
					{
						switch (node.AppliedOn)
						{
							case EntityLevel.FACE:
								if (list.Count() > 0)
								{
									// This stores the shared volume_index list itself, not a copy;
									// later parents keep adding to the same list for every face
									// node.
									load_index[node.UID] = volume_index;
								}

								break;
							case EntityLevel.EDGE:
								var load_list_line = mapper.MapEdge(geom, (node.Entity) as MultiLinearPath,
													imprinted_node);
								if (load_list_line.Count() > 0)
								{
									var counterline = all_imprinted_sub.Count;
									for (int i = 0; i < load_list_line.Count; i++)
									{
										surface_index.Add(counterline);
										counterline++;
									}

									// surface_index and vertex_index are likewise shared across
									// parents and nodes, so an edge or vertex node's entry covers
									// pieces from every parent processed so far.
									load_index[node.UID] = surface_index;
									all_imprinted_sub.AddRange(load_list_line);
								}
								break;
							case EntityLevel.VERTEX:
								{
									var load_list_vertices = mapper.MapVertex(geom, (node.Entity) as FastPointCloud,
													   imprinted_node);

									if (load_list_vertices.Count() > 0)
									{
										var counterv = all_imprinted_sub.Count;
										for (int i = 0; i < load_list_vertices.Count; i++)
										{
											vertex_index.Add(counterv);
											counterv++;
										}

										load_index[node.UID] = vertex_index;

										all_imprinted_sub.AddRange(load_list_vertices);
									}
									break;
								}
						}
					}
				}
			}
			foreach (var c in operation.Children)
			{
				if (c is BoundaryApplicationGeometryNode)
				{
					var node = c as BoundaryApplicationGeometryNode;
					//Dictionary: boundary application node id-> (EntityPiece in the imprinted node, Index of the EntityPiece in the full list of the model)
					if (!project.RS3ModelGraph.bc_lookup.ContainsKey(node.UID) && all_imprinted_sub.Count != 0 && load_index.ContainsKey(node.UID))
					{
						project.RS3ModelGraph.bc_lookup[node.UID] = 
							new Tuple<List<EntityPiece>, List<int>>(all_imprinted_sub, load_index[node.UID]);
					}
				}
			}
		}

		public double TOL { get; private set; }

		/// <summary>
		/// Given an ordered list of entites, find all the top parents of these entities by looking
		/// at the graph form bottom up.
		/// </summary>
		/// <param name="bottoms">The list of bottom models</param>
		/// <param name="subs_on_geom">The list of sub-entities on the bottom models</param>
		/// <param name="geom">The query bottom model</param>
		/// <param name="GeomGraph">The bottom-up model graph</param>
		private List<EntityPiece> GetAncestorSubs(HashSet<GeometryNode> bottoms, List<EntityPiece> subs_on_geom, GeometryNode geom, RS3ModelGraph GeomGraph)
		{
			var ret_subs = new List<EntityPiece>();
			List<GeometryNode> LeafNodes = new List<GeometryNode> { geom };
			//heuristically, all nodes with fid attatched operation children should be added
			//for each leaffff node, search for the decedents with the fid boundaryapplicationgeom nodes
			var fids_to_targets = GeometryBoundaryMap.Create(new HashSet<GeometryNode>(bottoms));
			// Without a boundary map no ancestor faces can be resolved, so an empty list is
			// returned.
			if (fids_to_targets == null) { return ret_subs; }
			var fids_to_targets_dict = fids_to_targets.UID2IGN.ToDictionary(kv => kv.Key, kv => kv.Value);
			//try to map fid to a node, if a node is found add all model geom with excavation role to the mapping, 
			//if not found then map with one sub entity level up, skip the vertex and edge
			//stop when we hit the leaf node

			//heuristically, all eboundaryapplicationgeoms' subs belong to leaf nodes.
			var all_ancestor_subs = new HashSet<EntityPiece>();
			KeyedHashset<(string, int), (string, int)> concat_fids = default;
			KeyedHashset<(string, int), (string, int)> leaf_fid_to_graph_uidx = default;
			foreach (GeometryNode leafNode in LeafNodes)
			{
				var leafNodeTree = leafNode;

				HashSet<CAD3DNode> descenders = new HashSet<CAD3DNode>();
				leafNodeTree.CollectDescendants(descenders);

				var fid_nodes = descenders.OfType<FidMappedOperationNode>();
				var geom_nodes = descenders.OfType<GeometryNode>();
				// The short-circuit order matters: concat_fids must be filled before
				// MapFidsToEndNode reads it.
				if (fid_nodes.Any() && geom_nodes.Any() &&
					fid_nodes.ConcatFid2Uidx(out concat_fids) &&
					leafNodeTree.MapFidsToEndNode(fids_to_targets_dict,
								   concat_fids,
								   node => node is GeometryNode leaf && GeomGraph.IsModelLeaf(leaf),
								   out leaf_fid_to_graph_uidx))
				{
					// Only face pieces carry fids here; edge and vertex pieces are skipped.
					var decendant_subs = subs_on_geom.Where(pc => pc.EntityLevel == EntityLevel.FACE).OfType<EntityPiece>();
					foreach (var sub in decendant_subs)
					{
						if (!leaf_fid_to_graph_uidx.TryGetValue((leafNode.UID, sub.RefID), out var target_uidxs))
						{
							continue;
						}

						foreach ((var uid, var subid) in target_uidxs)
						{
							var target_node = GeomGraph.getNodeFromID(uid);
							if (target_node != null && target_node is GeometryNode)
							{
								var target_sub_ents = (target_node as GeometryNode).Sub.GetFaceEntityPieces(new List<int> { subid });

								all_ancestor_subs.AddRange(target_sub_ents);
							}
						}
					}
				}
			}


			return all_ancestor_subs.ToList();
		}

		private List<GeometryNode> GetParentsFromSubs(List<EntityPiece> ancestors, HashSet<GeometryNode> bottom)
		{
			var tops = new HashSet<GeometryNode>();
			foreach (var A in ancestors)
			{
				if (A.Node is GeometryNode)
				{
					tops.Add(A.Node as GeometryNode);
				}
			}

			// Keeps only owners that are also bottom nodes.
			tops.IntersectWith(bottom);
			return tops.ToList();
		}

		/// <summary>
		/// Gets all the subentities that lie on a specified geometry node
		/// </summary>
		/// <param name="subents">The list of subentities that is being queried on</param>
		/// <param name="g">The specified geometry node</param>
		private List<EntityPiece> GetSuentitiesOnGeom(List<EntityPiece> subents, GeometryNode g)
		{
			var sub_on_geom = new List<EntityPiece>(subents.Count());
			foreach (var sub in subents)
			{
				if (sub.Node == g)
				{
					sub_on_geom.Add(sub);
				}
			}
			return sub_on_geom;
		}

		private void GetAncestorsFromSubentitis(List<EntityPiece> subents)
		{

		}

		public void GoToBottom(CAD3DGraph graph, GeometryNode a)
		{
			if (a == null)
			{
				return;
			}
			// Nodes are marked before recursion so shared descendants are visited once; seen and
			// bottom must be set up before the first call.
			seen.Add(a);
			if (graph.GetIsExternalVolumeLeaf(a))
			{
				bottom.Add(a);
				return;
			}
			else
			{
				foreach (var child in a.Children)
				{
					// Descends two levels, through the operation child to its geometry, and only
					// follows excavation nodes.
					foreach (var grandchild in child.Children)
					{
						if (grandchild.Role == CAD3DGraph.EXCAVATION_ROLE && !seen.Contains<CAD3DNode>(grandchild))
						{
							GoToBottom(graph, grandchild as GeometryNode);
						}
					}
				}
			}

		}


		/// <summary>
		/// Propagates all the operations applied on Tunnel Sequence Operation Node and its ascendants.
		/// </summary>
		public void PropagateBCOperationsOnTunnels(RS3Project project)
		{
			var tunnelseqs = project.RS3ModelGraph.Nodes.Where((i) => i is TunnelSequenceOperationNode).Cast<TunnelSequenceOperationNode>().ToList();
			if (tunnelseqs.Count == 0)
			{
				return;
			}
			foreach (var operation in tunnelseqs)
			{
				PropagateBCOperationSingleTunnel(project, operation);
			}
		}

		/// <summary>
		/// Propagates the BC operations applied on the geometry that one tunnel sequence operation
		/// made.
		/// </summary>
		private void PropagateBCOperationSingleTunnel(RS3Project project, TunnelSequenceOperationNode tunnel_operation)
		{
			foreach (var geometry in tunnel_operation.Children.OfType<GeometryNode>().ToList())
			{
				foreach (var operation in geometry.Children.OfType<PropertyApplicatorNode>().ToList())
				{
					PropagateSingleOperation(operation);
				}
			}
		}

		/// <summary>
		/// Propagates a BC operation (all but tunnel sequence operation)
		/// </summary>
		public void PropagateBCOperations(RS3Project project)
		{
			//propagatie bc operations in bfs order
			if (project.RS3ModelGraph.hasImprinted())
			{
				var bc_applications = project.RS3ModelGraph.getBCLeaveOperations();
				foreach (var operation in bc_applications)
				{
					PropagateSingleOperation(operation);
				}
			}

			//tunnel bcs
			PropagateBCOperationsOnTunnels(project);
		}


		/// <summary>
		/// First produces a mapping from old one mt_index to component, and then it produces the inversion of this
		/// mapping to have the reverse mapping from components to one mt_index.
		/// New_mapping = component_to_mt_index compose mt_index_to_component = component_to_mt_index compose output_map
		/// by using both these mappings we build the new component_to_mt_index mapping.
		/// </summary>
		/// <param name="one">The geometry node</param>
		/// <param name="component_to_mt_index">The old component_to_one_mt_index mapping</param>
		/// <param name="output_mesh">The mesh after a cut operation</param>
		/// <param name="output_mapping">The mapping between the old one mt index to the cut mt index</param>
		private static KeyedHashset<int, int> RedefineComponentToMeshTrianglesIndexOnSpecialNode(
																			   GeometryNode one,
																			   KeyedHashset<int, int> component_to_mt_index,
																			   Mesh output_mesh,
																			   List<int> output_mapping)
		{
			// Builds a new component index per distinct (model face, imprinted component) pair,
			// numbered in first-seen order from 0, and maps each such index to the imprinted
			// triangles it covers.
			KeyedHashset<int, int> new_mapping = new KeyedHashset<int, int>();
			//first compute lmt -> component map with this information induce the reverse.
			//inverse is: component -> one_mt_indices
			var mt_indices_for_one = new List<int>();
			// Triangle indices of the source mesh are just 0..Ts.Count-1, so this list enumerates
			// every source triangle for the face lookup.
			var mt_index = 0;
			foreach (var tri in one.Sub.Mesh.Ts)
			{
				mt_indices_for_one.Add(mt_index);
				mt_index++;
			}
			var mapping_to_components = one.Sub.FacesOfTriangles(mt_indices_for_one);
			// Inverting gives, for each imprinted triangle index, the set of components that
			// claimed it.
			KeyedHashset<int, int> new_mapping_to_components = component_to_mt_index.InverseMap();
			var reverse_mapping = new Dictionary<Tuple<int, int>, int>();
			for (int j = 0; j < output_mesh.Triangles.Length; j++)
			{
				// output_mapping must have one entry per output triangle; a shorter list throws
				// here.
				int source_one_face_index = output_mapping[j]; //get the mt_index of the one mesh
				int model_component = mapping_to_components[source_one_face_index];
				var imprinted_comp_indx = new_mapping_to_components[j].ToList();
				//more than one component is possible if the imprinted triangle happens to be a edge or a vertex
				if (imprinted_comp_indx.Count == 1)
				{
					//only assigns implicit faces if the face fully contains the entire subface.
					var vertex_to_index_pair = new Tuple<int, int>(model_component, imprinted_comp_indx[0]);
					// Pairs are split by model face, so one imprinted component that spans two
					// source faces becomes two new components.
					if (!reverse_mapping.ContainsKey(vertex_to_index_pair))
					{
						int count = reverse_mapping.Count;
						reverse_mapping[vertex_to_index_pair] = count;
					}
					// Triangles that belong to zero or several components are never added, so they
					// end up in no component of the result.
					new_mapping.Add(reverse_mapping[vertex_to_index_pair], j);
				}
			}
			return new_mapping;
		}
	}
}
