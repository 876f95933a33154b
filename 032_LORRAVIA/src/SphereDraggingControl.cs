/*
 * Provides a sphere gizmo in the 3D viewport: dragging its arrows either resizes it or moves it,
 * and dragging its centre ball moves it. SphereDraggingControl holds a DraggingSphere as its
 * DraggingObject, installed by Reset, and forwards to it; without one, its members do nothing or
 * return defaults. DraggingSphere keeps the centre in its coordinate lists and a mesh copy of the
 * supplied entity, and it handles manipulator drags incrementally. In interactive mode drags don't
 * move the mesh; instead it is translated to the current centre whenever Object is read.
 */
using LORRAVIA;
using System;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.ObjectManipulator;
using actionType = devDept.Eyeshot.ObjectManipulator.actionType;
using System.Windows;
using EntityOperators;
using devDept.Geometry;
using Eyeshot3DView;
using System.ComponentModel.DataAnnotations;


namespace LORRAVIA
{
    public class SphereDraggingControl : ObjectDraggingControl
    {
        public SphereDraggingControl(Render.BaseViewportLayout v):base(v)
        {
            // The only coordinate tracked is the sphere's centre.
            NumCoordinates = 1;
        }
        public void Reset(Render.BaseViewportLayout v)
        {
            // Calling Reset replaces any previous sphere; Show, Radius and the other members act
            // only when a DraggingSphere is installed.
            DraggingObject = new DraggingSphere(v); 
        }
        /// <summary>
        /// When resetOM is set, the manipulator is shown with an identity transformation; otherwise
        /// only the centre ball is redrawn.
        /// </summary>
        public void Show(Point3D center, double radius, Entity ent, bool resetOM = false)
        {
            var v = (DraggingObject as DraggingSphere );

            if (v!= null)
            {
                v.Initialize(center, radius, ent);
                if (resetOM)
                    v.Show(new Transformation(1));
                else
                    v.DrawCenterBall();
            }
        }
        /// <summary>
        /// The getter returns 1 when no sphere is installed, and the setter ignores zero or
        /// negative values.
        /// </summary>
        public double Radius { get => (DraggingObject as DraggingSphere)?.Radius ?? 1; set { if ((DraggingObject as DraggingSphere) != null && value > 0) (DraggingObject as DraggingSphere).Radius = value; } }
        public bool UsingInteractive { get => (DraggingObject as DraggingSphere)?.UsingInteractive ?? false; set {  if ((DraggingObject as DraggingSphere) != null) (DraggingObject as DraggingSphere).UsingInteractive = value; } }
        public void ToggleAndUpdateHint(bool radiusScale)
        {
            (DraggingObject as DraggingSphere)?.ToggleAndUpdateHint(radiusScale);
        } 
        public void UpdateInteractiveCenter()
        {
            (DraggingObject as DraggingSphere)?.UpdateInteractiveCenter();
        }
    }

               

    

    public class DraggingSphere : DraggingObject
    {
        public bool UsingInteractive { get; set; }
        private double radius = 1.0;
        public DraggingSphere(Render.BaseViewportLayout v):base(v,1,false) 
        {
            
        }
        Mesh sphere;
        public bool Initialize(Point3D center, double radius, Entity ent)
        {
            
            Coordinates[numCoordinates - 1].UpdateCoordinates(new Point3D(center.X, center.Y, center.Z));
            UnRotatedCoordinates[numCoordinates - 1].UpdateCoordinates(new Point3D(center.X, center.Y, center.Z));
            // Radius is assigned before the new mesh is taken, so its rescaling applies to any
            // previous mesh, and the new mesh keeps the size of ent.
            Radius = radius;
            if (ent != null)
                sphere = Geometer.ConvertToMesh(ent);
            return Coordinates != null;
        }

        public override Point3D CentrePoint => UnRotatedCoordinates[numCoordinates - 1];
        Point3D InteractiveCenter;
        public double Radius
        {
            get { return radius; }
            set
            {
                // The mesh is first unscaled by the old radius and then scaled by the new one, for
                // a net factor of new/old about the centre. For example, going from 2 to 5 scales
                // it by 2.5. The radius must stay positive because of the 1/radius step.
                sphere?.Scale(CentrePoint, 1/radius);
                radius = value;
                sphere?.Scale(CentrePoint, radius);
            }
        }

        protected override double CenterBallSize()
        {
            // The centre ball is one twentieth of the radius; for example, a radius of 10 gives a
            // ball of size 0.5.
            return Radius / 20;
        }

        public override Mesh Object
        {
            get
            {
                // Reading this property has side effects: the mesh moves by the offset from
                // InteractiveCenter to the centre, and that centre is then recorded, so the next
                // read moves it only by any newer offset.
                if (UsingInteractive)
                {
                    sphere?.Translate(new Vector3D(InteractiveCenter, CentrePoint));
                    InteractiveCenter = new Point3D(CentrePoint.X, CentrePoint.Y, CentrePoint.Z);
                }
                return sphere;
            }
        }

        public void UpdateInteractiveCenter()
        {
            // The baseline is resynced without moving the mesh.
            if(UsingInteractive)
                InteractiveCenter = new Point3D(CentrePoint.X, CentrePoint.Y, CentrePoint.Z);
        }

        public void ToggleAndUpdateHint(bool radiusScale)
        {
            // The scale mode is switched, the manipulator is redrawn and the cursor hint is
            // updated to describe what the arrows now do.
            _vl.CustomObjectManipulator.CanScale = radiusScale;
            _vl.CustomObjectManipulator.Draw(_vl, _vl.ActiveViewportIndex);
            _vl.CursorLabel.Suffix = $"Drag arrows {(_vl.CustomObjectManipulator.CanScale ? "forward/backward\r\nto increase/decrease radius." : "to translate sphere.")}\r\nDrag ball to translate sphere.";
            _vl.Invalidate();

        }

        protected override void on_mouse_drag(object sender, ObjectManipulatorEventArgs e)
        {

            if (ObjectManipulator == null)
                return;

            if (e.ActionMode != actionType.None)
            {
                // The translation is measured since the last saved transformation, so each event
                // applies only the incremental move. save_transformation below then records the
                // new baseline.
                Vector3D transVector = ObjectManipulatorUtility.GetTranslation(ObjectManipulator.Transformation, _previous_transformation);
                if (transVector != null)
                {
                    if(_vl.CustomObjectManipulator.CanScale && e.Axis!=null && UsingInteractive == false)
                    {
                        if (e.Axis == Vector3D.AxisX)
                        {
                            // Growing is always accepted, but shrinking only happens if the radius
                            // stays positive. For example, with a radius of 2, a drag of -3 is
                            // ignored and a drag of -1.5 leaves 0.5.
                            if (transVector.X > 0 || Radius + transVector.X > 0)
                                Radius += transVector.X;
                        }
                        else if (e.Axis == Vector3D.AxisY)
                        {
                            if (transVector.Y > 0 || Radius + transVector.Y > 0)
                                Radius += transVector.Y;
                        }
                        else if (e.Axis == Vector3D.AxisZ)
                        {
                            if (transVector.Z > 0 || Radius+ transVector.Z > 0)
                                Radius += transVector.Z;
                        }
                    }
                    else
                    {
                        
                        // Both coordinate sets and the grip ball move, and the mesh with them outside
                        // interactive mode, so CentrePoint stays in step with the drawn sphere.
                        for (int i = 0; i < Coordinates.Count; i++)
                        {
                            Coordinates[i] += transVector;
                            UnRotatedCoordinates[i] += transVector;
                        }
                        centerBall.Translate(transVector);
                        // In interactive mode the mesh catches up when Object is read instead.
                        if (UsingInteractive == false)
                            sphere?.Translate(transVector);
                        _vl.CustomObjectManipulator.Position = ObjectManipulatorUtility.Location(ObjectManipulator);
                    }
                }
            }

            save_transformation();
        }

        protected override void on_mouse_up(object sender, ObjectManipulatorEventArgs e)
        {
            IndexLocked = false;
            // After a scaling drag, the manipulator is cancelled and re-enabled at a pure
            // translation to the centre, which drops the arrows' accumulated offset.
            if (_vl.CustomObjectManipulator.CanScale && e.Axis != null && UsingInteractive == false)
            {
                ObjectManipulator.Cancel();
                ObjectManipulator.Enable(new Translation(new Vector3D(Point3D.Origin, CentrePoint)), false);
            }

            _vl.CustomObjectManipulator.Position = ObjectManipulatorUtility.Location(ObjectManipulator);
            save_transformation();
            // The cursor hint suffix is turned back on when the drag ends.
            _vl.CursorLabel.ShowSuffix = true;
        }

    }
}
