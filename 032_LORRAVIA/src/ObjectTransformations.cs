/*
 * Builds the flat profiles and solid meshes for applying a box or cylinder to a model from one of
 * six view directions, and finds a matching position on the model. getCenter takes the model's
 * external-shell bounding box and returns its center with the view-axis coordinate moved to one
 * face of the box. getBlankEntity draws a rectangle or circle in the XY plane, turns it to face
 * the view and shifts it along the view axis to a given center. extrudePrim turns such a flat
 * region into a mesh through the model's depth. ActionCompletedEventArgs carries an UndoableAction
 * to subscribers.
 */
using System;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using Region = devDept.Eyeshot.Entities.Region;
using devDept.Geometry;
using LORRAVIA.UserInterface;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// Event data that hands an UndoableAction to subscribers; it is set once in the constructor
    /// and exposed read-only.
    /// </summary>
    public class ActionCompletedEventArgs : EventArgs
    {
        private readonly UndoableAction action_;
        public ActionCompletedEventArgs(UndoableAction action)
        {
            this.action_ = action;
        }
        public UndoableAction Action
        {
            get { return this.action_; }
        }
    }
    public class ObjectTransformations
    {
        public EventHandler<ActionCompletedEventArgs> done;
        public ObjectTransformations()
        {
        }

        private void Vl_MouseMove(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Makes a size_x by size_y rectangle region and rotates it by rotation_angle degrees about
        /// the Z axis through its own center. Regen(0) runs first so that the BoxMin, BoxMax and
        /// BoxSize read below are current.
        /// </summary>
        Entity getBlankBox(double x, double y, double size_x, double size_y, double rotation_angle)
        {
            var tempBox = new RectangularRegion(x, y, size_x, size_y);
            Plane globalWorkingPlane = Plane.XY;
            // The XY plane's equation normal is (0, 0, 1), so the rotation axis is Z.
            var axis = new Vector3D(globalWorkingPlane.Equation.X, globalWorkingPlane.Equation.Y, globalWorkingPlane.Equation.Z);
            tempBox.Regen(0);

            Point3D center = (tempBox.BoxMax + tempBox.BoxMin) / 2;
            Transformation t1 = new Translation(center.X, center.Y, center.Z),
               t2 = new Translation(-tempBox.BoxSize.X / 2, -tempBox.BoxSize.Y / 2, -tempBox.BoxSize.Z / 2),
               t3 = new Rotation(rotation_angle * Math.PI / 180, axis),
               t4 = new Translation(-center.X, -center.Y, -center.Z);
            // Read right to left, the product moves the center to the origin (t4), rotates by the
            // angle in radians (t3), moves it back (t1), then offsets by minus half the size (t2).
            // Example: a 10 by 4 rectangle at 45 degrees turns by π/4 about its center, then
            // shifts by (-5, -2, 0).
            tempBox.TransformBy(t2 * t1 * t3 * t4);
            return tempBox;
        }

        /// <summary>
        /// Cylinder mode gives a circle of radius size_x at (x, y), and Box mode gives the rotated
        /// rectangle; size_y and rotation_angle matter only for the box. The shape is then rotated
        /// so its plane faces the view and moved along the view axis to center_'s coordinate on
        /// that axis.
        /// </summary>
        public Entity getBlankEntity(double x, double y, double size_x, double size_y, double rotation_angle, Point3D center_, BCGeometryApplicationMode mode, BCGeometryApplicationDirection view)
        {
            Entity tempBox = null;
            if (mode == BCGeometryApplicationMode.Cylinder)
                tempBox = getBlankCircle(x, y, size_x);
            else if (mode == BCGeometryApplicationMode.Box)
                tempBox = getBlankBox(x, y, size_x, size_y, rotation_angle);

            // A quarter turn about X maps (x, y, 0) to (x, 0, y), into the XZ plane. The quarter
            // turn about -Z by a negative angle equals +π/2 about Z, giving (0, x, y) in the YZ
            // plane.
            if (view == BCGeometryApplicationDirection.Right) //YZ
            {
                Transformation r1 = new Rotation((Math.PI / 2), new Vector3D(1, 0, 0));
                tempBox.TransformBy(r1);
                Transformation r2 = new Rotation(-(Math.PI / 2), new Vector3D(0, 0, -1));
                tempBox.TransformBy(r2);
            }

            // This is the same net rotation as Right, also ending in the YZ plane.
            if (view == BCGeometryApplicationDirection.Left)
            {
                Transformation r1 = new Rotation((Math.PI / 2), new Vector3D(1, 0, 0));
                tempBox.TransformBy(r1);
                Transformation r2 = new Rotation((Math.PI / 2), new Vector3D(0, 0, 1));
                tempBox.TransformBy(r2);
            }
            if (view == BCGeometryApplicationDirection.Back)
            {
                Transformation r1 = new Rotation((Math.PI / 2), new Vector3D(1, 0, 0));
                tempBox.TransformBy(r1);
            }
            // A negative angle about the negative X axis equals a positive quarter turn about +X,
            // so Front gets the same XZ-plane shape as Back.
            if (view == BCGeometryApplicationDirection.Front)
            {
                Transformation r1 = new Rotation(-(Math.PI / 2), new Vector3D(-1, 0, 0));
                tempBox.TransformBy(r1);
            }

            // Top and Bottom need no rotation. Each view moves the shape only along its own axis,
            // so the other two coordinates stay as x and y placed them.
            if (view == BCGeometryApplicationDirection.Bottom || view == BCGeometryApplicationDirection.Top)
            {
                var t2 = new Translation(0, 0, center_.Z);
                tempBox.TransformBy(t2);
            }
            else if (view == BCGeometryApplicationDirection.Right || view == BCGeometryApplicationDirection.Left)
            {
                var t2 = new Translation(center_.X, 0, 0);
                tempBox.TransformBy(t2);
            }
            else if (view == BCGeometryApplicationDirection.Back || view == BCGeometryApplicationDirection.Front)
            {
                var t2 = new Translation(0, center_.Y, 0);
                tempBox.TransformBy(t2);
            }
            return tempBox;
        }
        /// <summary>
        /// Extrudes the region as a mesh along the view direction by 1.2 times the model size on
        /// that axis, then shifts it back by 0.1 times that size, so it overhangs both faces by
        /// 10%. Example: Top with BoxSize.Z = 10 extrudes down 12 and moves up 1, spanning from the
        /// face +1 to the face -11. tempBox must be a Region, and an unmatched view returns null.
        /// </summary>
        Entity extrudePrim(Entity tempBox, BCGeometryApplicationDirection view, Size3D BoxSize)
        {
            Entity pp2 = null;

            if (view == BCGeometryApplicationDirection.Top)
            {
                double offset = (BoxSize.Z) * 1.2;
                pp2 = ((Region)tempBox).ExtrudeAsMesh(new Vector3D(0, 0, -offset), 0, Mesh.natureType.RichSmooth);
                pp2.Translate(0, 0, (BoxSize.Z) * .1);
            }
            else if (view == BCGeometryApplicationDirection.Bottom)
            {
                double offset = (BoxSize.Z) * 1.2;
                pp2 = ((Region)tempBox).ExtrudeAsMesh(new Vector3D(0, 0, offset), 0, Mesh.natureType.RichSmooth);
                pp2.Translate(0, 0, -(BoxSize.Z) * .1);
            }
            else if (view == BCGeometryApplicationDirection.Back)
            {
                double offset = (BoxSize.Y) * 1.2;
                pp2 = ((Region)tempBox).ExtrudeAsMesh(new Vector3D(0, offset, 0), 0, Mesh.natureType.RichSmooth);
                pp2.Translate(0, -(BoxSize.Y) * .1, 0);
            }
            else if (view == BCGeometryApplicationDirection.Front)
            {
                double offset = (BoxSize.Y) * 1.2;
                pp2 = ((Region)tempBox).ExtrudeAsMesh(new Vector3D(0, -offset, 0), 0, Mesh.natureType.RichSmooth);
                pp2.Translate(0, BoxSize.Y * .1, 0);
            }
            else if (view == BCGeometryApplicationDirection.Right)
            {
                double offset = (BoxSize.X) * 1.2;
                pp2 = ((Region)tempBox).ExtrudeAsMesh(new Vector3D(offset, 0, 0), 0, Mesh.natureType.RichSmooth);
                pp2.Translate(-(BoxSize.X) * .1, 0, 0);
            }
            else if (view == BCGeometryApplicationDirection.Left)
            {
                double offset = (BoxSize.X) * 1.2;
                pp2 = ((Region)tempBox).ExtrudeAsMesh(new Vector3D(-offset, 0, 0), 0, Mesh.natureType.RichSmooth);
                pp2.Translate((BoxSize.X) * .1, 0, 0);
            }
            return pp2;
        }

        /// <summary>
        /// Approximates the circle by a polyline with points spaced every 1/32 of the
        /// circumference, about 32 segments. It is regenerated so it is ready to use.
        /// </summary>
        Entity getBlankCircle(double x, double y, double radius)
        {
            var cir = new Circle(x, y, 0, radius);
            var tempCir = new Region(new LinearPath(cir.GetPointsByLength(cir.Length() / 32)));
            tempCir.Regen(0);
            return tempCir;
        }
        /// <summary>
        /// A null project, a null graph or a failed bounding-box query returns the origin.
        /// Otherwise the box center is returned with one coordinate moved to a face: Top uses max
        /// Z, Bottom min Z, Right min X, Left max X, Back min Y and Front max Y.
        /// </summary>
        public Point3D getCenter(ICAD3DProject proj, BCGeometryApplicationDirection view)
        {
            var graph = proj?.GeomGraph;
            if (graph == null || !graph.BoundingBoxOfExternalShell(out var min, out var max))
            {
                return Point3D.Origin;
            }

            var lineCenter = ((Point3D)(min + max)) / 2;
            new Plane(lineCenter, new Vector3D(0, 0, -1));

            // Example: min (0,0,0) and max (10,20,30) give the center (5,10,15), and Top returns
            // (5,10,30).
            if (view == BCGeometryApplicationDirection.Top)
            {
                lineCenter.Z = max.Z;
            } 
            else if (view == BCGeometryApplicationDirection.Bottom)
            {
                lineCenter.Z = min.Z;
                new Plane(lineCenter, new Vector3D(0, 0, 1));

            }
            else if (view == BCGeometryApplicationDirection.Right)
            {
                lineCenter.X = min.X;
                new Plane(lineCenter, new Vector3D(-1, 0, 0));
            }
            else if (view == BCGeometryApplicationDirection.Left)
            {
                lineCenter.X = max.X;
                new Plane(lineCenter, new Vector3D(1, 0, 0));
            }
            else if (view == BCGeometryApplicationDirection.Back)
            {
                lineCenter.Y = min.Y;
                new Plane(lineCenter, new Vector3D(0, 1, 0));
            }
            else if (view == BCGeometryApplicationDirection.Front)
            {
                lineCenter.Y = max.Y;
                new Plane(lineCenter, new Vector3D(0, -1, 0));
            }
            return lineCenter;
        }
    }

}
