using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BlockModel
{
    /// <summary>
    /// Represents a point that stores the material type
    /// </summary>
    public class BlockPointVerifiedPoint
    {
        /// The mineral material type
        private string m_material;

        /// <summary>
        /// Creates an empty point
        /// </summary>
        public BlockPointVerifiedPoint()
        {
            m_material = string.Empty;
        }

        /// <summary>
        /// Returns the material type
        /// </summary>
        /// <returns> The material string </returns>
        public string GetMaterial()
        {
            return m_material;
        }

        /// <summary>
        /// Sets the material type
        /// </summary>
        /// <param name="mat"> The new material type </param>
        public void SetMaterial(string mat)
        {
            m_material = mat;
        }
    }

        /// <summary>
        /// This class is used for retrieving and setting internal block model properties
        /// </summary>
        internal class VerificationBlockModel
        {
            /// SGI tolerance definition
            private const double BC_EPS = 1.0e-8;

            /// The epsilon used for other general calculations
            protected double m_eps;

            /// The block model's lower left corner point.
            protected Point3D m_origin;
            /// Increment in X, Y, Z direction.
            protected Point3D m_inc;

            /// Number of blocks in each direction
            protected int m_numx, m_numy, m_numz;

            /// Rotation in XY direction.
            protected double m_rot, m_cosrot, m_sinrot, m_invcosrot, m_invsinrot;

            /// The blocks of the model, indexed by I, J, K
            public List<List<List<BlockPointVerifiedPoint>>> m_blocks;

            /// List of vertex material types in a model
            protected List<string> m_materials;

            /// <summary>
            /// Default constructor
            /// </summary>
            public VerificationBlockModel()
            {
                m_numx = m_numy = m_numz = 0;
                m_rot = m_cosrot = m_sinrot = 0.0;
                m_eps = BC_EPS;
            }

            /// <summary>
            /// Adjust epsilon based on coordinates
            /// </summary>
            /// <param name="pt"> The point that we adjust epsilon to</param>
            /// <param name="epsilon_to_adjust"> The epsilon that is adjusted</param>
            private void AdjustEpsilon( Point3D pt, ref double epsilon_to_adjust )
            {
                // Compute epsilon, a sub-micron epsilon, based on the
                // input (file) coordinate values.

                // Epsilon is the maximum 'fractional'epsilon for all coordinate values.
                double v = Math.Abs(pt.X * BC_EPS);
                // The epsilon only ever grows: each coordinate can raise it to |coord| * 1e-8 but
                // never lower it below its current value, so repeated calls are order-independent.
                epsilon_to_adjust = Math.Max(epsilon_to_adjust, v);
                // Example: with X = 500000 the X term is 0.005, which replaces the default 1e-8 as
                // the tolerance.
                v = Math.Abs(pt.Y * BC_EPS);
                epsilon_to_adjust = Math.Max(epsilon_to_adjust, v);
                v = Math.Abs(pt.Z * BC_EPS);
                epsilon_to_adjust = Math.Max(epsilon_to_adjust, v);
            }

            /// <summary>
            /// Check if position is valid by computing the centroid
            /// </summary>
            /// <param name="file_centroid"> The block's centroid</param>
            /// <returns> True if centroid's coordinates are valid, false otherwise </returns>
            private bool CheckValidCentroid(Point3D file_centroid)
            {
                // i and j are assigned by ComputeIJK as out parameters; the k initializer is
                // overwritten by the same call.
                int i, j, k=0;

                // The approach here is to use the input 'correct' centroid as a surrogate for the
                // closest computed point and then compute its centroid and compare against
                // the original to see how well it matches. This is based on the fact that successive
                // calls to compute the centroid will result in a different IJK, but the same point.
                if (ComputeIJK(file_centroid, out i, out j, out k))
                {
                    // Compute centroid for IJK
                    Point3D centroid = new Point3D();

                    // The IJK taken from the file centroid is mapped back to a centroid, so a
                    // point that sits inside a block but off its centre yields a different point
                    // here.
                    if (ComputeCentroid(i, j, k, ref centroid))
                    {
                        // Squared distances are compared so no square root is needed; m_eps must
                        // already be adjusted by Create for large coordinates.
                        double e_sqrd = m_eps * m_eps;
                        double dist_sqrd = Point3D.DistanceSquared(file_centroid, centroid);
                        
                        // The comparison is strict, so a point exactly m_eps away is rejected.
                        if (dist_sqrd < e_sqrd)
                        {
                            return true;

                        }

                    }
                    
                }

                return false;

            }
            /// <summary>
            /// Computes the centroid for this IJK
            /// </summary>
            /// <param name="i">X index</param>
            /// <param name="j">Y index</param>
            /// <param name="k">Z index</param>
            /// <param name="ct"> The centroid's coordinates </param>
            /// <returns> Returns true if coordinates are valid </returns>
            private bool ComputeCentroid(int i, int j, int k, ref Point3D ct)
            {
                // Out-of-range indices leave ct untouched and return false, so callers must check
                // the result before using ct.
                if (i >= 0 && i < m_numx && j >= 0 && j < m_numy && k >= 0 && k < m_numz)
                {
                    Point3D local_centroid = new Point3D(),
                            rotated_centroid = new Point3D();

                    // Compute local value
                    local_centroid.X = m_inc.X / 2.0 + i * m_inc.X;
                    // The centroid is half an increment past the block's lower corner; for inc.Y =
                    // 10 and j = 3 the local Y is 5 + 30 = 35.
                    local_centroid.Y = m_inc.Y / 2.0 + j * m_inc.Y;
                    local_centroid.Z = m_inc.Z / 2.0 + k * m_inc.Z;

                    // Rotate and add origin
                    rotated_centroid.X = local_centroid.X * m_cosrot - local_centroid.Y * m_sinrot;
                    // This is a standard 2D rotation by +m_rot about the local origin; Z is never
                    // rotated, so rotation applies only in the XY plane.
                    rotated_centroid.Y = local_centroid.X * m_sinrot + local_centroid.Y * m_cosrot;
                    rotated_centroid.Z = local_centroid.Z;

                    // Translation comes after rotation because the origin is the rotation pivot;
                    // swapping the order would rotate the origin as well.
                    rotated_centroid.X += m_origin.X;
                    rotated_centroid.Y += m_origin.Y;
                    rotated_centroid.Z += m_origin.Z;

                    // Send back user-centric centroid
                    ct = rotated_centroid;
                    return true;

                }

                return false;

            }

            /// <summary>
            /// Compute I,J,K indices by first subtracting out the block model origin 
            /// </summary>
            /// <param name="pt"> The point to check for </param>
            /// <param name="i"> The index in the x direction </param>
            /// <param name="j"> The index in the y direction </param>
            /// <param name="k"> The index in the z direction </param>
            /// <returns> True if ijk are valid coordinates</returns>
            private bool ComputeIJK(Point3D pt, out int i, out int j, out int k)
            {
                Point3D local_translated = new Point3D();

                // Translate to LOCAL origin
                local_translated.X = pt.X - m_origin.X;
                // Translation must come before the inverse rotation, mirroring the reverse of
                // ComputeCentroid's order.
                local_translated.Y = pt.Y - m_origin.Y;
                local_translated.Z = pt.Z - m_origin.Z;
            
                // Rotate by -theta w.r.t LOCAL origin
                Point3D local_pt = new Point3D();

                // Rotation by -m_rot uses the precomputed inverse terms, undoing the +m_rot
                // rotation used in ComputeCentroid.
                local_pt.X = local_translated.X * m_invcosrot - local_translated.Y * m_invsinrot;
                local_pt.Y = local_translated.X * m_invsinrot + local_translated.Y * m_invcosrot;
                local_pt.Z = local_translated.Z;

                // Collect I,J, K indices
                i = (int)(local_pt.X / m_inc.X);
                // Example: local Y = 35 with inc.Y = 10 gives j = 3.
                j = (int)(local_pt.Y / m_inc.Y);
                k = (int)(local_pt.Z / m_inc.Z);

                // Return a flag if whether these indices are within range
                if (i >= 0 && i < m_numx && j >= 0 && j < m_numy && k >= 0 && k < m_numz)
                    return true;

                return false;

            }

            /// <summary>
            /// Creates a block model and sets position attributes
            /// </summary>
            /// <param name="nx"> The amount of blocks in the x direction </param>
            /// <param name="ny"> The amount of blocks in the y direction </param>
            /// <param name="nz"> The amount of blocks in the z direction </param>
            /// <param name="inc"> The amount each block grows in, in each direction </param>
            /// <param name="origin"> The user-entered origin as the lower-leftmost corner for the block model </param>
            /// <param name="rot"> The rotation angle in XY </param>
            public void Create( int nx, int ny, int nz, Point3D inc, Point3D origin, double rot )
            {
                // Copy our dimensions
                m_numx = nx; m_numy = ny; m_numz = nz;
                // Only the position is stored here; the grid is rebuilt below, so calling Create
                // again discards all blocks and materials.
                m_origin = origin;
                m_inc = inc;
                m_rot = rot;

                // Compute values for quick IJK -> XYZ conversions, inverse conversions.
                m_cosrot = Math.Cos(m_rot);
                m_sinrot = Math.Sin(m_rot);
                // Cos(-r) equals Cos(r) and Sin(-r) equals -Sin(r); both are kept so ComputeIJK
                // reads as the inverse of ComputeCentroid.
                m_invcosrot = Math.Cos(-m_rot);
                m_invsinrot = Math.Sin(-m_rot);

                // Reserve space for materials
                m_materials = new List<string>();

                // Reserve space for blocks
                m_blocks = new List<List<List<BlockPointVerifiedPoint>>>(nx);
                

                // Every cell is filled with an empty point so m_blocks[i][j][k] can be indexed
                // directly for any in-range IJK; a zero count in any direction leaves the grid
                // empty.
                for (int i = 0; i < nx; i++)
                {
                    m_blocks.Add(new List<List<BlockPointVerifiedPoint>>(ny));

                    for (int j = 0; j < ny; j++)
                    {
                        m_blocks[i].Add(new List<BlockPointVerifiedPoint>(nz));

                        for (int k = 0; k < nz; k++)
                        {
                            m_blocks[i][j].Add(new BlockPointVerifiedPoint());
                        }
                    }
                }

                // The epsilon is scaled by both opposite corners so it covers the largest
                // coordinate magnitude on either side of the model.
                AdjustEpsilon(m_origin, ref m_eps);

                // The far corner ignores rotation; it only feeds epsilon scaling, so only its
                // magnitude matters.
                Point3D max_point = new Point3D(m_origin.X + (m_numx * m_inc.X),
                                               m_origin.Y + (m_numy * m_inc.Y),
                                               m_origin.Z + (m_numz * m_inc.Z));
                
                AdjustEpsilon(max_point, ref m_eps);

            }

            /// <summary>
            /// Add a material to the end of the List of materials and return its index
            /// </summary>
            /// <param name="mat"> The material </param>
            /// <returns>The position where it is added in the list of materials</returns>
            private int AddMaterial(ref string mat)
            {
                // This is a linear search, so adding a material costs O(number of materials);
                // duplicate names are stored once.
                int nmat = m_materials.Count;
                for (int i = 0; i < nmat; i++)
                    if (m_materials[i] == mat)
                        return i;

                // Not found ... add it
                m_materials.Add(mat);

                // Return its position
                return m_materials.Count - 1;

            }

            /// <summary>
            /// Add a block position with its material attributes
            /// </summary>
            /// <param name="pt"> The position to modify </param>
            /// <param name="mat"> The material that is located at and added to the block </param>
            /// <returns> True if the block was added properly</returns>
            public bool AddBlock(Point3D pt, string mat)
            {
                int i, j, k;
                // A block is accepted only if its point lies inside the grid; its material then
                // overwrites whatever a previous block in the same cell set.
                if (ComputeIJK(pt, out i, out j, out k))
                {
                    // Find or add the material to our material table.
                    AddMaterial(ref mat);

                    // Set its material ...
                    m_blocks[i][j][k].SetMaterial(mat);
                    return true;
                }

                return false;

            }

            /// <summary>
            /// Retrieve the block material at the index spot.
            /// </summary>
            /// <param name="i"> The index to check in the x-direction</param>
            /// <param name="j"> The index to check in the y-direction</param>
            /// <param name="k"> The index to check in the z-direction</param>
            /// <returns> The material type or a null object</returns>
            private BlockPointVerifiedPoint GetBlock(int i, int j, int k)
            {
                // Cells whose material is still empty count as unset and give null, as do
                // out-of-range indices.
                if ((i >= 0 && i < m_numx) &&
                    (j >= 0 && j < m_numy) &&
                    (k >= 0 && k < m_numz) && 
                    (m_blocks[i][j][k].GetMaterial() != string.Empty))
                {
                    return m_blocks[i][j][k];
                }
                else return null;

            }

            /// <summary>
            /// Grab a material name based on the index
            /// </summary>
            /// <param name="index"> The index to check </param>
            /// <param name="mat">The material that will be modified</param>
            /// <returns>True if the material was correctly retrieved</returns>
            private bool GetMaterialName(int index, ref string mat)
            {
                if (index >= 0 && index < m_materials.Count)
                {
                    mat = m_materials[index];
                    return true;

                }

                return false;

            }

        }
        /// <summary>
        /// This class checks to make sure all blocks have been matched correctly
        /// </summary>
        public class BlockModelVerification
        {
            private IList<MaterialBlock> _blocks;

            /// <summary>
            /// Gets or sets the description of the result
            /// </summary>
            public string log { get; private set; }

            /// <summary>
            /// Checks if the block model is valid and contains valid information
            /// </summary>
            /// <param name="stats"> The block model's attributes to check </param>
            /// <returns> True if block model is valid, false otherwise </returns>
            public bool VerifyBlockModel(BlockModelParameters stats)
            {
                // A missing or empty block list fails immediately, before any grid is built.
                if (_blocks == null || !_blocks.Any() || stats == null)
                {
                    log = "Invalid block model";
                    return false;
                }

                log = "";

                bool passed = true;
                VerificationBlockModel bmod = new VerificationBlockModel();
                // The minimum block sizes are used as the increment and the minimum centroid as
                // the origin, so every block is tested against a uniform grid built from them.
                bmod.Create(stats.NumBlocksI, stats.NumBlocksJ, stats.NumBlocksK,
                    new Point3D(stats.MinBlockSizeI, stats.MinBlockSizeJ, stats.MinBlockSizeK),
                    new Point3D(stats.MinCentroidX, stats.MinCentroidY, stats.MinCentroidZ),
                    stats.RotationInXY);

                int numWrongBlocks = 0;
                foreach (var b in _blocks)
                {
                    var (X, Y, Z) = b.Location;
                    var block_pos_status = bmod.AddBlock(new Point3D(X, Y, Z), b.Material);
                    if (!block_pos_status) 
                    {
                        numWrongBlocks++;
                        // Once one block fails, passed stays false for the rest of the loop.
                        passed = block_pos_status;
                    }
                }

                // Three messages are possible: all pass, all fail, or a count of failures out of
                // the total.
                if (passed) log = string.Format("All {0} blocks conform to entered values", _blocks.Count);
                else if (!passed && numWrongBlocks == _blocks.Count) log = "No blocks conform to the entered values";
                else log = string.Format("{0}/{1} do not conform to the entered values", numWrongBlocks, _blocks.Count);

                return passed;

            }

            /// <summary>
            /// Constructor to set private member variable _blocks to blocks variable
            /// </summary>
            /// <param name="blocks">Material blocks from Block Model</param>
            public BlockModelVerification(IList<MaterialBlock> blocks)
            {
                _blocks = blocks;

            }

        }

}
