/*
 * Wraps an edge path as a load boundary entity that draws only when the load view options show the
 * surface. It also builds the point, normal and label lists used to draw load markers along load
 * edges. UpdateDrawData samples each edge piece, pairs every sample with a normal from getNormal
 * and a formatted magnitude, and returns the three parallel lists.
 */
namespace LORRAVIA
{
    using System.Collections.Generic;
    using devDept.Geometry;
    using System.Linq;
    using devDept.Eyeshot.Entities; 
    using OpenGL;


    public class LoadEdgeView : MultiLinearPath, IBoundaryBC
    {
        public NewLoadViewOptions view_options { get; private set; }

        public LoadEdgeView(MultiLinearPath ent, NewLoadViewOptions view_options_) : base(ent)
        {
            this.view_options = view_options_;
        }

        protected override void Render(devDept.Eyeshot.RenderParams data)
        {
            if (this.view_options.ShowSurface)
            {
                base.Render(data);
            }
        }
        /// <summary>
        /// prop must be LoadConditions. Only UNIFORM and ELEVATION loads produce data; any other
        /// load type returns empty lists.
        /// </summary>
        public virtual BoundaryBCDrawData UpdateDrawData(PropertyData prop, List<EntityPiece> geom, double point_discritization)
        {
            var props = prop as LoadConditions;
            List<Point3D> pts = new List<Point3D>();
            List<Vector3D> norm = new List<Vector3D>();
            List<string> text = new List<string>();
            List<EntityPiece> edges = geom.Where(s => s.EntityLevel == EntityLevel.EDGE).ToList();
            // The stage factor stays 1 unless stage factors are applied, in which case it is the
            // current stage's MagnitudeFactor; it scales only the elevation labels.
            double Stage_Magnitude = 1.0;
            if (props.ApplyStageFactors)
            {
                var curr_stage = view_options.ProjectViewContext.CurrentStage;
                Stage_Magnitude = props.StageFactors[curr_stage].MagnitudeFactor;
            }

            if (props.LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
            {
                foreach (EntityPiece curve in edges)
                {
                    if (curve.Entity != null)
                    {
                        // Samples points along the path with point_discritization as the length
                        // step; every sample on an edge gets that edge's normal.
                        var data = (curve.Entity as LinearPath).GetPointsByLength(point_discritization);
                        foreach (Point3D p in data)
                        {
                            var n = getNormal(curve, props);
                            norm.Add(n);
                            Stage curr_stage = view_options.ProjectViewContext.CurrentStage;
                            // The uniform label comes from Magnitude at the current stage and
                            // point, not from Stage_Magnitude.
                            text.Add(string.Format("{0:G4}", props.Magnitude(curr_stage, p)));
                        }
                        pts.AddRange(data);
                    }
                }
            }
            else if (props.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
            {
                foreach (EntityPiece curve in edges)
                {
                    if (curve.Entity != null)
                    {
                        var data = (curve.Entity as LinearPath).GetPointsByLength(point_discritization);
                        foreach (Point3D p in data)
                        {
                            var n = getNormal(curve, props);
                            norm.Add(n);
                            // The label reads top magnitude / change per unit length, both scaled;
                            // 10 and 0.5 with a factor of 2 give "20 / 1".
                            text.Add(string.Format("{0:G4} / ", props.ElevationLoad.TopElevationMagnitude * Stage_Magnitude) + string.Format("{0:G4}", props.ElevationLoad.DeltaElevationPerUnitLength * Stage_Magnitude) );
                        }
                        pts.AddRange(data);
                    }
                }
            }
            return new BoundaryBCDrawData( pts, norm, text);
        }

        /// <summary>
        /// A constant normal from the load overrides the piece normal; otherwise the piece normal
        /// is copied and negated when FlipOrientation is set, so (0,0,1) becomes (0,0,-1).
        /// </summary>
        private Vector3D getNormal(EntityPiece piece, LoadConditions prop)
        {
            if (prop.isConstantNormal())
                return prop.getConstantNormal();

            Vector3D n = new Vector3D(piece.GetNormal().ToArray());
            if (prop.FlipOrientation)
                n *= -1;

            return n;
        }
    }
}                                                                                                     
