/*
 * Static geometry and project helpers for a tunnel designer built on the Eyeshot CAD library. They
 * turn input curves into split composite profiles, pick regeneration tolerances from edge lengths,
 * place 2D profiles onto a 3D path and sweep them, find centroids and self-intersections, and look
 * up material and support properties by ID. Most tolerances come from MinEdgeLengthEstimate or
 * MinEdgeLength, which may regenerate sub-curves that have no vertices yet, as a side effect.
 * ResetRegions places a profile with From2DTo3D before sweeping it, and GetSweepMethod applies the
 * same draw-plane rules to pick the sweep frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Region = devDept.Eyeshot.Entities.Region;
namespace TunnelDesigner
{
    /// <summary>
    /// Every member is static, and LabelFont is the only state, so the helpers can be called in any
    /// order.
    /// </summary>
    public class Aux
    {
        /// <summary>
        /// One shared bold 8.25-point font instance; callers reuse it rather than creating their
        /// own.
        /// </summary>
        public static Font LabelFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);

        /// <summary>
        /// Rebuilds each input curve as a degree-2 NURBS, splits it where the rays toward
        /// insertion_pts cross it, and wraps the pieces in a CompositeCurve. Each input overwrites
        /// profile, so the result comes from the last curve processed, or null if the first one
        /// throws.
        /// </summary>
        public static ICurve GetCurveFromBCModel(List<ICurve> cs, out double tol,
            IList<Vector3D> insertion_pts)
        {
            ICurve profile = null;
            // -1 marks "not set yet", so the first curve's tolerance is taken as is and later
            // curves can only lower it.
            tol = -1;
            try
            {
                // This assumes 2D tunnel representation. This means we don't consider the tunnel axis coordinates in 3D
                Transformation tr_global = new Rotation(Math.PI / 2, Vector3D.AxisX);
                foreach (ICurve c in cs)
                {
                    Point3D[] verts = (c as Entity).Vertices;
                    // Uses one hundredth of the average vertex spacing. For example, an estimate
                    // of 0.5 gives an approximation tolerance of 0.005.
                    double input_tol = MinEdgeLengthEstimate(c) / 100.0;
                    tol = tol < 0 ? input_tol : Math.Min(input_tol, tol);
                    // The curve is refitted through its current vertices, so the result follows
                    // the tessellation rather than the exact source geometry.
                    Curve nurbs = Curve.GlobalApproximation(verts, 2, input_tol);
                    ICurve[] splittered_curves = nurbs.SplitAtDiscontinuities(false);
                    Entity nurbs_e = nurbs as Entity;
                    // Regenerates with the running minimum tol, not this curve's input_tol, so a
                    // fine earlier curve also refines later ones.
                    nurbs_e.Regen(tol);
                    // The bounding-box centre acts as the ray origin, which assumes the ray from
                    // the centre meets the profile.
                    var midpt = (nurbs_e.BoxMax + nurbs_e.BoxMin) / 2;
                    foreach (Vector3D pt in insertion_pts)
                    {
                        // Each insertion direction is rotated +90° about X and then scaled to a
                        // 10000-unit segment, so the segment reaches the profile for any
                        // reasonable tunnel size.
                        Line cs2B = new Line(midpt, midpt + tr_global * pt * 10000);
                        Point3D[] inter_pts = nurbs.IntersectWith(cs2B);
                        // First() throws when the ray misses the curve; the outer catch then ends
                        // the whole method with whatever profile was already set.
                        Point3D inter_pt = inter_pts.First();
                        List<ICurve> cs2cSource = new List<ICurve>();
                        List<ICurve> cs2cAux = new List<ICurve>();
                        cs2cSource.AddRange(splittered_curves);
                        foreach (ICurve entry in cs2cSource)
                        {
                            // A piece is split only when both halves are longer than 0.01, which
                            // avoids creating slivers when the hit lands near an existing joint.
                            if ((entry as Curve).SplitBy(inter_pt, out ICurve c1, out ICurve c2) && c1.Length() > 0.01 && c2.Length() > 0.01)
                            {
                                cs2cAux.Add(c1);
                                cs2cAux.Add(c2);
                            }
                            else
                            {
                                cs2cAux.Add(entry);
                            }
                        }
                        // The split pieces replace the working set, so the next insertion
                        // direction splits the already-split pieces.
                        splittered_curves = cs2cAux.ToArray();
                    }
                    profile = new CompositeCurve(splittered_curves);
                }
            }
            catch (Exception) { }
            return profile;
        }

        /// <summary>
        /// Picks a tolerance that suits the entity type before calling Regen. Null entities and
        /// entities whose RegenMode is None are left untouched.
        /// </summary>
        public static void Regen(Entity c)
        {
            // assume regenerated already. Regenerating composite curves will create an error
            if (c == null || c.RegenMode == regenType.None)
                return;

            // Polylines and meshes already hold explicit vertices, so only a missing bounding box
            // is filled in.
            if (c is LinearPath || c is Mesh)
            {
                if (c.BoxMin == null)
                    c.UpdateBoundingBox(null);
                return;
            }

            if (c is ICurve)
            {
                // Uses 1% of the estimated edge length. For example, an estimate of 2.0 gives
                // Regen(0.02).
                var tol = Aux.MinEdgeLengthEstimate(c as ICurve);
                tol *= 0.01;
                c.Regen(tol);
                return;
            }

            // When the bounding box is missing, the relative epsilon is scaled by the box
            // diagonal, so the tolerance grows with the model size. When the box exists, the
            // unscaled value is used.
            double eps = Geometer.RELATIVE_EPSILON;
            if (c.BoxMin == null)
            {
                c.UpdateBoundingBox(null);
                eps *= c.BoxSize.Diagonal;
            }

            // https://forum.devdept.com/viewtopic.php?f=38&t=1371
            c.Regen(eps);
        }

        /// <summary>
        /// Converts each input curve into a CompositeCurve split at the given points (after
        /// projecting them and applying tr_global) and returns one result per input, in the same
        /// order. If an exception occurs, processing stops and the curves finished so far are
        /// returned.
        /// </summary>
        public static List<ICurve> ICurve2CompositeCurve(List<ICurve> cs, out double tol,
            Transformation tr_global, IList<Vector3D> insertion_pts, Point3D ref_point, IList<Vector3D> points)
        {
            List<ICurve> cls_crvs = new List<ICurve>();
            tol = -1;
            // Both halves of a split must be longer than 0.1. Otherwise the piece is kept whole.
            double min_len = 0.1;
            try
            {
                // This assumes 2D tunnel representation. This means we don't consider the tunnel axis coordinates in 3D
                foreach (ICurve c in cs)
                {
                    // The entity's existing vertices are preferred. If there are none, the
                    // original curve c is regenerated at 1e-9, which changes the input entity
                    // itself.
                    Point3D[] verts = (c as Entity).Vertices;
                    // instead of regenerating, use the input geometry's internal verts
                    if (verts == null)
                    {
                        (c as Entity).Regen(1e-9);
                        verts = (c as Entity).Vertices;
                    }
                    // clone the curve, otherwise we regen the model global curve :(
                    var regen_curve = (c as Entity).Clone() as ICurve;
                    // The tolerance is measured on a clone, because MinEdgeLength may regenerate
                    // sub-curves and must not change the model's curve.
                    var input_tol = MinEdgeLength(regen_curve) / 100.0;

                    tol = tol < 0 ? input_tol : Math.Min(input_tol, 1e-9);
                    // Clamps the approximation tolerance to at least 1e-9. For example, 2e-11
                    // becomes 1e-9.
                    if (input_tol < 1e-9)
                        input_tol = 1e-9;

                    ICurve cls_crv = null;
                    ICurve[] splittered_curves = null;
                    // Polylines are kept exactly, as a cloned single piece; all other curves are
                    // refitted as degree-2 NURBS and split at discontinuities.
                    if (c is LinearPath)
                    {
                        cls_crv = (c as Entity).Clone() as LinearPath;
                        splittered_curves = new ICurve[1] { cls_crv };
                    }
                    else
                    {
                        cls_crv = Curve.GlobalApproximation(verts, 2, input_tol);
                        splittered_curves = (cls_crv as Curve).SplitAtDiscontinuities(false);
                        (cls_crv as Entity).Regen(input_tol);
                    }

                    List<Point3D> pts = new List<Point3D>();

                    // Points are flattened to z = 0 before tr_global is applied. For example, (3,
                    // 4, 7) becomes (3, 4, 0).
                    if (points != null)
                    {
                        foreach (Vector3D pt in points)
                            pts.Add(new Point3D(pt.X, pt.Y, 0));
                    }

                    foreach (Point3D pt in pts)
                    {
                        var insertion_pts_impl = new Point3D[1] { tr_global * pt };
                        if (insertion_pts_impl != null && (insertion_pts_impl == null || insertion_pts_impl.Length >= 1))
                        {
                            var cs2cAux = new List<ICurve>();
                            var cs2cSource = new List<ICurve>();
                            foreach (Point3D p in insertion_pts_impl)
                            {
                                // Every current piece is tested against the point, and cs2cSource
                                // collects the next generation of pieces.
                                cs2cAux.AddRange(splittered_curves);
                                foreach (ICurve entry in cs2cAux)
                                {
                                    entry.ClosestPointTo(p, out double paramAt);
                                    var ptAt = entry.PointAt(paramAt);
                                    // Pieces whose closest point is more than 1e-5 away do not
                                    // pass through the point and are carried over unchanged.
                                    if (p.DistanceTo(ptAt) > 1e-5)
                                    {
                                        cs2cSource.Add(entry);
                                        continue;
                                    }

                                    if (entry.SplitBy(p, out ICurve c1, out ICurve c2) && c1.Length() > min_len && c2.Length() > min_len)
                                    {
                                        cs2cSource.Add(c1);
                                        cs2cSource.Add(c2);
                                    }
                                    else
                                    {
                                        cs2cSource.Add(entry);
                                    }
                                }
                                // Both lists are reset after the swap so the next point starts
                                // with just the updated pieces.
                                splittered_curves = cs2cSource.ToArray();
                                cs2cAux.Clear();
                                cs2cSource.Clear();
                            }
                        }
                    }
                    // Pieces are joined in their current order, which follows the original curve's
                    // parameter order because each split inserts c1 before c2.
                    var wellcls_crv = new CompositeCurve(splittered_curves);
                    if (c.IsClosed)
                    {
                        var r = wellcls_crv.IsClosed;
                    }
                    cls_crvs.Add(wellcls_crv);
                }
            }
            catch (Exception) { }
            return cls_crvs;
        }

        /// <summary>
        /// Derives the Brep sweep tolerance from the path: a tenth of the path tolerance, held
        /// between 0.001 and 0.05. For example, a path tolerance of 0.2 gives 0.02, 1.0 gives 0.05,
        /// and 0.005 gives 0.001.
        /// </summary>
        public static double GetBrepTolerance(TunnelDesignModel model)
        {
            double min_tol = 0.001;

            // A missing model, path or path curve falls back to the 0.001 floor.
            if (model?.Path?.Path == null)
                return min_tol;

            double path_tol = Geometer.getTolerance(model.Path.Path);

            double auto_tol = path_tol * 0.1;
            double actual_tol = Math.Max(auto_tol, min_tol);
            // When auto_tol exceeds this cap, the cap is returned directly instead of actual_tol.
            double MAX_SWEEP_TOL = 0.05;   // in m
            if (auto_tol > MAX_SWEEP_TOL)
                return MAX_SWEEP_TOL;
            return actual_tol;
        }

        /// <summary>
        /// For a partial path that starts below the surface, sweeps the region along the
        /// already-excavated start of the full path and returns the back face of that solid. In
        /// every other case, and when the placement fails, default_region is returned.
        /// </summary>
        public static Region ResetRegions(PathGeometryModel path, ProfileGeometryModel profile, Region region, Region default_region,
            double tol, sweepMethodType method)
        {
            if (path.IsPartialPath && path.TunnelStartDepth > 0.0)
            {
                // The clone is transformed and swept, so the caller's region is not moved.
                Region clone = region.Clone() as Region;

                if (clone == null)
                    return default_region;

                path.FullPath.GetParamFromLength(0.0, out double startParam);
                // TunnelStartDepth is a length along the full path. For example, a depth of 5
                // selects the subcurve from length 0 to length 5.
                path.FullPath.GetParamFromLength(path.TunnelStartDepth, out double excavatedParam);

                path.FullPath.SubCurve(startParam, excavatedParam, out ICurve excavatedPath);

                Brep new_excavated_vol = null;

                try
                {
                    // Regenerated both before and after the transform, so the swept profile has
                    // vertices that match its final 3D position.
                    clone.Regen(tol);
                    bool is_extrude = path.PathType == TunnelPathType.EXTRUDE;
                    // The profile is placed at the start of the excavated segment, facing along
                    // its start tangent, with extrude paths using translation only.
                    var transform = Aux.From2DTo3D(profile.ReferencePt, excavatedPath.StartPoint, excavatedPath.StartTangent, is_extrude, path.SweepDrawParameters.DrawPlaneOrientation);
                    clone.TransformBy(transform);
                    clone.Regen(tol);
                }
                catch (Exception)
                {
                    return default_region;
                }

                // The sweep uses a tolerance of at least 0.001, even when a finer tol was used for
                // regeneration above.
                if (tol < 0.001)
                    tol = 0.001;

                new_excavated_vol = clone.SweepAsBrep(excavatedPath, tol, method);
                new_excavated_vol.Regen(tol);
                var bop = new BrepOperations();
                // The sweep is outside the try block, so a failure here propagates to the caller
                // instead of falling back to default_region.
                return bop.GetBackFaceRegion(new_excavated_vol);
            }
            return default_region;
        }

        /// <summary>
        /// Like Regen, but it skips only purely straight entities that already have vertices. Arcs,
        /// NURBS and composites containing them are always regenerated.
        /// </summary>
        public static void RegenCurve(Entity c)
        {
            // assume regenerated already. Regenerating composite curves will create an error
            if (c.Vertices != null && !IsNonLinearICurve(c))
                return;

            // https://forum.devdept.com/viewtopic.php?t=4967
            // (b) if the composite curve you are trying to regen was created by assigning an array to a ref argument
            // (e.g. ICurve[] input...) then the array elements (Curves) must be Regenned too (in case the composite curve is closed,
            // also the first & last curves need to have the same tolerance assigned).
            if (c is CompositeCurve)
            {
                // Composite curves use a finer tolerance (estimate / 500) than single curves
                // (estimate / 100).
                var tol = Aux.MinEdgeLengthEstimate(c as ICurve) / 500.0;
                c.Regen(tol);
                // Any on the vertex array throws if Vertices is still null after Regen.
                if ((c as CompositeCurve).IsClosed && c.Vertices.Any())
                {
                    // close the curve in 2D
                    Point3D v1 = (c.Vertices.First() as Point2D).Clone() as Point3D;
                    Point3D v2 = (c.Vertices.Last() as Point2D).Clone() as Point3D;
                    // If the last tessellated vertex differs from the first, it is replaced by a
                    // copy of the first so the closed outline ends exactly where it starts.
                    if (c.Vertices.Count() > 1 && v1.DistanceTo(v2) > 0.0)
                        c.Vertices[c.Vertices.Count() - 1] = v1;
                }
                return;
            }
            if (c is ICurve)
            {
                var tol = Aux.MinEdgeLengthEstimate(c as ICurve) / 100.0;
                c.Regen(tol);
                return;
            }

            double eps = Geometer.RELATIVE_EPSILON;
            // As in Regen, the box diagonal scales the epsilon only when the box had to be
            // computed here.
            if (c.BoxSize == null)
            {
                c.UpdateBoundingBox(null);
                eps *= c.BoxSize.Diagonal;
            }

            // https://forum.devdept.com/viewtopic.php?f=38&t=1371
            c.Regen(eps);
        }

        /// <summary>
        /// Recursive test: a composite is non-linear if any member is, and arcs, elliptical arcs
        /// and NURBS curves are non-linear. Lines and polylines return false.
        /// </summary>
        private static bool IsNonLinearICurve(Entity c)
        {
            bool isNonLinearICurve = false;
            if (c is CompositeCurve)
            {
                var ccrv = c as CompositeCurve;
                isNonLinearICurve = ccrv is CompositeCurve && ccrv.CurveList.Any(i => IsNonLinearICurve(i as Entity));
            }
            return isNonLinearICurve || c is Arc ||
                c is EllipticalArc || c is Curve;
        }

        /// <summary>
        /// Estimates the shortest edge as the smallest of length / vertex count over the individual
        /// curves, starting from the total length. For example, a 10-unit piece with 5 vertices
        /// gives 2.
        /// </summary>
        public static double MinEdgeLengthEstimate(ICurve curve)
        {
            // max l
            var minLen = curve.Length();
            foreach (ICurve c in curve.GetIndividualCurves())
            {
                // Linepaths, polylines, and some curves don't require regeneration
                if (c is Entity entity)
                {
                    // Sub-curves without vertices are regenerated in place at length / 100, which
                    // changes the caller's entities.
                    if (entity.Vertices == null)
                        entity.Regen(c.Length() / 100.0);
                    var vertCount = entity.Vertices.Count();
                    // This divides by the vertex count rather than the segment count, so the
                    // result is slightly below the true average spacing.
                    var len = c.Length() / vertCount;
                    minLen = (minLen < len) ? minLen : len;
                }
            }
            return minLen;
        }

        /// <summary>
        /// Returns the smallest per-curve estimate. Null or empty input, or any exception, gives
        /// the double machine epsilon instead.
        /// </summary>
        public static double MinEdgeLengthEstimate(IList<ICurve> curves)
        {
            var defaultmin = 2.220446049250313E-16;
            if (curves == null || !curves.Any())
                return defaultmin;
            try
            {
                // eg length/20
                double min_length = double.MaxValue;
                foreach (ICurve curve in curves)
                    min_length = Math.Min(min_length, Aux.MinEdgeLengthEstimate(curve));
                return min_length;
            }
            catch(Exception e)
            {
                var x = e.Message;
                return defaultmin;
            }
        }
        /// <summary>
        /// Measures the true shortest gap between consecutive vertices of each sub-curve. Squared
        /// distances are compared and a single square root is taken at the end.
        /// </summary>
        public static double MinEdgeLength(ICurve curve)
        {
            // max l
            var minLen = curve.Length() * curve.Length();
            foreach (ICurve c in curve.GetIndividualCurves())
            {
                // Linepaths, polylines, and some curves don't require regeneration
                if (c is Entity entity)
                {
                    // As in MinEdgeLengthEstimate, missing vertices are generated in place at
                    // length / 100.
                    if (entity.Vertices == null)
                        entity.Regen(c.Length() / 100.0);
                    var vertCount = entity.Vertices.Count();
                    int j = 0;
                    for (int i = 1; i < vertCount; i++)
                    {
                        var len = Point3D.DistanceSquared(entity.Vertices[j], entity.Vertices[i]);
                        minLen = Math.Min(minLen, len);
                        j++;
                    }
                }
            }
            return Math.Sqrt(minLen);
        }
        /// <summary>
        /// Returns a tenth of the shortest consecutive-point gap. For example, points (0,0,0),
        /// (3,4,0), (3,4,1) have squared gaps 25 and 1, which gives 0.1.
        /// </summary>
        public static double GetTolerance(IList<Point3D> pts)
        {
            var defaultmin = 2.220446049250313E-16;
            // Fewer than two points cannot form a gap, so the machine epsilon is returned.
            if (pts == null || !pts.Any() || pts.Count() < 2)
                return defaultmin;
            try
            {
                // eg length/20
                double dist = double.MaxValue;
                int j = 0;
                for (int i = 1; i < pts.Count(); i++)
                {
                    dist = Math.Min(Point3D.DistanceSquared(pts[j], pts[i]), dist);
                    j++;
                }
                dist = Math.Sqrt(dist);
                // Gaps of 1e-6 or less, such as duplicate consecutive points, give the machine
                // epsilon instead of a near-zero tolerance.
                return (dist > 0.000001 ? dist * 0.1 : defaultmin);
            }
            catch (Exception e)
            {
                var x = e.Message;
                return defaultmin;
            }
        }

        public static Size3D GetBoxSize(Point3D bmin, Point3D bmax)
        {
            return new Size3D(bmin, bmax);
        }

        /// <summary>
        /// Meshes the planar region bounded by c and takes the area centroid of its triangles. Null
        /// input returns null.
        /// </summary>
        public static Point3D GetCentroid(ICurve c)
        {
            if (c == null)
                return null;
            // The meshing tolerance is a hundredth of the estimated edge length, so that small
            // profiles still mesh finely.
            var tol = MinEdgeLengthEstimate(c) / 100.0;
            var m = (new Region(c)).ConvertToMesh(tol, Mesh.natureType.Smooth);
            return new AreaProperties(m.Vertices, m.Triangles).Centroid;
        }

        /// <summary>
        /// Returns a label point inside the profile. The area centroid can fall outside a concave
        /// outline, such as a horseshoe, and in that case it is moved to the nearest triangle
        /// centre.
        /// </summary>
        public static Point3D TryGetCentroidInside(ICurve crv)
        {
            Point3D centroid = GetCentroid(crv);
            if (centroid == null)
                return null;

            try
            {
                Region r = new Region(crv);
                // A coarse tolerance of 0.1 is enough here, because the triangles are only used as
                // candidate points.
                r.Regen(0.1);
                double dist = double.MaxValue;
                if (!r.IsPointInside(centroid))
                {
                    // Keeps the triangle centre with the smallest squared distance to the area
                    // centroid. If an exception occurs, the best point found so far is kept.
                    foreach (var t in r.Triangles)
                    {
                        var p1 = r.Vertices[t.V1];
                        var p2 = r.Vertices[t.V2];
                        var p3 = r.Vertices[t.V3];
                        var pp = (p1 + p2 + p3) / 3.0;
                        var d = Point3D.DistanceSquared(centroid, pp);
                        if (d < dist)
                        {
                            centroid = pp;
                            dist = d;
                        }
                    }
                }
            }
            catch (Exception) { }

            // round the point to 2dp
            var x = RoundToDecimalPlaces(centroid.X, 2);
            // Rounding to 2 decimal places gives stable label positions. For example, 1.23456
            // becomes 1.23.
            var y = RoundToDecimalPlaces(centroid.Y, 2);
            var z = RoundToDecimalPlaces(centroid.Z, 2);
            return new Point3D(x, y, z);
        }
        /// <summary>
        /// Rounds d to n decimal places. The machine epsilon is added first to nudge values that
        /// sit just below a boundary, and Math.Round then uses its default to-even rule at exact
        /// midpoints.
        /// </summary>
        public static double RoundToDecimalPlaces(double d, int n)
        {
            double power_of_10 = Math.Pow(10, n);
            return Math.Round((d + 2.220446049250313E-16) * power_of_10) / power_of_10;
        }
        /// <summary>
        /// Keeps the RGB channels and sets alpha to 168 of 255, which is about 66% opaque.
        /// </summary>
        public static System.Drawing.Color DefaultTransparency(System.Drawing.Color c)
        {
            return System.Drawing.Color.FromArgb(168, c);
        }

        /// <summary>
        /// Converts a WPF colour to a GDI colour through the project's colour converter, then
        /// applies the same alpha.
        /// </summary>
        public static System.Drawing.Color DefaultTransparency(System.Windows.Media.Color c)
        {
            return DefaultTransparency(LORRAVIA.ColourManagement.ConvertColour(c));
        }

        /// <summary>
        /// Looks up a material by ID in the list from GetMaterialProperties. On a miss, it outputs
        /// the first material and returns false, so callers always get a fallback unless the list
        /// is empty.
        /// </summary>
        public static bool GetMaterialFromID(LORRAVIA.ICAD3DStagedProject proj, string id, out LORRAVIA.MaterialProperty mat)
        {
            List<LORRAVIA.MaterialProperty> collection = GetMaterialProperties(proj);
            mat = collection.Find(m => m.ID == id);
            if (mat == null)
            {
                mat = collection.FirstOrDefault();
                return false;
            }
            return true;
        }

        public static bool GetBeamPropertyFromID(LORRAVIA.ICAD3DStagedProject proj, string id, out LORRAVIA.PropertyData found_item)
        {
            return GetPropertyFromIDInCollection(GetBeamProperties(proj), id, out found_item);
        }
        public static bool GetBoltPropertyFromID(LORRAVIA.ICAD3DStagedProject proj, string id, out LORRAVIA.PropertyData found_item)
        {
            return GetPropertyFromIDInCollection(GetBoltProperties(proj), id, out found_item);
        }
        public static bool GetLinerPropertyFromID(LORRAVIA.ICAD3DStagedProject proj, string id, out LORRAVIA.PropertyData found_item)
        {
            return GetPropertyFromIDInCollection(GetLinerProperties(proj), id, out found_item);
        }
        /// <summary>
        /// Shared lookup for beam, bolt and liner properties: an exact ID match returns true.
        /// Otherwise the first entry, or null for an empty collection, is output and false is
        /// returned.
        /// </summary>
        public static bool GetPropertyFromIDInCollection(List<LORRAVIA.PropertyData> collection, string id, out LORRAVIA.PropertyData found_item)
        {
            found_item = collection.Find(m => m.ID == id);
            if (found_item == null)
            {
                found_item = collection.FirstOrDefault();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Swaps the excavated material's ID for a fixed sentinel string, and
        /// ConverExcavationIDBack reverses this. Other IDs pass through unchanged, so the pair
        /// round-trips.
        /// </summary>
        public static string ConverExcavationID(LORRAVIA.ICAD3DStagedProject proj, string id)
        {
            if (id == proj.ExcavatedMaterialOb().ID)
                return "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";
            else
                return id;
        }
        public static string ConverExcavationIDBack(LORRAVIA.ICAD3DStagedProject proj, string id)
        {
            if (id == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}")
                return proj.ExcavatedMaterialOb().ID;
            else
                return id;
        }
        /// <summary>
        /// Insert at index 1 needs at least one material already in the library, otherwise it
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static List<LORRAVIA.MaterialProperty> GetMaterialProperties(LORRAVIA.ICAD3DStagedProject proj)
        {
            var col_mats = proj.PropertyLibrary.Where(p => p is LORRAVIA.MaterialProperty).Cast<LORRAVIA.MaterialProperty>().ToList();
            // index 0 is null material so we need to manually add it in the second position of the list
            col_mats.Insert(1, proj.ExcavatedMaterialOb() as LORRAVIA.MaterialProperty);
            return col_mats;
        }
        /// <summary>
        /// The liner, beam and bolt lists are filtered by runtime type and keep the library's
        /// order, which the first-entry fallback relies on.
        /// </summary>
        public static List<LORRAVIA.PropertyData> GetLinerProperties(LORRAVIA.ICAD3DStagedProject proj)
        {
            return proj.PropertyLibrary.Where(p => p is LORRAVIA.LiningData).ToList();
        }

        public static List<LORRAVIA.PropertyData> GetBeamProperties(LORRAVIA.ICAD3DStagedProject proj)
        {
            return proj.PropertyLibrary.Where(p => p is LORRAVIA.BeamData).ToList();
        }
        public static List<LORRAVIA.PropertyData> GetBoltProperties(LORRAVIA.ICAD3DStagedProject proj)
        {
            return proj.PropertyLibrary.Where(p => p is LORRAVIA.BoltData).ToList();
        }

        /// <summary>
        /// Sets components smaller than 1e-12 in magnitude to zero. For example, (1e-13, 0.5,
        /// -2e-15) becomes (0, 0.5, 0).
        /// </summary>
        public static Vector3D Chop(Vector3D v)
        {
            var x = (Math.Abs(v.X) < 1e-12) ? 0.0 : v.X;
            var y = (Math.Abs(v.Y) < 1e-12) ? 0.0 : v.Y;
            var z = (Math.Abs(v.Z) < 1e-12) ? 0.0 : v.Z;
            return new Vector3D(x,y,z);
        }

        /// <summary>
        /// Chops and normalises the vector. If the result points along the negative X, Y or Z axis,
        /// the matching positive axis is returned, so reversed normals compare equal. Any other
        /// direction is returned as the normalised vector.
        /// </summary>
        public static Vector3D ChopToAxis(Vector3D v)
        {
            
            var v2 = Chop(v);
            v2.Normalize();
            if (Math.Abs(Vector3D.Dot(v2, Vector3D.AxisX) + 1.0) < 1e-9)
                return Vector3D.AxisX;
            if (Math.Abs(Vector3D.Dot(v2, Vector3D.AxisY) + 1.0) < 1e-9)
                return Vector3D.AxisY;
            if (Math.Abs(Vector3D.Dot(v2, Vector3D.AxisZ) + 1.0) < 1e-9)
                return Vector3D.AxisZ;
            return v2;
        }
        /// <summary>
        /// Maps a draw-plane type to its normal: XY gives Z, XZ gives Y, and YZ gives X.
        /// </summary>
        public static Vector3D PlaneOrientationToVector(PlaneOrientation pl)
        {
            Vector3D pl_orientation = Vector3D.AxisZ;
            switch (pl.DirectionType)
            {
                case PlaneOrientationType.XY:
                    pl_orientation = Vector3D.AxisZ;
                    break;
                case PlaneOrientationType.XZ:
                    pl_orientation = Vector3D.AxisY;
                    break;
                case PlaneOrientationType.YZ:
                    pl_orientation = Vector3D.AxisX;
                    break;
                default:
                    // Clones the custom vector so that callers which normalise the result do not
                    // change the plane's own vector.
                    pl_orientation = pl.CartesianVector.Clone() as Vector3D;
                    break;
            }
            return pl_orientation;
        }
        /// <summary>
        /// Picks the sweep frame. A draw-plane normal along Y gives Stationary and along X gives
        /// RotationMinimizing. Without a draw plane, an orientation along Z gives Stationary.
        /// Everything else uses RMF.
        /// </summary>
        public static sweepMethodType GetSweepMethod(Vector3D orientation, PlaneOrientation draw_plane = null)
        {
            sweepMethodType method = sweepMethodType.RMF;
            if (draw_plane != null)
            {
                var pl_orientation = PlaneOrientationToVector(draw_plane);
                pl_orientation.Normalize();

                if (Vector3D.AreParallel(pl_orientation, Vector3D.AxisY))
                    method = sweepMethodType.Stationary;
                else if (Vector3D.AreParallel(pl_orientation, Vector3D.AxisX))
                    method = sweepMethodType.RotationMinimizing;
            }
            else if (Vector3D.AreParallel(orientation, Vector3D.AxisZ))
                method = sweepMethodType.Stationary;
            return method;
        }


        /// <summary>
        /// Builds the matrix that places a 2D profile on the tunnel path. The reference point is
        /// moved to the origin, the profile is turned -90° about X, and it is then carried into a
        /// frame at center. The rightmost factor is applied first, because transformations multiply
        /// points on the left.
        /// </summary>
        public static Transformation From2DTo3D(Point3D ReferencePt, Point3D center, Vector3D orientation, bool method, PlaneOrientation draw_plane = null)
        {
            // should be kept random for extrusions otherwise we'll rotate circles and timber arches by mistake
            Transformation tr_rp = new Translation(-ReferencePt.X, -ReferencePt.Y, -ReferencePt.Z);
            Transformation tr_rt = new Rotation(-Math.PI / 2, Vector3D.AxisX);
            Point3D origin = new Point3D(0, 0, 0);
            Point3D tunnelCS = center;
            Transformation tr_new = new Identity();
            Plane cs = new Plane(origin, new Vector3D(1, 0, 0), new Vector3D(0, 1, 0));
            Vector3D plane_y = new Vector3D(0, 0, 1);
            // non_p is crossed with the orientation to get the frame's X axis. It must not be
            // parallel to the orientation, or the cross product would be zero.
            Vector3D non_p = new Vector3D(0, 0, 1);

            // With a draw plane, both the reference axis and the up axis become the plane's normal
            // axis (X or Y), with Z as the default.
            if (draw_plane != null)
            {
                var pl_orientation = PlaneOrientationToVector(draw_plane);
                pl_orientation.Normalize();
                plane_y = new Vector3D(0, 0, 1);
                non_p = new Vector3D(0, 0, 1);
                if (Vector3D.AreParallel(pl_orientation, Vector3D.AxisX))
                {
                    plane_y = new Vector3D(1, 0, 0);
                    non_p = new Vector3D(1, 0, 0);
                }
                else if (Vector3D.AreParallel(pl_orientation, Vector3D.AxisY))
                {
                    plane_y = new Vector3D(0, 1, 0);
                    non_p = new Vector3D(0, 1, 0);
                }
            }
            else if (Vector3D.AreParallel(orientation, non_p))
            {
                // Without a draw plane, a path running along Z switches to Y so that the cross
                // product stays defined.
                plane_y = new Vector3D(0, 1, 0);
                non_p = new Vector3D(0, 1, 0);
            }
            Plane cs2 = new Plane(tunnelCS, Vector3D.Cross(1 * orientation, non_p), plane_y);

            // ChangeBasis relates the world XY plane cs to the tunnel frame cs2, which gives the
            // rotation and translation into path coordinates.
            tr_new.ChangeBasis(cs2, cs);

            // Extrusions get a pure translation with no rotation, so the profile keeps its drawn
            // orientation at center.
            if (method)
            {
                tr_new = new Translation(center.X, center.Y, center.Z);
                return tr_new * tr_rp;
            }
            return tr_new * tr_rt * tr_rp;
        }

        /// <summary>
        /// Like From2DTo3D, but the target frame is spanned directly by the trend and plunge
        /// vectors.
        /// </summary>
        public static Transformation From2DTo3DTP(Point3D ReferencePt, Point3D center, Vector3D trend, Vector3D plunge)
        {
            // should be kept random for extrusions otherwise we'll rotate circles and timber arches by mistake
            Transformation tr_rp = new Translation(-ReferencePt.X, -ReferencePt.Y, -ReferencePt.Z);
            Transformation tr_rt = new Rotation(-Math.PI / 2, Vector3D.AxisX);
            Point3D origin = new Point3D(0, 0, 0);
            Point3D tunnelCS = center;
            Transformation tr_new = new Identity();
            Plane cs = new Plane(origin, new Vector3D(1, 0, 0), new Vector3D(0, 1, 0));

            // Parallel vectors cannot span a plane, so plunge falls back to +Y.
            if (Vector3D.AreParallel(trend, plunge))
            {
                plunge = new Vector3D(0, 1, 0);
            }
            Plane cs2 = new Plane(tunnelCS, trend, plunge);
            tr_new.ChangeBasis(cs2, cs);

            return tr_new * tr_rt * tr_rp;
        }

        /// <summary>
        /// Reports true when any two pieces of the curve intersect away from their endpoints. NURBS
        /// curves are decomposed into segments, and other curves use their individual curves.
        /// </summary>
        public static bool IsSelfIntersectingICurve(ICurve c)
        {
            try
            {
                // The endpoint tolerance scales with the curve length. For example, a 50-unit
                // outline ignores hits within 5e-5 of a piece end.
                double cTol = c.Length() * 0.000001; // remove self inflicted errors
                var curves = (c is Curve) ? (c as Curve).Decompose().Cast<ICurve>().ToList() : c.GetIndividualCurves().ToList();
                for (int crv_i = 0; crv_i < curves.Count(); crv_i++)
                {
                    // Pieces shorter than 1e-12 are skipped, because degenerate pieces would
                    // report false hits.
                    if (curves[crv_i].Length() < 1e-12)
                        continue;
                    for (int crv_j = 0; crv_j < curves.Count(); crv_j++)
                    {
                        if (crv_i == crv_j || curves[crv_j].Length() < 1e-12)
                            continue;

                        // Each unordered pair is tested twice, as (i, j) and (j, i), which costs
                        // time but does not change the result.
                        Point3D[] inters = Curve.Intersection(curves[crv_i], curves[crv_j]);

                        if (inters != null && inters.Any())
                        {
                            List<Point3D> listInters = inters.ToList();
                            // Removes at most one hit near each of the four endpoints, because
                            // adjacent pieces always touch at their shared joint.
                            listInters.Remove(listInters.Find(p => p.DistanceTo(curves[crv_i].StartPoint) < cTol));
                            listInters.Remove(listInters.Find(p => p.DistanceTo(curves[crv_i].EndPoint) < cTol));
                            listInters.Remove(listInters.Find(p => p.DistanceTo(curves[crv_j].StartPoint) < cTol));
                            listInters.Remove(listInters.Find(p => p.DistanceTo(curves[crv_j].EndPoint) < cTol));
                            if (listInters.Any())
                                return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any geometry exception is treated as "not self-intersecting".
                return false;
            }
            return false;
        }
        /// <summary>
        /// Derives the extrusion normal and the up vector from the plane of a planar curve. The
        /// normal is flipped to agree with the first item of co. Both outputs stay null on an early
        /// return.
        /// </summary>
        public static void GetInitialExtrusionDirection(Tuple<LORRAVIA.LinearDirection, Point3D, Point3D> co, Entity e,
            out Vector3D normal, out Vector3D up)
        {
            normal = null;
            up = null;

            // Only curve entities that already have vertices qualify, and at least two vertices
            // are needed to define a plane.
            if (e == null || e.Vertices == null || !(e is ICurve))
                return;


            var pts = e.Vertices;

            if (pts.ToList().Count() < 2)
                return;

            try
            {
                var pl = new Region(e as ICurve).Plane;

                // The plane normal is taken from the equation coefficients and snapped so that
                // negative axes become positive, before the direction check flips it if needed.
                var p = ChopToAxis(new Vector3D(pl.Equation.X, pl.Equation.Y, pl.Equation.Z));
                p.Normalize();
                normal = p.Clone() as Vector3D;
                // up lies in the plane, perpendicular to both the plane's X axis and the normal.
                up = Vector3D.Cross(pl.AxisX, p);
                // Flips the normal only when it points opposite to the requested direction, so the
                // result follows co rather than the curve's winding.
                if (Vector3D.AreOpposite(co.Item1.Vector, normal))
                    normal = normal * -1;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the shortest segment of a polyline, starting from the total length. Null input
        /// returns 0.
        /// </summary>
        public static double GetLinearPathMinSegmentLength(LinearPath lp)
        {
            if (lp == null)
                return 0.0;


            var min_len = lp.Length();
            foreach (ICurve curve in lp.GetIndividualCurves())
            {
                min_len = Math.Min(min_len, curve.Length());
            }
            return min_len;
        }
    }
}
