/*
 * Keeps side files next to a compute file and saves projects. A ".crc" file holds the checksum as
 * decimal text. A ".valid" file holds "True" or "False", and a missing one counts as valid. An
 * invalid compute file is deleted along with its side files. Group models move between a project
 * and XML elements, and the Save extension prepares the target path before handing it to a
 * caller-supplied save function.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORRAVIA.IO;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace LORRAVIA.IOCore
{
    public abstract class Persister
    {

        /// <summary>
        /// The returned path points at the ".crc" file even when a zero checksum meant nothing was
        /// written.
        /// </summary>
        public static string SaveComputeFileCRC(string compute_file)
        {
            var crc_file = compute_file + ".crc";
            var crc = RFCPersistence.GetCRCFromFile(compute_file);

            if (crc != 0)
            {
                using var writer = new StreamWriter(File.Create(crc_file));
                writer.Write(crc.ToString());
                writer.Close();
            }

            return crc_file;         
        }

        public static void SaveComputeFileValidFlag(string compute_file, bool valid)
        {
            if (!File.Exists(compute_file))
                return;

            var valid_file = compute_file + ".valid";
            // The helper file shares the compute file's name but has its extension replaced.
            var requisition_file = Path.ChangeExtension(compute_file, "ex3comphelper");

            if (valid)
            {
                using var writer = new StreamWriter(File.Create(valid_file));
                // bool.ToString writes "True" or "False", which Convert.ToBoolean in
                // LoadComputeFileValidFlag parses back.
                writer.Write(valid.ToString());
                writer.Close();
            }
            else
            {
                try
                {
                    // The compute file goes first; its side files are removed only if this delete
                    // succeeds.
                    File.Delete(compute_file);
                }
                catch (Exception ex)
                {
                    _ = ex.Message;
                    // When the compute file cannot be deleted, a "False" flag is written instead,
                    // so LoadComputeFileValidFlag reports it invalid.
                    using var invalid_writer = new StreamWriter(File.Create(valid_file));
                    invalid_writer.Write(valid.ToString());
                    invalid_writer.Close();
                    return;
                }

                // Each side file is deleted in its own try, so one failure does not stop the
                // others.
                var crc_file = compute_file + ".crc";
                try
                {
                    if (File.Exists(crc_file))
                        File.Delete(crc_file);
                }
                catch (Exception ex)
                {
                    _ = ex.Message;
                }
                try
                {
                    if (File.Exists(valid_file))
                        File.Delete(valid_file);
                }
                catch (Exception ex)
                {
                    _ = ex.Message;
                }
                try
                {
                    if (File.Exists(requisition_file))
                        File.Delete(requisition_file);
                }
                catch (Exception ex)
                {
                    _ = ex.Message;
                }
            }
        }

        public static bool LoadComputeFileValidFlag(string compute_file)
        {
            // A missing compute file reads as invalid, which also covers one deleted by
            // SaveComputeFileValidFlag.
            if (!File.Exists(compute_file))
                return false;

            var valid_file = compute_file + ".valid";

            // No flag file means valid by default.
            if (!File.Exists(valid_file))
                return true;

            using var us = new StreamReader(File.Open(valid_file, FileMode.Open));
            var result = Convert.ToBoolean(us.ReadLine());
            us.Close();
            return result;
        }

        protected Persister() { }

        public static void ReadGroupInformation(XObjectElement xGroupInformation, Project project, XDocumentWithMetadata xDoc)
        {
            var groups = new List<GroupModel>();
            if (xGroupInformation != null)
            {
                foreach (var xElement in xGroupInformation.ObjectElements())
                {
                    groups.Add(GroupModel.GetGroupFromFile(xElement, xDoc));
                }
            }

            // The project's groups are replaced by a new collection, which is empty when the
            // element is null.
            project.DefinedGroups = new System.Collections.ObjectModel.ObservableCollection<GroupModel>(groups);
        }

        public static XObjectElement SaveGroupInformation(XObjectElement xGrouping, Project projectToSave, XDocumentWithMetadata xDoc)
        {
            var groups = projectToSave.DefinedGroups;
            foreach (var group in groups)
            {
                // Each group is written into its own element, which is added to xGrouping; the
                // same element is returned.
                var xGroup = new XObjectElement(nameof(GroupModel), group.GetType());
                xGrouping.Add(group.toXML(xGroup, xDoc));
            }

            return xGrouping;
        }
    }

    public class SaveException : Exception
    {
        public SaveException(string message) : base(message) { }
    }

    public static class PersisterExtension
    {
        public delegate bool SaveFunction(Project proj, string path, out string log);

        /// <summary>
        /// Returns false on an empty path, a missing directory part, a read-only file or any
        /// exception. A missing file is created before sn runs; an existing one is left as it is.
        /// </summary>
        public static bool Save(this Project proj, string path, SaveFunction sn)
        {
            if (string.IsNullOrEmpty(path) || sn == null)
                return false;

            string dir_path = Path.GetDirectoryName(path);

            // A bare file name has no directory part, so it is rejected here.
            if (string.IsNullOrEmpty(dir_path))
                return false;

            if (!Directory.Exists(dir_path))
            {
                Directory.CreateDirectory(dir_path);
            }
            try
            {
                if (!File.Exists(path))
                    File.Create(path).Close();

                // Checked once the file exists, so a read-only file gives false.
                if ((File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    return false;

                if (!sn(proj, path, out var log))
                {
                    // A failing sn triggers Trace.Fail before false is returned; the log it
                    // returns is not read here.
                    System.Diagnostics.Trace.Fail("Error saving file " + path);
                    return false;
                }


            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
