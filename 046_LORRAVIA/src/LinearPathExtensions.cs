/*
 * Geometry helpers that read a linear path's vertex array to give a segment's direction, a
 * segment's length or the path's total length.
 */
using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA {
    public static class LinearPathExtensions {
        /// <summary>
        /// Segment i runs from vertex i to vertex i+1; the result is null when i+1 is past the last
        /// vertex.
        /// </summary>
        public static Vector3D GetSegmentUnitVector(this LinearPath path, int segmentIndex) {
            Vector3D vectorValue = null;
            Point3D[] vertices = path.Vertices;
            if (segmentIndex + 1 < vertices.Count()) {
                vectorValue = Vector3D.Subtract(vertices[segmentIndex + 1], vertices[segmentIndex]);
                vectorValue.Normalize();
            }

            return vectorValue;
        }

        /// <summary>
        /// Sums the distances between consecutive vertices, so (0,0,0), (3,4,0), (3,4,12) gives 5 +
        /// 12 = 17. An empty or single-vertex path gives 0.
        /// </summary>
        public static double GetPathLength(this LinearPath path) {
            double length = 0.0;
            Point3D[] vertices = path.Vertices;
            if (vertices.Count() > 0) {
                int max = vertices.Count() - 1;
                for (int i = 0; i < max; i++) {
                    length += vertices[i].DistanceTo(vertices[i + 1]);
                }
            }
            return length;
        }
        /// <summary>
        /// Returns NaN for fewer than two vertices; otherwise segmentIndex must be below the vertex
        /// count minus one.
        /// </summary>
        public static double GetSegmentLength(this LinearPath path, int segmentIndex) {
            Point3D[] vertices = path.Vertices;
            if (vertices.Count() > 1) {
                return vertices[segmentIndex].DistanceTo(vertices[segmentIndex + 1]);
            }
            return double.NaN;
        }
    }
}
