/*
 * Turns the project's section planes into one zipped multi-scenario package. The constructor
 * stores the export options, fills two name-to-code lookup tables, and picks the groundwater
 * method and water grid used by most materials. ExportMultiScenarioFile drives the export in a
 * fixed order: properties file, manager file, one scenario file per section (plus a block-model
 * file when blocks exist), then the zip. The properties step first builds per-section copies of
 * discrete-function materials and gives each generalized anisotropic function a unique name. It
 * stores those results in the instance's list and lookup fields, which the writers that run after
 * it can read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slide3
{
    public partial class PlanarSectionSlideExporter : LORRAVIA.PlanarSectionExporter
    {
        /// <summary>
        /// Each flag is a distinct power of two, so several can be OR-ed into one Int64 mask and
        /// tested separately with a bitwise AND.
        /// </summary>
        private const Int64 SL_METHOD_NONE = 0x00;
        private const Int64 SL_ORDINARY = 0x01;
        private const Int64 SL_BISHOP = 0x02;
        private const Int64 SL_JANBU = 0x04;
        private const Int64 SL_SPENCER = 0x08;
        private const Int64 SL_CORP1 = 0x10;
        private const Int64 SL_CORP2 = 0x20;
        private const Int64 SL_LOWE = 0x40;
        private const Int64 SL_GLE = 0x80;
        private const Int64 SL_JANBU_CORRECTED = 0x100;
        private const Int64 SL_SARMA = 0x200;

        /// <summary>
        /// A string key paired with a fixed message, shaped for the string-to-string Issues
        /// dictionary.
        /// </summary>
        private const string BOUNDARY_SIMPLIFICATION_ISSUE_KEY = "Boundary Simplification";
        private const string BOUNDARY_SIMPLIFICATION_ISSUE_VALUE = "Failed to complete boundary simplification on the Slide2 model.";

        private SlideProject _project;
        private LORRAVIA.PWPPointSetData _exportedWaterGrid;
        private string _exportedWaterGridID;
        private GroundwaterSettings.GroundwaterMethod _exportedWaterMethod;
        private bool _exportFailureSurface;
        private bool _geomCleanup;
        private string _selectedTensionCrackID;
        private string _selectedSlopeLimitID;
        private string _selectedUserDefinedSurfaceID;
        private double _minX, _minY, _maxX, _maxY;
        private WaterResolution _waterResolution;
        private const double UserDefinedLegacyVersion = 9.042;

        private double _epsilon = 0.001;
        /// <summary>
        /// Materials in export order: pass-through materials, per-section discrete-function copies
        /// and anisotropic enclosing materials, followed by the two split anisotropic materials for
        /// each anisotropic source.
        /// </summary>
        private List<MaterialData> _lstMaterialsToExport = new List<MaterialData>();
        /// <summary>
        /// One new discrete function per discrete-function material per section, appended while the
        /// material library is copied.
        /// </summary>
        private List<LORRAVIA.DiscreteFunctionStrengthFunction> _lstNewDiscreteFunctions = new List<LORRAVIA.DiscreteFunctionStrengthFunction>();
        private List<GeneralizedAnisotropicStrengthFunction> _lstNewGeneralizedAnisotropicFunctions = new List<GeneralizedAnisotropicStrengthFunction>();
        /// <summary>
        /// Maps each discrete-function source material to the replacement material built for each
        /// section, so a section can find its own copy.
        /// </summary>
        private Dictionary<MaterialData, Dictionary<SlideSectionPlaneNodeData, MaterialData>> _oldToNewDiscreteFnMatLookup = new Dictionary<MaterialData, Dictionary<SlideSectionPlaneNodeData, MaterialData>>();
        private Dictionary<string, string> _issues = new Dictionary<string, string>();
        private Dictionary<string, int> _lstAnisoSurfaceIDs = new Dictionary<string, int>();
        /// <summary>
        /// Only the properties, manager and zip failures overwrite this; an unsupported extension
        /// or a failed scenario or block-model file returns false and leaves the previous text.
        /// </summary>
        public string FailureReason = "Unknown error exporting to Slide2.";
        private Dictionary<string, int> _dictAnisoUIDtoID = new Dictionary<string, int>();

        /// <summary>
        /// The two lookup tables are filled with Dictionary.Add, so building them a second time on
        /// one instance would throw on the duplicate keys; the constructor is their only caller.
        /// </summary>
        public PlanarSectionSlideExporter(SlideProject project, LORRAVIA.Stage currentStage, bool exportFailureSurface, bool geomCleanup, string selectedTensionCrackID, string selectedSlopeLimitID, string selectedUserDefinedSurfaceID, WaterResolution waterResolution = WaterResolution.FULL)
        {
            _project = project;
            _currentStage = currentStage;
            _exportFailureSurface = exportFailureSurface;
            _geomCleanup = geomCleanup;
            _selectedTensionCrackID = selectedTensionCrackID;
            _selectedSlopeLimitID = selectedSlopeLimitID;
            _selectedUserDefinedSurfaceID = selectedUserDefinedSurfaceID;
            _waterResolution = waterResolution;

            initSlide3ToSlide2EnumStringConverterDictionary();
            initBoltSlide3ToSlide2EnumStringConverterDictionary();


            //Figure out which water grid will be exported
            var mapUsageCount = new Dictionary<GroundwaterSettings.GroundwaterMethod, int>()
            {
                { GroundwaterSettings.GroundwaterMethod.WATER_SURFACES, 0 },
                { GroundwaterSettings.GroundwaterMethod.RU_COEFFICIENT, 0 },
                { GroundwaterSettings.GroundwaterMethod.GRIDS, 0 }
            };
            // Counts how many used materials point at each water grid ID; only materials using
            // GRIDS are counted.
            var setWaterGridIDs = new Dictionary<string, int>();
            foreach (var property in project.UsedProperties)
            {
                // Non-material properties give null here and are skipped without being counted.
                var mat = property as MaterialData;
                if (mat != null)
                {
                    mapUsageCount[mat.groundwaterMethod]++;
                    if (mat.groundwaterMethod == GroundwaterSettings.GroundwaterMethod.GRIDS)
                    {
                        if (setWaterGridIDs.ContainsKey(mat.WaterGridID))
                        {
                            setWaterGridIDs[mat.WaterGridID]++;
                        }
                        else
                        {
                            setWaterGridIDs.Add(mat.WaterGridID, 1);
                        }
                    }
                }
            }

            //save the most used method
            _exportedWaterMethod = mapUsageCount.GetKeyOfGreatestValue();

            // With no grid-based materials, the grid ID and grid data fields stay null, but the
            // chosen method is already stored.
            if (setWaterGridIDs.Count == 0)
            {
                return;
            }

            // Example: three grid materials referencing grids A, A and B give counts {A:2, B:1},
            // so A is the grid looked up next.
            _exportedWaterGridID = setWaterGridIDs.GetKeyOfGreatestValue();
            if (_exportedWaterGridID != null)
            {
                // If the ID resolves to no node, or to a node of another type, the cast yields
                // null and _exportedWaterGrid stays null.
                var waterGridNode = _project.SlideModelGraph.getNodeFromID(_exportedWaterGridID) as LORRAVIA.PWPPointSetNode;
                if (waterGridNode != null)
                {
                    _exportedWaterGrid = waterGridNode.AppliedProperties.GetFirstOfType<LORRAVIA.PWPPointSetData>();
                }
            }
        }

        /// <summary>
        /// The setter replaces the whole dictionary, so later writes go into the caller's object.
        /// </summary>
        public Dictionary<string, string> Issues
        {
            get { return _issues; }
            set { _issues = value; }
        }

        /// <summary>
        /// Keys are the strength class name followed by the property name; values are integer
        /// property codes in the target format. Different strength types reuse codes, for example
        /// both cohesion entries map to 0 and both phi entries to 1. The three entries without a
        /// class prefix are reached by the converter's fallback lookup for any strength type.
        /// </summary>
        private void initSlide3ToSlide2EnumStringConverterDictionary()
        {
            var dict = _slide2PropDict;
            //slide 3 material strength type to slide 2 values
            //MaterialStrengthType.MOHR_COULOMB
            dict.Add("UnitWeight", 2);
            dict.Add("SaturatedWeight", 3);
            dict.Add("ShearStrengthFactor", 47);
            dict.Add("MohrCoulombStrengthCohesion", 0);
            dict.Add("MohrCoulombStrengthPhi", 1);

            //MaterialStrengthType.ANISOTROPIC_STRENGTH
            dict.Add("AnisotropicStrengthCohesion1", 0);
            dict.Add("AnisotropicStrengthPhi1", 1);
            dict.Add("AnisotropicStrengthCohesion2", 4);
            dict.Add("AnisotropicStrengthPhi2", 5);
            dict.Add("AnisotropicStrengthDip", 6);

            //MaterialStrengthType.VERTICAL_STRESS_RATIO
            dict.Add("VerticalStressRatioStrengthVericalStressRatio", 11);
            dict.Add("VerticalStressRatioStrengthMinShear", 39);

            //MaterialStrengthType.BARTON_BANDIS
            dict.Add("BartonBandisStrengthJcs", 13);
            dict.Add("BartonBandisStrengthJrc", 12);
            dict.Add("BartonBandisStrengthPhir", 14);

            //MaterialStrengthType.GENERALIZED_HOEK_BROWN
            dict.Add("GeneralizedHoekBrownStrengthIntactCompressiveStrength", 7);
            dict.Add("GeneralizedHoekBrownStrengthGSI", 26);
            dict.Add("GeneralizedHoekBrownStrengthIntactRockConstantMI", 27);
            dict.Add("GeneralizedHoekBrownStrengthDisturbanceFactorD", 28);

            //MaterialStrengthType.POWER_CURVE
            dict.Add("PowerCurveStrengthPC_a", 15);
            dict.Add("PowerCurveStrengthPC_b", 16);
            dict.Add("PowerCurveStrengthPC_c", 17);
            dict.Add("PowerCurveStrengthPC_d", 25);
            dict.Add("PowerCurveStrengthWaviness", 18);

            //MaterialStrengthType.HYPERBOLIC
            dict.Add("HyperbolicStrengthCohesion", 19);
            dict.Add("HyperbolicStrengthPhi", 20);

            //MaterialStrengthType.DRAINED_UNDRAINED
            dict.Add("DrainedUndrainedStrengthCu", 31);
            dict.Add("DrainedUndrainedStrengthC_Cu_Ratio", 35);
            dict.Add("DrainedUndrainedStrengthPhi", 36);

            //MaterialStrengthType.SHANSEP
            dict.Add("SHANSEPStrengthSHANSEP_a", 46);
            dict.Add("SHANSEPStrengthSHANSEP_s", 45);
            dict.Add("SHANSEPStrengthSHANSEP_m", 44);
        }

        /// <param name="strength_type">MaterialStrengthType enum in Slide3 that associates with the current state of the passed in material</param>
        /// <param name="slide3MaterialPropertyName">Slide3 strength variable name string with the class name removed, e.g. "Cohesion" instead of "MohrCoulombStrengthCohesion"</param>
        /// <returns>Slide2 material property enum integer</returns>
        public int Slide3ToSlide2EnumStringConverter(MaterialStrengthType strength_type, string slide3MaterialPropertyName)
        {
            // Example: if this name is "MohrCoulombStrength" and the property is "Cohesion", the
            // first lookup finds "MohrCoulombStrengthCohesion" and returns 0. For "UnitWeight", no
            // prefixed key matches, so the fallback finds the bare key and returns 2.
            string enumTypeName = MaterialData.GetTypeFromStrengthType(strength_type).Name;

            int result = -1;
            bool itemFound = _slide2PropDict.TryGetValue(enumTypeName + slide3MaterialPropertyName, out result);
            // The fallback lets shared properties that are stored without a class prefix resolve
            // for every strength type.
            if (!itemFound) itemFound = _slide2PropDict.TryGetValue(slide3MaterialPropertyName, out result);
            // TryGetValue writes 0 into result on a miss, and 0 is a valid code, so the explicit
            // -1 is what tells callers the name is unmapped.
            if (!itemFound) return -1;

            return result;
        }

        private Dictionary<string, int> _slide2PropDict = new Dictionary<string, int>();
        private Dictionary<string, int> _slide2BoltPropDict = new Dictionary<string, int>();

        /// <summary>
        /// Same key scheme as the material table, with bolt class name plus property name. Some
        /// codes are shared inside one bolt type, for example long-term and allowable geotextile
        /// strength both map to 4, and shaft diameter and width both map to 31.
        /// </summary>
        private void initBoltSlide3ToSlide2EnumStringConverterDictionary()
        {
            var dict = _slide2BoltPropDict;

            //end anchored bolt AnchorCapacity
            dict.Add("EndAnchoredBoltAnchorCapacity", 1);

            //grouted tieback
            dict.Add("GroutedTiebackTensileCapacity", 2);
            dict.Add("GroutedTiebackPlateCapacity", 3);
            dict.Add("GroutedTiebackBondStrength", 8);
            dict.Add("GroutedTiebackPercentOfLength", 10);
            dict.Add("GroutedTiebackBondLength", 9);

            //grouted tieback with friction
            dict.Add("GroutedTiebackWithFrictionTensileCapacity", 2);
            dict.Add("GroutedTiebackWithFrictionPlateCapacity", 3);
            dict.Add("GroutedTiebackWithFrictionBondStrength", 8);
            dict.Add("GroutedTiebackWithFrictionPercentOfLength", 10);
            dict.Add("GroutedTiebackWithFrictionBondLength", 9);
            dict.Add("GroutedTiebackWithFrictionAdhesion", 6);
            dict.Add("GroutedTiebackWithFrictionFrictionAngle", 7);
            dict.Add("GroutedTiebackWithFrictionGroutDiameter", 11);

            //micro pile
            dict.Add("MicroPilePileShearStrength", 12);

            //soil nail
            dict.Add("SoilNailTensileCapacity", 2);
            dict.Add("SoilNailPlateCapacity", 3);
            dict.Add("SoilNailBondStrength", 8);

            //geo-textile
            dict.Add("GeoTextileAdhesion", 6);
            dict.Add("GeoTextileFrictionAngle", 7);
            dict.Add("GeoTextileLongTermStrength", 4);
            dict.Add("GeoTextileAllowableStrength", 4);
            dict.Add("GeoTextileStripCoverage", 5);

            //launched soil nail
            dict.Add("LaunchedSoilNailBoltBondStrength", 8);
            dict.Add("LaunchedSoilNailBoltOuterTubeOutsideDiameter", 19);
            dict.Add("LaunchedSoilNailBoltOuterTubeInsideDiameter", 20);
            dict.Add("LaunchedSoilNailBoltInnerBarDiameter", 18);
            dict.Add("LaunchedSoilNailBoltOuterTubeYieldStress", 22);
            dict.Add("LaunchedSoilNailBoltInnerBarYieldStress", 21);

            //helical anchor bolt
            dict.Add("HelicalAnchorBoltTensileCapacity", 2);
            dict.Add("HelicalAnchorBoltHeadAssemblyCapacity", 34);
            dict.Add("HelicalAnchorBoltShaftDiameter", 31);
            dict.Add("HelicalAnchorBoltShaftWidth", 31);
            dict.Add("HelicalAnchorBoltHelixSpacing", 33);
            dict.Add("HelicalAnchorBoltHelixDiameter", 32);


            //RSPile
            dict.Add("RSPileBoltMaximumSoilDisplacement", 14);
        }

        /// <param name="slide3BoltPropertyName">e.g. "BondLength" instead of "GroutedTiebackWithFrictionBondLength"</param>
        public int Slide3ToSlide2BoltEnumStringConverter(LORRAVIA.BoltType bolt_type, string slide3BoltPropertyName)
        {
            // Two-step lookup as in the material converter: the prefixed key first, then the bare
            // property name, returning -1 when neither exists.
            string enumTypeName = SlideBoltData.GetTypeFromSlideBoltType(bolt_type).Name;

            int result = -1;
            bool itemFound = _slide2BoltPropDict.TryGetValue(enumTypeName + slide3BoltPropertyName, out result);
            if (!itemFound) itemFound = _slide2BoltPropDict.TryGetValue(slide3BoltPropertyName, out result);
            if (!itemFound) return -1;

            return result;
        }

        #region Temporary Files

        /// <summary>
        /// Every part is written to its own temporary file and paired with its entry name inside
        /// the archive. Example: a target "Dam.slmd" gives entries "Dam.slsp" and "Dam.slmm", plus
        /// "&lt;sectionExportID&gt;.slsc" for each section. Any step that fails returns false at
        /// once, and the zip is only created after all parts succeed.
        /// </summary>
        public bool ExportMultiScenarioFile(string multiScenarioFilePath, IList<SlideSectionPlaneNodeData> scenarios)
        {
            string extension = Alphaleonis.Win32.Filesystem.Path.GetExtension(multiScenarioFilePath);
            string fileName = Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(multiScenarioFilePath);
            CheckSlide2InstalledVersion();
            // An ordinal, case-sensitive comparison, so ".SLMD" falls to the else branch and
            // returns false.
            if (extension == ".slmd")
            {
                IList<Tuple<string, string>> lstFilePaths = new List<Tuple<string, string>>();
                string filePath = LORRAVIA.TemporaryPersistence.get_temp_file("", ".slsp");
                // This must run first: besides writing, it fills the material, discrete-function
                // and generalized anisotropic lists and the per-section material lookup.
                if (SavePropertiesFile(filePath, scenarios))
                {
                    lstFilePaths.Add(Tuple.Create(filePath, fileName + ".slsp"));
                }
                else
                {
                    FailureReason = "Error: Unable to export due to inability to save properties file.";
                    return false;
                }

                filePath = LORRAVIA.TemporaryPersistence.get_temp_file("", ".slmm");
                if (SaveMultiDocManagerFile(filePath, multiScenarioFilePath, scenarios))
                {
                    lstFilePaths.Add(Tuple.Create(filePath, fileName + ".slmm"));
                }
                else
                {
                    FailureReason = "Error: Unable to export due to inability to save properties file.";
                    return false;
                }

                foreach (var item in scenarios)
                {
                    filePath = LORRAVIA.TemporaryPersistence.get_temp_file("", ".slsc");
                    string scenarioName;
                    // The entry name comes from the section's export ID, which is the same name
                    // the manager file writes into each scenario's sc_filename.
                    if (SaveScenarioFile(filePath, item, out scenarioName))
                    {
                        lstFilePaths.Add(Tuple.Create(filePath, scenarioName + ".slsc"));
                    }
                    else
                    {
                        return false;
                    }

                    // A block-model file is added per section only when an active block-model
                    // strength function exists and contains blocks.
                    if (_project.GetActiveBlockModelStrengthFunction() != null && _project.GetActiveBlockModelStrengthFunction().ContainsBlocks)
                    {
                        filePath = LORRAVIA.TemporaryPersistence.get_temp_file("", ".slscbm");
                        if (SaveBlockModelSectionFile(filePath, item))
                        {
                            lstFilePaths.Add(Tuple.Create(filePath, scenarioName + ".slscbm"));
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                // The archive is written at the caller's path; the temporary files are only read
                // when their entries are added.
                if (!CreateZipFile(multiScenarioFilePath, lstFilePaths))
                {
                    FailureReason = "Error: Unable to export due to inability to create zip file.";
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Entries are added in list order. Any exception from creating the file or adding an entry
        /// is caught, shown to the user as an in-use message, and reported as false.
        /// </summary>
        private bool CreateZipFile(string filePath, IList<Tuple<string, string>> lstFilePaths)
        {
            try
            {
                using (var fileStream = Alphaleonis.Win32.Filesystem.File.Create(filePath))
                using (var archive = new System.IO.Compression.ZipArchive(fileStream, System.IO.Compression.ZipArchiveMode.Create, true))
                {
                    foreach (var pair in lstFilePaths)
                    {
                        var path = pair.Item1;
                        var entryName = pair.Item2;
                        System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(archive, path, entryName);
                    }
                }
            }
            catch (System.Exception)
            {
                System.Windows.MessageBox.Show("File: " + filePath + " is already in use by another program.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the exact string "metric" selects metric units; every other value gives US units.
        /// </summary>
        private LORRAVIA.Units GetSlide2Units()
        {
            return new LORRAVIA.Units
            {
                Unit_System = (GetUnitsType() == "metric") ? LORRAVIA.Units.UnitSystem.Metric : LORRAVIA.Units.UnitSystem.US
            };
        }

        private bool SaveScenarioFile(string filePath, SlideSectionPlaneNodeData item, out string scenarioName)
        {
            bool result = true;
            // Set before writing, so the caller gets the name even when writing fails.
            scenarioName = item.sectionExportID;
            // File.Create overwrites an existing file; disposing the writer flushes the text
            // before the result is returned.
            using (var fs = Alphaleonis.Win32.Filesystem.File.Create(filePath))
            using (var sw = new System.IO.StreamWriter(fs))
            {
                var fileWriter = new LORRAVIA.SimpleFileWriter(sw);
                result &= WriteScenarioFile(fileWriter, item);
            }
            return result;
        }

        private bool SaveBlockModelSectionFile(string filePath, SlideSectionPlaneNodeData item)
        {
            bool result = true;
            using (var fs = Alphaleonis.Win32.Filesystem.File.Create(filePath))
            using (var sw = new System.IO.StreamWriter(fs))
            {
                var fileWriter = new LORRAVIA.SimpleFileWriter(sw);
                result &= WriteBlockModelSectionFile(fileWriter, item);
            }
            return result;
        }

        private bool SaveMultiDocManagerFile(string filePath, string multiScenarioFilePath, IList<SlideSectionPlaneNodeData> scenarios)
        {
            // WriteMultiDocManagerFile returns nothing, so this reports true whenever writing does
            // not throw.
            bool result = true;
            using (var fs = Alphaleonis.Win32.Filesystem.File.Create(filePath))
            using (var sw = new System.IO.StreamWriter(fs))
            {
                var fileWriter = new LORRAVIA.SimpleFileWriter(sw);
                WriteMultiDocManagerFile(multiScenarioFilePath, scenarios, fileWriter);
            }
            return result;
        }

        private void WriteMultiDocManagerFile(string multiScenarioFilePath, IList<SlideSectionPlaneNodeData> scenarios, LORRAVIA.SimpleFileWriter fileWriter)
        {
            // Writes a header block, then a "data" section holding the package fields and one
            // model section per scenario.
            fileWriter.WriteLine("Slide Multi Doc File:");
            fileWriter.AddOneIndent();
            fileWriter.WriteLine("version: " + 9.041);
            fileWriter.RemoveOneIndent();
            fileWriter.WriteLine("");

            fileWriter.StartSection("data");

            #region MultiDocManager Data

            // The final archive path is stored quoted, while the title, analysis, author and
            // company fields are written as empty quoted strings.
            fileWriter.Item("master_filename", "\"" + multiScenarioFilePath + "\"");
            fileWriter.Item("interpret_lock_zoom", "no");
            fileWriter.Item("interpret_lock_method", "no");
            fileWriter.Item("interpret_lock_sf_contours", "no");
            fileWriter.Item("interpret_lock_gw_contours", "no");
            fileWriter.Item("interpret_lock_tools", "no");
            fileWriter.Item("force_save_as", "no");
            fileWriter.Item("m_str_project_title", "\"\"");
            fileWriter.Item("m_str_analysis", "\"\"");
            fileWriter.Item("m_str_author", "\"\"");
            fileWriter.Item("m_str_company", "\"\"");
            fileWriter.StartSection("m_str_comments");
            fileWriter.Item("num", 0);
            fileWriter.EndSection();
            var data_num_models = scenarios.Count();
            fileWriter.Item("num_models", data_num_models);
            // Models are numbered from 1 in list order, so the first scenario becomes "model_1".
            for (int i = 0; i < data_num_models; i++)
            {
                SlideSectionPlaneNodeData scenariosGroup = scenarios[i];
                WriteScenarioGroup(fileWriter, i, scenariosGroup);
            }
            #endregion

            fileWriter.EndSection();
        }

        private void WriteScenarioGroup(LORRAVIA.SimpleFileWriter fileWriter, int i, SlideSectionPlaneNodeData scenariosGroup)
        {
            // Each model holds exactly one scenario, "scenario_1". Its sc_id and the model's
            // master_scenario_id are both the section's export ID, which ties the model to its
            // master scenario.
            fileWriter.StartSection("model_" + (i + 1));
            // A fresh GUID per call, so model IDs differ on every export, even for unchanged
            // sections.
            fileWriter.Item("model_id", "\"" + Guid.NewGuid().ToString() + "\"");
            fileWriter.Item("model_name", "\"" + scenariosGroup.display_name + "\"");
            fileWriter.Item("model_expanded", "no");
            // The section colour is copied channel by channel, alpha included, into a WPF Color.
            fileWriter.Item("model_color", System.Windows.Media.Color.FromArgb(scenariosGroup.color.A, scenariosGroup.color.R, scenariosGroup.color.G, scenariosGroup.color.B));
            fileWriter.Item("num_scenarios", 1);
            fileWriter.StartSection("scenario_1");
            fileWriter.Item("sc_id", "\"" + scenariosGroup.sectionExportID + "\"");
            fileWriter.Item("sc_name", "Master Scenario");
            // Must match the ".slsc" entry name that ExportMultiScenarioFile uses for this section
            // inside the zip.
            fileWriter.Item("sc_filename", "\"" + scenariosGroup.sectionExportID + ".slsc\"");
            fileWriter.Item("sc_synced", "yes");
            fileWriter.Item("sc_visible", "yes");
            fileWriter.Item("sc_will_compute_ss", "yes");
            fileWriter.Item("sc_will_compute_gw", "no");
            fileWriter.Item("gw_required", "no");
            fileWriter.Item("sc_computable", "yes");
            fileWriter.StartSection("sc_arComputeWarnings");
            fileWriter.Item("num", 0);
            fileWriter.EndSection();
            fileWriter.Item("scenario_description", "\"\"");
            fileWriter.Item("disable_compute", "no");

            fileWriter.EndSection();

            fileWriter.Item("master_scenario_id", "\"" + scenariosGroup.sectionExportID + "\"");

            fileWriter.EndSection();
        }

        /// <summary>
        /// The two preparation calls must come before the writers: the first fills the export
        /// lists, and the second renames entries in the anisotropic list it built. Because of the
        /// non-short-circuit &amp;=, every writer runs even after an earlier one returns false.
        /// First() requires at least one section and throws InvalidOperationException on an empty
        /// list.
        /// </summary>
        private bool SavePropertiesFile(string filePath, IList<SlideSectionPlaneNodeData> lstSectionData)
        {
            bool result = true;
            using (var fs = Alphaleonis.Win32.Filesystem.File.Create(filePath))
            using (var sw = new System.IO.StreamWriter(fs))
            {
                var fileWriter = new LORRAVIA.SimpleFileWriter(sw);

                //build mapping of discrete function ID to new discrete function ID
                CopyMaterialLibraryAndGenerateAdditionalDiscreteFunctions(lstSectionData);
                UpdateGeneralizedAnisotropicFunctionNames();

                result &= WriteSharedModelDescription(fileWriter);
                result &= WriteMaterialsShared(fileWriter);
                result &= WriteStrengthFunctions(fileWriter);
                result &= WriteDiscreteFunctions(fileWriter);
                result &= WriteModifiedSnowdenStrengthFunctions(fileWriter);
                result &= WriteShansepFunctions(fileWriter);
                result &= WriteUserDefinedSupportsDeprecated(fileWriter);
                result &= WriteSupports(fileWriter);
                result &= WriteRSPileMatAssignments(fileWriter);
                result &= WriteRSPilePileData(fileWriter);
                result &= WriteDepthDependentFunctions(fileWriter);
                result &= WriteGenAnisoFunctions(fileWriter, lstSectionData.First());
                result &= WriteInterface(fileWriter);
                result &= WriteGSIParameters(fileWriter);
                result &= WritePropertyColors(fileWriter);
                result &= Write3DBlockModelInfo(fileWriter);
            }
            return result;
        }

        /// <summary>
        /// Makes sure each generalized anisotropic function name is unique
        /// </summary>
        private void UpdateGeneralizedAnisotropicFunctionNames()
        {
            // Names already kept; every function's final name is checked against this set.
            var uniqueNames = new HashSet<string>();
            foreach (var genAnisoFn in this._lstNewGeneralizedAnisotropicFunctions)
            {
                // The counter restarts at 1 for each function and keeps climbing until an unused
                // name is found. Example: three functions all named "A" become "A", "A (1)" and "A
                // (2)". If a later function is really called "A (1)", it becomes "A (1) (1)".
                int i = 1;
                string initial_name = genAnisoFn.Name;
                string next_name = genAnisoFn.Name;
                while (uniqueNames.Any(name => name == next_name))
                {
                    next_name = string.Format("{0} ({1})", initial_name, i++);
                }
                uniqueNames.Add(next_name);
                // The new name is written back onto the function object held in the export list.
                genAnisoFn.Name = next_name;
            }

        }
        private double GetModelElevation(IList<SlideSectionPlaneNodeData> lstSectionData)
        {
            return 0;
        }

        /// <summary>
        /// We make new discrete functions for the 2D per-scenario representation of the 3D discrete function.
        /// Also copy the material library over.
        /// </summary>
        /// <param name="lstSectionData"></param>
        private void CopyMaterialLibraryAndGenerateAdditionalDiscreteFunctions(IList<SlideSectionPlaneNodeData> lstSectionData)
        {
            // Each library material is handled by strength type. A discrete-function material gets
            // one copy per section, each with its own interpolated function. An anisotropic
            // material adds an enclosing material now and defers its two split materials.
            // Block-model materials are dropped, and all other materials pass through unchanged.
            var functionLibrary = _project.functionLibrary;

            var anisotropicMaterialsToAppend = new List<MaterialData>();

            // ToList makes a new list, so functions appended below do not change the library's own
            // collection.
            this._lstNewGeneralizedAnisotropicFunctions = _project.functionLibrary.GeneralizedAnisotropicFunctions.ToList();

            foreach (MaterialData oldMat in _project.MaterialsLibrary)
            {
                if (oldMat.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION)
                {
                    var discreteStrengthMat = oldMat.Strength as DiscreteFunctionStrength;
                    int idx = functionLibrary.get_index_of_function(discreteStrengthMat.SelectedFunctionID, false);
                    var oldFunction = functionLibrary.DiscreteFunctions[idx];
                    // Keyed by section so each section resolves its own replacement material.
                    var dict = new Dictionary<SlideSectionPlaneNodeData, MaterialData>();
                    foreach (var sectionData in lstSectionData)
                    {
                        Create2DDiscreteFunctionFrom3D(oldMat, oldFunction, sectionData, out MaterialData newMaterial, out LORRAVIA.DiscreteFunctionStrengthFunction newFunction);
                        if (newMaterial != null)
                        {
                            this._lstMaterialsToExport.Add(newMaterial);
                            dict[sectionData] = newMaterial;
                        }
                        if (oldFunction != null)
                        {
                            this._lstNewDiscreteFunctions.Add(newFunction);
                        }
                    }
                    _oldToNewDiscreteFnMatLookup[oldMat] = dict;
                }
                else if (oldMat.StrengthType == MaterialStrengthType.ANISOTROPIC_STRENGTH)
                {
                    // The two split materials are held back and appended after the loop, so they
                    // follow every other exported material.
                    CreateNewMaterialsFromAnisotropic(oldMat, out var mat1, out var mat2, out var anisotropicFn, out var encloseMat, _project.MaterialsLibrary.OfType<MaterialData>().Count());
                    this._lstMaterialsToExport.Add(encloseMat);
                    anisotropicMaterialsToAppend.Add(mat1);
                    anisotropicMaterialsToAppend.Add(mat2);
                    this._lstNewGeneralizedAnisotropicFunctions.Add(anisotropicFn);
                }
                else if (oldMat.StrengthType != MaterialStrengthType.BLOCK_MODEL)
                {
                    this._lstMaterialsToExport.Add(oldMat);
                }
            }
            foreach (var mat in anisotropicMaterialsToAppend)
            {
                this._lstMaterialsToExport.Add(mat);
            }
        }

        private void Create2DDiscreteFunctionFrom3D(MaterialData oldMat, LORRAVIA.DiscreteFunctionStrengthFunction oldFunction, SlideSectionPlaneNodeData sectionData, out MaterialData newMaterial, out LORRAVIA.DiscreteFunctionStrengthFunction newFunction)
        {
            // The copy keeps the source material's colour and name, so all per-section copies
            // share the same name.
            newMaterial = new MaterialData(_project);
            newMaterial.copyProperties(oldMat);
            newMaterial.Colour = oldMat.Colour;
            newMaterial.Name = oldMat.Name;

            // Only name, type and point colour are carried over from the source function; the data
            // points are rebuilt for this section below.
            newFunction = new Slide3DiscreteFunctionStrengthFunction();
            newFunction.Name = oldFunction.Name;
            newFunction.DiscreteFunctionType = oldFunction.DiscreteFunctionType;
            newFunction.PointColor = oldFunction.PointColor;

            ((DiscreteFunctionStrength)newMaterial.Strength).SelectedFunctionID = newFunction.UUID;

            //calculate min/max coordinates for ALL polygons with the given ID
            var materialBoundaries = GetMaterialCoverageFromSectionData(oldMat, sectionData);
            // The bounds start at the opposite extremes so any coordinate from the section's
            // material polygons can tighten them.
            double min_x = double.MaxValue;
            double min_y = double.MaxValue;
            double max_x = double.MinValue;
            double max_y = double.MinValue;
            GetBoundingBoxForPolygonRegions(materialBoundaries, ref min_x, ref min_y, ref max_x, ref max_y);

            //now create a bunch of grid points associated with this material
            int numXPoints = 500;

            double gridXSpacing, gridYSpacing;
            int adjustedNumXPoints, adjustedNumYPoints;
            GetGridInfoFromBoundary(new System.Windows.Point(min_x, min_y), new System.Windows.Point(max_x, max_y), numXPoints, out gridXSpacing, out gridYSpacing, out adjustedNumXPoints, out adjustedNumYPoints);


            // This same transform object is used twice: first forward to place grid points in 3D,
            // then inverted in place to bring them back.
            var inverseSlide3SectionTransform = sectionData.Get2DWorldSpaceTo3DTransform();



            var lstGridPts = new LORRAVIA.DelayedObservableCollection<LORRAVIA.DiscreteFunctionPoints>();
            // The inner loop runs over y, so points are stored column by column: every y value for
            // the first x, then the next x. Example: min_x 10 with spacing 2 gives columns at x =
            // 10, 12, 14, and so on, for adjustedNumXPoints times adjustedNumYPoints points in
            // all.
            for (int i = 0; i < adjustedNumXPoints; i++)
            {
                for (int j = 0; j < adjustedNumYPoints; j++)
                {
                    var pt = new devDept.Geometry.Point3D(min_x + i * gridXSpacing, min_y + j * gridYSpacing, 0);
                    // The point starts at z = 0 in the section's plane and is moved into 3D so the
                    // 3D function can be sampled there.
                    pt.TransformBy(inverseSlide3SectionTransform);//put it into 3d space

                    var new_pt = new LORRAVIA.DiscreteFunctionPoints();//in the 2DWorldSpace
                    new_pt.X = pt.X;
                    new_pt.Y = pt.Y;
                    new_pt.Z = pt.Z;
                    lstGridPts.Add(new_pt);
                }
            }
            // The interpolation work is passed to ExecOnGUI, which runs
            // Interpolate2DDiscFnGridFrom3DFn on the GUI thread; it fills the strength values of
            // each point in lstGridPts.
            this._project.LongActionHandler.SetupLongAction("Interpolating Discrete Functions", false, false, null);
            this._project.LongActionHandler.DoLongAction((sender, e) =>
            {
                var bw = (LORRAVIA.RFCBackgroundWorker)sender;
                bw.LongActionHandler.ExecOnGUI(new Action(() =>
                {
                    Interpolate2DDiscFnGridFrom3DFn(oldFunction, lstGridPts, bw);
                }));
            }, null);



            //Now that we have a list of csv model points, transform them all so they are in 3D space (0,0,0 is centre of section box)
            try
            {
                // Invert changes the transform in place, so the same object now maps back from 3D
                // to the section's coordinates. If it throws, the catch skips the loop and the
                // points keep the 3D coordinates used for interpolation.
                inverseSlide3SectionTransform.Invert();
                foreach (var pt in lstGridPts)
                {
                    var new_pt = new devDept.Geometry.Point3D(pt.X, pt.Y, pt.Z);
                    new_pt.TransformBy(inverseSlide3SectionTransform);
                    pt.X = new_pt.X;
                    pt.Y = new_pt.Y;
                    pt.Z = new_pt.Z;
                }
            }
            catch (Exception)
            {
                //Matrix probably wasnt invertable. Just export the 2D points.
            }


            //Assign values to a material with Discrete Strength

            foreach (var pt in lstGridPts)
            {
                // Interpolated values below zero are clamped to zero, so -0.3 becomes 0;
                // non-negative values are unchanged.
                pt.C = Math.Max(pt.C, 0);
                pt.Cu = Math.Max(pt.Cu, 0);
                pt.Phi = Math.Max(pt.Phi, 0);
            }

            // The function gets the collection only after every coordinate change and clamp is
            // applied.
            newFunction.DataPoints = lstGridPts;

        }

        #endregion


    }
}
