using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using File = Alphaleonis.Win32.Filesystem.File;

namespace RS3
{
    /// <summary>
    /// Contains all of the files that were made on the fly but not saved
    /// when cached results exist.
    /// </summary>
    public class TemporaryFiles
    {
        public string DefaultFileDir { get; private set; }

        public TemporaryFiles(string dir) {
            // A null folder is stored as an empty string so callers need not test for null.
            DefaultFileDir = dir ?? "";
        }

        private HashSet<string> _rs3dmesh = new HashSet<string>();
        private HashSet<string> _misc = new HashSet<string>();

        public void Add(string filepath) {
            if (filepath is null) return;

            // The extension is compared without its period, in the same form DeleteAll expects.
            string file_ext = Path.GetExtension(filepath);

            // extract the period
            if (file_ext.Length > 0)
                file_ext = file_ext.Replace(".", string.Empty);

            // Any extension other than rs3dmesh, including none, goes to the misc set.
            var filevec = GetCollection(file_ext);
            filevec.Add(filepath);
        }

        /// <summary>
        /// Deletes the file and removes it from the list
        /// </summary>
        public void Delete(string filepath) {
            if (filepath is null) return;

            string file_ext = Path.GetExtension(filepath);

            // extract the period
            if (file_ext.Length > 0)
                file_ext = file_ext.Replace(".", string.Empty);

            // The path leaves the list even if the file was already gone from disk.
            var filevec = GetCollection(file_ext);

            if (File.Exists(filepath))
                File.Delete(filepath);

            filevec.Remove(filepath);
        }

        /// <summary>
        /// Deletes everything from the list for the given file type
        /// </summary>
        /// <param name="fileextension"> Do not include the period in the extension </param>
        public void DeleteAll(string fileextension) {
            if (fileextension is null) return;

            // Passing a miscellaneous extension deletes every file in the misc set, not only files
            // with that extension.
            var filevec = GetCollection(fileextension);
            foreach (var filepath in filevec) {
                if (File.Exists(filepath))
                    File.Delete(filepath);
            }
            filevec.Clear();
        }

        /// <summary>
        /// Deletes every file from the list and clears the list. 
        /// </summary>
        public void DeleteAll() {
            Clear(_rs3dmesh);
            Clear(_misc);
        }

        /// <summary>
        /// Files missing from disk are skipped, then the set is emptied.
        /// </summary>
        private void Clear(HashSet<string> c) {
            foreach (var filepath in c) {
                if (File.Exists(filepath))
                    File.Delete(filepath);
            }
            c.Clear();
        }

        private HashSet<string> GetCollection(string extension) {
            switch (extension) {
                case "rs3dmesh":
                    return _rs3dmesh;
                default:
                    return _misc;
            }
        }

    }
}
