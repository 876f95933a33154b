using devDept.Eyeshot;
using System;

namespace LORRAVIA
{
    /// <summary>
    /// Constant variable that can be shared between file persister and reader
    /// </summary>
    public class LORRAVIAPersisterConstants
    {
        /// <summary>
        /// Eyeshot version label that is used for constructing a dictionary
        /// that stores information about Eyeshot and DevExpress
        /// </summary>
        public const string EYESHOT_VERSION_LABEL = "EYESHOT_VERSION_LABEL";
        /// <summary>
        /// DevExpress version label that is used for constructing a dictionary
        /// that stores information about Eyeshot and DevExpress.
        /// </summary>
        public const string DEVEXPRESS_VERSION_LABEL = "DEVEXPRESS_VERSION_LABEL";



        /// <summary>
        /// Version label for new CAD Model file format, where each geometry is encoded
        /// with a version number. The label is used to distinguish that the file
        /// 1. either fails to write the LORRAVIA_CAD_MODEL_VERSION_LABEL from the beginning.
        /// Geometry version number is not included in all versions of DataBoundle.
        /// 2. or the file is saved by a newer version with geometry version number written at the
        /// very beginning
        /// </summary>
        public const string LORRAVIA_CAD_MODEL_VERSION_LABEL = "LORRAVIA_CAD_MODEL_VERSION_LABEL";
        /// <summary>
        /// The current version of LORRAVIA CADModel file writer and reader, if new data fields are added
        /// or removed to DataBoundle class, this number should be increased by 1 and the written number to binary
        /// file.
        /// </summary>
        public const double LORRAVIA_CAD_MODEL_VERSION = 3.0;





        /// <summary>
        /// Version label for LORRAVIA_SubEntity, this label can be shared because only one SubEntity
        /// is needed in the reader.
        /// </summary>
        public const string LORRAVIA_SUBENTITY_VERSION_LABEL = "LORRAVIA_SUBENTITY_VERSION_LABEL";
        /// <summary>
        /// LORRAVIA_Subentity version changes from 1.0004 to 1.0005 because default value
        /// Highlightable property changes from false to true. Because of this reason,
        /// the ground geometries highlightable was false and this property was stored in
        /// the file version 1.0004
        /// Changes from 1.0005 to 1.0006 because SetupView flag property was added as a private property.
        /// </summary>
        public const double LORRAVIA_SUBENTITY_VERSION = 1.006;



        /// <summary>
        /// Version label of LORRAVIA_Load
        /// </summary>
        public const string LORRAVIA_LOAD_VERSION_LABEL = "LORRAVIA_LOAD_VERSION_LABEL";
        /// <summary>
        /// Stored alongside LORRAVIA_LOAD_VERSION_LABEL so a reader can tell which layout of
        /// LORRAVIA_Load data it is reading.
        /// </summary>
        public const double LORRAVIA_LOAD_VERSION = 1.002;


        /// <summary>
        /// Version label of LORRAVIA_Bolt
        /// </summary>
        public const string LORRAVIA_BOLT_VERSION_LABEL = "LORRAVIA_BOLT_VERSION_LABEL";
        /// <summary>
        /// Paired with LORRAVIA_BOLT_VERSION_LABEL; a change to the saved LORRAVIA_Bolt fields needs
        /// a new number here so older files can still be told apart.
        /// </summary>
        public const double LORRAVIA_BOLT_VERSION = 1.001;

        /// <summary>
        /// Version label of EyeShotFileWriter object. Current version's serialization is not compatible with previous version
        /// </summary>
        public const string EYESHOT_FILE_WRITER_VERSION_LABEL = "EYESHOT_FILE_WRITER_VERSION_LABEL";
        /// <summary>
        /// Paired with EYESHOT_FILE_WRITER_VERSION_LABEL. The label's own comment says this
        /// serialization does not read files of the earlier layout, so this number is what
        /// separates the two.
        /// </summary>
        public const double EYESHOT_FILE_WRITER_VERSION = 1.005;




        /// <summary>
        /// Version label of LORRAVIA_GeometryNode object
        /// </summary>
        public const string LORRAVIA_GEOMETRY_NODE_VERSION_LABEL = "LORRAVIA_GEOMETRY_NODE_VERSION_LABEL";
        /// <summary>
        /// Paired with LORRAVIA_GEOMETRY_NODE_VERSION_LABEL for LORRAVIA_GeometryNode data.
        /// </summary>
        public const double LORRAVIA_GEOMETRY_NODE_VERSION = 1.005;

        /// <summary>
        /// Version label of LORRAVIA_SegmentNode
        /// </summary>
        public const string LORRAVIA_SEGMENT_NODE_VERSION_LABEL = "LORRAVIA_SEGMENT_NODE_VERSION_LABEL";
        /// <summary>
        /// Paired with LORRAVIA_SEGMENT_NODE_VERSION_LABEL for LORRAVIA_SegmentNode data.
        /// </summary>
        public const double LORRAVIA_SEGMENT_NODE_VERSION = 1.0;

        /// <summary>
        /// Version label of LORRAVIA_FIDMappedOperationNode. For more detailed changes, check LORRAVIAPersisterConstants.LORRAVIA_CAD_MODEL_VERSION
        /// </summary>
        public const string LORRAVIA_FID_MAPPED_OPERATION_NODE_VERSION_LABEL = "LORRAVIA_FID_MAPPED_OPERATION_NODE_VERSION_LABEL";
        /// <summary>
        /// Paired with LORRAVIA_FID_MAPPED_OPERATION_NODE_VERSION_LABEL for
        /// LORRAVIA_FIDMappedOperationNode data.
        /// </summary>
        public const double LORRAVIA_FID_MAPPED_OPERATION_NODE_VERSION = 1.0;

        /// <summary>
        /// Version label of sensor data
        /// </summary>
        public const string LORRAVIA_SENSOR_DATA_VERSION_LABEL = "LORRAVIA_SENSOR_DATA_VERSION";
        /// <summary>
        /// The label string has no "_LABEL" suffix, unlike the other labels. Files already saved
        /// hold this exact text, so changing it would make the reader stop finding the entry.
        /// </summary>
        public const double LORRAVIA_SENSOR_DATA_VERSION = 1.0;

        /// <summary>
        /// Version label of LORRAVIA_JointElement
        /// </summary>
        public const string LORRAVIA_JOINT_ELEMENT_VERSION_LABEL = "LORRAVIA_JOINT_ELEMENT_VERSION_LABEL";
        /// <summary>
        /// Paired with LORRAVIA_JOINT_ELEMENT_VERSION_LABEL for LORRAVIA_JointElement data.
        /// </summary>
        public const double LORRAVIA_JOINT_ELEMENT_VERSION = 1.0;


        /// <summary>
        /// Get Eyeshot version from reflection
        /// </summary>
        /// <returns></returns>
        public static string GetEyeshotVersion() {
            string eyeshotVersion;
            string eyeshotName;
            string eyeshotCompanyName;
            string eyeshotBuildDate;
            System.Version version;
            // Only the System.Version out value is used; the other out values are needed just to
            // satisfy the call.
            devDept.Eyeshot.Environment.GetAssembly(out eyeshotName, out eyeshotVersion, out eyeshotCompanyName, out version, out eyeshotBuildDate);
            return version.ToString();
        }



        /// <summary>
        /// Reduces the Eyeshot version to a major.minor number, so version 12.1.x.y becomes 12.1.
        /// The minor part is read as a decimal fraction, so minor 10 gives 12.1 as well, the same
        /// as minor 1.
        /// </summary>
        public static double get_eyeshot_version_major_and_minor() {
            System.Version version;
            string eyeshotVersion;
            string eyeshotName;
            string eyeshotCompanyName;
            string eyeshotBuildDate;
            devDept.Eyeshot.Environment.GetAssembly(out eyeshotName, out eyeshotVersion, out eyeshotCompanyName, out version, out eyeshotBuildDate);
            // double.Parse uses the invariant culture, so the "." that String.Format inserts is
            // always read as a decimal point.
            return double.Parse(String.Format("{0}.{1}",version.Major, version.Minor), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
