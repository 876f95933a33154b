using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using Dallatix.RTree;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using Point3D = devDept.Geometry.Point3D;
using IndexTriangle = devDept.Geometry.IndexTriangle;
using Vector3D = devDept.Geometry.Vector3D;

namespace LORRAVIA
{
    /// <summary>
    /// Provides a way to find the associated external volume (of a scan mesh) for a given list of points (presumably face centroids).
    /// </summary>
    public class AssociatedExternalFinder
    {
        private readonly GeometryNode _external;
        private readonly Mesh _externalMesh;
        private readonly RTreeQueryableMesh _queryMesh;
        private readonly IGLUtil.FastWindingNumber _fastWindingNumber;
        /// <summary>
        /// Half-width of the search box around a query point, in model units on each axis.
        /// </summary>
        private const double RECTANGLE_RANGE = 1.0E-08;

        public AssociatedExternalFinder(GeometryNode external, Mesh externalMesh, RTreeQueryableMesh queryMesh, IGLUtil.FastWindingNumber fastWindingNumber)
        {
            _external = external ?? throw new ArgumentNullException(nameof(external));
            _externalMesh = externalMesh ?? throw new ArgumentNullException(nameof(externalMesh));
            _queryMesh = queryMesh ?? throw new ArgumentNullException(nameof(queryMesh));
            _fastWindingNumber = fastWindingNumber ?? throw new ArgumentNullException(nameof(fastWindingNumber));
        }

        public static AssociatedExternalFinder Create(GeometryNode external)
        {
            if (external == null) throw new ArgumentNullException(nameof(external));

            Mesh mesh;
            // A Solid is converted to a mesh so both entity kinds can feed the R-tree and the
            // winding number.
            if (external.CleanEntity is Mesh meshEntity)
            {
                mesh = meshEntity;
            }
            else if (external.CleanEntity is devDept.Eyeshot.Entities.Solid solidEntity)
            {
                mesh = solidEntity.ConvertToMesh(true);
            }
            else
            {
                throw new ArgumentException("External's entity type is not Mesh or Solid.", nameof(external));
            }

            var rTreeQueryMesh = new RTreeQueryableMesh(mesh);
            var fwn = new IGLUtil.FastWindingNumber();
            // Set up with open topology, so the external's surface need not be closed.
            if (!fwn.Initialize(mesh.Triangles, mesh.Vertices, IGLUtil.WindingNumberBase.Topology.Open))
            {
                throw new Exception("Cannot initialize Fast Winding Number for external volume.");
            }

            return new AssociatedExternalFinder(external, mesh, rTreeQueryMesh, fwn);
        }


        /// <summary>
        /// Provides a way to find the associate externals for a collection of points, provides a call back to the result.
        /// </summary>
        /// <param name="queryPts"></param>
        /// <param name="unknownVolumeId"></param>
        /// <param name="apply"></param>
        public void FindAssociations(IReadOnlyList<Point3D> queryPts, string unknownVolumeId, Action<int /*queryPtIdx*/, string /*assocId*/, int /*faceId*/> apply)
        {
            if (queryPts == null) throw new ArgumentNullException(nameof(queryPts));
            if (unknownVolumeId == null) throw new ArgumentNullException(nameof(unknownVolumeId));
            if (apply == null) throw new ArgumentNullException(nameof(apply));

            // The winding number takes an array; a list is copied once here.
            var queryPtsArray = queryPts as Point3D[] ?? queryPts.ToArray();
            if (!_fastWindingNumber.Run(queryPtsArray) ||
                !_fastWindingNumber.Sidedness(out var inOutUnknown))
            {
                throw new Exception("Cannot determine sideness of query points using Fast Winding Number.");
            }

            // Sidedness results are indexed in the same order as the query points.
            for (int i = 0; i < queryPts.Count; i++)
            {
                // Points outside report face -1; unknown points get the caller's fallback id with
                // face -1.
                if (inOutUnknown[i] == IGLUtil.WindingNumberBase.Side.Outside)
                {
                    apply(i, _external.UID, -1);
                }
                else if (inOutUnknown[i] == IGLUtil.WindingNumberBase.Side.Unknown)
                {
                    apply(i, unknownVolumeId, -1);
                }
                else
                {
                    // Inside points trigger the callback only when they lie on a surface triangle;
                    // otherwise no callback is made for that index.
                    if (QueryPointOnQueryMeshSurface(queryPts[i], out var fId))
                    {
                        apply(i, _external.UID, fId);
                    }
                }
            }
        }

        /// <summary>
        /// How we determine if the query point is on anything after the Fast Winding Number query.
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="faceID"></param>
        /// <returns></returns>
        private bool QueryPointOnQueryMeshSurface(Point3D pt, out int faceID)
        {
            faceID = -1;
            var found = false;

            var searchRect = GetRectangleAroundTarget(pt);

            // The R-tree box only narrows candidates; each is then checked exactly against its
            // triangle.
            var results = _queryMesh.GetRTreeHitsBox(searchRect).Where(i => PointOnTriangle(pt, i));
            if (results.Any())
            {
                // When several triangles match, for example on a shared edge, the first face
                // listed is used.
                faceID = _external.Sub.FacesOfTriangles(results).First();
                found = true;
            }

            return found;
        }

        /// <summary>
        /// Builds a small search box around the target point for the query mesh.
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        private static Dallatix.RTree.Rectangle GetRectangleAroundTarget(Point3D pt)
        {
            return new Dallatix.RTree.Rectangle(pt.X - RECTANGLE_RANGE, pt.Y - RECTANGLE_RANGE, pt.X + RECTANGLE_RANGE,
                pt.Y + RECTANGLE_RANGE, pt.Z - RECTANGLE_RANGE, pt.Z + RECTANGLE_RANGE);
        }

        /// <summary>
        /// Given a 3D point and a triangle, is the 3D point on that triangle? 
        /// </summary>
        /// <param name="pt">The query point.</param>
        /// <param name="triangleIdx">The triangle.</param>
        /// <returns></returns>
        private bool PointOnTriangle(Point3D pt, int triangleIdx)
        {
            // Guards against indices the R-tree returns that are not in the triangle list.
            if (!EntityOperators.IndexExtension.IsValidIndex(this._queryMesh.Mesh.Triangles, triangleIdx))
            {
                return false;
            }

            IndexTriangle it = this._queryMesh.Mesh.Triangles[triangleIdx];
            return PointOnTriangle(pt, this._queryMesh.Mesh.Vertices[it.V1], this._queryMesh.Mesh.Vertices[it.V2],
                this._queryMesh.Mesh.Vertices[it.V3]);
        }


        /// <summary>
        /// Given a 3D point and a 3 3D points returns if the point is on the triangle defined by the 3 points.
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        /// <param name="pt3"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        private static bool PointOnTriangle(Point3D pt, Point3D pt1, Point3D pt2, Point3D pt3, double epsilon = 1.0E-06)
        {

            // Edges from pt1: v0 and v1 span the triangle, v2 points to the query point.
            Vector3D v0 = new Vector3D(pt1, pt2);
            Vector3D v1 = new Vector3D(pt1, pt3);
            Vector3D v2 = new Vector3D(pt1, pt);

            // The scalar triple product is zero when pt lies in the triangle's plane; it also
            // scales with edge lengths, so the tolerance is not a pure distance.
            if (Math.Abs(Vector3D.Dot(Vector3D.Cross(v0, v1), v2)) > epsilon)
            {
                return false;
            }

            Vector3D v0_2D = v0;
            Vector3D v1_2D = v1;
            Vector3D v2_2D = v2;

            double dot00 = Vector3D.Dot(v0_2D, v0_2D);
            double dot01 = Vector3D.Dot(v0_2D, v1_2D);
            double dot11 = Vector3D.Dot(v1_2D, v1_2D);
            double dot02 = Vector3D.Dot(v2_2D, v0_2D);
            double dot12 = Vector3D.Dot(v2_2D, v1_2D);

            // Despite its name this is the denominator itself; near zero means a degenerate
            // triangle, which counts as no hit.
            double invDenom = dot00 * dot11 - dot01 * dot01;

            if (Math.Abs(invDenom) < epsilon)
            {
                return false;
            }

            double u = (dot11 * dot02 - dot01 * dot12) / invDenom;
            double v = (dot00 * dot12 - dot01 * dot02) / invDenom;
            // Barycentric test with tolerance: for the triangle's centroid u = v = 1/3 and 1 - u -
            // v = 1/3, all non-negative, so it is inside.
            return 1.0 - u - v >= -epsilon && u >= -epsilon && v >= -epsilon;

        }
    }
}
