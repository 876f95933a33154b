/*
 * Builds boundary meshes that mark where a mesh should be refined, pairing each mesh with the
 * refinement's metric type and a size scalar. A refinement's settings pick the scalar and a
 * distribution. A uniform distribution yields one resized convex hull of the refinement region. An
 * offset distribution sends the region to a builder by entity kind: cubes around points,
 * square-section prisms along curve pieces, or slabs around surface patches. Every member is
 * static and no state is shared; null or failed geometry mostly turns into a null result, which
 * the callers skip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EyeshotExtensions;

namespace LORRAVIA
{
    /* ---------------------------------------- */

    public abstract class MeshRefiner
    {
        /* ---------------------------------------- */

        public static List<Tuple<Mesh, MeshRefinementSettings.MetricType, double>> ConstructBoundaries(IEnumerable<IMeshRefinement> mrs)
        {
            // A null collection yields null, while an empty one yields an empty list.
            if (mrs == null)
            {
                return null;
            }
            List<Tuple<Mesh, MeshRefinementSettings.MetricType, double>> all = new List<Tuple<Mesh, MeshRefinementSettings.MetricType, double>>();
            foreach (IMeshRefinement mr in mrs)
            {
                // Refinements that give null (no settings) are skipped, so one bad entry does not
                // stop the rest.
                List<Tuple<Mesh, MeshRefinementSettings.MetricType, double>> temp = ConstructBoundaries(mr);
                if (temp != null)
                {
                    all.AddRange(temp);
                }
            }
            return all;
        }


        public static List<Tuple<Mesh, MeshRefinementSettings.MetricType, double>> ConstructBoundaries(IMeshRefinement mr)
        {
            // Return null if no mesh refinement is given
            if (mr?.RefinementSettings == null)
            {
                return null;
            }

            // Initialize the return list
            List<Tuple<Mesh, MeshRefinementSettings.MetricType, double>> list = new List<Tuple<Mesh, MeshRefinementSettings.MetricType, double>>();

            // Find the scalar for the generated mesh
            double scalar = double.MinValue;
            // If the metric type is neither ABSOLUTE nor RELATIVE, scalar stays double.MinValue
            // and that value is still stored in the tuples.
            switch (mr.RefinementSettings.MetricDefinition)
            {
                case MeshRefinementSettings.MetricType.ABSOLUTE:
                    {
                        scalar = mr.RefinementSettings.AbsoluteElementSize;
                        break;
                    }

                case MeshRefinementSettings.MetricType.RELATIVE:
                    {
                        // The relative size is inverted, with a floor of 0.001 that caps the
                        // scalar at 1000: a size of 0.25 gives 4, and 0.0001 or any negative size
                        // gives 1/0.001 = 1000.
                        scalar = 1 / (mr.RefinementSettings.RelativeElementSize < 0.001 ? 0.001 : mr.RefinementSettings.RelativeElementSize);
                        break;
                    }
            }

            // Generate the meshes
            switch (mr.RefinementSettings.Distribution)
            {
                // Any other distribution value leaves the list empty rather than null.
                case MeshRefinementSettings.DistributionType.UNIFORM:
                    {
                        Mesh m = ConvexHull(mr);
                        if (m != null)
                        {
                            list.Add(new Tuple<Mesh, MeshRefinementSettings.MetricType, double>(m, mr.RefinementSettings.MetricDefinition, scalar));
                        }
                        break;
                    }

                case MeshRefinementSettings.DistributionType.OFFSET:
                    {
                        // The offset becomes the half-thickness d of each boundary, and the ??
                        // turns a null builder result into no entries.
                        foreach (Mesh m in ConstructBoundaries(mr?.RefinementRegion, mr.RefinementSettings.Offset) ?? new List<Mesh>())
                        {
                            if (m != null)
                            {
                                list.Add(new Tuple<Mesh, MeshRefinementSettings.MetricType, double>(m, mr.RefinementSettings.MetricDefinition, scalar));
                            }
                        }
                        break;
                    }
            }

            return list;
        }


        /// <summary>
        /// Converts the region to a mesh, takes the convex hull of its vertices and resizes it by
        /// factor s (1.1 by default). It returns null when the region has no vertices or the hull
        /// is invalid.
        /// </summary>
        public static Mesh ConvexHull(IMeshRefinement mr, double s = 1.1)
        {
            Mesh m = Geometer.ConvertToMesh(mr?.RefinementRegion);
            if (m?.Vertices == null || m.Vertices.Length == 0)
            {
                return null;
            }
            Mesh m0 = UtilityEx.ConvexHull(m.Vertices);
            if (m0 == null || !m0.IsValid())
            {
                return null;
            }
            m0.Resize(s);
            return m0;
        }


        /// <summary>
        /// Point-type entities become cubes, ICurve entities become swept prisms, and anything else
        /// is handled as a shell surface. The scale s is not passed on for points.
        /// </summary>
        public static List<Mesh> ConstructBoundaries(Entity e, double d, double s = 1.1)
        {
            if (e is FastPointCloud || e is PointCloud || e is Point)
            {
                return ConstructByPoints(e, d);
            }
            if (e is ICurve)
            {
                return ConstructByICurves(e, d, s);
            }
            return ConstructByShells(e, d, s);
        }


        public static List<Mesh> ConstructByPoints(Entity e, double d)
        {
            if (e == null)
            {
                return null;
            }
            IList<Point3D> verts = null;
            if (e is FastPointCloud)
            {
                verts = Geometer.GetVerts(e as FastPointCloud);
            }
            else if (e is PointCloud)
            {
                verts = (e as PointCloud).Vertices;
            }
            else if (e is Point)
            {
                verts = new Point3D[] { (e as Point).StartPoint };
            }
            if (verts == null)
            {
                return null;
            }
            // Each point gets a cube of edge 2d, shifted by -d on every axis so it is centred on
            // the point; with d = 0.5, a point at (3,0,0) gets a cube spanning x 2.5 to 3.5.
            List<Mesh> ret = new List<Mesh>(verts.Count);
            foreach (Point3D p in verts)
            {
                Mesh m = Mesh.CreateBox(2 * d, 2 * d, 2 * d);
                m.Translate(p.X - d, p.Y - d, p.Z - d);
                m.Regen(0.1);
                ret.Add(m);
            }
            return ret;
        }


        public static List<Mesh> ConstructByICurves(Entity e, double d, double scale = 1.1)
        {
            if (!(e is ICurve))
            {
                return null;
            }
            IList<ICurve> curves;
            if (e is MultiLinearPath)
            {
                // A MultiLinearPath is split into its line segments directly, and other curves are
                // split with GetIndividualCurves.
                curves = (e as MultiLinearPath).Line_segments?.Select(lp => (ICurve)lp)?.ToArray();
            }
            else
            {
                curves = (e as ICurve).GetIndividualCurves();
            }
            if (curves == null || curves.Count == 0)
            {
                return null;
            }
            
            // Each piece becomes a prism along its straight chord from start to end, so any bend
            // between the endpoints is not followed.
            List<Solid> moreSolids = new List<Solid>(curves.Count);

            foreach (ICurve ic in curves)
            {
                // Construct a square plane with the curve at the center of it
                Vector3D normal = new Vector3D(ic.StartPoint, ic.EndPoint);
                // A zero-length chord, such as a closed piece, cannot give a plane normal and is
                // skipped.
                if (normal.IsZero)
                {
                    continue;
                }
                // Place it in the middle of the curve and slightly longer so that the planar loop intersects the middle of the planar surface
                Point3D middle = (ic.StartPoint + ic.EndPoint) / 2;
                // The sweep line is the chord length times scale, centred on the chord midpoint.
                // With scale 1.1 it overhangs by 5% at each end, so neighbouring prisms overlap
                // for the union.
                Vector3D offset = normal * scale / 2;
                Line l = new Line(middle - offset, middle + offset);
                Plane p = new Plane(l.StartPoint, normal);
                // A square of side 2d lies in the plane normal to the chord at the sweep line's
                // start, and it is closed by repeating its first corner.
                LinearPath lp = new LinearPath(new Point3D[] { p.PointAt(new Point2D(-d, -d)), p.PointAt(new Point2D(d, -d)), p.PointAt(new Point2D(d, d)), p.PointAt(new Point2D(-d, d)), p.PointAt(new Point2D(-d, -d)) });
                double tol = Geometer.getTolerance(lp);
                Region r = new Region(lp);
                r.Regen(tol);

                // Sweeping that square region along the line makes the prism.
                Solid s = r.SweepAsSolid(l, tol, sweepMethodType.RotationMinimizingFrames);
                s.Regen(tol);


                moreSolids.Add(s);
            }

            Solid[] solids = null;
            try
            {
                // The union may give several disjoint solids, and each becomes its own mesh. If it
                // throws or returns null, the whole entity gives null with no partial result.
                solids = Solid.Union(moreSolids);
            }
            catch (Exception)
            {
                return null;
            }

            if (solids == null)
            {
                return null;
            }
            return solids.Select(s => { return Geometer.ConvertToMesh(s); }).ToList(); 
        }


        public static List<Mesh> ConstructByShells(Entity e, double d, double s = 1.1)
        {
            Mesh m = Geometer.ConvertToMesh(e);
            if (m == null)
            {
                return null;
            }
            m.Regen(0);
            // The shell is split into patches, and each patch becomes its own slab.
            List<Mesh> ms = new ControlMesh(m).MeshPatches(0.01);
            if (ms == null)
            {
                return null;
            }
            double tol = Geometer.getTolerance(m);
            List<Mesh> ret = new List<Mesh>();
            foreach (Mesh m2 in ms)
            {
                if (m2 != null)
                {
                    // Each patch gets a single normal, and patches without one are dropped.
                    Vector3D v = EntityOperators.MeshUtility.Tri.GetNormal(m2.Triangles, m2.Vertices);
                    if (v != null)
                    {
                        // Extruding by 2d along the normal and then shifting back by d gives a
                        // slab of thickness 2d centred on the patch, which is then resized by s.
                        m2.ExtrudePlanar(d * 2 * v);
                        m2.Translate(-d * v);
                        m2.Regen(tol);
                        m2.Resize(s);
                        ret.Add(m2);
                    }
                }
            }
            return ret;
        }


        /* ---------------------------------------- */

        protected MeshRefiner() { }

        /* ---------------------------------------- */
    }

    /* ---------------------------------------- */
}
