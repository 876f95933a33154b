// Stand-in for devDept.Eyeshot.ClippingPlane (outside library not served by any registry): a section plane of the viewport control as plain state; nothing is clipped on screen.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Eyeshot
{

    public class ClippingPlane
    {
        public Plane Plane { get; set; }

        public bool Capping { get; set; }

        public bool ShowPlane { get; set; }

        public bool Active { get; private set; }

        /// <summary>Starts editing the plane with the given colour; the plane becomes active.</summary>
        public void Edit(Color color)
        {
            Active = true;
        }

        /// <summary>Stops editing the plane; it is no longer active.</summary>
        public void Cancel()
        {
            Active = false;
        }
    }
}
