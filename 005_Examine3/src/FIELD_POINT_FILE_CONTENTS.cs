/*
 * Names the column positions of a field point file, so each integer value is the index of one
 * column: node id, coordinates, displacements, stress components, principal stresses or the yield
 * flag.
 */
namespace Examine3
{
    /// <summary>
    /// The columns stored in a field point file.
    /// </summary>
    public enum FIELD_POINT_FILE_CONTENTS : int
    {
        NODE_ID = 0,
        NODE_X = 1,
        NODE_Y = 2,
        NODE_Z = 3,
        DISPLACEMENT_X = 4,
        DISPLACEMENT_Y = 5,
        DISPLACEMENT_Z = 6,
        UNKNOWN_X = 7,
        UNKNOWN_Y = 8,
        UNKNOWN_Z = 9,
        SIGMA_XX = 10,
        SIGMA_YY = 11,
        SIGMA_ZZ = 12,
        SIGMA_XY = 13,
        SIGMA_YZ = 14,
        SIGMA_XZ = 15,
        SIGMA_1 = 16,
        SIGMA_2 = 17,
        SIGMA_3 = 18,
        NODE_YIELDED = 19,
        /// <summary>
        /// UNDEFINED follows the last named column, NODE_YIELDED at 19.
        /// </summary>
        UNDEFINED = 20,
    }
}
