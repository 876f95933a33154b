/*
 * Adds a Save extension to Project. It checks the path, creates the directory and an empty target
 * file if they are missing, refuses read-only targets, and then passes the writing to the
 * SaveFunction supplied by the caller. The caller sees only a true or false result.
 */
using System;
using Alphaleonis.Win32.Filesystem;
using System.IO;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;
using System.Windows;
using EyeshotExtension.Forms;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace LORRAVIA
{
    public static class PersisterExtension
    {
        public delegate bool SaveFunction(Project proj, string temp, string path, out string log);

        public static bool Save(this Project proj, string path, SaveFunction sn)
        {
            // An empty path or a missing save function gives false before anything on disk is
            // touched.
            if (String.IsNullOrEmpty(path) || sn == null)
            {
                return false;
            }

            var directory = Path.GetDirectoryName(path);
            // A bare file name such as "a.prj" has an empty directory part and is refused.
            if (String.IsNullOrEmpty(directory))
            {
                return false;
            }

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The target is created first if missing so it exists before its read-only attribute
            // is checked. An existing file is left as it is until the save function runs.
            try
            {
                using(var fs = File.Exists(path) ? null : File.Create(path))
                {
                    fs?.Close();

                    if ((File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        return false;
                    }
                    // Only the boolean result decides success; the log text from the save function
                    // is not used.
                    if (!sn(proj, path, path, out string log))
                    {
                        System.Diagnostics.Trace.Fail("Error saving file " + path);
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception inside the try, whether from creating the file, reading its
                // attributes or running the save function, becomes false.
                return false;
            }
            return true;
        }
    }
}
