/*
 * Writes a 2D planar section of a 3D project as an RS2 model text file, either as a plain .fea
 * file or as a .fea entry inside a .fez zip archive. Export selects the output form, then
 * WriteRS2ModelFile writes the sections of the file in a fixed order through the shared writer
 * `_fw`, which Export sets before any section writer runs. The section geometry and the
 * anisotropic surfaces are computed once, in the full constructor. Entities that cannot be carried
 * over are reported in IssuesSet as warnings, and the export carries on.
 */
using Alphaleonis.Win32.Filesystem;
using LORRAVIA;
using RS2Interop;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO.Compression;
using System.Linq;
using System.Windows;

namespace RS3
{
    public partial class PlanarSectionRS2Exporter : PlanarSectionExporter
    {
        /// <summary>
        /// Output path; its extension decides between the .fea and .fez forms, and an empty value
        /// makes Export stop at once.
        /// </summary>
        private string _filePath;
        private RS3Project _project;
        /// <summary>
        /// Each geometry node with its 2D contours in world space, computed once from the section
        /// data by the full constructor.
        /// </summary>
        private IDictionary<GeometryNode, List<PolygonWithHoles>> _geometryNodesWithContours;
        /// <summary>
        /// Shared writer used by every section writer; it is null until Export opens a stream, so a
        /// section writer must not be called before Export.
        /// </summary>
        private SimpleFileWriter _fw;
        private SingleSectionData _sectionData;

        private OrderedDictionary _piezoIndexDict = new OrderedDictionary();
        /// <summary>
        /// Only the contour entries whose node is one of the two anisotropic surface node types,
        /// filtered from the contours and kept for the anisotropic-surface section.
        /// </summary>
        private List<KeyValuePair<GeometryNode, List<PolygonWithHoles>>> _anisoSurfaces =
            new List<KeyValuePair<GeometryNode, List<PolygonWithHoles>>>();

        /// <summary>
        /// Collects warnings about content that is not exported; adding an issue never stops the
        /// export.
        /// </summary>
        public ImportExportIssuesSet IssuesSet { get; private set; } = new ImportExportIssuesSet();

        /// <summary>
        /// Leaves the project null and the path empty, so Export on an instance built this way
        /// returns false without writing anything.
        /// </summary>
        public PlanarSectionRS2Exporter(SingleSectionData sectionData)
        {
            _filePath = "";
            _project = null;
            _fw = null;
            _sectionData = sectionData;
        }

        public PlanarSectionRS2Exporter(String filePath, RS3Project project,
            Stage currentStage, SingleSectionData sectionData)
        {
            _filePath = filePath;
            _project = project;

            // The contours are built here, before the filter below, which reads from this
            // dictionary.
            _geometryNodesWithContours = sectionData.GeometryTo2DContoursInWorldSpace();

            _anisoSurfaces = _geometryNodesWithContours.Where((kv) =>
            {
                return kv.Key is AnisotropicSurfaceGeometryNode || kv.Key is AnisotropicSurfaceByLocationNode;
            }).ToList();

            _currentStage = currentStage;
            _sectionData = sectionData;
        }

        /// <summary>
        /// Returns false only when there is no project or path, or when WriteRS2ModelFile reports a
        /// failure. An extension other than exactly ".fea" or ".fez" matches neither branch, so no
        /// file is written.
        /// </summary>
        public bool Export()
        {
            if (_project == null || _filePath == "")
            {
                return false;
            }

            // The caller's culture is saved so that the finally block can put it back, even when a
            // writer throws. For example, with a German culture 1.5 would otherwise be written as
            // "1,5".
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // Pairs are written as "x, y" and split at the comma, so every number in the file
                // is written in the invariant culture (a point as the decimal separator) whatever
                // the machine's settings, and all numbers of the file agree.
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

                string ext = Path.GetExtension(_filePath);
                string fileName = Path.GetFileNameWithoutExtension(_filePath);
                // There are two options: either .fez by using zip or .fea
                if (ext == ".fea")
                {
                    // File.Create truncates an existing file, and the using block disposes the
                    // writer, flushing it, before Export returns.
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(File.Create(_filePath)))
                    {
                        _fw = new SimpleFileWriter(sw);
                        if (WriteRS2ModelFile() == false)
                            return false;
                    }
                }
                else if (ext == ".fez")
                {
                    // Using zip
                    String temp = Path.GetTempFileName();

                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(File.Create(temp)))
                    {
                        _fw = new SimpleFileWriter(sw);
                        if (WriteRS2ModelFile() == false)
                            return false;
                    }

                    // The archive holds a single entry, named after the output file with a .fea
                    // extension. For example, C:\a\model.fez contains model.fea.
                    using (System.IO.FileStream fw = File.Create(_filePath))
                    using (ZipArchive archive = new ZipArchive(fw, ZipArchiveMode.Create))
                        archive.CreateEntryFromFile(temp, fileName + ".fea");

                    // A failure to delete the temporary file is ignored, because the archive has
                    // already been written by then.
                    try
                    {
                        File.Delete(temp);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            return true;
        }


        /// <summary>
        /// The order of the calls is the order of the sections in the file, so a writer cannot be
        /// moved without moving its section. The non-short-circuit &amp; makes every writer run
        /// even after an earlier one returns false, and the result is true only if all of them
        /// succeed. The boundary points found first are handed to the groundwater grid, geometry
        /// and discrete-function writers.
        /// </summary>
        private bool WriteRS2ModelFile()
        {
            bool success = true;

            // Runs before anything is written, so the issues are recorded even if a later writer
            // fails.
            CheckForUnexportableEntities();

            List<Point> nodes;
            List<List<Point>> interior;

            GetExternalAndInternalBoundaries(out nodes, out interior);

            success = success & WriteModelDescription();

            WriteMaterialTypes();
            WriteElementTypes();

            success = success
                & WriteInterface()
                & WriteMaterialIndexing()
                & WriteMaterialProps()
                & WriteGroundWaterProps()
                & WriteBoltProps()
                & WriteJointProps()
                & WriteLinerProps()
                & WriteJointTypesIO()
                & WriteBeamTypesIO()
                & WriteBeamTypesIOStructural()
                & WriteBeamTypesIOComposites()
                & WriteFieldStress();

            WriteStageNames();
            WriteTimeUnitsAndStages();

            success = success
                & WriteGroundWaterSetup()
                & WriteDynamicSettings()
                & WritePiezoLines()
                & WriteGroundWaterGrid(nodes)
                & WriteMaterialsMesh()
                & WriteGeometryV6(nodes, interior);  // Should be 6 for now!

            WriteDiscreteFunctions(nodes);

            WriteShearNormalFunctions();

            WriteAnisotropicSurfaces();

            return success & WriteNewProjectSettings();
        }

        /// <summary>
        /// Adds at most one issue per entity kind, however many nodes of that kind exist. The mesh
        /// issue depends only on the project flag.
        /// </summary>
        private void CheckForUnexportableEntities()
        {
            if (_project.HasFEMesh)
            {
                IssuesSet.AddIssue("Mesh", "Section Exporter does not support exporting mesh, model must be re-meshed in RS2. This also means that mesh dependent elements such as restraints and boundary conditions cannot be exported.");
            }

            // Copies the graph nodes once, so the six type checks below all scan the same list.
            List<CAD3DNode> nodes = _project.GeomGraph.Nodes.ToList();
            if (nodes.Any((x) => { return x is BoltGeometryNode; }))
            {
                IssuesSet.AddIssue("Support", "Bolt placements will not be exported");
            }
            if (nodes.Any((x) => { return x is LinerGeometryNode; }))
            {
                IssuesSet.AddIssue("Support", "Liner placements will not be exported");
            }
            if (nodes.Any((x) => { return x is PFPGeometryNode; }))
            {
                IssuesSet.AddIssue("Support", "Pile placements will not be exported");
            }
            if (nodes.Any((x) => { return x is BeamGeometryNode; }))
            {
                IssuesSet.AddIssue("Support", "Beam placements will not be exported");
            }
            if (nodes.Any((x) => { return x is LoadGeometryNode; }))
            {
                IssuesSet.AddIssue("Loads", "Load placements will not be exported");
            }
            if (nodes.Any((x) => { return x is JointSurfaceGeometryNode; }))
            {
                IssuesSet.AddIssue("Joints", "Joint placements will not be exported");
            }

        }

        /// <summary>
        /// Discretizes the outer boundary and holes in place through the ref parameters, adds them
        /// to a mesher and meshes. It then reads the nodes back by index and each element's node
        /// indices, so that an index in an element refers to a position in `nodes`.
        /// </summary>
        private static void Mesh(ref List<Point> externalBoundary, ref List<List<Point>> interior, out List<Point> nodes, out List<List<int>> elements)
        {
            DiscretizationInterop discinterop = new DiscretizationInterop();

            discinterop.DiscretizePolygonUniformly(ref externalBoundary, ref interior, 2, 600);

            Phase2PropertyContourMeshInterop p2cmi = new Phase2PropertyContourMeshInterop();

            p2cmi.AddBoundariesToMesh(externalBoundary, interior, false);

            // The node and element queries below are only meaningful after this call.
            p2cmi.Mesh2d(1, 0);

            nodes = new List<Point>();
            int numnodes = p2cmi.GetNumNodes();

            System.Diagnostics.Debug.WriteLine("Number of Nodes is " + numnodes);
            for (int i = 0; i < numnodes; ++i)
            {
                double x = 0;
                double y = 0;
                p2cmi.GetNode(i, ref x, ref y);
                nodes.Add(new Point(x, y));
            }

            elements = new List<List<int>>();

            // Must come before the FastGetNumElements and FastGetElement calls in the loop.
            p2cmi.InitFastGetElement();
            for (int i = 0; i < p2cmi.FastGetNumElements(); ++i)
            {
                List<int> linearized = new List<int>();
                int j = 0;
                // Last element ignored to select only mid nodes
                p2cmi.FastGetElement(i, 0, ref j, ref linearized, false);
                elements.Add(linearized);
            }

            // Both interop objects are released only after all nodes and elements have been copied
            // into managed lists.
            p2cmi.Dispose();
            discinterop.Dispose();
        }

        /// <summary>
        /// Writes only the section header and a blank line, with no entries.
        /// </summary>
        private void WriteMaterialTypes()
        {
            _fw.WriteLine("material types:");
            _fw.Write("\n");
        }

        private void WriteElementTypes()
        {
            _fw.WriteLine("element types:");
            _fw.Write("\n");
        }

        /// <summary>
        /// Returns false for a null list, in which case nothing is written, not even the header.
        /// The header total is the full count of the list.
        /// </summary>
        private bool WriteNodes(List<Point> nodes)
        {

            if (nodes != null)
            {
                _fw.WriteLine(String.Format("nodes:  total: {0}", nodes.Count));
                for (int i = 4; i < nodes.Count; i++)
                {
                    // Coordinates use fixed-point format with 15 decimals, so no exponent notation
                    // appears.
                    _fw.WriteLine(String.Format("{0} x: {1:F15} y: {2:F15}", i, nodes[i].X, nodes[i].Y));
                }
                _fw.Write("\n");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false for a null list, in which case nothing is written. Every element that is
        /// written gets the same type name and the fixed material "rock1" with ID 1.
        /// </summary>
        private bool WriteElements(List<List<int>> elements)
        {
            if (elements != null)
            {
                _fw.WriteLine(String.Format("elements:  total: {0}", elements.Count));
                for (int i = 0; i < elements.Count; i++)
                {
                    // The number written for an element follows its position in the list plus one,
                    // so it stays in step with the list even when a shorter element is skipped.
                    int type = i + 1;
                    string elementtype = "lst_element";
                    List<int> element = elements[i];
                    // An element with fewer than 6 indices is skipped. Indices past the sixth are
                    // not written.
                    if (element.Count >= 6)
                    {
                        // Interleaves the first three indices with the next three. For example,
                        // [a,b,c,d,e,f] is written as [a,d,b,e,c,f].
                        string nodes = String.Format("[{0},{1},{2},{3},{4},{5}]", element[0], element[3], element[1], element[4], element[2], element[5]);
                        string material = "rock1";
                        int materialID = 1;
                        _fw.WriteLine(String.Format("{0} type: {1} nodes: {2} material: {3} materialID: {4}", type, elementtype, nodes, material, materialID));
                    }

                }
                _fw.Write("\n");
                return true;
            }
            return false;
        }

        private void WriteSprints()
        {
        }

        private void WritePorePressure()
        {
        }

        private void WriteStresses()
        {
        }

        private void WriteRestraints()
        {
        }

        /// <summary>
        /// Writes a fixed command block that dumps results, strains and the log to files with the
        /// listed extensions, then runs solve_SRF and quits.
        /// </summary>
        private void WriteSolve()
        {
            _fw.WriteLine("solve");
            _fw.WriteLine("");
            _fw.WriteLine("output to: \"*.r01\"");
            _fw.WriteLine("dump: results");
            _fw.WriteLine("");
            _fw.WriteLine("output to: \"*.u01\"");
            _fw.WriteLine("dump: strains");
            _fw.WriteLine("");
            _fw.WriteLine("output to: \"*.log\"");
            _fw.WriteLine("dump: log");
            _fw.WriteLine("");
            _fw.WriteLine("solve_SRF");
            _fw.WriteLine("");
            _fw.WriteLine("quit");
            _fw.WriteLine("");
        }

        /// <summary>
        /// Returns false without writing when `_fw` is not set. Otherwise it writes the header
        /// lines, then one Item per setting, taken from the project's analysis and
        /// strength-reduction settings or fixed, and ends with a blank line.
        /// </summary>
        private bool
        WriteModelDescription()
        {
            bool success = true;
            if (_fw == null)
                return false;

            _fw.WriteLine("model description:");
            _fw.WriteLine("version:");
            _fw.WriteLine(RS2_FILE_VERSION.ToString());
            _fw.WriteLine("title:");
            // A COUPLED_BIOT project is written as "uncoupled", and as coupled_uncoupled_option 1
            // further down. Every other method gives "solid" and 0.
            if (_project.AnalysisSetting.Method == AnalysisSettings.AnalysisMethod.COUPLED_BIOT)
            {
                _fw.Item("analysis", " uncoupled");
            }
            else
            {
                _fw.Item("analysis", " solid");
            }
            _fw.Item("method", " initial stiffness");
            _fw.Item("strain", " small");
            _fw.Item("displacement", "small");
            // Flags are written in the form each key uses: ON/OFF here, "1"/"0" for the
            // acceleration and tensile flags below.
            _fw.Item("strength_reduction_analysis", _project.SSRSetting.SRF_is_on ? "ON" : "OFF");
            _fw.Item("auto_SRF", _project.SSRSetting.SRF_auto ? "ON" : "OFF");
            _fw.Item("change_in_SRF", _project.SSRSetting.SRF_step_size);
            _fw.Item("initial_SRF", _project.SSRSetting.SRF_min);
            _fw.Item("final_SRF", _project.SSRSetting.SRF_max);
            // The iteration count is passed as a double, so it goes through the double overload of
            // Item.
            _fw.Item("maxiter_SRF", (double)_project.SSRSetting.SRF_iterations);
            _fw.Item("tolerance_SRF", _project.SSRSetting.SRF_tolerance);
            _fw.Item("delta_FS", _project.SSRSetting.SRF_delta_FOS);
            _fw.Item("accelerate_SRF", _project.SSRSetting.SRF_accelerate_advanced ? "1" : "0");
            _fw.Item("improveaccelerateSRF", _project.SSRSetting.SRF_accelerate ? "1" : "0");
            _fw.Item("tensilestrength_SRF", _project.SSRSetting.SRF_tensilestrength ? "1" : "0");
            _fw.Item("userdefined_SRF", 0);
            _fw.Item("convergencetype_SRF", (int)_project.SSRSetting.SRF_convergencetype);
            _fw.Item("CoupledSSR", _project.SSRSetting.SRF_coupled ? "1" : "0");
            _fw.Item("RFCunits", Units.GetName(_project.AnalysisSetting.Units.Unit_System));
            _fw.Item("brittleFailure", _project.AnalysisSetting.is_tensile_failure_shear_strehgth ? "1" : "0");
            _fw.Item("joint_stiffness_flag", "1");
            _fw.Item("joint_stiffness_factor", "0.01");
            _fw.Item("maxiter", _project.AnalysisSetting.Iterations);
            _fw.Item("tolerance", _project.AnalysisSetting.Tolerance);
            _fw.Item("precision", "0");
            _fw.Item("solvertype", "gauss elimination");
            _fw.Item("option", "plane strain");
            // The number of stages to be modelled. > 1 means staged. < 1 means no staging.
            _fw.Item("stages", _project.Stages.Count());
            _fw.Item("mesh", "no");
            _fw.Item("auto_liner_removal", "1");
            _fw.Item("use_effective_ratios", "0");
            int convergenceType = 0;
            // Only ABSOLUTE_ENERGY maps to 0. ABSOLUTE_FORCE_ENERGY, ABSOLUTE_FORCE and any other
            // value all map to 2.
            switch (_project.AnalysisSetting.Convergence)
            {
                case AnalysisSettings.ConvergenceCriteria.ABSOLUTE_FORCE_ENERGY:
                    convergenceType = 2;
                    break;
                case AnalysisSettings.ConvergenceCriteria.ABSOLUTE_ENERGY:
                    convergenceType = 0;
                    break;
                case AnalysisSettings.ConvergenceCriteria.ABSOLUTE_FORCE:
                    convergenceType = 2;
                    break;
                default:
                    convergenceType = 2;
                    break;
            }
            _fw.Item("convergence_criterion", convergenceType);
            _fw.Item("probability", "off");
            _fw.Item("probability_method", "PEM");
            _fw.Item("probability_num_samples", "1000");

            _fw.Item("hbtension", (_project.AnalysisSetting.is_tensile_failure_HoekBrown == true ? 1 : 0));
            _fw.Item("use_effective_stress", 0);
            if (_project.AnalysisSetting.Method == AnalysisSettings.AnalysisMethod.COUPLED_BIOT)
            {
                _fw.Item("coupled_uncoupled_option", "1");
            }
            else
            {
                _fw.Item("coupled_uncoupled_option", "0");
            }
            // 1 only for the LoadAdaptive load-step type, 0 for every other type.
            _fw.Item("use_autoload", _project.AnalysisSetting.load_step_type == AnalysisSettings.LoadStepType.LoadAdaptive ? 1 : 0);
            _fw.Item("min_iter", _project.AnalysisSetting.IterationsMin);
            _fw.Item("load_inc_initial", _project.AnalysisSetting.LoadIncrementInitial);
            _fw.Item("load_inc_min", _project.AnalysisSetting.LoadIncrementMin);
            _fw.Item("load_inc_max", _project.AnalysisSetting.LoadIncrementMax);
            _fw.Item("scale_up", _project.AnalysisSetting.ScaleForceIncrementUpVal);
            _fw.Item("scale_down", _project.AnalysisSetting.ScaleForceIncrementDownVal);
            _fw.Item("N_iter_tracked", _project.AnalysisSetting.IterationsTrackConvergence);
            _fw.Item("improve_yielded_stress", 0);
            _fw.Item("stopcalculationwhenfailed", "yes");
            _fw.Item("use_profile", 0);
            _fw.Write("\n");

            // The cutoff is not written, so when it is enabled the user is warned instead.
            if (_project.GWSetting.IsNegativePorePressureCutoff)
            {
                IssuesSet.AddIssue("Project Settings", "Negative Pore Pressure Parameters are not exported.");
            }
            return success;
        }

        /// <summary>
        /// Always returns true. The embedded "\n" together with WriteLine leaves a blank line after
        /// each entry.
        /// </summary>
        private bool
        WriteInterface()
        {
            _fw.WriteLine("interface:");
            _fw.WriteLine("Version 2.0 \n");

            _fw.WriteLine("program version:\n" + RS2_FILE_VERSION.ToString() + "\n");
            _fw.WriteLine("discretized: 0\n");
            _fw.WriteLine("geometry_was_cleaned: 0\n");

            return true;
        }

        /// <summary>
        /// Always returns true. The second line gives the item count of each library in a fixed
        /// order: materials, bolts, liners, interfaces, linings and the PFP library. For example,
        /// three materials and nothing else gives "3 0 0 0 0 0".
        /// </summary>
        private bool WriteMaterialIndexing()
        {
            _fw.WriteLine("material_indexing:");
            _fw.WriteLine("40 20 20 20 20 20\n");
            _fw.WriteLine("material_indexing_proper:");

            // Cast<PropertyData>() is needed for LINQ's Count() on the libraries and throws if an
            // item is not a PropertyData.
            _fw.WriteLine(String.Format("{0} {1} {2} {3} {4} {5}\n",
                    _project.MaterialsLibrary.Cast<PropertyData>().Count(),
                    _project.BoltPropsLibrary.Cast<PropertyData>().Count(),
                    _project.LinerLibrary.Cast<PropertyData>().Count(),
                    _project.InterfaceLibrary.Cast<PropertyData>().Count(),
                    _project.LiningLibrary.Cast<PropertyData>().Count(),
                    _project.PFPPropsLibrary.Cast<PropertyData>().Count()
                )
            );

            return true;
        }
    }
}
