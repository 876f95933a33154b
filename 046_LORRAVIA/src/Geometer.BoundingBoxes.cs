/*
 * Helpers on Eyeshot meshes and entities: a ray-to-mesh hit test, axis-aligned box extents and
 * padding, splitting a mesh into smaller meshes, contours of open meshes, oriented bounding boxes
 * (computing, enlarging, scaling, turning into solids), re-orienting an entity along a direction,
 * a single-skin conformity check, and unpacking point clouds. Most methods stand alone; the ray
 * test relies on findclosestTriangleUsingTolerance and GetNormal, and the node-based
 * CheckConformity feeds the list-based one. Invalid input usually gives false, null or an empty
 * result rather than an exception.
 */
#region IDE Generated Code
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using CM2Util;
using EntityOperators;
#endregion

namespace LORRAVIA
{
    public static partial class Geometer
    {
        /// <summary>
        /// Casts a ray from pt along v and reports the first mesh triangle it hits, its distance,
        /// its normal and the triangle vertex nearest the hit. The ray becomes a finite segment
        /// that reaches past the mesh's far box plane, so hits beyond that plane are never
        /// searched.
        /// </summary>
        public static bool DoesRayFromPointIntersectMesh(this Mesh m, Point3D pt, Vector3D v, out double dist,
            out Point3D closest_node, out int closest_node_idx, out Vector3D normal, bool checkAlternatePlanes = false)
        {
            dist = -1;
            closest_node = null;
            closest_node_idx = -1;
            normal = null;

            // Normalize works on the caller's vector in place, so v comes back as a unit vector; a
            // vector it can't normalize ends the test with false.
            if (!v.Normalize())
                return false;

            Point3D[] box = getBoxCorners(m);
            if (box == null)
                return false;

            List<Plane> candidate_planes = new List<Plane>();

            // Each box point gives a plane normal to the ray, so the planes differ only in how far
            // along v they lie.
            foreach (Point3D p in box)
                candidate_planes.Add(new Plane(p, v));

            if (!candidate_planes.Any())
                return false;

            double distance = -1;
            Plane closest_plane = null;
            List<Plane> candidate_planes_sub = new List<Plane>(candidate_planes.Count);
            foreach (Plane current_plane in candidate_planes)
            {
                // Projecting pt onto a plane normal to v gives the foot of the ray on that plane.
                Point2D proj = current_plane.Project(pt);
                Point3D spi = current_plane.PointAt(proj);

                Vector3D current_ray = new Vector3D(pt, spi);
                // skip if point is in the same plane or the other way
                if (!current_ray.Normalize() || Vector3D.Dot(current_ray, v) <= 0)
                    continue;

                // The farthest plane in front of pt is kept so the segment crosses the whole box.
                // Example: pt at the origin, v = (0,0,1), box planes at z = 2 and z = 5 give
                // squared distances 4 and 25, so z = 5 wins. Planes tied with the current best go
                // to candidate_planes_sub.
                var current_distance = Point3D.DistanceSquared(pt, spi);
                if (current_distance > distance)
                {
                    distance = current_distance;
                    closest_plane = current_plane;
                }
                else if (current_distance == distance)
                {
                    candidate_planes_sub.Add(current_plane);
                }
            }

            if (closest_plane == null)
                return false;

            // Reflecting pt across the farthest plane gives a point twice as far along the ray: z
            // = 5 in the example gives (0,0,10), a segment of length 10.
            Point3D interpolation_pt = closest_plane.Reflect(pt);

            IList<HitTriangle> hts = m.FindClosestTriangle(null,
                        new Segment3D(pt, interpolation_pt));

            // Only when the main segment misses does the search try the tied planes, each with
            // small end-point jitter, and keep the hit nearest pt.
            if (checkAlternatePlanes && !hts.Any())
            {
                double distance2 = Double.MaxValue;
                foreach (Plane current_plane in candidate_planes_sub)
                {
                    interpolation_pt = current_plane.Reflect(pt);
                    var tempHts = findclosestTriangleUsingTolerance(m, pt, interpolation_pt, 0.00001);
                    if (tempHts.Any())
                    {
                        var tri_pt = tempHts.First().IntersectionPoint;

                        var temp_distance = pt.DistanceTo(tri_pt);

                        if (temp_distance < distance2)
                        {
                            hts = tempHts;
                            distance2 = temp_distance;
                        }
                    }
                }
            }

            if (hts.Any())
            {
                // Only the first returned hit is used for the distance, normal and nearest vertex.
                Point3D tri_pt = hts.First().IntersectionPoint;
                dist = pt.DistanceTo(tri_pt);

                int tri_idx = hts.First().TriangleIndex;
                IndexTriangle it = m.Triangles[tri_idx];
                GetNormal(m.Vertices[it.V1], m.Vertices[it.V2], m.Vertices[it.V3], out normal);
                // The three triangle vertices are compared by squared distance to the hit; on a
                // tie the earlier vertex (V1, then V2) is kept.
                double distance_sq = Point3D.DistanceSquared(tri_pt, m.Vertices[it.V1]);
                closest_node = m.Vertices[it.V1];
                closest_node_idx = it.V1;
                double d = Point3D.DistanceSquared(tri_pt, m.Vertices[it.V2]);
                if (d < distance_sq)
                {
                    distance_sq = d;
                    closest_node = m.Vertices[it.V2];
                    closest_node_idx = it.V2;
                }
                d = Point3D.DistanceSquared(tri_pt, m.Vertices[it.V3]);
                if (d < distance_sq)
                {
                    distance_sq = d;
                    closest_node = m.Vertices[it.V3];
                    closest_node_idx = it.V3;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tests the segment as given, then with check_point moved by +tol and -tol on X, then on
        /// Y, then on Z, returning the first non-empty result. check_point is changed in place:
        /// after an early hit it stays at the shifted position, and after seven misses it is put
        /// back and the last empty result is returned.
        /// </summary>
        public static IList<HitTriangle> findclosestTriangleUsingTolerance(Mesh m, Point3D fixed_point, Point3D check_point, double tol)
        {
            var result = m.FindClosestTriangle(null, new Segment3D(fixed_point, check_point));

            if (result.Any())
                return result;

            check_point.X += tol;
            result = m.FindClosestTriangle(null, new Segment3D(fixed_point, check_point));

            if (result.Any())
                return result;

            check_point.X -= 2 * tol;
            result = m.FindClosestTriangle(null, new Segment3D(fixed_point, check_point));

            if (result.Any())
                return result;

            check_point.X += tol;
            check_point.Y += tol;
            result = m.FindClosestTriangle(null, new Segment3D(fixed_point, check_point));

            if (result.Any())
                return result;

            check_point.Y -= 2 * tol;
            result = m.FindClosestTriangle(null, new Segment3D(fixed_point, check_point));

            if (result.Any())
                return result;

            check_point.Y += tol;
            check_point.Z += tol;
            result = m.FindClosestTriangle(null, new Segment3D(fixed_point, check_point));

            if (result.Any())
                return result;

            check_point.Z -= 2 * tol;
            result = m.FindClosestTriangle(null, new Segment3D(fixed_point, check_point));

            if (result.Any())
                return result;

            check_point.Z += tol;

            return result;
        }

        /// <summary>
        /// A null or empty input gives the origin. Otherwise each axis starts at Double.MaxValue
        /// and takes the per-axis minimum, so the result can mix coordinates from different points.
        /// </summary>
        public static Point3D getBoxMin(IEnumerable<Point3D> vertices)
        {
            Point3D min = Point3D.Origin;

            if (vertices == null || !vertices.Any())
                return min;

            min.X = Double.MaxValue;
            min.Y = Double.MaxValue;
            min.Z = Double.MaxValue;

            foreach (Point3D p in vertices)
            {
                min.X = Math.Min(p.X, min.X);
                min.Y = Math.Min(p.Y, min.Y);
                min.Z = Math.Min(p.Z, min.Z);
            }

            return min;
        }

        /// <summary>
        /// Mirrors getBoxMin with per-axis maxima, starting from Double.MinValue.
        /// </summary>
        public static Point3D getBoxMax(IEnumerable<Point3D> vertices)
        {
            Point3D max = Point3D.Origin;

            if (vertices == null || !vertices.Any())
                return max;

            max.X = Double.MinValue;
            max.Y = Double.MinValue;
            max.Z = Double.MinValue;

            foreach (Point3D p in vertices)
            {
                max.X = Math.Max(p.X, max.X);
                max.Y = Math.Max(p.Y, max.Y);
                max.Z = Math.Max(p.Z, max.Z);
            }

            return max;
        }

        /// <summary>
        /// Any axis thinner than tol is widened by tol on both sides. Example: a flat set with Z
        /// extent 0 and tol 0.1 gets Z from -0.1 to +0.1 about its plane; axes at least tol wide
        /// are left unchanged.
        /// </summary>
        public static void ComputeBoundingBoxMinSize(IList<Point3D> pts, double tol, out Point3D bmin, out Point3D bmax)
        {
            Utility.ComputeBoundingBox(pts, out bmin, out bmax);
            if (bmax.X - bmin.X < tol)
            {
                bmin.X -= tol;
                bmax.X += tol;
            }

            if (bmax.Y - bmin.Y < tol)
            {
                bmin.Y -= tol;
                bmax.Y += tol;
            }

            if (bmax.Z - bmin.Z < tol)
            {
                bmin.Z -= tol;
                bmax.Z += tol;
            }
        }

        /// <summary>
        /// Null nodes give a zero box at the origin. Otherwise each node contributes its BoxMin and
        /// BoxMax, null nodes and missing corners pass through ?. and WhereInstanced, and the box
        /// is taken over what remains.
        /// </summary>
        public static void GetMinMaxBoundingBox(IEnumerable<GeometryNode> nodes, out Point3D min, out Point3D max)
        {
            if (nodes == null)
            {
                min = new Point3D(0, 0, 0);
                max = new Point3D(0, 0, 0);
                return;
            }

            Utility.BoundingBox(nodes
                .SelectMany(gn => new Point3D[] { gn?.BoxMin, gn?.BoxMax }).WhereInstanced().ToArray(), out min, out max);
        }

        /// <summary>
        /// Bounds are inclusive on every axis, so points on a face count as inside; any null
        /// argument gives false.
        /// </summary>
        public static bool IsInsideBoundingBox(Point3D pt, Point3D min, Point3D max)
        {
            if (pt == null || min == null || max == null)
                return false;

            return (pt.X >= min.X && pt.X <= max.X) && (pt.Y >= min.Y && pt.Y <= max.Y) && (pt.Z >= min.Z && pt.Z <= max.Z);
        }

        /// <summary>
        /// Cuts the triangle list, in order, into runs of max_mts triangles. Each run gets its own
        /// compact vertex list from FilterOutUnusedVertices. Example: 10 triangles with max_mts 4
        /// give meshes of 4, 4 and 2 triangles; a max_mts below 1 or a missing mesh gives null.
        /// </summary>
        public static List<Mesh> SplitMeshByMaxMTs(Mesh m, int max_mts)
        {
            List<IndexTriangle> lt = m?.Triangles?.ToList();
            List<Point3D> bv = m?.Vertices?.ToList();
            if (lt == null || bv == null || max_mts < 1)
                return null;

            List<Mesh> mshs = new List<Mesh>();
            for (int i = 0; i < lt.Count; i += max_mts)
            {
                int count = lt.Count - i;
                // The run length is the smaller of max_mts and the triangles left, so the last run
                // never reads past the list end.
                Filter.FilterOutUnusedVertices(lt.GetRange(i, ((count < max_mts) ? count : max_mts)), bv, out List<IndexTriangle> tris_out, out List<Point3D> pts_out, out int[] old_v_idx);
                if (tris_out != null && pts_out != null && old_v_idx != null)
                    mshs.Add(new Mesh(pts_out, tris_out));
            }

            return mshs;
        }

        /// <summary>
        /// Packs triangles in order until the running count of their vertex indices would pass
        /// max_vs. Shared vertices are counted once per triangle, so a mesh may hold fewer distinct
        /// vertices than the limit.
        /// </summary>
        public static List<Mesh> SplitMeshByMaxVs(Mesh m, int max_vs)
        {
            List<IndexTriangle> lt = m?.Triangles?.ToList();
            List<Point3D> bv = m?.Vertices?.ToList();
            if (lt == null || bv == null || max_vs < 3)
                return null;

            List<Mesh> mshs = new List<Mesh>();
            int i = 0;
            while (i < lt.Count)
            {
                List<IndexTriangle> current = new List<IndexTriangle>();
                int temp = 0;
                while (temp < max_vs && i < lt.Count)
                {
                    IndexTriangle it = lt[i];
                    IList<int> idx = MeshUtility.Vert.ToVerts(it);
                    if (idx != null)
                    {
                        temp += idx.Count;
                        // The triangle that would overflow is not added and i is not advanced, so
                        // it opens the next mesh. Example: max_vs 7 with three indices per
                        // triangle gives 3, then 6, then 9 > 7, so each mesh gets two triangles.
                        if (temp > max_vs)
                            break;

                        current.Add(it);

                        i++;
                    }
                }

                Filter.FilterOutUnusedVertices(current, bv, out List<IndexTriangle> tris_out, out List<Point3D> pts_out, out int[] old_v_idx);
                if (tris_out != null && pts_out != null && old_v_idx != null)
                    mshs.Add(new Mesh(pts_out, tris_out));
            }

            return mshs;
        }

        /// <summary>
        /// Closed or null meshes have no boundary and return an empty list; for an open mesh each
        /// contour of vertex indices from FindContours becomes one polyline through those vertices.
        /// </summary>
        public static List<ICurve> SurfaceContour(Mesh m)
        {
            List<ICurve> curves = new List<ICurve>();
            if (m == null || m.IsClosed)
                return curves;

            List<List<int>> contours = MeshUtility.Edge.FindContours(m);

            if (contours == null)
                return curves;

            foreach (List<int> contour in contours)
                if (contour != null)
                    curves.Add(new LinearPath(contour.Select(v => m.Vertices[v]).ToList()));

            return curves;
        }

        /// <summary>
        /// The entity's box is recomputed only when a corner is missing. A NullReferenceException
        /// during the update is reported as false instead of being thrown.
        /// </summary>
        public static bool UpdateBoundingBox(Entity ent, TraversalParams tp = null)
        {
            if (ent == null)
                return false;

            if (ent.BoxMin == null || ent.BoxMax == null)
                try
                {
                    ent.UpdateBoundingBox(tp);
                }
                catch (NullReferenceException)
                {
                    return false;
                }

            return ent.BoxMin != null && ent.BoxMax != null;
        }

        /// <summary>
        /// Applies the same minimum size to all three axes.
        /// </summary>
        public static OrientedBoundingBox getOrientedBoundingBox(Entity e, double minD)
        {
            return getOrientedBoundingBox(e, minD, minD, minD);
        }
        /// <summary>
        /// Computes the oriented box if the entity has none, then grows any axis shorter than its
        /// minimum while keeping the box centre fixed. The defaults of -1 never trigger growth
        /// because sizes are not negative. Any exception, including a null entity, gives null.
        /// </summary>
        public static OrientedBoundingBox getOrientedBoundingBox(Entity e, double minX = -1, double minY = -1, double minZ = -1)
        {
            try
            {
                if(e.OrientedBounding == null)
                    e.UpdateOrientedBoundingBox(new TraversalParams());

                OrientedBoundingBox obb = e.OrientedBounding as OrientedBoundingBox;

                Size3D size = obb?.Size as Size3D;
                if (size != null && (size.X < minX || size.Y < minY || size.Z < minZ))
                {
                    Point3D o = obb.GetOrigin().Clone() as Point3D;
                    Vector3D[] axes = obb.GetAxis() as Vector3D[];
                    var xax = axes[0];
                    var yax = axes[1];
                    var zax = axes[2];
                    double nx = Math.Max(size.X, minX);
                    double ny = Math.Max(size.Y, minY);
                    double nz = Math.Max(size.Z, minZ);
                    // The origin moves back by half the growth along each axis so the box grows
                    // equally on both sides. Example: size X 2 with minX 5 gives nx 5 and moves
                    // the origin 1.5 along xax.
                    var difx = (Math.Abs(nx - size.X) / 2) * xax; // amount to translate
                    var dify = (Math.Abs(ny - size.Y) / 2) * yax;
                    var difz = (Math.Abs(nz - size.Z) / 2) * zax;
                    o = o - (difx + dify + difz);
                    obb = new OrientedBoundingBox(o, xax, yax, nx, ny, nz);
                }

                return obb;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The box solid is built at the world origin with the box sizes, then moved into place
        /// with the box transformation.
        /// </summary>
        public static Solid OrientedBoundingBoxToSolid(OrientedBoundingBox obb)
        {
            Size3D s = obb.Size as Size3D;
            Solid ret = Solid.CreateBox(s.X, s.Y, s.Z);
            ret.TransformBy(obb.Transformation);
            return ret;
        }

        /// <summary>
        /// Grows each side by a fraction of its length about a fixed centre: the new size is s * (1
        /// + f). Example: s.X 4 and fx 0.5 give width 2 and a new size of 6, with the origin moved
        /// back by 1 along xax.
        /// </summary>
        public static OrientedBoundingBox scaleOrientedBoundingBox(OrientedBoundingBox obb, double fx, double fy, double fz)
        {
            if (!(obb.Size is Size3D) || !(obb.GetOrigin() is Point3D))
                return obb;

            Point3D o = obb.GetOrigin().Clone() as Point3D;
            Point3D s = obb.Size as Point3D;
            Vector3D[] axes = obb.GetAxis() as Vector3D[];
            Vector3D xax = axes[0];
            Vector3D yax = axes[1];
            Vector3D zax = axes[2];

            double width = s.X * fx;
            double length = s.Y * fy;
            double height = s.Z * fz;

            Vector3D difx = (width / 2) * xax; // amount to translate
            Vector3D dify = (length / 2) * yax;
            Vector3D difz = (height / 2) * zax;

            o = o - (difx + dify + difz);

            return new OrientedBoundingBox(o, xax, yax, width + s.X, length + s.Y, height + s.Z);
        }

        /// <summary>
        /// Returns a copy of the entity rotated about start_point so its local Y axis points along
        /// the given direction, then moved so start_point lands on translation. The direction
        /// vector is normalized in place on the caller's object.
        /// </summary>
        public static Entity OrientEntity(Entity e, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            Entity newEnt = e.Clone() as Entity;
            Vector3D ov = new Vector3D(0, 0, 1);
            orientation_.Vector.Normalize();
            ov = new Vector3D(orientation_.Vector.X, orientation_.Vector.Y, orientation_.Vector.Z);
            // Rotating by the angle between Y and the target about Y × target carries Y onto the
            // target. For -Y the angle is pi, and the Z fallback axis below turns Y half round
            // onto -Y.
            Double angle = Vector3D.AngleBetween(ov, new Vector3D(0, 1, 0));
            Vector3D axis = Vector3D.Cross(new Vector3D(0, 1, 0), ov);
            // For a direction along the Y axis the cross product is zero, so the vertical Z axis
            // is used instead.
            if (axis.Length < 1e-9)
            {
                axis = new Vector3D(0, 0, 1);
            }
            newEnt.Rotate(angle, axis, start_point);
            newEnt.Translate(translation.X - start_point.X, translation.Y - start_point.Y, translation.Z - start_point.Z);
            return newEnt;
        }
        
        /// <summary>
        /// Gathers the input mesh of each node through Sub.Mesh, skipping null nodes and missing
        /// links, and passes the lists Misc.Concat produces to the list-based overload.
        /// </summary>
        public static bool CheckConformity(IEnumerable<IGraphGeometryNode> igns, out Stats stats)
        {
            stats = null;
            if (igns == null)
                return false;

            Misc.Concat(igns.Select(ign =>
            {
                if (ign == null)
                    return null;

                return ign.Sub?.Mesh?.Input;
            }), out var mts, out var pts);

            return CheckConformity(mts, pts, out stats);
        }

        /// <summary>
        /// Returns true only when the cleaned mesh's skin triangles form exactly one group. stats
        /// holds the input counts as soon as both lists are non-null, so a false result can still
        /// carry them; DisjointGroups is set only once FindDisjoint succeeds.
        /// </summary>
        public static bool CheckConformity(IList<IndexTriangle> mts, IList<Point3D> pts, out Stats stats)
        {
            stats = null;
            if (mts == null || pts == null)
                return false;

            stats = new Stats()
            {
                TriangleCount = mts.Count,
                VertexCount = pts.Count
            };

            // The skin and group steps work on CleanMesh's output, not on the raw input lists.
            if (!MeshUtility.CleanMesh(pts, mts, out var pts_out, out var tris_out))
            {
                return false;
            }

            if (!MeshUtility.Tri.FindSkin(tris_out, out var skin_tris_idx) || pts_out == null || pts_out.Count == 0)
                return false;

            if (!MeshUtility.Tri.FindDisjoint(skin_tris_idx, out var skion_dsgroups))
                return false;

            stats.DisjointGroups = skion_dsgroups.Count;

            if (skion_dsgroups.Count != 1)
                return false;

            return true;
        }

        /// <summary>
        /// PointArray holds flat x, y, z triples, so its length must be a multiple of three; for
        /// example, 6 values give 2 points.
        /// </summary>
        public static Point3D[] GetVerts(FastPointCloud fpc)
        {
            if (fpc?.PointArray == null || fpc.PointArray.Length % 3 != 0)
                return null;

            int i = 0;
            Point3D[] points = new Point3D[fpc.PointArray.Length / 3];
            for (int x = 0; x < fpc.PointArray.Length / 3; x++)
                points[x] = new Point3D(fpc.PointArray[i++], fpc.PointArray[i++], fpc.PointArray[i++]);

            return points;
        }
    }
}
