/*
 * Loads and saves Examine3 projects as archives with up to three entries: project XML for
 * non-geometric data, geometry nodes, and an optional mesh. load wraps _load_transaction and turns
 * every exception into a log string with a null result. _load_transaction reads the project entry,
 * checks the file version, then reads geometry, mesh and the compute-valid flag from a sibling
 * .ex3compute file, all inside a long action run on the GUI thread. save_overwrite runs
 * _save_transaction inside a backup-protected archive transaction and turns archiver exceptions
 * into a (false, message) result.
 */
using System;
using System.IO;
using System.Text;

using Alphaleonis.Win32.Filesystem;
using LORRAVIA;
using LORRAVIA.IO;
using System.ComponentModel;
using EntityOperators.Map;

using System.Reflection;
using System.Diagnostics;

using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace Examine3.IO
{
    public class FileIOV2
    {
        /// <summary>
        /// Entry names inside the archive, shared by load and save; the same strings must be used
        /// on both sides, or entries already written can no longer be found.
        /// </summary>
        public const string ProjectKey = "project";
        public const string GeometryKey = "geometry";
        public const string MeshKey = "mesh";

        public const string DisplayViewOptionsKey = "display";

        /// <summary>
        /// An exception that is thrown when the load fails.
        /// </summary>
        public class LoadException : Exception
        {
            /// <summary>
            /// load copies the message of this exception into its log unchanged, so it should be
            /// readable as it stands.
            /// </summary>
            public LoadException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Load project from a specified location.
        /// </summary>
        /// <param name="location">location to load project from.</param>
        /// <param name="log">Outputs the log at the end of loading.</param>
        /// <returns>Receives the data.</returns>
        public static Examine3Project load(string location, ILongActionHandler long_action_handler, out string log, NodeReader.SupplementaryData supplementary_data, bool full_load = false)
        {
            // log stays null on success. When null is returned, log holds the LoadException
            // message, or a description of any other exception type that was caught.
            log = null;
            // LoadException is caught before the general handler, so only exceptions of other
            // types get the extra explanatory lines in the log.
            try
            {
                return _load_transaction(location, long_action_handler, supplementary_data, full_load);
            }
            catch (LoadException e)
            {
                log = e.Message;
            }
            catch (Exception e)
            {
                // It's meant to be a programming mistake that we
                // did not anticipated anything here and let it blow up outside.
                // Please find out where the exception was thrown and turn it into
                // LoadException.
                StringBuilder sb = new StringBuilder();
                // For exceptions of unexpected types, the log starts with these two fixed lines
                // and ends with the original message.
                sb.AppendLine("Find out where the exception was thrown, and use LoadException instead.");
                sb.AppendLine("This is to make sure we are aware of the exceptions being caught.");
                sb.AppendLine(e.Message);
                log = sb.ToString();
            }
            // Reached only after one of the handlers has filled log.
            return null;
        }

        /// <summary>
        /// Unlike load, this method does not catch exceptions, so a caller that uses it directly
        /// receives the LoadException or any other exception itself; full_load is passed on to the
        /// geometry reader.
        /// </summary>
        public static Examine3Project _load_transaction(string location, ILongActionHandler longActionHandler, NodeReader.SupplementaryData supplementaryData = null, bool full_load = false)
        {
            Examine3Project project = null;

            project = new Examine3Project(location, false, false, longActionHandler, ""); // false indicates we're loading, not saving, false for file saved version
            project.Title = project.getDefaultTitle();

            // The project is built before this check, but when the file is missing it is discarded
            // along with the exception.
            if (!File.Exists(location))
            {
                throw new LoadException(String.Format("Could not read \"{0}\"\n\nFile no longer exists", location));
            }

            // The archive is open only for this block, and every read from it happens inside the
            // GUI callback below.
            using (Archiver archive = Archiver.open_at(location, false))
            {
                project.LongActionHandler.SetupLongAction("Reading File");
                project.LongActionHandler.DoLongAction((sender, e) =>
                {

                    // The delegate expects the sender to be an RFCBackgroundWorker, since its
                    // LongActionHandler is used for GUI dispatch and keep-alive calls.
                    RFCBackgroundWorker bw = sender as RFCBackgroundWorker;

                    bw.LongActionHandler.ExecOnGUI(new Action(() =>
                    {

                        XDocumentWithMetadata document = new XDocumentWithMetadata();

                        XObjectElement root = null;
                        try
                        {
                            // Any failure while opening or parsing the project entry becomes a
                            // LoadException that names the file and carries the system message;
                            // the parser's own e_message is not used.
                            using (var stream_project = archive.deserialize(ProjectKey))
                            {
                                root = document.Load(stream_project, out string e_message);
                            }

                        }
                        catch (Exception ex)
                        {
                            throw new LoadException(String.Format("Could not read \"{0}\"\n\nSystem returned the following error:\n{1}", location, ex.Message));
                        }

                        // The version is stored on the project before the check. For example,
                        // 1.025 loads, while 1.026 is rejected with a LoadException that shows
                        // both versions to three decimals.
                        var file_version = document.getVersionMetadata("EXAMINE3_FILE_VERSION");
                        project.file_saved_version = file_version;
                        if (file_version > 1.025)
                        {
                            throw new LoadException(String.Format("File \"{2}\" was written with a newer version of Examine3.\n\nFile Version: {0:F3}\nApplication Version: {1:F3}\n\nProceeding with reading it might result in some properties missing or application crashing in the worst case. Please open with the newer version of the program.", file_version, 1.025, location));
                        }
                        try
                        {
                            // The static hadIssue flag is cleared both before and after the
                            // non-geometric data is read, so this read never leaves it set for
                            // later code.
                            XObjectElement.hadIssue = false;

                            Persister.ReadNonGeometricData(root, project, document);

                            XObjectElement.hadIssue = false;

                            // KeepAlive is called between each phase of the load, here after the
                            // project data and later after geometry, mesh and notification.
                            bw.LongActionHandler.KeepAlive(1000);

                            // Automatic leaf-node loading is switched off while the geometry nodes
                            // are read and switched back on after the geometry step, whether or
                            // not a geometry entry exists.
                            project.GeomGraph.load_leaf_nodes_when_changed = false;

                            NodeReader nr = null;
                            // These are all being overriden or the default, so we don't need to create a Geometry Node Deserializer factory.
                            nr = new Examine3NodeReader(project);

                            // The geometry entry is optional; without it no geometry nodes are
                            // read and loading goes on to the mesh.
                            if (archive.file_exists(GeometryKey))
                            {
                                using (var geometry_stream = archive.deserialize(GeometryKey))
                                {
                                    nr.geometry_database = archive.database;
                                    // The geometry entry is copied into a MemoryStream and rewound
                                    // to 0, so the reader parses a separate, seekable copy from
                                    // its start rather than the archive stream.
                                    MemoryStream toPreventClosing = new MemoryStream();
                                    geometry_stream.CopyTo(toPreventClosing);
                                    toPreventClosing.Position = 0;
                                    // A false result becomes a LoadException with the reader's
                                    // message, which then ends the whole load.
                                    if (!nr.ReadGeometryNodes(toPreventClosing, out string message, false, full_load))
                                    {
                                        throw new LoadException(message);
                                    }

                                    // Supplementary data is filled only when the caller passes an
                                    // object and the archive has a geometry entry.
                                    if (supplementaryData != null)
                                    {
                                        nr.getSupplementaryData(supplementaryData);
                                    }
                                }
                            }

                            project.GeomGraph.load_leaf_nodes_when_changed = true;

                            bw.LongActionHandler.KeepAlive(1000);

                            // ReadMesh takes a file path, so the mesh entry is first extracted to
                            // a temporary file, which is deleted after reading.
                            if (archive.file_exists(MeshKey))
                            {
                                string location_to_extract = Path.GetTempFileName();
                                using (var mesh_stream = archive.deserialize(MeshKey))
                                using (var extract_stream = File.Create(location_to_extract))
                                    mesh_stream.CopyTo(extract_stream);

                                (nr as Examine3NodeReader).ReadMesh(location_to_extract);
                                File.Delete(location_to_extract);
                            }

                            bw.LongActionHandler.KeepAlive(1000);

                            // The flag comes from a sibling file with the project's path and the
                            // ex3compute extension, e.g. model.abc gives model.ex3compute.
                            project.IsComputeFileValid = LORRAVIA.Persister.LoadComputeFileValidFlag(Path.ChangeExtension(location, "ex3compute"));

                            // Runs only after project data, geometry and mesh are all in place;
                            // its out value is discarded.
                            project.notifyAfterLoad(out _);

                            bw.LongActionHandler.KeepAlive(1000);
                        }
                        catch (Exception ex)
                        {
                            // Every exception in this block, LoadExceptions included, is rethrown
                            // as a LoadException that keeps only the message.
                            throw new LoadException(ex.Message);
                        }


                        return;
                    }));
                }, null);

            }

            // Returns the project built above.
            return project;
        }

        /// <summary>
        /// Default save method to saving.
        /// </summary>
        /// <param name="path">location to save the project at.</param>
        /// <param name="project">The project to save</param>
        public static (bool success, string e_message) save_overwrite(string path, Examine3Project project)
        {
            // Can't save if the file is read-only
            if (path.exists_and_is_readonly())
            {
                // A read-only target is rejected before any archive work starts, so neither a
                // backup nor a write is tried.
                return new(false, "File is readonly and cannot be written to. Please use Save As to write to this file or change the file attributes.");
            }
            try
            {
                // The save runs as one archiver transaction with a backup; only the two archiver
                // exception types below become a failure result, and any other exception type
                // reaching this method goes to the caller.
                Archiver.save_transaction_with_backup(path, delegate (Archiver archive)
                {
                    _save_transaction(archive, project);
                });
            }
            catch (ArchiverBackupException e)
            {
                // Both failure messages tell the user that nothing has been saved.
                return new(false, "There was an issue with creating the backup of the file: " + e.Message + ". Nothing has been saved.");
            }
            catch (ArchiverWriteException e)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("There was an error saving the file: " + e.Message + ". Nothing has been saved.");
                return new(false, sb.ToString());
            }
            // On success the message is an empty string.
            return new(true, "");
        }

        /// <summary>
        /// Rewrites the archive's entries: old entries and garbage are removed first, then the
        /// project XML, geometry and, if present, mesh are each written to a temporary file and
        /// copied into the archive.
        /// </summary>
        public static void _save_transaction(Archiver archive, Examine3Project project)
        {
            // All three entries are removed up front, so an entry that is not written again below,
            // such as the mesh when none exists, is not left in the archive.
            archive.remove_files(ProjectKey, GeometryKey, MeshKey);

            Persister.RemoveGarbage(project);

            // This temporary path is used for the XML and also serves as the base for the geometry
            // and mesh file paths below.
            string temp = Path.GetTempFileName();

            // The empty temporary file is created and closed at once; the whole write is skipped
            // when that file turns out to be read-only.
            using (var f = File.Create(temp))
            {
                f.Close();
                System.IO.FileAttributes att = File.GetAttributes(temp);
                if (!att.HasFlag(System.IO.FileAttributes.ReadOnly))
                {
                    XDocumentWithMetadata document = new XDocumentWithMetadata();
                    // Records the product version of the executing assembly in the document
                    // metadata.
                    var assembly_version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
                    document.Metadata.Add("EXAMINE3_ASSEMBLY_VERSION", assembly_version);
                    // Non-geometric project data is written under a root element named
                    // Examine3Project.
                    XObjectElement xoe = Persister.SaveNonGeometricData(document, new XObjectElement("Examine3Project", typeof(Examine3Project)), project);

                    // If the XML cannot be saved, a SaveException with the document's message ends
                    // the transaction.
                    if (!document.Save(temp, xoe, out string message))
                    {
                        throw new SaveException(message);
                    }

                    // The temporary XML file is deleted once copied, but its path still serves as
                    // the base for the geometry and mesh paths below.
                    archive.create_file_from_file(ProjectKey, temp);
                    File.Delete(temp);

                    NodeWriter nw = new Examine3NodeWriter(project);
                    string geom_path = Persister.GetGeomFileLocation(temp, false);
                    nw.SaveGeometryNodes(geom_path);
                    // Besides the geometry file, geometries are written to the archive's database,
                    // the same database that loading hands to the node reader.
                    nw.save_geometries_in_database(archive.database);
                    archive.create_file_from_file(GeometryKey, geom_path);
                    File.Delete(geom_path);

                    // The mesh entry is written only when a mesh exists, which matches the load,
                    // where the mesh entry is optional.
                    if (project.Examine3ModelGraph.DoesMeshExist)
                    {
                        string mesh_path = Persister.GetMeshFileLocation(temp);
                        (nw as Examine3NodeWriter).SaveMeshNodes(mesh_path);
                        archive.create_file_from_file(MeshKey, mesh_path);
                        File.Delete(mesh_path);
                    }

                    // Saved files get version 1.025, the highest version the load accepts.
                    project.file_saved_version = 1.025;

                    // The compute-valid flag file path is built from project.Location, with the
                    // extension changed to ex3compute.
                    LORRAVIA.Persister.SaveComputeFileValidFlag(Path.ChangeExtension(project.Location, "ex3compute"), project.IsComputeFileValid);

                    // Non-persistent geometry is released only after every entry and the flag file
                    // have been written.
                    project.GeomGraph.release_nonpersistent_geometry_in_memory();
                }
            }
        }
    }
}
