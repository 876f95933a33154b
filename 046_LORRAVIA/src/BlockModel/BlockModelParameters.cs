/*
 * Describes a regular block grid that may be rotated about Z: block step per axis, block counts,
 * and world-space centroid and corner extents. Estimate fits these values to a set of block
 * centres, and Validate checks locations against them. Both rely on ComputeIJK and
 * DetermineCentroid, which map a location to a cell index and an index back to a centre. Setting
 * RotationInXY rebuilds the three axis vectors that every location calculation uses, so the
 * rotation has to be set before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using devDept.Geometry;

namespace BlockModel
{
    /// <summary>
    /// Exposes the XY rotation and three axis vectors; in BlockModelParameters the vectors are
    /// recomputed whenever RotationInXY is set.
    /// </summary>
    public interface IBlockModelParameters
    {
        // Serialized
        double RotationInXY { get; set; }

        // Derived
        (double, double, double) VectorI { get; }
        (double, double, double) VectorJ { get; }
        (double, double, double) VectorK { get; }
    }

    public class BlockModelParameters : IBlockModelParameters
    {
        /// <summary>
        /// Count of points passed to Estimate, which can differ from
        /// NumBlocksI*NumBlocksJ*NumBlocksK when the grid has holes.
        /// </summary>
        public int NumBlocks;
        private double _rotation_in_xy = 0;
        /// <summary>
        /// Grid step along each local axis; ComputeIJK refuses to index while any of them is zero.
        /// </summary>
        public double MinBlockSizeI;
        public double MinBlockSizeJ;
        public double MinBlockSizeK;
        /// <summary>
        /// Full grid length per axis, which is the centroid span plus one block, as centroids sit
        /// half a block inside each face.
        /// </summary>
        public double ModelSizeI;
        public double ModelSizeJ;
        public double ModelSizeK;
        public int NumBlocksI;
        public int NumBlocksJ;
        public int NumBlocksK;

        /// <summary>
        /// World-space centres of the lowest and highest cells; DetermineCentroid counts offsets
        /// from MinCentroid.
        /// </summary>
        public double MinCentroidX;
        public double MinCentroidY;
        public double MinCentroidZ;
        public double MaxCentroidX;
        public double MaxCentroidY;
        public double MaxCentroidZ;
        /// <summary>
        /// World-space outer corners, half a block beyond the extreme centroids along each axis;
        /// ComputeIJK measures from MinCorner.
        /// </summary>
        public double MinCornerX;
        public double MinCornerY;
        public double MinCornerZ;
        public double MaxCornerX;
        public double MaxCornerY;
        public double MaxCornerZ;

        public BlockModelParameters()
        {
            // Going through the setter makes VectorI, VectorJ and VectorK unit axes from the
            // start; left at their defaults they would be zero vectors and every projection in
            // ComputeIJK would be 0.
            RotationInXY = 0;
        }

        /// <summary>
        /// Estimate parameters of the BlockModel
        /// </summary>
        /// <returns>True if no error happened</returns>
        public static bool Estimate<T>(BlockModel<T> bm, double eps = 0.001) where T : BaseBlock, new()
        {
            // Block Locations are value tuples, so building fresh Point3D values keeps the
            // transformation applied inside Estimate away from the blocks.
            bool success = BlockModelParameters.Estimate(bm.Blocks.Select(block =>
                                             new Point3D(block.Location.Item1, block.Location.Item2, block.Location.Item3))
                                                  .ToArray(),
                out var param, eps);
            // A failed fit still replaces the model's parameters, with a default instance that has
            // zero block sizes.
            bm.Parameters = success ? param : new BlockModelParameters();
            return success;
        }

        public static bool Estimate(IList<Point3D> pts, out BlockModelParameters param, double eps = 0.001)
        {
            param = new BlockModelParameters();
            // The rotation fit supplies a transformation and size for the point set plus the Z
            // rotation angle; if it fails, param stays a default instance.
            if (!BlockModel<BaseBlock>.EstimateRotationInXY(pts, out var b, out var rot_in_z, 1e-9))
            {
                return false;
            }

            // The inverse turns the points into the grid's own axes, so the spacing and
            // bounding-box steps below work axis by axis.
            Transformation inv = b.Transformation.Clone() as Transformation;
            inv.Invert();

            foreach (Point3D pt in pts)
            {
                pt.TransformBy(inv);
            }

            // Spacing is measured only from the first point. For example, with x values 0, 10, 20
            // and 10.0004 and eps 0.001, the differences are 0, 10, 20 and 10.0004, so minx
            // becomes 10.
            var ptFirst = pts.First();
            double minx = double.MaxValue;
            double miny = double.MaxValue;
            double minz = double.MaxValue;
            // Keeps the smaller of the two values, but only counts a difference above eps. If
            // every point shares a coordinate on an axis, that axis keeps double.MaxValue.
            double find_min_above_eps(double test, double current)
            {
                if (test > eps)
                {
                    return Math.Min(test, current);
                }
                else
                {
                    // if difference is < eps, then the points are essentially the same point
                    // and the distance between them should be ignored
                    return current;
                }
            }
            foreach (Point3D pt in pts)
            {
                minx = find_min_above_eps(Math.Abs(pt.X - ptFirst.X), minx);
                miny = find_min_above_eps(Math.Abs(pt.Y - ptFirst.Y), miny);
                minz = find_min_above_eps(Math.Abs(pt.Z - ptFirst.Z), minz);
            }

            // min and max come from the grid-aligned points, so they are per-axis extremes of the
            // centroids before they are turned back to world space.
            Utility.BoundingBox(pts, out Point3D min, out Point3D max);

            // RotationInXY must be assigned before VectorI, VectorJ and VectorK are read below,
            // because the setter is what computes them.
            param.NumBlocks = pts.Count;
            param.RotationInXY = rot_in_z;
            param.MinBlockSizeI = minx;
            param.MinBlockSizeJ = miny;
            param.MinBlockSizeK = minz;
            param.ModelSizeI = b.Size.X + minx;
            param.ModelSizeJ = b.Size.Y + miny;
            param.ModelSizeK = max.Z - min.Z + minz;

            // Both extremes go back through the forward transformation, so the stored centroids
            // are in world coordinates.
            min.TransformBy(b.Transformation);
            max.TransformBy(b.Transformation);

            param.MinCentroidX = min.X;
            param.MinCentroidY = min.Y;
            param.MinCentroidZ = min.Z;
            param.MaxCentroidX = max.X;
            param.MaxCentroidY = max.Y;
            param.MaxCentroidZ = max.Z;

            // With ijk (1,1,1), CalculateLocation adds one half-step along each axis vector,
            // negative for the min corner. At rotation 0, a min centroid (5,5,5) with step 10
            // gives the corner (0,0,0).
            var loc = CalculateLocation((min.X, min.Y, min.Z), param.VectorI, param.VectorJ, param.VectorK,
                                        (-minx / 2, -miny / 2, -minz / 2), (1, 1, 1));
            param.MinCornerX = loc.Item1;
            param.MinCornerY = loc.Item2;
            param.MinCornerZ = loc.Item3;
            loc = CalculateLocation((max.X, max.Y, max.Z), param.VectorI, param.VectorJ, param.VectorK,
                                    (minx / 2, miny / 2, minz / 2), (1, 1, 1));
            param.MaxCornerX = loc.Item1;
            param.MaxCornerY = loc.Item2;
            param.MaxCornerZ = loc.Item3;

            // The division truncates, so both the truncated count and one more are tried.
            var Iblocks = (int)(param.ModelSizeI / param.MinBlockSizeI);
            var Jblocks = (int)(param.ModelSizeJ / param.MinBlockSizeJ);
            var Kblocks = (int)(param.ModelSizeK / param.MinBlockSizeK);
            var Iblocks1 = Iblocks + 1;
            var Jblocks1 = Jblocks + 1;
            var Kblocks1 = Kblocks + 1;

            // Gives how far n blocks of the given length miss the total length.
            double get_abs_err_of_model_length(double total_length, double length_of_block, double num_blocks)
            {
                return Math.Abs(total_length - (length_of_block * num_blocks));
            }
            var Ierr1 = get_abs_err_of_model_length(param.ModelSizeI, minx, Iblocks);
            var Ierr2 = get_abs_err_of_model_length(param.ModelSizeI, minx, Iblocks1);
            var Jerr1 = get_abs_err_of_model_length(param.ModelSizeJ, miny, Jblocks);
            var Jerr2 = get_abs_err_of_model_length(param.ModelSizeJ, miny, Jblocks1);
            var Kerr1 = get_abs_err_of_model_length(param.ModelSizeK, minz, Kblocks);
            var Kerr2 = get_abs_err_of_model_length(param.ModelSizeK, minz, Kblocks1);

            var err1 = Ierr1 < Ierr2 ? Ierr1 : Ierr2;
            var err2 = Jerr1 < Jerr2 ? Jerr1 : Jerr2;
            var err3 = Kerr1 < Kerr2 ? Kerr1 : Kerr2;

            // The candidate whose length comes closer wins, and a tie goes to the larger count.
            // For example, ModelSizeI 29.9995 with step 10 gives 2 blocks, missing by 9.9995, or 3
            // blocks, missing by 0.0005, so 3 is chosen.
            param.NumBlocksI = (Ierr1 < Ierr2) ? Iblocks : Iblocks1;
            param.NumBlocksJ = (Jerr1 < Jerr2) ? Jblocks : Jblocks1;
            param.NumBlocksK = (Kerr1 < Kerr2) ? Kblocks : Kblocks1;

            // The fit succeeds only when all three axes divide into whole blocks to within eps;
            // param is filled in either way.
            return err1 < eps &&
                   err2 < eps &&
                   err3 < eps;
        }

        /// <summary>
        /// Result levels of Validate: every location conforms, some do, or none do.
        /// </summary>
        public enum eBlockModelVerificationStatus { VERIFIED, PARTIAL, WRONG };

        public bool Validate<T>(BlockModel<T> bm, out string err_msg, out eBlockModelVerificationStatus status, double eps = 0.001) where T : BaseBlock, new()
        {
            // A null model or block list becomes a null sequence, which the overload below reports
            // as missing locations.
            return Validate(bm?.Blocks?.Select(block => block.Location),
                            out err_msg, out status, eps);
        }

        /// <summary>
        /// Checks if the blocks are well aligned to the block_size
        /// and the corners of the blocks in the model lie on the grids
        /// </summary>
        /// <returns>true (passed) / false (not passed)</returns>
        public bool Validate(IEnumerable<(double, double, double)> locations,
            out string err_msg, out eBlockModelVerificationStatus status, double eps = 0.001)
        {
            // The sequence is walked by Any, Count and foreach in turn, so it must yield the same
            // items each time.
            err_msg = "";
            status = eBlockModelVerificationStatus.WRONG;
            if (locations == null || !locations.Any())
            {
                err_msg = "The location of the blocks is missing. The block model was not read correctly";
                return false;
            }

            int fail_count = 0;
            var set = new HashSet<(int, int, int)>(locations.Count());
            foreach (var loc in locations)
            {
                // Counts as a failure when the location lies outside the grid or the block sizes
                // are zero.
                if (!ComputeIJK(loc, out (int, int, int) ijk))
                {
                    fail_count++;
                    continue;
                }
                // A second location landing in an already claimed cell fails; the first claim
                // stands.
                if (set.Contains(ijk))
                {
                    fail_count++;
                    continue;
                }
                else
                {
                    // The cell is claimed before the distance check, so an off-centre location
                    // still blocks later ones from that cell.
                    set.Add(ijk);
                }

                // Being in the right cell is not enough: the location must sit within eps of that
                // cell's exact centre.
                if (dist(DetermineCentroid(ijk), loc) > eps)
                {
                    fail_count++;
                    continue;
                }
            }

            bool p = fail_count == 0;
            // This test comes before the zero-failure test; only the empty case could meet both,
            // and it has already returned.
            if (fail_count == locations.Count())
            {
                status = eBlockModelVerificationStatus.WRONG;
                err_msg = "No blocks conform to the entered values";
                return p;
            }
            if (fail_count == 0)
            {
                status = eBlockModelVerificationStatus.VERIFIED;
                err_msg = $"All {locations.Count()} blocks conform to the parameters.";
                return p;
            }

            err_msg = $"{fail_count}/{locations.Count()} blocks do not conform to the parameters";
            status = eBlockModelVerificationStatus.PARTIAL;

            // True only for VERIFIED; PARTIAL and WRONG both return false and differ only in
            // status and message.
            return p;
        }

        /// <summary>
        /// Get the centroid of the block
        /// </summary>
        public (double, double, double) DetermineCentroid((int, int, int) ijk)
        {
            // At rotation 0, with MinCentroid (5,5,5) and step 10, ijk (2,0,1) gives (25,5,15).
            return CalculateLocation(MinCentroid, VectorI, VectorJ, VectorK, MinBlockSize, ijk);
        }

        public (double, double, double) VectorI { get; private set; }
        public (double, double, double) VectorJ { get; private set; }
        public (double, double, double) VectorK { get; private set; }

        /// <summary>
        /// Returns pt moved i*size.Item1 along vi, j*size.Item2 along vj and k*size.Item3 along vk.
        /// Passing half sizes with ijk (1,1,1) moves half a block along each axis, which is how
        /// Estimate finds the corners.
        /// </summary>
        public static (double, double, double) CalculateLocation(
                     (double, double, double) pt,
                     (double, double, double) vi,
                     (double, double, double) vj,
                     (double, double, double) vk,
                     (double, double, double) size,
                     (int, int, int) ijk)
        {
            return Add(Add(Add(new ValueTuple<double, double, double>(pt.Item1, pt.Item2, pt.Item3),
                                 Scale(vi, ijk.Item1 * size.Item1)),
                                 Scale(vj, ijk.Item2 * size.Item2)),
                                 Scale(vk, ijk.Item3 * size.Item3));
        }

        /// <summary>
        /// Scale
        /// </summary>
        public static (double, double, double) Scale((double, double, double) v, double scalar)
        {
            return (v.Item1 * scalar, v.Item2 * scalar, v.Item3 * scalar);
        }

        public static (double, double, double) Add((double, double, double) a, (double, double, double) b)
        {
            return (a.Item1 + b.Item1, a.Item2 + b.Item2, a.Item3 + b.Item3);
        }

        /// <summary>
        /// Integer overload, used to add neighbour offsets to a cell index.
        /// </summary>
        public static (int, int, int) Add((int, int, int) a, (int, int, int) b)
        {
            return (a.Item1 + b.Item1, a.Item2 + b.Item2, a.Item3 + b.Item3);
        }

        private static double dist((double x, double y, double z) a, (double x, double y, double z) b)
        {
            var dx = Math.Abs(a.x - b.x);
            var dy = Math.Abs(a.y - b.y);
            var dz = Math.Abs(a.z - b.z);
            return Math.Sqrt((dx * dx) + (dy * dy) + (dz * dz));
        }

        /// <summary>
        /// Lazily yields each offset from BlockUtility added to ijk, in the offsets' order,
        /// dropping results outside the grid bounds.
        /// </summary>
        public IEnumerable<(int, int, int)> GetNeighbourIJKs((int, int, int) ijk)
        {
            var delta_offsets = LORRAVIA.BlockUtility.RelativePositionOfNeighbours(false);
            foreach (var d in delta_offsets)
            {
                var n = Add(ijk, d);
                if (IsBlockIndexValid(n, assert: false))
                    yield return n;
            }
        }

        public bool ComputeIJK((double, double, double) location, out (int, int, int) ijk)
        {
            ijk = (0, 0, 0);

            // A zero step would make the divisions below infinite or NaN before the int casts, so
            // indexing is refused and ijk stays (0,0,0).
            if (MinBlockSizeI == 0 ||
                MinBlockSizeJ == 0 ||
                MinBlockSizeK == 0)
            {
                return false;
            }

            (double, double, double) delta = (location.Item1 - MinCornerX, location.Item2 - MinCornerY, location.Item3 - MinCornerZ);
            double dot(
                (double x, double y, double z) a,
                (double x, double y, double z) b)
            {
                return a.x * b.x + a.y * b.y + a.z * b.z;
            }
            // VectorI, VectorJ and VectorK have unit length, so each dot product is the distance
            // from MinCorner along that grid axis.
            var I = dot(delta, VectorI);
            var J = dot(delta, VectorJ);
            var K = dot(delta, VectorK);

            // The casts truncate toward zero, so a projection between minus one block and zero
            // also gives index 0. For example, at rotation 0 with MinCorner (0,0,0) and step 10,
            // location (25,5,15) projects to 2.5, 0.5 and 1.5, giving (2,0,1).
            ijk = ((int)(I / MinBlockSizeI), (int)(J / MinBlockSizeJ), (int)(K / MinBlockSizeK));

            return IsBlockIndexValid(ijk, assert: true);
        }

        public bool IsBlockIndexValid((int, int, int) ijk, bool assert = true)
        {
            // Upper bounds are exclusive: valid indices run from 0 to NumBlocks minus 1 on each
            // axis.
            if (ijk.Item1 >= NumBlocksI ||
                ijk.Item2 >= NumBlocksJ ||
                ijk.Item3 >= NumBlocksK)
            {
                return false;
            }

            return IsBlockIndexNonNegative(ijk, assert);
        }

        public static bool IsBlockIndexNonNegative((int, int, int) ijk, bool assert = true)
        {
            // True only when all three indices are zero or more.
            bool pass = ijk.Item1 >= 0 &&
                        ijk.Item2 >= 0 &&
                        ijk.Item3 >= 0;
            if (assert)
            {
            }
            return pass;
        }

        public void Serialize(BinaryWriter w)
        {
            if (w == null)
                return;
            // Deserialize reads the same fields in this exact order and with the same types, with
            // integers for the counts and doubles for the rest, so any change must be made in both
            // methods.
            w.Write(NumBlocks);
            // Only the angle is stored; the axis vectors are rebuilt by the setter when it is read
            // back.
            w.Write(RotationInXY);
            w.Write(MinBlockSizeI);
            w.Write(MinBlockSizeJ);
            w.Write(MinBlockSizeK);
            w.Write(ModelSizeI);
            w.Write(ModelSizeJ);
            w.Write(ModelSizeK);
            w.Write(NumBlocksI);
            w.Write(NumBlocksJ);
            w.Write(NumBlocksK);
            w.Write(MinCentroidX);
            w.Write(MinCentroidY);
            w.Write(MinCentroidZ);
            w.Write(MaxCentroidX);
            w.Write(MaxCentroidY);
            w.Write(MaxCentroidZ);
            w.Write(MinCornerX);
            w.Write(MinCornerY);
            w.Write(MinCornerZ);
            w.Write(MaxCornerX);
            w.Write(MaxCornerY);
            w.Write(MaxCornerZ);
        }
        public void Deserialize(BinaryReader r)
        {
            if (r == null)
                return;
            NumBlocks = r.ReadInt32();
            // Assigning through the property recomputes VectorI, VectorJ and VectorK; a NaN read
            // here is ignored and the previous rotation stays.
            RotationInXY = r.ReadDouble();
            MinBlockSizeI = r.ReadDouble();
            MinBlockSizeJ = r.ReadDouble();
            MinBlockSizeK = r.ReadDouble();
            ModelSizeI = r.ReadDouble();
            ModelSizeJ = r.ReadDouble();
            ModelSizeK = r.ReadDouble();
            NumBlocksI = r.ReadInt32();
            NumBlocksJ = r.ReadInt32();
            NumBlocksK = r.ReadInt32();
            MinCentroidX = r.ReadDouble();
            MinCentroidY = r.ReadDouble();
            MinCentroidZ = r.ReadDouble();
            MaxCentroidX = r.ReadDouble();
            MaxCentroidY = r.ReadDouble();
            MaxCentroidZ = r.ReadDouble();
            MinCornerX = r.ReadDouble();
            MinCornerY = r.ReadDouble();
            MinCornerZ = r.ReadDouble();
            MaxCornerX = r.ReadDouble();
            MaxCornerY = r.ReadDouble();
            MaxCornerZ = r.ReadDouble();
        }

        public string CreateCSVString()
        {
            StringBuilder sb = new StringBuilder();
            // Writes three header-and-value row pairs separated by "\n", with each value formatted
            // by ToString under the current culture; the axis vectors are not written.
            sb.AppendFormat("{0}\n",
              string.Join(",",
              "NumBlocks",
              "RotationInXY",
              "MinBlockSizeI",
              "MinBlockSizeJ",
              "MinBlockSizeK",
              "ModelSizeI",
              "ModelSizeJ",
              "ModelSizeK"));
            sb.AppendFormat("{0}\n",
              string.Join(",",
              NumBlocks.ToString(),
              RotationInXY.ToString(),
              MinBlockSizeI.ToString(),
              MinBlockSizeJ.ToString(),
              MinBlockSizeK.ToString(),
              ModelSizeI.ToString(),
              ModelSizeJ.ToString(),
              ModelSizeK.ToString()));
            sb.AppendFormat("{0}\n",
              string.Join(",",
              "NumBlocksI",
              "NumBlocksJ",
              "NumBlocksK",
              "MinCentroidX",
              "MinCentroidY",
              "MinCentroidZ",
              "MaxCentroidX",
              "MaxCentroidY",
              "MaxCentroidZ"));
            sb.AppendFormat("{0}\n",
              string.Join(",",
              NumBlocksI.ToString(),
              NumBlocksJ.ToString(),
              NumBlocksK.ToString(),
              MinCentroidX.ToString(),
              MinCentroidY.ToString(),
              MinCentroidZ.ToString(),
              MaxCentroidX.ToString(),
              MaxCentroidY.ToString(),
              MaxCentroidZ.ToString()));
            sb.AppendFormat("{0}\n",
              string.Join(",",
              "MinCornerX",
              "MinCornerY",
              "MinCornerZ",
              "MaxCornerX",
              "MaxCornerY",
              "MaxCornerZ"));
            sb.AppendFormat("{0}\n",
              string.Join(",",
              MinCornerX.ToString(),
              MinCornerY.ToString(),
              MinCornerZ.ToString(),
              MaxCornerX.ToString(),
              MaxCornerY.ToString(),
              MaxCornerZ.ToString()));
            return sb.ToString();
        }

        public double RotationInXY
        {
            get => _rotation_in_xy;
            set
            {
                // NaN is ignored, leaving the previous angle and vectors unchanged.
                if (double.IsNaN(value))
                {
                    return;
                }

                // The angle is in radians: VectorI points along the angle, VectorJ is VectorI
                // turned a quarter turn counter-clockwise, and VectorK stays vertical. At π/2,
                // VectorI is about (0,1,0) and VectorJ about (-1,0,0).
                VectorI = (Math.Cos(value), Math.Sin(value), 0);
                VectorJ = (Math.Cos(value + Math.PI / 2), Math.Sin(value + Math.PI / 2), 0);
                VectorK = (0, 0, 1);
                _rotation_in_xy = value;
            }
        }

        /// <summary>
        /// These tuples are built from the public fields on each read, so direct field changes show
        /// up at once.
        /// </summary>
        public (double, double, double) MinBlockSize => new ValueTuple<double, double, double>(MinBlockSizeI,
                                                                                              MinBlockSizeJ,
                                                                                              MinBlockSizeK);
        public (double, double, double) ModelSize => new ValueTuple<double, double, double>(ModelSizeI,
                                                                                            ModelSizeJ,
                                                                                            ModelSizeK);

        public (double, double, double) MinCentroid => new ValueTuple<double, double, double>(MinCentroidX,
                                                                                             MinCentroidY,
                                                                                             MinCentroidZ);
        public (double, double, double) MaxCentroid => new ValueTuple<double, double, double>(MaxCentroidX,
                                                                                             MaxCentroidY,
                                                                                             MaxCentroidZ);

        public (double, double, double) MinCorner => new ValueTuple<double, double, double>(MinCornerX,
                                                                                            MinCornerY,
                                                                                            MinCornerZ);
        public (double, double, double) MaxCorner => new ValueTuple<double, double, double>(MaxCornerX,
                                                                                            MaxCornerY,
                                                                                            MaxCornerZ);
    }


    /// <summary>
    /// Can mark classes and methods, is not inherited by subclasses, and carries a Version number
    /// set as a named argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class |
             AttributeTargets.Method,
             Inherited = false)]
    public class BlockModelParameterAttribute : Attribute
    {
        public double Version;

        public BlockModelParameterAttribute()
        {
            return;
        }
    }
}
