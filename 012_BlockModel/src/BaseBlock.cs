/*
 * Models one box-shaped block whose centroid is the inherited Location and whose edge lengths are
 * Size, and turns it into geometry for a mesh builder. Callers pass three axis vectors i, j, k,
 * which ScaledLocalAxes stretches by Size (optionally halved) to reach the six face centres or the
 * eight corners. GetTriangles returns index triangles that stitch those corners into faces, using
 * the corner numbering of the static GetCorners. Serialize writes the Location from Origin and
 * then Size, and Deserialize must read them back in that same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using devDept.Geometry;

namespace BlockModel
{
    public class BaseBlock : Origin
    {
        /// <summary>
        /// Face centre points of the block, one per side (+i, +j, +k, -i, -j, -k)
        /// </summary>
        public IEnumerable<(Point3D point, Facing.Option side)> GetFacePoints(Point3D i, Point3D j, Point3D k)
        {
            // Half-size axes reach from the centroid to each face centre; e.g. Size.X 10 along a
            // unit i puts the +i face centre 5 units from the centroid.
            ScaledLocalAxes(i, j, k, out var di, out var dj, out var dk, scalar:0.5);

            var P = new Point3D(Location.X, Location.Y, Location.Z);

            // The six results come in the same order as the values of Facing.Option.
            yield return (P + di, Facing.Option.PlusI);
            yield return (P + dj, Facing.Option.PlusJ);
            yield return (P + dk, Facing.Option.PlusK);
            yield return (P - di, Facing.Option.MinusI);
            yield return (P - dj, Facing.Option.MinusJ);
            yield return (P - dk, Facing.Option.MinusK);
        }

        public IEnumerable<Point3D> GetCorners(Point3D i, Point3D j, Point3D k)
        {
            // Full-size axes are needed here because the static GetCorners steps a whole block
            // edge away from corner 0.
            ScaledLocalAxes(i, j, k, out var a, out var b, out var d);

            return GetCorners(new Point3D(Location.X, Location.Y, Location.Z), a, b, d);
        }

        /// <summary>
        /// Here are the corner index numbers, relative to corner 0:
        /// 0, 1(+dk), 2(+dj+dk), 3(+dj)
        /// 4(+di), 5(+dk+di), 6(+dk+dj+di), 7(+dj+di)
        /// </summary>
        public static IEnumerable<Point3D> GetCorners(Point3D centroid, Point3D di, Point3D dj, Point3D dk)
        {
            // Because this is an iterator, the exception is raised when enumeration begins, not at
            // the call; a null axis passed through ScaledLocalAxes ends up here.
            if (centroid == null || di == null || dj == null || dk == null)
            {
                throw new ArgumentNullException("args cannot be null");
            }

            // points for the builder
            var P0 = centroid - ((di + dj + dk) / 2.0);
            // Corner 0 is the centroid minus half of every edge; e.g. centroid (0,0,0) with edges
            // (2,0,0), (0,4,0), (0,0,6) gives (-1,-2,-3).
            yield return P0;

            var P1 = P0 + dk;
            yield return P1;

            var P2 = P1 + dj;
            yield return P2;

            var P3 = P0 + dj;
            yield return P3;

            var P4 = P0 + di;
            yield return P4;

            var P5 = P4 + dk;
            yield return P5;

            // Each later corner adds whole edges to an earlier one, so corner 6 is the corner
            // opposite corner 0, at the centroid plus half of all three edges.
            var P6 = P5 + dj;
            yield return P6;

            var P7 = P4 + dj;
            yield return P7;
        }

        public void ScaledLocalAxes(Point3D i, Point3D j, Point3D k, out Point3D di, out Point3D dj, out Point3D dk)
        {
            // A null input axis yields a null output instead of throwing.
            di = i == null ? null : i * Size.X;
            dj = j == null ? null : j * Size.Y;
            dk = k == null ? null : k * Size.Z;
        }

        public void ScaledLocalAxes(Point3D i, Point3D j, Point3D k, out Point3D di, out Point3D dj, out Point3D dk, double scalar)
        {
            // Same scaling with an extra factor; GetFacePoints passes 0.5 to get half-edges.
            di = i == null ? null : i * Size.X * scalar;
            dj = j == null ? null : j * Size.Y * scalar;
            dk = k == null ? null : k * Size.Z * scalar;
        }

        public static IEnumerable<IndexTriangle> GetTriangles(int offset = 0)
        {
            // All six faces, two triangles each, give the 12 triangles of a closed box.
            foreach (Facing.Option op in Enum.GetValues(typeof(Facing.Option)))
            {
                foreach (var t in GetTriangles(op, offset))
                    yield return t;
            }
        }

        public static IEnumerable<IndexTriangle> GetTriangles(IEnumerable<Facing> fs, int offset = 0)
        {
            // Each facing adds the two triangles of its Side in list order, so a repeated facing
            // repeats its triangles.
            if (fs == null) throw new ArgumentNullException("fs cannot be null");
            foreach (var f in fs)
            {
                foreach (var t in GetTriangles(f.Side, offset))
                    yield return t;
            }
        }

        /// <summary>
        /// Each face is split along a diagonal into two triangles over the GetCorners numbering;
        /// offset is added to every index, so for a block whose corners start at position 8 of a
        /// shared vertex list, PlusI gives (12,15,13) and (14,13,15).
        /// </summary>
        public static IEnumerable<IndexTriangle> GetTriangles(Facing.Option op, int offset = 0)
        {
            switch (op)
            {
                case Facing.Option.PlusI:
                    // With a right-handed i, j, k, the first two edges of each triangle cross to
                    // point out of the block; here 4→7 is dj and 4→5 is dk, and dj × dk points
                    // along +i.
                    yield return new IndexTriangle(4 + offset, 7 + offset, 5 + offset);
                    yield return new IndexTriangle(6 + offset, 5 + offset, 7 + offset);
                    break;
                case Facing.Option.PlusJ:
                    yield return new IndexTriangle(3 + offset, 2 + offset, 7 + offset);
                    yield return new IndexTriangle(6 + offset, 7 + offset, 2 + offset);
                    break;
                case Facing.Option.PlusK:
                    yield return new IndexTriangle(2 + offset, 1 + offset, 6 + offset);
                    yield return new IndexTriangle(5 + offset, 6 + offset, 1 + offset);
                    break;
                case Facing.Option.MinusI:
                    yield return new IndexTriangle(0 + offset, 1 + offset, 3 + offset);
                    yield return new IndexTriangle(2 + offset, 3 + offset, 1 + offset);
                    break;
                case Facing.Option.MinusJ:
                    yield return new IndexTriangle(5 + offset, 1 + offset, 4 + offset);
                    yield return new IndexTriangle(0 + offset, 4 + offset, 1 + offset);
                    break;
                case Facing.Option.MinusK:
                    yield return new IndexTriangle(4 + offset, 0 + offset, 7 + offset);
                    yield return new IndexTriangle(3 + offset, 7 + offset, 0 + offset);
                    break;
            }
        }

        /// <summary>
        /// Size is a mutable tuple field rather than a property, so assigning Size.X on a block
        /// changes that block directly.
        /// </summary>
        public (double X, double Y, double Z) Size = (0, 0, 0);

        public override void Serialize(BinaryWriter w)
        {
            // The base is called before the null check; it ignores a null writer itself. A block
            // writes six doubles in all, 48 bytes.
            base.Serialize(w);
            if (w == null) return;
            w.Write(Size.X);
            w.Write(Size.Y);
            w.Write(Size.Z);
        }

        public override void Deserialize(BinaryReader r)
        {
            // Reads the six doubles in exactly the order Serialize writes them.
            base.Deserialize(r);
            if (r == null) return;
            Size.X = r.ReadDouble();
            Size.Y = r.ReadDouble();
            Size.Z = r.ReadDouble();
        }
    }
}
