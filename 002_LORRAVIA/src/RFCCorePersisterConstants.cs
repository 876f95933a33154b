/*
 * Constants for the core file: the key for its version label, its version number as a double, and
 * the scene file extension.
 */
namespace LORRAVIA
{
    public static class RFCCorePersisterConstants
    {
        public const string RFC_CORE_FILE_VERSION_LABEL = "RFC_CORE_VERSION_LABEL";
        public const double RFC_CORE_FILE_VERSION = 3.001;
        public const string RFC_SCENE_EXTENSION = "xml";
    }
}
