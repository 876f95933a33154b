/*
 * Merges the unfiltered faces of the given pieces into one mesh with an octree, so points can be
 * snapped onto it. Query casts short segments both ways along a normal and returns the nearer hit
 * with true. If neither segment hits, it falls back to the nearest point on the mesh's bounding
 * curves, which it returns with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using Newtonsoft.Json;
using LORRAVIA;

namespace LORRAVIA
{
public class BoltMapping{
	private Mesh host_;
	List<ICurve> curves;
	public BoltMapping(List<EntityPiece> sub_ents)
	{
		var ent = new List<Entity>(sub_ents.Count);
		foreach (var piece in sub_ents)
		{
			var t_v = piece.GetUnfilteredFace();
			ent.Add(new Mesh(t_v.Item2, t_v.Item1));
		}
		var merger =  new MeshMerger(ent);
		host_ = merger.Result;
		// When no piece yields a mesh, host_ stays null and every Query returns (false, p).
		if (host_ == null) return;
		host_.Regen(0);
		host_.BuildOctree(1000);
		curves = Geometer.getBoundingCurves(host_);
	}
	public Tuple<bool, Point3D> Query(Point3D p, Vector3D n, double tol)
	{
		if (host_ == null)
			return new Tuple<bool, Point3D>(false, p);
		// Each segment has length tol, so only surface points within tol of p along ±n are found.
		Segment3D s1 = new Segment3D(p, p + tol * n);
		Segment3D s2 = new Segment3D(p, p - tol * n);
		var inter1 = host_.FindClosestTriangle(null, s1);
		var inter2 = host_.FindClosestTriangle(null, s2);
		double dist1 = double.MaxValue;

		double dist2 = double.MaxValue;
		if (inter1.Any())
			dist1 = inter1.First().IntersectionPoint.DistanceTo(p);
		if (inter2.Any())
			dist2 = inter2.First().IntersectionPoint.DistanceTo(p);

		// If both segments hit at equal distance, the second branch returns inter2's point.
		if (inter1.Any() && dist1 < dist2)
		return new Tuple<bool, Point3D>(true,
			(inter1.First().IntersectionPoint.Clone() as
			Point3D));
		
		else if (inter2.Any())
			return new Tuple<bool, Point3D>(true,
			(inter2.First().IntersectionPoint.Clone() as Point3D));
		if (curves ==  null)
			return new Tuple<bool, Point3D>(false, p);
		double dist = double.MaxValue;
		Point3D p3=new Point3D() ;
		foreach (var curve in curves)
		{
			double v;
			curve.ClosestPointTo(p, out v);
			var pp = curve.PointAt(v);
			var d = p.DistanceTo(pp);
			if (d < dist)
			{
				p3 = pp;
				dist = d;
			}
		}
			// A boundary-curve point within tol is returned in place of p, but the flag stays
			// false, so callers see an edge snap as a miss.
			if(dist< tol)
				return new Tuple<bool, Point3D>(false, p3);
		return new Tuple<bool, Point3D>(false, p);
	}

}
}
