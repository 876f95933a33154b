// Stand-in for devDept.Eyeshot.Camera (outside library not served by any registry): a viewport's camera as
// plain state: the target, the distance to it, the rotation (the identity looks along +Y with +Z up) and the
// projection. Its location, view normal and near/far planes follow from that state; nothing is rendered.
using System;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public class Camera : ICloneable
    {
        public enum navigationType
        {
            Examine,
            Walk,
            Fly,
        }

        public Camera()
            : this(new Point3D(0, 0, 0), 100, new Quaternion(0, 0, 0, 1), projectionType.Perspective, 50)
        {
        }

        public Camera(Point3D target, double distance, Quaternion rotation, projectionType projectionMode, double fieldOfView)
            : this(target, distance, rotation, projectionMode, fieldOfView, 1, false)
        {
        }

        public Camera(Point3D target, double distance, Quaternion rotation, projectionType projectionMode, double fieldOfView, double zoomFactor, bool stereo = false)
        {
            Target = target;
            Distance = distance;
            Rotation = rotation;
            ProjectionMode = projectionMode;
            FieldOfView = fieldOfView;
            ZoomFactor = zoomFactor;
            Near = 1;
            Far = 1000;
            Frame = new Size2D(100, 100);
        }

        public Camera(Camera another)
            : this(another.Target, another.Distance, another.Rotation, another.ProjectionMode, another.FieldOfView, another.ZoomFactor)
        {
            Near = another.Near;
            Far = another.Far;
            Frame = another.Frame;
            FocalLength = another.FocalLength;
        }

        public object Clone()
        {
            return new Camera(this);
        }

        #region State

        public Point3D Target { get; set; }

        public double Distance { get; set; }

        public Quaternion Rotation { get; set; }

        public projectionType ProjectionMode { get; set; }

        /// <summary>The vertical field of view of the perspective projection, in degrees.</summary>
        public double FieldOfView { get; set; }

        public double ZoomFactor { get; set; }

        public double FocalLength { get; set; }

        /// <summary>The distance from the camera to the near clipping plane.</summary>
        public double Near { get; set; }

        /// <summary>The distance from the camera to the far clipping plane.</summary>
        public double Far { get; set; }

        /// <summary>The size of the view of the orthographic projection.</summary>
        public Size2D Frame { get; set; }

        #endregion

        #region Derived from the state

        /// <summary>Where the camera is: at Distance from the target, back along the view direction. Setting it sets the distance.</summary>
        public Point3D Location
        {
            get
            {
                Vector3D n = ViewNormal;
                return new Point3D(Target.X + n.X * Distance, Target.Y + n.Y * Distance, Target.Z + n.Z * Distance);
            }
            set => Distance = Math.Sqrt((value.X - Target.X) * (value.X - Target.X) + (value.Y - Target.Y) * (value.Y - Target.Y) + (value.Z - Target.Z) * (value.Z - Target.Z));
        }

        /// <summary>The unit normal of the view plane, pointing from the target toward the camera.</summary>
        public Vector3D ViewNormal => Rotate(0, -1, 0);

        /// <summary>The camera's up direction.</summary>
        internal Vector3D Up => Rotate(0, 0, 1);

        /// <summary>The camera's right direction.</summary>
        internal Vector3D Right => Rotate(1, 0, 0);

        /// <summary>The near clipping plane: Near in front of the camera, facing the camera.</summary>
        public Plane NearPlane => PlaneAt(Near);

        /// <summary>The far clipping plane: Far in front of the camera, facing the camera.</summary>
        public Plane FarPlane => PlaneAt(Far);

        private Plane PlaneAt(double depth)
        {
            Point3D eye = Location;
            Vector3D n = ViewNormal;
            return new Plane(new Point3D(eye.X - n.X * depth, eye.Y - n.Y * depth, eye.Z - n.Z * depth), n);
        }

        /// <summary>The vector (x, y, z) of the camera's own frame, turned by Rotation into world axes.</summary>
        private Vector3D Rotate(double x, double y, double z)
        {
            Quaternion q = Rotation ?? new Quaternion(0, 0, 0, 1);
            double length = Math.Sqrt(q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W);
            double qx = q.X / length, qy = q.Y / length, qz = q.Z / length, qw = q.W / length;
            // v' = v + 2w (q x v) + 2 q x (q x v)
            double tx = 2 * (qy * z - qz * y), ty = 2 * (qz * x - qx * z), tz = 2 * (qx * y - qy * x);
            return new Vector3D(x + qw * tx + (qy * tz - qz * ty), y + qw * ty + (qz * tx - qx * tz), z + qw * tz + (qx * ty - qy * tx));
        }

        #endregion

        /// <summary>Turns the camera about its view direction until its up direction leans toward the given one.</summary>
        public void Tilt(Vector3D up)
        {
            Vector3D n = ViewNormal, u = Up, r = Right;
            // The wanted up, in the camera's right/up plane.
            double along = up.X * u.X + up.Y * u.Y + up.Z * u.Z;
            double across = up.X * r.X + up.Y * r.Y + up.Z * r.Z;
            if (along == 0 && across == 0)
                return;
            double angle = Math.Atan2(-across, along);
            Rotation = new Quaternion(n, angle) * Rotation;
        }

        /// <summary>The points in the camera plane's frame: X along the camera's right, Y along its up, Z zero.</summary>
        public Point3D[] ProjectToCameraPlane(Point3D[] points)
        {
            Vector3D u = Up, r = Right;
            var result = new Point3D[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                double dx = points[i].X - Target.X, dy = points[i].Y - Target.Y, dz = points[i].Z - Target.Z;
                result[i] = new Point3D(dx * r.X + dy * r.Y + dz * r.Z, dx * u.X + dy * u.Y + dz * u.Z, 0);
            }
            return result;
        }

        /// <summary>The projection matrix (column-major 4x4) for the given clipping distances; the eye position does not change it here.</summary>
        protected double[] GetProjectionMatrix(double nearDistance, double farDistance, CameraEyePosType cameraEyePos)
        {
            double depth = nearDistance - farDistance;
            if (ProjectionMode == projectionType.Perspective)
            {
                double f = 1 / Math.Tan(FieldOfView * Math.PI / 360);
                return new[] { f, 0, 0, 0, 0, f, 0, 0, 0, 0, (farDistance + nearDistance) / depth, -1, 0, 0, 2 * farDistance * nearDistance / depth, 0 };
            }
            double w = Frame.X / 2, h = Frame.Y / 2;
            return new[] { 1 / w, 0, 0, 0, 0, 1 / h, 0, 0, 0, 0, 2 / depth, 0, 0, 0, (farDistance + nearDistance) / depth, 1 };
        }
    }
}
