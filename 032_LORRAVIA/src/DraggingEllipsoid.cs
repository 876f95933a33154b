
/*
 * Lets the user drag and resize an ellipsoid in a viewport through the Eyeshot object manipulator.
 * Initialize sets the centre, the three radii and an unrotated mesh. The radius setters rescale
 * that mesh about the centre. Mouse drags either change one radius or move the centre,
 * coordinates, centre ball and mesh together. Object returns a copy of the mesh rotated by the
 * viewport's custom manipulator rotation. In interactive mode the mesh is not moved during drags;
 * it catches up with the centre when Object is read or ReturnUnRotatedToOriginalCenter runs.
 */
using System;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

using EntityOperators;
using Render;

namespace LORRAVIA
{
    public class DraggingEllipsoid : DraggingObject
    {
        /// <summary>
        /// Mesh at the current radii and centre but without rotation; Object derives the displayed,
        /// rotated mesh from a clone of it.
        /// </summary>
        public Mesh UnRotated { get; private set; }
        /// <summary>
        /// Radii start at 1.0, so the first setter call scales the mesh by value / 1.
        /// </summary>
        private double xradius = 1.0;
        private double yradius = 1.0;
        private double zradius = 1.0;
        public bool UsingInteractive { get; set; }
        /// <summary>
        /// Centre at which UnRotated was last aligned in interactive mode; the next sync moves the
        /// mesh by the offset from here to CentrePoint.
        /// </summary>
        private Point3D InteractiveCenter;
        public DraggingEllipsoid(BaseViewportLayout v) : base(v, 1, true)
        {
        }
        /// <summary>
        /// radii must hold at least three values. The radius setters run before UnRotated is
        /// replaced, so they rescale any previous mesh, and the new mesh from ent is kept at its
        /// own size.
        /// </summary>
        public bool Initialize(Point3D center, double[] radii, Entity ent)
        {
            Custom.UpdateCoordinates(this.Coordinates[numCoordinates - 1], new Point3D(center.X, center.Y, center.Z));
            Custom.UpdateCoordinates(this.UnRotatedCoordinates[numCoordinates - 1], new Point3D(center.X, center.Y, center.Z));

            XRadius = radii[0];
            YRadius = radii[1];
            ZRadius = radii[2];

            if (ent != null)
                UnRotated = Geometer.ConvertToMesh(ent, null, false, true);

            return this.Coordinates != null;
        }
        public void SetTransformationAndAxes(Transformation t)
        {
            default_axes();

            // The manipulator keeps a clone of t with its translation; the custom rotation is
            // reset to identity, and only the rotational part of t is used to rotate the axes.
            this.ObjectManipulator.Transformation = t?.Clone() as Transformation;
            _vl.CustomObjectManipulator.Rotation = new Transformation(1.0);
            ObjectManipulatorUtility.RemoveTranslation(t);
            rotate_axes(t);
        }
        public void SetTransformationAfterInteractive()
        {
            // Rotation is applied first and the translation to the centre second, so the
            // manipulator sits at CentrePoint with the interactive rotation.
            this.ObjectManipulator.Transformation = _vl.CustomObjectManipulator.Rotation.Clone() as Transformation;
            Translation tl = new Translation(CentrePoint.X, CentrePoint.Y, CentrePoint.Z);
            this.ObjectManipulator.Transformation = tl * this.ObjectManipulator.Transformation;
        }
        /// <summary>
        /// The centre is the last unrotated coordinate, so rotating the axes never moves it.
        /// </summary>
        public override Point3D CentrePoint { get => UnRotatedCoordinates[numCoordinates - 1]; }
        public double XRadius
        {
            get
            {
                return xradius;
            }
            set
            {
                this.UnRotated?.Scale(CentrePoint, value / xradius, 1, 1);
                xradius = value;
            }
        }
        public double YRadius
        {
            get
            {
                return yradius;
            }
            set
            {
                this.UnRotated?.Scale(CentrePoint, 1, value / yradius, 1);
                yradius = value;
            }
        }
        public double ZRadius
        {
            get
            {
                return zradius;
            }
            set
            {
                this.UnRotated?.Scale(CentrePoint, 1, 1, value / zradius);
                zradius = value;
            }
        }

        protected override double CenterBallSize()
        {
            // The centre ball grows with the ellipsoid, e.g. radii 3, 3, 3 give (3 + 3 + 3) / 60 =
            // 0.15.
            return (XRadius + YRadius + ZRadius) / 60;
        }
        public override Mesh Object
        {
            get
            {
                if(UsingInteractive)
                {
                    // Catches the mesh up with any centre movement since the last sync, then
                    // records the new centre so the same offset is not applied twice.
                    this.UnRotated.Translate(new Vector3D(this.InteractiveCenter, CentrePoint));
                    this.InteractiveCenter = new Point3D(CentrePoint.X, CentrePoint.Y, CentrePoint.Z);
                }
                // The rotation is applied to a clone, so UnRotated itself never accumulates
                // rotation.
                var r = this.UnRotated.Clone() as Mesh;
                
                Transformation t = ObjectManipulatorUtility.Rotation(_vl.CustomObjectManipulator.Rotation, CentrePoint, false);
                r.TransformBy(t);
                return r;
            }
        }
        public void UpdateInteractiveCenter()
        {
            // Snapshots the centre, so the next sync moves the mesh only by later movement.
            if(UsingInteractive)
                this.InteractiveCenter = new Point3D(CentrePoint.X, CentrePoint.Y, CentrePoint.Z);
        }
        public void ReturnUnRotatedToOriginalCenter()
        {
            if (UsingInteractive)
            {
                this.UnRotated.Translate(new Vector3D(this.InteractiveCenter, CentrePoint));
                this.InteractiveCenter = new Point3D(CentrePoint.X, CentrePoint.Y, CentrePoint.Z);
            }
        }
        public void ToggleAndUpdateHint(bool radiusScale)
        {
            _vl.CustomObjectManipulator.CanScale = radiusScale;
            this._vl.CustomObjectManipulator.Draw(_vl, _vl.ActiveViewportIndex);

            // The hint text depends on CanScale, so it is rebuilt after the flag changes.
            _vl.CursorLabel.Suffix = "Drag arrows " + (_vl.CustomObjectManipulator.CanScale ? ("forward/backward" + System.Environment.NewLine + "to increase/decrease radii.") : "to translate ellipsoid.") + System.Environment.NewLine + "Drag ball to translate ellipsoid.";
            
            _vl.Invalidate();
        }
        protected override void on_mouse_drag(object sender, devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            if (this.ObjectManipulator == null)
                return;

            if (e.ActionMode == devDept.Eyeshot.ObjectManipulator.actionType.TranslateScreen)
            {
                base.on_mouse_drag(sender, e);
                return;
            }

            if (e.ActionMode != devDept.Eyeshot.ObjectManipulator.actionType.None)
            {
                // Drag offset since the last saved transformation; save_transformation at the end
                // makes each call see only the new increment.
                Vector3D v = ObjectManipulatorUtility.GetTranslation(this.ObjectManipulator.Transformation, this._previous_transformation);
                if (v != null)
                {
                    if (_vl.CustomObjectManipulator.CanScale && e.Axis != null && !UsingInteractive)
                    {
                        var scalar = GenerateRadiusChange(v, e.Axis);

                        if (e.Axis == Vector3D.AxisX)
                        {
                            // Growth is always accepted; a shrink is applied only if the radius
                            // stays positive, e.g. XRadius 1 with scalar -1.5 is skipped.
                            if (scalar > 0 || XRadius + scalar > 0)
                                XRadius += scalar;
                        }
                        else if (e.Axis == Vector3D.AxisY)
                        {
                            if (scalar > 0 || YRadius + scalar > 0)
                                YRadius += scalar;
                        }
                        else if (e.Axis == Vector3D.AxisZ)
                        {
                            if (scalar > 0 || ZRadius + scalar > 0)
                                ZRadius += scalar;
                        }
                    }
                    else
                    {
                        // Both coordinate sets, the centre ball, the mesh and the manipulator
                        // position move by the same vector to stay aligned; in interactive mode
                        // the mesh is moved instead when Object is read.
                        for (int i = 0; i < this.Coordinates.Count; i++)
                        {
                            this.Coordinates[i] += v;
                            this.UnRotatedCoordinates[i] += v;
                        }
                        DraggingObject.centerBall.Translate(v);
                        if (!UsingInteractive)
                            this.UnRotated.Translate(v);
                        this._vl.CustomObjectManipulator.Position = ObjectManipulatorUtility.Location(this.ObjectManipulator);
                    }
                }
            }
            // Runs for every non-screen action, including None, so the baseline for the next drag
            // delta stays current.
            save_transformation();
        }
        /// <summary>
        /// The change has the length of the drag vector and is negated when the drag's dominant
        /// component opposes the matching component of the rotated axis. E.g. drag (0.2, -0.5, 0)
        /// on X with XAxis (0, 1, 0): Y dominates, -0.5 opposes 1, result -sqrt(0.29) ≈ -0.539.
        /// </summary>
        double GenerateRadiusChange(Vector3D dragVector, Vector3D axis)
        {
            double scalar = dragVector.Length;

            double dragValue = dragVector.X;
            var dragAxis = Vector3D.AxisX;
            // On ties the earlier component wins, so X is preferred over Y and Y over Z.
            if (Math.Abs(dragVector.Y) > Math.Abs(dragValue))
            {
                dragValue = dragVector.Y;
                dragAxis = Vector3D.AxisY;
            }
            if (Math.Abs(dragVector.Z) > Math.Abs(dragValue))
            {
                dragValue = dragVector.Z;
                dragAxis = Vector3D.AxisZ;
            }

            if (axis == Vector3D.AxisX)
            {
                if ((dragAxis == Vector3D.AxisX && OppositeSigns(dragValue, XAxis.X)) || (dragAxis == Vector3D.AxisY && OppositeSigns(dragValue, XAxis.Y)) || (dragAxis == Vector3D.AxisZ && OppositeSigns(dragValue, XAxis.Z)))
                {
                    scalar = -scalar;
                }
            }
            else if (axis == Vector3D.AxisY)
            {
                if ((dragAxis == Vector3D.AxisX && OppositeSigns(dragValue, YAxis.X)) || (dragAxis == Vector3D.AxisY && OppositeSigns(dragValue, YAxis.Y)) || (dragAxis == Vector3D.AxisZ && OppositeSigns(dragValue, YAxis.Z)))
                {
                    scalar = -scalar;
                }
            }
            else if (axis == Vector3D.AxisZ)
            {
                if ((dragAxis == Vector3D.AxisX && OppositeSigns(dragValue, ZAxis.X)) || (dragAxis == Vector3D.AxisY && OppositeSigns(dragValue, ZAxis.Y)) || (dragAxis == Vector3D.AxisZ && OppositeSigns(dragValue, ZAxis.Z)))
                {
                    scalar = -scalar;
                }
            }
            // An axis that matches none of X, Y or Z, or a zero component, leaves the change
            // positive.
            return scalar;
        }
        bool OppositeSigns(double first, double second)
        {
            // Zero counts as having no sign, so a zero on either side never gives opposite signs.
            return (first < 0 && second > 0) || (first > 0 && second < 0);
        }
        protected override void on_mouse_up(object sender, devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            this.IndexLocked = false;

            // A radius drag moves the manipulator but not the centre, so the manipulator is
            // cancelled and re-enabled at CentrePoint with the current rotation.
            if (_vl.CustomObjectManipulator.CanScale && e.ActionMode != devDept.Eyeshot.ObjectManipulator.actionType.TranslateScreen && e.Axis != null && !UsingInteractive)
            {
                this.ObjectManipulator.Cancel();

                var old_rotation = _vl.CustomObjectManipulator.Rotation.Clone() as Transformation;
                Transformation pos = new Translation(new Vector3D(Point3D.Origin, CentrePoint));
                this.ObjectManipulator.Enable(pos * old_rotation, false);
            }
            // Syncs the custom manipulator position and saves the baseline for the next drag.
            this._vl.CustomObjectManipulator.Position = ObjectManipulatorUtility.Location(this.ObjectManipulator);
            save_transformation();

            this._vl.CursorLabel.ShowSuffix = true;
        }
    }
}
