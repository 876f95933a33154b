// Stand-in for devDept.Eyeshot.LightSettings (outside library not served by any registry): a scene light's settings as plain state.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Eyeshot
{

    public class LightSettings
    {
        public Point3D Position { get; set; } = new Point3D(0, 0, 0);

    public bool Active { get; set; }

        public bool Stationary { get; set; }

        public Color Color { get; set; } = Color.White;

        public Color Specular { get; set; } = Color.White;

        public devDept.Graphics.lightType Type { get; set; } = devDept.Graphics.lightType.Directional;

        public Vector3D Direction { get; set; } = new Vector3D(0, 0, -1);
    }
}
