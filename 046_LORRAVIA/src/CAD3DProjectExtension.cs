/*
 * Checks whether the project's location holds a valid archive.
 */
using LORRAVIA.IO;

namespace LORRAVIA
{
    public static class CAD3DProjectExtension
    {
        public static bool ArchiveExists( this Project proj )
        {
            return Archiver.is_valid_archive( proj.Location );
        }
    }
}
