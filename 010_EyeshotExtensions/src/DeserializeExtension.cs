/*
 * Turns flat arrays into Eyeshot lists, reading each consecutive triple as one item: doubles
 * become points and ints become index triangles.
 */
using devDept.Geometry;
using System.Collections.Generic;

namespace EyeshotExtensions
{
    public static class DeserializeExtension
    {
        public static List<Point3D> Deserialize(this double[] vertices)
        {
            if (vertices == null)
                return null;

            // Integer division drops any trailing partial triple, so seven values give 2 points
            // built from indices 0 to 5.
            var lenght = vertices.Length / 3;
            var array = new List<Point3D>(lenght);

            for (int i = 0; i < lenght * 3; i+=3)
                array.Add(new Point3D(vertices[i], vertices[i+1], vertices[i+2]));

            return array;
        }

        public static List<IndexTriangle> Deserialize(this int[] faces)
        {
            if (faces == null)
                return null;

            // Faces are read in the same triple steps as vertices, and a null input returns null
            // rather than an empty list.
            var lenght = faces.Length / 3;
            var array = new List<IndexTriangle>(lenght);

            for (int i = 0; i < lenght * 3; i += 3)
                array.Add(new IndexTriangle(faces[i], faces[i+1], faces[i+2]));

            return array;
        }
    }
}
