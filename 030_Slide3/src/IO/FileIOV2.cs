/*
 * Reads and writes a project as a keyed archive whose entry names are the constants below. load
 * checks the file exists, builds an empty project, then inside a long action passed to ExecOnGUI
 * reads the project entry, textures, non-geometric data, geometry nodes, block models and
 * selection groups, and finishes with post-load adjustments. save_overwrite wraps
 * _save_transaction in a backup transaction and turns archiver exceptions into a (success,
 * message) pair. _save_transaction writes the same entries that load reads. Both methods rely on
 * the project's LongActionHandler and pass results out through captured locals (project, loadLog,
 * success) that the lambdas assign.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Slide3;

namespace Slide3.IO
{
    public static class FileIOV2
    {
        /// <summary>
        /// Entry names shared by load and _save_transaction; if a key is renamed, files written
        /// under the old name no longer yield that entry on load.
        /// </summary>
        public const string ProjectKey = "project";
        public const string GeometryNodeDataKey = "geometry_nodesdata";
        public const string SelectionGroupsKey = "selection_groups";
        public const string BlockModelKey = "block_model";
        public const string DisplayOptionsKey = "display";
        public const string ComputeDataKey = "compute";
        public const string CRCKey = "crc";

        /// <summary>
        /// Opens the archive at location and rebuilds a project from it. Returns null when the file
        /// does not exist, when the project entry cannot be read, or when geometry node reading
        /// fails. Any exception thrown after the geometry step is caught, so a partly loaded
        /// project can still be returned; its text is then placed in log, which is otherwise null.
        /// </summary>
        public static SlideProject load(string location, LORRAVIA.ILongActionHandler longActionHandler,
            out string log, bool skipAllEntityLoading = false, LORRAVIA.NodeReader.SupplementaryData supplementaryData = null)
        {
            string _location = location;
            bool _skipAllEntityLoading = skipAllEntityLoading;

            log = null;
            // A missing file returns null with a null log, before any project is constructed.
            if (!Alphaleonis.Win32.Filesystem.File.Exists(_location))
            {
                log = null;
                return null;
            }

            SlideProject project = null;
            string loadLog = null;
            // The project exists before the archive is opened; the lambda signals failure by
            // setting this captured variable to null, and the method returns whatever it holds
            // once the long action ends.
            project = new SlideProject(_location, false, false, longActionHandler);
            project.Title = project.getDefaultTitle();

            // The archive is disposed at the end of this using block, so all reading done in the
            // long action must be finished by then.
            using (LORRAVIA.IO.Archiver archive = LORRAVIA.IO.Archiver.open_at(_location, false))
            {
                project.LongActionHandler.SetupLongAction("Reading File");
                project.LongActionHandler.DoLongAction((sender, e) =>
                {
                    LORRAVIA.RFCBackgroundWorker bw = sender as LORRAVIA.RFCBackgroundWorker;

                    bw.LongActionHandler.ExecOnGUI(() =>
                    {
                        var document = new LORRAVIA.XDocumentWithMetadata();

                        LORRAVIA.XObjectElement projectRootElement = null;
                        // If the project entry is absent or cannot be parsed, the load is
                        // abandoned; the return leaves only the lambda, and the outer code then
                        // returns the nulled project.
                        try
                        {
                            string log_dummy;
                            using (var s = archive.deserialize(ProjectKey))
                                projectRootElement = document.Load(s, out log_dummy);
                        }
                        catch (Exception)
                        {
                            project = null;
                            return;
                        }

                        if ( projectRootElement == null || project == null )
                        {
                            project = null;
                            return;
                        }

                        // From here on, any exception only records its message in loadLog, so the
                        // project keeps whatever had loaded before the throw and is still
                        // returned.
                        try
                        {
                            // hadIssue is a static flag on the element type, so it is reset before
                            // and after reading the non-geometric data to keep earlier or later
                            // reads from affecting it.
                            LORRAVIA.XObjectElement.hadIssue = false;

                            LORRAVIA.TexturesSaveLoad.LoadTextures(archive, project);

                            Persister.ReadNonGeometricData(projectRootElement, project, document, false);
                            LORRAVIA.XObjectElement.hadIssue = false;


                            bw.LongActionHandler.KeepAlive(1000);

                            // Automatic leaf-node loading is switched off while the geometry nodes
                            // are read and switched back on once the read succeeds.
                            project.GeomGraph.load_leaf_nodes_when_changed = false;

                            LORRAVIA.NodeReader nr = null;

                            nr = new SlideNodeReader(project);

                            string log2;
                            using (var s = archive.deserialize(GeometryNodeDataKey))
                            {
                                // Geometry is read from the archive's database, the same database
                                // _save_transaction writes it to through
                                // save_geometries_in_database.
                                nr.geometry_database = archive.database;
                                // With skipAllEntityLoading only node metadata is read, and
                                // model-graph suppression is wrapped around the read.
                                if ( _skipAllEntityLoading )
                                {
                                    nr.OnlyLoadNodeMetaData = true;
                                    project.SlideModelGraph.BeginTotalSuppression();
                                }
                                // A failed geometry read discards the whole project, so load
                                // returns null and the reader's log is dropped.
                                if (!nr.ReadGeometryNodes(s, out log2))
                                {
                                    project = null;
                                    return;
                                }
                                if (_skipAllEntityLoading)
                                {
                                    project.SlideModelGraph.EndTotalSuppression();
                                }
                            }

                            project.GeomGraph.load_leaf_nodes_when_changed = true;

                            bw.LongActionHandler.KeepAlive(1000);

                            Slide3BlockModelReader bmr = new Slide3BlockModelReader(project);
                            // The block-model reader's log replaces the geometry reader's in log2.
                            bmr.ReadBlockModels(archive, out log2);

                            // Selection groups are read under the same key that save_in_archive
                            // writes them to.
                            project.GeomGraph.GeometryDisplayControl.load_from_archive(project, SelectionGroupsKey, archive);

                            bw.LongActionHandler.KeepAlive(1000);
                            if (project != null)
                            {
                                // The compute-valid flag comes from a file beside the project, at
                                // the same path with its extension replaced by the compute
                                // extension.
                                project.IsComputeFileValid = Persister.LoadComputeFileValidFlag(Alphaleonis.Win32.Filesystem.Path.ChangeExtension(_location, PersisterConstants.Slide_COMPUTE_EXTENSION));
                                project.notifyAfterLoad(out log2);
                                // For each material whose strength type is DISCRETE_FUNCTION, a
                                // discrete function node is created for the library function with
                                // the matching UUID; FirstOrDefault yields null when no UUID
                                // matches. ToList takes a snapshot of the materials before any
                                // nodes are created.
                                foreach (MaterialData m in project.UsedProperties.OfType<MaterialData>().Where(m => m.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION).ToList())
                                {
                                    project.GeomGraph.CreateNewDiscreteFunctionNode(project.functionLibrary.DiscreteFunctions.FirstOrDefault(f => f.UUID == (m.Strength as DiscreteFunctionStrength).SelectedFunctionID));
                                }
                                bw.LongActionHandler.KeepAlive(1000);
                            }


                            if (project != null)
                            {
                                // Moves per-crack automatic creation onto the project-wide
                                // setting: if two of three tension cracks have the flag set, the
                                // project setting becomes true and both flags are cleared.
                                if ( project.TensionCrackByLocationPropsLibrary.OfType<TensionCrackByLocationData>().Any(t=>t.CreateAutomatically) )
                                {
                                    project.AutomaticTensionCrackSettings.CreateAutomatically = true;

                                    foreach (TensionCrackByLocationData t in project.TensionCrackByLocationPropsLibrary.OfType<TensionCrackByLocationData>().Where(t => t.CreateAutomatically) )
                                    {
                                        t.CreateAutomatically = false;
                                    }
                                }
                            }

                            LORRAVIA.TexturesSaveLoad.LoadNodeTextureMaqppingModels(archive, project);
                            LORRAVIA.TexturesSaveLoad.LoadNodeAppliedTextures(archive, project);

                            // Each user-defined geosynthetic file is stored under its full path as
                            // the entry name, which matches how _save_transaction adds it. It is
                            // extracted into the temporary directory under its bare file name and
                            // then marked read-only.
                            for (int i = 0; i < project.ProjectUserDefinedGeosyntheticFiles.Count; i++)
                            {
                                string fileName = Alphaleonis.Win32.Filesystem.Path.GetFileName(project.ProjectUserDefinedGeosyntheticFiles[i]);
                                string tempPath = $@"{LORRAVIA.TemporaryPersistence.getTemporaryDirectory()}\{fileName}";
                                archive.extract_file(project.ProjectUserDefinedGeosyntheticFiles[i], tempPath);
                                var attribute = Alphaleonis.Win32.Filesystem.File.GetAttributes(tempPath);
                                attribute |= System.IO.FileAttributes.ReadOnly;
                                Alphaleonis.Win32.Filesystem.File.SetAttributes(tempPath, attribute);
                            }

                            // Scene settings live in a separate file at the project path with its
                            // extension replaced by xml, and they are loaded only when that file
                            // exists.
                            var sceneFilePath = Alphaleonis.Win32.Filesystem.Path.ChangeExtension(_location, "xml");
                            if (Alphaleonis.Win32.Filesystem.File.Exists(sceneFilePath))
                            {
                                var scenes = Scenes.SceneSettingsSerializer.Deserialize(sceneFilePath);
                                project.SetSceneModelList(scenes, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the message is kept; the stack trace is lost and the partly
                            // loaded project is still returned.
                            loadLog = ex.Message;
                        }
                    });
                }, null);
            }

            log = loadLog;
            return project;
        }

        /// <summary>
        /// Writes the given project to file at path, overwriting the existing file.
        /// </summary>
        public static (bool success, string message) save_overwrite(
            string path,
            SlideProject project)
        {
            // A read-only file is rejected before any archive work, so the backup transaction is
            // never started.
            if (LORRAVIA.IO.FileExtension.exists_and_is_readonly(path))
                return (false,
                    "File is readonly and cannot be written to. " +
                    "Please use Save As to write to this file or change the file attributes.");

            try
            {
                // The writes run inside save_transaction_with_backup; backup and write failures
                // become false with a message, and any other exception propagates to the caller.
                LORRAVIA.IO.Archiver.save_transaction_with_backup(path,
                    archive =>
                    {
                        _save_transaction(archive, project);
                    }
                    );
            }
            catch (LORRAVIA.IO.ArchiverBackupException e)
            {
                return (false, "There was an issue with creating the backup of the file: "
                    + e.Message + " Nothing has been saved.");
            }
            catch (LORRAVIA.IO.ArchiverWriteException e)
            {
                var message = new StringBuilder();
                message.AppendLine("There was an error saving the file: "
                    + e.Message + ". Nothing has been saved.");
                return (false, message.ToString());
            }

            // Success is reported with an empty message.
            return (true, "");
        }

        /// <summary>
        /// Writes every entry of the project into an already open archive and returns the success
        /// flag that the lambda sets after the main writes complete. The compute flag and the scene
        /// folder are derived from project.Location, not from the archive's path.
        /// </summary>
        public static bool _save_transaction(LORRAVIA.IO.Archiver archive, SlideProject project)
        {
            bool success = false;

            // Garbage is removed from the project before anything is serialized, so it is not
            // written.
            Persister.RemoveGarbage(project);

            // The project, geometry and block-model entries are cleared first, so each is written
            // again from scratch.
            archive.remove_files(ProjectKey, GeometryNodeDataKey, BlockModelKey);

            project.LongActionHandler.SetupLongAction("Saving File");
            project.LongActionHandler.DoLongAction(
                (sender, e) =>
                {
                    (sender as LORRAVIA.RFCBackgroundWorker).LongActionHandler.ExecOnGUI(() =>
                    {
                        LORRAVIA.XDocumentWithMetadata document = new LORRAVIA.XDocumentWithMetadata();

                        // Support saving and retrieving version with metadata
                        string defaultVersionString = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;
                        // The product version of the executing assembly is stored as document
                        // metadata next to the project data.
                        document.Metadata.Add("SLIDE_ASSEMBLY_VERSION", defaultVersionString);

                        // slide project
                        LORRAVIA.XObjectElement projectRootElement = Persister.SaveNonGeometricData(document, new LORRAVIA.XObjectElement("SlideProject", typeof(SlideProject)), project);

                        using (MemoryStream memStream = new MemoryStream())
                        {
                            string errorMessage;
                            // The document is serialized into memory first, so a failed Save
                            // throws SaveException before the archive entry is opened for
                            // overwrite.
                            if (!document.Save(memStream, projectRootElement, out errorMessage))
                            {
                                throw new LORRAVIA.IOCore.SaveException(errorMessage);
                            }


                            using (Stream s = archive.serialize_overwrite(ProjectKey))
                            {
                                // The memory stream has to be rewound to the start, or CopyTo
                                // would copy nothing.
                                memStream.Position = 0;
                                memStream.CopyTo(s);
                            }
                        }

                        LORRAVIA.TexturesSaveLoad.SaveTextures(archive, project);

                        project.LongActionHandler.KeepAlive(1000);

                        // slide models


                        LORRAVIA.NodeWriter nw = null;

                        nw = new SlideNodeWriter(project);

                        using (MemoryStream ms = new MemoryStream())
                        {
                            // Geometry nodes follow the same pattern of writing to memory,
                            // rewinding and then copying into the entry.
                            nw.SaveGeometryNodes(ms, true);

                            using (Stream s = archive.serialize_overwrite(GeometryNodeDataKey))
                            {
                                ms.Position = 0;
                                ms.CopyTo(s);
                            }
                        }

                        nw.save_geometries_in_database(archive.database);

                        project.GeomGraph.GeometryDisplayControl.save_in_archive(SelectionGroupsKey, archive);

                        project.LongActionHandler.KeepAlive(1000);

                        Slide3BlockModelWriter bmw = new Slide3BlockModelWriter(project);

                        bmw.SaveBlockModels(archive);

                        LORRAVIA.TexturesSaveLoad.SaveNodeTexutreMappingModels(archive, project);
                        LORRAVIA.TexturesSaveLoad.SaveNodeAppliedTextures(archive, project);

                        if( project.ProjectUserDefinedGeosyntheticFiles.Any())
                        {
                            for (int i=0; i < project.ProjectUserDefinedGeosyntheticFiles.Count; i++)
                            {
                                // Each geosynthetic file is added with its own path as both source
                                // and entry name, and load extracts it by that name.
                                archive.create_file_from_file(project.ProjectUserDefinedGeosyntheticFiles[i], project.ProjectUserDefinedGeosyntheticFiles[i]);
                            }
                        }

                        // Marks the project as saved in file format version 3.0.
                        project.file_saved_version = 3.0;

                        Persister.SaveComputeFileValidFlag(Alphaleonis.Win32.Filesystem.Path.ChangeExtension(project.Location, PersisterConstants.Slide_COMPUTE_EXTENSION), project.IsComputeFileValid);

                        // Non-persistent geometry is released from memory only after every
                        // geometry write has finished.
                        project.GeomGraph.release_nonpersistent_geometry_in_memory();

                        success = true;
                        project.LongActionHandler.KeepAlive(1000);

                        // The scene folder sits beside the project and is named after it without
                        // the extension, so a project at dir\model.ext gives dir\model. It is
                        // deleted recursively when the project has no results.
                        var sceneModelPath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(project.Location);
                        sceneModelPath += Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar;
                        sceneModelPath += Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(project.Location);
                        if (!project.ResultsAvailable && Alphaleonis.Win32.Filesystem.Directory.Exists(sceneModelPath))
                            Alphaleonis.Win32.Filesystem.Directory.Delete(sceneModelPath, true);
                    });
                }, null);

            return success;
        }
    }
}
