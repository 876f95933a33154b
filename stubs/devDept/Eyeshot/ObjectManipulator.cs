// Stand-in for devDept.Eyeshot.ObjectManipulator (outside library not served by any registry): the on-screen transform gizmo as plain state: its position, the transformation it has built and the look of its parts. It is never drawn or dragged on screen, so its mouse events are never raised.
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot
{

    public class ObjectManipulator
    {
        public enum actionType
        {
            None,
            Translation,
            TranslationPlane,
            TranslateScreen,
            Rotate,
            RotationTrackball,
            RotationUcsZ,
            RotationPlane,
            Resize,
        }

        public enum styleType
        {
            Standard,
            ThreeDimensional,
        }

        /// <summary>The arguments of a manipulator mouse event: the action the drag performs.</summary>
        public class ObjectManipulatorEventArgs : EventArgs
        {
            public ObjectManipulatorEventArgs(actionType actionMode)
            {
                ActionMode = actionMode;
            }

            public actionType ActionMode { get; }

        /// <summary>The axis of the part dragged; none, as nothing is ever dragged here.</summary>
        public Vector3D Axis { get; }
        }

        public delegate void ObjectManipulatorEventHandler(object sender, ObjectManipulatorEventArgs e);

        public ObjectManipulator()
        {
            Transformation = new Identity();
            Ball = new ObjectManipulatorPartProperties(System.Drawing.Color.White, true, true);
            TranslateX = new ObjectManipulatorPartProperties(System.Drawing.Color.Red, true, true);
            TranslateY = new ObjectManipulatorPartProperties(System.Drawing.Color.Green, true, true);
            TranslateZ = new ObjectManipulatorPartProperties(System.Drawing.Color.Blue, true, true);
            RotateX = new ObjectManipulatorPartProperties(System.Drawing.Color.Red, true, true);
            RotateY = new ObjectManipulatorPartProperties(System.Drawing.Color.Green, true, true);
            RotateZ = new ObjectManipulatorPartProperties(System.Drawing.Color.Blue, true, true);
            ScaleX = new ObjectManipulatorPartProperties(System.Drawing.Color.Red, true, true);
            ScaleY = new ObjectManipulatorPartProperties(System.Drawing.Color.Green, true, true);
            ScaleZ = new ObjectManipulatorPartProperties(System.Drawing.Color.Blue, true, true);
        }

        public event ObjectManipulatorEventHandler MouseDown;

        public event ObjectManipulatorEventHandler MouseDrag;

        public event ObjectManipulatorEventHandler MouseUp;

        #region State

        public bool Visible { get; set; }

        /// <summary>The manipulator's placement when it was enabled.</summary>
        public Transformation InitialTransformation { get; set; }

        /// <summary>The transformation built since the manipulator was enabled.</summary>
        public Transformation Transformation { get; set; }

        public Point3D Position { get; set; }

        public styleType StyleMode { get; set; }

        public bool ShowOriginalWhileEditing { get; set; } = true;

        public Interval TranslationRange { get; set; }

        public ObjectManipulatorPartProperties Ball { get; set; }

        public ObjectManipulatorPartProperties TranslateX { get; set; }

        public ObjectManipulatorPartProperties TranslateY { get; set; }

        public ObjectManipulatorPartProperties TranslateZ { get; set; }

        public ObjectManipulatorPartProperties RotateX { get; set; }

        public ObjectManipulatorPartProperties RotateY { get; set; }

        public ObjectManipulatorPartProperties RotateZ { get; set; }

        public ObjectManipulatorPartProperties ScaleX { get; set; }

        public ObjectManipulatorPartProperties ScaleY { get; set; }

        public ObjectManipulatorPartProperties ScaleZ { get; set; }

        #endregion

        /// <summary>Shows the manipulator at the given placement (the origin when none) and starts a new transformation.</summary>
        public void Enable(Transformation initialTransformation, bool center)
        {
            Enable(initialTransformation, center, null);
        }

        public void Enable(Transformation initialTransformation, bool center, IList<Entity> entities)
        {
            InitialTransformation = initialTransformation ?? new Identity();
            Transformation = new Identity();
            Visible = true;
        }

        /// <summary>Ends editing, keeping the transformation built.</summary>
        public void Apply()
        {
            Visible = false;
        }

        /// <summary>Ends editing and drops the transformation built.</summary>
        public void Cancel()
        {
            Transformation = new Identity();
            Visible = false;
        }

        /// <summary>Adds a translation to the transformation built.</summary>
        public void AddTranslation(Vector3D delta)
        {
            Transformation = new Translation(delta) * Transformation;
        }

        /// <summary>The manipulator's current location: its initial placement's origin moved by the transformation built.</summary>
        public Point3D Location()
        {
            Point3D origin = (InitialTransformation ?? new Identity()) * new Point3D(0, 0, 0);
            return Transformation * origin;
        }
    }
}
