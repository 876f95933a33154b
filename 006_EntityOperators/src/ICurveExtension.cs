using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace EntityOperators {
	public static class ICurveExtension {
		/// <summary>
		/// Closed curve check func
		/// </summary>
		/// <param name="c"></param>
		/// <param name="tol"></param>
		/// <returns></returns>
		public static bool IsClosedICurve(this ICurve c, double tol = 1e-6) {
			if (c?.StartPoint == null || c.EndPoint == null) {
				return false;
			}
			// The distance is never negative, so Math.Abs does nothing here. The curve counts as
			// closed when its ends are closer than tol.
			return Math.Abs(c.StartPoint.DistanceTo(c.EndPoint)) < tol;
		}

		/// <summary>
		/// Convert to LinearPath
		/// </summary>
		/// <param name="ic"></param>
		/// <param name="expecting_closed_contour"></param>
		/// <param name="tol"></param>
		/// <returns></returns>
		public static LinearPath ToLinearPath(this ICurve ic, bool expecting_closed_contour = false, double tol = 1e-3) {
			LinearPath lp = null;
			if (ic == null) {
				return null;
			}

			if (ic is LinearPath) {
				// An existing LinearPath is rebuilt from its own vertex array and is not
				// regenerated with tol.
				lp = new LinearPath((ic as LinearPath).Vertices);
			} else {
				var crv = ic.GetNurbsForm() as Curve;
				if (crv == null) {
					return null;
				}
				// tol is the tessellation tolerance for Regen, so a smaller value gives more
				// vertices.
				crv.Regen(tol);
				if (crv.Vertices == null) {
					return null;
				}
				// When a closed result is expected and the ends are more than 1e-6 apart, the last
				// vertex is snapped onto the first.
				if (expecting_closed_contour && crv.Vertices.Length > 1) {
					var pt = crv.Vertices.First();
					var last_pt = crv.Vertices.Last();
					const double CLOSED_CONTOUR_THRESHOLD = 1e-6;
					if (CLOSED_CONTOUR_THRESHOLD < Math.Abs(pt.DistanceTo(last_pt))) {
						Custom.UpdateCoordinates(last_pt, pt);
					}
				}
				lp = new LinearPath(crv.Vertices);
			}
			return lp;
		}

		/// <summary>
		/// Convert to LinearPath
		/// </summary>
		/// <param name="ics"></param>
		/// <param name="expecting_closed_contour"></param>
		/// <param name="tol"></param>
		/// <returns></returns>
		public static List<LinearPath> ToLinearPath(this IList<ICurve> ics, bool expecting_closed_contour = false, double tol = 1e-3) {
			if (ics == null) {
				return null;
			}
			// Curves that cannot be converted are dropped, so the result can be shorter than the
			// input and its indices may not match.
			return ics.Select(ic => ic.ToLinearPath(expecting_closed_contour, tol)).Where(lp => lp != null).ToList();
		}

		/// <summary>
		/// Nearest point to input point
		/// </summary>
		/// <param name="ic"></param>
		/// <param name="pt"></param>
		/// <returns></returns>
		public static Point3D NearestPointTo(this ICurve ic, Point3D pt) {
			if (ic == null || pt == null) {
				return null;
			}

			var length = 0.0;
			// The out value is a curve parameter, which PointAt then turns back into a point.
			ic.ClosestPointTo(pt, out length);
			return ic.PointAt(length);
		}
	}
}
