namespace Examine3 {
    using LORRAVIA;
    /// <summary>
    /// Holds the Examine3 file version labels and numbers, file extensions and engine file names.
    /// Each label names the key a version is stored under, and the matching number is the value
    /// written with it, so a label and its number must change together. Extensions are written
    /// without a leading dot. Compute CRC and valid extensions extend the compute extension with a
    /// second suffix, so a path ending in ".ex3compute" must be checked before stripping suffixes
    /// or it will also match those files. Results and dynamic results differ only by the "_dynamic"
    /// part, so tests on the start of an extension cannot tell them apart. The engine log, CRC and
    /// error names are fixed file names rather than extensions, so every engine run writes to the
    /// same names in its folder. Because these are const fields, other assemblies copy their values
    /// at build time and must be rebuilt when any value here changes.
    /// </summary>
    public class PersisterConstants : LORRAVIAPersisterConstants {

        /// <summary>Increments with each new build.</summary>
        public const string EXAMINE3_ASSEMBLY_VERSION_LABEL = "EXAMINE3_ASSEMBLY_VERSION";

        //EXAMINE3 MODEL FILES
        /// <summary>Holds the value in files stored </summary>
        public const double EXAMINE3_FILE_VERSION = 1.025;

        /// <summary>Holds the label in the files stored</summary>
        public const string EXAMINE3_FILE_VERSION_LABEL = "EXAMINE3_FILE_VERSION";

        /// <summary>engine Exe/Path to engine used for calculations.</summary>
        public const string EXAMINE3_ENGINE_EXE_NAME = "EX3Engine.exe";

        /// <summary>The extension to the information holder to an Examine Model </summary>
        public const string EXAMINE3_ZIP_EXTENSION = "examine3";

        /// <summary>The extension to the Examine 3 data model </summary>
        public const string EXAMINE3_PROJECT_EXTENSION = "ex3model";

        /// <summary>The extension to the Examine 3 data model for all geometry</summary>
        public const string EXAMINE3_GEOM_EXTENSION = "ex3dgeom";

        //EXAMINE3 DISPLAY FILES
        /// <summary>Increment if forced load out of date files</summary>
        public const string EXAMINE3_DISPLAY_FILE_VERSION_LABEL = "EXAMINE3_DISPLAY_FILE_VERSION";

        /// <summary>Holds the value of the Examine3 display version file</summary>
        public const double EXAMINE3_DISPLAY_FILE_VERSION = 1.0;

        /// <summary>The extension to the Examine 3 display options </summary>
        public const string EXAMINE3_DISPLAY_OPTIONS = "ex3display";

        /// <summary>The extension to the Examine 3 data model for all geometry</summary>
        public const string EXAMINE3_MESH_EXTENSION = "ex3dmesh";

        //EXAMINE3 COMPUTE FILES
        /// <summary>The extension to the Examine 3 data model for all results</summary>
        public const string EXAMINE3_COMPUTE_EXTENSION = "ex3compute";
        /// <summary>The extension to the CRC of the computes markers </summary>
        public const string EXAMINE3_COMPUTE_CRC_EXTENSION = "ex3compute.crc";

        /// <summary>Extension for listing of computes that are valid and might have a result file</summary>
        public const string EXAMINE3_COMPUTE_VALID_EXTENSION = "ex3compute.valid";

        /// <summary>The extension to the Examine 3 data model for computing and rendering results</summary>
        public const string EXAMINE3_COMPUTE_HELPER_EXTENSION = "ex3comphelper";

        //EXAMINE3 COMPUTE RESULT FILES
        /// <summary>Holds the label in the results files stored</summary>
        public const string RALTEVIO_EXAMINE3RESULT_VERSION_LABEL = "EXAMINE3_RESULT_VERSION";

        /// <summary>Holds the value in results files stored </summary>
        public const double RALTEVIO_EXAMINE3RESULT_VERSION = 1.0;

        /// <summary>The extension to the Examine 3 data model for all results</summary>
        public const string EXAMINE3_RESULTS_EXTENSION = "ex3results";
        /// <summary>The extension to the Examine 3 data model for all results</summary>
        public const string EXAMINE3_DYNAMIC_RESULTS_EXTENSION = "ex3_dynamic_results";

        /// <summary>LOGGER FILE FOR ENGINE</summary>
        public const string EXAMINE3_ENGINE_LOG_FILE = "engine.log";

        /// <summary>CRC FILE FOR ENGINE</summary>
        public const string EXAMINE3_ENGINE_CRC_FILE = "engine.crc";

        /// <summary>ERR FILE FOR ENGINE</summary>
        public const string EXAMINE3_ENGINE_ERR_FILE = "engine.err";

        //SLIDE2 RESULTS RENDERER FILES
        /// <summary>The extension to the Project for Slide2</summary>
        public const string Slide_PROJECT_EXTENSION = "slide3m2";
        /// <summary>The extension to the Project for Slide2 result geometry</summary>
        public const string RALTEVIO_SLIDERESULT_GEOM_OBJECT_EXTENSION = "slide3dresobj";
        /// <summary>The extension to the pre 2019 Project for Slide2</summary>
        public const string Slide_PROJECT_2017_EXTENSION = "slide3dmodel";
        /// <summary>The extension to the pre 2019 Project for Slide2 result geometry</summary>
        public const string Slide_GEOM_EXTENSION = "slide3dgeom";
    }

}
