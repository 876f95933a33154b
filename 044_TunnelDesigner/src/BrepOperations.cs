/*
 * Provides Eyeshot geometry helpers for tunnel shapes. The static pair repairs Breps whose faces
 * lack parametric or tessellation data. Other methods build a rectangular region from a surface's
 * parameter-domain corners, sweep a transformed profile copy into a Brep, and test a profile's
 * winding around a center point. GetBackFaceRegion chains GetBackFace and ConvertFaceToRegion,
 * using Geometer's boundary-loop extraction.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TunnelDesigner
{
	public class BrepOperations
	{
		#region "Static functions"

		/// <summary>
		/// A null entity returns false, so Rebuild leaves it alone; a Brep with no faces, or any
		/// face missing either data set, returns true.
		/// </summary>
		public static bool NeedRebuild(Brep ent)
		{
			if (null == ent) { return false; }
			var faces = ent.Faces;
			if (null == faces || 0 == faces.Length) { return true; }
			foreach (var fce in faces)
			{
				if (null == fce.Parametric) { return true; }
				if (null == fce.Tessellation) { return true; }
			}
			return false;
		}

		public static void Rebuild(ref Brep ent, double tol)
		{
			// Returns early when every face is complete or the entity is null, so Regen and
			// Rebuild never see null.
			if (!NeedRebuild(ent)) { return; }
			ent.Regen(tol);
			ent.Rebuild(tol, false);
		}

		#endregion
		public Entity BuildBeamAuxRegion(ICurve outer)
		{
			Region reg = new Region(outer);
			Surface surf = reg.ConvertToSurface();

			// define domains
			double
				u0 = surf.DomainU.t0,
				v0 = surf.DomainV.t0,
				u1 = surf.DomainU.t1,
				v1 = surf.DomainV.t1;

			// The rectangle spans the whole surface domain, not the outline of outer; the cloned
			// first point closes the four-corner loop.
			List<Point3D> spat = new List<Point3D>();
			Point3D p0 = surf.PointAt(u0, v0); //start
			Point3D p1 = surf.PointAt(u1, v0); //next u
			Point3D p2 = surf.PointAt(u1, v1); //close (u,v)
			Point3D p3 = surf.PointAt(u0, v1); //close


			spat.Add(p0);
			spat.Add(p1);
			spat.Add(p2);
			spat.Add(p3);
			spat.Add((spat.First())?.Clone() as Point3D);

			LinearPath lp = new LinearPath(spat);

			var plane = reg.Plane;
			return new Region(lp, plane);

		}
		public Brep BuildAuxSurface(ICurve outer, ICurve path, Transformation tr, TunnelPathType pathtype, PlaneOrientation draw_plane, double brep_tol)
		{
			// Cloning keeps the caller's curve from being transformed.
			outer = (outer as Entity).Clone() as ICurve;
			(outer as Entity)?.TransformBy(tr);
			(outer as Entity)?.Regen(0.0001);
			sweepMethodType sweep_meth = sweepMethodType.Rmf;
			sweep_meth = Aux.GetSweepMethod(path.StartTangent, draw_plane);

			return outer.SweepAsBrep(path, brep_tol, sweep_meth);

		}
		public bool IsOrientedClockwise(ICurve profile, Point3D center, Plane vv = null)
		{
			var view_vec = Plane.XY;
			if (vv != null) view_vec = vv;
			if ((profile as Entity).Vertices == null) (profile as Entity).Regen(0.01);
			var verts = (profile as Entity).Vertices.ToList();

			// A straight profile is tested as the triangle start, end, center; if those points are
			// collinear, it counts as clockwise.
			if (profile.IsLinear(0.01, out var seg) && verts.Count >= 2)
			{
				var start = verts.First();
				var end = verts.Last();

				var test_lp = new LinearPath(new List<Point3D> { start, end, center, start });
				test_lp.Regen(0.01);

				if (test_lp.IsLinear(0.01, out var line)) return true;
				return test_lp.IsOrientedClockwise(view_vec);
			}

			// An open profile is closed through center and back to its first vertex.
			if (!profile.IsClosed)
			{
				verts.Add(center.Clone() as Point3D);
				verts.Add(verts.First());
			}

			var lp = new LinearPath(verts);
			lp.Regen(0.01);
			return lp.IsOrientedClockwise(view_vec);
		}
		/// <summary>
		/// Yields the last face, or null for a null or faceless Brep.
		/// </summary>
		private Brep.Face GetBackFace(Brep v)
		{
			if (null == v || 0 == v.Faces.Length) return null;
			if (2 != v.Faces.Where(i => i.Surface is PlanarSurf).Count() && !((v.Faces.Last()).Surface is PlanarSurf))
			{
				if (v.Faces.Any()) return v.Faces.Last();
				return null;
			}
			return v.Faces.Last();
		}
		private Region ConvertFaceToRegion(Brep.Face surf)
		{
			// Only a face tessellated as exactly one mesh converts; its boundary loops become the
			// region's curves.
			if (null == surf || 1 != (surf.Tessellation).Length) return null;
			var curves = Geometer.getBoundingCurvesManifold(surf.Tessellation.First());
			if (null == curves || 1 > curves.Count) return null;
			return new Region(curves);
		}
		public Region GetBackFaceRegion(Brep v)
		{
			return ConvertFaceToRegion(GetBackFace(v));
		}
	}
}
