// Stand-in for devDept.Eyeshot.RotateSettings (outside library not served by any registry): the rotate action's settings as plain state.
using devDept.Geometry;

namespace devDept.Eyeshot
{

    public class RotateSettings
    {
        public RotateSettings()
        {
            MouseButton = new MouseButton(mouseButtonsZPR.Middle, modifierKeys.None);
            KeysStep = 10;
            Enabled = true;
            Speed = 1;
        }

        public RotateSettings(MouseButton mouseButton, double keysStep, bool enabled, double speed, rotationType rotationMode, rotationCenterType rotationCenter, Point3D center)
        {
            MouseButton = mouseButton;
            KeysStep = keysStep;
            Enabled = enabled;
            Speed = speed;
            RotationMode = rotationMode;
            RotationCenter = rotationCenter;
            Center = center;
        }

        public MouseButton MouseButton { get; set; }

        public double KeysStep { get; set; }

        public bool Enabled { get; set; }

        public double Speed { get; set; }

        public rotationType RotationMode { get; set; }

        public rotationCenterType RotationCenter { get; set; }

        public Point3D Center { get; set; }

        public bool ShowCenter { get; set; }
    }
}
