/*
 * Saves and loads a project through static helpers. Opening and saving go to FileIOV2.
 * SaveNonGeometricData writes the non-geometric part of the project and ReadNonGeometricData reads
 * it back: both cover stages, save time, property library, material layers, analysis settings,
 * results selection, description and groups under the same element names. Side files are found by
 * swapping the project file's extension for one from PersisterConstants. Reading depends on order,
 * because the rock-group step searches the property library that was loaded before it.
 */
using Rocfall3.IO;
using LORRAVIA;
using LORRAVIA.IOCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using static LORRAVIA.NodeReader;

namespace Rocfall3
{
    public class Persister : LORRAVIA.IOCore.Persister
    {
        /// <summary>
        /// Returns 0xffffffff when the project has no temporary base file, and 0 when the CRC file
        /// does not exist. It returns uint.MaxValue, the same value, when the file cannot be opened
        /// or its text is not a valid unsigned 32-bit number, and otherwise the parsed number. For
        /// example, a base file model.r3Dmodel gives the CRC path model.r3Dcompute.crc.
        /// </summary>
        public static uint GetTempCRC(Rocfall3Project project)
        {
            if (project.TempBaseFile == null) return 0xffffffff;
            string path = TemporaryPersistence.getTemporaryDirectory();

            string tmpCRCDirectory = Path.ChangeExtension(project.TempBaseFile, PersisterConstants.ROCFALL3_COMPUTE_CRC_EXTENSION);
            uint crc = 0;
            if (File.Exists(tmpCRCDirectory))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(tmpCRCDirectory, System.IO.FileMode.Open)))
                    {
                        var inputString = sr.ReadToEnd();

                        crc = Convert.ToUInt32(inputString);
                    }
                }
                catch (Exception)
                {
                    return uint.MaxValue;
                }
            }
            return crc;
        }

        /// <summary>
        /// For example, model.r3Dmodel maps to model.r3Ddisplay; Path.ChangeExtension supplies the
        /// dot.
        /// </summary>
        public static string GetDisplayOptionsFileLocation(string projectFileLocation)
        {
            return Path.ChangeExtension(projectFileLocation, PersisterConstants.ROCFALL3_DISPLAY_OPTIONS);
        }

        public static Rocfall3Project OpenProject(string location, ILongActionHandler action_handler, out string log, SupplementaryData supplementary_data = null, bool skipMeshLoading = false)
        {
            log = null;
            return FileIOV2.load(location, action_handler, out log, supplementary_data, skipMeshLoading);
        }

        /// <summary>
        /// The log is the text returned with the success flag from FileIOV2.save_overwrite.
        /// </summary>
        public static bool SaveProject(Rocfall3Project project, string new_location, out string log)
        {
            (bool success, string km) = FileIOV2.save_overwrite(new_location, project);
            log = km;
            return success;
        }

        /// <summary>
        /// For example, model.r3Dmodel maps to model.r3Dgeom.
        /// </summary>
        public static string GetGeomFileLocation(string projectFileLocation)
        {
            return Path.ChangeExtension(projectFileLocation, PersisterConstants.ROCFALL3_GEOM_EXTENSION);
        }

        /// <summary>
        /// Writes one Stage element per stage, each tagged with the stage's runtime type.
        /// </summary>
        protected static XObjectElement SaveStages(XObjectElement xStages, IReadOnlyObservableCollection<Stage> stages, XDocumentWithMetadata xDoc)
        {
            foreach (Stage s in stages)
            {
                xStages.Add(s.toXML(new XObjectElement("Stage", s.GetType()), xDoc));
            }
            return xStages;
        }

        protected static void ReadStages(XObjectElement xStages, StagedProject project, XDocumentWithMetadata xDoc)
        {
            foreach (var xStage in xStages.ObjectElements())
            {
                Stage st = new Stage("", "");
                st.fromXML(xStage, xDoc);
                project.addStage(st);
                break;
            }
        }

        /// <summary>
        /// Reads the sections in a fixed order: stages, save time, property library, material
        /// layers, analysis settings, results selection, description, then groups. The rock-group
        /// step must follow ReadPropertyLibrary, because it looks for existing RockGroupData and
        /// SeederData entries in the library. The property library and material layer readers
        /// return without change when their section is missing.
        /// </summary>
        public static void ReadNonGeometricData(XObjectElement xProject, Rocfall3Project project, XDocumentWithMetadata xDoc)
        {
            Dictionary<string, object> additional_data = new Dictionary<string, object>();

            ReadStages(xProject.ObjectElement("Stages"), project, xDoc);

            // The stored LastSaveTime is read onto the project; the current time is used only when
            // none is stored.
            var ft = DateTime.Now.ToFileTime();
            ft = xProject.Item("LastSaveTime", ft);
            project.LastFileSaveTime = DateTime.FromFileTime(ft);

            ReadPropertyLibrary(xProject.ObjectElement("PropertyLibrary"), project, xDoc);
            ReadMaterialLayers(xProject.ObjectElement("MaterialLayerLibrary"), project, xDoc);
            ReadAnalysisSettings(xProject.ObjectElement("AnalysisSettings"), project, xDoc);
            project.ResultsToUse.fromXML(xProject.ObjectElement("ResultsToUse"), xDoc);
            project.DescriptionSetting.fromXML(xProject.ObjectElement("DescriptionSetting"), xDoc);

            XObjectElement xResultsFilterContext = xProject.ObjectElement("ResultsFilterContext");

            generateRockGroupDataForOldFiles(project);
            ReadGroupInformation(xProject.ObjectElement("GroupDefinitions"), project, xDoc);
        }

        /// <summary>
        /// When the library has no RockGroupData, one is created holding only the sphere shape and
        /// added, and every seeder in the library is linked to it. Libraries that already have one
        /// are left alone.
        /// </summary>
        private static void generateRockGroupDataForOldFiles(Rocfall3Project project)
        {
            RockGroupData rgd = project.PropertyLibrary.OfType<RockGroupData>().FirstOrDefault();
            if (rgd == null)
            {
                rgd = new RockGroupData(project);
                rgd.ShapeIDs.Clear(); //**modify list (clear) and not the full list
                rgd.ShapeIDs.Add(ShapeData.Sphere.ID);
                project.AddPropertyData(rgd);

                foreach (SeederData sd in project.PropertyLibrary.OfType<SeederData>())
                {
                    sd.RockGroupIDs.Add(rgd.ID);
                }
            }
        }

        /// <summary>
        /// Sets LastFileSaveTime to now before writing, so the stored time and the in-memory
        /// project agree. StageCount and PropertyCount are written as separate items; the readers
        /// here walk the child elements and do not read these counts.
        /// </summary>
        public static XObjectElement SaveNonGeometricData(XDocumentWithMetadata xDoc, XObjectElement xProject, Rocfall3Project project)
        {
            Dictionary<string, object> additional_data = new Dictionary<string, object>();

            project.LastFileSaveTime = DateTime.Now;
            xDoc.addVersionMetadata(PersisterConstants.ROCFALL3_FILE_VERSION_LABEL, PersisterConstants.ROCFALL3_FILE_VERSION, "F3");
            xDoc.addVersionMetadata("RFC_CAD_MODEL_VERSION_LABEL", 3.0, "F3");

            xProject.Add(new XObjectElement("StageCount", typeof(Int32), project.Stages.Count));

            // Stored as a Windows file time (Int64), which ReadNonGeometricData turns back into a
            // DateTime with DateTime.FromFileTime.
            xProject.Add(new XObjectElement("LastSaveTime", typeof(Int64), project.LastFileSaveTime.ToFileTime()));

            xProject.Add(SaveStages(new XObjectElement("Stages", typeof(ReadOnlyObservableCollection<Stage>)), project.Stages, xDoc));

            xProject.Add(new XObjectElement("PropertyCount", typeof(int), project.PropertyLibrary.Count));
            xProject.Add(SavePropertyLibrary(new XObjectElement("PropertyLibrary", typeof(ReadOnlyCollection<PropertyData>)), project.PropertyLibrary, xDoc));

            xProject.Add(SaveMaterialLayers(new XObjectElement("MaterialLayerLibrary", typeof(List<MaterialLayerData>)), project.MaterialLayers, xDoc));

            xProject.Add(project.ProjectSettings.toXML(new XObjectElement("AnalysisSettings", typeof(Rocfall3ProjectSettings)), xDoc));

            xProject.Add(project.ResultsToUse.toXML(new XObjectElement("ResultsToUse", typeof(ResultsDataTypesSettings)), xDoc));

            xProject.Add(project.DescriptionSetting.toXML(new XObjectElement("DescriptionSetting", typeof(DescriptionSettings)), xDoc));

            xProject.Add(SaveGroupInformation(new XObjectElement("GroupDefinitions", typeof(ObservableCollection<GroupModel>)), project, xDoc));

            return xProject;
        }

        /// <summary>
        /// Removes primitive geometry nodes that have no children and are hidden from the
        /// visibility tree. Candidates are collected first and removed afterwards, so the graph is
        /// not changed while GeometryNodeEnumerator is being walked. Each removal drops the node's
        /// surface imprint and then its subtree.
        /// </summary>
        public static void RemoveGarbage(CAD3DProject project)
        {
            List<PrimitiveGeomNode> toRemove = new List<PrimitiveGeomNode>();
            foreach (var g in project.GeomGraph.GeometryNodeEnumerator)
            {
                if (g is PrimitiveGeomNode pgn)
                {
                    if (pgn.Children.Count == 0 && pgn.hide_from_visibility_tree)
                        toRemove.Add(pgn);
                }
            }

            foreach (var p in toRemove)
            {
                project.GeomGraph.removeSurfaceImprintWritable(p);
                project.GeomGraph.removeSubTreeFromGraph(p);
            }
        }

        /// <summary>
        /// Each layer element's ValueType is the layer's FileLabel, or the full type name when
        /// FileLabel is empty, as it is for a layer built without units.
        /// </summary>
        protected static XObjectElement SaveMaterialLayers(XObjectElement xMatLayers, IList<MaterialLayerData> propertyLibrary, XDocumentWithMetadata xDoc)
        {
            foreach (MaterialLayerData p in propertyLibrary)
            {
                XObjectElement pd = new XObjectElement("MaterialLayer", p.GetType());
                if (string.IsNullOrEmpty(p.FileLabel))
                {
                    pd.ValueType = p.GetType().ToString();
                }
                else
                {
                    pd.ValueType = p.FileLabel;
                }
                xMatLayers.Add(p.toXML(pd, xDoc));
            }

            return xMatLayers;
        }
        /// <summary>
        /// Only elements whose ValueType equals MaterialLayerData.FILELABEL become layers. Any
        /// other ValueType is skipped, including a type name written by the fallback in
        /// SaveMaterialLayers, and a missing section adds nothing.
        /// </summary>
        protected static void ReadMaterialLayers(XObjectElement xMatLayers, Rocfall3Project project, XDocumentWithMetadata xDoc)
        {
            if (xMatLayers == null) return;
            foreach (var xPropertyData in xMatLayers.ObjectElements())
            {
                MaterialLayerData dataToAddToPropertyLibrary = null;
                switch (xPropertyData.ValueType)
                {
                    case MaterialLayerData.FILELABEL:
                        dataToAddToPropertyLibrary = new MaterialLayerData(project);
                        break;
                }

                if (dataToAddToPropertyLibrary != null)
                {
                    dataToAddToPropertyLibrary.fromXML(xPropertyData, xDoc);
                    project.MaterialLayers.Add(dataToAddToPropertyLibrary);
                }
            }
        }

        /// <summary>
        /// ValueType is the FileLabel, or the type name when that is empty; ReadPropertyLibrary
        /// dispatches on exactly these strings.
        /// </summary>
        protected static XObjectElement SavePropertyLibrary(XObjectElement xPropertyLibrary, ReadOnlyCollection<PropertyData> propertyLibrary, XDocumentWithMetadata xDoc)
        {
            foreach (PropertyData p in propertyLibrary)
            {
                //Barrier Library (i.e., default data) values should NOT be saved to a file...
                if (p is BarrierLibraryPropData propData)
                {
                    if (!propData.IsUserDefined) continue;
                }

                XObjectElement pd = new XObjectElement("PropertyData", p.GetType());
                if (string.IsNullOrEmpty(p.FileLabel))
                {
                    pd.ValueType = p.GetType().ToString();
                }
                else
                {
                    pd.ValueType = p.FileLabel;
                }
                xPropertyLibrary.Add(p.toXML(pd, xDoc));
            }

            return xPropertyLibrary;
        }
        /// <summary>
        /// Creates an object according to each element's ValueType, lets fromXML fill it, and skips
        /// any ValueType it does not know. Both "Material Property" and the full type name map to
        /// MaterialData, which covers the type-name fallback used when saving. Barrier library
        /// entries that read back as not user-defined are dropped, matching the save side, which
        /// writes only user-defined ones.
        /// </summary>
        protected static void ReadPropertyLibrary(XObjectElement xPropertyLibrary, Rocfall3Project project, XDocumentWithMetadata xDoc)
        {
            if (xPropertyLibrary == null) return;
            foreach (var xPropertyData in xPropertyLibrary.ObjectElements())
            {
                PropertyData dataToAddToPropertyLibrary = null;
                switch (xPropertyData.ValueType)
                {
                    case "Material Property":
                    case "Rocfall3.MaterialData":
                        dataToAddToPropertyLibrary = new MaterialData(project);
                        (dataToAddToPropertyLibrary as MaterialData).restoreDefaults(project.Units);
                        break;
                    case "SeederProperty":
                        dataToAddToPropertyLibrary = new SeederData(project);
                        break;
                    case "Barrier Property":
                        dataToAddToPropertyLibrary = new BarrierData(project);
                        break;
                    case "Barrier Library Property":
                        dataToAddToPropertyLibrary = new BarrierLibraryPropData(project);
                        break;
                    case "Rock Group Property":
                        dataToAddToPropertyLibrary = new RockGroupData(project);
                        break;
                    case "Single Section Data":
                        dataToAddToPropertyLibrary = new SingleSectionData();
                        break;
                    case "Section Data":
                        dataToAddToPropertyLibrary = new SectionPlaneNodeData();
                        break;
                }

                if (dataToAddToPropertyLibrary != null)
                {
                    dataToAddToPropertyLibrary.fromXML(xPropertyData, xDoc);
                    if ((dataToAddToPropertyLibrary as BarrierLibraryPropData)?.IsNotUserDefined ?? false) continue;
                    project.AddPropertyData(dataToAddToPropertyLibrary);
                }
            }

        }

        protected static void ReadAnalysisSettings(XObjectElement xAnalysisSettings, Rocfall3Project project, XDocumentWithMetadata xDoc)
        {
            project.ProjectSettings.fromXML(xAnalysisSettings, xDoc);
            // Files older than 1.008 get a fixed dissipation mode and uncoupled impulses,
            // replacing whatever the settings loaded. For example, a 1.007 file is overridden,
            // while a 1.009 file keeps its stored values.
            if (project.file_saved_version < 1.008)
            {
                project.ProjectSettings.engineConditions.dissipation_mode = Rocfall3ProjectSettings.eFrictionalDissipationMethods.MAX_INSTANTANEOUS_RATE_ENERGY_DISSIPATION;
                project.ProjectSettings.engineConditions.couple_impulses = false;
            }
        }

    }

    public class PersisterConstants : LORRAVIAPersisterConstants
    {
        public const string ROCFALL3_ASSEMBLY_VERSION_LABEL = "ROCFALL3_ASSEMBLY_VERSION";
        /// <summary>
        /// Written as version metadata on each save; ReadAnalysisSettings compares loaded versions
        /// against 1.008.
        /// </summary>
        public const double ROCFALL3_FILE_VERSION = 1.009;
        public const string ROCFALL3_FILE_VERSION_LABEL = "ROCFALL3_FILE_VERSION";

        /// <summary>
        /// Extensions are stored without a leading dot; Path.ChangeExtension adds it.
        /// </summary>
        public const string ROCFALL3_ZIP_EXTENSION = "rocfall3";
        public const string ROCFALL3_PROJECT_EXTENSION = "r3Dmodel";
        public const string ROCFALL3_GEOM_EXTENSION = "r3Dgeom";

        public const string ROCFALL3_DISPLAY_FILE_VERSION_LABEL = "ROCFALL3_DISPLAY_FILE_VERSION";
        public const double ROCFALL3_DISPLAY_FILE_VERSION = 1.0;
        public const string ROCFALL3_DISPLAY_OPTIONS = "r3Ddisplay";

        public const string ROCFALL3_ENGINE_LOG_FILE = "engine.log";
        public const string ROCFALL3_ENGINE_CRC_FILE = "engine.crc";
        public const string ROCFALL3_ENGINE_ERR_FILE = "engine.err";

        public const string ROCFALL3_COMPUTE_EXTENSION = "r3Dcompute";
        public const string ROCFALL3_COMPUTE_HELPER_EXTENSION = "r3Dcomphelper";
        /// <summary>
        /// A two-part extension: ChangeExtension on model.r3Dmodel yields model.r3Dcompute.crc.
        /// </summary>
        public const string ROCFALL3_COMPUTE_CRC_EXTENSION = "r3Dcompute.crc";

        public const string ROCFALL3_RESULT_ROCK_PATH_EXTENSION = "txt";
        public const string ROCFALL3_STATS_FILE_EXT = "r3stats";
        public const string RALTEVIO_ROCFALL3RESULT_VERSION_LABEL = "ROCFALL3_RESULT_VERSION";
        public const double RALTEVIO_ROCFALL3RESULT_VERSION = 1.0;

        public const string ROCFALL3_RESULTS_EXTENSION = "r3Dresults";
        public const string ROCFALL2_FILE_EXTENSION = "fal8";


        public const string ROCFALL3_LINE_PARAMS_VERSION_LABEL = "ROCFALL3_LINE_PARAMS_VERSION_LABEL";
        public const double ROCFALL3_LINE_PARAMS_VERSION = 1.0;
    }

}
