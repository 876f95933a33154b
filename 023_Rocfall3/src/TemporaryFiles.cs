/*
 * Keeps a set of temporary file paths and deletes those files from disk on request. Paths are
 * grouped by extension through GetCollection, but every extension, including exe, resolves to the
 * same _misc set. All tracked files therefore share one collection, and a path that is added twice
 * is stored only once.
 */
using System;
using System.Collections.Generic;

using Alphaleonis.Win32.Filesystem;

namespace Rocfall3
{
    public class TemporaryFiles
    {
        public string DefaultFileDir { get; private set; }

        HashSet<string> _misc = new HashSet<string>();

        public TemporaryFiles(string dir)
        {
            // A null directory is stored as an empty string, so DefaultFileDir is never null.
            DefaultFileDir = dir == null ? "" : dir;
        }

        /// <summary>
        /// The extension loses its dot before the lookup, so run.exe gives exe, and a file with no
        /// extension gives an empty string.
        /// </summary>
        public void Add(string filepath)
        {
            if (filepath == null)
                return;

            string ext = Path.GetExtension(filepath);

            if (ext.Length > 0)
                ext = ext.Replace(".", string.Empty);

            HashSet<string> collection = GetCollection(ext);
            collection.Add(filepath);
        }

        /// <summary>
        /// Deletes the file from disk if it exists, even if it was never added, and then drops its
        /// path from the set.
        /// </summary>
        public void Delete(string filepath)
        {
            if (filepath == null)
                return;

            string ext = Path.GetExtension(filepath);

            if (ext.Length > 0)
                ext = ext.Replace(".", string.Empty);

            HashSet<string> collection = GetCollection(ext);
            if (File.Exists(filepath))
                File.Delete(filepath);

            collection.Remove(filepath);
        }
        /// <summary>
        /// Because every extension maps to the shared set, this call deletes and forgets every
        /// tracked file, whatever fileextension is passed.
        /// </summary>
        public void DeleteAll(string fileextension)
        {
            if (fileextension == null)
                return;

            HashSet<string> collection = GetCollection(fileextension);
            foreach (var c in collection)
            {
                if (File.Exists(c))
                    File.Delete(c);
            }

            collection.Clear();
        }

        public void DeleteAll()
        {
            Clear(_misc);
        }

        void Clear(HashSet<string> c)
        {
            foreach (var block in c)
            {
                if (File.Exists(block))
                    File.Delete(block);
            }
            c.Clear();
        }

        /// <summary>
        /// Both branches of the switch return _misc.
        /// </summary>
        HashSet<string> GetCollection(string extension)
        {
            HashSet<string> c = new HashSet<string>();
            switch (extension)
            {
                case ("exe"):
                    c = _misc;
                    break;
                default:
                    c = _misc;
                    break;
            }
            return c;
        }
    }
}
