/*
 * Holds the geometry of a regular, possibly rotated block grid and converts between world points
 * and integer IJK cells. The RotationInXY setter is the only place the three axis vectors are
 * derived. ComputeIJK (point to cell, measured from MinCorner) and DetermineCentroid (cell to
 * point, measured from MinCentroid) both depend on that setter having run, and the constructor and
 * Deserialize both assign it. Validate sends every location through both directions and counts
 * those that do not come back within eps. Serialize and Deserialize handle the same fields in one
 * fixed order, and CreateCSVString writes them as header and value line pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace BlockModel
{

    public class BlockModelParameters : IBlockModelParameters
    {


        /// <summary>
        /// Total block count carried through Serialize, Deserialize and the CSV; the index
        /// arithmetic in this class uses NumBlocksI, NumBlocksJ and NumBlocksK instead.
        /// </summary>
        public int NumBlocks;
        /// <summary>
        /// Angle in radians about the vertical axis, since Math.Cos and Math.Sin take radians;
        /// setting it rebuilds VectorI, VectorJ and VectorK, so assign through this property rather
        /// than the backing field.
        /// </summary>
        public virtual double RotationInXY
        {
            get { return _rotation_in_xy; }
            set
            {
                 // A NaN angle is ignored outright, leaving the previous angle and vectors in
                 // place.
                 if( double.IsNaN(value) ) return;

                // VectorI is the unit direction at the angle: (1,0,0) for 0, about (0,1,0) for
                // π/2.
                VectorI = (Math.Cos(value), Math.Sin(value), 0);
                // VectorJ is VectorI turned a further quarter turn counterclockwise, i.e. (-sin,
                // cos, 0); for angle 0 it is about (0,1,0), with a floating-point residue near
                // 6e-17 in x rather than an exact zero.
                VectorJ=  (Math.Cos(value + Math.PI / 2), Math.Sin(value + Math.PI / 2), 0);
                // K stays vertical because rotation happens only in the XY plane.
                VectorK=  (0,0,1);
                
                _rotation_in_xy = value;
            }
        }
        double _rotation_in_xy;

        /// <summary>
        /// Unit axis vectors; the private setters mean code outside this class cannot set them, and
        /// within it only RotationInXY assigns them.
        /// </summary>
        public virtual (double x,double y,double z) VectorI { get; private set; }
        public virtual (double x, double y, double z) VectorJ { get; private set; }
        public virtual (double x, double y, double z) VectorK { get; private set; }


        public double MinBlockSizeI;
        public double MinBlockSizeJ;
        public double MinBlockSizeK;
        /// <summary>
        /// Block edge lengths along I, J and K; DetermineCentroid uses them as step sizes and
        /// ComputeIJK divides by them.
        /// </summary>
        public  (double,double,double) MinBlockSize => (MinBlockSizeI,MinBlockSizeJ,MinBlockSizeK);


        public double ModelSizeI;
        public double ModelSizeJ;
        public double ModelSizeK;

        public (double,double,double) ModelSize => (ModelSizeI,ModelSizeJ,ModelSizeK);

        /// <summary>
        /// Cell counts per axis; IsBlockIndexValid treats each as an exclusive upper bound, and the
        /// 1D index helpers treat K as the fastest-changing axis.
        /// </summary>
        public int NumBlocksI;
        public int NumBlocksJ;
        public int NumBlocksK;


        public double MinCentroidX;
        public double MinCentroidY;
        public double MinCentroidZ;

        /// <summary>
        /// Centre of cell (0,0,0), the origin to which DetermineCentroid adds its offsets.
        /// </summary>
        public (double x,double y,double z) MinCentroid => (MinCentroidX,MinCentroidY,MinCentroidZ);


        public double MaxCentroidX;
        public double MaxCentroidY;
        public double MaxCentroidZ;
        public (double, double, double) MaxCentroid => (MaxCentroidX,MaxCentroidY,MaxCentroidZ);


        public double MinCornerX;
        public double MinCornerY;
        public double MinCornerZ;


        /// <summary>
        /// Grid corner from which ComputeIJK measures distances; a point exactly at this corner
        /// falls in cell (0,0,0).
        /// </summary>
        public (double, double, double) MinCorner => (MinCornerX, MinCornerY, MinCornerZ );

        public double MaxCornerX;
        public double MaxCornerY;
        public double MaxCornerZ;

        public (double, double, double) MaxCorner => (MaxCornerX, MaxCornerY, MaxCornerZ);


        /// <summary>
        /// Outcome of Validate: VERIFIED when every location conforms, WRONG when none does or none
        /// is given, PARTIAL otherwise.
        /// </summary>
        public enum eBlockModelVerificationStatus
        {
            VERIFIED,
            PARTIAL,
            WRONG
        }


        /// <summary>
        /// Straight-line Euclidean distance, used to compare a block's location with its recomputed
        /// centroid.
        /// </summary>
        private static double dist((double x,double y,double z)a, (double x,double y,double z) b)
        {
            var dx = Math.Abs(a.x - b.x);
            var dy = Math.Abs(a.y - b.y);
            var dz = Math.Abs(a.z - b.z);

            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }


        /// <summary>
        /// Create a block model parameters object 
        /// </summary>
        public BlockModelParameters() => RotationInXY = 0.0;
        


        /// <summary>
        /// Projects each block to its Location and defers to the location overload; a null model or
        /// a null block list reaches it as null and is reported as missing.
        /// </summary>
        public bool Validate<T>(BlockModel<T> bm, out string err_msg,out eBlockModelVerificationStatus status, double eps = 0.001)
        where T :BaseBlock,new()
        {
            return Validate(bm?.Blocks?.Select(block => block.Location), out err_msg, out status, eps);
        }




        /// <summary>
        /// Test if the blocks in the block model conform to the parameters stated.
        /// </summary>
        /// <returns></returns>
        public bool Validate(IEnumerable<(double x, double y, double z)> locations, out string err_msg, out eBlockModelVerificationStatus status, double eps = 0.001)
        {

            err_msg = "";

            // Status starts as WRONG so that the early return for missing input reports failure.
            status = eBlockModelVerificationStatus.WRONG;


            if (locations == null || !locations.Any())
            {
                err_msg = "The location of the blocks is missing. The block model was not read correctly";
                return false;
            }


            var non_conforming_cnt = 0;

            // Cells already claimed; a second location landing in the same cell counts as
            // non-conforming and is not distance-checked.
            var set = new HashSet<(int i, int j, int k)>(locations.Count());

            foreach (var location in locations)
            {
                // Locations behind MinCorner, beyond the grid, or in a model with a zero block
                // size fail here.
                if (!ComputeIJK(location, out var ijk))
                {
                    non_conforming_cnt++;
                    continue;
                }

                if (set.Contains(ijk))
                {
                    non_conforming_cnt++; continue;
                }

                set.Add(ijk);

                // Rebuilds the cell centre; a block conforms only if its location lies within eps
                // of that centre.
                var loc = DetermineCentroid(ijk);



                if (dist(loc, location) > eps) { non_conforming_cnt++; }

            }

            // Example: 10 locations with 3 failures give PARTIAL, the message "3/10 blocks do not
            // conform to the parameters" and a false return; only the VERIFIED case returns true.
            var result = non_conforming_cnt == 0;
            if (non_conforming_cnt == locations.Count())
        {
            status = eBlockModelVerificationStatus.WRONG;
            err_msg = "No blocks conform to the entered values";



            return result;
        }
        else if (non_conforming_cnt == 0)
        {
            status = eBlockModelVerificationStatus.VERIFIED;
            err_msg = $"All {locations.Count()} blocks conform to the parameters.";

            return result;
        }
        else
        {

            status = eBlockModelVerificationStatus.PARTIAL;
            err_msg = $"{non_conforming_cnt}/{locations.Count()} blocks do not conform to the parameters";

            return result;

        }


    }

    /// <summary>
    /// Cell centre in world space; with rotation 0, MinCentroid (5,5,5) and 10-unit blocks, cell
    /// (2,0,1) gives (25,5,15).
    /// </summary>
    public (double x, double y, double z) DetermineCentroid((int i, int j, int k) ijk)
    {
        return CalculateLocation(this.MinCentroid, this.VectorI, this.VectorJ, this.VectorK, this.MinBlockSize, ijk);
    }

    /// <summary>
    /// Walks from pt by ijk.i steps of size.x along vi, then the same for j and k; because the
    /// steps follow the axis vectors, a rotated grid needs no separate rotation.
    /// </summary>
    public static (double x, double y, double z) CalculateLocation(
    (double x, double y, double z) pt,
    (double x, double y, double z) vi,
    (double x, double y, double z) vj,
    (double x, double y, double z) vk,
    (double x, double y, double z) size,
    (int i, int j, int k) ijk)
    {

        return Add(Add(Add(
            (pt.x, pt.y, pt.z),
            Scale(vi, ijk.i * size.x)),
            Scale(vj, ijk.j * size.y)),
            Scale(vk, ijk.k * size.z));
    }

    public static (double x, double y, double z) Scale((double x, double y, double z) v, double scalar) => (v.x * scalar, v.y * scalar, v.z * scalar);


    public static (double x, double y, double z) Add((double x, double y, double z) a, (double x, double y, double z) b) => (a.x + b.x, a.y + b.y, a.z + b.z);

    /// <summary>
    /// Integer version, used to shift a cell by a neighbour offset.
    /// </summary>
    public static (int i, int j, int k) Add((int i, int j, int k) a, (int i, int j, int k) b) => (a.i + b.i, a.j + b.j, a.k + b.k);



    /// <summary>
    /// Navigate to neighbouring blocks in the Block Model.
    /// </summary>
    public IEnumerable<(int i, int j, int k)> GetNeighbourIJKs((int i, int j, int k) ijk)
    {

        // The offsets are every combination of -1, 0 and 1 except (0,0,0), so 26 candidates; those
        // outside the grid are dropped, e.g. cell (0,0,0) of a grid with at least two cells per
        // axis yields 7.
        var navigation = BlockUtility.RelativePositionOfNeighbours(false);

        foreach (var rel in navigation)
        {
            var neighbor_ijk = Add(ijk, rel);
            if (IsBlockIndexValid(neighbor_ijk, false))
                yield return neighbor_ijk;
        }
    }

    /// <summary>
    /// this function is the inverse of DetermineCentroid i.e. it provides the IJK location given the point.
    /// </summary>
    /// <param name="location"></param>
    /// <param name="ijk"></param>
    /// <returns></returns>
    public bool ComputeIJK((double x, double y, double z) location, out (int i, int j, int k) ijk)
    {
        // Reset so callers see (0,0,0) on the early failure paths.
        ijk = (0, 0, 0);

        // A zero size on any axis would make the division below meaningless, so the point is
        // rejected first.
        if (MinBlockSizeI == 0 || MinBlockSizeJ == 0 || MinBlockSizeK == 0) return false;

        double dot((double x, double y, double z) i, (double x, double y, double z) j) => i.x * j.x + i.y * j.y + i.z * j.z;

        var diff = (
            x: location.x - MinCornerX,
            y: location.y - MinCornerY,
            z: location.z - MinCornerZ);

        // Projecting onto the unit axis vectors undoes the rotation: each dot product is the
        // distance from MinCorner along one grid axis.
        var i_dist = dot(diff, VectorI);
        var j_dist = dot(diff, VectorJ);
        var k_dist = dot(diff, VectorK);

        // Checked before dividing because the int cast truncates toward zero, so a distance of -5
        // with 10-unit blocks would otherwise become cell 0 instead of lying outside.
        if (i_dist < 0 || j_dist < 0 || k_dist < 0)
            return false;


        // Example: rotation 0, MinCorner at the origin and 10-unit blocks turn (25,5,15) into
        // distances (25,5,15) and cell (2,0,1).
        ijk = ((int)(i_dist / MinBlockSizeI), (int)(j_dist / MinBlockSizeJ), (int)(k_dist / MinBlockSizeK));

        // Distances past the last cell give indices at or above the counts and are rejected here.
        return IsBlockIndexValid(ijk,false);
    }

    /// <summary>
    /// Simple bound checking.
    /// </summary>
    /// <param name="ijk"></param>
    /// <returns></returns>
    public bool IsBlockIndexValid((int i, int j, int k) ijk, bool assert = true)
    {
        //negative indices not allowed and we assume the block model is not using coordinates that are too high!

        if (ijk.i >= NumBlocksI || ijk.j >= NumBlocksJ || ijk.k >= NumBlocksK)
        {
            return false;
        }

        return IsBlockIndexNonNegative(ijk, assert);
    }

    /// <summary>
    /// Lower-bound half of the bounds check; zero is a valid index.
    /// </summary>
    public static bool IsBlockIndexNonNegative((int i, int j, int k) ijk, bool assert = true)
    {
        return ijk.i >= 0 && ijk.j >= 0 && ijk.k >= 0;
    }
            /// <summary>
            /// Provide binary data of model parameters. 
            /// </summary>
            /// <param name="w"></param>
            public void Serialize(System.IO.BinaryWriter w)
            {
                if (w == null)
                    return;

                // The field order here is the binary format: Deserialize reads the same sequence,
                // so adding or moving a field means changing both methods together.
                w.Write(NumBlocks);

                // Only the angle is stored; the axis vectors are rebuilt from it when reading.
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


            /// <summary>
            /// Given a binary reader, read the model's parameters
            /// </summary>
            /// <param name="r"></param>
            public void Deserialize(System.IO.BinaryReader r)
            {
                if (r == null)
                    return;


                // Reads must mirror the Serialize order exactly, Int32 for the counts and Double
                // for everything else.
                NumBlocks = r.ReadInt32();

                // Assigned through the property so the axis vectors are recomputed from the stored
                // angle; a stored NaN leaves the current angle and vectors unchanged.
                RotationInXY = (r.ReadDouble());


                MinBlockSizeI = (r.ReadDouble());
                MinBlockSizeJ = (r.ReadDouble());
                MinBlockSizeK = (r.ReadDouble());

                ModelSizeI = r.ReadDouble();
                ModelSizeJ = r.ReadDouble();
                ModelSizeK = r.ReadDouble();

                NumBlocksI = (r.ReadInt32());
                NumBlocksJ = (r.ReadInt32());
                NumBlocksK = (r.ReadInt32());



                MinCentroidX = (r.ReadDouble());
                MinCentroidY = (r.ReadDouble());
                MinCentroidZ = (r.ReadDouble());

                MaxCentroidX = (r.ReadDouble());
                MaxCentroidY = (r.ReadDouble());
                MaxCentroidZ = (r.ReadDouble());

                MinCornerX = (r.ReadDouble());
                MinCornerY = (r.ReadDouble());
                MinCornerZ = (r.ReadDouble());


                MaxCornerX = (r.ReadDouble());
                MaxCornerY = (r.ReadDouble());
                MaxCornerZ = (r.ReadDouble());

            }
            /// <summary>
            /// Write a CSV string using fixed headers.
            /// </summary>
            /// <returns></returns>
            public string CreateCSVString()
            {
                // Decimal values use the invariant culture, so decimal separators are always points
                // and do not clash with the CSV delimiter.
                var sb = new System.Text.StringBuilder();

                // The output is three pairs of header and value lines, each ending in \n: general
                // sizes, then grid counts with centroid extents, then corner extents.
                sb.AppendFormat("{0}\n", string.Join(",", new[] { "NumBlocks", "RotationInXY", "MinBlockSizeI", "MinBlockSizeJ", "MinBlockSizeK", "ModelSizeI", "ModelSizeJ", "ModelSizeK" }));


                sb.AppendFormat("{0}\n", string.Join(",", new[]
                {
        NumBlocks.ToString(),
        RotationInXY.ToString(CultureInfo.InvariantCulture),
        MinBlockSizeI.ToString(CultureInfo.InvariantCulture),
        MinBlockSizeJ.ToString(CultureInfo.InvariantCulture),
        MinBlockSizeK.ToString(CultureInfo.InvariantCulture),
        ModelSizeI.ToString(CultureInfo.InvariantCulture),
        ModelSizeJ.ToString(CultureInfo.InvariantCulture),
        ModelSizeK.ToString(CultureInfo.InvariantCulture)
    }));


                sb.AppendFormat("{0}\n", string.Join(",", new[]
                {
         "NumBlocksI", "NumBlocksJ", "NumBlocksK",
        "MinCentroidX","MinCentroidY", "MinCentroidZ",
        "MaxCentroidX" ,"MaxCentroidY" , "MaxCentroidZ"
    }));


                sb.AppendFormat("{0}\n", string.Join(",", new[]
                {
        NumBlocksI.ToString(),
        NumBlocksJ.ToString(),
        NumBlocksK.ToString(),
        MinCentroidX.ToString(CultureInfo.InvariantCulture),
        MinCentroidY.ToString(CultureInfo.InvariantCulture),
        MinCentroidZ.ToString(CultureInfo.InvariantCulture),
        MaxCentroidX.ToString(CultureInfo.InvariantCulture),
        MaxCentroidY.ToString(CultureInfo.InvariantCulture),
        MaxCentroidZ.ToString(CultureInfo.InvariantCulture)
    }));





                sb.AppendFormat("{0}\n", string.Join(",", new[]
                {
            "MinCornerX","MinCornerY","MinCornerZ",
            "MaxCornerX","MaxCornerY","MaxCornerZ",
            }));


                sb.AppendFormat("{0}\n", string.Join(",", new[]
                {
       MinCornerX.ToString(CultureInfo.InvariantCulture),
        MinCornerY.ToString(CultureInfo.InvariantCulture),
        MinCornerZ.ToString(CultureInfo.InvariantCulture),
        MaxCornerX.ToString(CultureInfo.InvariantCulture),
        MaxCornerY.ToString(CultureInfo.InvariantCulture),
        MaxCornerZ.ToString(CultureInfo.InvariantCulture)
    }));






                return sb.ToString();
            }



        }


    public class BlockModelParameterAttribute : Attribute
    {
        public double Version;
    }

    }
