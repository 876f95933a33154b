// Stand-in for RS2Interop.RS2StrengthCriteriaTypes (the 2D program's strength criterion codes,
// native wrapper not in this source): the members the planar-section exporter writes.
namespace RS2Interop
{
    public enum RS2StrengthCriteriaTypes
    {
        MOHR_COULOMB,
        HOEK_BROWN,
        DRUCKER_PRAGER,
        GENERALIZED_HOEK_BROWN,
        CAM_CLAY,
        MODIFIED_CAM_CLAY,
        DISCRETE_FUNCTION,
        MOHR_COULOMB_WITH_CAP,
        SOFTENING_HARDENING_MODEL,
        BOUNDING_SURFACE_PLASTICITY,
        MANZARI_AND_DAFALIAS,
        JOINTED_MOHR_COULOMB,
        JOINTED_GENERALIZED_HOEK_BROWN,
        ANISOTROPIC_STRENGTH,
        BARCELONA_BASIC,
        BARTON_BANDIS,
        POWER_CURVE,
        CH_SOIL,
        CY_SOIL,
        DOUBLE_YIELD,
        HARDENING_SOIL,
        HARDENING_SOIL_SMALL_STRAIN_STIFFNESS,
        SOFT_SOIL,
        SOFT_SOIL_CREEP,
        SWELLING_ROCK,
        HYPERBOLIC,
        VERTICAL_STRESS_RATIO,
        SHANSEP,
        SHEAR_NORMAL_FUNCTION,
        SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR,
        NORSAND_RS
    }
}
