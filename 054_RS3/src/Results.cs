/*
 * Collects the shared vocabulary for stored analysis results. It covers material kinds with their
 * display names, icons and unit strings, and a fixed catalogue of solid variables with short
 * labels, categories, long names and units. It also lists which of those variables each strength
 * or stiffness model exposes. Methods taking a Material and a data type switch on the material and
 * forward to the per-material ResultsXxxMetaData classes. The label array and the
 * UserDataSolidVars enum line up by index, and the static constructor builds the reverse label
 * dictionary from that array. The rest builds file names under a per-model results folder and
 * scans engine.log for unfinished or non-converged stages, which getComputeProblemString merges
 * into one message.
 */
using Alphaleonis.Win32.Filesystem;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace RS3
{
    /// <summary>
    /// Holds only static members. Because a static constructor is declared, the field initializers
    /// and then the constructor body run before the first use of any member, so
    /// USER_DATA_VAR_LABEL_TO_TYPE is already filled whenever a method reads it.
    /// </summary>
    public static class Results
    {
        /// <summary>
        /// Display names in Material enum order, so MATERIAL_NAMES[(int)m] names m, and the seven
        /// entries match NUM_MATERIALS. For JOINTS and DYNAMIC the text here ("Joints", "Dynamic")
        /// differs from MaterialTypeToMaterialName, so MaterialNameToMaterialType returns
        /// NUM_MATERIALS for those two entries.
        /// </summary>
        public static readonly string[] MATERIAL_NAMES = new string[] { "Solids", "Liners", "Joints", "Bolts", "Springs", "Beams & Piles", "Dynamic" };
        /// <summary>
        /// The four support element kinds: bolts, beams, joints and liners. A HashSet gives
        /// constant-time membership tests. readonly fixes only the reference, so the set's contents
        /// can still be changed through this field.
        /// </summary>
        public static readonly HashSet<Material> SupportMaterials = new HashSet<Material>() { Material.BOLTS, Material.BEAMS, Material.JOINTS, Material.LINERS };
        public static readonly int MAX_NUM_SOLID_USER_DATA_TYPES = 20;
        public static readonly int MAX_NUM_BOLT_USER_DATA_TYPES = 20;
        /// <summary>
        /// Short variable labels indexed by UserDataSolidVars value: USER_DATA_VAR_LABELS[(int)v]
        /// is the label of v. For example SIGMA_1 (0) is "s1" and DISP_X (23) is "dx". The static
        /// constructor reads indexes 0 to NUM_VARS - 1 into a dictionary, so the array needs at
        /// least NUM_VARS entries and they must all differ. Inserting or removing a label shifts
        /// the label of every later variable.
        /// </summary>
        public static readonly string[] USER_DATA_VAR_LABELS = new string[] { "s1", "s2", "s3", "mean", "dev", "sxx", "syy", "szz", "sxy", "syz", "sxz",
            "ts1", "ts2", "ts3", "tmean", "tdev", "tsxx", "tsyy", "tszz", "tsxy", "tsyz", "tsxz", "yp", "dx", "dy", "dz", "dt", "sf", "uw", "x", "y", "z",
            "ppe", "ppt", "ph", "th", "disx", "disy", "disz", "dist", "ix", "iy", "iz", "it", "sd", "gmw", "permx", "permy", "permz", "por", "voidr", "k",
            "k1", "k2k1", "k3k1", "mv", "wcs", "wcr", "psi", "bpres", "fxa", "fxb", "fxc", "aep", "ga", "gn", "vga", "vgn", "vgm", "pfa", "rfa", "pcoh", "rcoh",
            "tens", "rtens", "dila", "ussa", "aev", "comp", "pmb", "rmb", "ps", "rs", "dilp", "pq", "rq", "pk", "rk", "pa", "ra", "mi", "tensc", "cssm", "n", "gam",
            "kappa", "ocr", "pcs", "lambda", "ims", "lk", "sv", "alfaf", "minbm", "kts", "kaps", "r", "beta", "rms", "apres", "mtc", "mcsl", "h0p", "chitc", "nvol",
            "hy", "psi0", "alt", "fbm", "cfa", "hard", "pmr", "pt", "csm", "c", "lc", "e0p", "xi", "ysm", "h0", "ch", "nb", "a0p", "nd", "zmax", "cz", "a1", "a2",
            "b1", "b2", "nax", "nay", "naz", "pcoh1", "pcoh2", "rcoh1", "rcoh2", "pfa1", "pfa2", "rfa1", "rfa2", "dila1", "dila2", "phir", "jrc", "jcs", "dilr",
            "pb", "rb", "pc", "rc", "pd", "rd", "wav", "rwav", "pm", "rm", "maxss", "rmaxss", "vsr", "rvsr", "minss", "rminss", "faf", "fr", "fanc",
            "cvfa", "alfa", "nccp", "e0", "demax", "k0", "ocrs", "mu", "a0", "aplast", "aelast", "mpvs", "kswn", "kswt", "mssn", "msst", "mss", "sigma",
            "yml", "ymu", "ryml", "rymu", "prl", "pru", "pr", "gl", "gu", "g", "ym13l", "ym13u", "ym1l", "ym1u", "ym2l", "ym2u", "ym3l", "ym3u", "pr12l", "pr12u",
            "pr13l", "pr13u", "pr23l", "pr23u", "g12l", "g12u", "g13l", "g13u", "g23l", "g23u", "ed1xl", "ed1xu", "ed1yl", "ed1yu", "ed1zl", "ed1zu", "ed2xl",
            "ed2xu", "ed2yl", "ed2yu", "ed2zl", "ed2zu", "ed3xl", "ed3xu", "ed3yl", "ed3yu", "ed3zl", "ed3zu", "modu", "bulk", "expn", "expm", "atmp", "fail",
            "umod", "initel", "initeu", "alphal", "alphau", "prefl", "prefu", "apl", "apu", "bpl", "bpu", "mpl", "mpu", "gmaxl", "gmaxu", "gyl", "gyu", "rpl",
            "rpu", "grp", "presg", "mode", "ming", "g0", "v", "patm", "ivr", "gref", "ng", "kref", "mk", "rpres", "kri", "cyrk", "eref50", "eroed", "erefur", "m",
            "plim", "g0ref", "g07", "bdx", "bdy", "bdz", "emt", "emn", "prob", "prib", "evol", "emax", "e1", "e2", "e3", "exx", "eyy", "ezz", "exy", "eyz", "exz", "mq" };

        /// <summary>
        /// Reverse lookup from a bare label to its variable, paired with DataStageType.THIS and
        /// filled by the static constructor. The 'r' and 'd' prefixed forms built by
        /// userDataVarTypeToLabel are not added as keys here.
        /// </summary>
        public static readonly Dictionary<string, Tuple<UserDataSolidVars, DataStageType>> USER_DATA_VAR_LABEL_TO_TYPE = new Dictionary<string, Tuple<UserDataSolidVars, DataStageType>>();
        public static readonly LORRAVIA.UserDataDetails userDataInfo = new LORRAVIA.UserDataDetails();

        /// <summary>
        /// File name prefixes indexed by FileTypes, with fourteen entries to match
        /// FileTypes.NUM_TYPES. getInterstageSrfFilename uses SRF_ALL ("srf") and
        /// getResultsMiscFilename uses MISC ("misc"). Reordering this array or the enum changes the
        /// file names read and written on disk.
        /// </summary>
        public static readonly string[] RESULTS_FILE_PREFIXES = new string[] { "srf", "misc", "solids-all", "gw-all", "solids", "gw", "interface", "plates",
            "joints", "bolts", "interfacebolts", "beams", "embeddedinterface", "dynamic" };

		/// <summary>
		/// Results file version numbers named after the content they mark, rising from 1.1 to 1.14.
		/// They are plain static fields rather than const, so every read takes the field's current
		/// value.
		/// </summary>
		public static double RESULTS_FILE_VERSION_WITH_ENGINE_VERSION = 1.1;
		public static double RESULTS_FILE_VERSION_WITH_BINARY_LINER_RESULTS = 1.11;
		public static double RESULTS_FILE_VERSION_WITH_BINARY_JOINT_RESULTS = 1.12;
		public static double RESULTS_FILE_VERSION_WITH_BINARY_BOLT_RESULTS = 1.13;
		public static double RESULTS_FILE_VERSION_WITH_BINARY_BFP_RESULTS = 1.14;

		// all in terms of results
		// we aren't going to call them user data to keep this naming distinction between results user data and input data
		public enum UserDataSolidVars
        {
            // stress
            SIGMA_1 = 0,
            /// <summary>
            /// Members are numbered from 0 without gaps up to MESH_QUALITY (307), so NUM_VARS is
            /// 308 and serves as the count. The loops in this class cast every integer below it
            /// back to a member, and the same integer indexes USER_DATA_VAR_LABELS.
            /// </summary>
            SIGMA_2 = 1,
            SIGMA_3 = 2,
            STRESS_MEAN = 3,
            STRESS_DEV = 4,
            SIGMA_XX = 5,
            SIGMA_YY = 6,
            SIGMA_ZZ = 7,
            SIGMA_XY = 8,
            SIGMA_YZ = 9,
            SIGMA_XZ = 10,
            SIGMA_1_TOT = 11,
            SIGMA_2_TOT = 12,
            SIGMA_3_TOT = 13,
            STRESS_MEAN_TOT = 14,
            STRESS_DEVIATORIC_TOT = 15,
            SIGMA_XX_TOT = 16,
            SIGMA_YY_TOT = 17,
            SIGMA_ZZ_TOT = 18,
            SIGMA_YZ_TOT = 19,
            SIGMA_XZ_TOT = 20,
            SIGMA_XY_TOT = 21,
            ELEMENT_YIELDS = 22,
            DISP_X = 23,
            DISP_Y = 24,
            DISP_Z = 25,
            DISP_TOTAL = 26,
            STRENGTH_FACTOR = 27,
            /// <summary>
            /// This value and the three location values after it are the only variables placed in
            /// two categories, STRESS and MISC. They therefore appear in the category lists for
            /// both.
            /// </summary>
            MAT_UNIT_WEIGHT = 28,
            LOC_X = 29,
            LOC_Y = 30,
            LOC_Z = 31,
            /// <summary>
            /// Although grouped here with stress, the pore pressure, head, flux, gradient and
            /// saturation values from here through SATURATION_DEGREE are categorized as GW by
            /// getUserDataVarCategory.
            /// </summary>
            PWP_EXCESS = 32,
            PWP_TOTAL = 33,
            PRESSURE_HEAD = 34,
            TOTAL_HEAD = 35,
            FLUX_X = 36,
            FLUX_Y = 37,
            FLUX_Z = 38,
            FLUX_TOTAL = 39,
            GRAD_X = 40,
            GRAD_Y = 41,
            GRAD_Z = 42,
            GRAD_TOTAL = 43,
            SATURATION_DEGREE = 44,
            // GW Parameters
            WATER_UNIT_WEIGHT = 45,
            PERM_X = 46,
            PERM_Y = 47,
            PERM_Z = 48,
            POROSITY = 49,
            VOID_RATIO = 50,
            K = 51,
            K1 = 52,
            K2_K1 = 53,
            K3_K1 = 54,
            MV = 55,
            WC_SAT = 56,
            WC_RES = 57,
            PORE_SIZE_IND = 58,
            BUBBLING_PRESSURE = 59,
            FRED_XING_A = 60,
            FRED_XING_B = 61,
            FRED_XING_C = 62,
            AIR_ENTRY_PRESSURE = 63,
            GARDNER_A = 64,
            GARDNER_N = 65,
            VAN_GENUCHTEN_ALPHA = 66,
            VAN_GENUCHTEN_N = 67,
            VAN_GENUCHTEN_M = 68,
            // strength
            PEAK_FRIC_ANGLE = 69,
            RES_FRIC_ANGLE = 70,
            PEAK_COHESION = 71,
            RES_COHESION = 72,
            TENSILE_STRENGTH = 73,
            RES_TENSILE_STRENGTH = 74,
            DILATION_ANGLE = 75,
            UNSATURATED_SHEAR_STRENGTH_ANGLE = 76,
            AIR_ENTRY_VALUE = 77,
            COMPRESSIVE_STRENGTH = 78,
            PEAK_MB = 79,
            RES_MB = 80,
            PEAK_S = 81,
            RES_S = 82,
            DILATION_PARAMETER = 83,
            PEAK_DRUCKER_PRAGER_Q = 84,
            RES_DRUCKER_PRAGER_Q = 85,
            PEAK_DRUCKER_PRAGER_K = 86,
            RES_DRUCKER_PRAGER_K = 87,
            PEAK_A = 88,
            RES_A = 89,
            MI = 90,
            TENSILE_CUTOFF = 91,
            CRITICAL_STATE_SLOPE = 92,
            N_PARAMETER = 93,
            GAMMA = 94,
            KAPPA = 95,
            OVERCONSOLIDATION_RATIO = 96,
            PRECONSOLIDATION_STRESS = 97,
            LAMBDA = 98,
            INITIAL_MEAN_STRESS = 99,
            LAMBDA_KAPPA = 100,
            SPECIFIC_VOL = 101,
            ALFA_FACTOR = 102,
            MIN_BULK_MODULUS = 103,
            K_TENSION_SUCTION = 104,
            KAPPA_SUCTION = 105,
            R_PARAMETER = 106,
            BETA = 107,
            REF_MEAN_STRESS = 108,
            ATM_PRESSURE = 109,
            CRITICAL_FRIC_RATIO = 110,
            SLOPE_CSL = 111,
            PLASTIC_HARDENING_MOD = 112,
            DILATION_COEF = 113,
            VOL_COUPLING_COEF = 114,
            CHANGE_HARDENING_MOD = 115,
            INIT_STATE = 116,
            ALTITUDE_CSL = 117,
            FLUID_BULK_MOD = 118,
            CRITICAL_FRIC_ANGLE = 119,
            HARDENING_PROPERTY = 120,
            PLASTIC_MOD_RATIO = 121,
            POWER_TERM = 122,
            CRITICAL_STATE_M = 123,
            C_PARAMETER = 124,
            LAMBDA_C = 125,
            E0_PARAMETER = 126,
            XI_PARAMETER = 127,
            YIELD_SURFACE_M = 128,
            H0_PARAMETER = 129,
            CH_PARAMETER = 130,
            NB_PARAMETER = 131,
            A0_PARAMETER = 132,
            ND_PARAMETER = 133,
            Z_MAX = 134,
            CZ_PARAMETER = 135,
            A1_PARAMETER = 136,
            A2_PARAMETER = 137,
            B1_PARAMETER = 138,
            B2_PARAMETER = 139,
            NORMAL_ANISOTROPIC_X = 140,
            NORMAL_ANISOTROPIC_Y = 141,
            NORMAL_ANISOTROPIC_Z = 142,
            PEAK_COHESION_1 = 143,
            PEAK_COHESION_2 = 144,
            RES_COHESION_1 = 145,
            RES_COHESION_2 = 146,
            PEAK_FRIC_ANGLE_1 = 147,
            PEAK_FRIC_ANGLE_2 = 148,
            RES_FRIC_ANGLE_1 = 149,
            RES_FRIC_ANGLE_2 = 150,
            DILATION_ANGLE_1 = 151,
            DILATION_ANGLE_2 = 152,
            PHI_R = 153,
            JRC = 154,
            JCS = 155,
            DILATION_RATIO = 156,
            PEAK_B = 157,
            RES_B = 158,
            PEAK_C = 159,
            RES_C = 160,
            PEAK_D = 161,
            RES_D = 162,
            WAVINESS = 163,
            RES_WAVINESS = 164,
            PEAK_M = 165,
            RES_M = 166,
            MAX_SHEAR_STRENGTH = 167,
            RES_SHEAR_STRENGTH = 168,
            VERTICAL_STRESS_RATIO = 169,
            RES_VERTICAL_STRESS_RATIO = 170,
            MIN_SHEAR_STRENGTH = 171,
            RES_MIN_SHEAR_STRENGTH = 172,
            FRIC_ANGLE_FAILURE = 173,
            FAIL_RATIO = 174,
            FRIC_ANGLE_NORM_CONS = 175,
            CONST_VOL_FRIC_ANGLE = 176,
            ALFA_CAP = 177,
            NORM_CONS_CAP_PRESSURE = 178,
            E_0 = 179,
            E_MAX = 180,
            K0_NORM_CONSOLIDATION = 181,
            OCR_STRESS = 182,
            MU = 183,
            A0 = 184,
            A_PLASTIC = 185,
            A_ELASTIC = 186,
            MAX_PLASTIC_VOL_STRAIN = 187,
            K_SWELL_NORMAL = 188,
            K_SWELL_TANGENTIAL = 189,
            MAX_SWELL_STRESS_NORMAL = 190,
            MAX_SWELL_STRESS_TANGENTIAL = 191,
            MIN_SWELL_STRESS = 192,
            SIGMA_COUPLING = 193,
            // stiffness
            YOUNGS_MODULUS_L = 194,
            YOUNGS_MODULUS_U = 195,
            RES_YOUNGS_MODULUS_L = 196,
            RES_YOUNGS_MODULUS_U = 197,
            POISSONS_RATIO_L = 198,
            POISSONS_RATIO_U = 199,
            POISSONS_RATIO = 200,
            SHEAR_MODULUS_L = 201,
            SHEAR_MODULUS_U = 202,
            SHEAR_MODULUS = 203,
            YOUNGS_MODULUS_13_L = 204,
            YOUNGS_MODULUS_13_U = 205,
            YOUNGS_MODULUS_1_L = 206,
            YOUNGS_MODULUS_1_U = 207,
            YOUNGS_MODULUS_2_L = 208,
            YOUNGS_MODULUS_2_U = 209,
            YOUNGS_MODULUS_3_L = 210,
            YOUNGS_MODULUS_3_U = 211,
            POISSONS_RATIO_12_L = 212,
            POISSONS_RATIO_12_U = 213,
            POISSONS_RATIO_13_L = 214,
            POISSONS_RATIO_13_U = 215,
            POISSONS_RATIO_23_L = 216,
            POISSONS_RATIO_23_U = 217,
            SHEAR_MODULUS_12_L = 218,
            SHEAR_MODULUS_12_U = 219,
            SHEAR_MODULUS_13_L = 220,
            SHEAR_MODULUS_13_U = 221,
            SHEAR_MODULUS_23_L = 222,
            SHEAR_MODULUS_23_U = 223,
            EVEC_1_X_L = 224,
            EVEC_1_X_U = 225,
            EVEC_1_Y_L = 226,
            EVEC_1_Y_U = 227,
            EVEC_1_Z_L = 228,
            EVEC_1_Z_U = 229,
            EVEC_2_X_L = 230,
            EVEC_2_X_U = 231,
            EVEC_2_Y_L = 232,
            EVEC_2_Y_U = 233,
            EVEC_2_Z_L = 234,
            EVEC_2_Z_U = 235,
            EVEC_3_X_L = 236,
            EVEC_3_X_U = 237,
            EVEC_3_Y_L = 238,
            EVEC_3_Y_U = 239,
            EVEC_3_Z_L = 240,
            EVEC_3_Z_U = 241,
            MODULUS_NUMBER = 242,
            BULK_MODULUS = 243,
            MODULUS_EXP_N = 244,
            BULK_MODULUS_EXP_M = 245,
            ATMOSPHERIC_PRESSURE = 246,
            FAILURE_RATIO = 247,
            UNLOADING_MODULUS_NUMBER = 248,
            INITIAL_E_L = 249,
            INITIAL_E_U = 250,
            ALPHA_L = 251,
            ALPHA_U = 252,
            PREF_L = 253,
            PREF_U = 254,
            A_PARAMETER_L = 255,
            A_PARAMETER_U = 256,
            B_PARAMETER_L = 257,
            B_PARAMETER_U = 258,
            M_PARAMETER_L = 259,
            M_PARAMETER_U = 260,
            GAMMA_MAX_L = 261,
            GAMMA_MAX_U = 262,
            GAMMA_Y_L = 263,
            GAMMA_Y_U = 264,
            R_PARAMETER_L = 265,
            R_PARAMETER_U = 266,
            SHEAR_MODULUS_REF_PRESSURE = 267,
            REF_PRESSURE_FOR_G = 268,
            MODULUS_EXPONENT = 269,
            MIN_SHEAR_MODULUS = 270,
            G0_PARAMETER = 271,
            V_PARAMETER = 272,
            PATM_PARAMETER = 273,
            INITIAL_VOID_RATIO = 274,
            G_REF = 275,
            N_G = 276,
            K_REF = 277,
            M_K = 278,
            REF_PRESSURE = 279,
            K_REF_ISO = 280,
            R_K = 281,
            E_REF_50 = 282,
            E_REF_OED = 283,
            E_REF_UR = 284,
            M = 285,
            P_LIMIT = 286,
            G0_REF = 287,
            GAMMA_07 = 288,
            NORMAL_BEDDING_X = 289,
            NORMAL_BEDDING_Y = 290,
            NORMAL_BEDDING_Z = 291,
            ELASTIC_MOD_TANGENTIAL = 292,
            ELASTIC_MOD_NORMAL = 293,
            POISSONS_RATIO_OUT_BEDDING = 294,
            POISSONS_RATIO_IN_BEDDING = 295,
            // strain
            STRAIN_VOLUMETRIC = 296,
            STRAIN_SHEAR_MAX = 297,
            STRAIN_P_MAJOR = 298,
            STRAIN_P_MEAN = 299,
            STRAIN_P_MINOR = 300,
            STRAIN_XX = 301,
            STRAIN_YY = 302,
            STRAIN_ZZ = 303,
            STRAIN_XY = 304,
            STRAIN_YZ = 305,
            STRAIN_XZ = 306,
            /// <summary>
            /// The only variable whose sole category is MISC. As the last numbered member it fixes
            /// NUM_VARS at 308.
            /// </summary>
            MESH_QUALITY = 307,
            // others
            NUM_VARS
        }

        /// <summary>
        /// Categories returned by getUserDataVarCategory; one variable can belong to more than one.
        /// MISC holds the material unit weight, the three location values and mesh quality.
        /// </summary>
        public enum UserDataSolidVarCategories
        {
            STRESS = 0,
            GW = 1,
            STRENGTH = 2,
            ELASTIC = 3,
            STRAIN = 4,
            MISC = 5
        }
        /// <summary>
        /// Selects which stage a label refers to: THIS leaves the label bare, REF prefixes 'r' and
        /// DIFF prefixes 'd' in userDataVarTypeToLabel.
        /// </summary>
        public enum DataStageType
        {
            THIS = 0,
            REF = 1,
            DIFF = 2,
        }

        /// <summary>
        /// Returns the display name for a material, or null for NUM_MATERIALS or any value without
        /// a case. JOINTS yields "Interfaces &amp; Joints" and DYNAMIC yields "Dynamics".
        /// MaterialNameToMaterialType accepts exactly these strings, so the two methods round-trip.
        /// </summary>
        public static string MaterialTypeToMaterialName(Material material)
        {
            string materialName = null;
            switch (material)
                {
                    case Material.SOLIDS:
                        materialName = "Solids";
                        break;
                    case Material.BOLTS:
                        materialName = "Bolts";
                        break;
                    case Material.SPRINGS:
                        materialName = "Springs";
                        break;
                    case Material.BEAMS:
                        materialName = "Beams & Piles";
                        break;
                    case Material.LINERS:
                        materialName = "Liners";
                        break;
                    case Material.JOINTS:
                        materialName = "Interfaces & Joints";
                        break;
                    case Material.DYNAMIC:
                        materialName = "Dynamics";
                        break;
                }
            return materialName;
        }

        /// <summary>
        /// Inverse of MaterialTypeToMaterialName, matching the whole string exactly and case
        /// sensitively. Any other text, including null, leaves the NUM_MATERIALS sentinel; a null
        /// string matches no case and does not throw. For example "Interfaces &amp; Joints" gives
        /// JOINTS, while "Joints" from MATERIAL_NAMES gives NUM_MATERIALS.
        /// </summary>
        public static Material MaterialNameToMaterialType(string name)
        {
            // NUM_MATERIALS doubles as the not-found result, so callers test for it instead of
            // catching an exception.
            Material material = Material.NUM_MATERIALS;
            switch (name)
            {
                case ("Solids"):
                    material = Material.SOLIDS;
                    break;
                case ("Bolts"):
                    material = Material.BOLTS;
                    break;
                case ("Springs"):
                    material = Material.SPRINGS;
                    break;
                case ("Beams & Piles"):
                    material = Material.BEAMS;
                    break;
                case ("Liners"):
                    material = Material.LINERS;
                    break;
                case ("Interfaces & Joints"):
                    material = Material.JOINTS;
                    break;
                case ("Dynamics"):
                    material = Material.DYNAMIC;
                    break;
            }
            return material;
        }

        /// <summary>
        /// Builds an icon resource path by appending a file name to the results icon folder. For
        /// example SOLIDS gives "/RS3/Icons/results/results_material_solids.ico". SPRINGS takes an
        /// icon from the loads folder instead, and DYNAMIC, NUM_MATERIALS or any other value gives
        /// an empty string.
        /// </summary>
        public static string MaterialTypeToIcon(Material material)
        {
            string icon = "/RS3/Icons/results/";
            switch (material)
            {
                case Results.Material.SOLIDS:
                    icon += "results_material_solids.ico";
                    break;
                    case Results.Material.LINERS:
                    icon += "results_material_liners.ico";
                    break;
                case Results.Material.JOINTS:
                    icon += "results_material_interfaces.ico";
                    break;
                case Results.Material.BOLTS:
                    icon += "results_material_bolts.ico";
                    break;
                case Results.Material.SPRINGS:
                        // Assigns rather than appends, which replaces the results folder prefix
                        // with the loads folder path.
                        icon = "/RS3/Icons/loads/spring.ico";
                        break;
                    case Results.Material.BEAMS:
                        icon += "results_material_beams_forepoles_piles.ico";
                        break;
                // Clears the prefix as well, so an unmatched material returns "" rather than the
                // bare folder path.
                default:
                    icon = "";
                    break;
            }
            return icon;
        }

        /// <summary>
        /// Returns a result type's display name for a material, optionally followed by its units.
        /// The ulong datatype is cast to the enum of that material's metadata class, so the same
        /// number means a different quantity for each material. A material with no case leaves the
        /// name empty; with include_units the result is then a single space followed by
        /// DataTypeUnits' output, which is also empty for such a material.
        /// </summary>
        public static string DataTypeToName(Material material, ulong datatype, LORRAVIA.Units units, bool include_units)
        {
            string name = "";
            switch (material)
            {
                // DYNAMIC results are named through the solid data type enum, so dynamic data
                // types share the solid numbering.
                case Results.Material.SOLIDS:
                case Results.Material.DYNAMIC:
                    name = ResultsSolidsMetaData.predefinedSolidDataTypeToName((ResultsSolidsMetaData.SOLID_DATA_TYPES)datatype, false, null);
                    break;
                case Results.Material.BOLTS:
                    name = ResultsBoltsMetaData.predefinedBoltDataTypeToName((ResultsBoltsMetaData.BOLT_DATA_TYPES)datatype, false, null);
                    break;
                case Results.Material.SPRINGS:
                    name = ResultsSolidsMetaData.predefinedSpringDataTypeToName((ResultsSolidsMetaData.SPRING_DATA_TYPES)datatype, false, null);
                    break;
                case Results.Material.BEAMS:
                    name = ResultsBeamsForepolesPilesMetaData.predefinedBFPDataTypeToName((ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES)datatype, false, null);
                    break;
                case Results.Material.LINERS:
                    name = ResultsLinersMetaData.predefinedLinerDataTypeToName((ResultsLinersMetaData.LINER_DATA_TYPES)datatype, false, null);
                    break;
                case Results.Material.JOINTS:
                    name = ResultsJointsMetaData.predefinedJointDataTypeToName((ResultsJointsMetaData.JOINT_DATA_TYPES)datatype, false, null);
                    break;
            }

            // add units
            if (include_units)
            {
                // Joins the two parts with one space and asks for bracketed short labels, so the
                // units follow the name on the same line.
                name = name + " " + DataTypeUnits(material, datatype, units, true, LORRAVIA.Units.LabelLength.SHORT);
            }
            return name;
        }

        /// <summary>
        /// Returns the unit string for a material's result type by forwarding to that material's
        /// metadata class with the same bracket and label-length options. The defaults are brackets
        /// on and short labels. SOLIDS and DYNAMIC share the solid routine, and a material with no
        /// case returns an empty string.
        /// </summary>
        public static string DataTypeUnits(Material material, ulong dataType, LORRAVIA.Units units, bool include_brackets = true, LORRAVIA.Units.LabelLength label_length = LORRAVIA.Units.LabelLength.SHORT)
        {
            string unit_string = "";
            switch (material)
            {
                case Results.Material.SOLIDS:
                    unit_string = ResultsSolidsMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;
                    case Results.Material.DYNAMIC:
                        unit_string = ResultsSolidsMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                        break;
                    case Results.Material.BOLTS:
                    unit_string = ResultsBoltsMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;
                // Springs are handled by the solid metadata class's spring-specific routine, not
                // by a separate springs class.
                case Results.Material.SPRINGS:
                    unit_string = ResultsSolidsMetaData.SpringDataTypeUnits(dataType, units, include_brackets, label_length);
                    break;
                case Results.Material.BEAMS:
                    unit_string = ResultsBeamsForepolesPilesMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;
                case Results.Material.LINERS:
                    unit_string = ResultsLinersMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;
                case Results.Material.JOINTS:
                    unit_string = ResultsJointsMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;
            }
            return unit_string;
        }

        /// <summary>
        /// Picks the icon for a predefined result type by forwarding to the material's metadata
        /// class. SOLIDS, DYNAMIC and SPRINGS all go to the solid metadata class, and an unmatched
        /// material returns an empty string.
        /// </summary>
        public static string predefinedDataTypeToIcon(Material material, ulong dataType)
        {
            string icon = "";
            switch (material)
            {
                case Results.Material.SOLIDS:
                    icon = ResultsSolidsMetaData.predefinedDataTypeToIcon(dataType);
                    break;
                    case Results.Material.DYNAMIC:
                        icon = ResultsSolidsMetaData.predefinedDataTypeToIcon(dataType);
                        break;
                    case Results.Material.BOLTS:
                    icon = ResultsBoltsMetaData.predefinedDataTypeToIcon(dataType);
                    break;
                case Results.Material.SPRINGS:
                    icon = ResultsSolidsMetaData.predefinedDataTypeToIcon(dataType);
                    break;
                case Results.Material.BEAMS:
                    icon = ResultsBeamsForepolesPilesMetaData.predefinedDataTypeToIcon(dataType);
                    break;
                case Results.Material.LINERS:
                    icon = ResultsLinersMetaData.predefinedDataTypeToIcon(dataType);
                    break;
                case Results.Material.JOINTS:
                    icon = ResultsJointsMetaData.predefinedDataTypeToIcon(dataType);
                    break;
            }
            return icon;
        }

        /// <summary>
        /// Material kinds with explicit values 0 to 6, which index MATERIAL_NAMES. NUM_MATERIALS
        /// (7) is both the count and the unknown result of MaterialNameToMaterialType.
        /// </summary>
        public enum Material
        {
            SOLIDS = 0,
            LINERS = 1,
            JOINTS = 2,
            BOLTS = 3,
            SPRINGS = 4,
            BEAMS = 5,
            DYNAMIC = 6,
            NUM_MATERIALS = 7
        }

        /// <summary>
        /// Kinds of results file, whose values index RESULTS_FILE_PREFIXES. NUM_TYPES (14) equals
        /// that array's length, so using it as an index throws IndexOutOfRangeException.
        /// </summary>
        public enum FileTypes
        {
            SRF_ALL = 0,
            MISC = 1,
            SOLIDS_ALL = 2,
            GW_ALL = 3,
            SOLIDS = 4,
            GW = 5,
            INTERFACE = 6,
            PLATES = 7,
            JOINTS = 8,
            BOLTS = 9,
            BOLTINTERFACES = 10,
            BEAMS = 11,
            EMBEDDEDINTERFACE = 12,
            DYNAMIC = 13,
            NUM_TYPES = 14,
        }

        // Results Range Readiness
        public enum RangeReadiness
        {
            /// <summary>
            /// NOT_APPLICABLE is 0, so a default-initialized value of this enum reads as not
            /// applicable.
            /// </summary>
            NOT_APPLICABLE = 0,
            NOT_YET_COMPUTED = 1,
            RANGE_READY = 2
        }

        /// <summary>
        /// Returns the SRFDataType members as ulong values, the same form that data type parameters
        /// take in this class. The order is whatever EnumUtil.GetEnumMembers yields.
        /// </summary>
        public static List<ulong> getAllSRFDataTypes()
        {
            return EnumUtil<SRFDataType>.GetEnumMembers().Select(et => Convert.ToUInt64(et)).ToList();
        }
        /// <summary>
        /// Result types for strength reduction runs, with values 0 to 2; each member's Description
        /// attribute carries its display text.
        /// </summary>
        public enum SRFDataType
        {
            [Description("Value")]
            VALUE = 0,
            [Description("Maximum Displacement")]
            MAX_DISPLACEMENT = 1,
            [Description("Convergence")]
            CONVERGENCE = 2
        }
        /// <summary>
        /// Delegates entirely to EnumExtension.GetDescription, so this method keeps no name text of
        /// its own.
        /// </summary>
        public static string SRFDataTypeToName(SRFDataType dt)
        {
            return EnumExtension.GetDescription(dt);
        }

        /// <summary>
        /// Engine outcome codes with NONE as 0; NUM_ERRORS (3) is the count of codes.
        /// </summary>
        public enum EngineError {
            NONE = 0,
            NORESULTS = 1,
            NONCONVERGENCE = 2,
            NUM_ERRORS = 3
        }

        /// <summary>
        /// Lists, in ascending enum order, every variable whose categories contain dataCat, by
        /// asking getUserDataVarCategory about each value below NUM_VARS. For MISC this gives
        /// MAT_UNIT_WEIGHT, LOC_X, LOC_Y, LOC_Z and MESH_QUALITY. Those first four also appear in
        /// the STRESS list.
        /// </summary>
        public static List<UserDataSolidVars> getAllUserDataVarTypesForCategory(UserDataSolidVarCategories dataCat)
        {
            List<UserDataSolidVars> typesInCategory = new List<UserDataSolidVars>();
            for(int i=0; i<(int)UserDataSolidVars.NUM_VARS; ++i)
            {
                UserDataSolidVars dataType = (UserDataSolidVars)i;
                // A new category list is built for each of the 308 values, so every call costs a
                // full scan of the enum.
                if(getUserDataVarCategory(dataType).Contains(dataCat))
                {
                    typesInCategory.Add(dataType);
                }
            }
            return typesInCategory;
        }

        /// <summary>
        /// Maps a variable to its categories with a switch on the value. Most variables get one
        /// category, while MAT_UNIT_WEIGHT and the three locations get STRESS and MISC. A value
        /// with no case, such as NUM_VARS, returns an empty list and so is left out of every
        /// category listing.
        /// </summary>
        public static List<UserDataSolidVarCategories> getUserDataVarCategory(UserDataSolidVars dataType)
        {
			List<UserDataSolidVarCategories> dataCategories = new List<UserDataSolidVarCategories>();
			switch (dataType)
            {
                case UserDataSolidVars.SIGMA_1:
                case UserDataSolidVars.SIGMA_2:
                case UserDataSolidVars.SIGMA_3:
                case UserDataSolidVars.STRESS_MEAN:
                case UserDataSolidVars.STRESS_DEV:
                case UserDataSolidVars.SIGMA_XX:
                case UserDataSolidVars.SIGMA_YY:
                case UserDataSolidVars.SIGMA_ZZ:
                case UserDataSolidVars.SIGMA_XY:
                case UserDataSolidVars.SIGMA_YZ:
                case UserDataSolidVars.SIGMA_XZ:
                case UserDataSolidVars.SIGMA_1_TOT:
                case UserDataSolidVars.SIGMA_2_TOT:
                case UserDataSolidVars.SIGMA_3_TOT:
                case UserDataSolidVars.STRESS_MEAN_TOT:
                case UserDataSolidVars.STRESS_DEVIATORIC_TOT:
                case UserDataSolidVars.SIGMA_XX_TOT:
                case UserDataSolidVars.SIGMA_YY_TOT:
                case UserDataSolidVars.SIGMA_ZZ_TOT:
                case UserDataSolidVars.SIGMA_YZ_TOT:
                case UserDataSolidVars.SIGMA_XZ_TOT:
                case UserDataSolidVars.SIGMA_XY_TOT:
                case UserDataSolidVars.ELEMENT_YIELDS:
                case UserDataSolidVars.DISP_X:
                case UserDataSolidVars.DISP_Y:
                case UserDataSolidVars.DISP_Z:
                case UserDataSolidVars.DISP_TOTAL:
                case UserDataSolidVars.STRENGTH_FACTOR:
                    dataCategories.Add(UserDataSolidVarCategories.STRESS);
                    break;
                // Added in this order, so the returned list starts with STRESS for these four
                // values.
                case UserDataSolidVars.MAT_UNIT_WEIGHT:
                case UserDataSolidVars.LOC_X:
                case UserDataSolidVars.LOC_Y:
                case UserDataSolidVars.LOC_Z:
                    dataCategories.Add(UserDataSolidVarCategories.STRESS);
                    dataCategories.Add(UserDataSolidVarCategories.MISC);
                    break;
                case UserDataSolidVars.MESH_QUALITY:
                    dataCategories.Add(UserDataSolidVarCategories.MISC);
                    break;

                // Pore pressure, head, flux, gradient and saturation results go under GW together
                // with the hydraulic material parameters, wherever they sit in the enum.
                case UserDataSolidVars.PWP_EXCESS:
                case UserDataSolidVars.PWP_TOTAL:
                case UserDataSolidVars.PRESSURE_HEAD:
                case UserDataSolidVars.TOTAL_HEAD:
                case UserDataSolidVars.FLUX_X:
                case UserDataSolidVars.FLUX_Y:
                case UserDataSolidVars.FLUX_Z:
                case UserDataSolidVars.FLUX_TOTAL:
                case UserDataSolidVars.GRAD_X:
                case UserDataSolidVars.GRAD_Y:
                case UserDataSolidVars.GRAD_Z:
                case UserDataSolidVars.GRAD_TOTAL:
                case UserDataSolidVars.SATURATION_DEGREE:
                case UserDataSolidVars.WATER_UNIT_WEIGHT:
                case UserDataSolidVars.PERM_X:
                case UserDataSolidVars.PERM_Y:
                case UserDataSolidVars.PERM_Z:
                case UserDataSolidVars.POROSITY:
                case UserDataSolidVars.VOID_RATIO:
                case UserDataSolidVars.K:
                case UserDataSolidVars.K1:
                case UserDataSolidVars.K2_K1:
                case UserDataSolidVars.K3_K1:
                case UserDataSolidVars.MV:
                case UserDataSolidVars.WC_SAT:
                case UserDataSolidVars.WC_RES:
                case UserDataSolidVars.PORE_SIZE_IND:
                case UserDataSolidVars.BUBBLING_PRESSURE:
                case UserDataSolidVars.FRED_XING_A:
                case UserDataSolidVars.FRED_XING_B:
                case UserDataSolidVars.FRED_XING_C:
                case UserDataSolidVars.AIR_ENTRY_PRESSURE:
                case UserDataSolidVars.GARDNER_A:
                case UserDataSolidVars.GARDNER_N:
                case UserDataSolidVars.VAN_GENUCHTEN_ALPHA:
                case UserDataSolidVars.VAN_GENUCHTEN_N:
                case UserDataSolidVars.VAN_GENUCHTEN_M:
                    dataCategories.Add(UserDataSolidVarCategories.GW);
                    break;

                // These cases are the strength model parameters, from PEAK_FRIC_ANGLE through
                // SIGMA_COUPLING in enum order.
                case UserDataSolidVars.PEAK_FRIC_ANGLE:
                case UserDataSolidVars.RES_FRIC_ANGLE:
                case UserDataSolidVars.PEAK_COHESION:
                case UserDataSolidVars.RES_COHESION:
                case UserDataSolidVars.TENSILE_STRENGTH:
                case UserDataSolidVars.RES_TENSILE_STRENGTH:
                case UserDataSolidVars.DILATION_ANGLE:
                case UserDataSolidVars.UNSATURATED_SHEAR_STRENGTH_ANGLE:
                case UserDataSolidVars.AIR_ENTRY_VALUE:
                case UserDataSolidVars.COMPRESSIVE_STRENGTH:
                case UserDataSolidVars.PEAK_MB:
                case UserDataSolidVars.RES_MB:
                case UserDataSolidVars.PEAK_S:
                case UserDataSolidVars.RES_S:
                case UserDataSolidVars.DILATION_PARAMETER:
                case UserDataSolidVars.PEAK_DRUCKER_PRAGER_Q:
                case UserDataSolidVars.RES_DRUCKER_PRAGER_Q:
                case UserDataSolidVars.PEAK_DRUCKER_PRAGER_K:
                case UserDataSolidVars.RES_DRUCKER_PRAGER_K:
                case UserDataSolidVars.PEAK_A:
                case UserDataSolidVars.RES_A:
                case UserDataSolidVars.MI:
                case UserDataSolidVars.TENSILE_CUTOFF:
                case UserDataSolidVars.CRITICAL_STATE_SLOPE:
                case UserDataSolidVars.N_PARAMETER:
                case UserDataSolidVars.GAMMA:
                case UserDataSolidVars.KAPPA:
                case UserDataSolidVars.OVERCONSOLIDATION_RATIO:
                case UserDataSolidVars.PRECONSOLIDATION_STRESS:
                case UserDataSolidVars.LAMBDA:
                case UserDataSolidVars.INITIAL_MEAN_STRESS:
                case UserDataSolidVars.LAMBDA_KAPPA:
                case UserDataSolidVars.SPECIFIC_VOL:
                case UserDataSolidVars.ALFA_FACTOR:
                case UserDataSolidVars.MIN_BULK_MODULUS:
                case UserDataSolidVars.K_TENSION_SUCTION:
                case UserDataSolidVars.KAPPA_SUCTION:
                case UserDataSolidVars.R_PARAMETER:
                case UserDataSolidVars.BETA:
                case UserDataSolidVars.REF_MEAN_STRESS:
                case UserDataSolidVars.ATM_PRESSURE:
                case UserDataSolidVars.CRITICAL_FRIC_RATIO:
                case UserDataSolidVars.SLOPE_CSL:
                case UserDataSolidVars.PLASTIC_HARDENING_MOD:
                case UserDataSolidVars.DILATION_COEF:
                case UserDataSolidVars.VOL_COUPLING_COEF:
                case UserDataSolidVars.CHANGE_HARDENING_MOD:
                case UserDataSolidVars.INIT_STATE:
                case UserDataSolidVars.ALTITUDE_CSL:
                case UserDataSolidVars.FLUID_BULK_MOD:
                case UserDataSolidVars.CRITICAL_FRIC_ANGLE:
                case UserDataSolidVars.HARDENING_PROPERTY:
                case UserDataSolidVars.PLASTIC_MOD_RATIO:
                case UserDataSolidVars.POWER_TERM:
                case UserDataSolidVars.CRITICAL_STATE_M:
                case UserDataSolidVars.C_PARAMETER:
                case UserDataSolidVars.LAMBDA_C:
                case UserDataSolidVars.E0_PARAMETER:
                case UserDataSolidVars.XI_PARAMETER:
                case UserDataSolidVars.YIELD_SURFACE_M:
                case UserDataSolidVars.H0_PARAMETER:
                case UserDataSolidVars.CH_PARAMETER:
                case UserDataSolidVars.NB_PARAMETER:
                case UserDataSolidVars.A0_PARAMETER:
                case UserDataSolidVars.ND_PARAMETER:
                case UserDataSolidVars.Z_MAX:
                case UserDataSolidVars.CZ_PARAMETER:
                case UserDataSolidVars.A1_PARAMETER:
                case UserDataSolidVars.A2_PARAMETER:
                case UserDataSolidVars.B1_PARAMETER:
                case UserDataSolidVars.B2_PARAMETER:
                case UserDataSolidVars.NORMAL_ANISOTROPIC_X:
                case UserDataSolidVars.NORMAL_ANISOTROPIC_Y:
                case UserDataSolidVars.NORMAL_ANISOTROPIC_Z:
                case UserDataSolidVars.PEAK_COHESION_1:
                case UserDataSolidVars.PEAK_COHESION_2:
                case UserDataSolidVars.RES_COHESION_1:
                case UserDataSolidVars.RES_COHESION_2:
                case UserDataSolidVars.PEAK_FRIC_ANGLE_1:
                case UserDataSolidVars.PEAK_FRIC_ANGLE_2:
                case UserDataSolidVars.RES_FRIC_ANGLE_1:
                case UserDataSolidVars.RES_FRIC_ANGLE_2:
                case UserDataSolidVars.DILATION_ANGLE_1:
                case UserDataSolidVars.DILATION_ANGLE_2:
                case UserDataSolidVars.PHI_R:
                case UserDataSolidVars.JRC:
                case UserDataSolidVars.JCS:
                case UserDataSolidVars.DILATION_RATIO:
                case UserDataSolidVars.PEAK_B:
                case UserDataSolidVars.RES_B:
                case UserDataSolidVars.PEAK_C:
                case UserDataSolidVars.RES_C:
                case UserDataSolidVars.PEAK_D:
                case UserDataSolidVars.RES_D:
                case UserDataSolidVars.WAVINESS:
                case UserDataSolidVars.RES_WAVINESS:
                case UserDataSolidVars.PEAK_M:
                case UserDataSolidVars.RES_M:
                case UserDataSolidVars.MAX_SHEAR_STRENGTH:
                case UserDataSolidVars.RES_SHEAR_STRENGTH:
                case UserDataSolidVars.VERTICAL_STRESS_RATIO:
                case UserDataSolidVars.RES_VERTICAL_STRESS_RATIO:
                case UserDataSolidVars.MIN_SHEAR_STRENGTH:
                case UserDataSolidVars.RES_MIN_SHEAR_STRENGTH:
                case UserDataSolidVars.FRIC_ANGLE_FAILURE:
                case UserDataSolidVars.FAIL_RATIO:
                case UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
                case UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
                case UserDataSolidVars.ALFA_CAP:
                case UserDataSolidVars.NORM_CONS_CAP_PRESSURE:
                case UserDataSolidVars.E_0:
                case UserDataSolidVars.E_MAX:
                case UserDataSolidVars.K0_NORM_CONSOLIDATION:
                case UserDataSolidVars.OCR_STRESS:
                case UserDataSolidVars.MU:
                case UserDataSolidVars.A0:
                case UserDataSolidVars.A_PLASTIC:
                case UserDataSolidVars.A_ELASTIC:
                case UserDataSolidVars.MAX_PLASTIC_VOL_STRAIN:
                case UserDataSolidVars.K_SWELL_NORMAL:
                case UserDataSolidVars.K_SWELL_TANGENTIAL:
                case UserDataSolidVars.MAX_SWELL_STRESS_NORMAL:
                case UserDataSolidVars.MAX_SWELL_STRESS_TANGENTIAL:
                case UserDataSolidVars.MIN_SWELL_STRESS:
                case UserDataSolidVars.SIGMA_COUPLING:
                    dataCategories.Add(UserDataSolidVarCategories.STRENGTH);
                    break;

                // Stiffness parameters go to ELASTIC, including the loading (_L) and unloading
                // (_U) variants that userDataVarTypeToName labels "(Loading)" and "(Unloading)".
                case UserDataSolidVars.YOUNGS_MODULUS_L:
                case UserDataSolidVars.YOUNGS_MODULUS_U:
                case UserDataSolidVars.RES_YOUNGS_MODULUS_L:
                case UserDataSolidVars.RES_YOUNGS_MODULUS_U:
                case UserDataSolidVars.POISSONS_RATIO_L:
                case UserDataSolidVars.POISSONS_RATIO_U:
                case UserDataSolidVars.POISSONS_RATIO:
                case UserDataSolidVars.SHEAR_MODULUS_L:
                case UserDataSolidVars.SHEAR_MODULUS_U:
                case UserDataSolidVars.SHEAR_MODULUS:
                case UserDataSolidVars.YOUNGS_MODULUS_13_L:
                case UserDataSolidVars.YOUNGS_MODULUS_13_U:
                case UserDataSolidVars.YOUNGS_MODULUS_1_L:
                case UserDataSolidVars.YOUNGS_MODULUS_1_U:
                case UserDataSolidVars.YOUNGS_MODULUS_2_L:
                case UserDataSolidVars.YOUNGS_MODULUS_2_U:
                case UserDataSolidVars.YOUNGS_MODULUS_3_L:
                case UserDataSolidVars.YOUNGS_MODULUS_3_U:
                case UserDataSolidVars.POISSONS_RATIO_12_L:
                case UserDataSolidVars.POISSONS_RATIO_12_U:
                case UserDataSolidVars.POISSONS_RATIO_13_L:
                case UserDataSolidVars.POISSONS_RATIO_13_U:
                case UserDataSolidVars.POISSONS_RATIO_23_L:
                case UserDataSolidVars.POISSONS_RATIO_23_U:
                case UserDataSolidVars.SHEAR_MODULUS_12_L:
                case UserDataSolidVars.SHEAR_MODULUS_12_U:
                case UserDataSolidVars.SHEAR_MODULUS_13_L:
                case UserDataSolidVars.SHEAR_MODULUS_13_U:
                case UserDataSolidVars.SHEAR_MODULUS_23_L:
                case UserDataSolidVars.SHEAR_MODULUS_23_U:
                case UserDataSolidVars.EVEC_1_X_L:
                case UserDataSolidVars.EVEC_1_X_U:
                case UserDataSolidVars.EVEC_1_Y_L:
                case UserDataSolidVars.EVEC_1_Y_U:
                case UserDataSolidVars.EVEC_1_Z_L:
                case UserDataSolidVars.EVEC_1_Z_U:
                case UserDataSolidVars.EVEC_2_X_L:
                case UserDataSolidVars.EVEC_2_X_U:
                case UserDataSolidVars.EVEC_2_Y_L:
                case UserDataSolidVars.EVEC_2_Y_U:
                case UserDataSolidVars.EVEC_2_Z_L:
                case UserDataSolidVars.EVEC_2_Z_U:
                case UserDataSolidVars.EVEC_3_X_L:
                case UserDataSolidVars.EVEC_3_X_U:
                case UserDataSolidVars.EVEC_3_Y_L:
                case UserDataSolidVars.EVEC_3_Y_U:
                case UserDataSolidVars.EVEC_3_Z_L:
                case UserDataSolidVars.EVEC_3_Z_U:
                case UserDataSolidVars.MODULUS_NUMBER:
                case UserDataSolidVars.BULK_MODULUS:
                case UserDataSolidVars.MODULUS_EXP_N:
                case UserDataSolidVars.BULK_MODULUS_EXP_M:
                case UserDataSolidVars.ATMOSPHERIC_PRESSURE:
                case UserDataSolidVars.FAILURE_RATIO:
                case UserDataSolidVars.UNLOADING_MODULUS_NUMBER:
                case UserDataSolidVars.INITIAL_E_L:
                case UserDataSolidVars.INITIAL_E_U:
                case UserDataSolidVars.ALPHA_L:
                case UserDataSolidVars.ALPHA_U:
                case UserDataSolidVars.PREF_L:
                case UserDataSolidVars.PREF_U:
                case UserDataSolidVars.A_PARAMETER_L:
                case UserDataSolidVars.A_PARAMETER_U:
                case UserDataSolidVars.B_PARAMETER_L:
                case UserDataSolidVars.B_PARAMETER_U:
                case UserDataSolidVars.M_PARAMETER_L:
                case UserDataSolidVars.M_PARAMETER_U:
                case UserDataSolidVars.GAMMA_MAX_L:
                case UserDataSolidVars.GAMMA_MAX_U:
                case UserDataSolidVars.GAMMA_Y_L:
                case UserDataSolidVars.GAMMA_Y_U:
                case UserDataSolidVars.R_PARAMETER_L:
                case UserDataSolidVars.R_PARAMETER_U:
                case UserDataSolidVars.SHEAR_MODULUS_REF_PRESSURE:
                case UserDataSolidVars.REF_PRESSURE_FOR_G:
                case UserDataSolidVars.MODULUS_EXPONENT:
                case UserDataSolidVars.MIN_SHEAR_MODULUS:
                case UserDataSolidVars.G0_PARAMETER:
                case UserDataSolidVars.V_PARAMETER:
                case UserDataSolidVars.PATM_PARAMETER:
                case UserDataSolidVars.INITIAL_VOID_RATIO:
                case UserDataSolidVars.G_REF:
                case UserDataSolidVars.N_G:
                case UserDataSolidVars.K_REF:
                case UserDataSolidVars.M_K:
                case UserDataSolidVars.REF_PRESSURE:
                case UserDataSolidVars.K_REF_ISO:
                case UserDataSolidVars.R_K:
                case UserDataSolidVars.E_REF_50:
                case UserDataSolidVars.E_REF_OED:
                case UserDataSolidVars.E_REF_UR:
                case UserDataSolidVars.M:
                case UserDataSolidVars.P_LIMIT:
                case UserDataSolidVars.G0_REF:
                case UserDataSolidVars.GAMMA_07:
                case UserDataSolidVars.NORMAL_BEDDING_X:
                case UserDataSolidVars.NORMAL_BEDDING_Y:
                case UserDataSolidVars.NORMAL_BEDDING_Z:
                case UserDataSolidVars.ELASTIC_MOD_TANGENTIAL:
                case UserDataSolidVars.ELASTIC_MOD_NORMAL:
                case UserDataSolidVars.POISSONS_RATIO_OUT_BEDDING:
                case UserDataSolidVars.POISSONS_RATIO_IN_BEDDING:
                    dataCategories.Add(UserDataSolidVarCategories.ELASTIC);
                    break;

                // Strain results get their own category, separate from the stress results above.
                case UserDataSolidVars.STRAIN_VOLUMETRIC:
                case UserDataSolidVars.STRAIN_SHEAR_MAX:
                case UserDataSolidVars.STRAIN_P_MAJOR:
                case UserDataSolidVars.STRAIN_P_MEAN:
                case UserDataSolidVars.STRAIN_P_MINOR:
                case UserDataSolidVars.STRAIN_XX:
                case UserDataSolidVars.STRAIN_YY:
                case UserDataSolidVars.STRAIN_ZZ:
                case UserDataSolidVars.STRAIN_XY:
                case UserDataSolidVars.STRAIN_YZ:
                case UserDataSolidVars.STRAIN_XZ:
                    dataCategories.Add(UserDataSolidVarCategories.STRAIN);
                    break;
            }
            return dataCategories;
        }

		/// <summary>
		/// Maps a variable that is also a built-in solid result to that ResultsSolidsMetaData data
		/// type. For example SIGMA_1 maps to STRESS_P_MAJOR, and the _TOT stresses map to the
		/// matching ..._TOTAL_FROM_ENGINE types. Variables without a case return TOTAL_DATA_TYPES;
		/// these include material parameters, locations, unit weights and MESH_QUALITY.
		/// </summary>
		public static ResultsSolidsMetaData.SOLID_DATA_TYPES userDataVarToNonUserDataType(UserDataSolidVars dataType)
		{
            // TOTAL_DATA_TYPES is the value left when no case matches. userDataVarTypeToUnits
            // compares against it to decide whether a built-in counterpart exists.
            ResultsSolidsMetaData.SOLID_DATA_TYPES retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES;
            switch (dataType)
			{
				case UserDataSolidVars.SIGMA_1:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR;
					break;
				case UserDataSolidVars.SIGMA_2:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN;
					break;
				case UserDataSolidVars.SIGMA_3:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR;
					break;
				case UserDataSolidVars.STRESS_MEAN:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN;
					break;
				case UserDataSolidVars.STRESS_DEV:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_DEVIATORIC;
					break;
				case UserDataSolidVars.SIGMA_XX:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX;
					break;
				case UserDataSolidVars.SIGMA_YY:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY;
					break;
				case UserDataSolidVars.SIGMA_ZZ:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ;
					break;
				case UserDataSolidVars.SIGMA_XY:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY;
					break;
				case UserDataSolidVars.SIGMA_YZ:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ;
					break;
				case UserDataSolidVars.SIGMA_XZ:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ;
					break;
				case UserDataSolidVars.SIGMA_1_TOT:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL_FROM_ENGINE;
					break;
				case UserDataSolidVars.SIGMA_2_TOT:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL_FROM_ENGINE;
					break;
				case UserDataSolidVars.SIGMA_3_TOT:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL_FROM_ENGINE;
					break;
				case UserDataSolidVars.STRESS_MEAN_TOT:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN_TOTAL_FROM_ENGINE;
					break;
				case UserDataSolidVars.STRESS_DEVIATORIC_TOT:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_DEVIATORIC_TOTAL_FROM_ENGINE;
					break;
				case UserDataSolidVars.SIGMA_XX_TOT:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX_TOTAL_FROM_ENGINE;
					break;
				case UserDataSolidVars.SIGMA_YY_TOT:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY_TOTAL_FROM_ENGINE;
					break;
				case UserDataSolidVars.SIGMA_ZZ_TOT:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL_FROM_ENGINE;
					break;
				case UserDataSolidVars.SIGMA_XY_TOT:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY_TOTAL_FROM_ENGINE;
					break;
				case UserDataSolidVars.SIGMA_YZ_TOT:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ_TOTAL_FROM_ENGINE;
					break;
				case UserDataSolidVars.SIGMA_XZ_TOT:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ_TOTAL_FROM_ENGINE;
					break;
				case UserDataSolidVars.ELEMENT_YIELDS:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.ELEMENT_YIELDS;
					break;
				case UserDataSolidVars.DISP_X:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP;
					break;
				case UserDataSolidVars.DISP_Y:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP;
					break;
				case UserDataSolidVars.DISP_Z:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP;
					break;
				case UserDataSolidVars.DISP_TOTAL:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.DISPLACEMENT_TOTAL;
					break;
				case UserDataSolidVars.STRENGTH_FACTOR:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRENGTH_FACTOR;
					break;
				case UserDataSolidVars.PWP_EXCESS:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_EXCESS;
					break;
				case UserDataSolidVars.PWP_TOTAL:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL;
					break;
				case UserDataSolidVars.PRESSURE_HEAD:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES;
					break;
				case UserDataSolidVars.TOTAL_HEAD:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_HEAD;
					break;
				case UserDataSolidVars.FLUX_X:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NODE_TYPES;
					break;
				case UserDataSolidVars.FLUX_Y:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_FLUX;
					break;
				case UserDataSolidVars.FLUX_Z:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_FLUX;
					break;
				case UserDataSolidVars.FLUX_TOTAL:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.FLUX_TOTAL;
					break;
				case UserDataSolidVars.GRAD_X:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.X_GRAD;
					break;
				case UserDataSolidVars.GRAD_Y:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_GRAD;
					break;
				case UserDataSolidVars.GRAD_Z:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_GRAD;
					break;
				case UserDataSolidVars.GRAD_TOTAL:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.GRAD_TOTAL;
					break;
				case UserDataSolidVars.SATURATION_DEGREE:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.SATURATION_DEGREE;
					break;
				case UserDataSolidVars.STRAIN_VOLUMETRIC:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_VOLUMETRIC;
					break;
				case UserDataSolidVars.STRAIN_SHEAR_MAX:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_SHEAR_MAX;
					break;
				case UserDataSolidVars.STRAIN_P_MAJOR:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MAJOR;
					break;
				case UserDataSolidVars.STRAIN_P_MEAN:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MEAN;
					break;
				case UserDataSolidVars.STRAIN_P_MINOR:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MINOR;
					break;
				case UserDataSolidVars.STRAIN_XX:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XX;
					break;
				case UserDataSolidVars.STRAIN_YY:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YY;
					break;
				case UserDataSolidVars.STRAIN_ZZ:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_ZZ;
					break;
				case UserDataSolidVars.STRAIN_XY:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XY;
					break;
				case UserDataSolidVars.STRAIN_YZ:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YZ;
					break;
				case UserDataSolidVars.STRAIN_XZ:
					retDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XZ;
					break;
            }
            return retDataType;
		}

		/// <summary>
		/// Builds the expression label for a variable and stage. It indexes USER_DATA_VAR_LABELS
		/// with the enum value and prefixes 'r' for REF or 'd' for DIFF, so SIGMA_1 gives "s1",
		/// "rs1" or "ds1". The enum value must be below the array length, or the indexer throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static string userDataVarTypeToLabel(UserDataSolidVars dataType, DataStageType stageType)
		{
			// The enum value is the array index, so the label order must follow the enum order
			// exactly.
			string retString = USER_DATA_VAR_LABELS[(int)dataType];
			switch(stageType)
			{
                // char + string concatenates, so the prefix becomes the first character of the
                // label.
                case DataStageType.REF:
                    retString = 'r' + retString;
					break;
                case DataStageType.DIFF:
                    retString = 'd' + retString;
					break;
			}
			return retString;
		}

        /// <summary>
        /// Looks up a bare label in USER_DATA_VAR_LABEL_TO_TYPE and returns the stored tuple, which
        /// the static constructor creates with DataStageType.THIS, or null when the label is
        /// absent. Matching is case sensitive under the default string comparer. A null varName
        /// makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static Tuple<UserDataSolidVars, DataStageType> getUserDataVarType(string varName)
        {
            Tuple<UserDataSolidVars, DataStageType> type;
            // if can't find it, return null
            if (!USER_DATA_VAR_LABEL_TO_TYPE.TryGetValue(varName, out type))
            {
                // TryGetValue already leaves type at its default, null, on a miss; this assignment
                // only makes that result explicit.
                type = null;
            }
            return type;
        }

        /// <summary>
        /// True only when the label is registered and its variable is not the NUM_VARS count. The
        /// static constructor adds only values below NUM_VARS, so any label it registered passes.
        /// </summary>
        public static bool getIsValidUserDataVarLabel(string varName)
        {
            var typeTuple = getUserDataVarType(varName);
            return (typeTuple != null) && (typeTuple.Item1 != UserDataSolidVars.NUM_VARS);
        }

		/// <summary>
		/// Returns a variable's long display name. Variables that are also built-in solid results
		/// take their name from ResultsSolidsMetaData through userDataVarToNonUserDataType.
		/// Material parameters and other variables use the literal strings below, and a value with
		/// no case returns null.
		/// </summary>
		public static string userDataVarTypeToName(UserDataSolidVars dataType)
		{
			string varName = null;
			switch (dataType)
			{
				case UserDataSolidVars.SIGMA_1:
				case UserDataSolidVars.SIGMA_2:
				case UserDataSolidVars.SIGMA_3:
				case UserDataSolidVars.STRESS_MEAN:
				case UserDataSolidVars.STRESS_DEV:
				case UserDataSolidVars.SIGMA_XX:
				case UserDataSolidVars.SIGMA_YY:
				case UserDataSolidVars.SIGMA_ZZ:
				case UserDataSolidVars.SIGMA_XY:
				case UserDataSolidVars.SIGMA_YZ:
				case UserDataSolidVars.SIGMA_XZ:
				case UserDataSolidVars.SIGMA_1_TOT:
				case UserDataSolidVars.SIGMA_2_TOT:
				case UserDataSolidVars.SIGMA_3_TOT:
				case UserDataSolidVars.STRESS_MEAN_TOT:
				case UserDataSolidVars.STRESS_DEVIATORIC_TOT:
				case UserDataSolidVars.SIGMA_XX_TOT:
				case UserDataSolidVars.SIGMA_YY_TOT:
				case UserDataSolidVars.SIGMA_ZZ_TOT:
				case UserDataSolidVars.SIGMA_YZ_TOT:
				case UserDataSolidVars.SIGMA_XZ_TOT:
				case UserDataSolidVars.SIGMA_XY_TOT:
				case UserDataSolidVars.ELEMENT_YIELDS:
				case UserDataSolidVars.DISP_X:
				case UserDataSolidVars.DISP_Y:
				case UserDataSolidVars.DISP_Z:
				case UserDataSolidVars.DISP_TOTAL:
				case UserDataSolidVars.STRENGTH_FACTOR:
				case UserDataSolidVars.PWP_EXCESS:
				case UserDataSolidVars.PWP_TOTAL:
				case UserDataSolidVars.PRESSURE_HEAD:
				case UserDataSolidVars.TOTAL_HEAD:
				case UserDataSolidVars.FLUX_X:
				case UserDataSolidVars.FLUX_Y:
				case UserDataSolidVars.FLUX_Z:
				case UserDataSolidVars.FLUX_TOTAL:
				case UserDataSolidVars.GRAD_X:
				case UserDataSolidVars.GRAD_Y:
				case UserDataSolidVars.GRAD_Z:
				case UserDataSolidVars.GRAD_TOTAL:
				case UserDataSolidVars.SATURATION_DEGREE:
				case UserDataSolidVars.STRAIN_VOLUMETRIC:
				case UserDataSolidVars.STRAIN_SHEAR_MAX:
				case UserDataSolidVars.STRAIN_P_MAJOR:
				case UserDataSolidVars.STRAIN_P_MEAN:
				case UserDataSolidVars.STRAIN_P_MINOR:
				case UserDataSolidVars.STRAIN_XX:
				case UserDataSolidVars.STRAIN_YY:
				case UserDataSolidVars.STRAIN_ZZ:
				case UserDataSolidVars.STRAIN_XY:
				case UserDataSolidVars.STRAIN_YZ:
				case UserDataSolidVars.STRAIN_XZ:
					// Passes the same false and null arguments as DataTypeToName, so these names
					// match the predefined result names produced elsewhere in this class.
					varName = ResultsSolidsMetaData.predefinedSolidDataTypeToName(userDataVarToNonUserDataType(dataType), false, null);
					break;
				// From here on the names are fixed text. Nothing in this class parses them, so
				// editing one changes only the name shown for that variable.
				case UserDataSolidVars.MAT_UNIT_WEIGHT:
					varName = "Material Unit Weight";
					break;
				case UserDataSolidVars.LOC_X:
					varName = "X Location";
					break;
				case UserDataSolidVars.LOC_Y:
					varName = "Y Location";
					break;
				case UserDataSolidVars.LOC_Z:
					varName = "Z Location";
					break;
				case UserDataSolidVars.WATER_UNIT_WEIGHT:
					varName = "Water Unit Weight";
					break;
				case UserDataSolidVars.PERM_X:
					varName = "X Permeability";
					break;
				case UserDataSolidVars.PERM_Y:
					varName = "Y Permeability";
					break;
				case UserDataSolidVars.PERM_Z:
					varName = "Z Permeability";
					break;
				case UserDataSolidVars.POROSITY:
					varName = "Porosity";
					break;
				case UserDataSolidVars.VOID_RATIO:
					varName = "Void Ratio";
					break;
				case UserDataSolidVars.K:
					varName = "K";
					break;
				case UserDataSolidVars.K1:
					varName = "K1";
					break;
				case UserDataSolidVars.K2_K1:
					varName = "K2/K1";
					break;
				case UserDataSolidVars.K3_K1:
					varName = "K3/K1";
					break;
				case UserDataSolidVars.MV:
					varName = "mv";
					break;
				case UserDataSolidVars.WC_SAT:
					varName = "WC sat";
					break;
				case UserDataSolidVars.WC_RES:
					varName = "WC res";
					break;
				case UserDataSolidVars.PORE_SIZE_IND:
					varName = "Pore Size Index";
					break;
				case UserDataSolidVars.BUBBLING_PRESSURE:
					varName = "Bubbling Pressure";
					break;
				case UserDataSolidVars.FRED_XING_A:
					varName = "Fredlung and Xing A";
					break;
				case UserDataSolidVars.FRED_XING_B:
					varName = "Fredlung and Xing B";
					break;
				case UserDataSolidVars.FRED_XING_C:
					varName = "Fredlung and Xing C";
					break;
				case UserDataSolidVars.AIR_ENTRY_PRESSURE:
					varName = "Air Entry Pressure";
					break;
				case UserDataSolidVars.GARDNER_A:
					varName = "Gardner a";
					break;
				case UserDataSolidVars.GARDNER_N:
					varName = "Gardner n";
					break;
				case UserDataSolidVars.VAN_GENUCHTEN_ALPHA:
					varName = "van Genuchten Alpha";
					break;
				case UserDataSolidVars.VAN_GENUCHTEN_N:
					varName = "van Genuchten n";
					break;
				case UserDataSolidVars.VAN_GENUCHTEN_M:
					varName = "van Genuchten m";
					break;
				case UserDataSolidVars.PEAK_FRIC_ANGLE:
					varName = "Peak Friction Angle";
					break;
				case UserDataSolidVars.RES_FRIC_ANGLE:
					varName = "Residual Friction Angle";
					break;
				case UserDataSolidVars.PEAK_COHESION:
					varName = "Peak Cohesion";
					break;
				case UserDataSolidVars.RES_COHESION:
					varName = "Residual Cohesion";
					break;
				case UserDataSolidVars.TENSILE_STRENGTH:
					varName = "Peak Tensile Strength";
					break;
				case UserDataSolidVars.RES_TENSILE_STRENGTH:
					varName = "Residual Tensile Strength";
					break;
				case UserDataSolidVars.DILATION_ANGLE:
					varName = "Dilation Angle";
					break;
				case UserDataSolidVars.UNSATURATED_SHEAR_STRENGTH_ANGLE:
					varName = "Mohr Coulomb Unsaturated Shear Strength Angle";
					break;
				case UserDataSolidVars.AIR_ENTRY_VALUE:
					varName = "Mohr Coulomb Air Entry Value";
					break;
				case UserDataSolidVars.COMPRESSIVE_STRENGTH:
					varName = "Compressive Strength";
					break;
				case UserDataSolidVars.PEAK_MB:
					varName = "Peak mb Parameter";
					break;
				case UserDataSolidVars.RES_MB:
					varName = "Residual mb Parameter";
					break;
				case UserDataSolidVars.PEAK_S:
					varName = "Peak s Parameter";
					break;
				case UserDataSolidVars.RES_S:
					varName = "Residual s Parameter";
					break;
				case UserDataSolidVars.DILATION_PARAMETER:
					varName = "Dilation Parameter";
					break;
				case UserDataSolidVars.PEAK_DRUCKER_PRAGER_Q:
					varName = "Drucker-Prager Peak q Parameter";
					break;
				case UserDataSolidVars.RES_DRUCKER_PRAGER_Q:
					varName = "Drucker-Prager Residual q Parameter";
					break;
				case UserDataSolidVars.PEAK_DRUCKER_PRAGER_K:
					varName = "Drucker-Prager Peak k Parameter";
					break;
				case UserDataSolidVars.RES_DRUCKER_PRAGER_K:
					varName = "Drucker-Prager Residual k Parameter";
					break;
				case UserDataSolidVars.PEAK_A:
					varName = "Peak a Parameter";
					break;
				case UserDataSolidVars.RES_A:
					varName = "Residual a Parameter";
					break;
				case UserDataSolidVars.MI:
					varName = "Generalized Hoek-Brown Hoek-Martin mi";
					break;
				case UserDataSolidVars.TENSILE_CUTOFF:
					varName = "Generalized Hoek-Brown Tensile Cutoff";
					break;
				case UserDataSolidVars.CRITICAL_STATE_SLOPE:
					varName = "Critical State Slope";
					break;
				case UserDataSolidVars.N_PARAMETER:
					varName = "Cam-Clay N Parameter";
					break;
				case UserDataSolidVars.GAMMA:
					varName = "Cam-Clay Gamma";
					break;
				case UserDataSolidVars.KAPPA:
					varName = "Kappa";
					break;
				case UserDataSolidVars.OVERCONSOLIDATION_RATIO:
					varName = "Overconsolidation Ratio";
					break;
				case UserDataSolidVars.PRECONSOLIDATION_STRESS:
					varName = "Preconsolidation Stress";
					break;
				case UserDataSolidVars.LAMBDA:
					varName = "Lambda";
					break;
				case UserDataSolidVars.INITIAL_MEAN_STRESS:
					varName = "Initial Mean Stress";
					break;
				case UserDataSolidVars.LAMBDA_KAPPA:
					varName = "Lambda Kappa";
					break;
				case UserDataSolidVars.SPECIFIC_VOL:
					varName = "Barcelona Basic Specific Volume at Unit Pressure";
					break;
				case UserDataSolidVars.ALFA_FACTOR:
					varName = "Barcelona Basic Alfa Factor";
					break;
				case UserDataSolidVars.MIN_BULK_MODULUS:
					varName = "Barcelona Basic Minimum Bulk Modulus";
					break;
				case UserDataSolidVars.K_TENSION_SUCTION:
					varName = "Barcelona Basic K Tension Suction";
					break;
				case UserDataSolidVars.KAPPA_SUCTION:
					varName = "Barcelona Basic Kappa Suction";
					break;
				case UserDataSolidVars.R_PARAMETER:
					varName = "Barcelona Basic r Parameter";
					break;
				case UserDataSolidVars.BETA:
					varName = "Beta";
					break;
				case UserDataSolidVars.REF_MEAN_STRESS:
					varName = "Barcelona Basic Reference Mean Stress";
					break;
				case UserDataSolidVars.ATM_PRESSURE:
					varName = "Barcelona Basic Atmospheric Pressure";
					break;
				case UserDataSolidVars.CRITICAL_FRIC_RATIO:
					varName = "Norsand M_TC - Critical Friction Ratio";
					break;
				case UserDataSolidVars.SLOPE_CSL:
					varName = "Norsand Lambda - Slope of CSL (natural log)";
					break;
				case UserDataSolidVars.PLASTIC_HARDENING_MOD:
					varName = "Norsand H0 - Plastic Hardening Modulus";
					break;
				case UserDataSolidVars.DILATION_COEF:
					varName = "Norsand Chi_TC - Dilation Coefficient";
					break;
				case UserDataSolidVars.VOL_COUPLING_COEF:
					varName = "Norsand N - Volumetric Coupling Coefficient";
					break;
				case UserDataSolidVars.CHANGE_HARDENING_MOD:
					varName = "Norsand Hy - Change in Hardening Modulus";
					break;
				case UserDataSolidVars.INIT_STATE:
					varName = "Norsand Psi0 - Initial State Parameter";
					break;
				case UserDataSolidVars.ALTITUDE_CSL:
					varName = "Norsand Gamma - Altitude of CSL at 1 kPa";
					break;
				case UserDataSolidVars.FLUID_BULK_MOD:
					varName = "Norsand Fluid Bulk Modulus";
					break;
				case UserDataSolidVars.CRITICAL_FRIC_ANGLE:
					varName = "Bounding Surface Plasticity Critical Friction Angle (zero dilation)";
					break;
				case UserDataSolidVars.HARDENING_PROPERTY:
					varName = "Hardening Property";
					break;
				case UserDataSolidVars.PLASTIC_MOD_RATIO:
					varName = "Bounding Surface Plasticity Unloading to Loading Plastic Modulus Ratio";
					break;
				case UserDataSolidVars.POWER_TERM:
					varName = "Bounding Surface Plasticity Power Term";
					break;
				case UserDataSolidVars.CRITICAL_STATE_M:
					varName = "Manzari and Dafalias Critical State M";
					break;
				case UserDataSolidVars.C_PARAMETER:
					varName = "Manzari and Dafalias c Parameter";
					break;
				case UserDataSolidVars.LAMBDA_C:
					varName = "Manzari and Dafalias LambdaC";
					break;
				case UserDataSolidVars.E0_PARAMETER:
					varName = "Manzari and Dafalias e0 Parameter";
					break;
				case UserDataSolidVars.XI_PARAMETER:
					varName = "Manzari and Dafalias Xi Parameter";
					break;
				case UserDataSolidVars.YIELD_SURFACE_M:
					varName = "Manzari and Dafalias Yield Surface m";
					break;
				case UserDataSolidVars.H0_PARAMETER:
					varName = "Manzari and Dafalias h0 Parameter";
					break;
				case UserDataSolidVars.CH_PARAMETER:
					varName = "Manzari and Dafalias ch Parameter";
					break;
				case UserDataSolidVars.NB_PARAMETER:
					varName = "Manzari and Dafalias nb Parameter";
					break;
				case UserDataSolidVars.A0_PARAMETER:
					varName = "Manzari and Dafalias a0 Parameter";
					break;
				case UserDataSolidVars.ND_PARAMETER:
					varName = "Manzari and Dafalias nd Parameter";
					break;
				case UserDataSolidVars.Z_MAX:
					varName = "Manzari and Dafalias Zmax";
					break;
				case UserDataSolidVars.CZ_PARAMETER:
					varName = "Manzari and Dafalias Cz Parameter";
					break;
				case UserDataSolidVars.A1_PARAMETER:
					varName = "Anisotropic A1 Parameter";
					break;
				case UserDataSolidVars.A2_PARAMETER:
					varName = "Anisotropic A2 Parameter";
					break;
				case UserDataSolidVars.B1_PARAMETER:
					varName = "Anisotropic B1 Parameter";
					break;
				case UserDataSolidVars.B2_PARAMETER:
					varName = "Anisotropic B2 Parameter";
					break;
				case UserDataSolidVars.NORMAL_ANISOTROPIC_X:
					varName = "Anisotropy Definition Normal Vector X";
					break;
				case UserDataSolidVars.NORMAL_ANISOTROPIC_Y:
					varName = "Anisotropy Definition Nomral Vector Y";
					break;
				case UserDataSolidVars.NORMAL_ANISOTROPIC_Z:
					varName = "Anisotropy Definition Normal Vector Z";
					break;
				case UserDataSolidVars.PEAK_COHESION_1:
					varName = "Peak Cohesion 1";
					break;
				case UserDataSolidVars.PEAK_COHESION_2:
					varName = "Peak Cohesion 2";
					break;
				case UserDataSolidVars.RES_COHESION_1:
					varName = "Residual Cohesion 1";
					break;
				case UserDataSolidVars.RES_COHESION_2:
					varName = "Residual Cohesion 2";
					break;
				case UserDataSolidVars.PEAK_FRIC_ANGLE_1:
					varName = "Peak Friction Angle 1";
					break;
				case UserDataSolidVars.PEAK_FRIC_ANGLE_2:
					varName = "Peak Friction Angle 2";
					break;
				case UserDataSolidVars.RES_FRIC_ANGLE_1:
					varName = "Residual Friction Angle 1";
					break;
				case UserDataSolidVars.RES_FRIC_ANGLE_2:
					varName = "Residual Friction Angle 2";
					break;
				case UserDataSolidVars.DILATION_ANGLE_1:
					varName = "Dilation Angle 1";
					break;
				case UserDataSolidVars.DILATION_ANGLE_2:
					varName = "Dilation Angle 2";
					break;
				case UserDataSolidVars.PHI_R:
					varName = "Barton-Bandis Phi r";
					break;
				case UserDataSolidVars.JRC:
					varName = "Barton-Bandis JRC";
					break;
				case UserDataSolidVars.JCS:
					varName = "Barton-Bandis JCS";
					break;
				case UserDataSolidVars.DILATION_RATIO:
					varName = "Dilation Ratio";
					break;
				case UserDataSolidVars.PEAK_B:
					varName = "Power Curve Peak b Parameter";
					break;
				case UserDataSolidVars.RES_B:
					varName = "Power Curve Residual b Parameter";
					break;
				case UserDataSolidVars.PEAK_C:
					varName = "Power Curve Peak c Parameter";
					break;
				case UserDataSolidVars.RES_C:
					varName = "Power Curve Residual c Parameter";
					break;
				case UserDataSolidVars.PEAK_D:
					varName = "Power Curve Peak d Parameter";
					break;
				case UserDataSolidVars.RES_D:
					varName = "Power Curve Residual d Parameter";
					break;
				case UserDataSolidVars.WAVINESS:
					varName = "Power Curve Peak Waviness";
					break;
				case UserDataSolidVars.RES_WAVINESS:
					varName = "Power Curve Residual Waviness";
					break;
				case UserDataSolidVars.PEAK_M:
					varName = "SHANSEP m Parameter";
					break;
				case UserDataSolidVars.RES_M:
					varName = "SHANSEP Residual m Parameter";
					break;
				case UserDataSolidVars.MAX_SHEAR_STRENGTH:
					varName = "Maximum Shear Strength";
					break;
				case UserDataSolidVars.RES_SHEAR_STRENGTH:
					varName = "Residual Shear Strength";
					break;
				case UserDataSolidVars.VERTICAL_STRESS_RATIO:
					varName = "Vertical Stress Ratio";
					break;
				case UserDataSolidVars.RES_VERTICAL_STRESS_RATIO:
					varName = "Residual Vertical Stress Ratio";
					break;
				case UserDataSolidVars.MIN_SHEAR_STRENGTH:
					varName = "Vertical Stress Ratio Minimum Shear Strength";
					break;
				case UserDataSolidVars.RES_MIN_SHEAR_STRENGTH:
					varName = "Vertical Stress Ratio Residual Minimum Shear Strength";
					break;
				case UserDataSolidVars.FRIC_ANGLE_FAILURE:
					varName = "Friction Angle - Failure";
					break;
				case UserDataSolidVars.FAIL_RATIO:
					varName = "Failure Ratio";
					break;
				case UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
					varName = "Friction Angle - Normally Consolidated";
					break;
				case UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
					varName = "Constant Volume Friction Angle";
					break;
				case UserDataSolidVars.ALFA_CAP:
					varName = "Alfa Cap";
					break;
				case UserDataSolidVars.NORM_CONS_CAP_PRESSURE:
					varName = "Normally Consolidated Cap Pressure";
					break;
				case UserDataSolidVars.E_0:
					varName = "Hardening Soil e_0";
					break;
				case UserDataSolidVars.E_MAX:
					varName = "Hardening Soil e_max";
					break;
				case UserDataSolidVars.K0_NORM_CONSOLIDATION:
					varName = "K0 Normal Consolidation";
					break;
				case UserDataSolidVars.OCR_STRESS:
					varName = "OCR Stress";
					break;
				case UserDataSolidVars.MU:
					varName = "Mu";
					break;
				case UserDataSolidVars.A0:
					varName = "Swelling Rock A0";
					break;
				case UserDataSolidVars.A_PLASTIC:
					varName = "Swelling Rock A_Plastic";
					break;
				case UserDataSolidVars.A_ELASTIC:
					varName = "Swelling Rock A_Elastic";
					break;
				case UserDataSolidVars.MAX_PLASTIC_VOL_STRAIN:
					varName = "Swelling Rock Maximum Plastic Volumetric Strain for A_Plastic";
					break;
				case UserDataSolidVars.K_SWELL_NORMAL:
					varName = "K_Swell Normal";
					break;
				case UserDataSolidVars.K_SWELL_TANGENTIAL:
					varName = "K_Swell Tangential";
					break;
				case UserDataSolidVars.MAX_SWELL_STRESS_NORMAL:
					varName = "Maximum Swelling Stress - Normal";
					break;
				case UserDataSolidVars.MAX_SWELL_STRESS_TANGENTIAL:
					varName = "Maximum Swelling Stress - Tangential";
					break;
				case UserDataSolidVars.MIN_SWELL_STRESS:
					varName = "Minimum Swelling Stress";
					break;
				case UserDataSolidVars.SIGMA_COUPLING:
					varName = "Swelling Rock Sigma Coupling";
					break;
				case UserDataSolidVars.YOUNGS_MODULUS_L:
					varName = "Young's Modulus (Loading)";
					break;
				case UserDataSolidVars.YOUNGS_MODULUS_U:
					varName = "Young's Modulus (Unloading)";
					break;
				case UserDataSolidVars.RES_YOUNGS_MODULUS_L:
					varName = "Residual Young's Modulus (Loading)";
					break;
				case UserDataSolidVars.RES_YOUNGS_MODULUS_U:
					varName = "Residual Young's Modulus (Unloading)";
					break;
				case UserDataSolidVars.POISSONS_RATIO_L:
					varName = "Poisson's Ratio (Loading)";
					break;
				case UserDataSolidVars.POISSONS_RATIO_U:
					varName = "Poisson's Ratio (Unloading)";
					break;
				case UserDataSolidVars.POISSONS_RATIO:
					varName = "Poisson's Ratio";
					break;
				case UserDataSolidVars.SHEAR_MODULUS_L:
					varName = "Shear Modulus (Loading)";
					break;
				case UserDataSolidVars.SHEAR_MODULUS_U:
					varName = "Shear Modulus (Unloading)";
					break;
				case UserDataSolidVars.SHEAR_MODULUS:
					varName = "Shear Modulus";
					break;
				case UserDataSolidVars.YOUNGS_MODULUS_13_L:
					varName = "Young's Modulus (E1 and Ez) (Loading)";
					break;
				case UserDataSolidVars.YOUNGS_MODULUS_13_U:
					varName = "Young's Modulus (E1 and Ez) (Unloading)";
					break;
				case UserDataSolidVars.YOUNGS_MODULUS_1_L:
					varName = "Young's Modulus (E1) (Loading)";
					break;
				case UserDataSolidVars.YOUNGS_MODULUS_1_U:
					varName = "Young's Modulus (E1) (Unloading)";
					break;
				case UserDataSolidVars.YOUNGS_MODULUS_2_L:
					varName = "Young's Modulus (E2) (Loading)";
					break;
				case UserDataSolidVars.YOUNGS_MODULUS_2_U:
					varName = "Young's Modulus (E2) (Unloading)";
					break;
				case UserDataSolidVars.YOUNGS_MODULUS_3_L:
					varName = "Young's Modulus (E3) (Loading)";
					break;
				case UserDataSolidVars.YOUNGS_MODULUS_3_U:
					varName = "Young's Modulus (E3) (Unloading)";
					break;
				case UserDataSolidVars.POISSONS_RATIO_12_L:
					varName = "Poisson's Ratio (v12) (Loading)";
					break;
				case UserDataSolidVars.POISSONS_RATIO_12_U:
					varName = "Poisson's Ratio (v12) (Unloading)";
					break;
				case UserDataSolidVars.POISSONS_RATIO_13_L:
					varName = "Poisson's Ratio (v13) (Loading)";
					break;
				case UserDataSolidVars.POISSONS_RATIO_13_U:
					varName = "Poisson's Ratio (v13) (Unloading)";
					break;
				case UserDataSolidVars.POISSONS_RATIO_23_L:
					varName = "Poisson's Ratio (v23) (Loading)";
					break;
				case UserDataSolidVars.POISSONS_RATIO_23_U:
					varName = "Poisson's Ratio (v23) (Unloading)";
					break;
				case UserDataSolidVars.SHEAR_MODULUS_12_L:
					varName = "Shear Modulus G12 (Loading)";
					break;
				case UserDataSolidVars.SHEAR_MODULUS_12_U:
					varName = "Shear Modulus G12 (Unloading)";
					break;
				case UserDataSolidVars.SHEAR_MODULUS_13_L:
					varName = "Shear Modulus G13 (Loading)";
					break;
				case UserDataSolidVars.SHEAR_MODULUS_13_U:
					varName = "Shear Modulus G13 (Unloading)";
					break;
				case UserDataSolidVars.SHEAR_MODULUS_23_L:
					varName = "Shear Modulus G23 (Loading)";
					break;
				case UserDataSolidVars.SHEAR_MODULUS_23_U:
					varName = "Shear Modulus G23 (Unloading)";
					break;
				case UserDataSolidVars.EVEC_1_X_L:
					varName = "Direction 1 X (Loading)";
					break;
				case UserDataSolidVars.EVEC_1_X_U:
					varName = "Direction 1 X (Unloading)";
					break;
				case UserDataSolidVars.EVEC_1_Y_L:
					varName = "Direction 1 Y (Loading)";
					break;
				case UserDataSolidVars.EVEC_1_Y_U:
					varName = "Direction 1 Y (Unloading)";
					break;
				case UserDataSolidVars.EVEC_1_Z_L:
					varName = "Direction 1 Z (Loading)";
					break;
				case UserDataSolidVars.EVEC_1_Z_U:
					varName = "Direction 1 Z (Unloading)";
					break;
				case UserDataSolidVars.EVEC_2_X_L:
					varName = "Direction 2 X (Loading)";
					break;
				case UserDataSolidVars.EVEC_2_X_U:
					varName = "Direction 2 X (Unloading)";
					break;
				case UserDataSolidVars.EVEC_2_Y_L:
					varName = "Direction 2 Y (Loading)";
					break;
				case UserDataSolidVars.EVEC_2_Y_U:
					varName = "Direction 2 Y (Unloading)";
					break;
				case UserDataSolidVars.EVEC_2_Z_L:
					varName = "Direction 2 Z (Loading)";
					break;
				case UserDataSolidVars.EVEC_2_Z_U:
					varName = "Direction 2 Z (Unloading)";
					break;
				case UserDataSolidVars.EVEC_3_X_L:
					varName = "Direction 3 X (Loading)";
					break;
				case UserDataSolidVars.EVEC_3_X_U:
					varName = "Direction 3 X (Unloading)";
					break;
				case UserDataSolidVars.EVEC_3_Y_L:
					varName = "Direction 3 Y (Loading)";
					break;
				case UserDataSolidVars.EVEC_3_Y_U:
					varName = "Direction 3 Y (Unloading)";
					break;
				case UserDataSolidVars.EVEC_3_Z_L:
					varName = "Direction 3 Z (Loading)";
					break;
				case UserDataSolidVars.EVEC_3_Z_U:
					varName = "Direction 3 Z (Unloading)";
					break;
				case UserDataSolidVars.MODULUS_NUMBER:
					varName = "Duncan-Chang Hyperbolic Modulus Number";
					break;
				case UserDataSolidVars.BULK_MODULUS:
					varName = "Duncan-Chang Hyperbolic Bulk Modulus";
					break;
				case UserDataSolidVars.MODULUS_EXP_N:
					varName = "Duncan-Chang Hyperbolic Modulus exp (n)";
					break;
				case UserDataSolidVars.BULK_MODULUS_EXP_M:
					varName = "Duncan-Chang Hyperbolic Bulk Modulus exp (m)";
					break;
				case UserDataSolidVars.ATMOSPHERIC_PRESSURE:
					varName = "Duncan-Chang Hyperbolic Atmospheric Pressure";
					break;
				case UserDataSolidVars.FAILURE_RATIO:
					varName = "Duncan-Chang Hyperbolic Failure Ratio (Rf)";
					break;
				case UserDataSolidVars.UNLOADING_MODULUS_NUMBER:
					varName = "Duncan-Chang Hyperbolic Unloading Modulus Number";
					break;
				case UserDataSolidVars.INITIAL_E_L:
					varName = "Non-linear Isotropic Initial E (Loading)";
					break;
				case UserDataSolidVars.INITIAL_E_U:
					varName = "Non-linear Isotropic Initial E (Unloading)";
					break;
				case UserDataSolidVars.ALPHA_L:
					varName = "Non-linear Isotropic Alpha (Loading)";
					break;
				case UserDataSolidVars.ALPHA_U:
					varName = "Non-linear Isotropic Alpha (Unloading)";
					break;
				case UserDataSolidVars.PREF_L:
					varName = "Non-linear Isotropic Pref (Loading)";
					break;
				case UserDataSolidVars.PREF_U:
					varName = "Non-linear Isotropic Pref (Unloading)";
					break;
				case UserDataSolidVars.A_PARAMETER_L:
					varName = "Non-linear Isotropic a Parameter (Loading)";
					break;
				case UserDataSolidVars.A_PARAMETER_U:
					varName = "Non-linear Isotropic a Parameter (Unloading)";
					break;
				case UserDataSolidVars.B_PARAMETER_L:
					varName = "Non-linear Isotropic b Parameter (Loading)";
					break;
				case UserDataSolidVars.B_PARAMETER_U:
					varName = "Non-linear Isotropic b Parameter (Unloading)";
					break;
				case UserDataSolidVars.M_PARAMETER_L:
					varName = "Non-linear Isotropic m Parameter (Loading)";
					break;
				case UserDataSolidVars.M_PARAMETER_U:
					varName = "Non-linear Isotropic m Parameter (Unloading)";
					break;
				case UserDataSolidVars.GAMMA_MAX_L:
					varName = "Non-linear Isotropic Gamma Max (Loading)";
					break;
				case UserDataSolidVars.GAMMA_MAX_U:
					varName = "Non-linear Isotropic Gamma Max (Unloading)";
					break;
				case UserDataSolidVars.GAMMA_Y_L:
					varName = "Non-linear Isotropic Gamma Y (Loading)";
					break;
				case UserDataSolidVars.GAMMA_Y_U:
					varName = "Non-linear Isotropic Gamma Y (Unloading)";
					break;
				case UserDataSolidVars.R_PARAMETER_L:
					varName = "Non-linear Isotropic r Parameter (Loading)";
					break;
				case UserDataSolidVars.R_PARAMETER_U:
					varName = "Non-linear Isotropic r Parameter (Unloading)";
					break;
				case UserDataSolidVars.SHEAR_MODULUS_REF_PRESSURE:
					varName = "Shear Modulus at Reference Pressure";
					break;
				case UserDataSolidVars.REF_PRESSURE_FOR_G:
					varName = "Reference Pressure for Shear Modulus";
					break;
				case UserDataSolidVars.MODULUS_EXPONENT:
					varName = "Modulus Exponent";
					break;
				case UserDataSolidVars.MIN_SHEAR_MODULUS:
					varName = "Minimum Shear Modulus";
					break;
				case UserDataSolidVars.G0_PARAMETER:
					varName = "Manzari and Dafalias G0 Parameter";
					break;
				case UserDataSolidVars.V_PARAMETER:
					varName = "Manzari and Dafalias v Parameter";
					break;
				case UserDataSolidVars.PATM_PARAMETER:
					varName = "Manzari and Dafalias Patm Parameter";
					break;
				case UserDataSolidVars.INITIAL_VOID_RATIO:
					varName = "Manzari and Dafalias Initial Void Ratio";
					break;
                    case UserDataSolidVars.G_REF:
					varName = "ChSoil G Ref";
					break;
                    case UserDataSolidVars.N_G:
					varName = "ChSoil n G";
					break;
                    case UserDataSolidVars.K_REF:
					varName = "ChSoil K Ref";
					break;
                    case UserDataSolidVars.M_K:
					varName = "m K";
					break;
                    case UserDataSolidVars.REF_PRESSURE:
					varName = "Reference Pressure";
					break;
                    case UserDataSolidVars.K_REF_ISO:
					varName = "CySoil/Double Yield K Ref iso";
					break;
                    case UserDataSolidVars.R_K:
					varName = "CySoil/Double Yield R K";
					break;
                    case UserDataSolidVars.E_REF_50:
					varName = "Hardening Soil E_Ref_50";
					break;
                    case UserDataSolidVars.E_REF_OED:
					varName = "Hardening Soil E_Ref_oed";
					break;
                    case UserDataSolidVars.E_REF_UR:
					varName = "Hardening Soil E_Ref_ur";
					break;
                    case UserDataSolidVars.M:
					varName = "Hardening Soil m";
					break;
                    case UserDataSolidVars.P_LIMIT:
					varName = "P Limit";
					break;
                    case UserDataSolidVars.G0_REF:
					varName = "Hardening Soil with Small Strain Stiffness G0_ref";
					break;
                    case UserDataSolidVars.GAMMA_07:
					varName = "Hardening Soil with Small Strain Stiffness Gamma_07";
					break;
                    case UserDataSolidVars.NORMAL_BEDDING_X:
					varName = "Swelling Rock Bedding Definition Normal Vector X";
					break;
                    case UserDataSolidVars.NORMAL_BEDDING_Y:
					varName = "Swelling Rock Bedding Definition Normal Vector Y";
					break;
                    case UserDataSolidVars.NORMAL_BEDDING_Z:
					varName = "Swelling Rock Bedding Definition Normal Vector Z";
					break;
                    case UserDataSolidVars.ELASTIC_MOD_TANGENTIAL:
					varName = "Swelling Rock Elastic Modulus Tangential to Bedding Plane";
					break;
                    case UserDataSolidVars.ELASTIC_MOD_NORMAL:
					varName = "Swelling Rock Elastic Modulus Normal to Bedding Plane";
					break;
                    case UserDataSolidVars.POISSONS_RATIO_OUT_BEDDING:
					varName = "Swelling Rock Poissons's Ratio out of Bedding Planes";
					break;
                    case UserDataSolidVars.POISSONS_RATIO_IN_BEDDING:
					varName = "Swelling Rock Poisson's Ratio within Bedding Planes";
					break;
					case UserDataSolidVars.MESH_QUALITY:
					varName = "Mesh Quality";
					break;
			}
			return varName;
		}

		/// <summary>
		/// Returns the short unit label for a variable, without brackets. Built-in solid results
		/// defer to ResultsSolidsMetaData.DataTypeUnits. Other variables take angle, pressure,
		/// permeability, inverse pressure or unit weight from units. Any variable not listed, such
		/// as a ratio or an exponent, gets an empty string.
		/// </summary>
		public static string userDataVarTypeToUnits(UserDataSolidVars dataType, LORRAVIA.Units units)
		{
			string retString = "";
			var nonUdv = userDataVarToNonUserDataType(dataType);
			// TOTAL_DATA_TYPES from the mapping means there is no built-in counterpart, which
			// sends the variable to the hand-written switch below.
			if (nonUdv != ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES)
			{
                // Passes false for brackets, unlike DataTypeToName, so the result is a bare label
                // that can sit next to a variable name.
                retString = ResultsSolidsMetaData.DataTypeUnits((ulong)nonUdv, units, false, LORRAVIA.Units.LabelLength.SHORT);
			}
			else
			{
				switch (dataType)
				{
					case UserDataSolidVars.PEAK_FRIC_ANGLE:
					case UserDataSolidVars.RES_FRIC_ANGLE:
					case UserDataSolidVars.DILATION_ANGLE:
					case UserDataSolidVars.UNSATURATED_SHEAR_STRENGTH_ANGLE:
					case UserDataSolidVars.CRITICAL_FRIC_ANGLE:
					case UserDataSolidVars.A1_PARAMETER:
					case UserDataSolidVars.A2_PARAMETER:
					case UserDataSolidVars.B1_PARAMETER:
					case UserDataSolidVars.B2_PARAMETER:
                    case UserDataSolidVars.PEAK_FRIC_ANGLE_1:
					case UserDataSolidVars.PEAK_FRIC_ANGLE_2:
					case UserDataSolidVars.RES_FRIC_ANGLE_1:
					case UserDataSolidVars.RES_FRIC_ANGLE_2:
					case UserDataSolidVars.DILATION_ANGLE_1:
					case UserDataSolidVars.DILATION_ANGLE_2:
                    case UserDataSolidVars.PHI_R:
                    case UserDataSolidVars.WAVINESS:
                    case UserDataSolidVars.RES_WAVINESS:
                    case UserDataSolidVars.FRIC_ANGLE_FAILURE:
                    case UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
                    case UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
                        // Friction, dilation and other angles use the project's angle unit. The
                        // anisotropic A1, A2, B1 and B2 parameters and the power curve waviness
                        // values also get angle units here.
                        retString = units.angle(LORRAVIA.Units.LabelLength.SHORT);
						break;

					case UserDataSolidVars.BUBBLING_PRESSURE:
					case UserDataSolidVars.FRED_XING_A:
					case UserDataSolidVars.AIR_ENTRY_PRESSURE:
					case UserDataSolidVars.PEAK_COHESION:
					case UserDataSolidVars.RES_COHESION:
					case UserDataSolidVars.TENSILE_STRENGTH:
					case UserDataSolidVars.RES_TENSILE_STRENGTH:
					case UserDataSolidVars.COMPRESSIVE_STRENGTH:
					case UserDataSolidVars.PEAK_DRUCKER_PRAGER_K:
					case UserDataSolidVars.RES_DRUCKER_PRAGER_K:
					case UserDataSolidVars.TENSILE_CUTOFF:
					case UserDataSolidVars.PRECONSOLIDATION_STRESS:
					case UserDataSolidVars.INITIAL_MEAN_STRESS:
					case UserDataSolidVars.MIN_BULK_MODULUS:
					case UserDataSolidVars.REF_MEAN_STRESS:
					case UserDataSolidVars.ATM_PRESSURE:
					case UserDataSolidVars.FLUID_BULK_MOD:
					case UserDataSolidVars.HARDENING_PROPERTY:
					case UserDataSolidVars.PEAK_COHESION_1:
					case UserDataSolidVars.PEAK_COHESION_2:
					case UserDataSolidVars.RES_COHESION_1:
					case UserDataSolidVars.RES_COHESION_2:
					case UserDataSolidVars.JCS:
					case UserDataSolidVars.PEAK_C:
					case UserDataSolidVars.RES_C:
					case UserDataSolidVars.PEAK_D:
					case UserDataSolidVars.RES_D:
					case UserDataSolidVars.MAX_SHEAR_STRENGTH:
					case UserDataSolidVars.RES_SHEAR_STRENGTH:
					case UserDataSolidVars.MIN_SHEAR_STRENGTH:
					case UserDataSolidVars.RES_MIN_SHEAR_STRENGTH:
					case UserDataSolidVars.NORM_CONS_CAP_PRESSURE:
					case UserDataSolidVars.MAX_SWELL_STRESS_NORMAL:
					case UserDataSolidVars.MAX_SWELL_STRESS_TANGENTIAL:
					case UserDataSolidVars.MIN_SWELL_STRESS:
					case UserDataSolidVars.SIGMA_COUPLING:
                    case UserDataSolidVars.YOUNGS_MODULUS_L:
					case UserDataSolidVars.YOUNGS_MODULUS_U:
					case UserDataSolidVars.RES_YOUNGS_MODULUS_L:
					case UserDataSolidVars.RES_YOUNGS_MODULUS_U:
					case UserDataSolidVars.SHEAR_MODULUS_L:
					case UserDataSolidVars.SHEAR_MODULUS_U:
					case UserDataSolidVars.SHEAR_MODULUS:
					case UserDataSolidVars.YOUNGS_MODULUS_13_L:
					case UserDataSolidVars.YOUNGS_MODULUS_13_U:
					case UserDataSolidVars.YOUNGS_MODULUS_1_L:
					case UserDataSolidVars.YOUNGS_MODULUS_1_U:
					case UserDataSolidVars.YOUNGS_MODULUS_2_L:
					case UserDataSolidVars.YOUNGS_MODULUS_2_U:
					case UserDataSolidVars.YOUNGS_MODULUS_3_L:
					case UserDataSolidVars.YOUNGS_MODULUS_3_U:
					case UserDataSolidVars.SHEAR_MODULUS_12_L:
					case UserDataSolidVars.SHEAR_MODULUS_12_U:
					case UserDataSolidVars.SHEAR_MODULUS_13_L:
					case UserDataSolidVars.SHEAR_MODULUS_13_U:
					case UserDataSolidVars.SHEAR_MODULUS_23_L:
					case UserDataSolidVars.SHEAR_MODULUS_23_U:
					case UserDataSolidVars.ATMOSPHERIC_PRESSURE:
					case UserDataSolidVars.INITIAL_E_L:
					case UserDataSolidVars.INITIAL_E_U:
					case UserDataSolidVars.PREF_L:
					case UserDataSolidVars.PREF_U:
					case UserDataSolidVars.GAMMA_MAX_L:
					case UserDataSolidVars.GAMMA_MAX_U:
					case UserDataSolidVars.SHEAR_MODULUS_REF_PRESSURE:
					case UserDataSolidVars.REF_PRESSURE_FOR_G:
					case UserDataSolidVars.MIN_SHEAR_MODULUS:
					case UserDataSolidVars.PATM_PARAMETER:
					case UserDataSolidVars.REF_PRESSURE:
					case UserDataSolidVars.E_REF_50:
					case UserDataSolidVars.E_REF_OED:
					case UserDataSolidVars.E_REF_UR:
					case UserDataSolidVars.P_LIMIT:
					case UserDataSolidVars.G0_REF:
					case UserDataSolidVars.ELASTIC_MOD_TANGENTIAL:
					case UserDataSolidVars.ELASTIC_MOD_NORMAL:
                        // Strengths, stresses, pressures and moduli, among others, share the
                        // pressure unit, since a modulus is stress per unit strain.
                        retString = units.pressure(LORRAVIA.Units.LabelLength.SHORT);
						break;
					case UserDataSolidVars.PERM_X:
					case UserDataSolidVars.PERM_Y:
					case UserDataSolidVars.PERM_Z:
					case UserDataSolidVars.K:
					case UserDataSolidVars.K1:
						// Directional permeabilities and the K and K1 hydraulic values use the
						// permeability unit.
						retString = units.permeability(LORRAVIA.Units.LabelLength.SHORT);
						break;

					case UserDataSolidVars.MV:
						// MV gets the reciprocal of the pressure unit; a pressure label of "kPa"
						// would give "1/kPa".
						retString = "1/" + units.pressure(LORRAVIA.Units.LabelLength.SHORT);
						break;
					case UserDataSolidVars.MAT_UNIT_WEIGHT:
					case UserDataSolidVars.WATER_UNIT_WEIGHT:
						retString = units.unit_weight(LORRAVIA.Units.LabelLength.SHORT);
						break;
				}
			}
			return retString;
		}

		/// <summary>
		/// Collects, in ascending enum order, every variable that belongs to the given strength
		/// model, by testing each value below NUM_VARS with that model's predicate. For
		/// MOHR_COULOMB this gives the nine values PEAK_FRIC_ANGLE (69) through AIR_ENTRY_VALUE
		/// (77). A strength type with no case returns an empty list.
		/// </summary>
		public static List<UserDataSolidVars> getAllUserDataVarsForStrengthType(MaterialStrengthType type)
		{
			List<UserDataSolidVars> retVars = new List<UserDataSolidVars>();
			for (int i = 0; i < (int)UserDataSolidVars.NUM_VARS; ++i)
			{
				UserDataSolidVars dataType = (UserDataSolidVars)i;
				// The type switch runs once per value, and each case adds the value only when its
				// model's predicate accepts it.
				switch (type)
				{
					case MaterialStrengthType.MOHR_COULOMB:
						if (isMohrCoulombProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.JOINTED_MOHR_COULOMB:
						if (isJointedMohrCoulombProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.HOEK_BROWN:
						if (isHoekBrownProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.DRUCKER_PRAGER:
						if (isDruckerPragerProperty(dataType)) { retVars.Add(dataType); }
						break;
						// Generalized and jointed generalized Hoek-Brown share one predicate. So
						// do Cam-Clay and modified Cam-Clay, and hardening soil with and without
						// small strain stiffness, so each pair yields identical lists.
						case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
					case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
						if (isGeneralizedHoekBrownProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.CAM_CLAY:
					case MaterialStrengthType.MODIFIED_CAM_CLAY:
						if (isCamClayProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
						if (isMohrCoulombWithCapProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
						if (isSofteningHardeningModelProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.BARCELONA_BASIC:
						if (isBarcelonBasicProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.NORSAND:
						if (isNorsandProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
						if (isBoundingSurfacePlasticityProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.MANZARI_AND_DAFALIAS:
						if (isManzariAndDafaliasProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:
						if (isSnowdenModAnisotropicLinearProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.ANISOTROPIC_LINEAR:
						if (isAnisotropicLinearProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.BARTON_BANDIS:
						if (isBartonBandisProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.HYPERBOLIC:
						if (isHyperbolicProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.POWER_CURVE:
						if (isPowerCurveProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.SHANSEP:
						if (isShansepProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.VERTICAL_STRESS_RATIO:
						if (isVerticalStressRatioProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.CH_SOIL:
						if (isChSoilProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.CY_SOIL:
						if (isCySoilProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.DOUBLE_YIELD:
						if (isDoubleYieldProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.HARDENING_SOIL:
					case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
						if (isHardeningSoilProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.SOFT_SOIL:
						if (isSoftSoilProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.SOFT_SOIL_CREEP:
						if (isSoftSoilCreepProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStrengthType.SWELLING_ROCK:
						if (isSwellingRockProperty(dataType)) { retVars.Add(dataType); }
						break;
				}
			}
			return retVars;
		}
		/// <summary>
		/// Nine Mohr-Coulomb values: peak and residual friction angle, cohesion and tensile
		/// strength, plus dilation angle and the two unsaturated parameters.
		/// </summary>
		private static bool isMohrCoulombProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.PEAK_FRIC_ANGLE ||
					dataType == UserDataSolidVars.RES_FRIC_ANGLE ||
					dataType == UserDataSolidVars.PEAK_COHESION ||
					dataType == UserDataSolidVars.RES_COHESION ||
					dataType == UserDataSolidVars.TENSILE_STRENGTH ||
					dataType == UserDataSolidVars.RES_TENSILE_STRENGTH ||
					dataType == UserDataSolidVars.DILATION_ANGLE ||
					dataType == UserDataSolidVars.UNSATURATED_SHEAR_STRENGTH_ANGLE ||
					dataType == UserDataSolidVars.AIR_ENTRY_VALUE);
		}

		/// <summary>
		/// The Mohr-Coulomb set without the unsaturated shear strength angle and air entry value,
		/// seven values in all.
		/// </summary>
		private static bool isJointedMohrCoulombProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.PEAK_FRIC_ANGLE ||
					dataType == UserDataSolidVars.RES_FRIC_ANGLE ||
					dataType == UserDataSolidVars.PEAK_COHESION ||
					dataType == UserDataSolidVars.RES_COHESION ||
					dataType == UserDataSolidVars.TENSILE_STRENGTH ||
					dataType == UserDataSolidVars.RES_TENSILE_STRENGTH ||
					dataType == UserDataSolidVars.DILATION_ANGLE);
		}

		/// <summary>
		/// Hoek-Brown peak and residual a, mb and s, plus compressive strength and the dilation
		/// parameter, eight values.
		/// </summary>
		private static bool isHoekBrownProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.PEAK_A ||
					dataType == UserDataSolidVars.RES_A ||
					dataType == UserDataSolidVars.COMPRESSIVE_STRENGTH ||
					dataType == UserDataSolidVars.PEAK_MB ||
					dataType == UserDataSolidVars.RES_MB ||
					dataType == UserDataSolidVars.PEAK_S ||
					dataType == UserDataSolidVars.RES_S ||
					dataType == UserDataSolidVars.DILATION_PARAMETER);
		}

		/// <summary>
		/// Drucker-Prager peak and residual q and k, the two tensile strengths and the dilation
		/// parameter. It shares no friction angle or cohesion value with Mohr-Coulomb.
		/// </summary>
		private static bool isDruckerPragerProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.TENSILE_STRENGTH ||
					dataType == UserDataSolidVars.RES_TENSILE_STRENGTH ||
					dataType == UserDataSolidVars.DILATION_PARAMETER ||
					dataType == UserDataSolidVars.PEAK_DRUCKER_PRAGER_Q ||
					dataType == UserDataSolidVars.RES_DRUCKER_PRAGER_Q ||
					dataType == UserDataSolidVars.PEAK_DRUCKER_PRAGER_K ||
					dataType == UserDataSolidVars.RES_DRUCKER_PRAGER_K);
		}

		/// <summary>
		/// The Hoek-Brown set plus MI and TENSILE_CUTOFF, ten values, used for both generalized
		/// Hoek-Brown types.
		/// </summary>
		private static bool isGeneralizedHoekBrownProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.COMPRESSIVE_STRENGTH ||
					dataType == UserDataSolidVars.PEAK_MB ||
					dataType == UserDataSolidVars.RES_MB ||
					dataType == UserDataSolidVars.PEAK_S ||
					dataType == UserDataSolidVars.RES_S ||
					dataType == UserDataSolidVars.DILATION_PARAMETER ||
					dataType == UserDataSolidVars.PEAK_A ||
					dataType == UserDataSolidVars.RES_A ||
					dataType == UserDataSolidVars.MI ||
					dataType == UserDataSolidVars.TENSILE_CUTOFF);
		}

		/// <summary>
		/// Seven Cam-Clay values, used for both Cam-Clay variants. Barcelona Basic below reuses
		/// five of them but leaves out N_PARAMETER and GAMMA.
		/// </summary>
		private static bool isCamClayProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.CRITICAL_STATE_SLOPE ||
					dataType == UserDataSolidVars.N_PARAMETER ||
					dataType == UserDataSolidVars.GAMMA ||
					dataType == UserDataSolidVars.KAPPA ||
					dataType == UserDataSolidVars.OVERCONSOLIDATION_RATIO ||
					dataType == UserDataSolidVars.PRECONSOLIDATION_STRESS ||
					dataType == UserDataSolidVars.LAMBDA);
		}

		/// <summary>
		/// Membership test written as a switch: the listed values return true and everything else
		/// falls through to false. The six values are all peak or initial terms.
		/// </summary>
		private static bool isMohrCoulombWithCapProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.PEAK_FRIC_ANGLE:
				case UserDataSolidVars.PEAK_COHESION:
				case UserDataSolidVars.TENSILE_STRENGTH:
				case UserDataSolidVars.DILATION_ANGLE:
				case UserDataSolidVars.INITIAL_MEAN_STRESS:
				case UserDataSolidVars.LAMBDA_KAPPA:
					return true;
			}
			return false;
		}

		/// <summary>
		/// The Mohr-Coulomb with cap set plus HARDENING_PROPERTY, seven values.
		/// </summary>
		private static bool isSofteningHardeningModelProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.PEAK_FRIC_ANGLE:
				case UserDataSolidVars.PEAK_COHESION:
				case UserDataSolidVars.TENSILE_STRENGTH:
				case UserDataSolidVars.DILATION_ANGLE:
				case UserDataSolidVars.INITIAL_MEAN_STRESS:
				case UserDataSolidVars.LAMBDA_KAPPA:
				case UserDataSolidVars.HARDENING_PROPERTY:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Fourteen Barcelona Basic values: five shared with Cam-Clay and nine of its own, from
		/// SPECIFIC_VOL through ATM_PRESSURE.
		/// </summary>
		private static bool isBarcelonBasicProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.CRITICAL_STATE_SLOPE:
				case UserDataSolidVars.KAPPA:
				case UserDataSolidVars.OVERCONSOLIDATION_RATIO:
				case UserDataSolidVars.PRECONSOLIDATION_STRESS:
				case UserDataSolidVars.LAMBDA:
				case UserDataSolidVars.SPECIFIC_VOL:
				case UserDataSolidVars.ALFA_FACTOR:
				case UserDataSolidVars.MIN_BULK_MODULUS:
				case UserDataSolidVars.K_TENSION_SUCTION:
				case UserDataSolidVars.KAPPA_SUCTION:
				case UserDataSolidVars.R_PARAMETER:
				case UserDataSolidVars.BETA:
				case UserDataSolidVars.REF_MEAN_STRESS:
				case UserDataSolidVars.ATM_PRESSURE:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Eleven NorSand values. OVERCONSOLIDATION_RATIO and INITIAL_MEAN_STRESS are shared with
		/// other models, and the rest are NorSand-specific enum values.
		/// </summary>
		private static bool isNorsandProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.OVERCONSOLIDATION_RATIO:
				case UserDataSolidVars.CRITICAL_FRIC_RATIO:
				case UserDataSolidVars.SLOPE_CSL:
				case UserDataSolidVars.PLASTIC_HARDENING_MOD:
				case UserDataSolidVars.INITIAL_MEAN_STRESS:
				case UserDataSolidVars.DILATION_COEF:
				case UserDataSolidVars.VOL_COUPLING_COEF:
				case UserDataSolidVars.CHANGE_HARDENING_MOD:
				case UserDataSolidVars.INIT_STATE:
				case UserDataSolidVars.ALTITUDE_CSL:
				case UserDataSolidVars.FLUID_BULK_MOD:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Seven bounding surface plasticity values: the peak friction angle, cohesion and tensile
		/// strength, plus its own critical friction angle, hardening property, modulus ratio and
		/// power term.
		/// </summary>
		private static bool isBoundingSurfacePlasticityProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.PEAK_FRIC_ANGLE:
				case UserDataSolidVars.PEAK_COHESION:
				case UserDataSolidVars.TENSILE_STRENGTH:
				case UserDataSolidVars.CRITICAL_FRIC_ANGLE:
				case UserDataSolidVars.HARDENING_PROPERTY:
				case UserDataSolidVars.PLASTIC_MOD_RATIO:
				case UserDataSolidVars.POWER_TERM:
					return true;
			}
			return false;
		}

		/// <summary>
		/// The thirteen Manzari and Dafalias strength values, CRITICAL_STATE_M through
		/// CZ_PARAMETER. Its stiffness values are tested separately by
		/// isManzariAndDafaliasStiffnessProperty.
		/// </summary>
		private static bool isManzariAndDafaliasProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.CRITICAL_STATE_M ||
					dataType == UserDataSolidVars.C_PARAMETER ||
					dataType == UserDataSolidVars.LAMBDA_C ||
					dataType == UserDataSolidVars.E0_PARAMETER ||
					dataType == UserDataSolidVars.XI_PARAMETER ||
					dataType == UserDataSolidVars.YIELD_SURFACE_M ||
					dataType == UserDataSolidVars.H0_PARAMETER ||
					dataType == UserDataSolidVars.CH_PARAMETER ||
					dataType == UserDataSolidVars.NB_PARAMETER ||
					dataType == UserDataSolidVars.A0_PARAMETER ||
					dataType == UserDataSolidVars.ND_PARAMETER ||
					dataType == UserDataSolidVars.Z_MAX ||
					dataType == UserDataSolidVars.CZ_PARAMETER);
		}

		/// <summary>
		/// Snowden modified anisotropic linear: A1, A2, B1, B2 and the three components of the
		/// anisotropy normal, seven values.
		/// </summary>
		private static bool isSnowdenModAnisotropicLinearProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.A1_PARAMETER ||
					dataType == UserDataSolidVars.A2_PARAMETER ||
					dataType == UserDataSolidVars.B1_PARAMETER ||
					dataType == UserDataSolidVars.B2_PARAMETER ||
					dataType == UserDataSolidVars.NORMAL_ANISOTROPIC_X ||
					dataType == UserDataSolidVars.NORMAL_ANISOTROPIC_Y ||
					dataType == UserDataSolidVars.NORMAL_ANISOTROPIC_Z);
		}

		/// <summary>
		/// Anisotropic linear, seventeen values: tensile strengths, A1, B1 and the anisotropy
		/// normal, plus two numbered sets of peak and residual cohesion, peak and residual friction
		/// angle, and dilation angle.
		/// </summary>
		private static bool isAnisotropicLinearProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.TENSILE_STRENGTH ||
					dataType == UserDataSolidVars.RES_TENSILE_STRENGTH ||
					dataType == UserDataSolidVars.A1_PARAMETER ||
					dataType == UserDataSolidVars.B1_PARAMETER ||
					dataType == UserDataSolidVars.NORMAL_ANISOTROPIC_X ||
					dataType == UserDataSolidVars.NORMAL_ANISOTROPIC_Y ||
					dataType == UserDataSolidVars.NORMAL_ANISOTROPIC_Z ||
					dataType == UserDataSolidVars.PEAK_COHESION_1 ||
					dataType == UserDataSolidVars.PEAK_COHESION_2 ||
					dataType == UserDataSolidVars.RES_COHESION_1 ||
					dataType == UserDataSolidVars.RES_COHESION_2 ||
					dataType == UserDataSolidVars.PEAK_FRIC_ANGLE_1 ||
					dataType == UserDataSolidVars.PEAK_FRIC_ANGLE_2 ||
					dataType == UserDataSolidVars.RES_FRIC_ANGLE_1 ||
					dataType == UserDataSolidVars.RES_FRIC_ANGLE_2 ||
					dataType == UserDataSolidVars.DILATION_ANGLE_1 ||
					dataType == UserDataSolidVars.DILATION_ANGLE_2);
		}

		/// <summary>
		/// Barton-Bandis Phi r, JRC and JCS plus the shared dilation angle.
		/// </summary>
		private static bool isBartonBandisProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.PHI_R ||
					dataType == UserDataSolidVars.JRC ||
					dataType == UserDataSolidVars.JCS ||
					dataType == UserDataSolidVars.DILATION_ANGLE);
		}

		/// <summary>
		/// Hyperbolic: peak and residual friction angle and cohesion plus DILATION_RATIO, five
		/// values.
		/// </summary>
		private static bool isHyperbolicProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.PEAK_FRIC_ANGLE ||
					dataType == UserDataSolidVars.RES_FRIC_ANGLE ||
					dataType == UserDataSolidVars.PEAK_COHESION ||
					dataType == UserDataSolidVars.RES_COHESION ||
					dataType == UserDataSolidVars.DILATION_RATIO);
		}

		/// <summary>
		/// Power curve: peak and residual a, b, c, d and waviness plus DILATION_RATIO, eleven
		/// values.
		/// </summary>
		private static bool isPowerCurveProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.PEAK_A ||
					dataType == UserDataSolidVars.RES_A ||
					dataType == UserDataSolidVars.DILATION_RATIO ||
					dataType == UserDataSolidVars.PEAK_B ||
					dataType == UserDataSolidVars.RES_B ||
					dataType == UserDataSolidVars.PEAK_C ||
					dataType == UserDataSolidVars.RES_C ||
					dataType == UserDataSolidVars.PEAK_D ||
					dataType == UserDataSolidVars.RES_D ||
					dataType == UserDataSolidVars.WAVINESS ||
					dataType == UserDataSolidVars.RES_WAVINESS);
		}

		/// <summary>
		/// SHANSEP, ten values: tensile strengths, peak and residual s, a and m, and maximum and
		/// residual shear strength.
		/// </summary>
		private static bool isShansepProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.TENSILE_STRENGTH:
				case UserDataSolidVars.RES_TENSILE_STRENGTH:
				case UserDataSolidVars.PEAK_S:
				case UserDataSolidVars.RES_S:
				case UserDataSolidVars.PEAK_A:
				case UserDataSolidVars.RES_A:
				case UserDataSolidVars.PEAK_M:
				case UserDataSolidVars.RES_M:
				case UserDataSolidVars.MAX_SHEAR_STRENGTH:
				case UserDataSolidVars.RES_SHEAR_STRENGTH:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Vertical stress ratio, eight values: tensile strengths, peak and residual ratio, and
		/// minimum and maximum shear strengths with their residuals.
		/// </summary>
		private static bool isVerticalStressRatioProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.TENSILE_STRENGTH ||
					dataType == UserDataSolidVars.RES_TENSILE_STRENGTH ||
					dataType == UserDataSolidVars.VERTICAL_STRESS_RATIO ||
					dataType == UserDataSolidVars.RES_VERTICAL_STRESS_RATIO ||
					dataType == UserDataSolidVars.MIN_SHEAR_STRENGTH ||
					dataType == UserDataSolidVars.RES_MIN_SHEAR_STRENGTH ||
					dataType == UserDataSolidVars.MAX_SHEAR_STRENGTH ||
					dataType == UserDataSolidVars.RES_SHEAR_STRENGTH);
		}

		/// <summary>
		/// CH soil: cohesion, tensile strength, dilation angle and four friction angle and failure
		/// terms, seven values.
		/// </summary>
		private static bool isChSoilProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.PEAK_COHESION:
				case UserDataSolidVars.TENSILE_STRENGTH:
				case UserDataSolidVars.DILATION_ANGLE:
				case UserDataSolidVars.FRIC_ANGLE_FAILURE:
				case UserDataSolidVars.FAIL_RATIO:
				case UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
				case UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
					return true;
			}
			return false;
		}

		/// <summary>
		/// CY soil: the CH soil set plus BETA, ALFA_CAP and NORM_CONS_CAP_PRESSURE, ten values.
		/// </summary>
		private static bool isCySoilProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.PEAK_COHESION:
				case UserDataSolidVars.TENSILE_STRENGTH:
				case UserDataSolidVars.DILATION_ANGLE:
				case UserDataSolidVars.BETA:
				case UserDataSolidVars.FRIC_ANGLE_FAILURE:
				case UserDataSolidVars.FAIL_RATIO:
				case UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
				case UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
				case UserDataSolidVars.ALFA_CAP:
				case UserDataSolidVars.NORM_CONS_CAP_PRESSURE:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Double yield: the CY soil set without ALFA_CAP, nine values.
		/// </summary>
		private static bool isDoubleYieldProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.PEAK_COHESION:
				case UserDataSolidVars.TENSILE_STRENGTH:
				case UserDataSolidVars.DILATION_ANGLE:
				case UserDataSolidVars.BETA:
				case UserDataSolidVars.FRIC_ANGLE_FAILURE:
				case UserDataSolidVars.FAIL_RATIO:
				case UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
				case UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
				case UserDataSolidVars.NORM_CONS_CAP_PRESSURE:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Hardening soil, ten values: the peak Mohr-Coulomb terms plus INITIAL_MEAN_STRESS,
		/// FAIL_RATIO, E_0, E_MAX, K0_NORM_CONSOLIDATION and OCR_STRESS. It is also used for the
		/// small strain stiffness variant.
		/// </summary>
		private static bool isHardeningSoilProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.PEAK_FRIC_ANGLE:
				case UserDataSolidVars.PEAK_COHESION:
				case UserDataSolidVars.TENSILE_STRENGTH:
				case UserDataSolidVars.DILATION_ANGLE:
				case UserDataSolidVars.INITIAL_MEAN_STRESS:
				case UserDataSolidVars.FAIL_RATIO:
				case UserDataSolidVars.E_0:
				case UserDataSolidVars.E_MAX:
				case UserDataSolidVars.K0_NORM_CONSOLIDATION:
				case UserDataSolidVars.OCR_STRESS:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Soft soil, nine values: the peak Mohr-Coulomb terms plus KAPPA, LAMBDA,
		/// INITIAL_MEAN_STRESS, K0_NORM_CONSOLIDATION and OCR_STRESS.
		/// </summary>
		private static bool isSoftSoilProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.PEAK_FRIC_ANGLE:
				case UserDataSolidVars.PEAK_COHESION:
				case UserDataSolidVars.TENSILE_STRENGTH:
				case UserDataSolidVars.DILATION_ANGLE:
				case UserDataSolidVars.KAPPA:
				case UserDataSolidVars.LAMBDA:
				case UserDataSolidVars.INITIAL_MEAN_STRESS:
				case UserDataSolidVars.K0_NORM_CONSOLIDATION:
				case UserDataSolidVars.OCR_STRESS:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Soft soil creep: the soft soil set plus MU, ten values.
		/// </summary>
		private static bool isSoftSoilCreepProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.PEAK_FRIC_ANGLE:
				case UserDataSolidVars.PEAK_COHESION:
				case UserDataSolidVars.TENSILE_STRENGTH:
				case UserDataSolidVars.DILATION_ANGLE:
				case UserDataSolidVars.KAPPA:
				case UserDataSolidVars.LAMBDA:
				case UserDataSolidVars.INITIAL_MEAN_STRESS:
				case UserDataSolidVars.K0_NORM_CONSOLIDATION:
				case UserDataSolidVars.OCR_STRESS:
				case UserDataSolidVars.MU:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Swelling rock, fourteen values: peak friction angle, cohesion, tensile strength and
		/// dilation angle, plus ten swelling terms.
		/// </summary>
		private static bool isSwellingRockProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.PEAK_FRIC_ANGLE:
				case UserDataSolidVars.PEAK_COHESION:
				case UserDataSolidVars.TENSILE_STRENGTH:
				case UserDataSolidVars.A0:
				case UserDataSolidVars.A_PLASTIC:
				case UserDataSolidVars.A_ELASTIC:
				case UserDataSolidVars.DILATION_ANGLE:
				case UserDataSolidVars.MAX_PLASTIC_VOL_STRAIN:
				case UserDataSolidVars.K_SWELL_NORMAL:
				case UserDataSolidVars.K_SWELL_TANGENTIAL:
				case UserDataSolidVars.MAX_SWELL_STRESS_NORMAL:
				case UserDataSolidVars.MAX_SWELL_STRESS_TANGENTIAL:
				case UserDataSolidVars.MIN_SWELL_STRESS:
				case UserDataSolidVars.SIGMA_COUPLING:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Stiffness counterpart of getAllUserDataVarsForStrengthType. It returns, in enum order,
		/// the variables that the model's predicate accepts, or an empty list for a type with no
		/// case. For ISOTROPIC the result is the loading and unloading forms of Young's modulus,
		/// residual Young's modulus and Poisson's ratio.
		/// </summary>
		public static List<UserDataSolidVars> getAllUserDataVarsForStiffnessType(MaterialStiffnessType type)
		{
			List<UserDataSolidVars> retVars = new List<UserDataSolidVars>();
			for (int i = 0; i < (int)UserDataSolidVars.NUM_VARS; ++i)
			{
				UserDataSolidVars dataType = (UserDataSolidVars)i;
				switch (type)
				{
					case MaterialStiffnessType.ISOTROPIC:
						if (isIsotropicProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
						if (isTransverselyIsotropicProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.ORTHOTROPIC:
						if (isOrthotropicProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC:
						if (isDuncanChangHyperbolicProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
						if (isNonLinearIsotropicProperty(dataType)) { retVars.Add(dataType); }
						break;
					// The Cam-Clay isotropic and Barcelona Basic stiffness types share one
					// predicate. So do CY soil with double yield, and soft soil with soft soil
					// creep.
					case MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH:
					case MaterialStiffnessType.BARCELONA_BASIC:
						if (isIsotropicCamClayProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.NORSAND_STIFFNESS:
						if (isNorsandStiffnessProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS:
						if (isManzariAndDafaliasStiffnessProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.CH_SOIL_STIFFNESS:
						if (isChSoilStiffnessProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.CY_SOIL_STIFFNESS:
					case MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS:
						if (isCySoilStiffnessProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS:
						if (isHardeningSoilStiffnessProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN:
						if (isHardeningSoilWithSmallStrainStiffnessProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.SOFT_SOIL:
					case MaterialStiffnessType.SOFT_SOIL_CREEP:
						if (isSoftSoilStiffnessProperty(dataType)) { retVars.Add(dataType); }
						break;
					case MaterialStiffnessType.SWELLING_ROCK:
						if (isSwellingRockStiffnessProperty(dataType)) { retVars.Add(dataType); }
						break;
				}
			}
			return retVars;
		}

		/// <summary>
		/// Six isotropic values: loading and unloading forms of Young's modulus, residual Young's
		/// modulus and Poisson's ratio.
		/// </summary>
		private static bool isIsotropicProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.YOUNGS_MODULUS_L ||
					dataType == UserDataSolidVars.YOUNGS_MODULUS_U ||
					dataType == UserDataSolidVars.RES_YOUNGS_MODULUS_L ||
					dataType == UserDataSolidVars.RES_YOUNGS_MODULUS_U ||
					dataType == UserDataSolidVars.POISSONS_RATIO_L ||
					dataType == UserDataSolidVars.POISSONS_RATIO_U);
		}

		/// <summary>
		/// Transversely isotropic, sixteen values: loading and unloading forms of shear modulus,
		/// E13, E2, v12 and v13, plus the three components of direction 2.
		/// </summary>
		private static bool isTransverselyIsotropicProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.SHEAR_MODULUS_L:
				case UserDataSolidVars.SHEAR_MODULUS_U:
				case UserDataSolidVars.YOUNGS_MODULUS_13_L:
				case UserDataSolidVars.YOUNGS_MODULUS_13_U:
				case UserDataSolidVars.YOUNGS_MODULUS_2_L:
				case UserDataSolidVars.YOUNGS_MODULUS_2_U:
				case UserDataSolidVars.POISSONS_RATIO_12_L:
				case UserDataSolidVars.POISSONS_RATIO_12_U:
				case UserDataSolidVars.POISSONS_RATIO_13_L:
				case UserDataSolidVars.POISSONS_RATIO_13_U:
				case UserDataSolidVars.EVEC_2_X_L:
				case UserDataSolidVars.EVEC_2_X_U:
				case UserDataSolidVars.EVEC_2_Y_L:
				case UserDataSolidVars.EVEC_2_Y_U:
				case UserDataSolidVars.EVEC_2_Z_L:
				case UserDataSolidVars.EVEC_2_Z_U:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Orthotropic, thirty values: loading and unloading forms of E1 to E3, v12, v13, v23, G12,
		/// G13 and G23, plus the components of directions 1 and 2.
		/// </summary>
		private static bool isOrthotropicProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.YOUNGS_MODULUS_1_L ||
					dataType == UserDataSolidVars.YOUNGS_MODULUS_1_U ||
					dataType == UserDataSolidVars.YOUNGS_MODULUS_2_L ||
					dataType == UserDataSolidVars.YOUNGS_MODULUS_2_U ||
					dataType == UserDataSolidVars.YOUNGS_MODULUS_3_L ||
					dataType == UserDataSolidVars.YOUNGS_MODULUS_3_U ||
					dataType == UserDataSolidVars.POISSONS_RATIO_12_L ||
					dataType == UserDataSolidVars.POISSONS_RATIO_12_U ||
					dataType == UserDataSolidVars.POISSONS_RATIO_13_L ||
					dataType == UserDataSolidVars.POISSONS_RATIO_13_U ||
					dataType == UserDataSolidVars.POISSONS_RATIO_23_L ||
					dataType == UserDataSolidVars.POISSONS_RATIO_23_U ||
					dataType == UserDataSolidVars.SHEAR_MODULUS_12_L ||
					dataType == UserDataSolidVars.SHEAR_MODULUS_12_U ||
					dataType == UserDataSolidVars.SHEAR_MODULUS_13_L ||
					dataType == UserDataSolidVars.SHEAR_MODULUS_13_U ||
					dataType == UserDataSolidVars.SHEAR_MODULUS_23_L ||
					dataType == UserDataSolidVars.SHEAR_MODULUS_23_U ||
					dataType == UserDataSolidVars.EVEC_1_X_L ||
					dataType == UserDataSolidVars.EVEC_1_X_U ||
					dataType == UserDataSolidVars.EVEC_1_Y_L ||
					dataType == UserDataSolidVars.EVEC_1_Y_U ||
					dataType == UserDataSolidVars.EVEC_1_Z_L ||
					dataType == UserDataSolidVars.EVEC_1_Z_U ||
					dataType == UserDataSolidVars.EVEC_2_X_L ||
					dataType == UserDataSolidVars.EVEC_2_X_U ||
					dataType == UserDataSolidVars.EVEC_2_Y_L ||
					dataType == UserDataSolidVars.EVEC_2_Y_U ||
					dataType == UserDataSolidVars.EVEC_2_Z_L ||
					dataType == UserDataSolidVars.EVEC_2_Z_U);
		}

		/// <summary>
		/// Duncan-Chang hyperbolic: POISSONS_RATIO plus seven modulus, exponent, pressure and ratio
		/// terms, eight values.
		/// </summary>
		private static bool isDuncanChangHyperbolicProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.POISSONS_RATIO ||
					dataType == UserDataSolidVars.MODULUS_NUMBER ||
					dataType == UserDataSolidVars.BULK_MODULUS ||
					dataType == UserDataSolidVars.MODULUS_EXP_N ||
					dataType == UserDataSolidVars.BULK_MODULUS_EXP_M ||
					dataType == UserDataSolidVars.ATMOSPHERIC_PRESSURE ||
					dataType == UserDataSolidVars.FAILURE_RATIO ||
					dataType == UserDataSolidVars.UNLOADING_MODULUS_NUMBER);
		}

		/// <summary>
		/// Non-linear isotropic, twenty-two values: loading and unloading forms of eleven
		/// quantities. These are residual Young's modulus, Poisson's ratio, initial E, alpha, pref,
		/// a, b, m, gamma max, gamma y and r.
		/// </summary>
		private static bool isNonLinearIsotropicProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.RES_YOUNGS_MODULUS_L ||
					dataType == UserDataSolidVars.RES_YOUNGS_MODULUS_U ||
					dataType == UserDataSolidVars.POISSONS_RATIO_L ||
					dataType == UserDataSolidVars.POISSONS_RATIO_U ||
					dataType == UserDataSolidVars.INITIAL_E_L ||
					dataType == UserDataSolidVars.INITIAL_E_U ||
					dataType == UserDataSolidVars.ALPHA_L ||
					dataType == UserDataSolidVars.ALPHA_U ||
					dataType == UserDataSolidVars.PREF_L ||
					dataType == UserDataSolidVars.PREF_U ||
					dataType == UserDataSolidVars.A_PARAMETER_L ||
					dataType == UserDataSolidVars.A_PARAMETER_U ||
					dataType == UserDataSolidVars.B_PARAMETER_L ||
					dataType == UserDataSolidVars.B_PARAMETER_U ||
					dataType == UserDataSolidVars.M_PARAMETER_L ||
					dataType == UserDataSolidVars.M_PARAMETER_U ||
					dataType == UserDataSolidVars.GAMMA_MAX_L ||
					dataType == UserDataSolidVars.GAMMA_MAX_U ||
					dataType == UserDataSolidVars.GAMMA_Y_L ||
					dataType == UserDataSolidVars.GAMMA_Y_U ||
					dataType == UserDataSolidVars.R_PARAMETER_L ||
					dataType == UserDataSolidVars.R_PARAMETER_U);
		}

		/// <summary>
		/// Only POISSONS_RATIO and SHEAR_MODULUS, for the Cam-Clay and Barcelona Basic stiffness
		/// types.
		/// </summary>
		private static bool isIsotropicCamClayProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.POISSONS_RATIO ||
					dataType == UserDataSolidVars.SHEAR_MODULUS);
		}

		/// <summary>
		/// NorSand stiffness: POISSONS_RATIO plus reference shear modulus, its reference pressure,
		/// the modulus exponent and minimum shear modulus.
		/// </summary>
		private static bool isNorsandStiffnessProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.POISSONS_RATIO ||
					dataType == UserDataSolidVars.SHEAR_MODULUS_REF_PRESSURE ||
					dataType == UserDataSolidVars.REF_PRESSURE_FOR_G ||
					dataType == UserDataSolidVars.MODULUS_EXPONENT ||
					dataType == UserDataSolidVars.MIN_SHEAR_MODULUS);
		}

		/// <summary>
		/// Manzari and Dafalias stiffness: G0, v, Patm and the initial void ratio.
		/// </summary>
		private static bool isManzariAndDafaliasStiffnessProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.G0_PARAMETER ||
					dataType == UserDataSolidVars.V_PARAMETER ||
					dataType == UserDataSolidVars.PATM_PARAMETER ||
					dataType == UserDataSolidVars.INITIAL_VOID_RATIO);
		}

		/// <summary>
		/// CH soil stiffness: G ref, n G, K ref, m K and the reference pressure.
		/// </summary>
		private static bool isChSoilStiffnessProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.G_REF ||
					dataType == UserDataSolidVars.N_G ||
					dataType == UserDataSolidVars.K_REF ||
					dataType == UserDataSolidVars.M_K ||
					dataType == UserDataSolidVars.REF_PRESSURE);
		}

		/// <summary>
		/// CY soil and double yield stiffness: POISSONS_RATIO, M_K, REF_PRESSURE, K_REF_ISO and
		/// R_K. M_K and REF_PRESSURE are shared with CH soil.
		/// </summary>
		private static bool isCySoilStiffnessProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.POISSONS_RATIO ||
					dataType == UserDataSolidVars.M_K ||
					dataType == UserDataSolidVars.REF_PRESSURE ||
					dataType == UserDataSolidVars.K_REF_ISO ||
					dataType == UserDataSolidVars.R_K);
		}

		/// <summary>
		/// Hardening soil stiffness, seven values; the small strain version below adds G0_REF and
		/// GAMMA_07.
		/// </summary>
		private static bool isHardeningSoilStiffnessProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.POISSONS_RATIO:
				case UserDataSolidVars.REF_PRESSURE:
				case UserDataSolidVars.E_REF_50:
				case UserDataSolidVars.E_REF_OED:
				case UserDataSolidVars.E_REF_UR:
				case UserDataSolidVars.M:
				case UserDataSolidVars.P_LIMIT:
					return true;
			}
			return false;
		}

		/// <summary>
		/// The hardening soil stiffness set plus G0_REF and GAMMA_07, nine values.
		/// </summary>
		private static bool isHardeningSoilWithSmallStrainStiffnessProperty(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.POISSONS_RATIO:
				case UserDataSolidVars.REF_PRESSURE:
				case UserDataSolidVars.E_REF_50:
				case UserDataSolidVars.E_REF_OED:
				case UserDataSolidVars.E_REF_UR:
				case UserDataSolidVars.M:
				case UserDataSolidVars.P_LIMIT:
				case UserDataSolidVars.G0_REF:
				case UserDataSolidVars.GAMMA_07:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Soft soil and soft soil creep stiffness: only POISSONS_RATIO and P_LIMIT.
		/// </summary>
		private static bool isSoftSoilStiffnessProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.POISSONS_RATIO ||
					dataType == UserDataSolidVars.P_LIMIT);
		}

		/// <summary>
		/// Swelling rock stiffness, eight values: SHEAR_MODULUS, the bedding normal components, the
		/// two bedding moduli and the two bedding Poisson's ratios.
		/// </summary>
		private static bool isSwellingRockStiffnessProperty(UserDataSolidVars dataType)
		{
			return (dataType == UserDataSolidVars.SHEAR_MODULUS ||
					dataType == UserDataSolidVars.NORMAL_BEDDING_X ||
					dataType == UserDataSolidVars.NORMAL_BEDDING_Y ||
					dataType == UserDataSolidVars.NORMAL_BEDDING_Z ||
					dataType == UserDataSolidVars.ELASTIC_MOD_TANGENTIAL ||
					dataType == UserDataSolidVars.ELASTIC_MOD_NORMAL ||
					dataType == UserDataSolidVars.POISSONS_RATIO_OUT_BEDDING ||
					dataType == UserDataSolidVars.POISSONS_RATIO_IN_BEDDING);
		}

		// compute the engine error given the input directory and file name
		public static string getComputeProblemString(string baseFilename, RS3Project stageSource)
		{
			// Returns null when the run finished and converged. A did-not-compute result takes
			// priority, so convergence is checked only when the engine finished. Both checks read
			// engine.log in the results folder for baseFilename.
			string engineError = null;
			int nonConvStage;
			int engineFailureStage;
			// Resolves to the IStagedProject overload, which checks the run against all of the
			// project's stages.
			if(getDidNotCompute(baseFilename, stageSource, out engineFailureStage))
			{
				engineError = "Error: The engine did not finish computing.";
			}
			else if(getDidNotConverge(baseFilename, stageSource, out nonConvStage))
			{
				// nonConvStage is zero based, so adding one gives the number a user sees; a value
				// of 1 prints "stage 2".
				engineError = "Warning: The number of iterations exceeded the maximum number allowable in stage " + (nonConvStage + 1) + "." + Environment.NewLine
					+ "Convergence may not have been established or the problem is unstable.";
			}

			return engineError;
		}

		// get the stage index (0 based) of the first nonconverged stage, out parameter will be -1 if none
		// return false if convergence was established at all the stages (out param out nonConvergenceStage will equal -1)
		public static bool getDidNotConverge(string baseFilename, RS3Project stageSource, out int nonConvergenceStage)
		{
			// Scans engine.log line by line, keeping the number from the latest "STAGE: n" line,
			// and stops at the first line containing the maximum-iterations text. With "STAGE: 1",
			// "STAGE: 2" and then that text, nonConvergenceStage becomes 1, and the method returns
			// true for a project with at least two stages. With no log, no such line or an
			// IOException, it returns false with -1.
			bool didNotConverge = false;
			nonConvergenceStage = -1;	// means no stage fails
			bool foundNonConvStage = false;
			string fn = getEngineLogFilename(baseFilename);
			// File here is the AlphaFS alias from the using directives, not System.IO.File.
			if (File.Exists(fn))
			{
				try
				{
					using (StreamReader sr = new StreamReader(File.Open(fn, FileMode.Open, FileAccess.Read)))
					{
						string line = sr.ReadLine();
						while (line != null)
						{
							// This String.Compare overload compares only the first seven
							// characters, culture and case sensitively, so "STAGE: " must start
							// the line exactly.
							if (String.Compare(line, 0, "STAGE: ", 0, "STAGE: ".Length) == 0)
							{
								string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
								// words[1] is the first token after "STAGE:". Only IOException is
								// caught below, so a missing or non-integer token throws
								// IndexOutOfRangeException or FormatException out of this method.
								nonConvergenceStage = Convert.ToInt32(words[1]);
								nonConvergenceStage--;	// convert back to 0 based
							}
							else if (line.IndexOf("Iteration count = Maximum number of iterations") != -1)	// it contains it
							{
								// Breaking here keeps the number of the first non-converged stage,
								// because later STAGE lines are never read.
								foundNonConvStage = true;
								break;
							}

							line = sr.ReadLine();
						}
					}
				}
				catch (IOException)
				{
					// A read failure counts as no evidence of non-convergence, and the stage is
					// reset to -1 below.
					foundNonConvStage = false;
				}
			}
			
			if(foundNonConvStage)
			{
				// A stage index above NumStages - 1 is not reported as non-convergence. If the
				// marker came before any STAGE line, the stage is still -1, which passes this
				// test, so the method returns true with -1.
				didNotConverge = (nonConvergenceStage <= (stageSource.NumStages - 1));
			}
			else
			{
				// Without the marker, any number taken from STAGE lines is discarded, so false
				// comes back with -1.
				nonConvergenceStage = -1;
			}

			return didNotConverge;
		}

		// if there is no error file, that is handling in the lower level function getDidNotCompute() test
		// in the out parameter engineFailureStage, that is a 1 based index. Therefore 0 would mean it failed at initial stress, 1 would be failed at first stage, etc.
		// -1 means at the max size of the number of stages
		// This function is a convenience function for when you are calling the functions just based on one source stage project
		public static bool getDidNotCompute(string baseFilename, LORRAVIA.IStagedProject stageSource, out int engineFailureStage)
		{
			// Checks the whole run by passing NumStages as the stage index. It then converts the
			// inner method's last-stage-seen value into this method's out value.
			int goodUntilStage = 0;
			// With stage0Based equal to NumStages, the inner test goodUntil <= NumStages + 1 holds
			// for every stage number up to NumStages + 1. Any unfinished or short log is therefore
			// reported as not computed.
			bool didNotCompute = getDidNotCompute(baseFilename, stageSource.NumStages, stageSource, out goodUntilStage);

			// 0 means the log had no STAGE line, named stage 0, or could not be read; -1 means the
			// log is missing or every stage finished. Both are passed through unchanged.
			if (goodUntilStage == 0)	// failed at initial stress
			{
				engineFailureStage = 0;
				return didNotCompute;
			}
			if (goodUntilStage == -1)
			{
				engineFailureStage = -1;
				return didNotCompute;
			}
			else
			{
				// For example, a goodUntilStage of 3 becomes 2.
				engineFailureStage = goodUntilStage - 1;	// failed at the stage they are trying to compute, a 1 based result
				return didNotCompute;
			}
		}

		/// <summary>
		/// Per-stage form of the convergence check. It scans engine.log the same way, then reports
		/// true when the first non-converged stage is at or before the queried stage. If stage
		/// index 1 was the first to hit the iteration limit, stage 0 returns false and stages 1 and
		/// 2 return true.
		/// </summary>
		public static bool getDidNotConverge(string baseFilename, int stage0Based, LORRAVIA.IStagedProject stageSource)
		{
			bool didNotConverge = false;
			int nonConvergeStage = -1;
			bool foundNonConvergeStage = false;
			string fn = getEngineLogFilename(baseFilename);
			if (File.Exists(fn))
			{
				try
				{
					using (StreamReader sr = new StreamReader(File.Open(fn, FileMode.Open, FileAccess.Read)))
					{
						string line = sr.ReadLine();
						while (line != null)
						{
							if (String.Compare(line, 0, "STAGE: ", 0, "STAGE: ".Length) == 0)
							{
								// Uses the same parsing as the other overload: the second
								// space-separated token, converted from 1-based to 0-based. A
								// non-integer token throws FormatException.
								nonConvergeStage = Convert.ToInt32(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
								nonConvergeStage--;	// convert to 0 based
							}
							else if (line.IndexOf("Iteration count = Maximum number of iterations") != -1)	// it contains it
							{
								foundNonConvergeStage = true;
								break;
							}
							line = sr.ReadLine();
						}
					}

				}
				catch (IOException)
				{
					foundNonConvergeStage = false;
				}
			}

			if (foundNonConvergeStage)
			{
				// A marker seen before any STAGE line leaves -1, which is at or below every
				// non-negative index, so every stage then reports non-convergence.
				didNotConverge = (nonConvergeStage <= stage0Based);
			}
			else
			{
				nonConvergeStage = -1;
			}
			return didNotConverge;
		}

		// returns a boolean whether to error, then outputs the stage at which this was determined
		public static bool getDidNotCompute(string baseFilename, int stage0Based, LORRAVIA.IStagedProject stageSource, out int goodUntilStage1Based)
		{
			// Returns whether the given stage lacks results, judged from engine.log. Each "STAGE:
			// n" line records n and marks that stage unfinished, and a later write, recovery or
			// old-groundwater line marks it finished. With three stages and the lines "STAGE: 1",
			// "Time to write results:", "STAGE: 2", stage 2 is left unfinished. Stage0Based 0 then
			// returns false and stage0Based 1 returns true. The local didNotConverge holds that
			// answer.
			bool didNotConverge = false;
			// Stays 0 when the log has no STAGE line, so for a project with stages, an empty log
			// reports every stage index from -1 upward as not computed.
			goodUntilStage1Based = 0;	// initialize to 0
			string fn = getEngineLogFilename(baseFilename);
			if (File.Exists(fn))
			{
				bool unfinishedStage = false;
				try
				{
					using (StreamReader sr = new StreamReader(File.Open(fn, FileMode.Open, FileAccess.Read)))
					{
						string line = sr.ReadLine();
						while (line != null)
						{
							if (String.Compare(line, 0, "STAGE: ", 0, "STAGE: ".Length) == 0)
							{
								// Stores the 1-based stage number straight from the log. The stage
								// stays unfinished until one of the completion lines below
								// appears.
								unfinishedStage = true;
								string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
								goodUntilStage1Based = Convert.ToInt32(words[1]);
							}
							else if (String.Compare(line, 0, "Time to write results:", 0, "Time to write results:".Length) == 0)
							{
								// Any of these three lines means the stage named by the latest
								// STAGE line completed. Their prefixes must match exactly,
								// including case and punctuation.
								unfinishedStage = false;
							}
							else if (String.Compare(line, 0, "Old groundwater results were used", 0, "Old groundwater results were used".Length) == 0)
							{
								unfinishedStage = false;
							}
							else if (String.Compare(line, 0, "Time to recover results:", 0, "Time to recover results:".Length) == 0)
							{
								unfinishedStage = false;
							}

							line = sr.ReadLine();

						}
						// at the end of the loop, goodUntilStage1Based will be the starting stage if unfinishedstage is true, otherwise it's it will be the end stage
					}
				}
				catch (IOException)
				{
					// A read failure is treated as nothing computed: unfinished at stage 0, which
					// marks every stage0Based from -1 upward as not computed.
					unfinishedStage = true;
					goodUntilStage1Based = 0;
				}

				// Either the last stage started but never finished, or the log stopped short of
				// NumStages. In both cases the queried stage counts as not computed when its
				// 1-based number, stage0Based + 1, is at or after the last stage seen.
				if (unfinishedStage || goodUntilStage1Based < stageSource.NumStages)	// it finished good until goodUntilStage1Based
				{
					didNotConverge = (goodUntilStage1Based <= stage0Based + 1);
				}
				else
				{
					// Every stage up to NumStages finished, which is signalled by false with -1.
					goodUntilStage1Based = -1;
				}
			}
			else
			{
				// Without a log nothing is reported as failed, and the out value is -1, the same
				// as for a complete run.
				goodUntilStage1Based = -1;
			}
			return didNotConverge;
		}

		/// <summary>
		/// Reads the compute CRC stored in the header of the stage's misc results file. After
		/// seeking to the HEADER token, it reads a double file version and a ulong file CRC only to
		/// move past them. It then returns the next ulong, or 0 when the file cannot be opened.
		/// </summary>
		public static ulong getComputeFileCRCFromResults(string baseFilename, LORRAVIA.Stage stage, LORRAVIA.SRFValue srf, LORRAVIA.IStagedProject stageSource, IReadOnlyDictionary<LORRAVIA.SRFValue, int> srfSource)
		{
			ulong CRC = 0;
			string resultsSolidsFn = getResultsMiscFilename(baseFilename, stage, srf, stageSource, srfSource);
			LORRAVIA.TokenFileReader tfr = new LORRAVIA.TokenFileReader();
			if (tfr.Open(resultsSolidsFn))
			{
				tfr.SeekToToken("HEADER");
				double fileVersion = tfr.Reader.ReadDouble();
				ulong fileCRC = tfr.Reader.ReadUInt64();
				CRC = tfr.Reader.ReadUInt64();
				tfr.Close();
			}
			return CRC;
		}

		/// <summary>
		/// Forwards to RFCPersistence.GetCRCFromFile for whatever results file name is given.
		/// </summary>
		public static ulong getResultsDataCRC(string filename)
		{
			return LORRAVIA.RFCPersistence.GetCRCFromFile(filename);
		}

		/// <summary>
		/// Recovery write and read log names. Like every file name here, each is the results folder
		/// path followed by a fixed leaf name.
		/// </summary>
		public static string getEngineRecoveryWriteLogFilename(string baseFilename)
		{
			return getResultsFolderName(baseFilename) + "r-write.log";
		}

		public static string getEngineRecoveryReadLogFilename(string baseFilename)
		{
			return getResultsFolderName(baseFilename) + "r-read.log";
		}

		/// <summary>
		/// engine.log is the file that all of the compute and convergence checks above scan.
		/// </summary>
		public static string getEngineLogFilename(string baseFilename)
		{
			return getResultsFolderName(baseFilename) + "engine.log";
		}
		/// <summary>
		/// The error and CRC files sit beside engine.log in the same folder.
		/// </summary>
		public static string getEngineErrorFilename(string baseFilename)
		{
			return getResultsFolderName(baseFilename) + "engine.err";
		}
		public static string getEngineCRCFilename(string baseFilename)
		{
			return getResultsFolderName(baseFilename) + "engine.crc";
		}

		/// <summary>
		/// Resolves to the folder path plus "srf.log", which is the SRF_ALL prefix with a .log
		/// extension.
		/// </summary>
		public static string getInterstageSrfFilename(string baseFilename)
		{
			return getResultsFolderName(baseFilename) + RESULTS_FILE_PREFIXES[(int)FileTypes.SRF_ALL] + ".log";
		}

		/// <summary>
		/// Misc results file for one stage or SRF step: the folder, "misc-", the zero-padded stage
		/// text and ".rs3results". With twelve stages and the fifth stage, this ends in
		/// "misc-05.rs3results".
		/// </summary>
		public static string getResultsMiscFilename(string baseFilename, LORRAVIA.Stage stage, LORRAVIA.SRFValue srf, LORRAVIA.IStagedProject stageSource, IReadOnlyDictionary<LORRAVIA.SRFValue, int> srfSource)
		{
			return getResultsFolderName(baseFilename) + RESULTS_FILE_PREFIXES[(int)FileTypes.MISC] + "-" +
				getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
		}
		/// <summary>
		/// Picks the per-material results file through each metadata class. SPRINGS reads the
		/// solids file, and DYNAMIC or any other material without a case returns an empty string.
		/// </summary>
		public static string getResultsFilename(Material mat, string baseFilename, LORRAVIA.Stage stage, LORRAVIA.SRFValue srf, LORRAVIA.IStagedProject stageSource, IReadOnlyDictionary<LORRAVIA.SRFValue, int> srfSource)
		{
			string resultsFn = "";
			switch (mat)
			{
				case Material.SOLIDS:
					resultsFn = ResultsSolidsMetaData.getResultsSolidsFilename(baseFilename, stage, srf, stageSource, srfSource);
					break;
				case Material.SPRINGS:
					resultsFn = ResultsSolidsMetaData.getResultsSolidsFilename(baseFilename, stage, srf, stageSource, srfSource);
					break;
				case Material.LINERS:
					resultsFn = ResultsLinersMetaData.getResultsLinersFilename(baseFilename, stage, srf, stageSource, srfSource);
					break;
				case Material.JOINTS:
					resultsFn = ResultsJointsMetaData.getResultsJointsFilename(baseFilename, stage, srf, stageSource, srfSource);
					break;
				case Material.BOLTS:
					resultsFn = ResultsBoltsMetaData.getResultsBoltsFilename(baseFilename, stage, srf, stageSource, srfSource);
					break;
				case Material.BEAMS:
					resultsFn = ResultsBeamsForepolesPilesMetaData.getResultsBeamsFilename(baseFilename, stage, srf, stageSource, srfSource);
					break;
			}
			return resultsFn;
		}

		/// <summary>
		/// Makes the numeric part of a results file name. Stage results use the 1-based stage
		/// number. SRF results continue after the last stage, at NumStages plus the SRF's value in
		/// srfSource. For 12 stages, stage index 4 gives "05", and an SRF whose srfSource value is
		/// 3 gives "15".
		/// </summary>
		public static string getResultsFilenameStageText(LORRAVIA.Stage stage, LORRAVIA.SRFValue srf, LORRAVIA.IStagedProject stageSource, IReadOnlyDictionary<LORRAVIA.SRFValue, int> srfSource)
		{
			// Digits needed for NumStages are 1 + floor(log10), so 9 stages give 1 digit, 10 give
			// 2 and 125 give 3. The D format only pads, so an SRF index with more digits, such as
			// 11 with 9 stages, prints in full.
			int numStageDigits = 1 + (int)Math.Log10(stageSource.NumStages);
			string stageFormatStr = "{0:D" + numStageDigits + "}";
			int stageIndex = -1;
			if (srf == LORRAVIA.SRFValue.SRFNONE)
			{
				stageIndex = 1 + stageSource.getIndex(stage);	// add one because we are using 1 based indexing when refering to the stage results, the engine uses 1 indexing for the linear solution block
			}
			else
			{
				// srf must be a key of srfSource; a Dictionary behind this interface throws
				// KeyNotFoundException otherwise.
				stageIndex = stageSource.NumStages + srfSource[srf];
			}
			return String.Format(stageFormatStr, stageIndex);
		}

		/// <summary>
		/// Results folder for a model file: baseFilename passed through
		/// ReplaceTrailingSpaceWithUnderscore, with the directory separator appended so callers can
		/// concatenate a leaf name directly.
		/// </summary>
		public static string getResultsFolderName(string baseFilename)
		{
			return baseFilename.ReplaceTrailingSpaceWithUnderscore() + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Fills USER_DATA_VAR_LABEL_TO_TYPE once, before any member of the class is used. Label i
		/// maps to variable i with stage THIS, so getUserDataVarType("s1") later returns (SIGMA_1,
		/// THIS). A repeated label makes Add throw, and fewer than NUM_VARS labels makes the
		/// indexer throw. Either way the type initializer fails, and every later use of Results
		/// throws TypeInitializationException.
		/// </summary>
		static Results()
		{
			for (int i = 0; i < (int)Results.UserDataSolidVars.NUM_VARS; ++i)
			{
				Results.UserDataSolidVars dataType = (Results.UserDataSolidVars)i;
				USER_DATA_VAR_LABEL_TO_TYPE.Add(Results.USER_DATA_VAR_LABELS[i], Tuple.Create<Results.UserDataSolidVars, DataStageType>(dataType, DataStageType.THIS));
			}
		}
	}
}
