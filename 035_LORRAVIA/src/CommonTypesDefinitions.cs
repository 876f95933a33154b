/*
 * Holds static lookup data and constants for the geosynthetic manufacturer library. This covers
 * image file names per product, which manufacturers and products accept custom reduction factors,
 * footnote text per manufacturer, sentinel strings for empty selections, text separators and
 * bounds for factor inputs. Each collection property builds a new instance on every get, so
 * callers may change what they receive without affecting later reads. The collections are built
 * from the static string fields below, which are initialized before the getters read them.
 */
using DevExpress.Mvvm.Native;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORRAVIA
{
    public class CommonTypesDefinitions
    {
        /// <summary>
        /// Null, EMPTY_VALUE and NO_NUT_PLATE_SELECTED count as empty, but the empty string does
        /// not. The null test must come first because calling Equals on a null reference throws.
        /// </summary>
        public static bool isEmptyValueOrNull(string value)
        {
            if (value == null) { return true; }
            if (value.Equals(EMPTY_VALUE)) {return true; }
            if (value.Equals(NO_NUT_PLATE_SELECTED)) { return true; }
            return false;
        }

        /// <summary>
        /// Same as isEmptyValueOrNull, but also counts "" as empty. The string == operator handles
        /// null, so here the null check can come last.
        /// </summary>
        public static bool isEmptyValueOrEmptyStringOrNull(string value)
        {
            if (value == "") return true;
            if (value == EMPTY_VALUE) { return true; }
            if (value == NO_NUT_PLATE_SELECTED) { return true; }
            if (value == null) return true;
            return false;
        }

        /// <summary>
        /// Every call first runs the static InitializeLibrary, then constructs a fresh collection
        /// and returns its enabled list.
        /// </summary>
        public static List<string> CheckAndGetManufacturers()
        {
            EnabledManufacturersCollection.InitializeLibrary();
            EnabledManufacturersCollection col = new EnabledManufacturersCollection();
            return col.GetEnabledManufacturers();
        }

        #region DEFINITIONS

        /// <summary>
        /// Each key is a manufacturer name directly followed by a product name with no separator,
        /// and each value is an image file name. Several keys share one file. The initializer adds
        /// entries through Add, so a repeated key would throw ArgumentException on every get.
        /// </summary>
        public static Dictionary<string, string> GeosyntheticImageDictionary
        {
            get
            {
                Dictionary<string, string> dict = new Dictionary<string, string>
                {
                    { "TensarTensar RE (Africa, Asia, Australia, Europe)", "Tensar_RE.png" },
                    { "TensarTensar BX (Americas)", "Tensar_BX.png" },
                    { "TensarTensar UX (Americas)", "Tensar_UX_(MSE).png" },

                    { "MaccaferriParagrid", "Paragrid.png" },
                    { "MaccaferriParalink", "Paralink.png" },
                    { "MaccaferriParaweb", "paraweb.jpg" },
                    { "MaccaferriTerramesh", "Terramesh.png" },

                    { "TenCateMiragrid GX Geogrids (Europe and Asia)", "Miragrid XT.png" },
                    { "TenCateMiragrid XT Geogrids (Americas)", "Miragrid XT.png" },
                    { "TenCateMirafi PET Geotextiles (Asia)", "Mirafi RSi.png" },

                    { "Huesker SyntheticsFortrac T", "Fortrac T.png" },
                    { "Huesker SyntheticsFortrac MDT", "Fortrac MPT.png" },
                    { "Huesker SyntheticsFortrac", "Fortrac R.png" },
                    { "Huesker SyntheticsFortrac R", "Fortrac R.png" },
                    { "Huesker SyntheticsFortrac 3D", "Fortrac 3D.png" },
                    { "Huesker SyntheticsStabilenka", "Stabilenka.png" },
                    { "Huesker SyntheticsStabilenka Xtreme", "Stabilenka-Xtreme.png" },
                    { "Huesker SyntheticsBasetrac", "Basetrac.png" },

                    { "NaueSecugrid", "Secugrid PET.png" },
                    { "ACE GeosyntheticsACEGrid", "ACEGrid.png" },
                    { "SynteenSF Geogrid", "SF Geogrid.jpg" },
                    { "Enka SolutionsEnkagrid", "Enkagrid.png" },

                    { "BOSTD GeosyntheticsE'Grid R", "E'Grid.png" },
                    { "TechFab India Industries Ltd.Techgrid", "Techgrid.png" },
                    { "TaMa MedXGrid", "XGrid.png" },
                    { "Vigano PavitexPavirock", "Pavirock.png" },
                    { "EdilfloorEdilgrid", "Edilgrid.png" },
                    { "GeosintexEdilgrid", "Edilgrid.png" },

                    { "WavinWoven Geotextiles", "Wavin_Woven.png" },
                    { "WavinUniaxial Geogrid", "Wavin_Uniaxial.png" },
                    { "WavinBiaxial Geogrid", "Wavin_Biaxial.png" },

                    { "NaueSecugridSecugrid 30/30 Q6", "Naue-Secugrid-30-30-Q6.png" },
                    { "NaueSecugridSecugrid 40/40 Q6", "Naue-Secugrid-40-40-Q6.png" },
                    { "NaueSecugridSecugrid 60/60 Q6", "Naue-Secugrid-60-60-Q6.png" },

                    { "NaueSecugridSecugrid 40/20 R6", "Naue-Secugrid-40-20-R6.png" },
                    { "NaueSecugridSecugrid 80/20 R6", "Naue-Secugrid-80-20-R6.png" },
                    { "NaueSecugridSecugrid 120/40 R6", "Naue-Secugrid-120-40-R6.png" },
                    { "NaueSecugridSecugrid 150/40 R6", "Naue-Secugrid-150-40-R6.png" },
                    { "NaueSecugridSecugrid 200/40 R6", "Naue-Secugrid-200-40-R6.png" },
                    { "NaueSecugridSecugrid 400/40 R6", "Naue-Secugrid-400-40-R6.png" },
                    { "NaueSecugridSecugrid 500/40 R6", "Naue-Secugrid-500-40-R6.png" },

                    { "NaueSecugrid HSSecugrid HS 400/100 R6 LA", "Naue-Secugrid-HS-400-100-R6-LA.png" },
                    { "NaueSecugrid HSSecugrid HS 500/100 R6 LA", "Naue-Secugrid-HS-400-100-R6-LA.png" },
                    { "NaueSecugrid HSSecugrid HS 600/100 R6 LA", "Naue-Secugrid-HS-600-100-R6-LA.png" },
                    { "NaueSecugrid HSSecugrid HS 800/100 R6", "Naue-Secugrid-HS-800-1000-R6.png" },
                    { "NaueSecugrid HSSecugrid HS 1000/100 R6", "Naue-Secugrid-HS-1000-100-R6.png" },
                    { "NaueSecugrid HSSecugrid HS 1200/100 R6", "Naue-Secugrid-HS-1200-100-R6.png" },
                };
                return dict;
            }
        }

        /// <summary>
        /// Holds manufacturer-level names, nine of them, that accept custom reduction factors. The
        /// deterioration list below holds product names instead.
        /// </summary>
        public static List<string>GeosyntheticCustomFactorManufacturers
        {
            get
            {
                return new List<string>
                {
                    MACCAFERRI,
                    HUESKER,
                    GEOSINTEX,
                    TENCATE,
                    TENSAR,
                    ENKA_SOLUTIONS,
                    ACE,
                    WAVIN,
                    NAUE
                };
            }
        }

        /// <summary>
        /// Holds product names, twelve of them, that accept a custom deterioration factor. These
        /// are separate from the manufacturer names above.
        /// </summary>
        public static List<string> GeosyntheticCustomDeteriorationFactorManufacturers
        {
            get
            {
                return new List<string>
                {
                    M_PARAWEB,
                    M_PARALINK,
                    M_PARAGRID,
                    M_TERRAMESH,
                    HUESKER_FORTRAC_MDT,
                    HUESKER_FORTRAC_R,
                    HUESKER_FORTRAC_T,
                    HUESKER_STABILENKA,
                    HUESKER_STABILENKA_X,
                    GEOSINTEX_EDILGRID,
                    ENKA_ENKAGRID,
                    NAUE_SECUGRID
                };
            }
        }

        /// <summary>
        /// Maps a manufacturer to the footnote shown with its factors. For one manufacturer the
        /// keys are region-specific product names instead. Several manufacturers share one text,
        /// and an empty string marks a known manufacturer with no footnote. Names not listed have
        /// no entry, so indexing with them throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> GeosyntheticWarnings
        {
            get
            {
                return new Dictionary<string, string>()
                {
                    { MACCAFERRI, MACCAFERRI_WARNING },
                    { HUESKER, MACCAFERRI_WARNING },
                    { GEOSINTEX, MACCAFERRI_WARNING },
                    { ENKA_SOLUTIONS, MACCAFERRI_WARNING },

                    { ACE, ACE_WARNING },
                    { TENCATE, TENCATE_WARNING },
                    { WAVIN, string.Empty },

                    { TENSAR_BX, TENSAR_BX_WARNING },
                    { TENSAR_RE, TENSAR_RE_WARNING },
                    { TENSAR_UX, TENSAR_UX_WARNING },
                    { NAUE, MACCAFERRI_WARNING },
                };
            }
        }

        #endregion

        #region WARNINGS

        /// <summary>
        /// The first four members carry Description text for display, while RCH and FS carry none.
        /// Underlying values run from 0 to 5 in declaration order.
        /// </summary>
        public enum ReductionFactor
        {
            [Description("Creep")]
            CREEP,
            [Description("Installation")]
            INSTALLATION,
            [Description("Deterioration")]
            DETERIORATION,
            [Description("Factor of Service")]
            FACTOR_OF_SAFETY,

            RCH, //Creep
            FS, //Factor of Service
        }

        /// <summary>
        /// These settings are static fields, not const or readonly, so an assignment anywhere
        /// changes them for every reader. SplitCommonTypeString splits on SEPARATOR, so the spaces
        /// around the dash are part of the match.
        /// </summary>
        public static string SEPARATOR = " - ";
        public static int SIGFIGS = 3;
        public static int MOD_SIGFIGS = 5;

        /// <summary>
        /// DEFAULT_FACTOR 1.1 lies inside the 1 to 100 range set by MIN_FACTOR_VALUE and
        /// MAX_FACTOR_VALUE.
        /// </summary>
        public static double DEFAULT_FACTOR = 1.1;
        public static double DEFAULT_WEATHER_FACTOR = 1.0;
        public static double DEFAULT_CONNECTIONS = 1.0;

        /// <summary>
        /// EMPTY_VALUE and NO_NUT_PLATE_SELECTED are the sentinels that the two emptiness checks
        /// above compare against.
        /// </summary>
        public static string EMPTY_VALUE = "-";
        /// <summary>
        /// Equals the number of parts that SplitCommonTypeString reads by index.
        /// </summary>
        public static int COMMON_TYPE_SPLIT_NUMBER = 3;
        public static int CABLE_DESIGNATION_HEIGHT = 226;
        public static string NO_NUT_PLATE_SELECTED = "None";
        /// <summary>
        /// Single-character field delimiters for tab-, comma- and semicolon-separated text.
        /// </summary>
        public static char TAB_SPLIT = '\t';
        public static char CSVSPLIT = ',';
        public static char SEMICOLON_SPLIT = ';';

        /// <summary>
        /// Label texts for the minimum and maximum tensile strength, each in an active and a
        /// passive form.
        /// </summary>
        public static string MIN_TENS_STRENGTH_ACTIVE = "Minimum Al. Tensile Strength (%u):";
        public static string MIN_TENS_STRENGTH_PASSIVE = "Minimum LTDS Tensile Strength (%u):";
        public static string MAX_TENS_STRENGTH_ACTIVE = "Maximum Al. Tensile Strength (%u):";
        public static string MAX_TENS_STRENGTH_PASSIVE = "Maximum LTDS Tensile Strength (%u):";

        //Definitions
        public static string TENSAR_BX = "Tensar BX (Americas)";
        /// <summary>
        /// The _OLD fields hold alternative spellings of the names next to them, and none of the
        /// collections above uses them.
        /// </summary>
        public static string TENSAR_BX_OLD = "Tensar BX";
        public static string TENSAR_OLD = "Tensar International";
        public static string TENSAR = "Tensar";
        public static string TENSAR_RE = "Tensar RE (Africa, Asia, Australia, Europe)";
        public static string TENSAR_RE_OLD = "Tensar RE";
        public static string TENSAR_UX = "Tensar UX (Americas)";
        public static string TENSAR_UX_OLD = "Tensar UX";

        /// <summary>
        /// Manufacturer names here serve as keys of GeosyntheticWarnings and as entries of
        /// GeosyntheticCustomFactorManufacturers.
        /// </summary>
        public static string MACCAFERRI = "Maccaferri";
        public static string TENCATE = "TenCate";
        /// <summary>
        /// Warning texts start with an asterisk as a footnote marker.
        /// </summary>
        public static string TENCATE_WARNING = "*Reduction factors are for a 75 year design life, design temperature 20°C, 4<pH<9 and sandy with gravel soil type.";
        public static string ACE = "ACE Geosynthetics";
        public static string WAVIN = "Wavin";
        public static string ACE_WARNING = "*Reduction factors are for a 120 year design life, design temperature 20°C, and sandy gravel soil type.";
        /// <summary>
        /// GeosyntheticWarnings uses this text for five manufacturers, not only the one in its
        /// name.
        /// </summary>
        public static string MACCAFERRI_WARNING = "*Reduction factors are for a 60 year design life, design temperature 20°C, 4<pH<9 and silty sand soil type.";
        public static string TENSAR_BX_WARNING = "*For Tensar BX, cross-machine strength is used.";
        public static string TENSAR_UX_WARNING = "*Reduction factors are for a 75 year design life and a maximum particle size of 0.75 inches.";
        public static string TENSAR_RE_WARNING = "*Reduction factors are for a design temperature of 20°C and a maximum particle size of <37.5mm.";

        /// <summary>
        /// Product names for the deterioration list; each also appears as the product part of a
        /// GeosyntheticImageDictionary key.
        /// </summary>
        public static string M_PARALINK = "Paralink";
        public static string M_PARAGRID = "Paragrid";
        public static string M_PARAWEB = "Paraweb";
        public static string M_TERRAMESH = "Terramesh";
        public static string TENCATE_MIRAGRID_XT = "Miragrid XT Geogrids (Americas)";

        public static string HUESKER = "Huesker Synthetics";
        public static string HUESKER_BASETRAC = "Basetrac";
        public static string HUESKER_FORTRAC_R = "Fortrac R";
        public static string HUESKER_FORTRAC_T = "Fortrac T";
        public static string HUESKER_FORTRAC_MDT = "Fortrac MDT";
        public static string HUESKER_STABILENKA = "Stabilenka";
        public static string HUESKER_STABILENKA_X = "Stabilenka Xtreme";

        public static string GEOSINTEX_EDILGRID = "Edilgrid";
        public static string GEOSINTEX = "Geosintex";

        public static string ENKA_ENKAGRID = "Enkagrid";
        public static string ENKA_SOLUTIONS = "Enka Solutions";

        public static string NAUE = "Naue";
        /// <summary>
        /// NAUE_SECUGRID_HS is a separate product name from NAUE_SECUGRID and is not in the
        /// deterioration list.
        /// </summary>
        public static string NAUE_SECUGRID = "Secugrid";
        public static string NAUE_SECUGRID_HS = "Secugrid HS";

        // Dev Express Limits
        public static decimal MIN_FACTOR_VALUE = 1;
        /// <summary>
        /// The bounds are decimal while FACTOR_INCREMENT and the defaults are double, so combining
        /// them needs a conversion.
        /// </summary>
        public static decimal MAX_FACTOR_VALUE = 100;
        public static double FACTOR_INCREMENT = 0.01;

        #endregion

    }
}
