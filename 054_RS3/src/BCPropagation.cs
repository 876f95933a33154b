using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using LORRAVIA;
using TunnelDesigner;

namespace RS3
{
	public partial class BCPropagation
	{
		/// <summary>
		/// Finds the triangles of the host's mesh that a tunnel support covers. For a sector (side)
		/// support these are the triangles whose centre meets the support's inflated surface, placed
		/// like the tunnel, when probed along the triangle normal; triangles of the piece's end faces
		/// on frontPlane and backPlane are left out. For a flat (face) support these are the triangles lying
		/// on frontPlane, the piece's front section.
		/// </summary>
		/// <param name="host">The tunnel piece</param>
		/// <param name="model">The support sequence</param>
		/// <param name="tol">How far a triangle may lie from the support surface or section</param>
		/// <param name="selectedFaces">The chosen triangles as one mesh over the host's vertices, in the order returned</param>
		/// <param name="face_to_component_id">The host's faces; an empty component_lookup starts with one component per face</param>
		/// <param name="component_lookup">Component id to mesh triangle ids; the chosen triangles of each component are moved to a new component</param>
		/// <param name="data">The placement of the tunnel</param>
		/// <param name="frontPlane">The piece's front section</param>
		/// <param name="backPlane">The piece's back section</param>
		/// <returns>The chosen triangles of host.Sub.Mesh, in triangle id order</returns>
		public List<IndexTriangle> GetTrianglesAndPointsOnModel(GeometryNode host, TestSequenceModel model, double tol,
			out List<Entity> selectedFaces, Dictionary<int, int> face_to_component_id, ref KeyedHashset<int, int> component_lookup,
			TunnelApplicationSettings data, Plane frontPlane, Plane backPlane)
		{
			var selected = new List<IndexTriangle>();
			selectedFaces = new List<Entity>();
			var mesh = host.Sub.Mesh;
			if (mesh?.Ts == null || mesh.Vs == null)
			{
				return selected;
			}

			Brep surface = null;
			if (model._bc_model is SectorBCModel)
			{
				Entity inflated = model.GetInflated()?.Clone() as Entity;
				if (inflated == null)
				{
					return selected;
				}
				OrientWithGlobalTransformationsAny(host.GeomGraph.GlobalOffset, ref inflated, data, tol);
				surface = inflated as Brep;
			}

			// The pieces are tessellated at 0.1 (TunnelSequenceOperationNode.perform), so a triangle
			// centre on a curved wall may lie that much inside the support surface.
			double reach = tol + 0.1;
			var mtids = new List<int>();
			for (int mt = 0; mt < mesh.Ts.Count; mt++)
			{
				IndexTriangle t = mesh.Ts[mt];
				Point3D a = mesh.Vs[t.V1], b = mesh.Vs[t.V2], c = mesh.Vs[t.V3];
				Vector3D normal = Vector3D.Cross(new Vector3D(a, b), new Vector3D(a, c));
				if (normal.IsZero)
				{
					continue;
				}
				normal.Normalize();
				Point3D centre = (a + b + c) / 3.0;
				bool on_front = Math.Abs(frontPlane.DistanceTo(centre)) < tol && Vector3D.AreParallel(normal, frontPlane.AxisZ, tol);
				if (surface == null)
				{
					if (!on_front)
					{
						continue;
					}
				}
				else
				{
					bool on_back = Math.Abs(backPlane.DistanceTo(centre)) < tol && Vector3D.AreParallel(normal, backPlane.AxisZ, tol);
					if (on_front || on_back)
					{
						continue;
					}
					if (!surface.FindClosestTriangle(null, new Segment3D(centre - reach * normal, centre + reach * normal)).Any())
					{
						continue;
					}
				}
				mtids.Add(mt);
				selected.Add(t);
			}
			if (selected.Count == 0)
			{
				return selected;
			}
			selectedFaces.Add(new Mesh(mesh.Vs.ToArray(), selected.ToArray()));

			if (component_lookup == null)
			{
				component_lookup = new KeyedHashset<int, int>();
			}
			if (component_lookup.Count == 0 && face_to_component_id != null)
			{
				foreach (int fid in face_to_component_id.Keys)
				{
					component_lookup.AddRange(fid, host.Sub.TrianglesOfFaces(new[] { fid }));
				}
			}
			// Each component the support reaches is split in two: the chosen triangles go to a new
			// component, so a later face never holds triangles both in and out of the support.
			KeyedHashset<int, int> owners = component_lookup.InverseMap();
			int next = component_lookup.Count > 0 ? component_lookup.Keys.Max() + 1 : 0;
			var split = new Dictionary<int, int>();
			foreach (int mt in mtids)
			{
				int owner = owners.TryGetValue(mt, out var cs) ? cs.Min() : -1;
				if (!split.TryGetValue(owner, out int moved_to))
				{
					moved_to = next++;
					split[owner] = moved_to;
				}
				if (owner >= 0)
				{
					component_lookup[owner].Remove(mt);
				}
				component_lookup.Add(moved_to, mt);
			}
			return selected;
		}
	}
}
