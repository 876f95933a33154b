/*
 * Specialises the key-driven manipulator for spheres and ellipsoids. At begin, each records the
 * shape's radii (and the sphere also its centre), turns on interactive mode and detaches the Done
 * and Cancel menu handlers. Each preview lets the base transform the points, rescales the
 * begin-time radii by the transformation's scale factors, refreshes the shape through its helper
 * and appends a label. Commit ends interactive mode and finalises the shape. Cancel writes the
 * recorded values back, raises the window's DataChanged and re-attaches the menu handlers. The
 * sphere manipulator passes rotate as false, the ellipsoid one as true.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using System;
using System.Windows;
using devDept.Eyeshot.Entities;
using System.Windows.Forms;
using static LORRAVIA.ViewModel.KeyBasedManipulator;

namespace LORRAVIA.ViewModel
{
    public class KeyShortcutSphereManipulator : KeyShortcutObjectManipulator
    {
        /// <summary>
        /// Sphere centre at OnBegin, written back to the window on cancel.
        /// </summary>
        private Point3D originalCenter;
        /// <summary>
        /// Radius at OnBegin. Previews scale this value, not the current radius, so factors do not
        /// compound; it stays 1.0 until OnBegin runs.
        /// </summary>
        private double radius = 1.0;
        public KeyShortcutSphereManipulator(
            Render.BaseViewportLayout _model,
            SphereDraggingControl ipc, 
            PrimitiveSphereWindow sphere) : 
            base(_model, ipc, sphere, false) {}

        protected override void OnBegin(object sender, EventArgs e)
        {
            SphereDraggingControl sphere;
            sphere = ioc as SphereDraggingControl;
            // If ioc is not a SphereDraggingControl, the whole begin step, including the base, is
            // skipped.
            if (sphere != null)
            {
                base.OnBegin(sender, e);
                sphere.UsingInteractive = true;
                // Interactive mode is switched on and the centre updated before the radius and
                // centre are recorded.
                sphere.UpdateInteractiveCenter();
                radius = sphere.Radius;
                originalCenter = sphere.CentrePoint.Clone() as Point3D;
                CommandList.DoneMenuEventHandler -= SphereHelperCommands.SphereDone;
                CommandList.CancelMenuEventHandler -= SphereHelperCommands.SphereCancel;
            }
        }

        protected override void OnPreview(object sender, EventArgs e)
        {
            KeyBasedManipulator.TransformationEventArgs args;
            args = e as KeyBasedManipulator.TransformationEventArgs;
            if (args != null)
            {
                base.OnPreview(sender, e);
                Transformation move_transformation;
                move_transformation = args.Transformation?.Clone() as Transformation;
                SphereDraggingControl sphere;
                sphere = ioc as SphereDraggingControl;
                // Only a scale changes the radius, using the first factor that is not 1.0, checked
                // X, then Y, then Z. With radius 2 and factors X 1, Y 1.5, Z 1.5, the new radius
                // is 3.
                if (sphere != null && sphere.DraggingObject is DraggingSphere && move_transformation.IsScaled)
                {
                    if (move_transformation.ScaleFactorX != 1.0)
                    {
                        sphere.Radius = radius * move_transformation.ScaleFactorX;
                    }
                    else if (move_transformation.ScaleFactorY != 1.0)
                    {
                        sphere.Radius = radius * move_transformation.ScaleFactorY;
                    }
                    else
                    {
                        sphere.Radius = radius * move_transformation.ScaleFactorZ;
                    }
                }
                // The refresh runs on every preview, move or scale, and then the label is added.
                SphereHelperCommands.OnDrag(null, null);
                AddLabel(args);
            }
        }

        /// <summary>
        /// Adds the radius for a scale or the centre otherwise, to three decimals, read from the
        /// PrimitiveSphereWindow; there is no rotation line.
        /// </summary>
        protected override void AddLabel(KeyBasedManipulator.TransformationEventArgs args)
        {
            if (this.win is PrimitiveSphereWindow sphere)
            {
                if (args.Transformation.IsScaled)
                {
                    KeyBasedManipulator.DisplayText += string.Format("\nRadius: {0:F3}", sphere.Radius);
                }
                else
                {
                    KeyBasedManipulator.DisplayText += string.Format("\nCenter: ({0:F3}, {1:F3}, {2:F3})", sphere.Center.X, sphere.Center.Y, sphere.Center.Z);
                }
            }
            var ptsample = new LabeledPointTextOnly(new TextOnlyPointLabelModel("", KeyBasedManipulator.TextPoint, 
                new devDept.Eyeshot.Labels.TextOnly(KeyBasedManipulator.TextPoint,
                    KeyBasedManipulator.DisplayText, new System.Drawing.Font("", 8f), System.Drawing.Color.Red)));
            KeyBasedManipulator.addLabel(ptsample);
        }

        protected override void OnCommit(object sender, EventArgs e)
        {
            DraggingSphere drag;
            drag = ioc.DraggingObject as DraggingSphere;
            // The commit work, including base.OnCommit and re-attaching the menu handlers, happens
            // only for a DraggingSphere with TransformationEventArgs.
            if (drag != null && e is KeyBasedManipulator.TransformationEventArgs)
            {
                base.OnCommit(sender, e);
                drag.UsingInteractive = false;
                // Re-centres the control after interactive mode is turned off.
                ioc.Center();
                CommandList.DoneMenuEventHandler += SphereHelperCommands.SphereDone;
                CommandList.CancelMenuEventHandler += SphereHelperCommands.SphereCancel;
            }
        }

        protected override void OnCancel(object sender, EventArgs e)
        {
            DraggingSphere drag;
            drag = ioc.DraggingObject as DraggingSphere;
            if (drag != null && e is KeyBasedManipulator.TransformationEventArgs)
            {
                // The base restores the saved points, then the window's centre and radius are
                // reset to the begin-time values and DataChanged is raised with null arguments.
                base.OnCancel(sender, e);
                PrimitiveSphereWindow sphere;
                sphere = win as PrimitiveSphereWindow;
                if (sphere != null)
                {
                    drag.UsingInteractive = false;
                    sphere.Center = originalCenter.Clone() as Point3D;
                    sphere.Radius = radius;
                    sphere.DataChanged?.Invoke(null, null);
                }
                CommandList.DoneMenuEventHandler += SphereHelperCommands.SphereDone;
                CommandList.CancelMenuEventHandler += SphereHelperCommands.SphereCancel;
            }
        }
    }

    public class KeyShortcutEllipsoidManipulator : KeyShortcutObjectManipulator
    {
        /// <summary>
        /// Per-axis radii at OnBegin, each scaled by its own factor in previews and restored on
        /// cancel; they stay 1.0 until OnBegin runs.
        /// </summary>
        private double xradius = 1.0;
        private double yradius = 1.0;
        private double zradius = 1.0;
        public KeyShortcutEllipsoidManipulator(
            Render.BaseViewportLayout _model,
            EllipsoidDraggingControl ipc, 
            PrimitiveEllipsoidWindow ellipsoid) : 
            base(_model, ipc, ellipsoid, true) {}

        protected override void OnBegin(object sender, EventArgs e)
        {
            EllipsoidDraggingControl ellipsoid;
            ellipsoid = ioc as EllipsoidDraggingControl;
            // If ioc is not an EllipsoidDraggingControl, the whole begin step, including the base,
            // is skipped.
            if (ellipsoid != null)
            {
                base.OnBegin(sender, e);
                ellipsoid.UsingInteractive = true;
                // Interactive mode is switched on and the centre updated before the three radii
                // are recorded.
                ellipsoid.UpdateInteractiveCenter();
                xradius = ellipsoid.XRadius;
                yradius = ellipsoid.YRadius;
                zradius = ellipsoid.ZRadius;
                CommandList.DoneMenuEventHandler -= EllipsoidHelperCommands.EllipsoidDone;
                CommandList.CancelMenuEventHandler -= EllipsoidHelperCommands.EllipsoidCancel;
            }
        }

        protected override void OnPreview(object sender, EventArgs e)
        {
            KeyBasedManipulator.TransformationEventArgs args;
            args = e as KeyBasedManipulator.TransformationEventArgs;
            if (args != null)
            {
                base.OnPreview(sender, e);
                Transformation move_transformation;
                move_transformation = args.Transformation?.Clone() as Transformation;
                EllipsoidDraggingControl ellipsoid;
                ellipsoid = ioc as EllipsoidDraggingControl;
                // Each radius is scaled from its begin-time value by its own axis factor. An X
                // radius of 2 with ScaleFactorX 1.5 becomes 3, while a factor of 1 leaves that
                // radius at its begin value.
                if (ellipsoid != null && ellipsoid.DraggingObject is DraggingEllipsoid && move_transformation.IsScaled)
                {
                    ellipsoid.XRadius = xradius * move_transformation.ScaleFactorX;
                    ellipsoid.YRadius = yradius * move_transformation.ScaleFactorY;
                    ellipsoid.ZRadius = zradius * move_transformation.ScaleFactorZ;
                }
                // The refresh runs on every preview, then the label is added.
                EllipsoidHelperCommands.OnDrag(null, null);
                AddLabel(args);
            }
        }

        /// <summary>
        /// Adds the window's rotation angles, radii or centre, depending on the mode, to three
        /// decimals, then shows DisplayText as a red label.
        /// </summary>
        protected override void AddLabel(KeyBasedManipulator.TransformationEventArgs args)
        {
            if (this.win is PrimitiveEllipsoidWindow ellipsoid)
            {
                if (args.Rotation)
                {
                    KeyBasedManipulator.DisplayText += string.Format("\nAngles: X:{0:F3}, Y:{1:F3}, Z:{2:F3}",
                    ellipsoid.RotateX, ellipsoid.RotateY, ellipsoid.RotateZ);
                }
                else if (args.Transformation.IsScaled)
                {
                    KeyBasedManipulator.DisplayText += string.Format("\nRadii: X: {0:F3}, Y: {1:F3}, Z: {2:F3}",
                    ellipsoid.RadiusX, ellipsoid.RadiusY, ellipsoid.RadiusZ);
                }
                else
                {
                    KeyBasedManipulator.DisplayText += string.Format("\nCenter: ({0:F3}, {1:F3}, {2:F3})",
                    ellipsoid.Center.X, ellipsoid.Center.Y, ellipsoid.Center.Z);
                }
            }
            var ptsample = new LabeledPointTextOnly(new TextOnlyPointLabelModel("", KeyBasedManipulator.TextPoint, 
                new devDept.Eyeshot.Labels.TextOnly(KeyBasedManipulator.TextPoint,
                    KeyBasedManipulator.DisplayText, new System.Drawing.Font("", 8f), System.Drawing.Color.Red)));
            KeyBasedManipulator.addLabel(ptsample);
        }

        protected override void OnCommit(object sender, EventArgs e)
        {
            DraggingEllipsoid drag;
            drag = ioc.DraggingObject as DraggingEllipsoid;
            // Runs only for a DraggingEllipsoid with TransformationEventArgs. The base restores
            // the window and operation, then interactive mode is cleared before
            // SetTransformationAfterInteractive is called.
            if (drag != null && e is KeyBasedManipulator.TransformationEventArgs)
            {
                base.OnCommit(sender, e);
                drag.UsingInteractive = false;
                drag.SetTransformationAfterInteractive();
                CommandList.DoneMenuEventHandler += EllipsoidHelperCommands.EllipsoidDone;
                CommandList.CancelMenuEventHandler += EllipsoidHelperCommands.EllipsoidCancel;
            }
        }

        protected override void OnCancel(object sender, EventArgs e)
        {
            EllipsoidDraggingControl ellipsoid;
            ellipsoid = ioc as EllipsoidDraggingControl;
            if (ellipsoid != null)
            {
                DraggingEllipsoid drag;
                drag = ioc.DraggingObject as DraggingEllipsoid;
                // The base restores points or axes first. If the window cast succeeds, the points
                // are returned to the original centre, the begin-time radii written back and the
                // helper's OnUp run, then interactive mode is cleared and DataChanged raised.
                if (drag != null && e is KeyBasedManipulator.TransformationEventArgs)
                {
                    base.OnCancel(sender, e);
                    PrimitiveEllipsoidWindow ellipsoid_window;
                    ellipsoid_window = win as PrimitiveEllipsoidWindow;
                    if (ellipsoid_window != null)
                    {
                        drag.ReturnUnRotatedToOriginalCenter();
                        ellipsoid.XRadius = xradius;
                        ellipsoid.YRadius = yradius;
                        ellipsoid.ZRadius = zradius;
                        EllipsoidHelperCommands.OnUp(null, null);
                        drag.UsingInteractive = false;
                        ellipsoid_window.DataChanged?.Invoke(null, null);
                    }
                    // The menu handlers come back whenever the object and args checks pass, even
                    // if the window cast fails.
                    CommandList.DoneMenuEventHandler += EllipsoidHelperCommands.EllipsoidDone;
                    CommandList.CancelMenuEventHandler += EllipsoidHelperCommands.EllipsoidCancel;
                }
            }
        }
    }

 }
