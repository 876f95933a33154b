/*
 * Reports whether a file exists and has the read-only attribute, and returns false for a missing
 * file, so callers need no separate existence check.
 */
using System.IO;
using File = Alphaleonis.Win32.Filesystem.File;

namespace LORRAVIA.IO
{
    public static class FileExtension
    {
        public static bool exists_and_is_readonly(string location)
        {
            if (!File.Exists(location))
            {
                return false;
            }

            var attributes = File.GetAttributes(location);
            return (attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }
    }
}
