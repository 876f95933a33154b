/*
 * Reads and writes a project as one archive file. Named entries hold the project XML, the geometry
 * tree and the tunnel and DFN libraries, while a database inside the archive holds version rows,
 * node geometry, block models and mesh tables. load rebuilds the non-geometric project data first,
 * then adds libraries, geometry, block models, display control, mesh, scenes and load imprint
 * properties, and returns null when a required part is missing or fails to parse. save_overwrite
 * runs _save_transaction inside a backup-guarded archive transaction that clears stale entries,
 * recreates the versions table and writes each part back. Two sibling files sit outside the
 * archive: an .xml scene file, which is only read here, and an .rs3compute flag file, which is
 * read on load and written on save.
 */
using RS3.RS2Interface;
using System;
using System.IO;
using System.Xml.Linq;
using Alphaleonis.Win32.Filesystem;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using System.Text;
using System.Linq;
using LORRAVIA;
using Scenes;
using LORRAVIA.IO;
using TunnelDesigner;
using Tooler;
using System.Collections.Generic;

namespace RS3.IO
{
    public class FileIO
    {
        /// <summary>
        /// Entry names inside the archive; load and _save_transaction look parts up by these exact
        /// strings, so changing a value stops existing archives from yielding that part.
        /// </summary>
        public const string ProjectKey = "project";
        public const string GeometryKey = "geometry";
        public const string BlockModelKey = "block_model";
        public const string BlockModelNewKey = "block_model_new";
        public const string SelectionGroupsKey = "selection_groups";
        public const string TunnelDesignKey = "tunnel_property";
        public const string TunnelEntityKey = "tunnel_entity";
        public const string DFNDataKey = "dfn_data";
        public const string DFNEntityKey = "dfn_entity";
        public const string DisplaysKey = "displays";
        public const string LoadImprintPropertiesKey = "load_imprint_properties";
        /// <summary>
        /// Name of the database table holding VersionTableEntry rows; save erases and recreates it,
        /// and load reads the mesher version from it.
        /// </summary>
        public const string Versions_TableName = "versions";

        /// <summary>
        /// Returns null rather than throwing when the file is absent, when the project or geometry
        /// entry is missing, or when the project XML or the geometry nodes fail to read. msg
        /// gathers notices from the geometry reader, the remesher and the problematic-property
        /// check. Exceptions raised by other calls are not caught here.
        /// </summary>
        public static RS3Project load(string path, ILongActionHandler long_action_handler, out string msg)
        {
            msg = "";
            if (!Alphaleonis.Win32.Filesystem.File.Exists(path))
            {
                return null;
            }

            // Every early return below still disposes the archive through this using block.
            using (var archive = Archiver.open_at(path, false))
            {
                if (!archive.file_exists(ProjectKey))
                {
                    return null;
                }

                RS3Project project = new RS3Project(path, false, false, long_action_handler);
                project.Title = project.getDefaultTitle();

                // The project XML is read before anything else because the geosynthetic file list
                // used just below comes from it, and each later step adds to this same project
                // object.
                using (Stream project_entry_stream = archive.deserialize(ProjectKey))
                {
                    if (!_load_project_nongeometry_data(project_entry_stream, ref project))
                    {
                        return null;
                    }
                }

                // Each geosynthetic entry is stored under its full original path (see
                // _save_transaction) and is extracted to the temporary directory under its bare
                // file name, so two paths ending in the same file name land on the same temporary
                // file.
                for (int i = 0; i < project.ProjectUserDefinedGeosyntheticFiles.Count; i++)
                {
                    string file_name = Alphaleonis.Win32.Filesystem.Path.GetFileName(project.ProjectUserDefinedGeosyntheticFiles[i]);
                    string extracted_location = $"{TemporaryPersistence.getTemporaryDirectory()}\\{file_name}";
                    archive.extract_file(project.ProjectUserDefinedGeosyntheticFiles[i], extracted_location);
                }

                #region load tunnel design library
                // Either tunnel entry may exist alone; an absent one is passed as an empty path to
                // TunnelIO.LoadDesignsIntoProject. Each present entry is copied to its own
                // temporary file because the loader takes file paths. A present entry whose stream
                // comes back null aborts the whole load with null.
                if (archive.file_exists(TunnelDesignKey) || archive.file_exists(TunnelEntityKey))
                {
                    string tunnel_design_file = "";
                    if (archive.file_exists(TunnelDesignKey))
                    {
                        tunnel_design_file = Path.GetTempFileName();
                        using (Stream tunnel_design_entry = archive.deserialize(TunnelDesignKey))
                        using (FileStream tunnel_design_stream = Alphaleonis.Win32.Filesystem.File.OpenWrite(tunnel_design_file))
                        {
                            if (tunnel_design_entry == null)
                            {
                                return null;
                            }
                            tunnel_design_entry.CopyTo(tunnel_design_stream);
                        }
                    }

                    string tunnel_entity_file = "";
                    if (archive.file_exists(TunnelEntityKey))
                    {
                        tunnel_entity_file = Path.GetTempFileName();
                        using (Stream tunnel_design_entry = archive.deserialize(TunnelEntityKey))
                        using (FileStream tunnel_design_stream = Alphaleonis.Win32.Filesystem.File.OpenWrite(tunnel_entity_file))
                        {
                            if (tunnel_design_entry == null)
                            {
                                return null;
                            }
                            tunnel_design_entry.CopyTo(tunnel_design_stream);
                        }
                    }

                    TunnelIO.LoadDesignsIntoProject(project, "", tunnel_entity_file, tunnel_design_file);
                }
                #endregion

                #region load dfn library
                // Same pattern as the tunnel block: each present DFN entry goes to a temporary
                // file, and an absent one becomes an empty path for DFNIO.LoadDFNIntoProject.
                if (archive.file_exists(DFNDataKey) || archive.file_exists(DFNEntityKey))
                {
                    string dfn_data_file = "";
                    if (archive.file_exists(DFNDataKey))
                    {
                        dfn_data_file = Path.GetTempFileName();
                        using (Stream dfn_data_entry = archive.deserialize(DFNDataKey))
                        using (FileStream dfn_data_stream = Alphaleonis.Win32.Filesystem.File.OpenWrite(dfn_data_file))
                        {
                            if (dfn_data_entry == null)
                            {
                                return null;
                            }
                            dfn_data_entry.CopyTo(dfn_data_stream);
                        }
                    }

                    string dfn_entity_file = "";
                    if (archive.file_exists(DFNEntityKey))
                    {
                        dfn_entity_file = Path.GetTempFileName();
                        using (Stream dfn_data_entry = archive.deserialize(DFNEntityKey))
                        using (FileStream dfn_data_stream = Alphaleonis.Win32.Filesystem.File.OpenWrite(dfn_entity_file))
                        {
                            if (dfn_data_entry == null)
                            {
                                return null;
                            }
                            dfn_data_entry.CopyTo(dfn_data_stream);
                        }
                    }

                    DFN3DModel.DFNIO.LoadDFNIntoProject(project, "", dfn_entity_file, dfn_data_file);
                }
                #endregion

                #region Load geometry tree
                // Geometry is required even though it is checked after the libraries, so an
                // archive without it still returns null after libraries were loaded into the
                // discarded project.
                if (!archive.file_exists(GeometryKey))
                {
                    return null;
                }

                // Leaf-node loading stays off while geometry, block models and mesh are read, and
                // is switched back on only after the mesh step.
                project.RS3ModelGraph.load_leaf_nodes_when_changed = false;
                RS3NodeReader rs3_reader = new RS3NodeReader(project);

                string notify_msg;
                using (Stream geometry_entry = archive.deserialize(GeometryKey))
                {
                    if (geometry_entry == null)
                        return null;

                    // The reader gets the archive database as well as the geometry stream, since
                    // _save_transaction writes node geometry into that database through
                    // save_geometries_in_database.
                    rs3_reader.geometry_database = archive.database;
                    // The entry is copied into memory and rewound to position 0, so the reader
                    // starts at the first byte of a seekable copy.
                    MemoryStream geometry_stream = new MemoryStream();
                    geometry_entry.CopyTo(geometry_stream);
                    geometry_stream.Position = 0;
                    bool read_success = rs3_reader.ReadGeometryNodes(geometry_stream, out notify_msg, false);

                    // Notices are gathered only on success: the reader's action message first,
                    // then notify_msg appended to it.
                    if (read_success)
                    {
                        msg = rs3_reader.GetNotifyActionMsg();
                        if (!string.IsNullOrEmpty(notify_msg))
                        {
                            msg += notify_msg;
                        }
                    }
                    if (!read_success)
                        return null;
                }
                #endregion

                #region Read Block Models
                RS3BlockModelReader br_model_reader = new RS3BlockModelReader(project);
                // The block model message is not added to msg.
                br_model_reader.ReadBlockModels(archive, out string block_msg);
                #endregion

                // Load geometry display control
                project.GeomGraph.GeometryDisplayControl.load_from_archive(project, SelectionGroupsKey, archive);

                // Load version number
                double file_mesher_version = archive.database.get_values_by_column<VersionTableEntry, string>(Versions_TableName, "label", new string[] { "MESHER3D_FILE_VERSION" }).FirstOrDefault()?.number ?? 3.016; // default to latest version

                #region load and save mesh
                // Load mesh
                long_action_handler.SetupLongAction("Loading mesh...", true, false);
                // The mesher version read above comes from the row labelled MESHER3D_FILE_VERSION;
                // without that row 3.016 is assumed, the same number _get_mesher_version writes
                // for any mesh that is not a TetMesh2017. Any exception from the mesh load inside
                // the long action is swallowed, so the load carries on without reporting it.
                long_action_handler.DoLongAction((sender, args) =>
                {
                    try
                    {
                        MeshIO.load_mesh_in_database(archive, project, rs3_reader, out string mesh_msg, sender as RFCBackgroundWorker, file_mesher_version);
                    }
                    catch (Exception)
                    {
                    }
                }, null);

                // Get mesher notify msg
                if (project?.GetFEMesh is TetMesh2019 mesh && !string.IsNullOrEmpty(mesh.GetNotifyRemeshMsg()))
                {
                    // The remesh notice is appended only when the loaded mesh is a TetMesh2019
                    // that reports a non-empty message.
                    msg += mesh.GetNotifyRemeshMsg();
                }

                // Enable block tree load nodes after project is loaded
                project.RS3ModelGraph.load_leaf_nodes_when_changed = true;
                #endregion

                #region load scenes
                // Scene settings are read from a file beside the archive with the same name and an
                // .xml extension; when it is absent, scenes stay as the project set them.
                string sceneFileName = Path.ChangeExtension(path, "xml");
                if (File.Exists(sceneFileName))
                {
                    var sceneList = SceneSettingsSerializer.Deserialize(sceneFileName);

                    project.SetSceneModelList(sceneList, null);
                }
                #endregion

                #region load load imprint properties
                // Load imprint properties come from their own archive key. The compute-file
                // validity flag comes from the sibling file with the .rs3compute extension next to
                // project.Location.
                var load_imprint_reader = new ProjectedLoadImprintPropertiesReader(project, LoadImprintPropertiesKey);
                load_imprint_reader.LoadProperties(archive, out string load_imprint_version_msg);
                project.IsComputeFileValid = Persister.LoadComputeFileValidFlag(System.IO.Path.ChangeExtension(project.Location, "rs3compute"));
                #endregion

                // notifyAfterLoad writes into load_imprint_version_msg, replacing the reader's
                // message; neither message reaches msg.
                project.notifyAfterLoad(out load_imprint_version_msg);
                project.HasProblematicProperties(out string prob_prop_msg);
                // A separator is added only when msg already holds text: msg "A" with
                // prob_prop_msg "B" gives "A", Environment.NewLine, "B", while an empty msg gives
                // just "B".
                msg += (string.IsNullOrEmpty(msg) ? "" : Environment.NewLine) + prob_prop_msg;
                return project;
            }
        }

        /// <summary>
        /// Parses the project entry XML and fills the project's non-geometric data, returning false
        /// instead of throwing on any parse or read exception. The metadata-aware loader is tried
        /// first. When it yields no element, the stream is parsed as a plain XDocument and its
        /// RS3Project root is wrapped, which is the layout handled by Persister.ReadOldFileVersion.
        /// </summary>
        private static bool _load_project_nongeometry_data(Stream project_entry_stream, ref RS3Project project) {
            var xdoc_with_metadata = new XDocumentWithMetadata();
            XDocument xdoc = null;
            XObjectElement xelem = null;
            try {
                xelem = xdoc_with_metadata.Load(project_entry_stream, out string warning_msg);
                if(xelem == null) {
                    xdoc = XDocument.Load(project_entry_stream);
                }
            }
            catch (Exception) {
                return false;
            }
            if((xelem == null && xdoc == null) || (project == null)) {
                return false;
            }

            if(xelem == null) {
                var rs3project = xdoc.Element("RS3Project");
                if(rs3project != null) {
                    xelem = new XObjectElement(rs3project);
                }
            }
            if(xelem == null) {
                return false;
            }
            // xdoc is non-null only on the plain-XML path. Metadata files take the version from
            // metadata, while plain files derive it from the element and then store it in the
            // metadata, formatted F3 with three decimals, so ReadNonGeometricData, which receives
            // xdoc_with_metadata, can find it there too.
            if (xdoc == null)
            {
                project.file_saved_version = xdoc_with_metadata.getVersionMetadata("RS3_FILE_VERSION");
            }
            else
            {
                project.file_saved_version = Persister.ReadOldFileVersion(xelem);
                xdoc_with_metadata.addVersionMetadata("RS3_FILE_VERSION", project.file_saved_version, "F3");
            }

            // The assembly version is written by _save_transaction as the executing assembly's
            // ProductVersion; when the key is absent, an empty Version, 0.0, is used.
            if (xdoc_with_metadata.Metadata.TryGetValue("RS3_ASSEMBLY_VERSION", out string assembly_version))
            {
                project.SetModelerVerison(new Version(assembly_version));
            }
            else
            {
                project.SetModelerVerison(new Version());
            }

            try
            {
                // hadIssue is a static flag on XObjectElement; it is cleared before reading so
                // that afterwards it reflects only this read.
                XObjectElement.hadIssue = false;
                Persister.ReadNonGeometricData(xelem, project, xdoc_with_metadata);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns (success, message) instead of throwing for a read-only target, a backup failure
        /// or a write failure; the backup and write messages state that nothing was saved.
        /// Exceptions of other types are not caught here.
        /// </summary>
        public static (bool, string) save_overwrite(string path, RS3Project project) 
        {
            if (FileExtension.exists_and_is_readonly(path)) 
            {
                return (false, "File is readonly and cannot be written to. Please use Save As to write to this file or change the file attributes.");
            }
            else 
            {
                try 
                {
                    // The whole archive update runs as one transaction with a backup taken first;
                    // the callback does all of the writing.
                    Archiver.save_transaction_with_backup(path, archive =>
                    {
                        _save_transaction(archive, project);
                    });
                }
                catch (ArchiverBackupException back) 
                {
                    return (false, $"There was an issue with creating the backup of the file: {back.Message} Nothing has been saved.");
                }
                catch (ArchiverWriteException write) 
                {
                    var message = new StringBuilder();
                    message.AppendLine($"There was an error saving the file: {write.Message}. Nothing has been saved.");
                    return (false, message.ToString());
                }
            }
            return (true, "");
        }

        /// <summary>
        /// Row type for the versions table: create_table builds the table from it, and load looks
        /// up a row through its label column to read number.
        /// </summary>
        private class VersionTableEntry 
        {
            public string label;
            public double number;
        }

        /// <summary>
        /// Appends one row per format component with fixed numbers, except the mesher row, which
        /// depends on the current mesh. _save_transaction erases and recreates the table just
        /// before this call. Of these rows, load reads back only MESHER3D_FILE_VERSION.
        /// </summary>
        private static void _save_versions(Database database, RS3Project project) 
        {
            var entries =
                    Enumerable.Empty<VersionTableEntry>()
                    .Append(new VersionTableEntry() { label = "RS3_FILE_VERSION", number = 4 })
                    .Append(new VersionTableEntry() { label = "RS3_GEOMETRY_NODE_VERSION_LABEL", number = 1.006 })
                    .Append(new VersionTableEntry() { label = "EYESHOT_VERSION_LABEL", number = LORRAVIAPersisterConstants.get_eyeshot_version_major_and_minor() })
                    .Append(new VersionTableEntry() { label = "RFC_CAD_MODEL_VERSION_LABEL", number = 3 })
                    .Append(new VersionTableEntry() { label = "RFC_SUBENTITY_VERSION_LABEL", number = 1.006 })
                    .Append(new VersionTableEntry() { label = "RFC_LOAD_VERSION_LABEL", number = 1.002 })
                    .Append(new VersionTableEntry() { label = "RFC_BOLT_VERSION_LABEL", number = 1.001 })
                    .Append(new VersionTableEntry() { label = "EYESHOT_FILE_WRITER_VERSION_LABEL", number = 1.005 })
                    .Append(new VersionTableEntry() { label = "RFC_GEOMETRY_NODE_VERSION_LABEL", number = 1.005 })
                    .Append(new VersionTableEntry() { label = "RFC_SEGMENT_NODE_VERSION_LABEL", number = 1 })
                    .Append(new VersionTableEntry() { label = "RFC_FID_MAPPED_OPERATION_NODE_VERSION_LABEL", number = 1 })
                    .Append(new VersionTableEntry() { label = "RFC_SENSOR_DATA_VERSION", number = 1 })
                    .Append(new VersionTableEntry() { label = "RFC_JOINT_ELEMENT_VERSION_LABEL", number = 1})
                    .Append(new VersionTableEntry() { label = "MESH_SETTINGS_VERSION_LABEL", number = 1.001 })
                    .Append(new VersionTableEntry() { label = "MESH_REFINEMENT_VERSION_LABEL", number = 1.001 })
                    .Append(new VersionTableEntry() { label = "RFC_CORE_VERSION_LABEL", number = 3.001 })
                    .Append(new VersionTableEntry() { label = "CM2_SETTINGS_VERSION_LABEL", number = 1.002 })
                    .Append(_get_mesher_version(project))
                    .Append(new VersionTableEntry() { label = "STAGED_SOLID_JOINTER_FILE_VERSION_LABEL", number = 1.002 });

            database.add_table_entries(FileIO.Versions_TableName, entries);
        }

        /// <summary>
        /// A TetMesh2017 mesh is tagged 2.013; any other mesh, or no mesh node at all, is tagged
        /// 3.016, which is also the default load uses when the row is missing.
        /// </summary>
        private static VersionTableEntry _get_mesher_version(RS3Project project)
        {
            if (project.RS3ModelGraph.FEMeshNode?.Msh is TetMesh2017)
            {
                return new VersionTableEntry { label = "MESHER3D_FILE_VERSION", number = 2.013 };
            }
            else
            {
                return new VersionTableEntry { label = "MESHER3D_FILE_VERSION", number = 3.016 };
            }
        }

        /// <summary>
        /// Writes every project part into the open archive. Entries for the listed keys and the
        /// versions table are cleared first, so their previous contents don't carry over into this
        /// save.
        /// </summary>
        private static void _save_transaction(Archiver archive, RS3Project project) 
        {
            archive.remove_files(ProjectKey, TunnelDesignKey, TunnelEntityKey, GeometryKey, BlockModelKey, BlockModelNewKey);
            archive.database.erase_table(FileIO.Versions_TableName);
            archive.database.create_table<VersionTableEntry>(FileIO.Versions_TableName);

            #region save version information
            _save_versions(archive.database, project);
            #endregion

            // Runs before any part of the project is serialized.
            Persister.RemoveGarbage(project);

            #region save project entry
            var docWithMetadata = new XDocumentWithMetadata();
            // The running assembly's ProductVersion is stored as RS3_ASSEMBLY_VERSION metadata,
            // which load parses with new Version into the modeler version.
            string assemblyVersionNumber = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;
            docWithMetadata.Metadata.Add("RS3_ASSEMBLY_VERSION", assemblyVersionNumber);
            var root = Persister.SaveNonGeometricData(docWithMetadata, new XObjectElement("RS3Project", typeof(RS3Project)), project);

            // Each geosynthetic file is copied in with its full path as the entry name, which is
            // exactly the name load passes to extract_file.
            if (project.ProjectUserDefinedGeosyntheticFiles.Any())
            {
                for (int i = 0; i < project.ProjectUserDefinedGeosyntheticFiles.Count; i++)
                {
                    archive.create_file_from_file(project.ProjectUserDefinedGeosyntheticFiles[i], project.ProjectUserDefinedGeosyntheticFiles[i]);
                }
            }

            // The XML is rendered into memory first, so a failed Save throws SaveException before
            // the project entry in the archive is opened for writing; the buffer is rewound before
            // copying.
            using (var project_entry = new MemoryStream())
            {
                if (!docWithMetadata.Save(project_entry, root, out string save_msg)) {
                    throw new LORRAVIA.IOCore.SaveException(save_msg);
                }

                using (Stream entry = archive.serialize_overwrite(ProjectKey))
                {
                    project_entry.Position = 0;
                    project_entry.CopyTo(entry);
                }
            }
            #endregion

            #region save tunnel design library
            // TunnelIO.SaveDesign takes a path, so a temporary file name serves as a base from
            // which the property and entity file locations are derived.
            List<PropertyData> tunnel_design_library = project.TunnelDesignLibrary.Cast<PropertyData>().ToList();
            if (tunnel_design_library != null && tunnel_design_library.Any())
            {
                string tunnel_design_file = Path.GetTempFileName();
                string tunnel_prop_file = TunnelIO.GetTunnelPropFileLocation(tunnel_design_file);
                string tunnel_ent_file = TunnelIO.GetTunnelEntFileLocation(tunnel_design_file);
                // The entity file is created empty before SaveDesign runs; the Exists check below
                // then archives whatever it holds.
                Alphaleonis.Win32.Filesystem.File.Create(tunnel_ent_file).Close();

                TunnelIO.SaveDesign(tunnel_design_library, tunnel_design_file);
                // Only the derived files are archived: the base temporary file is deleted here,
                // and each derived file is deleted after its copy into the archive.
                Alphaleonis.Win32.Filesystem.File.Delete(tunnel_design_file);

                if (Alphaleonis.Win32.Filesystem.File.Exists(tunnel_prop_file))
                {
                    using (FileStream tunnel_design_stream = Alphaleonis.Win32.Filesystem.File.OpenRead(tunnel_prop_file))
                    using (Stream tunnel_prop_entry = archive.serialize_overwrite(TunnelDesignKey))
                    {
                        tunnel_design_stream.CopyTo(tunnel_prop_entry);
                    }
                    Alphaleonis.Win32.Filesystem.File.Delete(tunnel_prop_file);
                }

                if (Alphaleonis.Win32.Filesystem.File.Exists(tunnel_ent_file))
                {
                    using (FileStream tunnel_design_stream = Alphaleonis.Win32.Filesystem.File.OpenRead(tunnel_ent_file))
                    using (Stream tunnel_ent_entry = archive.serialize_overwrite(TunnelEntityKey))
                    {
                        tunnel_design_stream.CopyTo(tunnel_ent_entry);
                    }
                    Alphaleonis.Win32.Filesystem.File.Delete(tunnel_ent_file);
                }
            }
            #endregion

            #region save dfn library
            // DFN data follows the tunnel pattern, with DFNIO deriving the tool-data and entity
            // file locations from one temporary base name.
            List<ToolData> dfn_library = project.DFNLibrary.Cast<ToolData>().ToList();
            if (dfn_library != null && dfn_library.Any())
            {
                string dfn_data_file = Path.GetTempFileName();
                string dfn_file = DFN3DModel.DFNIO.GetDFNToolDataFileLocation(dfn_data_file);
                string dfn_entity_file = DFN3DModel.DFNIO.GetDFNEntityFileLocation(dfn_data_file);
                Alphaleonis.Win32.Filesystem.File.Create(dfn_entity_file).Close();

                DFN3DModel.DFNIO.SaveDFN(dfn_library, dfn_data_file);
                Alphaleonis.Win32.Filesystem.File.Delete(dfn_data_file);

                if (Alphaleonis.Win32.Filesystem.File.Exists(dfn_file))
                {
                    using (FileStream dfn_data_stream = Alphaleonis.Win32.Filesystem.File.OpenRead(dfn_file))
                    using (Stream dfn_data_entry = archive.serialize_overwrite(DFNDataKey))
                    {
                        dfn_data_stream.CopyTo(dfn_data_entry);
                    }
                    Alphaleonis.Win32.Filesystem.File.Delete(dfn_file);
                }

                if (Alphaleonis.Win32.Filesystem.File.Exists(dfn_entity_file))
                {
                    using (FileStream dfn_data_stream = Alphaleonis.Win32.Filesystem.File.OpenRead(dfn_entity_file))
                    using (Stream dfn_data_entry = archive.serialize_overwrite(DFNEntityKey))
                    {
                        dfn_data_stream.CopyTo(dfn_data_entry);
                    }
                    Alphaleonis.Win32.Filesystem.File.Delete(dfn_entity_file);
                }
            }
            #endregion

            // Geometry is saved in two places: the node tree goes into the geometry entry through
            // a rewound memory buffer, and node geometry goes into the archive database, which
            // load hands to RS3NodeReader.
            var rs3_writer = new RS3NodeWriter(project);
            #region save module nodes
            using (var geo_entry = new MemoryStream())
            {
                rs3_writer.SaveGeometryNodes(geo_entry, true);
                using (Stream entry = archive.serialize_overwrite(GeometryKey))
                {
                    geo_entry.Position = 0;
                    geo_entry.CopyTo(entry);
                }
            }
            rs3_writer.save_geometries_in_database(archive.database);
            #endregion

            #region save gdc
            project.GeomGraph.GeometryDisplayControl.save_in_archive(SelectionGroupsKey, archive);
            #endregion

            #region save block models
            RS3BlockModelWriter br_model_writer = new RS3BlockModelWriter(project);
            br_model_writer.SaveBlockModels(archive);
            #endregion

            #region save mesh and remove old mesh
            //save mesh
            if (project.RS3ModelGraph.FEMeshNode != null)
            {
                // Exceptions inside the long action are caught there: partly written mesh tables
                // are removed and throw_error is set. Once DoLongAction returns, the flag becomes
                // a SaveException that aborts the save.
                bool throw_error = false;
                project.LongActionHandler.SetupLongAction("Writing mesh...", true, false);
                project.LongActionHandler.DoLongAction((sender, args) =>
                {
                    try
                    {
                        MeshIO.save_mesh_in_database(archive, project.RS3ModelGraph, sender as RFCBackgroundWorker);
                    }
                    catch (Exception)
                    {
                        MeshIO.remove_mesh_related_tables(archive);
                        throw_error = true;
                    }
                }, null);
                if (throw_error)
                {
                    throw new LORRAVIA.IOCore.SaveException("Mesh was not able to be written into save file.");
                }
            }
            else
            {
                // With no mesh node, mesh tables from an earlier save are removed, so the file
                // doesn't carry a mesh the project no longer has.
                MeshIO.remove_mesh_related_tables(archive);
            }
            #endregion

            #region load imprint properties
            var load_imprint_writer = new ProjectedLoadImprintPropertiesWriter(project, LoadImprintPropertiesKey);
            load_imprint_writer.SaveProperties(archive);
            // The compute validity flag goes to the .rs3compute sibling file, not to an archive
            // entry.
            Persister.SaveComputeFileValidFlag(System.IO.Path.ChangeExtension(project.Location, "rs3compute"), project.IsComputeFileValid);

            #endregion


            // Runs last, after every writer has used the in-memory geometry.
            project.RS3ModelGraph.release_nonpersistent_geometry_in_memory();
        }
    }


}
