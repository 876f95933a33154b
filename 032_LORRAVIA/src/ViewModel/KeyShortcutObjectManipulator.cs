/*
 * Drives a key-operated move, scale or rotate of the object held by an ObjectDraggingControl,
 * through handlers on a KeyBasedManipulator's begin, preview, commit, cancel, draw-ball and
 * enter-rotation events. OnBegin snapshots the object's unrotated coordinates, axes and rotation
 * matrix, hides the object and its window, and marks the project's active operation. OnPreview
 * reapplies each incoming transformation to that snapshot. OnCommit and OnCancel bring back the
 * window, cursor label and previous operation, and OnCancel also restores the snapshot. Subclasses
 * add shape-specific updates and text through AddLabel, and Unsubscribe detaches the handlers.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static LORRAVIA.ViewModel.KeyBasedManipulator;

namespace LORRAVIA.ViewModel
{
    public abstract class KeyShortcutObjectManipulator
    {
        protected ObjectDraggingControl ioc;
        protected Render.BaseViewportLayout model;
        /// <summary>
        /// Begin-time copy of the unrotated coordinates; every preview transforms from these, so
        /// successive previews replace one another instead of compounding.
        /// </summary>
        List<Point3D> coordinates = new List<Point3D>();
        /// <summary>
        /// Second begin-time copy, read back by OnCancel to undo a translation or scale.
        /// </summary>
        List<Point3D> savedCoordinates = new List<Point3D>();
        /// <summary>
        /// Axes saved at OnBegin and handed to reset_axes when a rotation is cancelled.
        /// </summary>
        List<Vector3D> savedAxis = new List<Vector3D>();
        /// <summary>
        /// Object rotation matrix at OnBegin, reapplied on entering rotation and when a rotation is
        /// cancelled.
        /// </summary>
        Transformation initial_rotation;
        /// <summary>
        /// Project operation that was active before OnBegin; it is restored on commit or cancel.
        /// </summary>
        string prevOperation = "";
        /// <summary>
        /// Cursor label texts saved and cleared by OnBegin, then written back by OnCommit and
        /// OnCancel.
        /// </summary>
        string prefix = "";
        string cursor = "";
        string suffix = "";
        public KeyBasedManipulator KeyBasedManipulator { get; }

        protected ModelessGeometryWindow win;

        /// <summary>
        /// Value placed in the project's ActiveOperation while a key-driven manipulation runs.
        /// </summary>
        public const string INTERACTIVE_OP = "InteractiveObjectManipulatorOperation";

        public KeyShortcutObjectManipulator(
            Render.BaseViewportLayout _model, 
            ObjectDraggingControl ioc,
            ModelessGeometryWindow win,
            bool rotate = true)
        {
            this.ioc = ioc;
            this.model = _model;
            this.win = win;
            // The manipulator starts from a new point built from the dragged object's centre
            // coordinates, and the rotate flag is passed on to it.
            this.KeyBasedManipulator = new KeyBasedManipulator(
                _model, 
                new Point3D(ioc.DraggingObject.CentrePoint.X, ioc.DraggingObject.CentrePoint.Y, ioc.DraggingObject.CentrePoint.Z), rotate);
            this.KeyBasedManipulator.OnBegin += OnBegin;
            this.KeyBasedManipulator.OnPreview += OnPreview;
            this.KeyBasedManipulator.OnCommit += OnCommit;
            this.KeyBasedManipulator.OnCancel += OnCancel;
            this.KeyBasedManipulator.OnDrawBall += OnDrawBall;
            this.KeyBasedManipulator.OnEnterRotation += OnEnterRotation;
            // Seeds three entries so the indexed writes in OnBegin do not throw
            // ArgumentOutOfRangeException.
            savedAxis.Add(Vector3D.AxisX); savedAxis.Add(Vector3D.AxisY); savedAxis.Add(Vector3D.AxisZ);
        }

        /// <summary>
        /// Detaches the six handlers added in the constructor. Under .NET event rules the
        /// manipulator otherwise keeps a reference to this instance and goes on calling it.
        /// </summary>
        public void Unsubscribe()
        {
            this.KeyBasedManipulator.OnBegin -= OnBegin;
            this.KeyBasedManipulator.OnPreview -= OnPreview;
            this.KeyBasedManipulator.OnCommit -= OnCommit;
            this.KeyBasedManipulator.OnCancel -= OnCancel;
            this.KeyBasedManipulator.OnDrawBall -= OnDrawBall;
            this.KeyBasedManipulator.OnEnterRotation -= OnEnterRotation;
        }

        protected virtual void OnEnterRotation(object sender, EventArgs e)
        {
            // Clears the object's transformation and reapplies the rotation captured in OnBegin,
            // so rotation starts from the begin-time orientation.
            ioc.DraggingObject.reset_transformation();
            ioc.DraggingObject.rotate_axes(initial_rotation);
        }

        void OnDrawBall(object sender, EventArgs e)
        {
            ioc.DraggingObject.DrawCenterBall();
        }

        /// <summary>
        /// Appends shape-specific text to KeyBasedManipulator.DisplayText and shows it as a label;
        /// subclasses call it from their preview handlers.
        /// </summary>
        protected abstract void AddLabel(KeyBasedManipulator.TransformationEventArgs args);

        protected virtual void OnBegin(object sender, EventArgs e)
        {
            // Key presses stop reaching the window until OnCommit or OnCancel adds the handler
            // back.
            model.KeyDown -= win.OnKeyPressed;
            prefix = model.CursorLabel.Prefix;
            suffix = model.CursorLabel.Suffix;
            cursor = model.CursorLabel.MainText;
            model.CursorLabel.Prefix = "";
            model.CursorLabel.Suffix = "";
            model.CursorLabel.MainText = "";
            win.Hide();
            // Average runs before the snapshots below and reads the current unrotated coordinates;
            // its result becomes the manipulator's live origin.
            KeyBasedManipulator.realTimeOrigin = Average();
            coordinates = new List<Point3D>(ioc.DraggingObject.UnRotatedCoordinates);
            savedCoordinates = new List<Point3D>(ioc.DraggingObject.UnRotatedCoordinates);
            // Hides the object's own manipulator and locks its index for the key-driven edit;
            // OnCommit and OnCancel undo this only when they are given TransformationEventArgs.
            ioc.DraggingObject.ObjectManipulator.Visible = false;
            ioc.DraggingObject.IsHidden = true;
            ioc.DraggingObject.IndexLocked = true;
            KeyBasedManipulator.TransformationEventArgs args;
            args = e as KeyBasedManipulator.TransformationEventArgs;
            // IsRotating is set only when the begin args request rotation, and nothing in this
            // class sets it back to false.
            if (args != null && args.Rotation)
            {
                ioc.DraggingObject.IsRotating = true;
            }
            initial_rotation = ioc.DraggingObject.GetRotationMatrix;
            savedAxis[0] = ioc.DraggingObject.XAxis.Clone() as Vector3D;
            savedAxis[1] = ioc.DraggingObject.YAxis.Clone() as Vector3D;
            savedAxis[2] = ioc.DraggingObject.ZAxis.Clone() as Vector3D;

            Project project;
            project = Workspace.This.ActiveProject;
            prevOperation = project.ActiveOperation;
            project.ActiveOperation = INTERACTIVE_OP;
        }

        /// <summary>
        /// Sums the unrotated coordinates and divides by their count; for (0,0,0) and (2,4,6) it
        /// gives (1,2,3).
        /// </summary>
        protected virtual Point3D Average()
        {
            Point3D average;
            average = new Point3D();
            foreach (Point3D p in ioc.DraggingObject.UnRotatedCoordinates)
            {
                average += p;
            }
            average /= ioc.DraggingObject.UnRotatedCoordinates.Count();
            return average;
        }

        protected virtual void OnPreview(object sender, EventArgs e)
        {
            KeyBasedManipulator.TransformationEventArgs args;
            args = e as KeyBasedManipulator.TransformationEventArgs;
            if(args != null)
            {
                // For a translation or scale, each point is rebuilt from the begin-time copy and
                // transformed, so that copy must have at least as many entries as the object's
                // list.
                if(!args.Rotation)
                {
                    for (int i = 0; i < ioc.DraggingObject.UnRotatedCoordinates.Count(); i++)
                    {
                        Point3D coor;
                        coor = new Point3D(coordinates[i].X, coordinates[i].Y, coordinates[i].Z);
                        (coor as Point2D).TransformBy(args.Transformation);
                        ioc.DraggingObject.UnRotatedCoordinates[i] = coor;
                    }
                }
                else
                {
                    // A rotation leaves the points untouched and rotates only the object's axes.
                    ioc.DraggingObject.rotate_axes(args.Transformation);
                }
            }
        }

        protected virtual void OnCommit(object sender, EventArgs e)
        {
            model.CursorLabel.Prefix = prefix;
            model.CursorLabel.Suffix = suffix;
            model.CursorLabel.MainText = cursor;
            model.KeyDown += win.OnKeyPressed; win.Show(); win.Owner?.Activate();
            Project project;
            project = Workspace.This.ActiveProject;
            // The prior operation is restored only if the marker is still set, so an operation
            // switched in meanwhile is left alone.
            if (project.ActiveOperation == INTERACTIVE_OP)
            {
                project.ActiveOperation = prevOperation;
            }
            // Only TransformationEventArgs unhide and unlock the object; with other args it stays
            // hidden.
            if (e is KeyBasedManipulator.TransformationEventArgs)
            {
                ioc.DraggingObject.IsHidden = false;
                ioc.DraggingObject.IndexLocked = false;
                ioc.DraggingObject.ObjectManipulator.Visible = true;
            }
        }

        protected virtual void OnCancel(object sender, EventArgs e)
        {
            model.CursorLabel.Prefix = prefix;
            model.CursorLabel.Suffix = suffix;
            model.CursorLabel.MainText = cursor;
            model.KeyDown += win.OnKeyPressed; win.Show(); win.Owner?.Activate();
            Project project;
            project = Workspace.This.ActiveProject;
            if (project.ActiveOperation == INTERACTIVE_OP)
            {
                project.ActiveOperation = prevOperation;
            }
            KeyBasedManipulator.TransformationEventArgs args;
            args = e as KeyBasedManipulator.TransformationEventArgs;
            // Without TransformationEventArgs nothing is restored and the object stays hidden and
            // locked.
            if (args != null)
            {
                for (int i = 0; i < ioc.DraggingObject.UnRotatedCoordinates.Count(); i++)
                {
                    Point3D temp;
                    temp = new Point3D(savedCoordinates[i].X, savedCoordinates[i].Y, savedCoordinates[i].Z);
                    // Coordinates are put back only for a translation or scale; for a rotation,
                    // the axes and matrix are restored below instead.
                    if(!args.Rotation)
                    {
                        ioc.DraggingObject.UnRotatedCoordinates[i] = temp;
                    }
                }
                if (args.Rotation)
                {
                    ioc.DraggingObject.reset_axes(savedAxis);
                    ioc.DraggingObject.set_transformation(initial_rotation);
                }
                ioc.DraggingObject.IsHidden = false;
                ioc.DraggingObject.IndexLocked = false;
                ioc.DraggingObject.ObjectManipulator.Visible = true;
            }
        }
    }
}
