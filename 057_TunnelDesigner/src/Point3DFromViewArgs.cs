/*
 * Returns a point picked in the view, plus whether one was picked.
 */
using System;

namespace TunnelDesigner
{
    public class Point3DFromViewArgs : EventArgs
    {
        public devDept.Geometry.Point3D ViewPt { get; set; }
        public bool IsSelected { get; set; }
    }
}
