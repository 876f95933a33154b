using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.IO;

using devDept.Graphics;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot.Translators;
using LORRAVIA.IO;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace LORRAVIA
{
    /// <summary>
    /// Base for persisters; the static helpers keep a computed result file in step with its ".crc"
    /// checksum file, ".valid" marker file and helper file.
    /// </summary>
    public abstract class Persister
    {
        /// <summary>
        /// Writes the checksum of the compute file next to it as decimal text. A checksum of zero
        /// writes nothing, so any older ".crc" file is left in place. The returned path is the same
        /// whether or not the file was written.
        /// </summary>
        public static string SaveComputeFileCRC(string compute_file)
        {
            string crc_file_loc = compute_file + ".crc";
            UInt32 crc = RFCPersistence.GetCRCFromFile(compute_file);
            if (crc != 0)
            {
                using (StreamWriter sw = new StreamWriter(File.Create(crc_file_loc)))
                {
                    sw.Write(crc.ToString());
                    sw.Close();
                }
            }
            return crc_file_loc;
        }
        /// <summary>
        /// Does nothing when the compute file is absent. True writes the ".valid" marker. False
        /// deletes the compute file and everything that sits beside it, or writes a false marker
        /// when the compute file cannot be deleted.
        /// </summary>
        public static void SaveComputeFileValidFlag(string compute_file, bool valid)
        {
            if (File.Exists(compute_file))
            {
                string valid_flag_loc = compute_file + ".valid";
                // Writes valid to the ".valid" marker, replacing any marker already there.
                void WriteFlag()
                {
                    using (StreamWriter sw = new StreamWriter(File.Create(valid_flag_loc)))
                    {
                        sw.Write(valid.ToString());
                        sw.Close();
                    }
                }
                // A false flag is written to disk only when the compute file cannot be deleted.
                if (valid)
                {
                    WriteFlag();
                }
                else
                {
                        // delete corrupted compute file
                        try
                        {
                            File.Delete(compute_file);
                        }
                        catch (System.Exception e)
                        {
                            string message = e.Message;
                            // the compute file stays, so mark it invalid
                            WriteFlag();
                            return;
                        }
                        // delete crc file
                        string crc_file_loc = compute_file + ".crc";
                        try
                        {
                            if (File.Exists(crc_file_loc))
                            {
                                File.Delete(crc_file_loc);
                            }
                        }
                        catch (System.Exception e)
                        {
                            string message = e.Message;
                        }
                        // delete invalid flag
                        try
                        {
                            if (File.Exists(valid_flag_loc))
                            {
                                File.Delete(valid_flag_loc);
                            }
                        }
                        catch (System.Exception e)
                        {
                            string message = e.Message;
                        }

                        // delete invalid file helper
                        string file_helper_loc = Path.ChangeExtension(compute_file, "ex3comphelper");
                        try
                        {
                            if (File.Exists(file_helper_loc))
                            {
                                File.Delete(file_helper_loc);
                            }
                        }
                        catch (System.Exception e)
                        {
                            string message = e.Message;
                        }
                }
            }
        }
        /// <summary>
        /// Returns false when the compute file is missing. An existing compute file with no marker
        /// counts as valid. Text in the marker other than "True" or "False" makes Convert.ToBoolean
        /// throw.
        /// </summary>
        public static bool LoadComputeFileValidFlag(string compute_file)
        {
            if (File.Exists(compute_file))
            {
                string valid_flag_loc = compute_file + ".valid";
                if (File.Exists(valid_flag_loc))
                {
                    bool valid;
                    using (StreamReader sr = new StreamReader(File.Open(valid_flag_loc, System.IO.FileMode.Open)))
                    {
                        valid = System.Convert.ToBoolean(sr.ReadLine());
                        sr.Close();
                    }
                    return valid;
                }
                else
                {
                    //backwards compatability for compute files created before validity check
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the project's group list. A null element gives an empty list rather than
        /// keeping the old groups.
        /// </summary>
        protected static void ReadGroupInformation(XObjectElement xGroupInformation, Project project, XDocumentWithMetadata xDoc)
        {
            List<GroupModel> definedGroups = new List<GroupModel>();
            // Loop through all groups in the file and add to the list of defined groups within the project model
            if (xGroupInformation != null)
            {
                foreach (var groupInfo in xGroupInformation.ObjectElements())
                {
                    definedGroups.Add(GroupModel.GetGroupFromFile(groupInfo, xDoc));
                }
            }

            project.DefinedGroups = new System.Collections.ObjectModel.ObservableCollection<GroupModel>(definedGroups);
        }

        /// <summary>
        /// Adds one "GroupModel" child per defined group, tagged with that group's runtime type,
        /// and returns the same element it was given.
        /// </summary>
        protected static XObjectElement SaveGroupInformation(XObjectElement xGrouping, Project projectToSave, XDocumentWithMetadata xDoc)
        {
            // Save all our defined groups
            foreach (var group in projectToSave.DefinedGroups)
            {
                var groupToSave = new XObjectElement("GroupModel", group.GetType());
                xGrouping.Add(group.toXML(groupToSave, xDoc));
            }

            return xGrouping;
        }

    }

    public class SaveException : Exception
    {
        public SaveException(String message) : base(message)
        {
        }
    }
}
