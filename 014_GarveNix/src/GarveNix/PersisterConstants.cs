/*
 * Holds constants for GarveNix persistence: version labels and values written as file metadata,
 * and the extensions of the project, geometry, display, compute helper, checksum and result files.
 * It also names the engine log files and sets the Dips import dialog filter. Most extensions have
 * no leading dot; where shown, they are passed to Path.ChangeExtension, which adds the dot.
 */
using LORRAVIA;

namespace GarveNix
{
    public class PersisterConstants : LORRAVIAPersisterConstants
    {
        public const string GARVENIX_ASSEMBLY_VERSION_LABEL = "GARVENIX_ASSEMBLY_VERSION";
        /// <summary>
        /// This is written with GARVENIX_FILE_VERSION_LABEL, and SaveNonGeometricData formats it
        /// with three decimals.
        /// </summary>
        public const double GARVENIX_FILE_VERSION = 1.007;
        public const string GARVENIX_FILE_VERSION_LABEL = "GARVENIX_FILE_VERSION";

        public const string GARVENIX_ZIP_EXTENSION = "garvenix";
        public const string GARVENIX_PROJECT_EXTENSION = "garvenix_model";
        public const string GARVENIX_GEOM_EXTENSION = "garvenix_geom";

        public const string GARVENIX_DISPLAY_FILE_VERSION_LABEL = "GARVENIX_DISPLAY_FILE_VERSION";
        public const double GARVENIX_DISPLAY_FILE_VERSION = 1.0;
        public const string GARVENIX_DISPLAY_OPTIONS = "garvenix_display";

        public const string GARVENIX_ENGINE_LOG_FILE = "engine.log";
        public const string GARVENIX_ENGINE_CRC_FILE = "engine.crc";
        public const string GARVENIX_ENGINE_ERR_FILE = "engine.err";

        public const string GARVENIX_COMPUTE_HELPER_EXTENSION = "garvenix_comphelper";
        /// <summary>
        /// The inner dot makes the checksum file name end in .crc, e.g. base.tmp becomes
        /// base.garvenix_compute.crc.
        /// </summary>
        public const string GARVENIX_COMPUTE_CRC_EXTENSION = "garvenix_compute.crc";

        public const string RALTEVIO_GARVENIXRESULT_VERSION_LABEL = "GARVENIX_RESULT_VERSION";
        public const double RALTEVIO_GARVENIXRESULT_VERSION = 1.001;
        public const string RALTEVIO_GARVENIXRESULT_GEOM_OBJECT_EXTENSION = "garvenixresobj";

        public const string GARVENIX_KINEMATIC_RESULTS_EXTENSION = "garvenix_results";
        public const string GARVENIX_BLOCK_RESULTS_EXTENSION = "garvenix_blockresults";
        public const string GARVENIX_BOLTRESULTS = "garvenix_boltresults";
        public const string GARVENIX_WATERRESULTS = "garvenix_waterresults";
        public const string GARVENIX_SUPPORT_PRESSURE_VERSION_LABEL = "GARVENIX_SUPPORT_PRESSURE_VERSION_LABEL";
        public const double GARVENIX_SUPPORT_PRESSURE_VERSION = 1;
        public const string GARVENIX_SHOTCRETE_VERSION_LABEL = "GARVENIX_SHOTCRETE_VERSION_LABEL";
        public const double GARVENIX_SHOTCRETE_VERSION = 1;

        /// <summary>
        /// Unlike most of the extensions above, this one keeps its leading dot.
        /// </summary>
        public const string GARVENIX_DIPS_IMPORT_DEFAULT_EXT = ".dips8";
        /// <summary>
        /// This uses the Windows file dialog filter format of pipe-separated description and
        /// pattern pairs. The first pair covers the four Dips extensions, separated by semicolons,
        /// and the second covers all files.
        /// </summary>
        public const string GARVENIX_DIPS_IMPORT_FILTER = "Dips files (*.dip, *.dips6, *.dips7, *.dips8)|*.dip;*.dips6;*.dips7;*.dips8|All Files (*.*)|*.*";

        public const string GARVENIX_KINEMATIC_ENGINE_LOG_FILE = "kinematicengineerrorcodes.txt";
        public const string GARVENIX_BLOCK_ENGINE_LOG_FILE = "blockengineerrorcodes.txt";
        public const string GARVENIX_PROJECT_SETTINGS_DEFAULTS_FILENAME = "GarveNixProjectSettingsDefaults.txt";
    }
}
