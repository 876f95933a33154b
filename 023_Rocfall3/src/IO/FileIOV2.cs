using Microsoft.Win32;
using LORRAVIA;
using LORRAVIA.IO;
using LORRAVIA.IOCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using Path = Alphaleonis.Win32.Filesystem.Path;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using Alphaleonis.Win32.Filesystem;
using MessageBox = System.Windows.MessageBox;


namespace Rocfall3.IO
{
    /* This one uses a .zip archive for the files */
    public static class FileIOV2
    {
        ///////////////////////////////////////////////////////////
        //
        // Special Keys for this version

        public const string ProjectKey = "project";
        /// <summary>
        /// Entry names inside the zip archive; changing them breaks reading of saved files.
        /// </summary>
        public const string GeometryKey = "geometry";
        public const string MeshKey = "mesh";

        ////////////////////////////////////////////////////////////
        //
        // Load 
        public static Rocfall3.Rocfall3Project load(string location, ILongActionHandler long_action_handler, out string log, LORRAVIA.NodeReader.SupplementaryData supplementary_data, bool skipMeshLoading = false)
        {
            // Null project on failure; log holds the LoadException message, or a description of
            // any other exception.
            log = null;
            try
            {
                // Mesh loading can be skipped to read node metadata only.
                return _load_transaction(location, long_action_handler, out log, supplementary_data, skipMeshLoading);
            }
            catch (LORRAVIA.IO.LoadException e)
            {
                log = e.Message; // just retrieve the message.
            }
            catch (Exception e)
            {
                 StringBuilder sb = new StringBuilder();
                sb.AppendLine("Find out where the exception was thrown, and use LoadException instead.");
                sb.AppendLine("This is to make sure we are aware of the exceptions being caught.");
                sb.AppendLine(e.Message);
                log = sb.ToString();
            }
            return null;
        }


        /// <summary>
        /// Will likely be used with the advanced logic / new dialogs to actually perform these specific steps.
        /// </summary>
        /// <returns></returns>
        public static Rocfall3Project _load_transaction(string location, ILongActionHandler longActionHandler, out string warnings,
            LORRAVIA.NodeReader.SupplementaryData supplementaryData = null, bool skipMeshLoading = false, bool full_load = false)

        {
            string functionLocalWarning = string.Empty;

            // Step 1:
            //      Create Project Object
            //      Load Textures

            Rocfall3Project project = null;
            // The project is built before the existence check, so a missing file still throws a
            // LoadException rather than returning null.
            project = new Rocfall3Project(location, tempLoc: false, createDefaultProperties: false, longActionHandler: longActionHandler);
            project.Title = project.getDefaultTitle();

            if (!Alphaleonis.Win32.Filesystem.File.Exists(location))
            {
                throw new LORRAVIA.IO.LoadException(string.Format("Could not read \"{0}\"\n\nFile no longer exists", location));

            }

            using (var archive = Archiver.open_at(location, overwrite: false))
            {
                // Step 2:
                //      Read Then Update File Version Number
                //      Load the Non-geometric data (project & settings)

                /// Use the the Long Action handler in the project and open the custom dialog.
                project.LongActionHandler.SetupLongAction("Reading File", false);

                // All reading runs on the GUI thread through ExecOnGUI; KeepAlive calls keep the
                // progress dialog running between steps.
                project.LongActionHandler.DoLongAction((sender, e) =>
                {
                    /// cast to the proper object for access to the task runner.
                    RFCBackgroundWorker bw = sender as RFCBackgroundWorker;

                    bw.LongActionHandler.ExecOnGUI(new Action(() =>
                    {
                        XDocumentWithMetadata xdoc = new XDocumentWithMetadata();
                        XObjectElement xproj = null;
                        try
                        {
                            using (var stream = archive.deserialize(ProjectKey))
                            {
                                xproj = xdoc.Load(stream, out var log);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new LoadException(string.Format("Could not read \"{0}\"\n\nSystem returned the following error:\n{1}", location, ex.Message));
                        }

                        /// get current saved file version
                        var current_file_version = xdoc.getVersionMetadata("ROCFALL3_FILE_VERSION");
                        // Stored on the project so that later steps can adapt to older files.
                        project.file_saved_version = current_file_version;

                        // Files from a newer format than 1.009 are refused outright and not read
                        // partly.
                        if (current_file_version > 1.009)
                            throw new LORRAVIA.IO.LoadException(string.Format("File \"{2}\" was written with a newer version of Rocfall3.\n\nFile Version: {0:F3}\nApplication Version: {1:F3}\n\nProceeding with reading it might result in some properties missing or application crashing in the worst case. Please open with the newer version of the program.", current_file_version, 1.009, location));

                        // Warnings build up across steps and are returned together, not thrown.
                        if (DoesFileHaveWarnings(current_file_version, out var warning))
                            functionLocalWarning += warning;

                        try
                        {
                            // since this is a project type decision it is made at the top level.
                            TexturesSaveLoad.LoadTextures(archive, project);
                            // The flag is reset around the non-geometric read; the value left by
                            // that read is not checked here.
                            XObjectElement.hadIssue = false;
                            Persister.ReadNonGeometricData(xproj, project, xdoc);
                            XObjectElement.hadIssue = false;
                            bw.LongActionHandler.KeepAlive(1000);


                            // Step 3: 
                            //      Load the Nodes / Meshes
                            NodeReader nodeReader = null;
                            nodeReader = new Rocfall3NodeReader(project);
                            if (archive.file_exists(GeometryKey))
                            using (Stream stream = archive.deserialize(GeometryKey))
                            {
                                nodeReader.geometry_database = archive.database;


                                #region Read Geometry Nodes
                                // The entry is copied into memory and rewound to 0, so the node
                                // reader gets a seekable stream at its start.
                                MemoryStream ms = new MemoryStream();
                                stream.CopyTo(ms);
                                ms.Position = 0;

                                if (skipMeshLoading)
                                {

                                    // Suppression must be ended after a successful read; if
                                    // ReadGeometryNodes fails, the throw skips
                                    // EndTotalSuppression.
                                    project.Rocfall3ModelGraph.BeginTotalSuppression();
                                    nodeReader.OnlyLoadNodeMetaData = true;
                                }


                                if (!nodeReader.ReadGeometryNodes(ms, out var log))
                                {
                                    throw new LORRAVIA.IO.LoadException(log);

                                }
                                if (skipMeshLoading)
                                {
                                    project.Rocfall3ModelGraph.EndTotalSuppression();
                                }

                                if (supplementaryData != null)
                                {
                                    nodeReader.getSupplementaryData(supplementaryData);
                                }
                                #endregion
                                // Files older than 1.009 get a fixed 60 Hz interpolation step,
                                // about 0.0167 s.
                                if (current_file_version < 1.009)
                                {
                                    project.ProjectSettings.engineConditions.interpolation_timestep = 1.0 / 60.0;// 60hz fixed fps rate.

                                }
                            }
                            bw.LongActionHandler.KeepAlive(1000);


                            // Step 4:
                            //      Load the Meshes
                            if (archive.file_exists(MeshKey))
                            {
                                // The mesh entry is written to a temp file and deleted at once;
                                // nothing from it stays in the project.
                                var path = Path.GetTempFileName();

                                using (Stream fileInput = archive.deserialize(MeshKey))
                                using (var file = Alphaleonis.Win32.Filesystem.File.Create(path))
                                {
                                    fileInput.CopyTo(file);
                                }
                                Alphaleonis.Win32.Filesystem.File.Delete(path);
                            }

                            bw.LongActionHandler.KeepAlive(1000);
                            // The compute-valid flag lives in a side file beside the project, with
                            // the extension "r3Dcompute".
                            project.IsComputeFileValid = LORRAVIA.IOCore.Persister.LoadComputeFileValidFlag(Alphaleonis.Win32.Filesystem.Path.ChangeExtension(location, "r3Dcompute"));


                            // Step 5: finalize the loading stuff
                            //      AfterLoad

                            project.notifyAfterLoad(out var load_after_log);

                            bw.LongActionHandler.KeepAlive(1000);


                            // Step 6:
                            //      Load the NodeTextureMappings
                            //      Load the AppliedTextures
                            TexturesSaveLoad.LoadNodeTextureMaqppingModels(archive, project);

                            // after node texture mapping model done so that way we can copy over the going up.
                            TexturesSaveLoad.LoadNodeAppliedTextures(archive, project);


                            // Step 8:
                            //      result metadata

                            if (!Results.ResultsLoad(project, out var resultLog))
                            {
                                // A failed results load only adds a warning; the project is still
                                // returned.
                                if (resultLog != string.Empty)
                                    functionLocalWarning += resultLog;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure inside this block becomes a LoadException, which load
                            // turns into a log message.
                            throw new LoadException(ex.Message);
                        }

                    } /* end execOnGui event handler */));


                } /* end do work event handler */);
            } // end of using

            // An empty warning string is returned as null.
            warnings = functionLocalWarning == string.Empty ? null : functionLocalWarning;

            return project;

        } /* end funct load */

        private static bool DoesFileHaveWarnings(double currentVersion, out string warning)
        {
            warning = string.Empty;
            // Versions at or below 1.0 were written by pre-release builds and get the slope
            // warning.
            if (currentVersion <=1.0)
            {
                warning = "File was saved with a pre-release version of rocfall3, and may not be set up correctly. In particular the slope node may not be generated correctly. If you proceed, it is reccomended to clear the slope node and re add it.";
                return true;
            }
            return false;
        }

        ////////////////////////////////////////////////////////////////////
        //
        // Save

        /// <summary>
        /// Might need to get a different overload for Rocfall3..
        /// </summary>
        /// <param name="path"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        ///
        public static (bool did_save_ok, string error_string) save_overwrite(string path, Rocfall3Project project)
        {

            ///////////////////////////////////////
            ///
            // Check for read-only at top level here to help expedite
            // the process and give a cleaner error message.
            if (LORRAVIA.IO.FileExtension.exists_and_is_readonly(path))
            {
                // Checked before the transaction so that no backup is made for a file that cannot
                // be written.
                return (false, "File is readonly and cannot be written to. Please use Save As to write to this file or change the file attributes.");
            }


            try
            {

            //////////////////
            ///
            // now try
            Archiver.save_transaction_with_backup(path, (archive) =>
            {
                    // Step 1: update the file version to current
                    //          and make sure there is no content in the file.
                    _save_transaction(archive: archive, project: project);
                });



            }
            catch (ArchiverBackupException e)
            {
                // Both archive exceptions report that nothing was saved; other exceptions reach
                // the caller.
                return (false, "There was an issue with creating the backup of the file: " + e.Message + " Nothing has been saved.");
            }
            catch (ArchiverWriteException e)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("There was an error saving the file: " + e.Message + ". Nothing has been saved.");


                // Report error on the way out.
                return (false, sb.ToString());
            }
            
            return (true, "");


        }

        /// <summary>
        /// Writes the project into an open archive: project XML, textures, geometry, texture
        /// mappings, applied textures, results, then the compute flag.
        /// </summary>
        public static void _save_transaction(Archiver archive, Rocfall3Project project)
        {
            // overwrite existing...
            archive.remove_files(ProjectKey, GeometryKey, MeshKey);
            // Old entries are removed first so stale geometry or mesh data never survives a save.
            Persister.RemoveGarbage(project);

            //////////////////////////////////////////
            ///
            // Step 2: save out project settings data.
            var tempFile = Path.GetTempFileName();
            using (var file = Alphaleonis.Win32.Filesystem.File.Create(tempFile)) { file.Close(); }

            // If the temp file is read-only, nothing is written at all and no error is raised.
            if (!((File.GetAttributes(tempFile)).HasFlag(System.IO.FileAttributes.ReadOnly)))
            {
                XDocumentWithMetadata xdoc = new XDocumentWithMetadata();

                // The product version of the assembly is written as metadata in each file.
                var assemblyVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
                xdoc.Metadata.Add("ROCFALL3_ASSEMBLY_VERSION", assemblyVersion);

                XObjectElement xproj = Persister.SaveNonGeometricData(xdoc, new XObjectElement("Rocfall3Project", typeof(Rocfall3Project)), project);

                if (!xdoc.Save(tempFile, xproj, out var meta_error))
                {
                    throw new LORRAVIA.IOCore.SaveException(meta_error);
                }
                archive.create_file_from_file(ProjectKey, tempFile);
                File.Delete(tempFile);

                // Step 3:
                //      when ready put the textures into place.
                TexturesSaveLoad.SaveTextures(archive, project);

                // 3: save out the files and put them all together...
                Rocfall3NodeWriter nodeWriter = new Rocfall3NodeWriter(project);
                // The geometry temp file path is derived from the project temp file path.
                var geomTempFile = Persister.GetGeomFileLocation(tempFile);
                nodeWriter.SaveGeometryNodes(geomTempFile);
                // Geometries go into the archive database that the loader attaches to the node
                // reader.
                nodeWriter.save_geometries_in_database(archive.database);
                archive.create_file_from_file(GeometryKey, geomTempFile);
                File.Delete(geomTempFile);

                // Step 5: not handled here because we want to save the contents of any AMTI-computed
                // normals if they exist (whether they are actually applied or not).

                // Step 6:
                //      save out the texture mappings.
                TexturesSaveLoad.SaveNodeTexutreMappingModels(archive, project);

                // step 7;
                // save the applied textures.
                TexturesSaveLoad.SaveNodeAppliedTextures(archive, project);





                // part of save_nongeometric; can now save out project with nongeometric data.
                // should probably go at the end here in case of saving issues.
                project.file_saved_version = 1.009;
                // file was saved just now so we put it up revision to current.

                // save out the statistics class if not null.

                Results.ResultsSave(project);
                // 8: save_compute_valid
                LORRAVIA.IOCore.Persister.SaveComputeFileValidFlag(Path.ChangeExtension(project.Location, "r3Dcompute"), project.IsComputeFileValid);



            }
        }
    }
}
