/*
 * Writes vectors and points as three doubles in X, Y, Z order, and index triangles as three ints
 * in V1, V2, V3 order. Each reader consumes the same fields in the same order as its writer, so
 * every value takes a fixed number of stream entries.
 */
using devDept.Geometry;
using LORRAVIA;

namespace KinematicEngine.FileIO
{
    public static class FileIOUtility
    {
        public static Vector3D ReadVector3D(SerialHierarchicalObjectElement sho)
        {
            double x = sho.ReadDouble();
            double y = sho.ReadDouble();
            double z = sho.ReadDouble();
            return new Vector3D(x, y, z);
        }

        public static void WriteVector3D(Vector3D pt, SerialHierarchicalObjectElement sho)
        {
            sho.Write(pt.X);
            sho.Write(pt.Y);
            sho.Write(pt.Z);
        }

        public static Point3D ReadPoint3D(SerialHierarchicalObjectElement sho)
        {
            double x = sho.ReadDouble();
            double y = sho.ReadDouble();
            double z = sho.ReadDouble();
            return new Point3D(x, y, z);
        }

        public static void WritePoint3D(Point3D pt, SerialHierarchicalObjectElement sho)
        {
            sho.Write(pt.X);
            sho.Write(pt.Y);
            sho.Write(pt.Z);
        }

        public static IndexTriangle ReadIndexTriangle(SerialHierarchicalObjectElement sho)
        {
            int idx1 = sho.ReadInt32();
            int idx2 = sho.ReadInt32();
            int idx3 = sho.ReadInt32();
            return new IndexTriangle(idx1, idx2, idx3);
        }

        /// <summary>
        /// The three vertex indices are written in V1, V2, V3 order, and ReadIndexTriangle passes
        /// them to the constructor in that order.
        /// </summary>
        public static void WriteIndexTriangle(IndexTriangle mt, SerialHierarchicalObjectElement sho)
        {
            sho.Write(mt.V1);
            sho.Write(mt.V2);
            sho.Write(mt.V3);
        }

    }
}
