// Stand-in for devDept.Eyeshot.Viewport (outside library not served by any registry): one viewport of a
// viewport control, holding its camera, background, toolbars, grids and icons as plain state; nothing is drawn.
using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot.Labels;
using devDept.Geometry;

namespace devDept.Eyeshot
{
    public class Viewport
    {
        /// <summary>The views saved in a viewport, kept as plain state.</summary>
        public class SavedViewsManager
        {
            public SavedViewsManager(int capacity)
            {
                Capacity = capacity;
            }

            public int Capacity { get; }
        }

        public Viewport()
        {
            Camera = new Camera();
            Background = new BackgroundSettings();
            ToolBars = new[] { ToolBar.GetDefaultToolBar() };
            Grids = new[] { new Grid() };
            OriginSymbols = new[] { OriginSymbol.GetDefaultOriginSymbol() };
            ViewCubeIcon = new ViewCubeIcon();
            CoordinateSystemIcon = new CoordinateSystemIcon();
            Labels = new LabelList();
            Rotate = new RotateSettings();
            Zoom = new ZoomSettings();
            Pan = new PanSettings();
            Navigation = new NavigationSettings();
        }

        public Point Location { get; set; }

        public Size Size { get; set; }

        public Camera Camera { get; set; }

        public BackgroundSettings Background { get; set; }

        public ToolBar[] ToolBars { get; set; }

        public ToolBar ToolBar => ToolBars != null && ToolBars.Length > 0 ? ToolBars[0] : null;

        public Grid[] Grids { get; set; }

        public Grid Grid => Grids != null && Grids.Length > 0 ? Grids[0] : null;

        public OriginSymbol[] OriginSymbols { get; set; }

        public OriginSymbol OriginSymbol => OriginSymbols != null && OriginSymbols.Length > 0 ? OriginSymbols[0] : null;

        public ViewCubeIcon ViewCubeIcon { get; set; }

        public CoordinateSystemIcon CoordinateSystemIcon { get; set; }

        public LabelList Labels { get; }

        public RotateSettings Rotate { get; set; }

        public ZoomSettings Zoom { get; set; }

        public PanSettings Pan { get; set; }

        public NavigationSettings Navigation { get; set; }

        public SavedViewsManager SavedViews { get; set; }

        public displayType DisplayMode { get; set; } = displayType.Rendered;

        /// <summary>The view the home button returns to.</summary>
        public viewType InitialView { get; set; } = viewType.Trimetric;

        /// <summary>The point the camera rotates about.</summary>
        public Point3D CenterOfRotation { get; set; }

        public bool ShowVertexIndices { get; set; }

        /// <summary>The viewport's rectangle on its control, as { x, y, width, height }.</summary>
        public int[] GetViewFrame()
        {
            return new int[] { Location.X, Location.Y, Size.Width, Size.Height };
        }

        /// <summary>Asks for a repaint; nothing is painted here.</summary>
        public void Invalidate()
        {
        }

        /// <summary>The viewport's picture at the given scale; nothing is drawn, so the picture is blank.</summary>
        public Bitmap RenderToBitmap(double scale)
        {
            return new Bitmap(System.Math.Max(1, (int)(Size.Width * scale)), System.Math.Max(1, (int)(Size.Height * scale)));
        }

        /// <summary>Fits the view to the scene; there is no screen, so the camera stays as it is.</summary>
        public void ZoomFit()
        {
        }

        public void ZoomFit(int margin)
        {
        }

        /// <summary>Fits the view to the given entities; there is no screen, so the camera stays as it is.</summary>
        public void ZoomFit(IList<Entities.Entity> entities)
        {
        }

        /// <summary>Turns the camera to a view along an axis (top, bottom, front, rear or back, left, right); the other views leave it as it is.</summary>
        public void SetView(viewType view)
        {
            switch (view)
            {
                case viewType.Top: SetView(-Vector3D.AxisZ, false, 0, false); break;
                case viewType.Bottom: SetView(Vector3D.AxisZ, false, 0, false); break;
                case viewType.Front: SetView(Vector3D.AxisY, false, 0, false); break;
                case viewType.Rear:
                case viewType.Back: SetView(-Vector3D.AxisY, false, 0, false); break;
                case viewType.Left: SetView(Vector3D.AxisX, false, 0, false); break;
                case viewType.Right: SetView(-Vector3D.AxisX, false, 0, false); break;
            }
        }

        /// <summary>Turns the camera as SetView(view) does; nothing is drawn, so there is nothing to fit or animate.</summary>
        public void SetView(viewType view, bool zoomFit, bool animate)
        {
            SetView(view);
        }

        /// <summary>Turns the camera to look along forward with the given up direction (both unit vectors), keeping its target and distance.</summary>
        public void SetView(Vector3D forward, Vector3D up, bool zoomFit, int margin, bool selectedOnly)
        {
            Vector3D right = Vector3D.Cross(forward, up);
            Camera.Rotation = FrameToQuaternion(right, forward, up);
        }

        /// <summary>Turns the camera to look along forward (a unit vector), with +Z up unless the view runs along Z, where +Y is taken.</summary>
        public void SetView(Vector3D forward, bool zoomFit, int margin, bool selectedOnly)
        {
            Vector3D up = System.Math.Abs(forward.Z) > 0.999999 ? Vector3D.AxisY : Vector3D.AxisZ;
            Vector3D right = Vector3D.Cross(forward, up);
            right.Normalize();
            SetView(forward, Vector3D.Cross(right, forward), zoomFit, margin, selectedOnly);
        }

        /// <summary>Places the camera at location, looking at target.</summary>
        public void OrientCamera(Point3D location, Point3D target)
        {
            var forward = new Vector3D(target.X - location.X, target.Y - location.Y, target.Z - location.Z);
            double distance = forward.Length;
            if (distance == 0)
                return;
            forward = new Vector3D(forward.X / distance, forward.Y / distance, forward.Z / distance);
            // Keeps +Z up unless the view runs along Z, where +Y is taken.
            Vector3D up = System.Math.Abs(forward.Z) > 0.999999 ? Vector3D.AxisY : Vector3D.AxisZ;
            Vector3D right = Vector3D.Cross(forward, up);
            right.Normalize();
            up = Vector3D.Cross(right, forward);
            Camera.Target = target;
            Camera.Distance = distance;
            Camera.Rotation = FrameToQuaternion(right, forward, up);
        }

        /// <summary>The rotation taking the camera's own axes (right X, forward Y, up Z) to the given orthonormal frame.</summary>
        private static Quaternion FrameToQuaternion(Vector3D right, Vector3D forward, Vector3D up)
        {
            double m00 = right.X, m01 = forward.X, m02 = up.X;
            double m10 = right.Y, m11 = forward.Y, m12 = up.Y;
            double m20 = right.Z, m21 = forward.Z, m22 = up.Z;
            double trace = m00 + m11 + m22;
            if (trace > 0)
            {
                double s = System.Math.Sqrt(trace + 1) * 2;
                return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, s / 4);
            }
            if (m00 > m11 && m00 > m22)
            {
                double s = System.Math.Sqrt(1 + m00 - m11 - m22) * 2;
                return new Quaternion(s / 4, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            if (m11 > m22)
            {
                double s = System.Math.Sqrt(1 + m11 - m00 - m22) * 2;
                return new Quaternion((m01 + m10) / s, s / 4, (m12 + m21) / s, (m02 - m20) / s);
            }
            double t = System.Math.Sqrt(1 + m22 - m00 - m11) * 2;
            return new Quaternion((m02 + m20) / t, (m12 + m21) / t, t / 4, (m10 - m01) / t);
        }

        /// <summary>The planes bounding the view volume; the viewport is never drawn, so it has no view volume and no plane bounds it.</summary>
        public PlaneEquation[] GetCameraFrustum()
        {
            return new PlaneEquation[0];
        }

        /// <summary>Projects a world point to window coordinates; the viewport has no screen projection, so it lands on the window origin.</summary>
        public bool Project(int height, double x, double y, double z, out double windowX, out double windowY, out double windowZ)
        {
            windowX = 0;
            windowY = 0;
            windowZ = 0;
            return false;
        }

        /// <summary>Maps window points back into the world; with no screen projection every point maps back to the camera target.</summary>
        public Point3D[] UnProject(IList<Point3D> windowPoints, int height)
        {
            var result = new Point3D[windowPoints.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = new Point3D(Camera.Target.X, Camera.Target.Y, Camera.Target.Z);
            return result;
        }

        /// <summary>Maps a world point to the screen; the viewport has no screen projection, so every point maps to the screen origin.</summary>
        public Point3D WorldToScreen(Point3D point)
        {
            return new Point3D(0, 0, 0);
        }

        /// <summary>Maps world points to the screen, one for each; as for a single point, each maps to the screen origin.</summary>
        public Point3D[] WorldToScreen(IList<Point3D> points)
        {
            var result = new Point3D[points.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = WorldToScreen(points[i]);
            return result;
        }

        /// <summary>Intersects the screen ray with a plane; there is no screen, so no point is found.</summary>
        public bool ScreenToPlane(Point mousePosition, Plane plane, out Point3D point)
        {
            point = null;
            return false;
        }
    }
}
