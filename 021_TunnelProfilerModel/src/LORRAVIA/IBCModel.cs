/*
 * Declares a cloneable, XML-convertible contract exposing a file label, display color, region
 * reference, a point-inclusion test with geometric arguments, and a region reset.
 */
using devDept.Geometry;
using System;
using System.Windows.Media;

namespace LORRAVIA
{
    public interface IBCModel : ICloneable, IXMLConvertible
    {
        string FileLabel { get;}
        Color Color { get; }
        bool is_included(Vector3D normal, Point3D from, Point3D to, Vector3D tangent, double t, int id);
        int region_ref { get; }
        void ResetRegion(int reg);
    }
}
