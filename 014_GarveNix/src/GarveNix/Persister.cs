/*
 * Reads and writes the project data that lies outside the geometry as XObjectElement trees:
 * stages, save time, property library, settings and group definitions. It also derives sibling
 * file paths from a project path and hands whole-project loading and saving to FileIOV2.
 * SaveNonGeometricData and ReadNonGeometricData use the same element names. Property entries are
 * matched on read by the ValueType label written on save. On read the stages come first, then the
 * property library, then the borehole water link, then the settings.
 */
using JointBlock_Model;
using LORRAVIA;
using GarveNix.IO;
using System.Collections.ObjectModel;
using System.IO;

namespace GarveNix
{
    public class Persister : LORRAVIA.IOCore.Persister
    {
        #region Read MESH data from Temp
        /// <summary>
        /// Returns the checksum stored beside the project's temporary base file. It returns
        /// uint.MaxValue when there is no temporary base file or when the stored text cannot be
        /// read or parsed. When the checksum file does not exist the result is 0, so 0 and
        /// uint.MaxValue report different cases.
        /// </summary>
        public static uint GetTempCRC(GarveNixProject project)
        {
            // crc file location
            if (project.TempBaseFile == null)
                return uint.MaxValue; // not a valid crc

            string temploc = TemporaryPersistence.getTemporaryDirectory();
            // The checksum file takes the temp file's name with its extension swapped, e.g.
            // model.tmp becomes model.garvenix_compute.crc.
            string crcname = Path.ChangeExtension(project.TempBaseFile, PersisterConstants.GARVENIX_COMPUTE_CRC_EXTENSION);
            uint temp_crc = 0;

            if (File.Exists(crcname))
            {
                try
                {
                    using (StreamReader rdr = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(crcname, FileMode.Open)))
                    {
                        string tempRead = rdr.ReadToEnd();
                        // The whole file must hold one unsigned 32-bit decimal number; surrounding
                        // whitespace is accepted, so "1234\n" gives 1234, while text or a value
                        // above 4294967295 throws and ends in the catch.
                        temp_crc = System.Convert.ToUInt32(tempRead);
                    }
                }
                catch (System.Exception)
                {
                    return uint.MaxValue; // not a valid crc
                }
            }

            return temp_crc;
        }
        #endregion

        public static string GetDisplayOptionsFileLocation(string projectFileLocation)
        {
            // The display options file sits next to the project with only the extension changed,
            // e.g. model.garvenix_model gives model.garvenix_display.
            return Path.ChangeExtension(projectFileLocation, PersisterConstants.GARVENIX_DISPLAY_OPTIONS);
        }
        
        public static GarveNixProject OpenProject(string location, ILongActionHandler action_handler, IDefaultsIO defaultsProvider, out string log, NodeReader.SupplementaryData supplementary_data = null, bool skipMeshLoading = false)
        {
            log = null;
            // The log comes from FileIOV2.load; supplementary_data and skipMeshLoading are passed
            // through unchanged.
            return GarveNix.IO.FileIOV2.load(location, action_handler, defaultsProvider, out log, supplementary_data, skipMeshLoading);
        }
        public static bool SaveProject(GarveNixProject project, string new_location, out string log)
        {
            (bool success, string msg) = GarveNix.IO.FileIOV2.save_overwrite(new_location, project);
            log = msg;
            return success;
        }
        public static string GetGeomFileLocation(string projectFileLocation)
        {
            return Path.ChangeExtension(projectFileLocation, PersisterConstants.GARVENIX_GEOM_EXTENSION);
        }
        /// <summary>
        /// Fills an existing project from an element written by SaveNonGeometricData.
        /// PropertyLibrary and BoreholeSettings may be missing and are then skipped. Stages is used
        /// without a null check, so it must be present.
        /// </summary>
        public static void ReadNonGeometricData(XObjectElement xProject, GarveNixProject project, XDocumentWithMetadata xDoc)
        {
            ReadStages(xProject.ObjectElement("Stages"), project, xDoc);

            // The stored save time is read onto the project; the read time is used only when none
            // is stored.
            long last_save_time = System.DateTime.Now.ToFileTime();
            last_save_time = xProject.Item("LastSaveTime", last_save_time);
            project.LastFileSaveTime = System.DateTime.FromFileTime(last_save_time);

            //***Property Library MUST COME BEFORE the Settings getting read***
            ReadPropertyLibrary(xProject.ObjectElement("PropertyLibrary"), project, xDoc);

            //Update the settings for Borehole since they need a reference to the water settings
            UpdateBoreholeWaterSettings(project);

            project.AnalysisSetting.fromXML(xProject.ObjectElement("AnalysisSettings"), xDoc);
            project.DescriptionSetting.fromXML(xProject.ObjectElement("DescriptionSetting"), xDoc);
            project.functionLibrary.fromXML(xProject.ObjectElement("functionLibrary"), xDoc);
            project.SeismicLoad.fromXML(xProject.ObjectElement("SeismicLoad"), xDoc);

            XObjectElement xBoreholeSettings = xProject.ObjectElement("BoreholeSettings");
            // Files without BoreholeSettings leave the current borehole settings as they are.
            if (xBoreholeSettings != null)
                project.GarveNixModelGraph.borehole_container.BoreholeSettings.fromXML(xBoreholeSettings, xDoc);
            ReadGroupInformation(xProject.ObjectElement("GroupDefinitions"), project, xDoc);
        }

        /// <summary>
        /// Builds the project element in the order ReadNonGeometricData reads it. The project is
        /// stamped with the current time first, so the saved LastSaveTime equals the value held in
        /// memory.
        /// </summary>
        public static XObjectElement SaveNonGeometricData(XDocumentWithMetadata xDoc, XObjectElement xProject, GarveNixProject project)
        {
            project.LastFileSaveTime = System.DateTime.Now;
            //Write application metadata
            xDoc.addVersionMetadata(PersisterConstants.GARVENIX_FILE_VERSION_LABEL, PersisterConstants.GARVENIX_FILE_VERSION, "F3");
            xDoc.addVersionMetadata("RFC_CAD_MODEL_VERSION_LABEL", 3.0, "F3");

            //Store the number of Stages
            xProject.Add(new XObjectElement("StageCount", typeof(int), project.Stages.Count));

            //Store the last save time
            xProject.Add(new XObjectElement("LastSaveTime", typeof(long), project.LastFileSaveTime.ToFileTime()));

            //store the stages
            xProject.Add(SaveStages(new XObjectElement("Stages", typeof(ReadOnlyObservableCollection<Stage>)), project.Stages, xDoc));

            //Store the number of PropertyData
            xProject.Add(new XObjectElement("PropertyCount", typeof(int), project.PropertyLibrary.Count));

            //Save out the PropertyLibrary
            xProject.Add(SavePropertyLibrary(new XObjectElement("PropertyLibrary", typeof(ReadOnlyCollection<PropertyData>)), project.PropertyLibrary, xDoc));

            //Save out the Analysis Settings
            xProject.Add(project.AnalysisSetting.toXML(new XObjectElement("AnalysisSettings", typeof(AnalysisSettings)), xDoc));

            //Save out the Description Setting
            xProject.Add(project.DescriptionSetting.toXML(new XObjectElement("DescriptionSetting", typeof(DescriptionSettings)), xDoc));

            xProject.Add(project.functionLibrary.toXML(new XObjectElement("functionLibrary", typeof(GarveNixFunctionLibrary)), xDoc));

            //Save out the Seismic Loading
            xProject.Add(project.SeismicLoad.toXML(new XObjectElement("SeismicLoad", typeof(JointBlockSeismicLoading)), xDoc));
            
            //Save out Borehole Settings
            xProject.Add(project.GarveNixModelGraph.borehole_container.BoreholeSettings.toXML(new XObjectElement("BoreholeSettings", typeof(BoreholeSettings)), xDoc));

            xProject.Add(SaveGroupInformation(new XObjectElement("GroupDefinitions", typeof(ObservableCollection<GroupModel>)), project, xDoc));

            return xProject;
        }

        /// <summary>
        /// Writes one Stage element per stage in collection order, each tagged with the stage's
        /// runtime type.
        /// </summary>
        protected static XObjectElement SaveStages(XObjectElement xStages, IReadOnlyObservableCollection<Stage> stages, XDocumentWithMetadata xDoc)
        {
            //Store the Project Groups
            foreach (Stage stage in stages)
            {
                xStages.Add(stage.toXML(new XObjectElement("Stage", stage.GetType()), xDoc));
            }

            return xStages;
        }

        /// <summary>
        /// Creates stages from the Stages element and adds them to the project. The loop stops
        /// after the first element, so a file with three stages loads one and an empty element
        /// loads none.
        /// </summary>
        protected static void ReadStages(XObjectElement xStages, StagedProject project, XDocumentWithMetadata xDoc)
        {
            foreach (var xStage in xStages.ObjectElements())
            {
                Stage stage = new Stage("", "");
                stage.fromXML(xStage, xDoc);
                project.addStage(stage);
                break; //Only one stage for now
            }
        }

        /// <summary>
        /// Deletes the unused Empty Physical Meshes
        /// </summary>
        /// <param name="project"></param>
        public static void RemoveGarbage(CAD3DProject project)
        {
            // Candidates are collected before any removal, so the graph is not changed while its
            // geometry enumerator is walking it.
            System.Collections.Generic.List<PrimitiveGeomNode> garbage = new System.Collections.Generic.List<PrimitiveGeomNode>();
            foreach (GeometryNode node in project.GeomGraph.GeometryNodeEnumerator)
            {
                if (node is PrimitiveGeomNode)
                {
                    PrimitiveGeomNode pnode = node as PrimitiveGeomNode;
                    // Only hidden primitive geometry with no children counts as garbage; visible
                    // or still-used nodes stay.
                    if (pnode.Children.Count == 0 && pnode.hide_from_visibility_tree)
                        garbage.Add(pnode);
                }
            }

            foreach (PrimitiveGeomNode node in garbage)
            {
                project.GeomGraph.removeSurfaceImprintWritable(node);
                project.GeomGraph.removeSubTreeFromGraph(node);
            }
        }

        /// <summary>
        /// Each entry's ValueType becomes the label that ReadPropertyLibrary switches on. It is the
        /// property's FileLabel, or the full type name such as GarveNix.MaterialData when FileLabel
        /// is null or empty.
        /// </summary>
        protected static XObjectElement SavePropertyLibrary(XObjectElement xPropertyLibrary, ReadOnlyCollection<PropertyData> propertyLibrary, XDocumentWithMetadata xDoc)
        {
            //Store the Project Groups
            foreach (PropertyData property in propertyLibrary)
            {
                XObjectElement data = new XObjectElement("PropertyData", property.GetType());
                if (string.IsNullOrEmpty(property.FileLabel))
                    data.ValueType = property.GetType().ToString();
                else
                    data.ValueType = property.FileLabel;

                xPropertyLibrary.Add(property.toXML(data, xDoc));
            }
            return xPropertyLibrary;
        }

        /// <summary>
        /// Rebuilds property data from the labels written by SavePropertyLibrary. Several cases
        /// accept two labels, e.g. "Material Property" and "GarveNix.MaterialData", so either form
        /// loads. An unlisted label leaves data null and the entry is skipped without error.
        /// </summary>
        protected static void ReadPropertyLibrary(XObjectElement xPropertyLibrary, GarveNixProject project, XDocumentWithMetadata xDoc)
        {
            if (xPropertyLibrary == null) return;
            foreach (XObjectElement xProperty in xPropertyLibrary.ObjectElements())
            {
                PropertyData data = null;
                switch (xProperty.ValueType)
                {
                    case "GarveNix.MaterialData":
                    case "Material Property":
                        // Types with restoreDefaults get defaults in the project's units before
                        // fromXML reads over them; materials use project.Units while the other
                        // types use AnalysisSetting.Units.
                        data = new MaterialData(project);
                        ((MaterialData)data).restoreDefaults(project.Units);
                        break;
                    case "Bolt Property":
                        data = new BlockJointBoltData(project);
                        break;
                    case "Load Property":
                        data = new JointBlockLoadConditions(project);
                        ((JointBlockLoadConditions)data).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "Support Pressure Property":
                        data = new SupportPressureConditions(project);
                        ((SupportPressureConditions)data).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "Shotcrete Conditions Property":
                        data = new ShotcreteConditions(project);
                        ((ShotcreteConditions)data).restoreDefaults(project.AnalysisSetting.Units);
                        break;
                    case "Joint Property":
                    case "Interface Property":
                        data = new JointData(project);
                        break;
                    case "Synthetic Joint Data":
                        data = new SyntheticJointData(project);
                        break;
                    case "Measured Joint Data":
                        data = new MeasuredJointData(project);
                        break;
                    case "Single Section Data":
                        data = new SingleSectionData();
                        break;
                    case "Shotcrete Property":
                        data = new ShotcreteData(project);
                        break;
                    case "Slope Limit":
                        data = new GarveNixSlopeLimitData();
                        break;
                    case "Water Surface":
                        data = new WaterSurfaceData();
                        break;
                    case "Water Table Surface By Location":
                        data = new WaterSurfaceByLocationData();
                        break;
                    case "PWP Point Set":
                    case "PWPPointSetData":
                        data = new PWPPointSetData();
                        break;
                    case "Borehole Property":
                    case "RFC.BoreholeData":
                        data = new BoreholeData();
                        break;
                }

                if (data != null)
                {
                    data.fromXML(xProperty, xDoc);
                    // Items are added in file order, after fromXML has filled them.
                    project.AddPropertyData(data);
                }
            }
        }
        /// <summary>
        /// Points the model graph at the first WaterSurfaceData marked as the borehole setting,
        /// then assigns GeomGraph.borehole_water_settings to every borehole. If no property is
        /// marked, borehole_water_settings is not changed here.
        /// </summary>
        public static void UpdateBoreholeWaterSettings(GarveNixProject project)
        {
            //adjust the water surface and borehole settings
            foreach (PropertyData baseprop in project.PropertyLibrary)
            {
                if (baseprop is WaterSurfaceData && (baseprop as WaterSurfaceData).is_borehole_setting)
                {
                    project.GarveNixModelGraph.borehole_water_settings = baseprop as WaterSurfaceData;
                    break;
                }
            }
            //update the boreholes and make sure they reference the settings object that is managed by GarveNixProject
            foreach (BoreholeData bh in project.BoreholePropsLibrary)
            {
                bh.water_settings = project.GeomGraph.borehole_water_settings;
            }
        }
    }
}
