/*
 * Provides static helpers for an interactive ellipsoid primitive tool. A default centre and radii
 * come from the visible area of the active viewport. The mesh is built as a sphere scaled into an
 * ellipsoid, and rotation matrices are converted to and from X/Y/Z angles in degrees. The
 * manipulator drag and mouse-up handlers find the open PrimitiveEllipsoidWindow and the active
 * CADDocumentViewModel, then copy the dragger's centre, radii and, while rotating, its angles into
 * the window. OnDrag also pushes the dragger's preview entity into temporary geometry, while OnUp
 * stores a copy of the unrotated mesh and moves the static key-based manipulator's origin to the
 * new centre.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.ObjectManipulator;
using devDept.Geometry;
using EntityOperators;
using Eyeshot3DView;

namespace LORRAVIA.ViewModel
{
    public class EllipsoidHelperCommands
    {
        /// <summary>
        /// KeyBasedManipulator that will be used to manipulate ellipsoid
        /// </summary>
        public static KeyShortcutEllipsoidManipulator EllipsoidManipulator;

        public static Transformation SlipEllipsoidTransformation;

        public EllipsoidHelperCommands()
        {
        }

        /// <summary>
        /// When the geometry graph has no nodes, the parameter-less default is returned. Otherwise
        /// the viewport's corners and centre are projected onto a plane, and their world-space
        /// spread sets the size.
        /// </summary>
        public static PrimitiveEllipsoidParameters InitialParameters(
            Render.BaseViewportLayout vl,
            CAD3DGraph geom_graph
            )
        {
            PrimitiveEllipsoidParameters initialPara = new PrimitiveEllipsoidParameters();

            if (geom_graph.GeometryNodeEnumerator.Any())
            {
                // Only the active viewport is measured, so the default size follows whichever view
                // currently has focus.
                var sceneViewport = vl.Viewports[vl.ActiveViewportIndex];

                //viewport corner points
                var first = sceneViewport.Location;
                // Screen-space bottom-right corner and centre, in pixels; the centre uses integer
                // division, so odd sizes round down.
                var second = new System.Drawing.Point(first.X + sceneViewport.Size.Width, first.Y + sceneViewport.Size.Height);
                var middle = new System.Drawing.Point((first.X + second.X) / 2, (first.Y + second.Y) / 2);

                // If no plane comes from the viewport, a plane facing the camera is placed halfway
                // between the near and far plane origins, so the projection lands in the middle of
                // the view depth.
                var screen_z_plane = CADGuideView.GetPlaneFromViewport(sceneViewport);
                if (screen_z_plane == null)
                {
                    screen_z_plane = sceneViewport.Camera.NearPlane;
                    screen_z_plane.Origin = (sceneViewport.Camera.NearPlane.Origin + sceneViewport.Camera.FarPlane.Origin) / 2;
                }

                Point3D p1;
                //the point (3D) corresponding to the top left
                sceneViewport.ScreenToPlane(first, screen_z_plane, out p1);

                Point3D p1a;
                //the point (3D) corresponding to the bottom right
                sceneViewport.ScreenToPlane(second, screen_z_plane, out p1a);

                Point3D p1b;
                //the point (3D) corresponding to the middle
                sceneViewport.ScreenToPlane(middle, screen_z_plane, out p1b);

                // These are the world-space spans between the projected top-left and bottom-right
                // corners along each axis.
                var dx = Math.Abs(p1.X - p1a.X);
                var dy = Math.Abs(p1.Y - p1a.Y);
                var dz = Math.Abs(p1.Z - p1a.Z);

                //Use the smaller of the three as a size reference for most viewing angles
                double diagonal;
                // Looking straight down an axis makes one span exactly zero, and the smaller of
                // the other two is taken. For example, dx=0, dy=10, dz=6 gives 6. Only an exact
                // zero counts; otherwise the average is used, e.g. 3, 6, 9 gives 6.
                if (dx == 0)
                {
                    diagonal = Math.Min(dz, dy);
                }
                else if (dy == 0)
                {
                    diagonal = Math.Min(dz, dx);
                }
                else if (dz == 0)
                {
                    diagonal = Math.Min(dx, dy);
                }
                else
                {
                    diagonal = (dx + dy + dz) / 3; //take average of all three and use this.
                }

                // The radii come from fixed ratios of half the reference size: diagonal 8 gives
                // rx=4, ry=5, rz=3.
                double rx = diagonal / 2;
                double ry = 1.25 * rx;
                double rz = 0.75 * rx;

                // The centre is passed as the vector from the world origin to the point under the
                // middle of the viewport.
                initialPara = new PrimitiveEllipsoidParameters(new Vector3D(Point3D.Origin, p1b), rx, ry, rz);
            }

            return initialPara;
        }

        /// <summary>
        /// Return an ellipsoid mesh scaled by 3 radii, with the center transformed to the position provided.
        /// Ellipsoid is created, scaled, and transformed in same manner as custom primitives.
        /// </summary>
        public static Mesh CreateUnRotatedEllipsoid(PrimitiveEllipsoidWindow win, Point3D center, double[] radii)
        {
            // Stays null when any radius is not positive or slices or stacks are below 2, so
            // callers must expect a null mesh.
            Mesh unrotated = null;

            if (radii[0] > 0 && radii[1] > 0 && radii[2] > 0 && win.Slices >= 2 && win.Stacks >= 2)
            {
                // The sphere has radius radii[0] and is then stretched on Y and Z by their ratio
                // to it. Radii 2, 4, 1 give sy=2 and sz=0.5. Scaling happens before the
                // translation, so the stretch is applied around the world origin.
                unrotated = Mesh.CreateSphere(radii[0], win.Slices, win.Stacks);

                double sy = radii[1] / radii[0];
                double sz = radii[2] / radii[0];

                unrotated.Scale(1, sy, sz);

                unrotated.Translate(center.X, center.Y, center.Z);
            }

            return unrotated;
        }

        /// <summary>
        /// Rescales the window's existing mesh about win.Center by the ratio of each new radius to
        /// its old value. For example, an old X radius of 2 and a new RadiusX of 3 scales X by 1.5.
        /// The method returns without change if any old value is zero or negative, which avoids
        /// dividing by zero.
        /// </summary>
        public static void ScaleUnRotatedEllipsoid(PrimitiveEllipsoidWindow win, double[] oldScales)
        {
            if (oldScales.Any(i => i <= 0))
            {
                return;
            }
            else if(win.UnrotatedEllipsoid != null && !oldScales.Contains(0))
            {
                win.UnrotatedEllipsoid.Scale(win.Center, (win.RadiusX / oldScales[0]), (win.RadiusY / oldScales[1]), (win.RadiusZ / oldScales[2]));
            }
        }

        /// <summary>
        /// Rotate a mesh around a center point by a rotation transformation.  Simply transforms the geometry
        /// from the current state.
        /// </summary>
        public static void RotateEllipsoid(Mesh unrotated, Point3D center, Transformation rotation)
        {
            // A null rotation leaves the mesh untouched. Otherwise each call applies on top of
            // whatever orientation the mesh already has, so repeated calls accumulate.
            if (rotation != null)
            {
                Transformation rotationTransformation = ObjectManipulatorUtility.Rotation(rotation, center, false);
                unrotated.TransformBy(rotationTransformation);
            }
        }

        /// <summary>
        /// Runs on each manipulator drag event. It acts only when the open modeless geometry window
        /// for the active project is a PrimitiveEllipsoidWindow.
        /// </summary>
        public static void OnDrag(object sender, ObjectManipulatorEventArgs e)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                PrimitiveEllipsoidWindow win = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) as PrimitiveEllipsoidWindow;

                if (win != null)
                {
                    CADDocumentViewModel doc = (Workspace.This.ActiveDocumentView as CADDocumentViewModel);
                    EllipsoidDraggingControl dragger = doc.EllipsoidDraggingCtrl;
                    Entity preview = dragger.Preview;

                    win.Center = dragger.CentrePoint;
                    win.RadiusX = dragger.XRadius;
                    win.RadiusY = dragger.YRadius;
                    win.RadiusZ = dragger.ZRadius;

                    // Angles are recomputed only during a rotation. The current X and Z are passed
                    // in so a gimbal-locked matrix keeps them instead of jumping.
                    if (dragger.IsRotating)
                    {
                        double[] angles = GetRotationAngles(dragger.Rotation, win.RotateX, win.RotateZ);
                        win.RotateX = angles[0];
                        win.RotateY = angles[1];
                        win.RotateZ = angles[2];
                    }

                    // The preview entity is wrapped in a one-item list with a fixed label and no
                    // property or label data before being handed to the project's temporary
                    // geometry.
                    var previewData = new List<Tuple<Entity, string, PropertyData, LabelModel>>
                                            {
                                                Tuple.Create<Entity, string, PropertyData, LabelModel>(
                                                    preview, "Ellipsoid Preview", null, null)
                                            };

                    doc.CADProj.GeomGraph.TemporaryGeom.SetPreview(previewData);
                }
            }
        }

        /// <summary>
        /// Does the same copy as OnDrag at the end of a manipulation, without touching the preview.
        /// It also finishes rotation mode and saves the resulting mesh into the window.
        /// </summary>
        public static void OnUp(object sender, ObjectManipulatorEventArgs e)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                PrimitiveEllipsoidWindow win = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) as PrimitiveEllipsoidWindow;

                if (win != null)
                {
                    CADDocumentViewModel doc = (Workspace.This.ActiveDocumentView as CADDocumentViewModel);
                    EllipsoidDraggingControl dragger = doc.EllipsoidDraggingCtrl;

                    // A new Point3D is built so the window does not share the dragger's centre
                    // instance.
                    win.Center = new Point3D(dragger.CentrePoint.X, dragger.CentrePoint.Y, dragger.CentrePoint.Z);
                    win.RadiusX = dragger.XRadius;
                    win.RadiusY = dragger.YRadius;
                    win.RadiusZ = dragger.ZRadius;

                    if (dragger.IsRotating)
                    {
                        double[] angles = GetRotationAngles(dragger.Rotation, win.RotateX, win.RotateZ);
                        win.RotateX = angles[0];
                        win.RotateY = angles[1];
                        win.RotateZ = angles[2];

                        // Cleared after the angles are read, so the next drag does not recompute
                        // angles unless rotation starts again.
                        dragger.IsRotating = false;
                    }

                    // A clone keeps the window's mesh independent of later changes to the
                    // dragger's. The result is null when the dragger has no unrotated mesh.
                    win.UnrotatedEllipsoid = dragger.UnRotated?.Clone() as Mesh;

                    if (EllipsoidManipulator != null && EllipsoidManipulator.KeyBasedManipulator != null)
                    {
                        // Moves the keyboard manipulator's origin to the committed centre so
                        // key-driven moves continue from there.
                        EllipsoidManipulator.KeyBasedManipulator.realTimeOrigin = win.Center.Clone() as Point3D;
                    }
                }
            }
        }

        /// <summary>
        /// Splits a rotation matrix into X, Y, Z angles in degrees for the composition used by
        /// GetTransformation, where [2,0] equals minus the sine of the Y angle. A null rotation
        /// gives all zeros.
        /// </summary>
        public static double[] GetRotationAngles(Transformation rotation, double prevX = 0, double prevZ = 0)
        {
            double[] angles = new double[3];
            if (rotation != null)
            {
                double[,] matrix = rotation.Matrix;
                //check for singularity
                if (matrix[2, 0] == 1 || matrix[2, 0] == -1)
                {
                    // At exactly ±1 the Y angle is ±90° and X and Z cannot be told apart, so the
                    // caller's previous X and Z are kept. A value of 1 means Y is -90°, stored as
                    // 270.
                    angles[2] = prevZ;
                    angles[0] = prevX;

                    if (matrix[2, 0] == 1)
                    {
                        angles[1] = (3 * Math.PI / 2).ToDegrees();
                    }
                    else
                    {
                        angles[1] = (Math.PI / 2).ToDegrees();
                    }
                }
                else
                {
                    double[] angles1 = new double[3];
                    // Two valid solutions exist, Y and 180°−Y, and dividing by the cosine flips
                    // the signs for the second. For a pure 30° Z rotation, the first gives (0, 0,
                    // 30) and the second (±180, 180, -150).
                    double radY1 = -Math.Asin(matrix[2, 0]);
                    angles1[1] = radY1.ToDegrees();
                    angles1[2] =
                        Math.Atan2(matrix[1, 0] / Math.Cos(radY1), matrix[0, 0] / Math.Cos(radY1)).ToDegrees();
                    angles1[0] = Math.Atan2(matrix[2, 1] / Math.Cos(radY1), matrix[2, 2] / Math.Cos(radY1)).ToDegrees();

                    double[] angles2 = new double[3];
                    double radY2 = (Math.PI - radY1);
                    angles2[1] = radY2.ToDegrees();
                    angles2[2] =
                        Math.Atan2(matrix[1, 0] / Math.Cos(radY2), matrix[0, 0] / Math.Cos(radY2)).ToDegrees();
                    angles2[0] = Math.Atan2(matrix[2, 1] / Math.Cos(radY2), matrix[2, 2] / Math.Cos(radY2)).ToDegrees();

                    //which pair of angles is closest to zero?
                    double sum1 = angles1[0] * angles1[0] + angles1[1] * angles1[1] + angles1[2] * angles1[2];
                    double sum2 = angles2[0] * angles2[0] + angles2[1] * angles2[1] + angles2[2] * angles2[2];

                    // The solution with the smaller sum of squared angles is kept, so small
                    // rotations read as small numbers; on a tie the second solution wins.
                    if (sum1 < sum2)
                    {
                        angles = angles1;
                    }
                    else
                    {
                        angles = angles2;
                    }
                }

                //normalize angles to 0-360
                while (angles[0] < 0)
                {
                    angles[0] += 360;
                }

                while (angles[1] < 0)
                {
                    angles[1] += 360;
                }

                while (angles[2] <0 )
                {
                    angles[2] += 360;
                }

                // After these loops each angle lies in [0, 360); for example, -150 becomes 210 and
                // exactly 360 becomes 0.
                while (angles[0] >= 360)
                {
                    angles[0] -= 360;
                }

                while (angles[1] >= 360)
                {
                    angles[1] -= 360;
                }

                while (angles[2] >= 360)
                {
                    angles[2] -= 360;
                }
            }

            return angles;
        }

        /// <summary>
        /// Converts degrees to radians and builds a transform that applies X, then Y, then Z about
        /// the origin before translating to center. For example, angles (0, 0, 90) and center (1,
        /// 2, 3) send (1, 0, 0) to (0, 1, 0) and then to (1, 3, 3).
        /// </summary>
        public static Transformation GetTransformation(double[] angles, Point3D center)
        {
            Transformation xRot = new Rotation((angles[0] * Math.PI / 180), Vector3D.AxisX);
            Transformation yRot = new Rotation((angles[1] * Math.PI / 180), Vector3D.AxisY);
            Transformation zRot = new Rotation((angles[2] * Math.PI / 180), Vector3D.AxisZ);

            return (Transformation)new Translation(new Vector3D(Point3D.Origin, center)) * zRot * yRot * xRot;
        }

        /// <summary>
        /// The menu's done and cancel events are forwarded to the ellipsoid window's Okay or
        /// Cancel; when no such window is open, nothing happens.
        /// </summary>
        public static void EllipsoidDone(object sender, DoneCancelMenuEventArgs e)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                PrimitiveEllipsoidWindow win = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) as PrimitiveEllipsoidWindow;

                if (win != null)
                {
                    win.Okay();
                }
            }
        }

        public static void EllipsoidCancel(object sender, DoneCancelMenuEventArgs e)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                PrimitiveEllipsoidWindow win = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) as PrimitiveEllipsoidWindow;

                if (win != null)
                {
                    win.Cancel();
                }
            }
        }
    }
}
