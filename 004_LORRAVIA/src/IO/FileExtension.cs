/*
 * Reports whether a path names an existing file whose attributes include the read-only flag.
 */
using System.IO;

namespace LORRAVIA.IO {
  public static class FileExtension {
    public static bool exists_and_is_readonly( this string location ) {
      // The && stops before GetAttributes when the file is missing, so a missing path gives false.
      return
        Alphaleonis.Win32.Filesystem.File.Exists( location ) &&
        ( Alphaleonis.Win32.Filesystem.File.GetAttributes( location ) & FileAttributes.ReadOnly ) == FileAttributes.ReadOnly;
    }
  }
}
