/*
 * Translates RF2 integer shape codes to RF3 shape IDs from ShapeData and reports which
 * translations are exact in each direction. The integer is cast to eRF2ShapeType.
 * GetCorrespondingRF3ShapeID picks the target ID, and IsAccurateMappingToRF3 marks the codes whose
 * target is a direct equivalent rather than the Icosphere32 fallback. IsAccurateMappingFromRF3
 * checks the reverse direction against the full ShapeData list. The two RF2-side methods share the
 * 0 to 30 range and must be kept in step when cases change.
 */
using LORRAVIA;
using System;
using System.Linq;

namespace Rocfall3
{
    public class RF2ShapeManager
    {
        /// <summary>
        /// Values are implicit and sequential from 0, so SHAPE_POLY_CUSTOM is 30, the upper bound
        /// used by both mapping methods; inserting or reordering members changes the meaning of
        /// every stored integer after that point.
        /// </summary>
        public enum eRF2ShapeType //This is just a record of the integer
        {
            SHAPE_SPHERE = 0,
            SHAPE_CIRCLE,
            SHAPE_FAT_OVAL,
            SHAPE_OVAL,
            SHAPE_TRIANGLE,
            SHAPE_SQUARE,
            SHAPE_PENTAGON,
            SHAPE_HEXAGON,
            SHAPE_OCTAGON,
            SHAPE_EGG,
            SHAPE_RHOMBUS,
            SHAPE_ELLIPSE_56,
            SHAPE_ELLIPSE_23,
            SHAPE_ELLIPSE_12,
            SHAPE_SE4_11,
            SHAPE_SE4_56,
            SHAPE_SE4_23,
            SHAPE_SE4_12,
            SHAPE_SE6_11,
            SHAPE_SE6_56,
            SHAPE_SE6_23,
            SHAPE_SE6_12,
            SHAPE_POLY_TRIANGLE,
            SHAPE_POLY_SQUARE,
            SHAPE_POLY_PENTAGON,
            SHAPE_POLY_HEXAGON,
            SHAPE_POLY_OCTAGON,
            SHAPE_POLY_RECTANGLE_56,
            SHAPE_POLY_RECTANGLE_23,
            SHAPE_POLY_RECTANGLE_12,
            SHAPE_POLY_CUSTOM,
        }

        public static bool IsAccurateMappingToRF3(int rf2_shape)
        {
            // Codes outside the enum range are never exact, even though GetCorrespondingRF3ShapeID
            // still returns a fallback ID for them.
            if (rf2_shape > 30 || rf2_shape < 0)
                return false;

            // The true set is exactly the codes that GetCorrespondingRF3ShapeID sends to something
            // other than Icosphere32. For example, 22 (SHAPE_POLY_TRIANGLE) maps to Triangle and
            // is exact, while 9 (SHAPE_EGG) maps to Icosphere32 and is not.
            switch ((eRF2ShapeType)rf2_shape)
            {
                //Functions are the same under different names
                case eRF2ShapeType.SHAPE_SPHERE:
                case eRF2ShapeType.SHAPE_TRIANGLE:
                case eRF2ShapeType.SHAPE_SQUARE:
                case eRF2ShapeType.SHAPE_PENTAGON:
                case eRF2ShapeType.SHAPE_HEXAGON:
                case eRF2ShapeType.SHAPE_OCTAGON:
                case eRF2ShapeType.SHAPE_POLY_TRIANGLE:
                case eRF2ShapeType.SHAPE_POLY_SQUARE:
                case eRF2ShapeType.SHAPE_POLY_PENTAGON:
                case eRF2ShapeType.SHAPE_POLY_HEXAGON:
                case eRF2ShapeType.SHAPE_POLY_OCTAGON:
                case eRF2ShapeType.SHAPE_POLY_RECTANGLE_56:
                case eRF2ShapeType.SHAPE_POLY_RECTANGLE_23:
                case eRF2ShapeType.SHAPE_POLY_RECTANGLE_12:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsAccurateMappingFromRF3(String ID)
        {
            // An ID that no ShapeData shape carries is treated as not exact.
            if (!ShapeData.GetAllShapes().Any(s => s.ID == ID))
                return false;

            // None of these four polyhedra appears among the RF2 shape codes, so they report
            // false; every other known ID reports true.
            if (ID == ShapeData.Tetrahedron.ID ||
                ID == ShapeData.Octahedron.ID ||
                ID == ShapeData.Dodecahedron.ID ||
                ID == ShapeData.Icosahedron.ID)
                return false;

            return true;
        }
        
        public static String GetCorrespondingRF3ShapeID(int rf2_shape)
        {
            // Codes above 30 fall back to Sphere, but negative codes are not caught here and reach
            // the default branch instead. For example, 31 returns Sphere.ID while -1 returns
            // Icosphere32.ID.
            if (rf2_shape > 30)
                return ShapeData.Sphere.ID;

            switch ((eRF2ShapeType)rf2_shape)
            {
                case eRF2ShapeType.SHAPE_SPHERE:
                    return ShapeData.Sphere.ID;

                //Functions are outside of spherical icosphere world so these are the closest mappings.
                case eRF2ShapeType.SHAPE_CIRCLE:
                case eRF2ShapeType.SHAPE_FAT_OVAL:
                case eRF2ShapeType.SHAPE_OVAL:
                case eRF2ShapeType.SHAPE_EGG:
                case eRF2ShapeType.SHAPE_RHOMBUS:
                case eRF2ShapeType.SHAPE_ELLIPSE_56:
                case eRF2ShapeType.SHAPE_ELLIPSE_23:
                case eRF2ShapeType.SHAPE_ELLIPSE_12:
                case eRF2ShapeType.SHAPE_SE4_11:
                case eRF2ShapeType.SHAPE_SE4_56:
                case eRF2ShapeType.SHAPE_SE4_23:
                case eRF2ShapeType.SHAPE_SE4_12:
                case eRF2ShapeType.SHAPE_SE6_11:
                case eRF2ShapeType.SHAPE_SE6_56:
                case eRF2ShapeType.SHAPE_SE6_23:
                case eRF2ShapeType.SHAPE_SE6_12:
                case eRF2ShapeType.SHAPE_POLY_CUSTOM:
                    // Every curved or custom RF2 shape collapses to the same Icosphere32 ID, so
                    // the original shape cannot be recovered from the result.
                    return ShapeData.Icosphere32.ID;

                //Functions are the same under different names.
                case eRF2ShapeType.SHAPE_TRIANGLE:
                case eRF2ShapeType.SHAPE_POLY_TRIANGLE:
                    return ShapeData.Triangle.ID;

                case eRF2ShapeType.SHAPE_SQUARE:
                case eRF2ShapeType.SHAPE_POLY_SQUARE:
                    return ShapeData.Square.ID;

                case eRF2ShapeType.SHAPE_PENTAGON:
                case eRF2ShapeType.SHAPE_POLY_PENTAGON:
                    return ShapeData.Pentagon.ID;

                case eRF2ShapeType.SHAPE_HEXAGON:
                case eRF2ShapeType.SHAPE_POLY_HEXAGON:
                    return ShapeData.Hexagon.ID;

                case eRF2ShapeType.SHAPE_OCTAGON:
                case eRF2ShapeType.SHAPE_POLY_OCTAGON:
                    return ShapeData.Octagon.ID;

                // Each rectangle aspect variant has its own RF3 ID, unlike the curved shapes,
                // which all share one.
                case eRF2ShapeType.SHAPE_POLY_RECTANGLE_56:
                    return ShapeData.Rectangle56.ID;

                case eRF2ShapeType.SHAPE_POLY_RECTANGLE_23:
                    return ShapeData.Rectangle23.ID;

                case eRF2ShapeType.SHAPE_POLY_RECTANGLE_12:
                    return ShapeData.Rectangle12.ID;

                default:
                    // Only reached for negative codes, since every value from 0 to 30 has an
                    // explicit case above.
                    return ShapeData.Icosphere32.ID;
            }
        }
    }
}
