using EntityOperators;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using static devDept.Eyeshot.ObjectManipulator;
using Render;

namespace LORRAVIA
{
    /// <summary>
    /// Represents the user dragging a plane around in the viewport. Nonintrusive.
    /// </summary>
    public class DraggingPlane : DraggingObject //have to increase the number of coordinates, because plane has no 4th Coordinate otherwise (it's set to 0,0,0 in constructor)
    {
        public double AroundNormal { get; private set; } //I pass this to the DragCoordinate function manually in a very silly way. fundamentally, I can't get the rotation, only the rotated coordinates

        public bool UsingInteractive { get; set; } //set to true when a plane is being created in CreatePlaneSketch, I create a planar via CreatePlanar() rather than the unrotatedcoordinates that the base class has when something isn't being resized. A little hacky but it works

        public DraggingPlane(BaseViewportLayout v) : base(v, 5, true) //WOW. I have to make the center ball "scalable" because reverting a point after the plane scaling doesn't work - the plane thinks I want to scale when you mouse over the center ball... whatever
        {
        }

        public bool Initialize(PrimitivePlaneParameters planeParameters, Vector3D offset)
        {
            Transformation rotation = planeParameters.GetRotationWithAroundNormal()?.Clone() as Transformation;

            initialize_all_corners(planeParameters);

            if (rotation != null && Coordinates != null)
            {
                rotate_axes(rotation);
            }

            return Coordinates != null;
        }

        public bool InitializePointsMaintainAxes(PrimitivePlaneParameters planeParameters, Vector3D offset)
        {
            initialize_all_corners(planeParameters);
            DrawCenterBall(); //I'm not confident in the state of "CreateArrowMesh", and this gets the job done

            return Coordinates != null;
        }

        private void initialize_all_corners(PrimitivePlaneParameters planeParameters)
        {
            AroundNormal = planeParameters.PlanarDirectionData.RotationAroundNormal;
            int i = 0;

            // When Coordinates is null or has fewer than numCoordinates entries, nothing is
            // updated. AroundNormal is still taken from the parameters, so callers should check
            // Coordinates afterwards.
            if (Coordinates != null && Coordinates.Count >= numCoordinates)
            {
                List<Point3D> unrotTransforms = new List<Point3D>();
                unrotTransforms.Add(new Point3D(planeParameters.Width / 2, planeParameters.Height / 2, 0));
                unrotTransforms.Add(new Point3D(-planeParameters.Width / 2, planeParameters.Height / 2, 0));
                unrotTransforms.Add(new Point3D(-planeParameters.Width / 2, -planeParameters.Height / 2, 0));
                unrotTransforms.Add(new Point3D(planeParameters.Width / 2, -planeParameters.Height / 2, 0));
                // This fifth point repeats the first corner so the outline is closed. The loop
                // relies on UnRotatedCoordinates having at least five slots, which the guard above
                // checks through Coordinates.Count.
                unrotTransforms.Add(new Point3D(planeParameters.Width / 2, planeParameters.Height / 2, 0)); //last element to close off the coordinates

                foreach (Point3D unrotTrans in unrotTransforms)
                {
                    // The corners are built about the local origin and then shifted by Origin.
                    // With Width 4 and Height 2 the first corner becomes Origin + (2, 1, 0).
                    Custom.UpdateCoordinates(UnRotatedCoordinates[i], unrotTrans);
                    UnRotatedCoordinates[i] = UnRotatedCoordinates[i] + planeParameters.Origin;
                    i++;
                }

                //unrotated points are now initialized. Now transform with around normal, to account for final rotation.
                i = 0;
                List<Point3D> rotatedCoords = planeParameters.GetPlanePointsRotationAroundNormal(planeParameters.Width, planeParameters.Height, planeParameters.Origin);

                if (rotatedCoords != null)
                {
                    foreach (Point3D coords in rotatedCoords)
                    {
                        // Corner 0 is also written into the last slot, so the outline stays closed
                        // and slot numCoordinates - 1 always repeats the first corner after a
                        // rotation.
                        Custom.UpdateCoordinates(Coordinates[i], coords);

                        if (i == 0)
                        {
                            Custom.UpdateCoordinates(Coordinates[numCoordinates - 1], coords);
                        }

                        i++;
                    }
                }
            }
        }

        public override Point3D CentrePoint //this is getting a little hairy, honestly. There's quite a few spots where we do this. consolidate when we can.
        {
            get
            {
                Point3D ret = Point3D.Origin;
                // While resizing, the centre comes from the rotated Coordinates. Otherwise it
                // comes from the unrotated ones, which the Object getter rotates about this
                // centre.
                if (_isResizing)
                {
                    if (Coordinates != null)
                    {
                        // The last coordinate repeats the first, so it is skipped. Counting it
                        // would pull the centre toward corner 0. With four corners the sum is
                        // divided by 4, not 5.
                        for (int i = 0; i < numCoordinates - 1; i++)
                        {
                            ret += Coordinates[i];
                        }

                        ret /= numCoordinates - 1;
                    }
                }
                else
                {
                    if (UnRotatedCoordinates != null)
                    {
                        for (int i = 0; i < numCoordinates - 1; i++)
                        {
                            ret += UnRotatedCoordinates[i];
                        }

                        ret /= numCoordinates - 1;
                    }
                }

                return ret;
            }
        }

        protected override double CenterBallSize()
        {
            // The ball is one thirtieth of the mean side. For a 10 by 20 plane that gives (30 *
            // 0.5) / 30 = 0.5.
            return (Height + Width) * 0.5 / 30; //tentative
        }

        public override Mesh Object //manually spit out the createplanar when you give me unrotated coordinates, because I'm manually rotating the planar
        {
            get
            {
                Mesh mesh = null;

                // In interactive mode the mesh is built from the unrotated corners and then
                // rotated by the manipulator's rotation about CentrePoint. Without the interactive
                // flag the already rotated Coordinates are used as they are.
                if (UnRotatedCoordinates != null && UsingInteractive)
                {
                    mesh = Mesh.CreatePlanar(UnRotatedCoordinates.ToList(), devDept.Eyeshot.Entities.Mesh.natureType.Plain);

                    Transformation rotation = ObjectManipulatorUtility.Rotation(_vl.CustomObjectManipulator.Rotation, CentrePoint, false);

                    mesh.TransformBy(rotation);
                }
                else if (Coordinates != null)
                {
                    mesh = Mesh.CreatePlanar(Coordinates, devDept.Eyeshot.Entities.Mesh.natureType.Plain);
                }

                return mesh;
            }
        }

        public double Width //width and height of the rect in standard rectangle orientation, NOT rotated by normals
        {
            get
            {
                double rightmost, leftmost;

                if (_isResizing)
                {//normally just use unrotatedcoordinates. resizing, use rotated versions manually
                    // While resizing, Coordinates holds rotated points, so they are first mapped
                    // back to the unrotated frame. Otherwise the X extent would be the width of
                    // the rotated bounding box.
                    List<Point3D> tempCoords = get_unrotated();

                    // The extent is measured on X only after casting to Point2D, so the plane is
                    // taken to lie flat in XY in this frame.
                    rightmost = ((Point2D)tempCoords[0]).X; leftmost = ((Point2D)tempCoords[0]).X;
                    for (int i = 1; i < tempCoords.Count; i++)
                    {
                        if (((Point2D)tempCoords[i]).X > rightmost) rightmost = ((Point2D)tempCoords[i]).X;
                        if (((Point2D)tempCoords[i]).X < leftmost) leftmost = ((Point2D)tempCoords[i]).X;
                    }
                }
                else
                {
                    // This needs UnRotatedCoordinates to be non-null with at least one entry. It
                    // is indexed without a guard.
                    rightmost = ((Point2D)UnRotatedCoordinates[0]).X; leftmost = ((Point2D)UnRotatedCoordinates[0]).X;
                    for (int i = 1; i < UnRotatedCoordinates.Count; i++)
                    {
                        if (((Point2D)UnRotatedCoordinates[i]).X > rightmost) rightmost = ((Point2D)UnRotatedCoordinates[i]).X;
                        if (((Point2D)UnRotatedCoordinates[i]).X < leftmost) leftmost = ((Point2D)UnRotatedCoordinates[i]).X;
                    }
                }

                return rightmost - leftmost;
            }
        }

        public double Height
        {
            get
            {
                double topmost, bottommost;

                if (_isResizing)
                {
                    // The unrotated frame is used for the same reason as in Width, so Height stays
                    // the side length and not the height of the rotated bounding box.
                    List<Point3D> tempCoords = get_unrotated();

                    topmost = ((Point2D)tempCoords[0]).Y; bottommost = ((Point2D)tempCoords[0]).Y;
                    for (int i = 1; i < tempCoords.Count; i++)
                    {
                        if (((Point2D)tempCoords[i]).Y > topmost) topmost = ((Point2D)tempCoords[i]).Y;
                        if (((Point2D)tempCoords[i]).Y < bottommost) bottommost = ((Point2D)tempCoords[i]).Y;
                    }
                }
                else
                {
                    topmost = ((Point2D)UnRotatedCoordinates[0]).Y; bottommost = ((Point2D)UnRotatedCoordinates[0]).Y;
                    for (int i = 1; i < UnRotatedCoordinates.Count; i++)
                    {
                        if (((Point2D)UnRotatedCoordinates[i]).Y > topmost) topmost = ((Point2D)UnRotatedCoordinates[i]).Y;
                        if (((Point2D)UnRotatedCoordinates[i]).Y < bottommost) bottommost = ((Point2D)UnRotatedCoordinates[i]).Y;
                    }
                }

                return topmost - bottommost;
            }
        }


        public void CalculateRotationAroundNormal() //not a transform yet - we determine it ourselves. We will use this when deciding what to be passed in initialize
        {
            // Coordinates is refreshed before Width, Height and CentrePoint are read, because
            // those getters depend on the current coordinates.
            Coordinates = get_rotated();
            PrimitivePlaneParameters pt = new PrimitivePlaneParameters();
            pt.Width = Width;
            pt.Height = Height;
            pt.Origin = CentrePoint.Clone() as Point3D;
            pt.PlanarDirectionData.NormalDirection = ZAxis.Clone() as Vector3D;

            //you're right - this is silly, but I don't want to mess with the planar rotation class to make it return an angle
            AroundNormal = RotationAroundNormal(pt);
        }

        private double RotationAroundNormal(PrimitivePlaneParameters planeParams)
        {
            //I don't really want to write up a 2dvector version for the physics engine and weird rotation class... because references and stuff. It didn't seem to matter earlier, but I don't want to mess with the code and have to deal with that
            double ret = 0;
            PrimitivePlaneParameters reverted = new PrimitivePlaneParameters(planeParams);

            // The reference is the first corner of the same-sized plane with no rotation about the
            // normal, measured from the centre. It is compared with the corner that has the
            // highest X and Y in the unrotated set.
            Point3D start = (reverted.GetPlanePointsNoRotationAroundNormal(reverted.Width, reverted.Height, reverted.Origin))[0];
            Vector3D unrot = new Vector3D(CentrePoint, start); unrot.Normalize();
            int maxuw = MaxUnrotated();
            Vector3D curr = new Vector3D(CentrePoint, Coordinates[maxuw]); curr.Normalize();

            // AngleBetween only returns 0 to 180 degrees, so it cannot tell the sign. The next
            // steps rotate the reference by this angle and check whether it lands on the target
            // corner.
            ret = NumericExtensions.ToDegrees(Vector3D.AngleBetween(unrot, curr));

            Transformation transform = new Transformation();
            transform.Rotation(NumericExtensions.ToRadians(ret), planeParams.PlanarDirectionData.NormalDirection, CentrePoint);
            start.TransformBy(transform);

            //make sure that it's the right direction, and keep it between 0 and 360 (so I can be sure of how to rotate with the sliders)
            if (!is_zero(start.DistanceTo(Coordinates[maxuw]), 0.0001))
            {
                ret = -ret; //equal to ret = 360 - ret
            }

            // This brings the angle into [0, 360). For example, -30 becomes 330.
            while (ret < 0)
            {
                ret = ret + 360;
            }
            while (ret >= 360)
            {
                ret = ret - 360;
            }

            return ret;
        }

        private int MaxUnrotated()
        {
            int ret = 0;
            double maxx = ((Point2D)UnRotatedCoordinates[0]).X;
            double maxy = ((Point2D)UnRotatedCoordinates[0]).Y;

            for (int i = 1; i < UnRotatedCoordinates.Count(); i++)
            {
                // A corner is picked only when both X and Y are at least as large as the current
                // best, so ties go to the later index. Because the fifth point repeats corner 0,
                // this can return index 4 instead of 0.
                if (((Point2D)UnRotatedCoordinates[i]).X >= maxx && ((Point2D)UnRotatedCoordinates[i]).Y >= maxy)
                {
                    ret = i;
                    maxx = ((Point2D)UnRotatedCoordinates[i]).X;
                    maxy = ((Point2D)UnRotatedCoordinates[i]).Y;
                }
            }

            return ret;
        }

        protected override void on_mouse_drag(object sender, ObjectManipulatorEventArgs e) //this function determines rotation and scaling for the plane - should set a public property representing how much we've been rotated via normal
        {
            // The base class moves the coordinates first. Only after that can the rotation about
            // the normal be measured again from the resized corners.
            base.on_mouse_drag(sender, e);

            if (e.ActionMode == actionType.Resize)
            {
                CalculateRotationAroundNormal();
            }
        }

        protected override void GetCoordinates() //I pass in AroundNormal
        {
            if (_isResizing)
            {
                // When a resize ends, the rotated coordinates are turned back into the unrotated
                // set. The flag is then cleared, so later Width, Height and CentrePoint reads use
                // the unrotated branch.
                UnRotatedCoordinates = get_unrotated();
                // This has to follow get_unrotated, because that call may depend on the resize
                // state.
                _isResizing = false;
            }
            else if (IsRotating)
            {
                //"In progress" action ends up freezing the program
                //we will never grab the rotated coordinates from the manipulator if we're rotating around the normal, because it doesn't change

                CalculateRotationAroundNormal();
                IsRotating = false;
            }
        }
    }
}
