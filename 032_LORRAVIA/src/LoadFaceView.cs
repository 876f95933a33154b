/*
 * Wraps a face mesh as a load boundary entity and builds the point, normal and label lists used to
 * draw load markers on loaded faces. UpdateDrawData first records each face piece's plane,
 * boundary and region together with its normal at matching indices. It then picks the points to
 * mark by load type and asks getNormalForPoint which face each point lies on to choose its normal.
 * Rendering is skipped unless the options show the surface.
 */
namespace LORRAVIA
{
    using devDept.Eyeshot;
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using OpenGL;
    using System;
    using System.Collections.Generic;
    using System.Linq;


    public class LoadFaceView : Mesh, IBoundaryBC
    {
        public NewLoadViewOptions view_options { get; private set; }

        public LoadFaceView(Mesh geom, NewLoadViewOptions view_options_) : base(geom)
        {
            this.view_options = view_options_;
        }

        protected override void Render(devDept.Eyeshot.RenderParams data)
        {
            if (this.view_options.ShowSurface)
            {
                // Polygon offset pulls the filled faces toward the viewer in depth so they draw
                // over coincident geometry; PushAttrib and PopAttrib restore the GL state so later
                // entities are unaffected.
                gl.PushAttrib(gl.GL_POLYGON_BIT | gl.GL_ENABLE_BIT);
                gl.Enable(gl.GL_POLYGON_OFFSET_FILL);
                gl.PolygonOffset(-3f, -2f);
                base.Render(data);
                gl.PopAttrib();
            }
        }

        public virtual BoundaryBCDrawData UpdateDrawData(PropertyData prop, List<EntityPiece> geom, double point_discritization)
        {
            var props = prop as LoadConditions;

            List<Point3D> pts = new List<Point3D>();
            List<Vector3D> norm = new List<Vector3D>();
            List<string> text = new List<string>();
            // The mesh's own outline, used for sampled points when a uniform load has no explicit
            // points.
            List<ICurve> bounding_curves = Geometer.getBoundingCurves(this as Mesh);

            // The stage factor is 1 unless stage factors apply, in which case the current stage's
            // MagnitudeFactor scales the explicit uniform point labels and the elevation labels,
            // but not the non-uniform ones.
            double Stage_Magnitude = 1.0;
            if (props.ApplyStageFactors)
            {
                var curr_stage = view_options.ProjectViewContext.CurrentStage;
                Stage_Magnitude = props.StageFactors[curr_stage].MagnitudeFactor;
            }

            // Entry i here and face_normals[i] describe the same face piece, and getNormalForPoint
            // relies on that pairing.
            var shape_info_and_normals = new List<Tuple<Plane, List<ICurve>, Region>>();
            var face_normals = new List<Vector3D>();
            var pieces = geom.Where(s => s.EntityLevel == EntityLevel.FACE).ToList();

            for (int i = 0; i < pieces.Count; i++)
            {
                Plane pl;
                List<ICurve> bound;
                Region reg;
                Geometer.getFaceGeometry(pieces[i], out pl, out bound, out reg);
                shape_info_and_normals.Add(new Tuple<Plane, List<ICurve>, Region>(pl, bound, reg));

                face_normals.Add(getNormal(pieces[i], props));
            }

            props.getConstantNormal();

            if (props.LoadTypeIndex == LoadConditions.LoadType.UNIFORM || props.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER)
            {
                // Explicit uniform points win; points are sampled along the bounding curves only
                // when there are none.
                if (props.UniformLoad.Points != null && props.UniformLoad.Points.Count > 0)
                {
                    foreach (LoadPoint p in props.UniformLoad.Points)
                    {
                        var n = LoadFaceView.getNormal(p.Point, shape_info_and_normals, face_normals, props);
                        norm.Add(n);
                        pts.Add(p.Point);
                        text.Add(string.Format("{0:G4}", p.Magnitude * Stage_Magnitude));
                    }
                }
                else
                {
                    foreach (ICurve curve in bounding_curves)
                    {
                        // Sampled points are labelled with Magnitude at the current stage and
                        // point, without Stage_Magnitude.
                        var data = (curve as LinearPath).GetPointsByLength(point_discritization);
                        foreach (Point3D p in data)
                        {
                            var n = LoadFaceView.getNormal(p, shape_info_and_normals, face_normals, props);
                            norm.Add(n);
                            Stage curr_stage = view_options.ProjectViewContext.CurrentStage;
                            text.Add(string.Format("{0:G4}", props.Magnitude(curr_stage, p)));
                        }
                        pts.AddRange(data);
                    }
                }
            }
            else if (props.LoadTypeIndex == LoadConditions.LoadType.NON_UNIFORM)
            {
                foreach (LoadPoint p in props.NonUniformLoad.Points)
                {
                    var n = LoadFaceView.getNormal(p.Point, shape_info_and_normals, face_normals, props);
                    norm.Add(n);
                    pts.Add(p.Point);
                    // Non-uniform labels show each point's own magnitude as given.
                    text.Add(string.Format("{0:G4}", p.Magnitude));
                }
            }
            else if (props.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
            {
                foreach (LoadPoint p in props.ElevationLoad.Points)
                {
                    var n = LoadFaceView.getNormal(p.Point, shape_info_and_normals, face_normals, props);
                    norm.Add(n);
                    pts.Add(p.Point);
                    text.Add(string.Format("{0:G4} / ", props.ElevationLoad.TopElevationMagnitude * Stage_Magnitude) + string.Format("{0:G4}", props.ElevationLoad.DeltaElevationPerUnitLength * Stage_Magnitude));
                }
            }

            return new BoundaryBCDrawData(pts, norm, text);
        }

        protected Vector3D getNormal(EntityPiece piece, LoadConditions prop)
        {
            if (prop.isConstantNormal())
                return prop.getConstantNormal();

            // A missing piece normal becomes a zero vector; otherwise it is cloned so that
            // negating it does not change the piece's own vector.
            Vector3D n = piece.GetNormal();
            if (n == null)
                n = new Vector3D(0, 0, 0);
            else
                n = n.Clone() as Vector3D;

            if (prop.FlipOrientation)
                n *= -1;

            return n;
        }

        /// <summary>
        /// A constant normal from the load overrides the per-face lookup.
        /// </summary>
        public static Vector3D getNormal(Point3D p, List<Tuple<Plane, List<ICurve>, Region>> curves, List<Vector3D> face_normal, LoadConditions prop)
        {
            if (prop.isConstantNormal())
                return prop.getConstantNormal();
            else
                return getNormalForPoint(p, curves, face_normal);
        }

        /// <summary>
        /// Returns the normal of the first face whose region contains the point, on its boundary or
        /// inside, within that region's own tolerance; a point on no face gets the
        /// default-constructed vector. For example, a point inside the second region but not the
        /// first takes face_normal[1].
        /// </summary>
        public static Vector3D getNormalForPoint(Point3D p, List<Tuple<Plane, List<ICurve>, Region>> curves, List<Vector3D> face_normal )
        {
            Vector3D pt_normal = new Vector3D();
            for (int i = 0; i < curves.Count; i++)
            {
                var curve = curves[i];
                // Entries without a region are skipped.
                if (curve != null && curve.Item3 != null)
                {
                    double tol = Geometer.getTolerance(curve.Item3);
                    Point3D closestPt;
                    var on_bd = Geometer.PointOnOrInsideRegion(curve.Item3, p, true, out closestPt, tol);
                    if (on_bd)
                    {
                        pt_normal.X = face_normal[i].X;
                        pt_normal.Y = face_normal[i].Y;
                        pt_normal.Z = face_normal[i].Z;
                        break;
                    }
                }
            }
            return pt_normal;
        }
    }

}
