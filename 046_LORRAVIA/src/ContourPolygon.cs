/*
 * Holds one contour polygon's vertices, boundary flags, values, displacements, source element ID
 * and face normal.
 */
using devDept.Geometry;

namespace LORRAVIA {
    public struct ContourPolygon {
        public Point3D[] Vertices;
        public bool[] IsContourBoundary;
        public double[] Values;
        public int ElementID;
        public Vector3D[] Displacements;
        public Vector3D Normal; // Normal of polygon face
    }
}
