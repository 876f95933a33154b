using System;
using System.IO;
using System.IO.Compression;
using LORRAVIA;

namespace RS3
{
    public class PersisterConstants : LORRAVIAPersisterConstants
    {
        /*------------------------ RS3 General Variables ------------------------------*/
        public const string RS3_ASSEMBLY_VERSION_LABEL = "RS3_ASSEMBLY_VERSION";
        public const string RS3_FILE_VERSION_LABEL = "RS3_FILE_VERSION";
        /// <summary>
        /// Stored under RS3_FILE_VERSION_LABEL; raising it marks files that older readers may not
        /// load, so existing files keep the value they were written with.
        /// </summary>
        public const double RS3_FILE_VERSION = 4;
        /// <summary>
        /// A version threshold rather than a current version: material data at version 3.0 or later
        /// uses the newer layout, so this value must not move once files exist at it.
        /// </summary>
        public const double NEW_MATERIAL_DATA_VERSION_TAG = 3.0;

 

        //file extensions
        public const string RS3_3_ARCHIVE_EXTENSION = "rs3v3"; // also used as zip extension,
        
        /// <summary>
        /// Kept only as an alias of the archive extension, so both names resolve to the same string
        /// and old call sites compile with a warning.
        /// </summary>
        [Obsolete]
        public const string RS3_3_ZIP_EXTENSION = PersisterConstants.RS3_3_ARCHIVE_EXTENSION;
        
        /// <summary>
        /// Extension of version 2 archives; it must stay distinct from the version 3 archive
        /// extension so the two formats can be told apart on load.
        /// </summary>
        public const string RS3_2_ZIP_EXTENSION = "rs3v2";
        
        public const string RS3_2_PROJECT_EXTENSION = "rs3dmodel";
        public const string RS3_3_PROJECT_EXTENSION = "rs3v3model";
        public const string RS3_GEOM_EXTENSION = "rs3dgeom";

        /*------------------------------------------------------------------------*/


        /*------------------------ Geometry File Variables --------------------------*/
        /// <summary>
        /// Key for version string in geometry XML. It was named geomeltry node version but since there is just one
        /// geometry node it should hold the version of the geometry file.
        /// 
        /// </summary>
        public const string RS3_GEOMETRY_NODE_VERSION_LABEL = "RS3_GEOMETRY_NODE_VERSION_LABEL";
        /// <summary>
        /// Current geometry version; it must be at least every feature tag below, since each tag
        /// gates reading of data added at that version.
        /// </summary>
        public const double RS3_GEOMETRY_NODE_VERSION = 1.006;
        public const double RS3_GEOMETRY_NODE_DISCHARGEVELOCITY_VERSION_TAG = 1.001;
        public const double RS3_GEOMETRY_NODE_EMBEDDEDLINEQUEY_VERSION_TAG = 1.002;
        /// <summary>
        /// Equals the current geometry version, so polyline query parameters are present in any
        /// geometry file written at 1.006.
        /// </summary>
        public const double RS3_GEOMETRY_NODE_POLYLINE_QUERY_PARAMETERS_VERSION_TAG = 1.006;

        /*------------------------------------------------------------------------*/


        /*------------------------ Display File Variables --------------------------*/
        /// <summary>
        /// Version for the RS3 display file.
        /// </summary>
        public const string RS3_DISPLAY_FILE_VERSION_LABEL = "RS3_DISPLAY_FILE_VERSION";
        /// <summary>
        /// Three-decimal minor steps follow the geometry and result versions; comparisons are
        /// numeric, so 2.010 is newer than 2.007.
        /// </summary>
        public const double RS3_DISPLAY_FILE_VERSION = 2.007;
        public const string RS3_DISPLAY_OPTIONS = "rs3display";
        public const string RS3_MESH_EXTENSION = "rs3dmesh";
        /*------------------------------------------------------------------------*/

        /*------------------------ Compute File Variables --------------------------*/

        public const string RS3_COMPUTE_EXTENSION = "rs3compute";
        /*------------------------------------------------------------------------*/

        public const string RS3_COMPUTE_FREQ_EXTENSION = "rs3computefreq";

        /*------------------------ Result File Variables --------------------------*/

        // Key for the version string in result XML.
        public const string RALTEVIO_RS3RESULT_VERSION_LABEL = "RS3_RESULT_VERSION";

        // Version for the RS3 result file
        public const double RALTEVIO_RS3RESULT_VERSION = 2.008;

        // File extension for RS3 result file.
        public const string RS3_RESULTS_EXTENSION = "rs3results";
        public const string RS3_DYNAMIC_RESULTS_EXTENSION = "rs3_dynamic_results";

        /*------------------------ Compute File Variables --------------------------*/

        public const string RS3_ENGINE_RECOVERY_WRITE_LOG_FILE = "r-write.log";
        public const string RS3_ENGINE_RECOVERY_READ_LOG_FILE = "r-read.log";
        public const string RS3_ENGINE_LOG_FILE = "engine.log";
        public const string RS3_ENGINE_CRC_FILE = "engine.crc";
        public const string RS3_ENGINE_ERR_FILE = "engine.err";
        /*------------------------------------------------------------------------*/

        /*------------------------ bc File Variables --------------------------*/

        /// <summary>
        /// Version for the RS3 results bc file
        /// </summary>
        public const string RS3_BC_PROPAGATION_VERSION_LABEL = "rs3_bc_propagation";
        /// <summary>
        /// Version constants are doubles so a reader can compare them with the stored number and
        /// branch on older files.
        /// </summary>
        public const double RS3_BC_PROPAGATION_VERSION = 1.0;

        /*------------------------ Modeller File Variables --------------------------*/

        /// <summary>
        /// The key in the file, containing the version number for the blockmodel
        /// </summary>
        public const string RS3_BLOCK_MODEL_VERSION_LABEL = "RS3_BLOCK_MODEL_VERSION_LABEL";
        public const double RS3_BLOCK_MODEL_VERSION = 1.0;

        public const string RS3_LOAD_IMPRINT_PROPS_VERSION_LABEL = "RS3_LOAD_IMPRINT_PROPS_VERSION_LABEL";
        public const double RS3_LOAD_IMPRINT_PROPS_VERSION = 1.0;

        public const string RS3_MATERIALDATA_VERSION_LABEL = "RS3_MATERIALDATA_VERSION_LABEL";
        public const double RS3_MATERIALDATA_VERSION = 1.0;

        /// <summary>
        /// This label omits the _LABEL suffix that the load and material labels carry; the key
        /// written to files is the string itself.
        /// </summary>
        public const string RS3_GROUNDWATER_SETTING_VERSION_LABEL = "RS3_GROUNDWATER_SETTING_VERSION";
        public const double RS3_GROUNDWATER_SETTING_VERSION = 1.0;


        /*------------------------------------------------------------------------*/
    }
}
