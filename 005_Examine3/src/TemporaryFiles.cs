using System;
using System.Collections.Generic;

using Alphaleonis.Win32.Filesystem; // Path, File

namespace Examine3
{
    /// <summary>
    /// Cache deleting ex3dmesh and other temporary files, and can be extended to others in future if needed
    /// </summary>
    public class TemporaryFiles
    {
        #region Members
        /// <summary>
        /// Keep track of ex3dmesh files which are generated during analysis operations
        /// </summary>
        private HashSet<string>
            _examine3dmesh = new HashSet<string>();

        /// <summary>
        /// Misc temp file
        /// </summary>
        private HashSet<string>
            _misc = new HashSet<string>();
        #endregion

        #region Methods
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="dir"></param>
        public TemporaryFiles(string dir)
        {
            // A null directory is stored as an empty string, so DefaultFileDir is never null.
            DefaultFileDir = (dir == null) ? "" : dir;
        }

        /// <summary>
        /// add new filepath to cache
        /// </summary>
        public void Add(string filepath)
        {
            // 2020-02-27: When filepath is null, consider not added anything
            if (filepath == null)
            { return; }

            // The extension decides which set holds the path. "a.ex3dmesh" gives "ex3dmesh" once
            // the dot is removed. A path with no extension gives an empty string and goes to the
            // misc set.
            var ext = Path.GetExtension(filepath);
            if(ext.Length > 0)
            { ext = ext.Replace(".", string.Empty); }

            GetCollection(ext).Add(filepath);
        }

        /// <summary>
        /// Delete filepath
        /// </summary>
        public void Delete(string filepath)
        {
            // 2020-02-27: When filepath is null, consider nothing to delete
            if (filepath == null)
            { return; }

            var ext = Path.GetExtension(filepath);
            if (ext.Length > 0)
            { ext =  ext.Replace(".", string.Empty); }
            // The same extension rule as in Add picks the set, so a path is removed from the set
            // it was added to.
            var coll = GetCollection(ext);

            // 2020-02-25: Here used Alphaleonis.Win32.Filesystem.File,
            // to irrelevent to original File
            if(File.Exists(filepath))
            { File.Delete(filepath); }

            // The path leaves the set whether or not the file was on disk. A path that was never
            // added is simply ignored by HashSet.Remove.
            coll.Remove(filepath);
        }

        /// <summary>
        /// Delete all files by the file extension
        /// </summary>
        public void DeleteAll(string fileextension)
        {
            // 2020-02-27
            if (fileextension == null)
            { return; }

            // Here the extension is passed without a leading dot. ".ex3dmesh" would not match
            // "ex3dmesh" and would fall through to the misc set.
            var coll = GetCollection(fileextension);

            foreach (var file in coll)
            {
                if (File.Exists(file))
                { File.Delete(file); }
            }
            // The set is cleared only after every delete has been attempted. If File.Delete
            // throws, the set keeps its entries, including any already deleted.
            coll.Clear();
        }

        /// <summary>
        /// Delete all files
        /// </summary>
        public void DeleteAll()
        {
            Clear(_examine3dmesh);
            Clear(_misc);
        }

        /// <summary>
        /// Clear files throughout a collection
        /// </summary>
        private void Clear(HashSet<string> c)
        {
            foreach (var file in c)
            {
                if (File.Exists(file))
                { File.Delete(file); }
            }

            c.Clear();
        }

        /// <summary>
        /// Get the correct storage by file extension
        /// </summary>
        /// <remarks>
        /// <para>2020-08-26: remember to update when
        /// adding a new storage type</para>
        /// </remarks>
        private HashSet<string> GetCollection(string extension)
        {
            // The match is exact and case-sensitive. Every extension other than "ex3dmesh" shares
            // the misc set.
            if (extension == "ex3dmesh")
            {
                return _examine3dmesh;
            }
            else
            {
                return _misc;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Default file saving location
        /// </summary>
        public string DefaultFileDir { get; private set; }
        #endregion

    } // class TemporaryFiles

} // namespace
