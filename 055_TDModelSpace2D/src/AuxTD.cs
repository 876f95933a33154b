/*
 * Flattens planar curves onto the world XY plane at a chosen origin. The curve's plane is found
 * with TryGetPlaneZUp or, for a list, IsICurvesPlanar; an Align3D maps it onto XY;
 * TruncateICurveToXY then rebuilds each curve type with Z set to zero. Failures return null
 * (single curve) or an empty list, and exceptions are swallowed.
 */
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using System;
using System.Collections.Generic;
using System.Linq;
using static TDModelSpace2D.AuxMaterial;

namespace TDModelSpace2D
{
    public static class AuxTD
    {
	    public static ICurve ToXY(this ICurve c)
	    {
        return ToXY(c, Point3D.Origin);
      }
 

      /// <summary>
      /// Transforms the passed entity itself before truncation. For a curve lying in z = 5, pln is
      /// Plane.XY, so the alignment is only a shift by originXY, and the truncation then drops the
      /// remaining Z.
      /// </summary>
      public static ICurve ToXY(this ICurve c, Point3D originXY)
	    {
        
        try
        {
          if (!TryGetPlaneZUp(c, 1.0E-6, out Plane pln, out Vector3D dr))
          {
            return null;
          }

          Plane plnFrom = pln;
          Plane plnToXY = Plane.XY;
          plnToXY.Origin = originXY;
          plnToXY.UpdateEquation();
          Align3D algnXY = new Align3D(plnFrom, plnToXY);

          //transform to XY
          (c as Entity)?.TransformBy(algnXY);

          return TruncateICurveToXY(c);
        }
        catch (Exception)
        {
        }
        return null;
      }


		public static IList<ICurve> ToXY(this IList<ICurve> cs)
		{
			return ToXY(cs, Point3D.Origin);
		}
		public static IList<ICurve> ToXY(this IList<ICurve> cs, Point3D originXY)
    {
        try
        {
			List<ICurve> lICurves = new List<ICurve>();

              if (!IsICurvesPlanar(cs, out Plane pln , 1.0E-6))
              {
					return lICurves;
              }
              // This cast throws for any curve that is not an Entity, and the catch then returns
              // an empty list.
              Entity[] ents = cs.Cast<Entity>().ToArray();
              Vector3D pln0 = new Vector3D(pln.Equation.X, pln.Equation.Y, pln.Equation.Z);
              pln0.Normalize();
              // Curves whose plane is already horizontal skip the alignment and are only
              // truncated. The rest are moved through a temporary block reference, and exploding
              // it yields the transformed entities.
              if (!Vector3D.AreParallel(pln0, Vector3D.AxisZ))
              {
                  Block b = new Block("TmpBlock");
                  b.Entities.AddRange(ents);
                  BlockKeyedCollection bkc = new BlockKeyedCollection();
                  bkc.Add(b);

                  Plane plnFrom = pln;
                  Plane plnToXY = Plane.XY;
                  plnToXY.Origin = originXY;
                  plnToXY.UpdateEquation();
                  Align3D algnXY = new Align3D(plnFrom, plnToXY);

                  BlockReference brTmp = new BlockReference(b.Name);
                  brTmp.TransformBy(algnXY);

                  ents = brTmp.Explode(bkc, true, false, null);
              }

              foreach (Entity itm in ents)
              {
                 if (itm == null)
                 {
                     continue;
                 }
                 // The layer of each source entity is copied to its flattened result.
                 ICurve icTrunc = TruncateICurveToXY(itm as ICurve);
                 (icTrunc as Entity).LayerName = itm.LayerName;
                 lICurves.Add(icTrunc);
              }

              return lICurves;
        }
        catch (Exception)
        {
        }
        return new List<ICurve>();
    }
    


    // remove the Z Dim
    private static ICurve TruncateICurveToXY(ICurve c)
    {
      // Two XY arcs share the centre and endpoints but run in opposite directions. The one passing
      // nearest the original midpoint keeps the same sweep, so the short arc and the long arc are
      // not confused.
      if (c is Arc ac)
      {
        var ca = new Arc(Plane.XY, ac.Center, ac.StartPoint, ac.EndPoint);
        var cb = new Arc(Plane.XY, ac.Center, ac.EndPoint, ac.StartPoint);
        var p = ac.MidPoint.Clone() as Point3D;
        ca.ClosestPointTo(p, out double p1);
        cb.ClosestPointTo(p, out double p2);
        var d1 = Point3D.DistanceSquared(p, ca.PointAt(p1));
        var d2 = Point3D.DistanceSquared(p, cb.PointAt(p2));
        return d1 < d2 ? (ICurve)ca : cb;
      }

      if (c is Circle ci)
      {
        return new Circle(Plane.XY, ci.Center, ci.Radius);
      }
      
      if (c is EllipticalArc eAc)
      {
        // Same direction test as for arcs: the last argument flips direction, and the reference
        // point is taken at half the arc length.
        var ca = new EllipticalArc(FlatPlane(eAc.Plane), eAc.Center, eAc.RadiusX, eAc.RadiusY, eAc.StartPoint, eAc.EndPoint, false);
        var cb = new EllipticalArc(FlatPlane(eAc.Plane), eAc.Center, eAc.RadiusX, eAc.RadiusY, eAc.StartPoint, eAc.EndPoint, true);

        eAc.GetParamFromLength(eAc.Length() / 2, out double par);

        var p = eAc.PointAt(par);


        ca.ClosestPointTo(p, out double p1);
        cb.ClosestPointTo(p, out double p2);
        var d1 = Point3D.DistanceSquared(p, ca.PointAt(p1));
        var d2 = Point3D.DistanceSquared(p, cb.PointAt(p2));
        return d1 < d2 ? (ICurve)ca : cb;
      }

      if (c is Ellipse el)
      {
        return new Ellipse(FlatPlane(el.Plane), el.Center, el.RadiusX, el.RadiusY);
      }

      if (c is Curve cc)
      {
        // Z is zeroed but each weight W is kept. The knot array is cloned so the new curve does
        // not share it with the source.
        var pAy = new List<Point4D>(cc.ControlPoints.Count());
        foreach (var pt in cc.ControlPoints)
        {
          pAy.Add(new Point4D(pt.X, pt.Y, 0, pt.W));
        }

        return new Curve(cc.Degree, (double[])cc.KnotVector.Clone(), pAy.ToArray());
      }

      // Composite curves are flattened piece by piece. Pieces that become null are dropped.
      if (c is CurveEx || c is CompositeCurve)
      {
        return ToCompositeCurveXY(c.GetIndividualCurves());
      }

      // Fallback for other types: their regenerated vertices are flattened. A LinearPathEx goes
      // straight to a LinearPath without near-point removal.
      List<Point3D> icu = (c as Entity)?.Vertices?.ToList() ?? new List<Point3D>();

      List<Point3D> cpts = new List<Point3D>();
      foreach (Point3D pt in icu)
      {
        cpts.Add(new Point3D(pt.X, pt.Y, 0));
      }

      if (c is LinearPathEx)
      {
        return new LinearPath(cpts);
      }
      return ToICurveFromPoints(c, cpts);
    }

    /// <summary>
    /// Keeps only the X and Y parts of the axes and places the plane at the world origin.
    /// </summary>
    private static Plane FlatPlane(Plane p)
    {
      return new Plane(Point3D.Origin, new Vector3D(p.AxisX.X, p.AxisX.Y, 0), new Vector3D(p.AxisY.X, p.AxisY.Y, 0));
    }

    private static ICurve ToICurveFromPoints(ICurve c, IList<Point3D> cpts)
    {
      IList<Point3D> cpts_nr = PointsRmNearPoints(cpts);
      // Fewer than two distinct points cannot form a curve, so null is returned.
      if (cpts_nr == null || cpts_nr.Count() < 2)
      {
        return null;
      }

      if (c is LinearPath)
      {
        return new LinearPath(cpts_nr);
      }

      if (c is Line)
      {
        // A line keeps only the first and last remaining points.
        return new Line(cpts_nr.First(), cpts_nr.Last());
      }

      if (c is NurbsBase)
      {
        return Curve.CubicSplineInterpolation(cpts_nr, false);
      }

      return new LinearPath(cpts_nr);
    }

    private static ICurve ToCompositeCurveXY(IList<ICurve> crvs)
		{
			List<ICurve> c2 = new List<ICurve>(crvs.Count);
			foreach(ICurve c in crvs)
			{
				ICurve c3 = TruncateICurveToXY(c);
				if (c3 != null)
				{
				    c2.Add(c3);
				}
			}
          return new CompositeCurve(c2, true);
    }

    public static IList<Point3D> PointsRmNearPoints(IList<Point3D> pts)
		{
			double minDistanceSquared;
			IList<Point3D> collection;
            try
            {
              // Empty input returns null; null input throws and yields an empty list.
              if (!pts.Any<Point3D>() || pts.Count<Point3D>() < 2)
              {       
                return null;
              }

              minDistanceSquared = double.MaxValue;
              for (int i = 0; i < pts.Count<Point3D>() - 1; i++)
              {
                minDistanceSquared = Math.Min(Point3D.DistanceSquared(pts[i + 0], pts[i + 1]), minDistanceSquared);
              }
              // A pair is kept whenever its squared gap is at least the threshold. Since the
              // threshold is at most 1% of the smallest gap unless that gap is under 1e-10, in
              // practice only gaps below 1e-12 are removed. Example: squared gaps 1 and 0 give
              // threshold 1e-12, so the duplicate is dropped.
              double threshold = Math.Max(minDistanceSquared * 0.01, 1E-12);
              List<Point3D> list = new List<Point3D>(pts.Count<Point3D>())
              {
                pts.First<Point3D>().Clone() as Point3D
              };
              // Each point is compared with its original predecessor, not with the last point
              // kept.
              for (int j = 0; j < pts.Count<Point3D>() - 1; j++)
              {
                if (Point3D.DistanceSquared(pts[j], pts[j + 1]) >= threshold)
                {
                  list.Add(pts[j + 1].Clone() as Point3D);
                }
              }
              collection = list;
            }
            catch (Exception)
            {
              collection = new List<Point3D>();
            }
            return collection;
		}

		public static bool IsICurvesPlanar(IList<ICurve> cs, out Plane pln, double tol)
		{
			Segment3D segment3D = null;
			pln = null;
			try
			{
				ICurve curve = null;
				List<ICurve> curves = new List<ICurve>();//size=0
				List<Plane> planes = new List<Plane>();
				foreach (ICurve c in cs)
				{
					// Points and straight curves have no plane of their own. They are set aside
					// and checked against the plane found from the other curves.
					if (c.IsPoint || c.IsLinear(tol, out segment3D))
					{
						curves.Add(c);
					}
					else if (!c.IsPlanar(tol, out Plane plane))
					{
						return false;
					}
					else
					{
						curve = curve ?? c;
						planes.Add(plane);
					}
				}
				// Only degenerate curves: a plane is fitted to their vertices instead.
				if (!planes.Any<Plane>() && !curves.Any<ICurve>())
				{
					return false;
				}
				if (!planes.Any<Plane>())
				{
					return AuxTD.IsDegenerateICurvesPlanar(curves, out pln, tol);
				}
				pln = planes.First<Plane>();
				foreach (Plane p in planes)
				{
					if (!AuxTD.IsSamePlane(pln, p))
					{
						pln = null;
						return false;
					}
				}
				foreach (ICurve c2 in curves)
				{
					if (!c2.IsInPlane(pln, tol))
					{
						pln = null;
						return false;
					}
				}
				// The returned plane comes from the first non-linear curve, reoriented so its Y
				// axis points up.
				return AuxTD.TryGetPlaneZUp(curve, tol, out pln, out Vector3D _);
			}
			catch (Exception)
			{
			}
			return false;
		}

		public static bool IsDegenerateICurvesPlanar(IList<ICurve> cs, out Plane pln, double tolSQ = 1E-09)
		{
			pln = null;
			try
			{
				List<Point3D> vertices = new List<Point3D>();
				foreach (ICurve c in cs)
				{
					// Entities without vertices are regenerated with a chord tolerance of one
					// hundredth of their length.
					if ((c as Entity)?.Vertices == null)
					{
						(c as Entity)?.Regen(c.Length() / 100.0);
					}
					if (c is Entity)
					{
						Entity entity = c as Entity;
						if (entity.Vertices.Any<Point3D>())
						{
							vertices.AddRange((c as Entity)?.Vertices);
						}
					}
				}
				if (!vertices.Any<Point3D>())
				{
					return false;
				}
				pln = Utility.FitPlane(vertices);
				foreach (Point3D p in vertices)
				{
					// tolSQ is compared with the squared distance. The default 1e-9 allows about
					// 3.2e-5 of deviation from the fitted plane.
					if (Point3D.DistanceSquared(pln.PointAt(pln.Project(p)), p) > tolSQ)
					{
						pln = null;
						return false;
					}
				}
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

        public static bool IsSamePlane(Plane p, Plane q)
        {
		  if (p.Equals(q))
		  {
		      return true;
		  }
          Vector3D pNormal = new Vector3D(p.Equation.X, p.Equation.Y, p.Equation.Z);
          pNormal.Normalize();
          Vector3D qNormal = new Vector3D(q.Equation.X, q.Equation.Y, q.Equation.Z);
          qNormal.Normalize();
          // Distance from q's origin to its foot on p. Parallel normals alone would accept offset
          // parallel planes.
          double originDistance = p.PointAt(p.Project(q.Origin)).DistanceTo(q.Origin);

          return (Vector3D.AreParallel(pNormal, qNormal) && originDistance < 1E-09);
        }

		public static bool TryGetPlaneZUp(this ICurve c, double tol, out Plane pln, out Vector3D dr)
		{
			pln = null;
			dr = new Vector3D(0, 0, 0);
			Plane cPlane;
			if (!c.IsPlanar(tol, out cPlane))
			{
				return false;
			}
			Vector3D unitVec = new Vector3D(cPlane.Equation.X, cPlane.Equation.Y, cPlane.Equation.Z);
			unitVec.Normalize();
			Point3D origPnt = Point3D.Origin;
			// Z is tested before Y and X. For axis-aligned normals, a world plane through the
			// origin is returned, and dr holds the offset from the world origin to the curve's
			// plane.
			if (Vector3D.AreParallel(unitVec, Vector3D.AxisZ))
			{
				pln = Plane.XY;
				dr = new Vector3D(origPnt, cPlane.PointAt(cPlane.Project(origPnt)));
				return true;
			}
			if (Vector3D.AreParallel(unitVec, Vector3D.AxisY))
			{
				pln = Plane.XZ;
				dr = new Vector3D(origPnt, cPlane.PointAt(cPlane.Project(origPnt)));
				return true;
			}
			if (Vector3D.AreParallel(unitVec, Vector3D.AxisX))
			{
				pln = Plane.YZ;
				dr = new Vector3D(origPnt, cPlane.PointAt(cPlane.Project(origPnt)));
				return true;
			}
			try
			{
				// World Z projected into the plane gives the up direction U. Example: normal
				// (0.707, 0.707, 0) gives U = (0, 0, 1) and V = U × n = (-0.707, 0.707, 0).
				Point2D axZPnt = cPlane.Project(cPlane.Origin + Vector3D.AxisZ);
				Vector3D U = new Vector3D(cPlane.Origin, cPlane.PointAt(axZPnt));
				U.Normalize();
				Vector3D V = Vector3D.Cross(U, unitVec);
				V.Normalize();
				// V becomes the local X axis and U the local Y axis, so the plane's Y points as
				// far upward as the plane allows.
				pln = new Plane(cPlane.Origin, V, U);
				dr = new Vector3D(origPnt, pln.Origin);
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
  }
}
