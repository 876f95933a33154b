/*
 * Builds length dimensions for the node polyline through AnnotationNodeView.createOffsetDimension.
 * In bounding-box mode the first two vertices are read as opposite box corners, and one dimension
 * is made for each axis on which they differ. Each of these comes from a temporary three-point
 * path whose third point sets the stand-off. Otherwise the polyline is dimensioned directly. Every
 * dimension appends its text label to the shared labels list.
 */
using devDept.Eyeshot.Entities;
using Eyeshot3DView;
using devDept.Geometry;
using EntityOperators;
using LORRAVIA.UserInterface;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class AnnotationDimSmartCreator : AnnotationCreator

    {
        private string _uid;

        public AnnotationDimSmartCreator(CADProjectViewContext projectViewContext, Entity polyline, AnnotationParameters aparams, string uid) : base(projectViewContext, polyline, aparams)
        {
            this._uid = uid;
        }

        public List<Entity> createDrawingEntity(ref List<AnnotationLabelModel> labels, AnnotationParameters aparams)
        {
            // Bounding-box mode reads at least two vertices. A third vertex, if present, sets how
            // far the axis dimensions stand off: its distance to the nearest point on the p1–p2
            // segment.
            if (aparams.is_bounding_box == true)
            {
                Point3D p1 = this._polyline.Vertices[0];
                Point3D p2 = this._polyline.Vertices[1];
                Point3D p3 = null;
                double offset = 0;
                Vector3D offsetVector = null;
                if (this._polyline.Vertices.Count() > 2)
                {
                    p3 = this._polyline.Vertices[2];
                    Point3D p_closest = (new LinearPath(new Point3D[] { p1, p2 })).NearestPointTo(p3);
                    offset = Point3D.Distance(p3, p_closest);
                }
                List<Entity> entities = new List<Entity>();
                // find x dimension
                if (p1.X != p2.X)
                {
                    // Example: p1 (0,0,0), p2 (4,3,0) and offset 1 give an X path (0,0,0)-(4,0,0)
                    // with third point (0,-1,0), so the dimension reads 4 and sits 1 unit below.
                    // The Y path to (0,3,0) sits 1 unit to the left, and no Z dimension is made.
                    // With offset 0 the third point equals p1, and the dimension lies on the axis
                    // segment.
                    List<Point3D> poly = new List<Point3D>() { p1, new Point3D(p2.X, p1.Y, p1.Z) };
                    offsetVector = new Vector3D(0, -1, 0);
                    poly.Add(p1 + offsetVector * offset);

                    using (LinearPath path = new LinearPath(poly))
                    {
                        entities.AddRange(AnnotationNodeView.createOffsetDimension(this._uid, this.ProjectViewContext, aparams, path, ref labels));
                    }
                }
                // find y dimension
                if (p1.Y != p2.Y)
                {
                    List<Point3D> poly = new List<Point3D>() { p1, new Point3D(p1.X, p2.Y, p1.Z) };

                    offsetVector = new Vector3D(-1, 0, 0);
                    poly.Add(p1 + offsetVector * offset);

                    using (LinearPath path = new LinearPath(poly))
                    {
                        entities.AddRange(AnnotationNodeView.createOffsetDimension(this._uid, this.ProjectViewContext, aparams, path, ref labels));
                    }
                }
                // find z dimension
                if (p1.Z != p2.Z)
                {
                    List<Point3D> poly = new List<Point3D>() { p1, new Point3D(p1.X, p1.Y, p2.Z) };

                    // This direction is not unit length, so the Z dimension stands off by offset
                    // times √2.
                    offsetVector = new Vector3D(-1, -1, 0);
                    poly.Add(p1 + offsetVector * offset);

                    using (LinearPath path = new LinearPath(poly))
                    {
                        entities.AddRange(AnnotationNodeView.createOffsetDimension(this._uid, this.ProjectViewContext, aparams, path, ref labels));
                    }
                }

                return entities;
            }
            return AnnotationNodeView.createOffsetDimension(this._uid, this.ProjectViewContext, aparams, this._polyline, ref labels);
        }
    }
}
