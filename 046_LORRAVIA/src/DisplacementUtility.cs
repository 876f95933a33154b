using devDept.Geometry;

using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Helpers that choose displacement presets from geometry directions.
    /// </summary>
    public class DisplacementUtility
    {
        /// <summary>
        /// Recommendation for applying displacements along a face
        /// The face should only be fixed along the axis the face is normal to
        /// Isometric view units are part of the global coords not local coords
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static DisplacementType GetAxialDisplacementTypes(Vector3D input)
        {
            // Builds the result by OR-ing presets, so DisplacementType is used as bit flags and
            // FREE_XYZ must be the empty set for this to work.
            DisplacementType dt = DisplacementType.FREE_XYZ;
            if (input != null)
            {
                // Any non-zero component along an axis restrains that axis; e.g. a normal along
                // (1,1,0) gives X and Y restrained, Z free.
                if (!Vector3D.AreOrthogonal(input, Vector3D.AxisX))
                {
                    dt |= DisplacementType.RESTRAIN_X;
                }
                if (!Vector3D.AreOrthogonal(input, Vector3D.AxisY))
                {
                    dt |= DisplacementType.RESTRAIN_Y;
                }
                if (!Vector3D.AreOrthogonal(input, Vector3D.AxisZ))
                {
                    dt |= DisplacementType.RESTRAIN_Z;
                }
            }
            return dt;
        }
        /// <summary>
        /// An axis parallel to Z restrains all three axes; any other axis restrains only X and Y.
        /// Null gives FREE_XYZ.
        /// </summary>
        public static DisplacementType GetRotationDisplacementTypes(Vector3D input)
        {
            DisplacementType dt = DisplacementType.FREE_XYZ;
            if (input != null)
            {
                dt = Vector3D.AreParallel(input, Vector3D.AxisZ) ? DisplacementType.RESTRAIN_XYZ : DisplacementType.RESTRAIN_XY;
            }
            return dt;
        }
        /// <summary>
        /// Union of all restraints in the list; a null or empty list gives FREE_XYZ.
        /// </summary>
        public static DisplacementType CombinedDisplacement(IList<DisplacementType> input)
        {
            DisplacementType dt = DisplacementType.FREE_XYZ;
            if (input != null)
            {
                foreach (var type in input)
                {
                    dt |= type;
                }
            }
            return dt;
        }
    }
}
