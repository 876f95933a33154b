/*
 * Maps screen points onto the plane through the shape origin perpendicular to the camera view
 * normal captured at construction.
 */
using System.Windows.Forms;
using devDept.Eyeshot;
using devDept.Graphics;
using devDept.Geometry;

namespace LORRAVIA
{
    public class ProjectionHandler : IProjectionHandler
    {
        private readonly Vector3D screenNormal;
        private readonly devDept.Eyeshot.Model model;
        private readonly Point3D shapeOrigin;

        public ProjectionHandler(devDept.Eyeshot.Model _model, Point3D _shapeOrigin)
        {
            screenNormal = _model.Camera.ViewNormal;
            model = _model;
            shapeOrigin = _shapeOrigin;
        }

        public Vector3D ScreenNormal()
        {
            return screenNormal;
        }

        public Point3D ScreenToWorld(Point2D point2)
        {
            Point3D p3;
            // Pixel coordinates are truncated to int, and later camera moves leave this plane
            // unchanged.
            model.ScreenToPlane(new System.Drawing.Point((int) point2.X, (int) point2.Y),
                new Plane(shapeOrigin, screenNormal), out p3);
            return p3;
        }
    }
}
