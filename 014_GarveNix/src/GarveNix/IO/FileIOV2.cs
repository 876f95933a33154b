/*
 * Reads and writes a GarveNix project as an archive with named entries: project metadata XML,
 * geometry nodes, selection groups, textures and computed results. Loading opens the archive and
 * passes the whole read to the long-action handler, which hands it to ExecOnGUI. The read checks
 * the file version, restores non-geometric data, then geometry, then patches joint positions for
 * older versions, and finishes with textures and results. Any failure inside becomes a
 * LoadException, which load turns into a log string and a null project. Saving removes the old
 * project, geometry and mesh entries, then writes each part through temporary files inside the
 * archiver's backup transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using LORRAVIA;
using LORRAVIA.IO;
using LORRAVIA.IOCore;
using devDept.Geometry;
using GarveNix.IO;

namespace GarveNix.IO
{
    public static class FileIOV2
    {
        /// <summary>
        /// Entry names shared by load and save; renaming one stops existing files from being found
        /// under the old name.
        /// </summary>
        public const string ProjectKey = "project";
        public const string GeometryKey = "geometry";
        public const string MeshKey = "mesh";
        public const string SelectionGroupsKey = "selection_groups";
        
        /// <summary>
        /// Returns null whenever loading fails. A LoadException leaves its message in log, while
        /// any other exception leaves a description of it.
        /// </summary>
        public static GarveNixProject load(string location, ILongActionHandler long_action_handler, IDefaultsIO defaultsProvider, out string log,
            NodeReader.SupplementaryData supplementary_data, bool skipMeshLoading = false )
        {
            // Assigned up front so the catch paths still leave a defined value; on success it
            // holds _load_transaction's warnings, which are null when none were gathered.
            log = null;

            try
            {
                // full_load is passed as false here, and _load_transaction itself takes no further
                // action on it.
                return _load_transaction(location, long_action_handler, defaultsProvider, out log, supplementary_data, skipMeshLoading, false);
            }

            catch (LoadException lex)
            {
                // Every failure raised inside the read block reaches here as a LoadException,
                // because that block rewraps all exceptions, so its message is the user-facing
                // reason.
                log = lex.Message;
            }
            catch (Exception ex)
            {
                // Only exceptions raised outside that block reach here, such as those from the
                // project constructor or Archiver.open_at. The log then holds two fixed lines
                // followed by the exception message.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Find out where the exception was thrown, and use LoadException instead.");
                sb.AppendLine("This is to make sure we are aware of the exceptions being caught.");
                sb.AppendLine(ex.Message);
                log = sb.ToString();
            }

            return null;
        }
        
        /// <summary>Handles loading of the file</summary>
        public static GarveNixProject _load_transaction(string location, ILongActionHandler longActionHandler,
            IDefaultsIO defaultsProvider, out string warnings,
            NodeReader.SupplementaryData supplementaryData = null, bool skipMeshLoading = false, bool full_load = false )
        {
            string functionLocalWarning = string.Empty;

            GarveNixProject project = null;

            // Load Transaction
            project = new GarveNixProject(location, false, false, longActionHandler, defaultsProvider, "");
            // The title is set before the existence check, but the project is discarded anyway if
            // that check throws.
            project.Title = project.getDefaultTitle();

            // Make sure file actually exists first
            if (!File.Exists(location))
                throw new LoadException(string.Format("Could not read \"{0}\"\n\nFile no longer exists", location));

            // No need to catch exceptions from this; if it doesn't open, we're not loading
            using (Archiver archive = Archiver.open_at(location, false))
            {
                // Prepares the handler that the following DoLongAction call uses to run the read.
                project.LongActionHandler.SetupLongAction("Reading File", false, false, null);  //dirty flag false added

                project.LongActionHandler.DoLongAction(delegate(object sender, System.ComponentModel.DoWorkEventArgs e)
                {
                    // The worker passed as sender gives access to the handler's ExecOnGUI and
                    // KeepAlive calls.
                    RFCBackgroundWorker bw = sender as RFCBackgroundWorker;

                    bw.LongActionHandler.ExecOnGUI(new Action(delegate
                    {
                        #region GarveNix Metadata and file version information. Blanket check against old version of the file after which there maybe issues or warnings or errors hence abort immediately.

                        XDocumentWithMetadata doc = new XDocumentWithMetadata();
                        XObjectElement projectElement = null;
                        double file_version;

                        try
                        {
                            string notused;
                            // Reads the project entry; any failure here, including a missing
                            // entry, is reported with the file path and the system message.
                            using (Stream s = archive.deserialize(ProjectKey))
                                projectElement = doc.Load(s, out notused);
                        }
                        catch (Exception ex)
                        {
                            throw new LoadException(string.Format("Could not read \"{0}\"\n\nSystem returned the following error:\n{1}",
                                location, ex.Message));
                        }

                        //we read the version from the file - this check will be useful for future development
                        file_version = doc.getVersionMetadata("GARVENIX_FILE_VERSION");
                        // Stored before the range check, so the project records the version even
                        // when the check rejects it.
                        project.file_saved_version = file_version;
                        // 1.007 is the version that _save_transaction stamps on the project. A
                        // file reporting 1.008 is refused here, while 1.007 and anything lower
                        // continue to the warning check and the legacy patches.
                        if (file_version > 1.007)
                            throw new LoadException(
                                string.Format(
                                    "File \"{2}\" was written with a newer version of GarveNix.\n\n" +
                                    "File Version: {0:F3}\n" +
                                    "Application Version: {1:F3}\n\n" +
                                    "Proceeding with reading it might result in some properties missing or application crashing in the worst case. Please open with the newer version of the program.",
                                    file_version, 1.007, location));

                        // The warning text, when any, is appended to the warnings returned to the
                        // caller rather than stopping the load.
                        if (DoesFileHaveWarnings(file_version, out string warning))
                            functionLocalWarning += warning;

                        #endregion

                        #region BCE Input Data reading

                        try
                        {
                            //Texture
                            TexturesSaveLoad.LoadTextures(archive, project);

                            // The static issue flag is cleared before and after the non-geometric
                            // read, so a value set during this read does not carry over to later
                            // reads.
                            XObjectElement.hadIssue = false;
                            Persister.ReadNonGeometricData(projectElement, project, doc);
                            XObjectElement.hadIssue = false;

                            bw.LongActionHandler.KeepAlive(1000);

                            NodeReader nodeReader = null;

                            nodeReader = new GarveNixNodeReader(project);

                            // The geometry entry is optional. Without it, no nodes are read and
                            // the joint patches and supplementary data below are skipped.
                            if (archive.file_exists(GeometryKey))
                            {
                                using (Stream fs = archive.deserialize(GeometryKey))
                                {
                                    //hand the currently opened database from Archive to NodeReader too that it can extract out large nodes and set it back to the reader
                                    nodeReader.geometry_database = archive.database;

                                    // The entry stream is copied into memory and rewound to the
                                    // start. Without the rewind, the reader would begin at the end
                                    // of the copied data and find nothing to read.
                                    MemoryStream readFrom = new MemoryStream();
                                    fs.CopyTo(readFrom);
                                    readFrom.Position = 0;

                                    //don't load mesh data if in setting
                                    if (skipMeshLoading)
                                    {
                                        // This suppression pairs with EndTotalSuppression after
                                        // the patches. OnlyLoadNodeMetaData asks the reader to
                                        // take node metadata only.
                                        project.GarveNixModelGraph.BeginTotalSuppression();
                                        nodeReader.OnlyLoadNodeMetaData = true;
                                    }

                                    string log;
                                    // A false result turns the reader's log into a LoadException.
                                    // The outer catch rewraps it, keeping only the message.
                                    if (nodeReader.ReadGeometryNodes(readFrom, out log, false) == false) throw new LoadException(log);

                                    //1.005 > 1.004: Joint offset has been fixed from version 1.005 so patch it upto version 1.004
                                    if (file_version < 1.005)
                                    {
                                        // Files older than 1.005 get GlobalOffset added to each
                                        // measured joint location. For example, LocationX 2.0 with
                                        // an offset X of 100 becomes 102.0. A 1.004 file gets this
                                        // patch and the synthetic-point patch below.
                                        List<JointBlock_Model.MeasuredJointData> listMeasuredJoints =
                                            project.PropertyLibrary.Where(x => x is JointBlock_Model.MeasuredJointData).
                                                OfType<JointBlock_Model.MeasuredJointData>().ToList();

                                        if (listMeasuredJoints != null && listMeasuredJoints.Count() > 0)
                                        {
                                            for (int i = 0; i < listMeasuredJoints.Count(); i++)
                                            {
                                                JointBlock_Model.MeasuredJointData measuredJointData = listMeasuredJoints[i];
                                                if (measuredJointData.individualMeasuredJoints != null)
                                                {
                                                    for (int j = 0; j < measuredJointData.individualMeasuredJoints.Count; j++)
                                                    {
                                                        JointBlock_Model.MeasuredJointData.IndividualMeasuredJoint individualMeasuredJoint =
                                                            measuredJointData.individualMeasuredJoints[j];

                                                        individualMeasuredJoint.LocationX += project.GarveNixModelGraph.GlobalOffset.X;
                                                        individualMeasuredJoint.LocationY += project.GarveNixModelGraph.GlobalOffset.Y;
                                                        individualMeasuredJoint.LocationZ += project.GarveNixModelGraph.GlobalOffset.Z;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    //1.006 > 1.005: Joint offset has been fixed from version 1.006 so patch it upto version 1.005

                                    if (file_version < 1.006)
                                    {
                                        // Files older than 1.006 get the same offset added to
                                        // every point of each synthetic joints node. For a 1.005
                                        // file, only this patch applies. Nodes or parameters with
                                        // null Points are skipped.
                                        IEnumerable<JointBlock_Model.Model.SyntheticJointsNode> syntheticJointsNodes
                                            = project.GeomGraph.Nodes.OfType<JointBlock_Model.Model.SyntheticJointsNode>();
                                        if (syntheticJointsNodes != null)
                                        {
                                            foreach (JointBlock_Model.Model.SyntheticJointsNode syntheticJointsNode in syntheticJointsNodes)
                                            {
                                                JointBlock_Model.Model.SyntheticJointParameters syntheticJointParameters =
                                                    syntheticJointsNode.syntheticJointParameters;

                                                if (syntheticJointParameters != null && syntheticJointParameters.Points != null)
                                                {
                                                    foreach (Point3D syntheticPoints in syntheticJointParameters.Points)
                                                    {
                                                        syntheticPoints.X += project.GarveNixModelGraph.GlobalOffset.X;
                                                        syntheticPoints.Y += project.GarveNixModelGraph.GlobalOffset.Y;
                                                        syntheticPoints.Z += project.GarveNixModelGraph.GlobalOffset.Z;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (skipMeshLoading)
                                        project.GarveNixModelGraph.EndTotalSuppression();

                                    // Supplementary data is pulled from the reader only when the
                                    // caller supplied an object to fill.
                                    if (supplementaryData != null) nodeReader.getSupplementaryData(supplementaryData);
                                }
                            }

                            bw.LongActionHandler.KeepAlive(1000);

                            if (archive.file_exists(MeshKey))
                            {
                                string tempMeshFile = Path.GetTempFileName();

                                using (Stream fs = archive.deserialize(MeshKey))
                                using (FileStream fileStream = File.Create(tempMeshFile))
                                    fs.CopyTo(fileStream);

                                File.Delete(tempMeshFile);
                            }

                            bw.LongActionHandler.KeepAlive(1000);

                            // Selection groups are read from the entry that save_in_archive writes
                            // under the same key.
                            project.GeomGraph.GeometryDisplayControl.load_from_archive(project, SelectionGroupsKey, archive);

                            string afterLoadWarning;
                            project.notifyAfterLoad(out afterLoadWarning);

                            bw.LongActionHandler.KeepAlive(1000);

                            // Texture mapping models are restored before applied textures, the
                            // same order the save uses.
                            TexturesSaveLoad.LoadNodeTextureMaqppingModels(archive, project);
                            TexturesSaveLoad.LoadNodeAppliedTextures(archive, project);
                            
                            // A failed results load does not stop the load; its warning text is
                            // appended to the returned warnings, first for unit blocks, then for
                            // combined blocks.
                            if (UnitBlocksComputedResults.ResultsLoad(project, out warning) == false) functionLocalWarning += warning;
                            if (CombinedBlocksComputedResults.ResultsLoad(project, out warning) == false) functionLocalWarning += warning;
                        }
                        
                        #endregion

                        #region GarveNix DataBase Actual Load
                        catch (Exception ex)
                        {
                            // Only the message survives the rewrap, so callers see neither the
                            // original exception type nor its stack.
                            throw new LoadException(ex.Message);
                        }

                        #endregion
                    }));
                }, null);
            }
            
            // An empty accumulated warning becomes null, so callers test for null rather than for
            // empty text.
            warnings = (functionLocalWarning == string.Empty) ? null : functionLocalWarning;

            return project;
        }

        // placeholder method to enable warnings in the loading process
        private static bool DoesFileHaveWarnings(double currentVersion, out string warning)
        {
            // The method yields an empty warning and false for every version, so the load appends
            // nothing from it.
            warning = string.Empty;
            return false;
        }

        public static (bool, string) save_overwrite(string path, GarveNixProject project)
        {
            // Read-only files are rejected before the archive is touched, so nothing is removed or
            // backed up.
            if (FileExtension.exists_and_is_readonly(path))
                return (false,
                    "File is readonly and cannot be written to. Please use Save As to write to this file or change the file attributes.");

            try
            {
                // The whole write runs as a callback inside the archiver's backup transaction.
                // Only backup and write exceptions are turned into a false result here. Others,
                // such as the SaveException from a failed metadata save, are not caught in this
                // method.
                Archiver.save_transaction_with_backup(
                    path,
                    archive =>
                    {
                        _save_transaction(archive, project);
                    });
            }
            catch (ArchiverBackupException e)
            {
                return (false,"There was an issue with creating the backup of the file: " + e.Message + " Nothing has been saved.");
            }
            catch (ArchiverWriteException e)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("There was an error saving the file: " + e.Message + ". Nothing has been saved.");

                return (false, sb.ToString());
            }

            return (true, "");
        }

        public static void _save_transaction(Archiver archive, GarveNixProject project)
        {
            // Old entries are dropped first so the rewrites below replace them. The mesh entry is
            // removed and not written again.
            archive.remove_files(ProjectKey, GeometryKey, MeshKey);
            Persister.RemoveGarbage(project);

            // GetTempFileName already creates an empty file. File.Create reopens it empty, and the
            // stream is closed at once so that the metadata save can write to the same path.
            string tempFiles = Path.GetTempFileName();
            using (FileStream fileStream = File.Create(tempFiles))
            {
                fileStream.Close();

                if (!File.GetAttributes(tempFiles).HasFlag(FileAttributes.ReadOnly))
                {
                    XDocumentWithMetadata metaData = new XDocumentWithMetadata();
                    
                    // The product version of the running assembly is recorded in the metadata
                    // alongside the project data.
                    var garveNixFileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;
                    metaData.Metadata.Add("GARVENIX_ASSEMBLY_VERSION", garveNixFileVersion);

                    XObjectElement projElement = new XObjectElement("GarveNixProject", typeof(GarveNixProject));

                    //To save data save here in function SaveNonGeometricData
                    projElement = Persister.SaveNonGeometricData(metaData, projElement, project);

                    // A failed metadata save throws before any other entry is written, leaving the
                    // old entries already removed.
                    if (!metaData.Save(tempFiles, projElement, out var error))
                        throw new LORRAVIA.IOCore.SaveException(error);

                    //Save metadata on its own file
                    archive.create_file_from_file(ProjectKey, tempFiles);
                    File.Delete(tempFiles);

                    //Textures
                    TexturesSaveLoad.SaveTextures(archive, project);

                    GarveNixNodeWriter nodeWriter = new GarveNixNodeWriter(project);

                    //save to file then put into zip to get around stream positioning with zip
                    string tempGeomFile = Persister.GetGeomFileLocation(tempFiles);
                    nodeWriter.SaveGeometryNodes(tempGeomFile);

                    //save geometries that has been marked as saveable
                    nodeWriter.save_geometries_in_database(archive.database);

                    //file version 1.7 additional saves
                    project.GeomGraph.GeometryDisplayControl.save_in_archive(SelectionGroupsKey, archive);

                    // The finished geometry file becomes the geometry entry, and its temporary
                    // copy is removed.
                    archive.create_file_from_file(GeometryKey, tempGeomFile);
                    File.Delete(tempGeomFile);

                    //position of node texture mapping model textures

                    TexturesSaveLoad.SaveNodeTexutreMappingModels(archive, project);
                    TexturesSaveLoad.SaveNodeAppliedTextures(archive,project);
                    // Stamps the version that the load's range check accepts as the newest one.
                    project.file_saved_version = 1.007;

                    // Results are saved last, unit blocks before combined blocks, mirroring the
                    // load order.
                    UnitBlocksComputedResults.ResultsSave(project);
                    CombinedBlocksComputedResults.ResultsSave(project);
                }
            }
        }
    }
}
