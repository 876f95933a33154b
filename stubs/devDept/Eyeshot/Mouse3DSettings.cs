// Stand-in for devDept.Eyeshot.Mouse3DSettings (outside library not served by any registry): the settings of a 3D mouse (speeds and whether it is on), as plain state; no device is read.

namespace devDept.Eyeshot
{
    public class Mouse3DSettings
    {
        public Mouse3DSettings(double translationSpeed, double rotationSpeed, double zoomSpeed, bool enabled)
        {
            TranslationSpeed = translationSpeed;
            RotationSpeed = rotationSpeed;
            ZoomSpeed = zoomSpeed;
            Enabled = enabled;
        }

        public double TranslationSpeed { get; set; }

        public double RotationSpeed { get; set; }

        public double ZoomSpeed { get; set; }

        public bool Enabled { get; set; }
    }
}
