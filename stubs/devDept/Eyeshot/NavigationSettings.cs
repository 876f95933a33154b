// Stand-in for devDept.Eyeshot.NavigationSettings (outside library not served by any registry): the walk/fly navigation settings as plain state.
using devDept.Geometry;

namespace devDept.Eyeshot
{

    public class NavigationSettings
    {
        public NavigationSettings()
        {
            MouseButton = new MouseButton(mouseButtonsZPR.Left, modifierKeys.None);
        }

        public NavigationSettings(Camera.navigationType mode, MouseButton mouseButton, Point3D min, Point3D max, double speed, double rotationSpeed, double imageMaxSize)
        {
            Mode = mode;
            MouseButton = mouseButton;
            Min = min;
            Max = max;
            Speed = speed;
            RotationSpeed = rotationSpeed;
            ImageMaxSize = imageMaxSize;
        }

        public Camera.navigationType Mode { get; set; }

        public MouseButton MouseButton { get; set; }

        public Point3D Min { get; set; }

        public Point3D Max { get; set; }

        public double Speed { get; set; }

        public double RotationSpeed { get; set; }

        public double ImageMaxSize { get; set; }
    }
}
