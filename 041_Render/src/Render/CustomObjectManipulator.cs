/*
 * Configures the layout's ObjectManipulator for one viewport before it is drawn, placing the gizmo
 * at Position and orienting it by Rotation. It shows only the translate, rotate and scale parts
 * that suit that viewport. Viewports whose initial view is the default perspective one, or whose
 * rotation is enabled, get all three axes. Top/bottom, front/back and left/right views get the two
 * in-plane axes for moving and scaling, and the single axis perpendicular to the view for
 * rotation. CanRotate and CanScale gate those parts while translation ignores both, and the layout
 * then recompiles its user interface elements.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using Eyeshot3DView;
using System;

namespace Render 
{
    /// <summary>
    /// Holds no layout reference; its settings reach layout.ObjectManipulator only while Draw runs.
    /// </summary>
    public class CustomObjectManipulator
    {
        public bool Enabled { get; set; }
        public bool CanRotate { get; set; }
        public bool CanScale { get; set; }
        /// <summary>
        /// When true, the 2D branches only translate the manipulator's existing transformation to
        /// Position and ignore Rotation; the 3D branch ignores this flag.
        /// </summary>
        public bool IsAxisAligned2D { get; set; }
        /// <summary>
        /// Starting matrix for the gizmo's orientation; Draw clones it and writes Position into the
        /// clone's translation column.
        /// </summary>
        public Transformation Rotation { get; set; } = new Transformation(1.0);
        public Point3D Position { get; set; } = Point3D.Origin;

        /// <summary>
        /// Any failing guard returns before CompileUserInterfaceElements, leaving the manipulator
        /// as the previous call left it; viewport_index must lie in 0..Viewports.Count-1.
        /// </summary>
        public void Draw(BaseViewportLayout layout, int viewport_index )
        {
            if (layout == null)
            {
                return;
            }
            if(viewport_index < 0)
            {
                return;
            }
            if (viewport_index >= layout.Viewports.Count)
            {
                return;
            }
            // There is one manipulator per layout, so each call overwrites what a call for another
            // viewport set.
            ObjectManipulator _manipulator = layout.ObjectManipulator;

            // A hidden manipulator is left untouched, so Visible must already be on for this call
            // to change anything.
            if (!_manipulator.Visible)
            {
                return;
            }
            if(!Enabled)
            {
                return;
            }

            viewType _type = layout.Viewports[viewport_index].InitialView;
            // The 3D branch is chosen by view type or by rotation being enabled, so a Top viewport
            // that can be rotated still gets the full 3D gizmo.
            if (_type == LORRAVIAViewportLayout.DEFAULT_PERSPECTIVE_VIEW || layout.Viewports[viewport_index].Rotate.Enabled)
            {
                //3D
                _manipulator.Transformation = Rotation.Clone() as Transformation;
                // Column 3 of the 4x4 matrix holds the translation, rows 0 to 2 taking X, Y and Z:
                // Position (5, 2, 0) sets that column to 5, 2, 0 under the cloned rotation.
                _manipulator.Transformation.Matrix[0, 3] = Position.X;
                _manipulator.Transformation.Matrix[1, 3] = Position.Y;
                _manipulator.Transformation.Matrix[2, 3] = Position.Z;
                // Each part is rebuilt keeping its current colour and replacing its two flags; in
                // 3D, translation is offered on all three axes regardless of CanRotate or
                // CanScale.
                _manipulator.TranslateX = new ObjectManipulatorPartProperties(_manipulator.TranslateX.Color
                                                                    , true, true);
                _manipulator.TranslateY = new ObjectManipulatorPartProperties(_manipulator.TranslateY.Color,
                                                                               true, true);
                _manipulator.TranslateZ = new ObjectManipulatorPartProperties(_manipulator.TranslateZ.Color,
                                                                               true, true);
                _manipulator.RotateX = new ObjectManipulatorPartProperties(_manipulator.RotateX.Color,
                                                                               CanRotate, CanRotate);
                _manipulator.RotateY = new ObjectManipulatorPartProperties(_manipulator.RotateY.Color,
                                                                               CanRotate, CanRotate);
                _manipulator.RotateZ = new ObjectManipulatorPartProperties(_manipulator.RotateZ.Color,
                                                                               CanRotate, CanRotate);
                // In every branch, scale parts take CanScale or false as the first flag and false
                // as the second.
                _manipulator.ScaleX = new ObjectManipulatorPartProperties(_manipulator.ScaleX.Color,
                                                                               CanScale, false/*can't scale negatively*/);
                _manipulator.ScaleY = new ObjectManipulatorPartProperties(_manipulator.ScaleY.Color,
                                                                               CanScale, false/*can't scale negatively*/);
                _manipulator.ScaleZ = new ObjectManipulatorPartProperties(_manipulator.ScaleZ.Color,
                                                                               CanScale, false/*can't scale negatively*/);
            }
            else if (_type == viewType.Top || _type == viewType.Bottom)
            {
                //2D XY
                //just move it
                if(IsAxisAligned2D)
                    _manipulator.Transformation.Translation(new Vector3D(Point3D.Origin, Position));
                else
                {
                    // Non-aligned 2D objects keep their rotation, built the same way as in the 3D
                    // branch.
                    _manipulator.Transformation = Rotation.Clone() as Transformation;
                    _manipulator.Transformation.Matrix[0, 3] = Position.X;
                    _manipulator.Transformation.Matrix[1, 3] = Position.Y;
                    _manipulator.Transformation.Matrix[2, 3] = Position.Z;
                }

                // Top/bottom views move and scale in X and Y and rotate only about Z, the axis out
                // of the view; Z translate, X and Y rotate and Z scale are switched off.
                _manipulator.TranslateX = new ObjectManipulatorPartProperties(_manipulator.TranslateX.Color,
                                                                               true, true);
                _manipulator.TranslateY = new ObjectManipulatorPartProperties(_manipulator.TranslateY.Color,
                                                                               true, true);
                _manipulator.TranslateZ = new ObjectManipulatorPartProperties(_manipulator.TranslateZ.Color,
                                                                              false, false);
                _manipulator.RotateX = new ObjectManipulatorPartProperties(_manipulator.RotateX.Color,
                                                                              false, false);
                _manipulator.RotateY = new ObjectManipulatorPartProperties(_manipulator.RotateY.Color,
                                                                              false, false);
                _manipulator.RotateZ = new ObjectManipulatorPartProperties(_manipulator.RotateZ.Color,
                                                                              CanRotate, CanRotate);
                _manipulator.ScaleX = new ObjectManipulatorPartProperties(_manipulator.ScaleX.Color,
                                                                              CanScale, false/*can't scale negatively*/);
                _manipulator.ScaleY = new ObjectManipulatorPartProperties(_manipulator.ScaleY.Color,
                                                                              CanScale, false/*can't scale negatively*/);
                _manipulator.ScaleZ = new ObjectManipulatorPartProperties(_manipulator.ScaleZ.Color,
                                                                              false, false);
            }
            else if (_type == viewType.Front || _type == viewType.Back)
            {
                //2D XZ
                if (IsAxisAligned2D)
                    _manipulator.Transformation.Translation(new Vector3D(Point3D.Origin, Position));
                else
                {
                    _manipulator.Transformation = Rotation.Clone() as Transformation;
                    _manipulator.Transformation.Matrix[0, 3] = Position.X;
                    _manipulator.Transformation.Matrix[1, 3] = Position.Y;
                    _manipulator.Transformation.Matrix[2, 3] = Position.Z;
                }

                // Front/back views work in the XZ plane: translate and scale on X and Z, rotation
                // only about Y.
                _manipulator.TranslateX = new ObjectManipulatorPartProperties(_manipulator.TranslateX.Color,
                                                                               true, true);
                _manipulator.TranslateY = new ObjectManipulatorPartProperties(_manipulator.TranslateY.Color,
                                                                              false, false);
                _manipulator.TranslateZ = new ObjectManipulatorPartProperties(_manipulator.TranslateZ.Color,
                                                                               true, true);
                _manipulator.RotateX = new ObjectManipulatorPartProperties(_manipulator.RotateX.Color,
                                                                              false, false);
                _manipulator.RotateY = new ObjectManipulatorPartProperties(_manipulator.RotateY.Color,
                                                                              CanRotate, CanRotate);
                _manipulator.RotateZ = new ObjectManipulatorPartProperties(_manipulator.RotateZ.Color,
                                                                              false, false);
                _manipulator.ScaleX = new ObjectManipulatorPartProperties(_manipulator.ScaleX.Color,
                                                                              CanScale, false/*can't scale negatively*/);
                _manipulator.ScaleY = new ObjectManipulatorPartProperties(_manipulator.ScaleY.Color,
                                                                              false, false);
                _manipulator.ScaleZ = new ObjectManipulatorPartProperties(_manipulator.ScaleZ.Color,
                                                                              CanScale, false/*can't scale negatively*/);
            }
            else if (_type == viewType.Right || _type == viewType.Left)
            {
                //2D YZ
                if (IsAxisAligned2D)
                    _manipulator.Transformation.Translation(new Vector3D(Point3D.Origin, Position));
                else
                {
                    _manipulator.Transformation = Rotation.Clone() as Transformation;
                    _manipulator.Transformation.Matrix[0, 3] = Position.X;
                    _manipulator.Transformation.Matrix[1, 3] = Position.Y;
                    _manipulator.Transformation.Matrix[2, 3] = Position.Z;
                }

                // Left/right views work in the YZ plane: translate and scale on Y and Z, rotation
                // only about X.
                _manipulator.TranslateX = new ObjectManipulatorPartProperties(_manipulator.TranslateX.Color,
                                                                               false, false);
                _manipulator.TranslateY = new ObjectManipulatorPartProperties(_manipulator.TranslateY.Color,
                                                                               true, true);
                _manipulator.TranslateZ = new ObjectManipulatorPartProperties(_manipulator.TranslateZ.Color,
                                                                               true, true);
                _manipulator.RotateX = new ObjectManipulatorPartProperties(_manipulator.RotateX.Color,
                                                                              CanRotate, CanRotate);
                _manipulator.RotateY = new ObjectManipulatorPartProperties(_manipulator.RotateY.Color,
                                                                              false, false);
                _manipulator.RotateZ = new ObjectManipulatorPartProperties(_manipulator.RotateZ.Color,
                                                                              false, false);

                _manipulator.ScaleX = new ObjectManipulatorPartProperties(_manipulator.ScaleX.Color,
                                                                              false, false);
                _manipulator.ScaleY = new ObjectManipulatorPartProperties(_manipulator.ScaleY.Color,
                                                                              CanScale, false/*can't scale negatively*/);
                _manipulator.ScaleZ = new ObjectManipulatorPartProperties(_manipulator.ScaleZ.Color,
                                                                              CanScale, false/*can't scale negatively*/);
            }

            // Also reached for view types no branch matches; those keep the transformation and
            // part settings the last matching call left.
            layout.CompileUserInterfaceElements();
        }
    }
}
