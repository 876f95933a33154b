/*
 * Specialises the key-driven manipulator for planes and boxes. On begin, each subclass detaches
 * the shape's Done and Cancel menu handlers. On preview, it lets the base move or rotate the
 * geometry, runs the shape's helper command to refresh it and appends the shape's values to the
 * on-screen label. On commit or cancel, it writes results or restores start values, then
 * re-attaches the menu handlers. The plane class restores its window parameters from a snapshot on
 * cancel, while the box class drives BoxHelperCommands' mouse-down, drag and up entry points with
 * null arguments.
 */
using System;
using static LORRAVIA.ViewModel.KeyBasedManipulator;

namespace LORRAVIA.ViewModel
{
    /// <summary>
    /// Plane variant. It expects a PlaneDraggingControl whose object is a DraggingPlane and a
    /// PlaneWindow, and skips its work when these casts fail.
    /// </summary>
    public class KeyShortcutPlaneManipulator : KeyShortcutObjectManipulator
    {
        /// <summary>
        /// Window parameters captured at OnBegin and written back by OnCancel.
        /// </summary>
        private PrimitivePlaneParameters originalParameters;
        public KeyShortcutPlaneManipulator(
            Render.BaseViewportLayout _model,
            PlaneDraggingControl ipc,
            PlaneWindow plane) :
            base(_model, ipc, plane, true)
        { }

        protected override void OnEnterRotation(object sender, EventArgs e)
        {
            base.OnEnterRotation(sender, e);
            // Refreshes the plane through the drag helper after the base restores the begin-time
            // rotation.
            PlaneHelperCommands.OnDrag(null, null);
        }

        protected override void OnBegin(object sender, EventArgs e)
        {
            DraggingPlane plane;
            plane = ioc.DraggingObject as DraggingPlane;
            // If the object is not a DraggingPlane or the window not a PlaneWindow, nothing
            // happens: the base hides nothing and the menu handlers stay attached.
            if (plane != null)
            {
                PlaneWindow plane_window;
                plane_window = win as PlaneWindow;
                if (plane_window != null)
                {
                    base.OnBegin(sender, e);
                    plane.UsingInteractive = true;
                    originalParameters = plane_window.GetParams();
                    // The Done and Cancel menu handlers are detached during the manipulation;
                    // OnCommit and OnCancel add them back.
                    CommandList.DoneMenuEventHandler -= PlaneHelperCommands.PlaneDone;
                    CommandList.CancelMenuEventHandler -= PlaneHelperCommands.PlaneCancel;
                }
            }
        }

        /// <summary>
        /// Averages only the first NumCoordinates - 1 unrotated points and leaves out the last;
        /// with NumCoordinates 5 it sums indices 0 to 3 and divides by 4.
        /// </summary>
        protected override devDept.Geometry.Point3D Average()
        {
            devDept.Geometry.Point3D average;
            average = new devDept.Geometry.Point3D();
            for (int i = 0; i < ioc.NumCoordinates - 1; i++)
            {
                average += (devDept.Geometry.Point3D)ioc.DraggingObject.UnRotatedCoordinates[i];
            }
            average /= (ioc.NumCoordinates - 1);
            return average;
        }

        protected override void OnPreview(object sender, EventArgs e)
        {
            KeyBasedManipulator.TransformationEventArgs args;
            args = e as KeyBasedManipulator.TransformationEventArgs;
            if (args != null)
            {
                base.OnPreview(sender, e);
                // The angle around the normal is recomputed after the base rotates the axes,
                // before the refresh and the label below.
                if(args.Rotation)
                {
                    DraggingPlane plane;
                    plane = ioc.DraggingObject as DraggingPlane;
                    if(plane != null)
                    {
                        plane.CalculateRotationAroundNormal();
                    }
                }

                PlaneHelperCommands.OnDrag(null, null);
                AddLabel(args);
            }
        }

        /// <summary>
        /// Adds one line for the current mode, to three decimals: normal and angle for a rotation,
        /// height and width for a scale, the centre otherwise. The label is still added when the
        /// casts fail, with DisplayText unchanged.
        /// </summary>
        protected override void AddLabel(KeyBasedManipulator.TransformationEventArgs args)
        {
            PlaneWindow plane;
            plane = win as PlaneWindow;
            if (plane != null && ioc.DraggingObject is DraggingPlane)
            {
                if (args.Rotation)
                {
                    devDept.Geometry.Vector3D normal = plane.PlaneParameters.PlanarDirectionData.NormalDirection;
                    KeyBasedManipulator.DisplayText += string.Format("\nNormal: ({0:F3}, {1:F3}, {2:F3})\nAround Normal: {3:F3}",
                    normal.X, normal.Y, normal.Z, plane.PlaneParameters.PlanarDirectionData.RotationAroundNormal);
                }
                else if (args.Transformation.IsScaled)
                {
                    KeyBasedManipulator.DisplayText += string.Format("\nHeight: {0:F3}, Width: {1:F3}",
                    plane.MeshHeight, plane.MeshWidth);
                }
                else
                {
                    KeyBasedManipulator.DisplayText += string.Format("\nCenter: ({0:F3}, {1:F3}, {2:F3})",
                    plane.ControlOrigin.X, plane.ControlOrigin.Y, plane.ControlOrigin.Z);
                }
            }
            // Shows the accumulated DisplayText as red 8-point text at the manipulator's
            // TextPoint.
            var ptsample = new LabeledPointTextOnly(new TextOnlyPointLabelModel("", KeyBasedManipulator.TextPoint,
                new devDept.Eyeshot.Labels.TextOnly(KeyBasedManipulator.TextPoint,
                    KeyBasedManipulator.DisplayText, new System.Drawing.Font("", 8f), System.Drawing.Color.Red)));
            KeyBasedManipulator.addLabel(ptsample);
        }

        protected override void OnCommit(object sender, EventArgs e)
        {
            PlaneDraggingControl ipc;
            ipc = ioc as PlaneDraggingControl;
            // Every cast must succeed and the args must be TransformationEventArgs; otherwise
            // base.OnCommit is skipped and the menu handlers are not re-attached.
            if(ipc != null)
            {
                DraggingPlane plane;
                plane = ioc.DraggingObject as DraggingPlane;
                if (plane != null)
                {
                    PlaneWindow plane_window;
                    plane_window = win as PlaneWindow;
                    if (plane_window != null)
                    {
                        KeyBasedManipulator.TransformationEventArgs args;
                        args = e as KeyBasedManipulator.TransformationEventArgs;
                        if (args != null)
                        {
                            base.OnCommit(sender, e);
                            plane.UsingInteractive = false;
                            // A rotation pushes the control's planar parameters into the window,
                            // while a move or scale finishes through the helper's OnUp.
                            if(args.Rotation)
                            {
                                plane.CalculateRotationAroundNormal();
                                plane_window.UpdateParams(ipc.PlanarParameters(), true);
                            }
                            else
                            {
                                PlaneHelperCommands.OnUp(null, null);
                            }
                            CommandList.DoneMenuEventHandler += PlaneHelperCommands.PlaneDone;
                            CommandList.CancelMenuEventHandler += PlaneHelperCommands.PlaneCancel;
                        }
                    }
                }
            }
        }

        protected override void OnCancel(object sender, EventArgs e)
        {
            DraggingPlane plane;
            plane = ioc.DraggingObject as DraggingPlane;
            // The base restores the points or axes first. The window is then reset from the
            // begin-time parameters, and DataChanged is raised with null arguments.
            if (plane != null && e is KeyBasedManipulator.TransformationEventArgs)
            {
                base.OnCancel(sender, e);
                plane.UsingInteractive = false;
                PlaneWindow plane_window;
                plane_window = win as PlaneWindow;
                if (plane_window != null)
                {
                    plane_window.UpdateParams(originalParameters, false);
                    plane_window.DataChanged?.Invoke(null, null);
                }
                // The menu handlers are re-attached only when the object is a plane and the args
                // are TransformationEventArgs.
                CommandList.DoneMenuEventHandler += PlaneHelperCommands.PlaneDone;
                CommandList.CancelMenuEventHandler += PlaneHelperCommands.PlaneCancel;
            }
        }
    }

    /// <summary>
    /// Box variant. Shape values are read from the BoxWindow and updated through the static
    /// BoxHelperCommands.
    /// </summary>
    public class KeyShortcutBoxManipulator : KeyShortcutObjectManipulator
    {
        /// <summary>
        /// Uses the base default for rotate, which is true.
        /// </summary>
        public KeyShortcutBoxManipulator(
            Render.BaseViewportLayout _model,  
            BoxDraggingControl ibc,
            BoxWindow box) : base(_model, ibc, box) {}

        protected override void OnEnterRotation(object sender, EventArgs e)
        {
            base.OnEnterRotation(sender, e);
            // Runs the box drag helper after the base restores the begin-time rotation.
            BoxHelperCommands.ObjectManipulatorMouseDrag(null, null);
        }

        protected override void OnBegin(object sender, EventArgs e)
        {
            base.OnBegin(sender, e);
            // The base runs first, then the helper's mouse-down entry point with null sender and
            // args; the menu handlers are then detached until commit or cancel.
            BoxHelperCommands.ObjectManipulatorMouseDown(null, null);
            CommandList.DoneMenuEventHandler -= BoxHelperCommands.BoxDone;
            CommandList.CancelMenuEventHandler -= BoxHelperCommands.BoxCancel;
        }

        protected override void OnPreview(object sender, EventArgs e)
        {
            KeyBasedManipulator.TransformationEventArgs args;
            args = e as KeyBasedManipulator.TransformationEventArgs;
            if (args != null)
            {
                base.OnPreview(sender, e);
                // The drag helper runs after the base has moved the points or rotated the axes,
                // and before the label reads the window's values.
                BoxHelperCommands.ObjectManipulatorMouseDrag(null, null);
                AddLabel(args);
            }
        }

        /// <summary>
        /// The mode line shows the window's XDegrees, YDegrees and ZDegrees for a rotation, length,
        /// width and height for a scale, and the centre otherwise, each to three decimals.
        /// </summary>
        protected override void AddLabel(KeyBasedManipulator.TransformationEventArgs args)
        {
            BoxWindow box;
            box = win as BoxWindow;
            if (box != null)
            {
                if (args.Rotation)
                {
                    KeyBasedManipulator.DisplayText += string.Format("\nAngles: X:{0:F3}, Y:{1:F3}, Z:{2:F3}",
                    box.XDegrees, box.YDegrees, box.ZDegrees);
                }
                else if (args.Transformation.IsScaled)
                {
                    KeyBasedManipulator.DisplayText += string.Format("\nDimensions: L:{0:F3}, W:{1:F3}, H:{2:F3}",
                    box.BoxLength, box.BoxWidth, box.BoxHeight);
                }
                else
                {
                    KeyBasedManipulator.DisplayText += string.Format("\nCenter: ({0:F3}, {1:F3}, {2:F3})",
                    box.Center.X, box.Center.Y, box.Center.Z);
                }
            }
            var ptsample = new LabeledPointTextOnly(new TextOnlyPointLabelModel("", KeyBasedManipulator.TextPoint, 
                new devDept.Eyeshot.Labels.TextOnly(KeyBasedManipulator.TextPoint,
                    KeyBasedManipulator.DisplayText, new System.Drawing.Font("", 8f), System.Drawing.Color.Red)));
            KeyBasedManipulator.addLabel(ptsample);
        }

        protected override void OnCommit(object sender, EventArgs e)
        {
            KeyBasedManipulator.TransformationEventArgs args;
            args = e as KeyBasedManipulator.TransformationEventArgs;
            if (args != null)
            {
                base.OnCommit(sender, e);
                // The mouse-up and DataChanged helpers finish the edit, and a rotation is then set
                // from the window's three degree values through CreateRotation.
                BoxHelperCommands.ObjectManipulatorMouseUp(null, null);
                BoxHelperCommands.DataChanged(null, null);
                BoxWindow box;
                box = win as BoxWindow;
                if (box != null && args.Rotation)
                {
                    BoxHelperCommands.SetRotation(BoxHelperCommands.CreateRotation(box.XDegrees, box.YDegrees, box.ZDegrees));
                }
            }
            // These lines run even when the args are not TransformationEventArgs.
            CommandList.DoneMenuEventHandler += BoxHelperCommands.BoxDone;
            CommandList.CancelMenuEventHandler += BoxHelperCommands.BoxCancel;
        }

        protected override void OnCancel(object sender, EventArgs e)
        {
            if (e is KeyBasedManipulator.TransformationEventArgs)
            {
                // The base puts back the saved points or axes, then the helpers' mouse-up and
                // DataChanged run.
                base.OnCancel(sender, e);
                BoxHelperCommands.ObjectManipulatorMouseUp(null, null);
                BoxHelperCommands.DataChanged(null, null);
            }
            // The menu handlers are re-attached whatever the args type.
            CommandList.DoneMenuEventHandler += BoxHelperCommands.BoxDone;
            CommandList.CancelMenuEventHandler += BoxHelperCommands.BoxCancel;
        }
    }
}
