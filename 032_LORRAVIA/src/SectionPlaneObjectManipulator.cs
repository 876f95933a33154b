/*
 * Wraps an Eyeshot ObjectManipulator so the selected section can only be moved in X and Y and
 * turned about Z. Each drag keeps the manipulator inside the model bounding box and writes the new
 * position and strike into the view model's selected section data. initialize must run once to
 * hide the unused handles and wire the mouse events. On mouse up, the manipulator is moved back to
 * the centre of the section.
 */
using System;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Geometry;

namespace LORRAVIA
{
    public class SectionPlaneObjectManipulator
    {
        ObjectManipulator _object_manipulator;
        SectionPlaneNodeBatchCreationViewModel view_model;
        /// <summary>
        /// Strike at mouse down; each drag step measures its rotation from this value instead of
        /// adding up steps.
        /// </summary>
        double _initial_section_strike_degrees;

        public event EventHandler DragStarted;
        public event EventHandler DragFinished;

        public SectionPlaneObjectManipulator(ObjectManipulator object_manipulator, SectionPlaneNodeBatchCreationViewModel section_node_creation_view_model)
        {
            _object_manipulator = object_manipulator;
            view_model = section_node_creation_view_model;
        }

        public void bound_to_box()
        {
            _limit_object_manipulator_bounding_box(view_model.model_bounding_min, view_model.model_bounding_max);
        }

        public bool visible
        {
            get { return _object_manipulator.Visible; }
            set { _object_manipulator.Visible = value; }
        }

        public void enable(Transformation initial_transformation)
        {
            _object_manipulator.Enable(initial_transformation, false);
        }

        public void initialize()
        {
            _object_manipulator.Visible = false;

            // Only rotation about Z and the X and Y translations stay available.
            _object_manipulator.RotateX.Visible = false;
            _object_manipulator.RotateY.Visible = false;
            _object_manipulator.TranslateZ.Visible = false;

            _object_manipulator.MouseDown += (_, _) =>
            {
                if (view_model.currently_selected_section_data == null) { return; }
                // Captures the starting strike so every drag step is measured against it.
                this._initial_section_strike_degrees = view_model.currently_selected_section_data.strike_degrees;
                DragStarted?.Invoke(this, EventArgs.Empty);
            };

            _object_manipulator.MouseUp += (_, _) =>
            {
                // object manipulator snaps somewhere when user first clicks on it - put it back to the middle of the section
                if (view_model.currently_selected_section_data == null) { return; }
                var new_transformation = new Transformation();
                // Z is set to the middle of the model's height, the same value the bounding clamp
                // uses.
                new_transformation.Translation(view_model.currently_selected_section_data.x, view_model.currently_selected_section_data.y, (view_model.model_bounding_max.Z + view_model.model_bounding_min.Z) / 2);
                _object_manipulator.Transformation = new_transformation;

                DragFinished?.Invoke(this, EventArgs.Empty);
            };

            // update section plot data while dragging
            _object_manipulator.MouseDrag +=(_, _) =>
            {
                if (view_model.currently_selected_section_data == null) { return; }
                // Clamping first means the position read below is already inside the box.
                bound_to_box();

                Point3D new_position = _object_manipulator.Position.Clone() as Point3D;
                Transformation transformation = _object_manipulator.Transformation;
                // The Y unit vector turned by the manipulator's transform shows how far it has
                // rotated about Z.
                var new_up_direction = new Vector3D(0, 1, 0);
                new_up_direction.TransformBy(transformation);
                new_position.TransformBy(transformation);
                // AngleInXY minus a right angle gives the counter-clockwise turn, which lowers the
                // strike: an initial 10 with a 30 degree turn gives -20, which ConstrainStrike
                // wraps to 340.
                var new_strike = _initial_section_strike_degrees - (new_up_direction.AngleInXY - Math.PI / 2).ToDegrees();
                new_strike = ConstrainStrike(new_strike);
                view_model.currently_selected_section_data.transform_data =
                    (new_position.X, new_position.Y, new_strike);
            };
        }

        void _limit_object_manipulator_bounding_box(Point3D box_min, Point3D box_max)
        {
            double[,] matrix = _object_manipulator.Transformation.Matrix;
            // The translation sits in the fourth column of the 4x4 transformation matrix.
            var position = new Point3D(matrix[0, 3], matrix[1, 3], matrix[2, 3]);

            // X and Y are clamped to the box, e.g. X 120 in a box from 0 to 100 becomes 100.
            if (position.X < box_min.X) { position.X = box_min.X; }
            else if (position.X > box_max.X) { position.X = box_max.X; }

            if (position.Y < box_min.Y) { position.Y = box_min.Y; }
            else if (position.Y > box_max.Y) { position.Y = box_max.Y; }

            // Z is always forced to the box's vertical midpoint, whatever the drag did.
            position.Z = (box_max.Z + box_min.Z) / 2;

            matrix[0, 3] = position.X;
            matrix[1, 3] = position.Y;
            matrix[2, 3] = position.Z;
            // The edited matrix is assigned back to the manipulator's transformation.
            _object_manipulator.Transformation.Matrix = matrix;
        }

        /// <summary>
        /// Wraps any strike into the range from 0 up to but not including 360: -20 becomes 340, 725
        /// becomes 5, 360 becomes 0. Each loop pass shifts it by one full turn.
        /// </summary>
        public static double ConstrainStrike(double strike)
        {
            while (strike < 0)
            {
                strike += 360;
            }

            while (strike >= 360)
            {
                strike -= 360;
            }

            return strike;
        }
    }
}
