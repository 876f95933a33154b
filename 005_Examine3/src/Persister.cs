/*
 * Loads and saves Examine3 projects and the solver input files kept beside them. OpenProject sends
 * an archive the archiver accepts to FileIOV2, and anything else to the legacy reader. The legacy
 * reader may unzip a zip-signed file into temporary model, geometry and mesh files, then reads the
 * model XML, the non-geometric data, the geometry, the mesh and the compute-valid flag, in that
 * order. On the save side the project goes through FileIOV2, while the compute helpers write
 * solver input with its CRC and valid flag next to a temporary base file and can copy that family
 * of files beside a chosen location. Most failures come back as text through out log parameters,
 * with a null or false result.
 */
using Examine3.IO;
using LORRAVIA;
using LORRAVIA.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EAlias = Alphaleonis.Win32.Filesystem;

namespace Examine3
{
    /// <summary>
    /// A set of static helpers on top of LORRAVIA.Persister; it keeps no instance state, and every
    /// method takes the project or the paths it works on.
    /// </summary>
    public class Persister : LORRAVIA.Persister
    {
        /// <summary>
        /// Used only when model XML has no version metadata. The Version item is read, or 2.007
        /// when it is absent, and the legacy reader then stores that value in the document's
        /// metadata.
        /// </summary>
        public static double ReadOldFileVersion(XObjectElement xProject)
        {
            return xProject.Item("Version", 2.007);
        }

        /// <summary>
        /// full_load only reaches the FileIOV2 path, because the legacy reader takes no such
        /// parameter. log is always assigned by whichever reader runs.
        /// </summary>
        public static Examine3Project OpenProject(
            string location, ILongActionHandler action_handler, out string log,
            NodeReader.SupplementaryData supplementary_data = null,
            bool full_load = false)
        {
            // Any location the archiver rejects, including a plain model file or a zip of loose
            // model files, goes to the legacy reader.
            if (!Archiver.is_valid_archive(location))
                return _legacy_load_project(location, action_handler, out log, supplementary_data);

            return FileIOV2.load(location, action_handler, out log, supplementary_data, full_load);
        }

        /// <summary>
        /// Returns null with a message in log on failure. It can also return a loaded project while
        /// log still holds a warning, such as the newer-version notice or a geometry report.
        /// </summary>
        [Obsolete]
        public static Examine3Project _legacy_load_project(string orig_file_loc, ILongActionHandler longActionHandler, out string log, NodeReader.SupplementaryData supplementaryData = null)
        {
            string proj_file_loc;
            string longActionLog;
            string geom_file_loc;
            string mesh_file_loc;

            // if there's an error, set it to this, then read it back. It makes it accessible within the bw.LongActionHandler
            log = null;
            // project starts non-null. The read delegate sets it to null to signal failure, and
            // whatever value is left after the long action is returned.
            Examine3Project project = null;

            {
                // initialize project
                project = new Examine3Project(orig_file_loc, false, false, longActionHandler, "");
                project.Title = project.getDefaultTitle();

                // A missing file returns straight away with a message, and no long action is
                // started.
                if (EAlias.File.Exists(orig_file_loc))
                {
                    // set initial values
                    proj_file_loc = orig_file_loc;
                    // The default paths are siblings of the original file, for example
                    // model.ex3model gives model.ex3dgeom and model.ex3dmesh. A zip archive
                    // replaces them with extracted paths below.
                    geom_file_loc = GetGeomFileLocation(orig_file_loc, true);
                    mesh_file_loc = GetMeshFileLocation(orig_file_loc);

                    // err_1 is passed by reference to every extraction, so the log message reports
                    // whatever error text the calls left in it.
                    if (RFCPersistence.has_zip_signature(orig_file_loc))
                    {
                        var err_1 = (string)null;
                        proj_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc, "ex3model", ref err_1);
                        // If the first extraction of the model file returns null, a second
                        // identical attempt is made before giving up.
                        if (proj_file_loc == null)
                            proj_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc, "ex3model", ref err_1);
                        // Geometry and mesh are extracted only once a model file was found.
                        if (proj_file_loc != null)
                        {
                            geom_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc, "ex3dgeom", ref err_1);
                            mesh_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc, "ex3dmesh", ref err_1);
                        }
                        // Only the model and geometry files are required here, so a null mesh path
                        // does not stop the load.
                        if (proj_file_loc == null || geom_file_loc == null)
                        {
                            log = $"Could not extract model and geometry files from this model archive:\n\n\"{orig_file_loc}\"" +
                                $"\n\nSystem returned error: {err_1}";
                            return null;
                        }

                        // The extracted paths are recorded on the project's TempFiles so the
                        // project keeps track of them after the load.
                        project.TempFiles.Add(proj_file_loc);
                        project.TempFiles.Add(geom_file_loc);
                        project.TempFiles.Add(mesh_file_loc);
                    }

                    project.LongActionHandler.SetupLongAction("Reading File");

                    // C# does not allow an out parameter inside an anonymous method, so messages
                    // collect in this captured local and are copied to log after DoLongAction
                    // returns.
                    longActionLog = null;

                    project.LongActionHandler.DoLongAction(delegate (object sender, System.ComponentModel.DoWorkEventArgs e)
                    {
                        RFCBackgroundWorker bw = (RFCBackgroundWorker)sender;
                        // The whole read, KeepAlive calls included, runs inside the delegate given
                        // to ExecOnGUI. The worker delegate does nothing else.
                        bw.LongActionHandler.ExecOnGUI(delegate ()
                        {
                            XDocumentWithMetadata xDoc = new XDocumentWithMetadata();
                            System.Xml.Linq.XDocument xDocOld = null;
                            XObjectElement xProject = null;

                            try
                            {
                                string err;
                                // The metadata-aware loader is tried first. A null result means
                                // the file is not in that format, so it is loaded again as a plain
                                // XDocument. An exception from either load logs the path and nulls
                                // project.
                                xProject = xDoc.Load(proj_file_loc, out err);
                                if (xProject == null)
                                {
                                    xDocOld = System.Xml.Linq.XDocument.Load(proj_file_loc);
                                }
                            }
                            catch (Exception ex)
                            {
                                longActionLog = $"Could not read \"{proj_file_loc}\"" +
                                    $"\n\nSystem returned the following error:\n{ex.Message}";
                                project = null;
                            }
                            // Nothing more is read unless one of the two parses produced a
                            // document.
                            if (xProject != null || xDocOld != null)
                            {
                                if (project != null)
                                {
                                    if (xProject == null) {
                                        // An old-format file must have an Examine3Project root
                                        // element. Otherwise xProject stays null and the file is
                                        // reported as invalid.
                                        var x_proj = xDocOld?.Element("Examine3Project");
                                        if (x_proj != null)
                                            xProject = new XObjectElement(x_proj);
                                    }

                                    // find project object type
                                    if (xProject == null)
                                    {
                                        longActionLog = $"File \"{proj_file_loc}\" is not a valid file";
                                        project = null;
                                    }
                                    if (project != null)
                                    {
                                        double file_ver;

                                        // New files carry their version in metadata. Old files
                                        // take the Version item, and that value is written into
                                        // xDoc's metadata, so xDoc reports a version from here on
                                        // in either case.
                                        if (xDocOld == null)
                                        {
                                            // New save type
                                            file_ver = xDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");
                                        }
                                        else
                                        {
                                            file_ver = ReadOldFileVersion(xProject);
                                            // Upgrade the old file
                                            xDoc.addVersionMetadata("EXAMINE3_FILE_VERSION", file_ver);
                                        }
                                        // The version the file was written with is recorded on the
                                        // project before the newer-version check.
                                        project.file_saved_version = file_ver;
                                        // The comparison is strict. A file at 1.025 passes
                                        // silently, while 1.030 sets the warning. The warning only
                                        // goes into the log and loading continues; later reports
                                        // are appended after it.
                                        if (file_ver > 1.025)
                                            longActionLog = $"File \"{orig_file_loc}\" was written with a newer version of Examine3.\n\nFile Version: {file_ver:F3}" +
                                                $"\nApplication Version: {1.025:F3}\n\nProceeding with reading it might" +
                                                $" result in some properties missing or application crashing in the worst case. " +
                                                $"Please open with the newer version of the program.";

                                        try
                                        {
                                            // The static hadIssue flag is cleared both before and
                                            // after the non-geometric read, so it holds no state
                                            // from this read once the call returns.
                                            XObjectElement.hadIssue = false;
                                            ReadNonGeometricData(xProject, project, xDoc);
                                            XObjectElement.hadIssue = false;

                                            // KeepAlive is called between each phase of the load:
                                            // after the non-geometric data, after the geometry and
                                            // after the mesh.
                                            bw.LongActionHandler.KeepAlive(1000);

                                            NodeReader nodeReader = null;
                                            nodeReader = new Examine3NodeReader(project);
                                            string report;
                                            // A failed geometry read nulls project, but its report
                                            // is still merged into the log below. Supplementary
                                            // data is requested only after a successful read and
                                            // only when the caller supplied a container.
                                            if (!nodeReader.ReadGeometryNodes(geom_file_loc, out report))
                                                project = null;
                                            else
                                            {
                                                if (supplementaryData != null)
                                                    nodeReader.getSupplementaryData(supplementaryData);
                                            }

                                            // Messages are joined with Environment.NewLine, so a
                                            // version warning and a geometry report both appear,
                                            // in that order.
                                            if (!String.IsNullOrEmpty(report))
                                            {
                                                if (String.IsNullOrEmpty(longActionLog))
                                                    longActionLog = report;
                                                else
                                                    longActionLog += Environment.NewLine + report;
                                            }
                                            bw.LongActionHandler.KeepAlive(1000);

                                            // The mesh, the compute flag and notifyAfterLoad run
                                            // only after the geometry succeeded. The text in
                                            // err_notify is not added to the log.
                                            if (project != null)
                                            {
                                                (nodeReader as Examine3NodeReader).ReadMesh(mesh_file_loc);

                                                bw.LongActionHandler.KeepAlive(1000);

                                                // Read the Solver status
                                                project.IsComputeFileValid = LoadComputeFileValidFlag(EAlias.Path.ChangeExtension(orig_file_loc, "ex3compute"));

                                                string err_notify;
                                                project.notifyAfterLoad(out err_notify);

                                                bw.LongActionHandler.KeepAlive(1000);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // An exception from any phase inside this try is
                                            // appended to existing messages rather than replacing
                                            // them, and the project is dropped.
                                            var read_err = $"Could not read \"{orig_file_loc}\"" +
                                                $"\n\nSystem returned the following error:\n{ex.Message}";
                                            if (String.IsNullOrEmpty(longActionLog))
                                                longActionLog = read_err;
                                            else
                                                longActionLog += Environment.NewLine + read_err;
                                            project = null;
                                        }
                                    }
                                }
                            }
                        });
                    }, null);

                    // log is overwritten only when something was recorded, so a clean load leaves
                    // it null.
                    if (longActionLog != null)
                        log = longActionLog;
                }
                else 
                {
                    log = $"Could not read \"{orig_file_loc}\"" +
                                $"\n\nFile no longer exists";
                    return null;
                }
                return project;
            }
        }


        /// <summary>
        /// Same lookup as ReadOldFileVersion, but with 1.0 as the default when the Version item is
        /// missing.
        /// </summary>
        public static double ReadFileVersion(XObjectElement xProject)
        {
            return xProject.Item("Version", 1.0);
        }

        /// <summary>
        /// Builds an Examine3Stage from each child element and appends it to the caller's list.
        /// Unlike ReadStages, it does not add the stages to the project.
        /// </summary>
        public static void ReadStageData(XObjectElement xStages, Examine3Project project, XDocumentWithMetadata xDoc, List<Stage> stagelist)
        {
            foreach (XObjectElement xStage in xStages.ObjectElements())
            {
                Stage stage = new Examine3Stage("", "");
                stage.fromXML(xStage, xDoc);
                stagelist.Add(stage);
            }
        }


        /// <summary>
        /// Create a new PropertyData consistent with the type passed in, and copies new data to it
        /// Read method is assumed to come after the read stagelists
        /// </summary>
        public static PropertyData ImportProperty(PropertyData n_prop, Examine3Project project, IReadOnlyList<Stage> n_stagelist)
        {
            PropertyData prop = null;

            var units = project.Units;

            // Only Material, Load and Joint are handled. Each starts with defaults for the target
            // project's units, and any other PropertyType leaves prop null, so the method returns
            // null.
            switch (n_prop.PropertyType)
            {
                case "Material":

                    prop = new MaterialData(project);
                    (prop as MaterialData).restoreDefaults(project.AnalysisSetting.Units);

                    break;

                case "Load":

                    prop = new Examine3LoadConditions(project);
                    (prop as Examine3LoadConditions).restoreDefaults(project.AnalysisSetting.Units);

                    break;

                case "Joint":

                    var joint = new JointData();
                    prop = joint;
                    joint.RestoreDefaults(project.AnalysisSetting.Units);

                    break;
            }

            if (prop != null)
            {

                // A material is rebuilt with fromDifferentProject against n_stagelist, which the
                // caller supplies. Load and Joint properties copy their values with copyFrom on
                // top of the defaults.
                if (n_prop.PropertyType == "Material")
                {
                    var mdata = (MaterialData)prop;
                        mdata.fromDifferentProject((MaterialData)n_prop, n_stagelist);
                    prop = mdata;
                }
                else
                    prop.copyFrom(n_prop);
            }

            return prop;
        }

        /// <summary>
        /// Stages are added to the project before the property library is read, so the properties'
        /// fromXML calls run with the project's stages already present. The settings and groups are
        /// read afterwards.
        /// </summary>
        public static void ReadNonGeometricData(XObjectElement xProject, Examine3Project project, XDocumentWithMetadata xDoc)
        {
            Dictionary<string, Object> projectMetadata = new Dictionary<string, Object>(); // temporary metadata reader
            
            ReadStages(xProject.ObjectElement("Stages"), project, xDoc);

            // When LastSaveTime is absent, the current time is used, so such a file reports the
            // moment it was loaded as its save time.
            long curr_val = DateTime.Now.ToFileTime();
            curr_val = xProject.Item("LastSaveTime", curr_val);
            project.LastFileSaveTime = DateTime.FromFileTime(curr_val);

            ReadPropertyLibrary(xProject.ObjectElement("PropertyLibrary"), project, xDoc);

            project.AnalysisSetting.fromXML(xProject.ObjectElement("AnalysisSettings"), xDoc);
            project.ResultsToUse.fromXML(xProject.ObjectElement("ResultsToUse"), xDoc);

            project.DescriptionSetting.fromXML(xProject.ObjectElement("DescriptionSetting"), xDoc);
            project.MeshSetting.fromXML(xProject.ObjectElement("MeshSettings"), xDoc);
            project.FldStress.fromXML(xProject.ObjectElement("FieldStress"), xDoc);
            project.SeismicLoad.fromXML(xProject.ObjectElement("SeismicLoad"), xDoc);
            ReadGroupInformation(xProject.ObjectElement("GroupDefinitions"), project, xDoc);
        }

        /// <summary>
        /// Removes un-needed visible geometry nodes
        /// </summary>
        public static void RemoveGarbage(Examine3Project project)
        {
            // Remove all visible nodes with no children
            List<PrimitiveGeomNode> remList = new List<PrimitiveGeomNode>();
            // Candidates are collected first and removed in a second loop, so the graph is not
            // changed while its enumerator is running.
            foreach (GeometryNode node in project.GeomGraph.GeometryNodeEnumerator)
            {
                if (node is PrimitiveGeomNode)
                {
                    PrimitiveGeomNode primNode = node as PrimitiveGeomNode;
                    // A node is removed only if it has no children and its
                    // hide_from_visibility_tree flag is set. Both conditions must hold.
                    if (primNode.Children.Count == 0 && primNode.hide_from_visibility_tree) remList.Add(primNode);
                }
            }

            foreach (PrimitiveGeomNode remNode in remList)
            {
                // The node's surface imprint is removed before its subtree is taken out of the
                // graph.
                project.GeomGraph.removeSurfaceImprintWritable(remNode);
                project.GeomGraph.removeSubTreeFromGraph(remNode);
            }
        }

        public static uint GetTempCRC(Examine3Project project)
        {
            // UInt32.MaxValue means "no usable CRC". It is returned when no temp base file exists
            // or when the CRC file cannot be opened or parsed. A missing CRC file gives 0 instead.
            if (project.TempBaseFile == null) return UInt32.MaxValue;
            TemporaryPersistence.getTemporaryDirectory();

            // ChangeExtension replaces only the last extension. For example, C:\t\abc.ex3compute
            // becomes C:\t\abc.ex3compute.crc.
            string crcFile = EAlias.Path.ChangeExtension(project.TempBaseFile, "ex3compute.crc");

            UInt32 storedCRC = 0;
            if (EAlias.File.Exists(crcFile))
            {
                try
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(EAlias.File.Open(crcFile, System.IO.FileMode.Open)))
                    {
                        // The whole file is expected to be one decimal number. Any other content
                        // throws, and the method returns MaxValue.
                        storedCRC = Convert.ToUInt32(sr.ReadToEnd());
                    }
                }
                catch (Exception)
                {
                    // Error
                    return UInt32.MaxValue;
                }
            }
            return storedCRC;
        }

        public static bool SaveTempCompute(Examine3Project project, out string log)
        {
            log = null;
            
            string name = project.Title;

            TemporaryPersistence.getTemporaryDirectory();


            var compute_file = (string) null;
            // The first call creates a temp file named after the project title and stores it in
            // TempBaseFile. Later calls, GetTempCRC and SaveComputeFromTemp then all use that same
            // base, even if this save fails.
            if (project.TempBaseFile != null)
                compute_file = project.TempBaseFile;
            else
            {
                compute_file = TemporaryPersistence.get_temp_file(name, "ex3compute");
                project.TempBaseFile = compute_file;
            }

            // Get the other temporary file locations
            string crcFile = EAlias.Path.ChangeExtension(compute_file, "ex3compute.crc");
            // These sibling paths are built so they can be registered with the project along with
            // the compute file.
            string validFile = EAlias.Path.ChangeExtension(compute_file, "ex3compute.valid");
            // Add another file for the pile helper files
            string compHelperFile = EAlias.Path.ChangeExtension(compute_file, "ex3comphelper");

            // Save the compute file
            var valid = SaveComputeFile(project, compute_file, out log);
            
            // The four paths are added to TempFiles only after a successful save.
            if (valid)
            {
                project.TempFiles.Add(compute_file);
                project.TempFiles.Add(crcFile);
                project.TempFiles.Add(validFile);
                project.TempFiles.Add(compHelperFile);
            }

            return valid;
        }

        /// <summary>
        /// Copies the temporary compute file family next to loc. It returns false with a null log
        /// when no temp base exists, so the caller has to save by another route.
        /// </summary>
        public static bool SaveComputeFromTemp(Examine3Project project, string loc, out string log)
        {


            // Get the denoted compute file location
            // base temp file location
            string temp_path = project.TempBaseFile;
            bool valid = false;


            // if there's an error, set it to this, then read it back. It makes it accessible within the bw.LongActionHandler
            log = null;

            if (project.TempBaseFile == null)
            {
                // No temp files yet, save through "old method"
                return false;
            }


            string temp_dir = EAlias.Path.GetDirectoryName(temp_path);
            string temp_name = EAlias.Path.GetFileNameWithoutExtension(temp_path);
            string loc_dir = EAlias.Path.GetDirectoryName(loc);
            string loc_name = EAlias.Path.GetFileNameWithoutExtension(loc);

            try
            {
                // Get a list of the files in directory, copy them as required
                var temp_files = System.Linq.Enumerable.ToList(EAlias.Directory.EnumerateFiles(temp_dir, temp_name + ".*"));
                foreach (string tfile_loc in temp_files)
                {
                    // For each one extract the suffix. The first file will be "ex3compute", so everything else is in the suffix
                    // Create a location for the current folder
                    string tfile_name = EAlias.Path.GetFileName(tfile_loc).Remove(0, temp_name.Length);
                    string cfile_loc = loc_dir + EAlias.Path.DirectorySeparatorChar + loc_name + tfile_name;

                    // An existing target is deleted and then overwritten. If an exception occurs
                    // partway through, files already copied stay in place, and the method returns
                    // false with the exception message.
                    if (EAlias.File.Exists(cfile_loc)) EAlias.File.Delete(cfile_loc);
                    EAlias.File.Copy(tfile_loc, cfile_loc, true);
                }
                valid = true;
            }
            catch (Exception ex)
            {
                log = ex.Message;
                return false;
            }
            return valid;
        }

        public static bool SaveProject(Examine3Project project, string tmp_location, string new_location, out string log)
        {
            // The save goes to new_location through FileIOV2.save_overwrite, and its tuple is
            // unpacked into the result and the log.
            var rc = FileIOV2.save_overwrite(new_location, project);
            bool valid = rc.Item1;
            string log_out = rc.Item2;

            log = log_out;
            return valid;
        }

        /// <summary>
        /// Removes garbage nodes first, so pruned geometry is never written. It then writes the
        /// model XML, the geometry file, and either the mesh file or a deletion of the old one.
        /// Returns true only if all of this ran.
        /// </summary>
        [Obsolete]
        static bool _legacy_save_project(Examine3Project project, string tempLoc, string newLoc, out string log)
        {
            bool valid = false;

            RemoveGarbage(project);

            // if there's an error, set it to this, then read it back. It makes it accessible within the bw.LongActionHandler
            log = null;

            // The file is created, or truncated if it exists, and closed at once so that its
            // attributes can be checked.
            using (var tempStream = EAlias.File.Create(tempLoc))
            {
                tempStream.Close();
                // For a read-only target nothing is written, and the method returns false with log
                // still null.
                if (!EAlias.File.GetAttributes(tempLoc).HasFlag(System.IO.FileAttributes.ReadOnly))
                {
                    XDocumentWithMetadata xDoc = new XDocumentWithMetadata();
                    // The executable's product version goes into the metadata beside the file
                    // version numbers.
                    string major_version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;
                    xDoc.Metadata.Add("EXAMINE3_ASSEMBLY_VERSION", major_version);

                    // Project XML formation
                    XObjectElement xProject = SaveNonGeometricData(xDoc, new XObjectElement("Examine3Project", typeof(Examine3Project)), project);

                    // XML File save
                    xDoc.Save(tempLoc, xProject, out log);

                    // Geometry and Mesh File save
                    NodeWriter nodeWriter = new Examine3NodeWriter(project);
                    nodeWriter.SaveGeometryNodes(GetGeomFileLocation(tempLoc, false));

                    // With no mesh, any mesh file already beside the temp location is deleted, so
                    // a stale mesh is not paired with the new geometry.
                    if (!project.Examine3ModelGraph.DoesMeshExist)
                    {
                        EAlias.File.Delete(GetMeshFileLocation(tempLoc));
                    }
                    else
                    {
                        var mesh_file = GetMeshFileLocation(tempLoc);

                        (nodeWriter as Examine3NodeWriter).SaveMeshNodes(mesh_file);
                    }

                    // Update the project version number
                    project.file_saved_version = 1.025;

                    // Update the Solver status if saving with original filename
                    if (project.Location == newLoc) SaveComputeFileValidFlag(EAlias.Path.ChangeExtension(project.Location, "ex3compute"), project.IsComputeFileValid);

                    valid = true;
                }
            }

            return valid;
        }

        /// <summary>
        /// Whatever extension loc has is replaced, so the solver input is written to its ex3compute
        /// and ex3comphelper siblings. The CRC and valid flag are written only after the writer
        /// returns without throwing.
        /// </summary>
        public static bool SaveComputeFile(Examine3Project project, string loc, out string log)
        {
            bool valid = false;

            // if there's an error, set it to this, then read it back. It makes it accessible within the bw.LongActionHandler
            log = null;
            // The thread's culture is saved here and restored in finally, whether the save
            // succeeds or throws.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;

            try
            {
                // Save the Solver input
                string computeFileLoc = EAlias.Path.ChangeExtension(loc, "ex3compute");
                string computeHelperFileLoc = EAlias.Path.ChangeExtension(loc, "ex3comphelper");
                Ex3ComputeFileWriter CFwriter = new Ex3ComputeFileWriter(computeFileLoc, computeHelperFileLoc, project);
                // The engine reads numbers with a point as the decimal separator, so the files are
                // written in the invariant culture whatever the machine's settings.
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                CFwriter.SaveComputeFile(out log);

                // Write the save information for solver results invalidation checks
                SaveComputeFileCRC(computeFileLoc);

                // Write the Solver status
                SaveComputeFileValidFlag(computeFileLoc, true);

                valid = true;
            }
            catch (Exception ex)
            {
                valid = false;

                System.Diagnostics.StackTrace exTrace = new System.Diagnostics.StackTrace(ex, true);
                // Up to five stack-frame line numbers are gathered for the message, starting from
                // the outermost frame. The loop stops before frame 0, so the throwing frame is not
                // included, and frames without debug symbols report 0.
                string szLineNumFromStack = "Lines from stack: ";
                int count = 5;
                for (int i = exTrace.FrameCount - 1; i > 0; i--)
                {
                    System.Diagnostics.StackFrame sf = exTrace.GetFrame(i);
                    szLineNumFromStack += sf.GetFileLineNumber().ToString();
                    count--;
                    if (count == 0) break;
                    if (i > 0) szLineNumFromStack += ", ";
                }

                // On failure the log holds the exception message and the gathered line numbers,
                // replacing anything the writer put there.
                log = "Error saving compute file.\n\n\"" + ex.Message + "\"\n" + szLineNumFromStack;
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            return valid;
        }


        /// <summary>
        /// The project's LastFileSaveTime is set before anything is written, so the project shows
        /// the new time even if the caller's save later fails. ReadNonGeometricData reads the same
        /// child names but does not read StageCount or PropertyCount; it enumerates the elements
        /// instead.
        /// </summary>
        public static XObjectElement SaveNonGeometricData(
            XDocumentWithMetadata xDoc, XObjectElement xProject, Examine3Project project
            )
        {
            Dictionary<string, Object> projectMetadata = new Dictionary<string, Object>(); // temporary metadata writer
            project.LastFileSaveTime = DateTime.Now;

            // These three version labels go into the document metadata. The legacy reader compares
            // EXAMINE3_FILE_VERSION against 1.025.
            xDoc.addVersionMetadata("EXAMINE3_FILE_VERSION", 1.025);
            xDoc.addVersionMetadata("RFC_CAD_MODEL_VERSION_LABEL", 3.0);
            xDoc.addVersionMetadata("MESH_REFINEMENT_VERSION_LABEL", 1.001);

            // XML HANDLING BEGINS HERE
            xProject.Add(new XObjectElement("StageCount", typeof(Int32), project.Stages.Count));
            xProject.Add(new XObjectElement("LastSaveTime", typeof(Int64), project.LastFileSaveTime.ToFileTime()));

            xProject.Add(SaveStages(new XObjectElement("Stages", typeof(ReadOnlyObservableCollection<Stage>)), project.Stages, xDoc));

            xProject.Add(new XObjectElement("PropertyCount", typeof(Int32), project.PropertyLibrary.Count));
            xProject.Add(SavePropertyLibrary(new XObjectElement("PropertyLibrary", typeof(ReadOnlyCollection<PropertyData>)), project.PropertyLibrary, xDoc));

            xProject.Add(project.AnalysisSetting.toXML(new XObjectElement("AnalysisSettings", typeof(AnalysisSettings)), xDoc));
            xProject.Add(project.ResultsToUse.toXML(new XObjectElement("ResultsToUse", typeof(ResultsDataTypesSettings)), xDoc));

            xProject.Add(project.DescriptionSetting.toXML(new XObjectElement("DescriptionSetting", typeof(DescriptionSettings)), xDoc));
            xProject.Add(project.MeshSetting.toXML(new XObjectElement("MeshSettings", typeof(MeshSettings)), xDoc));
            xProject.Add(project.FldStress.toXML(new XObjectElement("FieldStress", typeof(FieldStress)), xDoc));
            xProject.Add(project.SeismicLoad.toXML(new XObjectElement("SeismicLoad", typeof(Examine3SeismicLoading)), xDoc));
            xProject.Add(SaveGroupInformation(new XObjectElement("GroupDefinitions", typeof(System.Collections.ObjectModel.ObservableCollection<GroupModel>)), project, xDoc));

            return xProject;
        }

        protected static void ReadStages(XObjectElement xStages, Examine3Project project, XDocumentWithMetadata xDoc)
        {
            // Stages are created in document order and added to the project through addStage.
            foreach (XObjectElement xStage in xStages.ObjectElements())
            {
                Stage stage = new Examine3Stage("", "");
                stage.fromXML(xStage, xDoc);
                project.addStage(stage);
            }
        }

        /// <summary>
        /// The property library is read in two passes over the same elements. The first pass
        /// creates every supported type except lining and pile properties. The second creates only
        /// those, so they are built after all other properties are already in the project. An
        /// unknown ValueType is skipped silently, and each case accepts both display labels and
        /// type names.
        /// </summary>
        protected static void ReadPropertyLibrary(XObjectElement xPropertyLibrary, Examine3Project project, XDocumentWithMetadata xDoc)
        {
            foreach (XObjectElement xPropertyData in xPropertyLibrary.ObjectElements())
            {
                PropertyData propData = null;
                switch (xPropertyData.ValueType)
                {
                    case "Material Property":
                    case "Examine3.MaterialData":
                        // Types that need unit defaults get restoreDefaults with the project's
                        // units before fromXML reads the element.
                        propData = new MaterialData(project);
                        (propData as MaterialData).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "Liner Layer Property":
                    case "Examine3.LinerLayerData":
                        propData = new LinerLayerData(project);
                        (propData as LinerLayerData).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "Displacement Property":
                    case "Examine3.DisplacementData":
                    case "Examine3.DisplacementConditions":
                        propData = new DisplacementData(project);
                        break;
                    case "Load Property":
                    case "Examine3.LoadConditions":
                        propData = new Examine3LoadConditions(project);
                        (propData as Examine3LoadConditions).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "Liner Interface Property":
                    case "Interface Property":
                    case "Examine3.InterfaceData":
                        propData = new InterfaceData(project);
                        (propData as InterfaceData).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "Beam Property":
                    case "Examine3.BeamData":
                        propData = new BeamData(project);
                        (propData as BeamData).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "Water Surface":
                    case "RFC.WaterSurfaceData":
                        propData = new WaterSurfaceData();
                        break;
                    case "Water Surface By Location":
                    case "RFC.WaterSurfaceByLocationData":
                    case "Water Table Surface By Location":
                        propData = new WaterSurfaceByLocationData();
                        break;
                    case "PWP Point Set":
                    case "RFC.PWPPointSetData":
                        propData = new PWPPointSetData();
                        break;
                    case "Discharge Section":
                    case "RFC.DischargeSectionData":
                        propData = new DischargeSectionData();
                        break;
                    case "MeshRefinementParameters":
                        propData = new MeshRefinementSettings(-1.0, 2.0, MeshRefinementSettings.DistributionType.OFFSET, -1.0, MeshRefinementSettings.MetricType.RELATIVE); // Placeholder Data as we don't save data related to this properly yet.
                        break;
                    case "Anisotropic Surface":
                        propData = new AnisotropicSurfaceData(project);
                        break;
                    case "Anisotropic Surface By Location":
                        propData = new AnisotropicSurfaceByLocationData(project);
                        break;
                    case "Joint Property":
                        propData = new JointData();
                        break;
                    case "Liner BC Property":
                        propData = new LinerBCData(project);
                        break;
                    case "Single Section Data":
                        propData = new SingleSectionData();
                        break;
                }

                if (propData != null)
                {
                    propData.fromXML(xPropertyData, xDoc);
                    project.AddPropertyData(propData);
                }
            }
            // The second pass, for lining and pile properties only.
            foreach (XObjectElement xPropertyData in xPropertyLibrary.ObjectElements())
            {
                PropertyData propData = null;
                switch (xPropertyData.ValueType)
                {
                    case "Liner Property":
                    case "Lining Property":
                    case "Examine3.LinerData":
                    case "Examine3.LiningData":
                        propData = new LiningData(project);
                        break;
                    case "Pile and Forepole Property":
                    case "Examine3.PFPData":
                        propData = new PFPData(project);
                        break;
                }

                if (propData != null)
                {
                    propData.fromXML(xPropertyData, xDoc);
                    project.AddPropertyData(propData);
                }
            }
        }

        protected static XObjectElement SaveStages(XObjectElement xStages, IReadOnlyObservableCollection<Stage> stages, XDocumentWithMetadata xDoc)
        {
            foreach (Stage stage in stages)
            {
                // Each stage element is named Stage and records the stage's runtime type.
                xStages.Add(stage.toXML(new XObjectElement("Stage", stage.GetType()), xDoc));
            }
            return xStages;
        }

        protected static XObjectElement SavePropertyLibrary(XObjectElement xPropertyLibrary, ReadOnlyCollection<PropertyData> propertyLibrary, XDocumentWithMetadata xDoc)
        {
            foreach (PropertyData propData in propertyLibrary)
            {
                XObjectElement xPropData = new XObjectElement("PropertyData", propData.GetType());

                // Put a custom label if it isn't an ex3 or legacy examine type
                if (propData.FileLabel == "")
                {
                    xPropData.ValueType = propData.GetType().ToString();
                }
                else
                {
                    xPropData.ValueType = propData.FileLabel;
                }
                xPropertyLibrary.Add(propData.toXML(xPropData, xDoc));
            }
            return xPropertyLibrary;
        }

        public static string GetGeomFileLocation(string projectFileLocation)
        {
            // Returns the .ex3dgeom sibling; for example, C:\p\m.ex3model gives C:\p\m.ex3dgeom.
            return EAlias.Path.ChangeExtension(projectFileLocation, "ex3dgeom");
        }
        public static string GetGeomFileLocation(string projectFileLocation, bool fallback_to_examine3)
        {
            // Every branch computes the same .ex3dgeom sibling, so the result equals the
            // one-argument overload. The fallback only adds File.Exists checks.
            var preferred_loc = EAlias.Path.ChangeExtension(projectFileLocation, "ex3dgeom");
            if (fallback_to_examine3 && !EAlias.File.Exists(preferred_loc))
            {
                preferred_loc = EAlias.Path.ChangeExtension(projectFileLocation, "ex3dgeom"); 
                if (!EAlias.File.Exists(preferred_loc))
                    preferred_loc = EAlias.Path.ChangeExtension(projectFileLocation, "ex3dgeom");
            }

            return preferred_loc;
        }

        public static string GetMeshFileLocation(string projectFileLocation)
        {
            // Returns the .ex3dmesh sibling, which the legacy load and save both use.
            return EAlias.Path.ChangeExtension(projectFileLocation, "ex3dmesh");
        }

        public static string GetDisplayOptionsFileLocation(string projectFileLocation)
        {
            // Returns the .ex3display sibling of the project file.
            return EAlias.Path.ChangeExtension(projectFileLocation, "ex3display");
        }
    }
}
