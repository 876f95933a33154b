/*
 * Hands out unique temporary file paths inside a per-application folder under the system temp
 * directory. It remembers the paths given out by an instance and deletes those still present when
 * the WPF application raises Exit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Security;
using Alphaleonis.Win32.Filesystem;

namespace LORRAVIA
{
    public class TemporaryPersistence
    {
        private List<string> _tempFiles;

        public TemporaryPersistence( Application app )
        {
            app.Exit += CleanupHandler;
            _tempFiles = new List<string>();
        }

        public static string getTemporaryDirectory()
        {
            string t;
            try
            {
                // Throws when there is no entry assembly or no title attribute; the catch then
                // uses the fallback name.
                t = (Assembly.GetEntryAssembly().GetCustomAttribute(typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute).Title;
            }
            catch (Exception)
            {
                t = "RFC";
            }

            // The folder name is appended directly to the temp path, with no separator between the
            // prefix and the title.
            string tempDir = Path.GetTempPath() + "DallatixTemp"+ t;
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            return tempDir;
        }

        public string getTemporaryFile(string prefix, string ext)
        {
            string tempFile = get_temp_file(prefix, ext);
            _tempFiles.Add(tempFile);
            return tempFile;
        }

        public static string get_temp_file(string prefix, string ext)
        {
            ext = ext.ToLower();
            if (!ext.StartsWith("."))
            {
                ext = "." + ext;
            }

            string pre = prefix;
            if (prefix != "")
            {
                pre += ".";
            }

            string dir = getTemporaryDirectory();
            // Example: prefix "log" and ext "TXT" give dir\log.<guid>.txt; an empty prefix drops
            // both the prefix and its dot.
            return dir + Path.DirectorySeparatorChar + pre + System.Guid.NewGuid().ToString() + ext;
        }

        public void CleanupHandler(object sender, ExitEventArgs args)
        {
            // Only files from getTemporaryFile are tracked; paths from the static get_temp_file
            // are never deleted here.
            foreach (string tempFile in _tempFiles)
            {
                if (Alphaleonis.Win32.Filesystem.File.Exists(tempFile))
                {
                   Alphaleonis.Win32.Filesystem.File.Delete(tempFile);
                }
            }
        }

    }
}
