/*
 * Holds an imprinter mesh, its unit imprinting direction and its query points. The factory reads
 * the direction from the wizard parameters and normalises it. It then snaps each vertex of the
 * blank entity to the nearest corner of the imprinter triangle closest to that vertex, so every
 * query point is an imprinter mesh vertex.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using IGLUtil;
using EntityOperators;

namespace LORRAVIA.Imprinting
{
    public class ImprinterParams
    {
        public Vector3D ImprintingDirection { get; }
        public IList<Point3D> QueryPoints { get; }
        public Mesh Mesh { get; }

        public ImprinterParams(Mesh mesh, Vector3D imprintDir, IList<Point3D> queryPts)
        {
            Mesh = mesh;
            ImprintingDirection = imprintDir;
            QueryPoints = queryPts;
        }

        public static ImprinterParams CreateImrpinterParameters(GeometryNode imprinterNode, BCApplicationWizardParameters bcParams)
        {
            Vector3D imprintingDir = new Vector3D(bcParams.conter_serach_direction.X,
                    bcParams.conter_serach_direction.Y, bcParams.conter_serach_direction.Z);

            // The direction is normalised because ConnectivityMap compares it, by dot product near
            // 1, with unit edge directions.
            imprintingDir.Normalize();

            // The clean entity is cast with as. If no closest triangles can be found, the method
            // throws InvalidOperationException instead of returning a value.
            if (!ImprinterParams.TryGetQueryPointFromImprinterMesh(imprinterNode.CleanEntity as Mesh, bcParams.getBlankEntity().Vertices, out IList<Point3D> pts))
            {
                throw new InvalidOperationException("Cannot find the query points in the imprinter.");
            }

            return new ImprinterParams(
                imprinterNode.CleanEntity as Mesh,
                imprintingDir, pts
                );
        }

        private static bool TryGetQueryPointFromImprinterMesh(Mesh imprinterMesh, IList<Point3D> queryPoints, out IList<Point3D> queryPointsFromImprinterMesh)
        {
            queryPointsFromImprinterMesh = null;
            // closestTriangles is read index-aligned with queryPoints, so element i belongs to
            // point i.
            if (!ClosestPointsUtility.FindClosestTriangles(imprinterMesh, queryPoints, out IList<int> closestTriangles))
            {
                return false;
            }

            queryPointsFromImprinterMesh = new List<Point3D>();
            for (int i = 0; i < queryPoints.Count; i++)
            {
                var closestTriangleIdx = closestTriangles[i];
                // The result is the triangle corner nearest the point, not the nearest point on
                // the triangle's surface.
                var closestPointIdx = GetClosestPointFromTriangle(queryPoints[i], imprinterMesh, imprinterMesh.Triangles[closestTriangleIdx]);

                queryPointsFromImprinterMesh.Add(imprinterMesh.Vertices[closestPointIdx]);
            }
            return true;
        }

        private static int GetClosestPointFromTriangle(Point3D queryVertex, Mesh referenceMesh, IndexTriangle triangle)
        {
            // The start value guarantees that the first corner replaces it. The strict comparison
            // keeps the earlier corner on ties; for example, distances 2, 1, 1 select V2.
            double closestDistance = double.MaxValue;
            int closestTriangleVertexIdx = triangle.V1;
            IEnumerable<(Point3D, int)> TriangleVertices()
            {
                yield return (referenceMesh.Vertices[triangle.V1], triangle.V1);
                yield return (referenceMesh.Vertices[triangle.V2], triangle.V2);
                yield return (referenceMesh.Vertices[triangle.V3], triangle.V3);
            }

            foreach ((Point3D, int) triangleVertex in TriangleVertices())
            {
                var dist = CustomVector.AbsDist(queryVertex, triangleVertex.Item1);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestTriangleVertexIdx = triangleVertex.Item2;
                }
            }
            return closestTriangleVertexIdx;
        }
    }
}
