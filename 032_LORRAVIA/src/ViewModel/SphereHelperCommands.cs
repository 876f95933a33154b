/*
 * Static helpers for the sphere primitive tool. InitialParameters derives a default centre and
 * radius from the active viewport, and CreateSphere builds a UV-sphere or icosphere mesh from the
 * window's settings. The drag, mouse-up, done and cancel handlers each look for an open
 * PrimitiveSphereWindow for the active project and act on it. They push the dragging control's
 * centre, radius and preview into that window, or finish or cancel it. OnUp also keeps the static
 * SphereManipulator's origin in step with the window's centre.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.ObjectManipulator;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;
using LORRAVIA.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Point = System.Drawing.Point;

namespace LORRAVIA.ViewModel
{
    public class SphereHelperCommands
    {
        /// <summary>
        /// Shared across all handlers; OnUp checks both it and its KeyBasedManipulator for null
        /// before updating the origin.
        /// </summary>
        public static KeyShortcutSphereManipulator SphereManipulator;

        public SphereHelperCommands()
        {
        }

        /// <summary>
        /// Returns default parameters when the graph has no geometry nodes. Otherwise it projects
        /// the viewport's Location point, the point offset from it by the full width and height,
        /// and their midpoint onto a plane.
        /// </summary>
        public static PrimitiveSphereParameters InitialParameters(Render.BaseViewportLayout vl, CAD3DGraph geom_graph)
        {
            PrimitiveSphereParameters p = new PrimitiveSphereParameters();

            if (geom_graph.GeometryNodeEnumerator.Any())
            {
                Viewport v = vl.Viewports[vl.ActiveViewportIndex];
                Point topLeft = v.Location;
                Point topRight = new Point(topLeft.X + v.Size.Width, topLeft.Y + v.Size.Height);
                Point topLeftRight = new Point((topLeft.X + topRight.X) / 2, (topLeft.Y + topRight.Y) / 2);

                // The plane to project to.
                Plane projectionPlane = CADGuideView.GetPlaneFromViewport(v);

                if (projectionPlane == null)
                {
                    // With no guide plane, the near plane is used, with its origin moved halfway
                    // to the far plane's origin.
                    projectionPlane = v.Camera.NearPlane;
                    projectionPlane.Origin = (v.Camera.NearPlane.Origin + v.Camera.FarPlane.Origin) / 2;
                }

                v.ScreenToPlane(topLeft, projectionPlane, out Point3D p0);
                v.ScreenToPlane(topRight, projectionPlane, out Point3D p2);
                v.ScreenToPlane(topLeftRight, projectionPlane, out Point3D centrePoint);

                // Per-axis extents of the projected diagonal. An axis with zero extent is skipped:
                // x 40, y 0, z 20 gives min(20, 40) = 20. The x check runs first, so x 0 and y 0
                // gives min(z, 0) = 0.
                double xLength = Math.Abs(p0.X - p2.X);
                double yLength = Math.Abs(p0.Y - p2.Y);
                double zLength = Math.Abs(p0.Z - p2.Z);
                double radius;

                if (xLength == 0)
                {
                    radius = Math.Min(zLength, yLength);       
                } else if (yLength == 0)
                {
                    radius = Math.Min(zLength, xLength);
                } else if (zLength == 0)
                {
                    radius = Math.Min(xLength, yLength);
                }else
                {
                    radius = (xLength + yLength + zLength) / 3;   //Get the mean average for the ratios
                }
                // The centre is passed as the vector from the world origin to the projected
                // midpoint, and the radius is halved: 20 becomes 10.
                p = new PrimitiveSphereParameters(new Vector3D(Point3D.Origin, centrePoint), radius / 2);
            }
            return p;
        }

        /// <summary>
        /// Returns null for a radius of zero or below, for a UV sphere with fewer than 3 slices or
        /// 2 stacks, and for any other creation method.
        /// </summary>
        public static Mesh CreateSphere(PrimitiveSphereWindow win, Point3D center, double radius)
        {
            if (radius <= 0)
            {
                return null; // radius must be chosen for an adequate position of the mouse.
            }
            Spherecalc sphereCalc = new Spherecalc();
            Mesh sphereMesh = null;
            if (win.Method == SphereCreationMethods.UV_SPHERE)
            {
                if (win.Slices >= 3 && win.Stacks >= 2)
                {
                    sphereMesh = Mesh.CreateSphere(radius, win.Slices, win.Stacks);
                    if (sphereMesh != null)
                    {
                        sphereMesh.Translate(center.X, center.Y, center.Z);
                    }
                }
            }else if(win.Method == SphereCreationMethods.ICOSPHERE)
            {
                // The icosphere is generated by Spherecalc from the window's clockwise, recursion
                // and shape settings, with a wait cursor shown during generation.
                sphereCalc.SetFunction(win.Clockwise, win.Recursion, (int)win.Shape);
                using (new WaitCursor())
                {
                    sphereCalc.GenerateSphere();
                }
                (double, double, double)[] vertices = sphereCalc.outputVertices;
                (int, int, int)[] indexes = sphereCalc.outputIndexedTriangles;

                sphereMesh = new Mesh();
                sphereMesh.Vertices = vertices.Select(t => new Point3D(t.Item1, t.Item2, t.Item3)).ToArray();
                sphereMesh.Triangles = indexes.Select(t => new IndexTriangle(t.Item1, t.Item2, t.Item3)).ToArray();
                sphereMesh.FixNormals();
                // The mesh is translated first and then scaled about the centre. A generated
                // vertex at distance d from the world origin therefore ends at distance d times
                // radius from the centre.
                sphereMesh.Translate(center.X, center.Y, center.Z);
                sphereMesh.Scale(center, radius);
            }
            return sphereMesh;
        }

        /// <summary>
        /// Copies the dragging control's centre and radius into the window and shows its preview
        /// entity as one-item temporary geometry. Nothing happens unless a PrimitiveSphereWindow is
        /// open for the active project.
        /// </summary>
        public static void OnDrag(object sender, ObjectManipulatorEventArgs e)
        {

            if (Workspace.This.AnyModelessWindowsOpen())
            {
                if (Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) is PrimitiveSphereWindow win)
                {
                    //interacting with Cartesian system viewport.
                    CADDocumentViewModel docViewModel = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
                    SphereDraggingControl sphCtrl = docViewModel.SphereDraggingCtrl;
                    Entity preview = sphCtrl.Preview;
                    win.Center = sphCtrl.CentrePoint;
                    win.Radius = sphCtrl.Radius;

                    // Store the preview to be drawn.
                    List<Tuple<Entity, string, PropertyData, LabelModel>> list = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                    list.Add(Tuple.Create(preview, "Sphere Preview", (PropertyData)null, (LabelModel)null));
                    docViewModel.CADProj.GeomGraph.TemporaryGeom.SetPreview(list, false, true, null, false, null, false, false, 0.15, false, 2);
                }
            }
        }

        public static void OnUp(object sender, ObjectManipulatorEventArgs e)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                if (Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) is PrimitiveSphereWindow win)
                {
                    SphereDraggingControl sphCtrl = (Workspace.This.ActiveDocumentView as CADDocumentViewModel).SphereDraggingCtrl;
                    // A new Point3D is built so the window's centre is a separate object from the
                    // control's point.
                    win.Center = new Point3D(sphCtrl.CentrePoint.X, sphCtrl.CentrePoint.Y, sphCtrl.CentrePoint.Z);
                    win.Radius = sphCtrl.Radius;
                    // The window receives a clone of the preview mesh, or null when there is no
                    // preview.
                    win.Sphere = (Mesh)sphCtrl.Preview?.Clone();

                    //Update the original point the shortcut manipulator uses to create the sphere so it doesn't malfunction.
                    if (SphereManipulator != null && SphereManipulator.KeyBasedManipulator != null)
                    {
                        SphereManipulator.KeyBasedManipulator.realTimeOrigin = win.Center.Clone() as Point3D;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the menu's Done to the sphere window's Okay; nothing happens when no such
        /// window is open.
        /// </summary>
        public static void SphereDone(object sender, DoneCancelMenuEventArgs e)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                if (Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) is PrimitiveSphereWindow win)
                {
                    win.Okay();
                }
            }
        }

        /// <summary>
        /// Forwards the menu's Cancel to the sphere window's Cancel; nothing happens when no such
        /// window is open.
        /// </summary>
        public static void SphereCancel(object sender, DoneCancelMenuEventArgs e)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                if (Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, typeof(ModelessGeometryWindow)) is PrimitiveSphereWindow win)
                {
                    win.Cancel();
                }
            }
        }
    }
}
