/*
 * Lets the user reshape, move and rotate an object in an Eyeshot viewport by dragging its defining
 * points or its centre with the layout's object manipulator. Show hooks the manipulator's mouse
 * events and draws a marker ball at the centre. ControlObjectManipulator and OverrideLocation move
 * the manipulator onto one point and pick which handles it offers. Each drag step is measured
 * against the transformation saved after the previous step, then applied to Coordinates, the local
 * axes and the layout's custom manipulator rotation. Mouse down locks the chosen index and sets
 * the baseline; mouse up unlocks it and stores the rotation back into the layout.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using Eyeshot3DView;
using Render;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Abstract base: subclasses supply CentrePoint, CenterBallSize and Object, and may override
    /// GetCoordinates and the drag and mouse-up handlers.
    /// </summary>
    public abstract class DraggingObject
    {
        /// <summary>
        /// Set to true in on_mouse_drag when a point drag moves linked points; this class does not
        /// clear it.
        /// </summary>
        protected bool _isResizing;
        /// <summary>
        /// Number of entries in Coordinates; an index equal to this value stands for the centre
        /// rather than a point.
        /// </summary>
        protected int numCoordinates;
        /// <summary>
        /// Chooses TRANSFORM or RESIZE at construction and gates the rotate handles and the
        /// layout's CanRotate flag.
        /// </summary>
        protected bool rotateEnabled;

        /// <summary>
        /// Black, switched-off part settings that ConfigureTranslationParts assigns to handles it
        /// wants hidden.
        /// </summary>
        protected ObjectManipulatorPartProperties _omPartDisable;
        /// <summary>
        /// Snapshots of the manipulator parts taken in Setup before any view-specific changes;
        /// later calls copy from these to switch parts back on with their saved look.
        /// </summary>
        protected ObjectManipulatorPartProperties _omPartTranslateBackup;
        protected ObjectManipulatorPartProperties _omPartTranslateXBackup;
        protected ObjectManipulatorPartProperties _omPartTranslateYBackup;
        protected ObjectManipulatorPartProperties _omPartTranslateZBackup;
        protected ObjectManipulatorPartProperties _omPartRotateXBackup;
        protected ObjectManipulatorPartProperties _omPartRotateYBackup;
        protected ObjectManipulatorPartProperties _omPartRotateZBackup;
        protected ObjectManipulatorPartProperties _omPartScaleXBackup;
        protected ObjectManipulatorPartProperties _omPartScaleYBackup;
        protected ObjectManipulatorPartProperties _omPartScaleZBackup;

        /// <summary>
        /// Manipulator transformation as of the last drag step; on_mouse_drag measures each step's
        /// delta against it, so it must be refreshed after every applied change.
        /// </summary>
        protected Transformation _previous_transformation;
        protected BaseViewportLayout _vl;

        /// <summary>
        /// Set true on any rotate drag; nothing in this class sets it back.
        /// </summary>
        public bool IsRotating
        {
            set;
            get;
        }

        /// <summary>
        /// Starts true; Show clears it and Hide sets it, and OverrideLocation does nothing while it
        /// is true.
        /// </summary>
        public bool IsHidden
        {
            set;
            get;
        } = true;

        /// <summary>
        /// Active viewport index, taken at construction and again on each mouse down; the mouse
        /// handlers compare it with 1.
        /// </summary>
        protected int _curViewport = -1;
        /// <summary>
        /// -1 when no point is selected, 0 to numCoordinates - 1 for a point, numCoordinates for
        /// the centre.
        /// </summary>
        protected int _current_index = -1;

        /// <summary>
        /// Static, so every instance shares one marker ball; DrawCenterBall replaces it and Hide
        /// removes it from the layout.
        /// </summary>
        protected static Mesh centerBall = null;
        /// <summary>
        /// Its name "CenterBall" is the one DrawCenterBall passes to ApplyMaterial, so the two must
        /// stay equal.
        /// </summary>
        protected static devDept.Graphics.Material centerBallMat = new devDept.Graphics.Material("CenterBall", System.Drawing.Color.DarkRed, System.Drawing.Color.DarkRed, System.Drawing.Color.DarkRed, 0f);

        public abstract Point3D CentrePoint { get; }
        protected abstract double CenterBallSize();
        public abstract Mesh Object { get; }
        /// <summary>
        /// Local frame of the object; starts at the world axes, is turned by rotate_axes and
        /// restored by default_axes or reset_axes.
        /// </summary>
        public Vector3D XAxis { get; private set; } = Vector3D.AxisX;
        public Vector3D YAxis { get; private set; } = Vector3D.AxisY;
        public Vector3D ZAxis { get; private set; } = Vector3D.AxisZ;

        /// <summary>
        /// numCoordinates must be stored before Setup, which sizes the point lists from it, and
        /// Setup must run first because it saves the backups that configure_part_properties copies
        /// from.
        /// </summary>
        public DraggingObject(BaseViewportLayout v, int numCoordinates, bool rotateEnabled)
        {
            this._curViewport = v.ActiveViewportIndex;
            this.numCoordinates = numCoordinates;
            this.rotateEnabled = rotateEnabled;
            this.Setup(v);
            this.configure_part_properties(rotateEnabled ? ActionType.TRANSFORM : ActionType.RESIZE);
        }

        /// <summary>
        /// RESIZE keeps rotate and scale handles off; TRANSFORM allows them where the view and
        /// flags permit; configure_part_properties takes no action for NONE.
        /// </summary>
        public enum ActionType : int
        {
            RESIZE,
            TRANSFORM,
            NONE,
        }

        /// <summary>
        /// Can be called again to rebind to a layout; doing so replaces both point lists with
        /// numCoordinates points at the origin and resets the transformation and axes.
        /// </summary>
        public void Setup(BaseViewportLayout vl)
        {
            this._vl = vl;

            Coordinates = Enumerable.Range(0, numCoordinates).Select((pt) => { return new Point3D(); }).ToList();
            UnRotatedCoordinates = Enumerable.Range(0, numCoordinates).Select((pt) => { return new Point3D(); }).ToList();

            this._omPartDisable = new ObjectManipulatorPartProperties(System.Drawing.Color.Black, false, false);

            // Must run before CustomPartProperties, which reads these backups; the snapshot
            // records the parts as they look at this moment.
            save_part_properties();
            CustomPartProperties(vl.ActiveViewportIndex, ActionType.TRANSFORM);
            reset_transformation();
        }

        protected void default_axes()
        {
            XAxis = Vector3D.AxisX;
            YAxis = Vector3D.AxisY;
            ZAxis = Vector3D.AxisZ;
        }

        /// <summary>
        /// Needs at least three entries (X, Y, Z); the clones keep the in-place TransformBy in
        /// rotate_axes from changing the caller's vectors.
        /// </summary>
        public void reset_axes(List<Vector3D> savedAxis)
        {
            XAxis = (Vector3D)savedAxis[0].Clone();
            YAxis = (Vector3D)savedAxis[1].Clone();
            ZAxis = (Vector3D)savedAxis[2].Clone();
        }

        /// <summary>
        /// Applies only the rotational part of t: translation is stripped so the axes, being
        /// directions, are not shifted, and a null t or null stripped result changes nothing.
        /// </summary>
        public void rotate_axes(Transformation t)
        {
            if (t != null)
            {
                Transformation translationRemoved;
                ObjectManipulatorUtility.RemoveTranslation(t, out translationRemoved);
                if (translationRemoved != null)
                {
                    XAxis.TransformBy(translationRemoved);
                    YAxis.TransformBy(translationRemoved);
                    ZAxis.TransformBy(translationRemoved);

                    // The new step is left-multiplied onto the rotation already stored in the
                    // layout, so the layout keeps the sum of all rotate drags.
                    _vl.CustomObjectManipulator.Rotation = translationRemoved * _vl.CustomObjectManipulator.Rotation;
                }
            }
        }

        /// <summary>
        /// Copy of the layout rotation, or null when none is stored, so callers cannot change the
        /// layout through it.
        /// </summary>
        public Transformation Rotation {
            get { return (Transformation)_vl.CustomObjectManipulator.Rotation?.Clone(); }
        }

        /// <summary>
        /// One-sided test: any negative value also counts as zero, so callers pass absolute values;
        /// with the default 0.0001, 0.00005 counts and 0.0002 does not.
        /// </summary>
        protected bool is_zero(double input, double tol = 0.0001)
        {
            return input < tol;
        }

        /// <summary>
        /// Returns the indices of Coordinates lying within 0.0001 of the plane; null if the plane
        /// or list is missing, an empty list if no point matches.
        /// </summary>
        private List<int> pts_on_plane(Plane input)
        {
            List<int> res = null;
            if (input != null && Coordinates != null)
            {
                res = new List<int>();
                for (int i = 0; i < Coordinates.Count; i++)
                {
                    Point3D pt = Coordinates[i];
                    if (is_zero(Math.Abs(pt.DistanceTo(input)), 0.0001))
                    {
                        res.Add(i);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Moves the dragged point and every point sharing a face with it. For each local axis not
        /// orthogonal to the drag, the plane through input_pt with that axis as normal picks the
        /// points to move, and each moves by the drag's component along that axis. Example with
        /// world axes: dragging corner (1,1,1) by (2,0,0) leaves Y and Z out as orthogonal, and
        /// along X every point with x = 1 gets (2,0,0), so that face widens the shape by 2.
        /// </summary>
        private void update_linked_pts(Vector3D input_v, Point3D input_pt)
        {
            if (input_v != null && !input_v.IsZero && input_pt != null)
            {
                Vector3D normalized = (Vector3D)input_v.Clone();
                normalized.Normalize();

                Vector3D[] axes = { XAxis, YAxis, ZAxis };
                foreach (Vector3D v in axes)
                {
                    List<int> on_plane_index = null;
                    if (!Vector3D.AreOrthogonal(v, normalized))
                    {
                        Plane axisOrthogonalPlane = new Plane(input_pt, v);
                        on_plane_index = pts_on_plane(axisOrthogonalPlane);
                    }

                    if (on_plane_index != null)
                    {
                        // Dot times axis gives the drag's component along that axis; this equals
                        // the projection only while the axis stays unit length.
                        Vector3D projectTranslation = Vector3D.Dot(input_v, v) * v;

                        foreach (int index in on_plane_index)
                        {
                            Coordinates[index] += projectTranslation;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the point nearest the manipulator, numCoordinates for the centre,
        /// or -1 when there are no points or no manipulator location.
        /// </summary>
        public int NearestCornerOrCenter()
        {
            int res = -1;
            if (Coordinates != null)
            {
                Point3D location = ObjectManipulatorUtility.Location(ObjectManipulator);
                if (location == null)
                {
                    return res;
                }

                double minDist = Double.MaxValue;
                for (int i = 0; i < Coordinates.Count; i++)
                {
                    double currDist = Math.Abs(Coordinates[i].DistanceTo(location));
                    // While the centre is selected (_current_index == numCoordinates) no point can
                    // win, minDist stays at MaxValue and the centre test below succeeds.
                    if (minDist > currDist && -1 <= _current_index && _current_index < numCoordinates)
                    {
                        res = i;
                        minDist = currDist;
                    }
                }

                // The centre wins only if strictly nearer than the best point and the current
                // selection is the centre or nothing; with a point selected, that point's index is
                // kept even if the centre is closer.
                if (Math.Abs(CentrePoint.DistanceTo(location)) < minDist)
                {
                    if (_current_index == numCoordinates || _current_index == -1)
                    {
                        res = numCoordinates;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Working points in their current, rotated position; drags change them in place or replace
        /// entries.
        /// </summary>
        public List<Point3D> Coordinates { get; protected set; }
        /// <summary>
        /// Same points without the manipulator rotation; centre drags translate them together with
        /// Coordinates, rotate drags leave them as they are.
        /// </summary>
        public List<Point3D> UnRotatedCoordinates { get; protected set; }

        /// <summary>
        /// Works on clones, so Coordinates are untouched; returns null if the points, manipulator
        /// or layout rotation are missing or the utility gives no transformation. Passes true where
        /// get_rotated passes false.
        /// </summary>
        protected List<Point3D> get_unrotated()
        {
            List<Point3D> res = null;

            if (Coordinates != null && ObjectManipulator != null && _vl.CustomObjectManipulator.Rotation != null)
            {
                Transformation unrotater = ObjectManipulatorUtility.Rotation(_vl.CustomObjectManipulator.Rotation.Clone() as Transformation, CentrePoint, true);
                if (unrotater != null)
                {
                    res = Coordinates.Select(
                        (pt) => { return (Point3D)pt.Clone(); }).ToList();

                    foreach (Point3D pt in res)
                    {
                        pt.TransformBy(unrotater);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Maps clones of UnRotatedCoordinates through the transformation the utility builds from
        /// the layout rotation and CentrePoint with the flag false.
        /// </summary>
        protected List<Point3D> get_rotated()
        {
            List<Point3D> res = null;
            if (UnRotatedCoordinates != null && ObjectManipulator != null)
            {
                Transformation rotater = ObjectManipulatorUtility.Rotation(_vl.CustomObjectManipulator.Rotation.Clone() as Transformation, CentrePoint, false);
                if (rotater != null)
                {
                    res = UnRotatedCoordinates.Select(
                        (pt) => { return (Point3D)pt.Clone(); }).ToList();

                    foreach (Point3D pt in res)
                    {
                        pt.TransformBy(rotater);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Rebuilds the shared ball at the current CentrePoint: the old one is removed first so the
        /// layout never holds two, and Show and each point-drag step call this because the centre
        /// may have moved.
        /// </summary>
        public void DrawCenterBall()
        {
            if (_vl.Entities.Contains(centerBall))
            {
                _vl.Entities.Remove(centerBall);
            }

            double size = CenterBallSize();
            // A zero or negative size falls back to a radius of 0.5.
            if (size > 0)
            {
                centerBall = Mesh.CreateSphere(size, 10, 10);
            }
            else
            {
                centerBall = Mesh.CreateSphere(0.5, 10, 10);
            }

            // The material is added once per layout; Hide removes it again.
            if (!_vl.Materials.Contains(centerBallMat))
            {
                _vl.Materials.Add(centerBallMat);
            }

            centerBall.ApplyMaterial("CenterBall", textureMappingType.Local, 1, 1);
            // The sphere is created at the origin, so translating by the origin-to-centre vector
            // places it on CentrePoint.
            centerBall.Translate(new Vector3D(Point3D.Origin, CentrePoint));
            _vl.Entities.Add(centerBall);
        }

        /// <summary>
        /// Copy of the layout rotation's matrix with translation removed; null if there is no
        /// manipulator or the result has no matrix.
        /// </summary>
        public double[,] RotationMatrix
        {
            get
            {
                double[,] res = null;
                if (ObjectManipulator != null)
                {
                    Transformation translatedOut = null;
                    ObjectManipulatorUtility.RemoveTranslation(_vl.CustomObjectManipulator.Rotation, out translatedOut);
                    if (translatedOut != null && translatedOut.Matrix != null)
                    {
                        res = (double[,])translatedOut.Matrix.Clone();
                    }
                }
                return res;
            }
        }

        public void Show(Transformation t = null)
        {
            if (_vl != null && ObjectManipulator != null)
            {
                IsHidden = false;
                // Captured before Enable so the current placement can be restored afterwards when
                // no t is given.
                Transformation tmp = (Transformation)ObjectManipulator.Transformation.Clone();
                ObjectManipulator.Enable(null, false, new List<Entity>());
                ObjectManipulator.Transformation = t != null ? t : tmp;

                // Each handler is removed before being added so repeated Show calls leave exactly
                // one subscription per event.
                ObjectManipulator.MouseDrag -= on_mouse_drag;
                ObjectManipulator.MouseDrag += on_mouse_drag;
                ObjectManipulator.MouseUp -= on_mouse_up;
                ObjectManipulator.MouseUp += on_mouse_up;
                ObjectManipulator.MouseDown -= on_mouse_down;
                ObjectManipulator.MouseDown += on_mouse_down;
                DrawCenterBall();

                // The layout's custom manipulator gets the manipulator's location and its
                // transformation without translation, so both start from the same placement.
                _vl.CustomObjectManipulator.Enabled = true;
                _vl.CustomObjectManipulator.Position = ObjectManipulatorUtility.Location(ObjectManipulator);
                Transformation translationNone;
                ObjectManipulatorUtility.RemoveTranslation(ObjectManipulator.Transformation, out translationNone);
                _vl.CustomObjectManipulator.Rotation = translationNone;
                _vl.CustomObjectManipulator.CanRotate = this.rotateEnabled;
            }
        }

        /// <summary>
        /// Undoes Show: resets the selection, restores the saved part settings, unhooks the events,
        /// cancels the manipulator and removes the ball and its material from the layout.
        /// </summary>
        public void Hide()
        {
            // Cleared even when there is no manipulator, so a later OverrideLocation treats the
            // next index as a new selection.
            _current_index = -1;
            if (ObjectManipulator != null)
            {
                IsHidden = true;
                NormalPartProperties();
                ObjectManipulator.MouseDrag -= on_mouse_drag;
                ObjectManipulator.MouseUp -= on_mouse_up;
                ObjectManipulator.MouseDown -= on_mouse_down;
                ObjectManipulator.Cancel();

                if (_vl != null)
                {
                    _vl.Entities.Remove(centerBall);
                    _vl.Materials.Remove(centerBallMat);
                    _vl.CustomObjectManipulator.Enabled = false;
                    _vl.CustomObjectManipulator.CanRotate = false;
                    _vl.CustomObjectManipulator.CanScale = false;
                    _vl.CustomObjectManipulator.IsAxisAligned2D = false;
                }
            }

        }

        /// <summary>
        /// Switches manipulator parts on or off for the viewport's initial view, always starting
        /// from the saved backups. Perspective or freely rotatable viewports get the full 3D set;
        /// axis views get the two in-plane translations, rotation about the axis facing the viewer
        /// and, in TRANSFORM mode with CanScale, in-plane scales. Other views only reset the ball
        /// part.
        /// </summary>
        private void CustomPartProperties(int viewport, ActionType action)
        {
            if (ObjectManipulator != null)
            {
                viewType dir = _vl.Viewports[viewport].InitialView;
                # region RESET TO BASE OMPART PROPERTIES
                ObjectManipulatorUtility.SetProperty(ObjectManipulator.Ball, this._omPartTranslateBackup, true);
                # endregion
                # region PART PROPERTIES FOR PERSPECTIVE AND FREE RESIZE
                // A viewport that can be rotated is treated like perspective even if its initial
                // view is an axis view.
                if (dir == Eyeshot3DView.LORRAVIAViewportLayout.DEFAULT_PERSPECTIVE_VIEW || _vl.Viewports[viewport].Rotate.Enabled == true)
                {
                    //translates
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateX, this._omPartTranslateXBackup, true);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateY, this._omPartTranslateYBackup, true);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateZ, this._omPartTranslateZBackup, true);
                    //rotates
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateX, this._omPartRotateXBackup, action == ActionType.TRANSFORM && rotateEnabled);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateY, this._omPartRotateYBackup, action == ActionType.TRANSFORM && rotateEnabled);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateZ, this._omPartRotateZBackup, action == ActionType.TRANSFORM && rotateEnabled);
                    //scales
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleX, this._omPartScaleXBackup, action == ActionType.TRANSFORM && _vl.CustomObjectManipulator.CanScale, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleY, this._omPartScaleYBackup, action == ActionType.TRANSFORM && _vl.CustomObjectManipulator.CanScale, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleZ, this._omPartScaleZBackup, action == ActionType.TRANSFORM && _vl.CustomObjectManipulator.CanScale, false);
                }
                #endregion
                # region PART PROPERTIES FOR TOP AND BOTTOM VIEW
                else if (dir == viewType.Top || dir == viewType.Bottom)
                {
                    //translates
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateX, this._omPartTranslateXBackup, true);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateY, this._omPartTranslateYBackup, true);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateZ, this._omPartTranslateZBackup, false);
                    //rotates
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateX, this._omPartRotateXBackup, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateY, this._omPartRotateYBackup, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateZ, this._omPartRotateZBackup, action == ActionType.TRANSFORM && rotateEnabled);
                    //scales
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleX, this._omPartScaleXBackup, action == ActionType.TRANSFORM && _vl.CustomObjectManipulator.CanScale, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleY, this._omPartScaleYBackup, action == ActionType.TRANSFORM && _vl.CustomObjectManipulator.CanScale, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleZ, this._omPartScaleZBackup, false);
                }
                #endregion
                # region PART PROPERTIES FOR FRONT AND REAR VIEW
                else if (dir == viewType.Front || dir == viewType.Rear)
                {
                    //translates
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateX, this._omPartTranslateXBackup, true);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateY, this._omPartTranslateYBackup, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateZ, this._omPartTranslateZBackup, true);
                    //rotates
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateX, this._omPartRotateXBackup, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateY, this._omPartRotateYBackup, action == ActionType.TRANSFORM && rotateEnabled);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateZ, this._omPartRotateZBackup, false);
                    //scales
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleX, this._omPartScaleXBackup, action == ActionType.TRANSFORM && _vl.CustomObjectManipulator.CanScale, false);
                    // Unlike the other scale lines, ScaleY here is tied only to CanScale, not to
                    // the action.
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleY, this._omPartScaleYBackup, _vl.CustomObjectManipulator.CanScale, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleZ, this._omPartScaleZBackup, action == ActionType.TRANSFORM && _vl.CustomObjectManipulator.CanScale, false);
                }
                #endregion
                # region PART PROPERTIES FOR LEFT AND RIGHT VIEW
                else if (dir == viewType.Right || dir == viewType.Left)
                {
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateX, this._omPartTranslateXBackup, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateY, this._omPartTranslateYBackup, true);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.TranslateZ, this._omPartTranslateZBackup, true);
                    //rotates
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateX, this._omPartRotateXBackup, action == ActionType.TRANSFORM && rotateEnabled);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateY, this._omPartRotateYBackup, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.RotateZ, this._omPartRotateZBackup, false);
                    //scales
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleX, this._omPartScaleXBackup, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleY, this._omPartScaleYBackup, action == ActionType.TRANSFORM && _vl.CustomObjectManipulator.CanScale, false);
                    ObjectManipulatorUtility.SetProperty(ObjectManipulator.ScaleZ, this._omPartScaleZBackup, action == ActionType.TRANSFORM && _vl.CustomObjectManipulator.CanScale, false);
                }
                #endregion
                // Rebuilds the layout's interface elements so the changed parts take effect.
                _vl.CompileUserInterfaceElements();
            }
        }

        /// <summary>
        /// With no manipulator the null-conditional passes null for each part to CreateProperty.
        /// </summary>
        private void save_part_properties()
        {
            _omPartTranslateBackup = ObjectManipulatorUtility.CreateProperty(ObjectManipulator?.Ball);
            _omPartTranslateXBackup = ObjectManipulatorUtility.CreateProperty(ObjectManipulator?.TranslateX);
            _omPartTranslateYBackup = ObjectManipulatorUtility.CreateProperty(ObjectManipulator?.TranslateY);
            _omPartTranslateZBackup = ObjectManipulatorUtility.CreateProperty(ObjectManipulator?.TranslateZ);

            _omPartRotateXBackup = ObjectManipulatorUtility.CreateProperty(ObjectManipulator?.RotateX);
            _omPartRotateYBackup = ObjectManipulatorUtility.CreateProperty(ObjectManipulator?.RotateY);
            _omPartRotateZBackup = ObjectManipulatorUtility.CreateProperty(ObjectManipulator?.RotateZ);

            _omPartScaleXBackup = ObjectManipulatorUtility.CreateProperty(ObjectManipulator?.ScaleX);
            _omPartScaleYBackup = ObjectManipulatorUtility.CreateProperty(ObjectManipulator?.ScaleY);
            _omPartScaleZBackup = ObjectManipulatorUtility.CreateProperty(ObjectManipulator?.ScaleZ);
        }

        /// <summary>
        /// Returns the parts to their saved settings whatever the view: translations on, rotations
        /// as rotateEnabled says, scales off.
        /// </summary>
        public void RestorePartProperties()
        {
            ObjectManipulatorUtility.SetProperty(ObjectManipulator?.Ball, _omPartTranslateBackup, true);

            ObjectManipulatorUtility.SetProperty(ObjectManipulator?.TranslateX, _omPartTranslateXBackup, true);
            ObjectManipulatorUtility.SetProperty(ObjectManipulator?.TranslateY, _omPartTranslateYBackup, true);
            ObjectManipulatorUtility.SetProperty(ObjectManipulator?.TranslateZ, _omPartTranslateZBackup, true);

            ObjectManipulatorUtility.SetProperty(ObjectManipulator?.RotateX, _omPartRotateXBackup, this.rotateEnabled);
            ObjectManipulatorUtility.SetProperty(ObjectManipulator?.RotateY, _omPartRotateYBackup, this.rotateEnabled);
            ObjectManipulatorUtility.SetProperty(ObjectManipulator?.RotateZ, _omPartRotateZBackup, this.rotateEnabled);

            ObjectManipulatorUtility.SetProperty(ObjectManipulator?.ScaleX, _omPartScaleXBackup, false, false);
            ObjectManipulatorUtility.SetProperty(ObjectManipulator?.ScaleY, _omPartScaleYBackup, false, false);
            ObjectManipulatorUtility.SetProperty(ObjectManipulator?.ScaleZ, _omPartScaleZBackup, false, false);

            _vl?.CompileUserInterfaceElements();
        }

        /// <summary>
        /// Hide calls this to bring the parts back before unhooking the manipulator.
        /// </summary>
        private void NormalPartProperties()
        {
            RestorePartProperties();
        }

        /// <summary>
        /// Used in object creation, switching between TRANSFORM and RESIZE mode
        /// </summary>
        private void configure_part_properties(ActionType action)
        {
            // Both branches apply the view-specific parts for the active viewport; they differ
            // only in CanRotate, which RESIZE forces off and TRANSFORM takes from rotateEnabled.
            if (_vl != null)
            {
                if (action == ActionType.RESIZE)
                {
                    CustomPartProperties(_vl.ActiveViewportIndex, action);
                    _vl.CustomObjectManipulator.CanRotate = false;
                }
                else if (action == ActionType.TRANSFORM)
                {
                    CustomPartProperties(_vl.ActiveViewportIndex, action);
                    _vl.CustomObjectManipulator.CanRotate = rotateEnabled;
                }
            }
        }

        /// <summary>
        /// Restricts the handles to one direction: for each local axis parallel to input, its
        /// translate part is turned off and its rotate part restored; for the others the reverse.
        /// Example with world axes and input (0,0,1): X and Y translate, Z does not, and only
        /// rotation about Z remains. A null input changes nothing.
        /// </summary>
        public void ConfigureTranslationParts(Vector3D input)
        {
            if (input != null)
            {
                Vector3D[] axes = { XAxis, YAxis, ZAxis };
                ObjectManipulatorPartProperties[] translateProps = {
                    ObjectManipulator?.TranslateX,
                    ObjectManipulator?.TranslateY,
                    ObjectManipulator?.TranslateZ,
                };
                ObjectManipulatorPartProperties[] translateBackups =
                {
                    _omPartTranslateXBackup,
                    _omPartTranslateYBackup,
                    _omPartTranslateZBackup,
                };
                ObjectManipulatorPartProperties[] rotateProps = {
                    ObjectManipulator?.RotateX,
                    ObjectManipulator?.RotateY,
                    ObjectManipulator?.RotateZ,
                };
                ObjectManipulatorPartProperties[] rotateBackups =
                {
                    _omPartRotateXBackup,
                    _omPartRotateYBackup,
                    _omPartRotateZBackup,
                };

                for (int i = 0; i < axes.Length; i++)
                {
                    Vector3D currAxis = axes[i];
                    bool parallel = Vector3D.AreParallel(input, currAxis);
                    ObjectManipulatorUtility.SetProperty(translateProps[i], parallel ? _omPartDisable : translateBackups[i]);
                    ObjectManipulatorUtility.SetProperty(rotateProps[i], !parallel ? _omPartDisable : rotateBackups[i]);
                }
                _vl?.CompileUserInterfaceElements();
            }
        }

        /// <summary>
        /// Becomes null when there is no manipulator or transformation.
        /// </summary>
        protected void save_transformation()
        {
            _previous_transformation = (Transformation)ObjectManipulator?.Transformation?.Clone();
        }

        /// <summary>
        /// Sets both transformations to identity in place and returns the axes to world X, Y, Z.
        /// </summary>
        public void reset_transformation()
        {
            ObjectManipulator?.Transformation?.Identity();
            _vl?.CustomObjectManipulator.Rotation?.Identity();
            default_axes();
        }

        public void set_transformation(Transformation t)
        {
            if (ObjectManipulator != null)
            {
                // The clone keeps the caller's object from being shared with the manipulator; a
                // null t leaves both the transformation and the layout rotation null.
                ObjectManipulator.Transformation = t != null ? (Transformation)t.Clone() : null;
                // Copies the transformation into the rotation slot, without its translation.
                _vl.CustomObjectManipulator.Rotation = (Transformation)ObjectManipulator.Transformation?.Clone();
                ObjectManipulatorUtility.RemoveTranslation(_vl.CustomObjectManipulator.Rotation);
            }
        }

        /// <summary>
        /// Copy of the layout rotation, so callers cannot change it in place.
        /// </summary>
        public Transformation GetRotationMatrix
        {
            get
            {
                return (Transformation)_vl.CustomObjectManipulator.Rotation.Clone();
            }
        }

        /// <summary>
        /// Moves the manipulator and at once re-saves the baseline, so the next drag delta does not
        /// count this shift again.
        /// </summary>
        private void add_translation(Vector3D input)
        {
            ObjectManipulator m = ObjectManipulator;
            if (input != null && m != null)
            {
                ObjectManipulatorUtility.AddTranslation(m, input);
                save_transformation();
            }
        }

        /// <summary>
        /// Moves by the vector from the current location to pt; from (0,0,0) to (3,4,0) that adds
        /// (3,4,0). The layout position is set to match.
        /// </summary>
        private void set_position(Point3D pt)
        {
            if (ObjectManipulator != null && pt != null)
            {
                Point3D currPt = ObjectManipulatorUtility.Location(ObjectManipulator);
                add_translation(new Vector3D(currPt, pt));
                _vl.CustomObjectManipulator.Position = pt;
            }
        }

        /// <summary>
        /// Skips repositioning when the manipulator is already visible on this index, so repeated
        /// calls for the same point do nothing.
        /// </summary>
        public void ControlObjectManipulator(int index)
        {
            if (!ObjectManipulator.Visible || _current_index != index)
            {
                OverrideLocation(index);
            }
        }

        /// <summary>
        /// Ignored during a drag (IndexLocked), for index -1 and while hidden; an index above
        /// numCoordinates is not checked.
        /// </summary>
        public void OverrideLocation(int index)
        {
            if (!IndexLocked && index != -1 && !IsHidden)
            {
                // Selecting the centre switches to TRANSFORM parts only when coming from another
                // index.
                if (index == numCoordinates)
                {
                    set_position(CentrePoint);
                    if (_current_index != index)
                    {
                        configure_part_properties(ActionType.TRANSFORM);
                    }
                }
                else
                {
                    set_position(Coordinates[index]);
                    // Selecting a point switches to RESIZE parts only when coming from the centre
                    // or no selection; moving between points keeps the parts as they are.
                    if (_current_index == numCoordinates || _current_index == -1) { configure_part_properties(ActionType.RESIZE); }
                }
                _current_index = index;
                ObjectManipulator.Visible = true;
            }
        }

        /// <summary>
        /// True from mouse down to mouse up, so OverrideLocation cannot move the manipulator away
        /// during a drag.
        /// </summary>
        public Boolean IndexLocked
        {
            set;
            get;
        }
        /// <summary>
        /// Applies one step of a drag: the change since _previous_transformation is applied to the
        /// points, then the baseline is saved so the next event measures only its own step.
        /// Example: events at x = 1 and x = 3 give deltas 1 and 2, not 1 and 3.
        /// </summary>
        protected virtual void on_mouse_drag(object sender, ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            ObjectManipulator m = ObjectManipulator;
            if (m == null) { return; }
            Vector3D currentTranslation = ObjectManipulatorUtility.GetTranslation(m.Transformation, _previous_transformation);
            if (e.ActionMode == ObjectManipulator.actionType.Rotate)
            {
                IsRotating = true;
                // The rotation about CentrePoint moves the points; the same rotation about the
                // origin turns the axes, which are directions.
                Transformation currRotation = ObjectManipulatorUtility.Rotation(m.Transformation, _previous_transformation, CentrePoint);
                Transformation rotationAroundOrigin = ObjectManipulatorUtility.Rotation(m.Transformation, _previous_transformation, Point3D.Origin);
                Vector3D requiredTranslation = ObjectManipulatorUtility.Delta(ObjectManipulatorUtility.Location(m), currRotation);
                // add_translation also re-saves the baseline before the points are rotated.
                add_translation(requiredTranslation);

                if (currRotation != null)
                {
                    foreach (Point3D pt in Coordinates)
                    {
                        pt.TransformBy(currRotation);
                    }
                }
                rotate_axes(rotationAroundOrigin);
            }
            else if (e.ActionMode != ObjectManipulator.actionType.None)
            {
                // Dragging a point resizes through update_linked_pts and rebuilds the ball at the
                // new CentrePoint; dragging the centre moves every point in both lists and the
                // ball by the same vector.
                if (_current_index != numCoordinates)
                {
                    if (currentTranslation != null)
                    {
                        _isResizing = true;
                        update_linked_pts(currentTranslation, Coordinates[_current_index]);
                        DrawCenterBall();
                    }
                }
                else
                {
                    if (currentTranslation != null)
                    {
                        for (int i = 0; i < Coordinates.Count; i++)
                        {
                            Coordinates[i] = Coordinates[i] + currentTranslation;
                            UnRotatedCoordinates[i] += currentTranslation;
                        }
                        centerBall.Translate(currentTranslation);
                    }
                }
                // Keeps the layout's custom manipulator on the manipulator after each translation
                // step.
                _vl.CustomObjectManipulator.Position = ObjectManipulatorUtility.Location(m);
            }
            save_transformation();
        }

        /// <summary>
        /// Starts a drag: locks the index and sets the baseline the first drag step is measured
        /// against.
        /// </summary>
        protected void on_mouse_down(object sender, ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            IndexLocked = true;
            _curViewport = _vl.ActiveViewportIndex;

            // In axis-aligned 2D mode outside viewport 1, only the stored baseline's translation
            // is set from Position; otherwise the baseline is rebuilt as the layout rotation plus
            // a translation to Position.
            if (_curViewport != 1 && _vl.CustomObjectManipulator.IsAxisAligned2D)
            {
                _previous_transformation.Translation(new Vector3D(Point3D.Origin, _vl.CustomObjectManipulator.Position));
            }
            else
            {
                _previous_transformation = _vl.CustomObjectManipulator.Rotation.Clone() as Transformation;
                ObjectManipulatorUtility.AddTranslation(_previous_transformation, new Vector3D(Point3D.Origin, _vl.CustomObjectManipulator.Position));
            }

            // The cursor label suffix stays hidden while dragging; on_mouse_up shows it again.
            this._vl.CursorLabel.ShowSuffix = false;
        }

        /// <summary>
        /// Ends a drag: unlocks the index, syncs the position, lets the subclass read the result,
        /// then stores the placement for the next drag.
        /// </summary>
        protected virtual void on_mouse_up(object sender, ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            IndexLocked = false;
            _vl.CustomObjectManipulator.Position = ObjectManipulatorUtility.Location(ObjectManipulator);
            GetCoordinates();

            // In axis-aligned 2D mode outside viewport 1 the manipulator is re-enabled with a pure
            // translation to Position; otherwise its transformation without translation becomes
            // the layout rotation.
            if (_curViewport != 1 && _vl.CustomObjectManipulator.IsAxisAligned2D)
            {
                ObjectManipulator.Enable(new Translation(new Vector3D(Point3D.Origin, _vl.CustomObjectManipulator.Position)), false);
            }
            else
            {
                _vl.CustomObjectManipulator.Rotation = ObjectManipulator.Transformation.Clone() as Transformation;
                ObjectManipulatorUtility.RemoveTranslation(_vl.CustomObjectManipulator.Rotation);
            }
            save_transformation();

            this._vl.CursorLabel.ShowSuffix = true;
        }

        /// <summary>
        /// Hook called on mouse up after the position is synced and before the transformation is
        /// stored; does nothing here.
        /// </summary>
        protected virtual void GetCoordinates()
        {

        }

        /// <summary>
        /// The layout's manipulator, or null when there is no layout; all members read it through
        /// this property.
        /// </summary>
        public ObjectManipulator ObjectManipulator
        {
            get { return _vl?.ObjectManipulator; }
        }
    }
}
