/*
 * Reads and writes RS3 projects. OpenProject sends files that Database.is_valid_database accepts
 * to FileIO.load, and everything else to an XML reader. SaveProject hands the project to
 * FileIO.save_overwrite. The XML reader unpacks a zip archive into separate model, geometry, mesh
 * and tunnel files when needed, reads settings, stages and properties through
 * ReadNonGeometricData, then reads geometry and mesh with a node reader chosen by the stored file
 * version. SaveNonGeometricData writes the same element names that ReadNonGeometricData reads, so
 * the two must change together. Other methods write compute and natural-frequency compute files,
 * prune hidden empty primitive nodes and convert properties brought in from another project.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;

using LORRAVIA;
using LORRAVIA.IO;
using LORRAVIA.IOCore;
using static LORRAVIA.NodeReader;

using RS3.IO;

using RS3UUID = System.String;

namespace RS3
{
    /// <summary>
    /// Static load and save helpers built on the LORRAVIA.IOCore.Persister base. Because this class
    /// has the same name, an unqualified Persister inside it means this class. Base members are
    /// reached either through inheritance or with the full LORRAVIA.IOCore prefix.
    /// </summary>
    public class Persister : LORRAVIA.IOCore.Persister
    {
        /// <summary>
        /// Gives the file version of a plain-layout file, taken from the project element's Version
        /// item. A file with no such item counts as 2.007, which is below the 2.012 cutoff, so
        /// OpenProject's XML path reads its geometry with RS3LegacyNodeReader.
        /// </summary>
        public static double ReadOldFileVersion(XObjectElement xProject)
        {
            return xProject.Item("Version", 2.007);
        }

        /// <summary>
        /// Entry point for opening a project. A location that Database.is_valid_database accepts is
        /// loaded entirely by FileIO.load, which fills log itself. Any other location goes to the
        /// XML reader, which is the only branch that uses supplementary. Either branch may return
        /// null and leave the reason in log.
        /// </summary>
        public static RS3Project OpenProject(
            string original_file_location,
            ILongActionHandler long_action_handler,
            out string log,
            SupplementaryData supplementary = null)
        {
            // The out parameter must be assigned on every path; both callees assign it again.
            log = null;

            if (Database.is_valid_database(original_file_location))
            {
                return FileIO.load(original_file_location,
                    long_action_handler,
                    out log);
            }
            else
            {
                return _unused_legacy_open_project(original_file_location,
                    long_action_handler,
                    out log,
                    supplementary);
            }
        }

        /// <summary>
        /// Reads the XML layout, either from loose files beside orig_file_loc or from a zip
        /// archive. Setup, archive extraction and the existence check run on the calling thread.
        /// Parsing and property and node reading run inside DoLongAction, through ExecOnGUI. The
        /// lambda reports back only through captured variables: a fatal failure sets project to
        /// null, and the messages are merged into log once DoLongAction returns.
        /// </summary>
        [Obsolete]
        public static RS3Project _unused_legacy_open_project(
            string orig_file_loc,
            ILongActionHandler longActionHandler,
            out string log,
            SupplementaryData supplementaryData = null)
        {
            log = null;
            RS3Project project = null;
            // The project is built before the file check so that its default title and TempFiles
            // list exist for the archive branch. If the file is missing, the project is dropped
            // and null is returned.
            project = new RS3Project(orig_file_loc, false, false, longActionHandler);
            project.Title = project.getDefaultTitle();
            if (File.Exists(orig_file_loc))
            {
                // These are the defaults for loose files. The model is the opened file itself, and
                // its geometry and mesh sit beside it under the same name; for example,
                // model.rs3v3model gives model.rs3dgeom and model.rs3dmesh. The tunnel names stay
                // empty unless an archive supplies them.
                string proj_file_loc = orig_file_loc;
                string geom_file_loc = GetGeomFileLocation(orig_file_loc, true);
                string mesh_file_loc = GetMeshFileLocation(orig_file_loc);
                string tunnel_props = "";
                string tunnel_ents = "";

                // For a zip archive, each loose default is replaced by a member extracted by
                // extension. error_msg is shared by all the extraction calls, so the text logged
                // below is whatever those calls left in it.
                if (RFCPersistence.has_zip_signature(orig_file_loc))
                {
                    String error_msg = null;
                    proj_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc,
                        "rs3v3model",
                        ref error_msg);

                    // The rs3v3model member is tried first, and rs3dmodel only when that
                    // extraction returned null.
                    if (proj_file_loc == null)
                    {
                        proj_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc,
                            "rs3dmodel",
                            ref error_msg);
                    }
                    // Geometry and mesh are extracted only once a model member was found.
                    // Otherwise geom_file_loc keeps its loose-file default, and the model check
                    // below is what fails.
                    if (proj_file_loc != null)
                    {
                        geom_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc,
                            "rs3dgeom",
                            ref error_msg);

                        mesh_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc,
                            "rs3dmesh",
                            ref error_msg);
                    }

                    if (proj_file_loc != null)
                    {
                        // The tunnel property and entity members are extracted next; their paths
                        // are later passed to TunnelIO.LoadDesignsIntoProject.
                        tunnel_props = RFCPersistence.unzip_by_extension(orig_file_loc, "rs3prop_tunnel", ref error_msg);
                        tunnel_ents = RFCPersistence.unzip_by_extension(orig_file_loc, "rs3_ents_tunnel", ref error_msg);
                    }

                    // Only the model and geometry are required. A missing mesh or tunnel member
                    // does not stop the load at this point.
                    if (proj_file_loc == null || geom_file_loc == null)
                    {
                        log = string.Format("Could not extract model and geometry files from this model " +
                            "archive:\n\n\"{0}\"\n\nSystem returned error: {1}", orig_file_loc,
                            error_msg);
                        return null;
                    }

                    // The extracted paths are recorded in the project's TempFiles list, so code
                    // that owns that list can find these extracted copies.
                    project.TempFiles.Add(proj_file_loc);
                    project.TempFiles.Add(geom_file_loc);
                    project.TempFiles.Add(mesh_file_loc);
                    project.TempFiles.Add(tunnel_props);
                    project.TempFiles.Add(tunnel_ents);
                }
                // Sets up progress reporting for DoLongAction. The three log variables below are
                // written inside the lambda and read after DoLongAction returns.
                project.LongActionHandler.SetupLongAction("Reading File");

                string longActionLog = null;
                string meshLog = null;
                string notifyAfterLoadLog = null;

                project.LongActionHandler.DoLongAction(
                    (sender, e) =>
                    {
                        RFCBackgroundWorker bw = sender as RFCBackgroundWorker;
                        bw.LongActionHandler.ExecOnGUI(()=>
                        {                            
                            XDocumentWithMetadata xDoc = new XDocumentWithMetadata();

                            System.Xml.Linq.XDocument xslDoc = null;
                            XObjectElement xProject = null;
                            try
                            {
                                string proj_file_loc_extracted;
                                // XDocumentWithMetadata.Load returns null when it cannot produce a
                                // project element. The same file is then parsed as a plain
                                // XDocument so the other layout can be tried. An exception from
                                // either parse logs the message and nulls the project.
                                xProject = xDoc.Load(proj_file_loc, out proj_file_loc_extracted); //project file
                                if (xProject == null)
                                {
                                    xslDoc = System.Xml.Linq.XDocument.Load(proj_file_loc);
                                }
                            }
                            catch (Exception ex)
                            {
                                longActionLog = string.Format("Could not read \"{0}\"\n\nSystem returned the following " +
                                    "error:\n{1}", proj_file_loc, ex.Message);
                                project = null;
                            }

                            // Reading goes on only if one of the two parses produced something and
                            // no exception has cleared the project.
                            if ((xProject != null || xslDoc != null) && project != null) //try the old spreadsheet lib
                            {
                                if (xProject == null)
                                {
                                    // A plain-layout file is accepted only when its root element
                                    // is named RS3Project. The root is wrapped in an
                                    // XObjectElement so the rest of the reader works on a single
                                    // type.
                                    XElement projElem = xslDoc.Element("RS3Project");
                                    if (projElem != null)
                                    {
                                        xProject = new XObjectElement(projElem);
                                    }
                                }
                                if (xProject == null)
                                {
                                    longActionLog = string.Format("File \"{0}\" is not a valid file", proj_file_loc);
                                    project = null;
                                }

                                if (project != null)
                                {
                                    double file_version;
                                    // In the metadata layout the version comes from metadata. For
                                    // a plain-layout file it comes from the Version item and is
                                    // then added to the metadata, so RS3_FILE_VERSION is present
                                    // in both layouts.
                                    if (xslDoc == null) //new format
                                    {
                                        file_version = xDoc.getVersionMetadata("RS3_FILE_VERSION");
                                    }
                                    else
                                    {
                                        file_version = ReadOldFileVersion(xProject);
                                        xDoc.addVersionMetadata("RS3_FILE_VERSION", file_version);
                                    }

                                    // Read project data
                                    project.file_saved_version = file_version;
                                    // A file above version 4, the version this code writes, adds a
                                    // warning to the log but is still read. For example, 4.1 gives
                                    // a message showing 4.100 against 4.000.
                                    if (file_version > 4d)
                                    {
                                        longActionLog = string.Format("File \"{2}\" was written with a newer version of RS3.\n\n"
                                            + "File Version: {0:F3}\nApplication Version: {1:F3}\n\n"
                                            + "Proceeding with reading it might result in some properties missing "
                                            + "or application crashing in the worst case. Please open with the newer version of the program."
                                            , file_version
                                            , 4d
                                            , orig_file_loc);
                                    }
                                    if (project != null)
                                    {
                                        try
                                        {
                                            // Read property library

                                            XObjectElement.hadIssue = false;

                                            // Non-geometric data and tunnel designs are read
                                            // before any node data. The static
                                            // XObjectElement.hadIssue flag is cleared before and
                                            // after, so nothing these reads flag stays set for
                                            // later code.
                                            ReadNonGeometricData(xProject, project, xDoc);
                                            TunnelDesigner.TunnelIO.LoadDesignsIntoProject(project, proj_file_loc, tunnel_ents, tunnel_props);
                                            XObjectElement.hadIssue = false;

                                            // Read node data
                                            bw.LongActionHandler.KeepAlive(1000);

                                            NodeReader nodeReader = null;
                                            RS3LegacyNodeReader nodeReaderLegacy = null;
                                            // Version 2.012 is the cutoff between the two node
                                            // readers: 2.012 or 4.0 use RS3NodeReader, while 2.007
                                            // uses RS3LegacyNodeReader. Only the newer reader can
                                            // null the project, return a compatibility log and
                                            // fill supplementaryData, and it fills
                                            // supplementaryData only after the geometry was read.
                                            if (project.file_saved_version >= 2.012)
                                            {
                                                nodeReader = new RS3NodeReader(project);
                                                string compatibility_log;
                                                if (!nodeReader.ReadGeometryNodes(geom_file_loc, out compatibility_log))
                                                {
                                                    project = null;
                                                }
                                                else if (supplementaryData != null)
                                                {
                                                    nodeReader.getSupplementaryData(supplementaryData);
                                                }

                                                // The compatibility log is appended after any
                                                // earlier text, such as the newer-version warning,
                                                // instead of replacing it.
                                                if (!string.IsNullOrEmpty(compatibility_log))
                                                {
                                                    if (string.IsNullOrEmpty(longActionLog))
                                                    {
                                                        longActionLog = compatibility_log;
                                                    }
                                                    else
                                                    {
                                                        longActionLog += Environment.NewLine + compatibility_log;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                nodeReaderLegacy = new RS3LegacyNodeReader(project, project.file_saved_version);
                                                // With RS3LegacyNodeReader, a geometry failure only
                                                // sets the log, replacing any earlier text. The
                                                // project stays non-null, so mesh reading and the
                                                // steps below still run.
                                                if (!nodeReaderLegacy.ReadGeometryNodes(geom_file_loc))
                                                {
                                                    longActionLog = "Error reading geometry.";
                                                }
                                            }

                                            bw.LongActionHandler.KeepAlive(1000);

                                            // Mesh reading uses whichever reader the version check
                                            // created. Only RS3NodeReader returns a mesh log, and
                                            // that log is appended to log after the long action.
                                            if (project != null)
                                            {
                                                // Read mesh data
                                                if (project.file_saved_version >= 2.012)
                                                {
                                                    (nodeReader as RS3NodeReader).ReadMeshNodes(mesh_file_loc, out meshLog);
                                                }
                                                else
                                                {
                                                    nodeReaderLegacy.ReadMeshNodes(mesh_file_loc);
                                                }

                                                bw.LongActionHandler.KeepAlive(1000);

                                                // The compute-valid flag is read from the rs3compute
                                                // path beside orig_file_loc, not beside an extracted
                                                // archive member. LoadComputeFileValidFlag comes
                                                // from the base Persister.
                                                project.IsComputeFileValid = LoadComputeFileValidFlag(Path.ChangeExtension(orig_file_loc, "rs3compute"));

                                                // Notify after load
                                                project.notifyAfterLoad(out notifyAfterLoadLog);

                                                bw.LongActionHandler.KeepAlive(1000);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Appended, so a version warning or compatibility
                                            // log written earlier is kept.
                                            string read_err = string.Format("Could not read \"{0}\"\n\nSystem returned the following " +
                                                "error:\n{1}", orig_file_loc, ex.Message);
                                            // Whatever was already read, the project is nulled
                                            // here, so OpenProject returns null with this message.
                                            longActionLog = string.IsNullOrEmpty(longActionLog) ? read_err : longActionLog + Environment.NewLine + read_err;
                                            project = null;
                                        }
                                    }
                                }
                            }
                        });
                    }
                );	//read thread * it will automatically show progress window
                // The logs are merged in a fixed order: the long-action log, then the mesh log,
                // then the notifyAfterLoad log, with no separator. Concatenating null with a
                // string gives that string, so a mesh log alone still becomes the whole log.
                if (longActionLog != null)
                    log = longActionLog;
                if (!string.IsNullOrEmpty(meshLog))
                    log += meshLog;
                if (!string.IsNullOrEmpty(notifyAfterLoadLog))
                    log += notifyAfterLoadLog;
            }
            else
            {
                // A missing file gives null and a message, even though a project object was
                // already built above.
                log = string.Format("Could not read \"{0}\"\n\n" + "File no longer exists", orig_file_loc);
                return null;
            }

            // Null means a fatal read failure; a non-null project can still arrive with warnings
            // in log.
            return project;
        }

        /// <summary>
        /// Takes the first WaterSurfaceData flagged is_borehole_setting, in library order, as the
        /// model graph's borehole water setting. Then it assigns
        /// project.GeomGraph.borehole_water_settings to every BoreholeData in BoreholePropsLibrary.
        /// If no property is flagged, the graph setting stays as it was.
        /// </summary>
        public static void UpdateBoreholeWaterSettings(RS3Project project, Dictionary<string, object> idToObjectMap)
        {
            foreach (PropertyData propData in project.PropertyLibrary)
            {
                if (propData is WaterSurfaceData && (propData as WaterSurfaceData).is_borehole_setting)
                {
                    project.RS3ModelGraph.borehole_water_settings = propData as WaterSurfaceData;
                    break;
                }
            }
            foreach (BoreholeData boreholeProp in project.BoreholePropsLibrary)
            {
                boreholeProp.water_settings = project.GeomGraph.borehole_water_settings;
            }
        }
        /// <summary>
        /// The first DischargeSectionData in library order becomes the model graph's discharge
        /// property. Later ones are ignored, and when there is none the graph value is left
        /// unchanged.
        /// </summary>
        public static void UpdateDischargeSectionSettings(RS3Project project, Dictionary<string, object> idToObjectMap)
        {
            foreach (PropertyData prop_data in project.PropertyLibrary)
            {
                if (prop_data is DischargeSectionData)
                {
                    project.RS3ModelGraph.discharge_property = prop_data as DischargeSectionData;
                    break;
                }
            }
        }
		/// <summary>
		/// Reads the Version item with a default of 1.0. OpenProject's XML path uses
		/// ReadOldFileVersion instead, whose default is 2.007.
		/// </summary>
		public static double ReadFileVersion(XObjectElement xProject)
        {
            return xProject.Item("Version", 1.0);
        }
		/// <summary>
		/// Parses stages the same way as ReadStages: each one starts as an empty RS3Stage and is
		/// filled by fromXML. The stages go into the caller's list, so the project's own stage list
		/// is not changed.
		/// </summary>
		public static void ReadStageData(XObjectElement xStages,
			RS3Project project,
			XDocumentWithMetadata xDoc,
			List<Stage> stagelist)
		{
			foreach (XObjectElement xStage in xStages.ObjectElements())
			{
				Stage stage = new RS3Stage("", "");

                stage.fromXML(xStage, xDoc);
				stagelist.Add(stage);
			}
		}

        /// <summary>
        /// Builds a property owned by project from n_prop, which belongs to another project. The
        /// first switch picks the new type by PropertyType and applies defaults for the project's
        /// units where the type has them. The second switch picks the type for Liner, Lining and
        /// Pile, and its other cases change nothing. The new object then takes its values from
        /// n_prop, and an unlisted type returns null.
        /// </summary>
        public static PropertyData ImportProperty(PropertyData n_prop,
            RS3Project project,
            IReadOnlyList<Stage> n_stagelist)
        {
            PropertyData nprop_newformat = null;

            switch (n_prop.PropertyType)
            {
                case "Material":
                    // UseDynamic is set from the target project's dynamic setting before
                    // fromDifferentProject runs.
                    nprop_newformat = new MaterialData(project);
                    (nprop_newformat as MaterialData).restoreDefaults(project.AnalysisSetting.Units);
                    (nprop_newformat as MaterialData).UseDynamic = project.DynamicSetting.is_dynamic_on;
                    break;
                case "Liner_Layer":
                    nprop_newformat = new LinerLayerData(project);
                    (nprop_newformat as LinerLayerData).restoreDefaults(project.AnalysisSetting.Units);
                    break;
                case "DisplacementData":
                    nprop_newformat = new DisplacementData(project);
                    break;
                case "Load":
                    nprop_newformat = new RS3LoadConditions(project);
                    (nprop_newformat as RS3LoadConditions).restoreDefaults(project.AnalysisSetting.Units);
                    break;
                case "Bolt":
                    nprop_newformat = new RS3BoltData(project);
                    (nprop_newformat as RS3BoltData).restoreDefaults(project.AnalysisSetting.Units);
                    break;
                case "Liner_Interface":
                    nprop_newformat = new InterfaceData(project);
                    (nprop_newformat as InterfaceData).restoreDefaults(project.AnalysisSetting.Units);
                    break;
                case "Beam":
                    nprop_newformat = new BeamData(project);
                    (nprop_newformat as BeamData).restoreDefaults(project.AnalysisSetting.Units);
                    break;
                case "Water Surface":
                    // A Water Surface property becomes whichever of the two surface classes n_prop
                    // actually is. Any other runtime class leaves the result null, so the method
                    // returns null.
                    if (n_prop is WaterSurfaceData)
                    {
                        nprop_newformat = new WaterSurfaceData();
                    }
                    else if (n_prop is WaterSurfaceByLocationData)
                    {
                        nprop_newformat = new WaterSurfaceByLocationData();
                    }
                    break;
                case "PWP Interpolation":
                    nprop_newformat = new PWPInterpolationSurfaceData();
                    break;
				case "PWPPointSetData":
					nprop_newformat = new PWPPointSetData();
					break;
				case "Discharge Section":
                    nprop_newformat = new DischargeSectionData();
                    break;
                case "BoreholeData":
                    nprop_newformat = new BoreholeData();
                    break;
                case "GWBCData":
                    nprop_newformat = new GWBCData(project);
                    break;
                case "DynamicBCData":
                    nprop_newformat = new DynamicBCData(project);
                    break;
                case "DynamicLoadData":
                    nprop_newformat = new DynamicLoadData(project);
                    break;
                case "WickDrain":
                    nprop_newformat = new WickDrainAppProperties(project);
                    break;
                case "SectionData":
                    nprop_newformat = new SectionData();
                    break;
            }

            // Liner and Lining both map to LiningData, and Pile to PFPData. None of these labels
            // appear in the first switch, so the result was still null until this point.
            switch (n_prop.PropertyType)
            {
                case "Liner":
                case "Lining":
                    nprop_newformat = new LiningData(project);
                    break;
                case "Pile":
                    nprop_newformat = new PFPData(project);
                    break;
                case "Material":
                    break;
                case "GWBCData":
                    break;
                case "Liner_Layer":
                    break;
                case "DisplacementData":
                    break;
                case "Load":
                    break;
                case "Bolt":
                    break;
                case "Water Surface":
                    break;
                case "DynamicBCData":
                    break;
                case "PWP Interpolation":
                    break;
                case "Discharge Section":
                    break;
                case "BoreholeData":
                    break;
                case "WickDrain":
                    break;
            }

            if (nprop_newformat != null)
            {
                // Only materials are copied through fromDifferentProject, which is given the
                // source project's stage list; every other type uses copyFrom.
                if (n_prop.PropertyType == "Material")
                {
                    MaterialData mat_newformat = (MaterialData)nprop_newformat;
                    mat_newformat.fromDifferentProject((MaterialData)n_prop,
                        n_stagelist);
                    nprop_newformat = mat_newformat;
                }
                else
                {
                    nprop_newformat.copyFrom(n_prop);
                }

                return nprop_newformat;
            }

            return null;
        }

        /// <summary>
        /// Reads everything except geometry and mesh from the project element. Stages come first,
        /// because the reset-displacement setting read near the end looks stages up by UID with
        /// project.GetStage. The property library is read before the borehole and discharge updates
        /// that search it. RealPostProcess runs last, once GWSetting and the stages are in place.
        /// </summary>
        public static void ReadNonGeometricData(XObjectElement xProject,
            RS3Project project,
            XDocumentWithMetadata xDoc)
        {
            Dictionary<RS3UUID, object> idToObjectMap = new Dictionary<RS3UUID, object>();

            ReadStages(xProject.ObjectElement("Stages"),
                project,
                xDoc);

            // The stored save time is read onto the project; the load time is used only when none
            // is stored.
            long current_date_ui64 = DateTime.Now.ToFileTime();
            current_date_ui64 = xProject.Item("LastSaveTime", current_date_ui64);
            // The stored long is a Windows file time; FromFileTime turns it back into local time.
            project.LastFileSaveTime = DateTime.FromFileTime(current_date_ui64);

            ReadPropertyLibrary(xProject.ObjectElement("PropertyLibrary"),
                project,
                xDoc);

            UpdateBoreholeWaterSettings(project, idToObjectMap);
            UpdateDischargeSectionSettings(project, idToObjectMap);

            // Read settings
            project.AnalysisSetting.fromXML(
                xProject.ObjectElement("AnalysisSettings"),
                xDoc);

            project.GWSetting.fromXML(
                xProject.ObjectElement("GWSettings"),
                xDoc);

            project.DescriptionSetting.fromXML(xProject.ObjectElement("DescriptionSetting"), xDoc);

            project.SSRSetting.fromXML(
                xProject.ObjectElement("SSRSetting"),
                xDoc);

            project.DynamicSetting.fromXML(
                xProject.ObjectElement("DynamicSetting"),
                xDoc);

            project.MeshSetting.fromXML(
                xProject.ObjectElement("MeshSettings"),
                xDoc);

            project.FldStress.fromXML(
                xProject.ObjectElement("FieldStress"),
                xDoc);

            project.SeismicLoad.fromXML(
                xProject.ObjectElement("SeismicLoad"),
                xDoc);

            project.RS3ModelGraph.BoreholeContainer.BoreholeSettings.fromXML(
                xProject.ObjectElement("BoreholeSettings"),
                xDoc);

            project.PropertyFunctions.fromXML(
                xProject.ObjectElement("functionLibrary"),
                xDoc);

			// Persister here names this class, and ReadGroupInformation is reached through its
			// base LORRAVIA.IOCore.Persister.
			Persister.ReadGroupInformation(xProject.ObjectElement("GroupDefinitions"),
				project,
				xDoc);

            int num_libs = 0;
            num_libs = xProject.Item("NumUserDefinedLibraries",
                num_libs);

            // User-defined geosynthetic file paths are stored as a count plus indexed items
            // UserDefGeoFile0, UserDefGeoFile1 and so on; a count of 2 reads two items. A missing
            // item adds an empty string, and a missing count reads nothing. Paths are appended to
            // whatever list the project already holds.
            for (int i = 0; i < num_libs; i++)
            {
                string poss_file_loc = String.Empty;
                poss_file_loc = xProject.Item(string.Format("UserDefGeoFile{0}",
                    i),
                    poss_file_loc);
                project.ProjectUserDefinedGeosyntheticFiles.Add(poss_file_loc);
            }

            ReadResetDisplacementSetting(xProject,
                project,
                xDoc);

            RealPostProcess(project);
        }

        /// <summary>
        /// Pushes the project-wide groundwater method onto the stages from index 1 onward, so stage
        /// 0 keeps the method it read. Steady state always propagates, while transient propagates
        /// only when PWPMethodByStage is off. For example, with 3 stages and transient without
        /// per-stage PWP, stages 1 and 2 are set to GW_TRANSIENT. Other methods change nothing.
        /// </summary>
        private static void RealPostProcess(RS3Project project)
        {
            if (project.GWSetting.Method == GWMethod.GW_STEADYSTATE)
            {
                for (int i = 1; i < project.Stages.Count; i++)
                {
                    RS3Stage.SetGWMethod(project.Stages[i],
                        GWMethod.GW_STEADYSTATE);
                }
            }
			if (project.GWSetting.Method == GWMethod.GW_TRANSIENT && !project.GWSetting.PWPMethodByStage)
			{
				for (int i = 1; i < project.Stages.Count; i++)
				{
					RS3Stage.SetGWMethod(project.Stages[i],
						GWMethod.GW_TRANSIENT);
				}
			}
		}

		/// <summary>
		/// Writes a .rs3computefreq file beside loc, then deletes earlier
		/// NaturalFrequencies-*.rs3results files. The file is first created empty and closed to
		/// test whether the location can be written; if it is read-only, nothing is written and the
		/// result is false. A writer failure becomes a ComputeFileWritingException that the outer
		/// catch absorbs, so the caller gets false with no error text.
		/// </summary>
		public static bool SaveComputeFrequencyFile(RS3Project project, string loc, out string warnings)
		{
			bool success = false;
			warnings = null;
			try
			{
				// ChangeExtension keeps the folder and base name, so dam.rs3v3 becomes
				// dam.rs3computefreq.
				string targetloc = Path.ChangeExtension(loc, "rs3computefreq");
				using (FileStream fs = File.Create(targetloc))
				{
					fs.Close();
					if (!((File.GetAttributes(targetloc) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
					{
						//generate compute file
						var comp_file_result = ComputeFileWriter.SaveComputeFile(targetloc, project);

						if (!comp_file_result.Success){
							throw new ComputeFileWritingException(comp_file_result.ErrorMessage);
						}
						
						if (!string.IsNullOrEmpty(comp_file_result.WarningMessage))
						{
							warnings = comp_file_result.WarningMessage;
						}

						// Earlier results are looked for in a folder beside the project named
						// after it; for example, a project at models/dam.rs3v3 gives models/dam. A
						// missing folder leaves prevFiles empty. Only bare file names with the
						// NaturalFrequencies- prefix are kept, so the full path is rebuilt below.
						string naturalFreqDir = Path.GetDirectoryName(project.Location) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(project.Location);
						List<string> prevFiles = new List<string>();
						try
						{
							prevFiles = Directory
								.EnumerateFiles(naturalFreqDir, "NaturalFrequencies-*.rs3results")
								.Where(file => Path.GetFileName(file).StartsWith("NaturalFrequencies-"))
								.Select(path => Path.GetFileName(path))
								.ToList(); //gets all files that start with NaturalFrequencies-*
						}
						catch (DirectoryNotFoundException e_direct)
						{
							string msg = e_direct.Message;
						}
						catch (FileNotFoundException e_file)
						{
							string msg = e_file.Message;
						}

						// Each old file is deleted separately. A failure on one is caught, the
						// rest are still tried, and none of these failures changes success.
						foreach (string filepath in prevFiles)
						{
							try
							{
								string path = naturalFreqDir + Path.DirectorySeparatorChar + filepath;

								if (File.Exists(path))
								{
									File.Delete(path);
								}
							}
							catch (Exception e)
							{
								string msg = e.Message;
							}
						 }

						success = true;
					}

				}
			}
			catch (Exception e)
			{
				success = false;
			}

			return success;
		}
		/// <summary>
		/// Removes primitive geometry nodes that have no children and are hidden from the
		/// visibility tree. They are collected in a first pass and removed in a second, so the
		/// graph is not changed while GeometryNodeEnumerator is being walked. Each node's writable
		/// surface imprint is removed before its subtree leaves the graph.
		/// </summary>
		public static void RemoveGarbage(RS3Project project)
		{
			List<PrimitiveGeomNode> toremove = new List<PrimitiveGeomNode>();
			foreach (var node in project.GeomGraph.GeometryNodeEnumerator)
			{
				if (node is PrimitiveGeomNode)
				{
					PrimitiveGeomNode pnode = node as PrimitiveGeomNode;
					if (pnode.Children.Count == 0 && (pnode.hide_from_visibility_tree))
					{
						toremove.Add(pnode);
					}
				}
			}

			foreach (var node in toremove)
			{
				project.GeomGraph.removeSurfaceImprintWritable(node);
				project.GeomGraph.removeSubTreeFromGraph(node, null);
			}
		}
        /// <summary>
        /// Saves through the XML writer using the same path as both temporary and final location,
        /// so the compute-valid flag is written whenever that path equals project.Location. A
        /// project that is not an RS3Project returns false with log null.
        /// </summary>
        public static bool _SaveProject(Project project, string newLoc, out string log)
        {
            log = null;
            RS3Project rs3Project = project as RS3Project;
            if (rs3Project == null)
            {
                return false;
            }
            return _unused_legacy_save_project(rs3Project, newLoc, newLoc, out log);
        }

        /// <summary>
        /// A project that is not an RS3Project fails with a message. Otherwise
        /// FileIO.save_overwrite does the writing, and its error text, possibly null, becomes log.
        /// </summary>
        public static bool SaveProject(Project project, string new_location, out string log)
        {
            RS3Project rs3Project = project as RS3Project;
            if (rs3Project == null)
            {
                log = "The type of project is not a RS3Project";
                return false;
            }
            var (success, error) = FileIO.save_overwrite(new_location, rs3Project);
            log = error;
            return success;
        }
        /// <summary>
        /// Writes the XML layout to tempLoc: the project file, plus .rs3dgeom, .rs3dmesh and tunnel
        /// files beside it. newLoc is used only to decide whether the compute-valid flag is saved.
        /// Garbage nodes are pruned first, and support elements are rebuilt when flagged; a failed
        /// rebuild returns false with its log before any file is created.
        /// </summary>
        [Obsolete]
        public static bool _unused_legacy_save_project(RS3Project project, string tempLoc, string newLoc, out string log)
        {
            bool success = false;
			RemoveGarbage(project);

			log = null;
            if (project.HasFEMesh && project.GetFEMesh.SupportElements != null &&
                project.GetFEMesh.SupportElements.RegenSupportElements)
            {
                project.GetFEMesh.SupportElements.SetRegenAllSupports();
                string supportlog;
                if (!project.GetFEMesh.SupportElements.ConstructSupportElements
                    (out supportlog))
                {
                    log = supportlog;
                    return false;
                }
            }
			// The file is created and closed so its ReadOnly attribute can be checked. If it is
			// read-only, the method returns false with log still null.
			using (FileStream fs = File.Create(tempLoc))
			{
				fs.Close();
				if (!File.GetAttributes(tempLoc).HasFlag(FileAttributes.ReadOnly))
				{
					XDocumentWithMetadata xDoc = new XDocumentWithMetadata();

					//Per project properterties 
					string assembly_version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
					// The running program's product version is stored as metadata, next to the
					// version labels that SaveNonGeometricData adds.
					xDoc.Metadata.Add("RS3_ASSEMBLY_VERSION", assembly_version);

					XObjectElement xProject = SaveNonGeometricData(xDoc, new XObjectElement("RS3Project", typeof(RS3Project)), project);
					xDoc.Save(tempLoc, xProject, out log);

					// Save geometry to separate file.
					NodeWriter nodeWriter = new RS3NodeWriter(project);
					// Geometry goes to the .rs3dgeom path beside tempLoc; for example, model.tmp
					// gives model.rs3dgeom.
					nodeWriter.SaveGeometryNodes(GetGeomFileLocation(tempLoc));

					//save fe mesh data
					if (project.RS3ModelGraph.FEMeshNode == null)
					{
						//result not available anymore & might have been saved before. don't save it
						File.Delete(GetMeshFileLocation(tempLoc));
					}
					else
					{
						string meshFileLoc = GetMeshFileLocation(tempLoc);
						(nodeWriter as RS3NodeWriter).SaveMeshNodes(meshFileLoc);
					}

					// Tunnel designs are written through TunnelIO only when the library has at
					// least one. On load they come back through TunnelIO.LoadDesignsIntoProject.
					var tools = project.TunnelDesignLibrary.Cast<PropertyData>().ToList();
					if (tools != null && tools.Any())
					{
						TunnelDesigner.TunnelIO.SaveDesign(tools, tempLoc);
					}

                    // Set to 4, the same number SaveNonGeometricData writes as RS3_FILE_VERSION.
                    project.file_saved_version = 4d;
					// The compute-valid flag is written beside project.Location, so it is saved
					// only when saving to that same location.
					if (project.Location == newLoc)
					{
						LORRAVIA.IOCore.Persister.SaveComputeFileValidFlag(Path.ChangeExtension(project.Location, "rs3compute"), project.IsComputeFileValid);
					}

					//File successfully saved
					success = true;
				}
			}

			return success;
        }

		/// <summary>
		/// Prepares and writes the .rs3compute file for loc. The steps run in this order: the
		/// project must pass IsProjectValidForCompute, support elements are rebuilt, and the file
		/// is created to test whether it can be written. Then cached results are cleared and
		/// invalidated, the writer runs, and a CRC and the valid flag follow. Any exception,
		/// including the ComputeFileWritingException thrown on a writer failure, returns false with
		/// its message in warnings.
		/// </summary>
		public static bool SaveComputeFile(RS3Project project, string loc, out string warnings)
		{
			bool success = false;
			warnings = null;

            try
            {
                string check_warnings;
                if (!project.IsProjectValidForCompute(out check_warnings))
                {
                    // warnings is still null here, and concatenating null with a string gives that
                    // string, so the result is the check message alone.
                    warnings += check_warnings;
                    return false;
                }


                project.GetFEMesh.SupportElements.SetRegenAllSupports();
                string supportlog;
                if (!project.GetFEMesh.SupportElements.ConstructSupportElements(out supportlog))
                {
                    warnings = supportlog;
                    return false;
                }

                string compute_file_loc = Path.ChangeExtension(loc, "rs3compute");
                using (FileStream fs = File.Create(compute_file_loc))
                {
					fs.Close();
					if (!((File.GetAttributes(compute_file_loc) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
                    {

						// Interpret nodes are invalidated, and cached results are cleared and
						// their files marked invalid, before the new compute file is written.
						// CheckResultsAvailability then runs against the cleared cache.
						project.RS3ModelGraph.invalidateInterpretNodes();
                        //refresh results
                        project.CachedResults.clearResults();
                        project.CachedResults.invalidate_results_files();
                        project.CheckResultsAvailability();

						var comp_file_result = ComputeFileWriter.SaveComputeFile(compute_file_loc, project);

                        if (!comp_file_result.Success)
                        {
                            throw new ComputeFileWritingException(comp_file_result.ErrorMessage);
                        }
                        else if (!string.IsNullOrEmpty(comp_file_result.WarningMessage))
                        {
                            warnings = comp_file_result.WarningMessage;
                        }
                        // The CRC and the valid flag are saved only after a successful write, and
                        // IsComputeFileValid is set to true to match the flag file.
                        LORRAVIA.IOCore.Persister.SaveComputeFileCRC(compute_file_loc);

                        project.IsComputeFileValid = true;
                        LORRAVIA.IOCore.Persister.SaveComputeFileValidFlag(compute_file_loc, true);
                        
                        success = true;
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
                warnings = e.Message;
            }

            return success;
        }

		/// <summary>
		/// Fills xProject with everything except geometry and mesh, and returns it for xDoc.Save.
		/// It also stamps project.LastFileSaveTime with the current time, so that value changes
		/// even if the later save fails. The element names must match the ones ReadNonGeometricData
		/// looks up. StageCount and PropertyCount are written next to the collections they count.
		/// </summary>
		public static XObjectElement SaveNonGeometricData(
            XDocumentWithMetadata xDoc,
            XObjectElement xProject,
            RS3Project project)
        {
            Dictionary<RS3UUID, object> idToObjectMap = new Dictionary<RS3UUID, object>();
            project.LastFileSaveTime = DateTime.Now;

            // File Version
            xDoc.addVersionMetadata("RS3_FILE_VERSION", 4d);
            xDoc.addVersionMetadata("RFC_CAD_MODEL_VERSION_LABEL", 3d);
            xDoc.addVersionMetadata("MESH_SETTINGS_VERSION_LABEL", 1.001);
            xDoc.addVersionMetadata("MESH_REFINEMENT_VERSION_LABEL", 1.001);

            // Number of stages
            xProject.Add(new XObjectElement(
                "StageCount", typeof(int),
                project.Stages.Count));

            // Last Save Time
            xProject.Add(new XObjectElement(
                "LastSaveTime", typeof(long),
                project.LastFileSaveTime.ToFileTime()));

            // Stages
            xProject.Add(SaveStages(new XObjectElement(
                "Stages", typeof(ReadOnlyObservableCollection<Stage>)),
                project.Stages,
                xDoc));

            // Property count
            xProject.Add(new XObjectElement(
                "PropertyCount", typeof(int),
                project.PropertyLibrary.Count));

            // Properties
            xProject.Add(SavePropertyLibrary(new XObjectElement(
                "PropertyLibrary", typeof(ReadOnlyCollection<PropertyData>)),
                project.PropertyLibrary,
                xDoc));

            // Write settings
            xProject.Add(project.AnalysisSetting.toXML(
                new XObjectElement("AnalysisSettings", typeof(AnalysisSettings)),
                xDoc));

            xProject.Add(project.GWSetting.toXML(
                new XObjectElement("GWSettings", typeof(GroundwaterSettings)),
                xDoc));

            xProject.Add(project.DescriptionSetting.toXML(
                new XObjectElement("DescriptionSetting", typeof(DescriptionSettings)),
                xDoc));

            xProject.Add(project.SSRSetting.toXML(
                new XObjectElement("SSRSetting", typeof(SSRProperties)),
                xDoc));

            xProject.Add(project.DynamicSetting.toXML(
                new XObjectElement("DynamicSetting", typeof(DynamicProperties)),
                xDoc));

            xProject.Add(project.MeshSetting.toXML(
                new XObjectElement("MeshSettings", typeof(MeshSettings)),
                xDoc));

            xProject.Add(project.FldStress.toXML(
                new XObjectElement("FieldStress", typeof(FieldStress)),
                xDoc));

            xProject.Add(project.SeismicLoad.toXML(
                new XObjectElement("SeismicLoad", typeof(RS3SeismicLoading)),
                xDoc));

            xProject.Add(project.RS3ModelGraph.BoreholeContainer.BoreholeSettings.toXML(
                new XObjectElement("BoreholeSettings", typeof(BoreholeSettings)),
                xDoc));

            xProject.Add(project.PropertyFunctions.toXML(
                new XObjectElement("functionLibrary", typeof(FunctionLibrary)),
                xDoc));

            xProject.Add(LORRAVIA.IOCore.Persister.SaveGroupInformation(
                new XObjectElement("GroupDefinitions", typeof(ObservableCollection<GroupModel>)), project, xDoc));


            // A count plus one indexed item per path; for example, two paths give UserDefGeoFile0
            // and UserDefGeoFile1, the form ReadNonGeometricData reads back.
            xProject.Add(new XObjectElement(
                "NumUserDefinedLibraries", typeof(Int32), project.ProjectUserDefinedGeosyntheticFiles.Count));

            for(int i = 0; i < project.ProjectUserDefinedGeosyntheticFiles.Count; i++)
            {
                xProject.Add(new XObjectElement(
                    string.Format("UserDefGeoFile{0}", i), typeof(string), project.ProjectUserDefinedGeosyntheticFiles[i]));
            }

            SaveResetDisplacementSetting(xProject,
                xDoc,
                project.ResetDisplacementSetting);

            return xProject;
        }

        /// <summary>
        /// Each stage element becomes an RS3Stage filled by fromXML and appended with addStage,
        /// keeping the order of the file.
        /// </summary>
        protected static void ReadStages(XObjectElement xStages,
            RS3Project project,
            XDocumentWithMetadata xDoc)
        {
            foreach (XObjectElement xStage in xStages.ObjectElements())
            {
                Stage stage = new RS3Stage("", "");

                stage.fromXML(xStage, xDoc);
                project.addStage(stage);
            }
        }

        /// <summary>
        /// Reads properties in two passes over the same elements. The first pass builds each type
        /// from ValueType, which may be a display label or a type name, because SavePropertyLibrary
        /// writes either FileLabel or the full type name. The second pass builds only lining and
        /// pile-and-forepole properties, after the first pass has added the others to the project.
        /// Unknown labels are skipped, and each built property is filled by fromXML and added with
        /// AddPropertyData.
        /// </summary>
        protected static void ReadPropertyLibrary(
            XObjectElement xPropertyLibrary,
            RS3Project project,
            XDocumentWithMetadata xDoc)
        {
            foreach (XObjectElement xProperty in xPropertyLibrary.ObjectElements())
            {
                PropertyData propData = null;

                switch (xProperty.ValueType)
                {
                    case "Material Property":
                    case "RS3.MaterialData":
                        // Defaults for the project's units are set before fromXML reads the
                        // element.
                        propData = new MaterialData(project);
                        (propData as MaterialData).restoreDefaults(project.AnalysisSetting.Units);
                        (propData as MaterialData).UseDynamic = project.DynamicSetting.is_dynamic_on;
                        break;
                    case "Liner Layer Property":
                    case "RS3.LinerLayerData":
                        propData = new LinerLayerData(project);
                        (propData as LinerLayerData).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "RS3.DisplacementData":
                    case "Displacement Property":
                    case "RS3.DisplacementConditions":
                        propData = new DisplacementData(project);
                        break;
                    case "RS3.LoadConditions":
                    case "Load Property":
                        propData = new RS3LoadConditions(project);
                        (propData as RS3LoadConditions).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "RS3.BoltData":
                    case "Bolt Property":
                        propData = new RS3BoltData(project);
                        (propData as RS3BoltData).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "RS3.InterfaceData":
                    case "Interface Property":
                    case "Liner Interface Property":
                        propData = new InterfaceData(project);
                        (propData as InterfaceData).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "RS3.BeamData":
                    case "Beam Property":
                        propData = new BeamData(project);
                        (propData as BeamData).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "RFC.WaterSurfaceData":
                    case "Water Surface":
                        propData = new WaterSurfaceData();
                        break;
                    case "Water Surface By Location":
                    case "RFC.WaterSurfaceByLocationData":
                    case "Water Table Surface By Location":
                        propData = new WaterSurfaceByLocationData();
                        break;
                    case "PWP Interpolation Surface":
                    case "RFC.PWPInterpolationSurfaceData":
                        propData = new PWPInterpolationSurfaceData();
                        break;
					case "PWP Point Set":
					case "RFC.PWPPointSetData":
						propData = new PWPPointSetData();
						break;
					case "Discharge Section":
                    case "RFC.DischargeSectionData":
                        propData = new DischargeSectionData();
                        break;
                    case "Borehole Property":
                    case "RFC.BoreholeData":
                        propData = new BoreholeData();
                        break;
                    case "RS3.GWBCData":
                    case "GWBC Property":
                        propData = new GWBCData(project);
                        break;
                    case "RS3.DynamicBCData":
                    case "Dynamic BC Property":
                        propData = new DynamicBCData(project);
                        break;
                    case "Dynamic Load Property":
                    case "RS3.DynamicLoadData":
                        propData = new DynamicLoadData(project);
                        break;
                    case "RS3.WickDrainAppProperties":
                    case "Wick Drain Property":
                        propData = new WickDrainAppProperties(project);
                        break;
                    case "MeshRefinementParameters":
                        propData = new MeshRefinementSettings();
                        break;
                    case "Anisotropic Surface":
                        propData = new AnisotropicSurfaceData(project);
                        break;
                    case "Anisotropic Surface By Location":
                        propData = new AnisotropicSurfaceByLocationData(project);
                        break;
					case "Liner BC Property":
						propData = new LinerBCData(project);
						break;
					case "Single Section Data":
						propData = new SingleSectionData();
						break;
                    //Don't read liners now because they have dependencies
                    //on properties that haven't been read yet
                    case "TunnelDesign":
                        break;
                }

                if (propData != null)
                {
                    propData.fromXML(xProperty, xDoc);
                    project.AddPropertyData(propData);
                }
            }
			// In the second pass, every label listed here, and any label not listed, falls through
			// to default and builds nothing. Only the lining and PFP labels produce properties.
			foreach (XObjectElement xProperty in xPropertyLibrary.ObjectElements())
			{
				PropertyData propData = null;
				switch (xProperty.ValueType)
				{
					case "RS3.LinerData":
					case "Liner Property":
					case "RS3.LiningData":
					case "Lining Property":
						propData = new LiningData(project);
						break;
					case "Pile and Forepole Property":
					case "RS3.PFPData":
						propData = new PFPData(project);
						break;
					case "TunnelDesign":
					case "RS3.BoltData":
					case "RS3.BeamData":
					case "RS3.GWBCData":
					case "Material Property":
					case "RS3.InterfaceData":
					case "Borehole Property":
					case "Discharge Section":
					case "RS3.DynamicBCData":
					case "RS3.MaterialData":
					case "RFC.BoreholeData":
					case "Liner Layer Property":
					case "RS3.DisplacementData":
					case "RFC.WaterSurfaceData":
					case "RS3.LinerLayerData":
					case "RS3.LoadConditions":
					case "Interface Property":
					case "Displacement Property":
					case "Dynamic Load Property":
					case "RS3.DisplacementConditions":
					case "Water Surface By Location":
					case "PWP Interpolation Surface":
					case "Water Table Surface By Location":
					case "RFC.PWPInterpolationSurfaceData":
					case "RFC.WaterSurfaceByLocationData":
					case "RFC.PWPPointSetData":
					case "Dynamic BC Property":
					case "RS3.DynamicLoadData":
					case "Wick Drain Property":
					default:
						break;
				}

				if (propData != null)
				{
					propData.fromXML(xProperty, xDoc);
					project.AddPropertyData(propData);
				}
			}
		}


		/// <summary>
		/// Writes one Stage element per stage in collection order, each typed by the stage's
		/// runtime class; ReadStages rebuilds them in that order.
		/// </summary>
		protected static XObjectElement SaveStages(
            XObjectElement xStages,
            IReadOnlyObservableCollection<Stage> stages,
            XDocumentWithMetadata xDoc)
        {
            foreach (Stage stage in stages)
            {
                xStages.Add(stage.toXML(
                    new XObjectElement("Stage", stage.GetType()),
                    xDoc));
            }
            return xStages;
        }

        protected static XObjectElement SavePropertyLibrary(
            XObjectElement xPropertyLibrary,
            ReadOnlyCollection<PropertyData> propertyLibrary,
            XDocumentWithMetadata xDoc)
        {
            foreach (PropertyData propData in propertyLibrary)
            {
                XObjectElement xProperty = new XObjectElement(
                    "PropertyData", propData.GetType());
                // An empty FileLabel falls back to the full type name; for example, a class
                // MaterialData in namespace RS3 gives RS3.MaterialData, which ReadPropertyLibrary
                // accepts next to the display labels.
                if (propData.FileLabel == "")
                {
                    xProperty.ValueType = propData.GetType().ToString();
                }
                else
                {
                    // Properties labelled TunnelDesign are left out of the library;
                    // ReadPropertyLibrary also builds nothing for that label.
                    if (propData.FileLabel == "TunnelDesign")
                    {
                        continue;
                    }
                    xProperty.ValueType = propData.FileLabel;
                }
                xPropertyLibrary.Add(propData.toXML(xProperty, xDoc));
            }
            return xPropertyLibrary;
        }

        /// <summary>
        /// Gives the geometry path beside the project file; for example, model.rs3v3model gives
        /// model.rs3dgeom.
        /// </summary>
        public static string GetGeomFileLocation(string projectFileLocation)
        {
            return Path.ChangeExtension(projectFileLocation, "rs3dgeom");
        }

        /// <summary>
        /// Returns the .rs3dgeom path beside the project file. OpenProject calls it with
        /// fallback_to_rs3 true to get the loose-file default.
        /// </summary>
        public static string GetGeomFileLocation(string projectFileLocation, bool fallback_to_rs3)
        {
            string geom_loc = Path.ChangeExtension(
                projectFileLocation,
                "rs3dgeom");


            if (fallback_to_rs3 && !File.Exists(geom_loc))
            {
                geom_loc = Path.ChangeExtension(
                projectFileLocation,
                "rs3dgeom");

                if (!File.Exists(geom_loc))
                {
                    geom_loc = Path.ChangeExtension(
                    projectFileLocation,
                    "rs3dgeom");
                }
            }

            return geom_loc;
        }

        /// <summary>
        /// Gives the mesh path beside the project file; for example, model.rs3v3model gives
        /// model.rs3dmesh.
        /// </summary>
        public static string GetMeshFileLocation(string projectFileLocation)
        {
            return Path.ChangeExtension(projectFileLocation, "rs3dmesh");
        }

        /// <summary>
        /// Gives the display options path beside the project file, with the rs3display extension.
        /// </summary>
        public static string GetDisplayOptionsFileLocation(string projectFileLocation)
        {
            return Path.ChangeExtension(projectFileLocation, "rs3display");
        }

        /// <summary>
        /// Writes the reset-displacement flag, the number of stages, and one StageIDToReset item
        /// per stage holding its UID; two stages give StageIDToReset0 and StageIDToReset1. The
        /// items go straight into the element passed in, which SaveNonGeometricData passes as the
        /// project element.
        /// </summary>
        static void SaveResetDisplacementSetting(XObjectElement xSetting,
            XDocumentWithMetadata xDoc,
            ResetDisplacementsSetting setting)
        {
            xSetting.Add(new XObjectElement(
                "ResetDisplacementAfterStages",
                typeof(bool),
                setting.ResetDisplacementAfterStages));


            xSetting.Add(new XObjectElement(
                "NumStagesToReset",
                typeof(int),
                setting.StagesToReset.Count));

            int counter = 0;
            foreach(Stage s in setting.StagesToReset)
            {
                xSetting.Add(new XObjectElement(
                    string.Format("StageIDToReset{0}", counter),
                    typeof(string),
                    s.UID));
                counter++;
            }           
        }

        /// <summary>
        /// Reads back what SaveResetDisplacementSetting wrote, looking each UID up among the
        /// project's already-read stages. It is all or nothing: if any lookup gives BEFORE_FIRST or
        /// AFTER_LAST, the loop stops and neither the flag nor any stage is applied. Otherwise the
        /// flag is set and the stages are appended to StagesToReset. A missing flag item keeps the
        /// setting's current value, and a missing count reads no stages.
        /// </summary>
        static void ReadResetDisplacementSetting(XObjectElement xProject,
            RS3Project project,
            XDocumentWithMetadata xDoc)
        {
            ResetDisplacementsSetting setting = project.ResetDisplacementSetting;

            bool do_reset_disps = xProject.Item("ResetDisplacementAfterStages",
                setting.ResetDisplacementAfterStages);
            int num_stages_to_zero = 0;
            num_stages_to_zero = xProject.Item("NumStagesToReset",
				num_stages_to_zero);

            List<Stage> stagesToReset = new List<Stage>();
            bool hadIssue = false;
            for (int i = 0; i < num_stages_to_zero; i++)
            {
                string stageid = string.Empty;
				// A missing item leaves the empty string, which is passed to GetStage unchanged.
				stageid = xProject.Item(string.Format("StageIDToReset{0}", i), stageid);
                Stage s = project.GetStage(stageid);

                if (!IsStageValid(s))
                {
                    hadIssue = true;
                    break;
                }

                stagesToReset.Add(s);
            }

            if (!hadIssue)
            {
                setting.ResetDisplacementAfterStages = do_reset_disps;
                setting.StagesToReset.AddRange(stagesToReset);
            }
        }

        /// <summary>
        /// False only for the two sentinel stages, Stage.AFTER_LAST and Stage.BEFORE_FIRST.
        /// </summary>
        static bool IsStageValid(Stage stage)
        {
            return stage != Stage.AFTER_LAST &&
                stage != Stage.BEFORE_FIRST;
        }
	}
}
