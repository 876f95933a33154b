/*
 * Moves the non-geometric state of a SlideProject into and out of an XObjectElement tree, and
 * writes the engine's compute file. SaveNonGeometricData stamps version metadata into the
 * document, then adds the stages, the property library and each settings block under fixed element
 * names. ReadNonGeometricData looks up those same names, so renaming an element on one side needs
 * the same change on the other. Each property is written with a label in ValueType, and
 * ReadPropertyLibrary switches on that label to pick the concrete class before calling its
 * fromXML. RemoveGarbage prunes the geometry graph, and SaveComputeFile switches the thread
 * culture only while it writes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LORRAVIA;
using LORRAVIA.IO;

namespace Slide3
{
    /// <summary>
    /// Reads and writes the non-geometric part of a slope project (stages, property library,
    /// settings and function library) as the "project" entry of the project archive; the geometry
    /// nodes and the block models are written by SlideNodeWriter and Slide3BlockModelWriter.
    /// Writes the engine's compute file too (SaveComputeFile).
    /// </summary>
    public class Persister : LORRAVIA.IOCore.Persister
    {
        /// <summary>
        /// Reads what SaveNonGeometricData wrote. Stages come first, then the property library
        /// (whose properties the settings may refer to), then the settings. A missing settings
        /// element leaves that setting at its defaults. isImport is true when the data is merged
        /// into another project, where the stages and settings of that project are kept.
        /// </summary>
        public static void ReadNonGeometricData(XObjectElement xProject, SlideProject project, XDocumentWithMetadata xDoc, bool isImport)
        {
            // The version comes from the metadata of xDoc rather than from xProject, and it is
            // stored on the project before any element is read.
            project.file_saved_version = xDoc.getVersionMetadata(PersisterConstants.SLIDE_FILE_VERSION_LABEL);

            // On import the file's stages are never passed to addStage, so the receiving project
            // keeps its own stage list.
            if (!isImport)
                ReadStages(xProject.ObjectElement("Stages"), project, xDoc);

            // A missing LastSaveTime falls back to the current time, so LastFileSaveTime is always
            // set. The stored value is a Windows file time written by ToFileTime, and FromFileTime
            // turns it back into local time.
            long curr_val = xProject.Item("LastSaveTime", DateTime.Now.ToFileTime());
            project.LastFileSaveTime = DateTime.FromFileTime(curr_val);

            // The property library is read before the import return below, so an import still adds
            // the file's properties to the project passed in.
            ReadPropertyLibrary(xProject.ObjectElement("PropertyLibrary"), project, xDoc);

            // On import, everything after this point is skipped, so the receiving project's
            // settings and geosynthetic file list stay as they were.
            if (isImport)
                return;

            // Each settings object is filled in place by its fromXML. These element names must
            // match the ones SaveNonGeometricData writes, or that setting silently keeps its
            // current values.
            readIfPresent(xProject, "AnalysisSettings", xDoc, project.AnalysisSetting);
            readIfPresent(xProject, "SurfaceOptions", xDoc, project.SurfOptions);
            readIfPresent(xProject, "GroundwaterSettings", xDoc, project.GWSetting);
            readIfPresent(xProject, "SeismicLoad", xDoc, project.SeismicLoad);
            readIfPresent(xProject, "StatisticsSettings", xDoc, project.StatsSetting);
            readIfPresent(xProject, "DesignStandardSettings", xDoc, project.DesignStandardSetting);
            readIfPresent(xProject, "GenAnisoAdvancedOptions", xDoc, project.genAnisoAdvancedOptions);
            readIfPresent(xProject, "AutomaticTensionCrackSettings", xDoc, project.AutomaticTensionCrackSettings);
            readIfPresent(xProject, "MultiPlanarSettings", xDoc, project.MultiPlanarSettings);
            readIfPresent(xProject, "FunctionLibrary", xDoc, project.functionLibrary);

            // The list is replaced only when the element exists. Once it is present it is cleared
            // first, so an element with no File children empties the list.
            XObjectElement xFiles = xProject.ObjectElement("UserDefinedGeosyntheticFiles");
            if (xFiles != null)
            {
                project.ProjectUserDefinedGeosyntheticFiles.Clear();
                foreach (XObjectElement xFile in xFiles.ObjectElements())
                    project.ProjectUserDefinedGeosyntheticFiles.Add(xFile.Item("Path", ""));
            }
        }

        /// <summary>
        /// Both checks matter here. A missing element leaves the object untouched, and a null
        /// settings object is skipped instead of throwing.
        /// </summary>
        private static void readIfPresent(XObjectElement xProject, string name, XDocumentWithMetadata xDoc, IXMLConvertible setting)
        {
            XObjectElement xSetting = xProject.ObjectElement(name);
            if (xSetting != null && setting != null)
                setting.fromXML(xSetting, xDoc);
        }

        /// <summary>
        /// Removes primitive nodes that have no children and are hidden from the visibility tree,
        /// so they are not saved.
        /// </summary>
        public static void RemoveGarbage(SlideProject project)
        {
            // Matching nodes are collected first and removed in a second loop, so the graph is not
            // changed while GeometryNodeEnumerator walks it.
            List<PrimitiveGeomNode> remList = new List<PrimitiveGeomNode>();
            foreach (GeometryNode node in project.GeomGraph.GeometryNodeEnumerator)
            {
                if (node is PrimitiveGeomNode)
                {
                    PrimitiveGeomNode primNode = node as PrimitiveGeomNode;
                    // Both conditions must hold. A hidden node with children is kept, and so is a
                    // visible childless one.
                    if (primNode.Children.Count == 0 && primNode.hide_from_visibility_tree) remList.Add(primNode);
                }
            }

            foreach (PrimitiveGeomNode remNode in remList)
            {
                // Each node's surface imprint is removed first, then its subtree leaves the graph.
                // Only childless nodes are collected, so that subtree is the node alone.
                project.GeomGraph.removeSurfaceImprintWritable(remNode);
                project.GeomGraph.removeSubTreeFromGraph(remNode);
            }
        }

        /// <summary>
        /// Writes the stages, the property library, the settings, the function library and the
        /// list of user geosynthetic files under xProject, and the file version into the document
        /// metadata.
        /// </summary>
        public static XObjectElement SaveNonGeometricData(XDocumentWithMetadata xDoc, XObjectElement xProject, SlideProject project)
        {
            // The save time is set on the project before it is written, so the stored LastSaveTime
            // matches the in-memory value.
            project.LastFileSaveTime = DateTime.Now;

            // Two version labels go into the metadata. ReadNonGeometricData reads back only the
            // file version label.
            xDoc.addVersionMetadata(PersisterConstants.SLIDE_FILE_VERSION_LABEL, PersisterConstants.SLIDE_FILE_VERSION);
            xDoc.addVersionMetadata(PersisterConstants.SLIDE_SURFACE_OPTION_VERSION_LABEL, PersisterConstants.SLIDE_SURFACE_OPTION_VERSION);

            xProject.Add(new XObjectElement("StageCount", typeof(Int32), project.Stages.Count));
            xProject.Add(new XObjectElement("LastSaveTime", typeof(Int64), project.LastFileSaveTime.ToFileTime()));

            // Stages are written before the property library, the same order in which they are
            // read.
            xProject.Add(SaveStages(new XObjectElement("Stages", typeof(ReadOnlyObservableCollection<Stage>)), project.Stages, xDoc));

            xProject.Add(new XObjectElement("PropertyCount", typeof(Int32), project.PropertyLibrary.Count));
            xProject.Add(SavePropertyLibrary(new XObjectElement("PropertyLibrary", typeof(ReadOnlyCollection<PropertyData>)), project.PropertyLibrary, xDoc));

            // Unlike readIfPresent, nothing here checks for null. Every settings object and the
            // function library must exist when saving, or toXML throws.
            xProject.Add(project.AnalysisSetting.toXML(new XObjectElement("AnalysisSettings", typeof(AnalysisSettings)), xDoc));
            xProject.Add(project.SurfOptions.toXML(new XObjectElement("SurfaceOptions", typeof(SurfaceOptions)), xDoc));
            xProject.Add(project.GWSetting.toXML(new XObjectElement("GroundwaterSettings", typeof(GroundwaterSettings)), xDoc));
            xProject.Add(project.SeismicLoad.toXML(new XObjectElement("SeismicLoad", typeof(SlideSeismicLoading)), xDoc));
            xProject.Add(project.StatsSetting.toXML(new XObjectElement("StatisticsSettings", typeof(StatisticsSettings)), xDoc));
            xProject.Add(project.DesignStandardSetting.toXML(new XObjectElement("DesignStandardSettings", typeof(DesignStandardSettings)), xDoc));
            xProject.Add(project.genAnisoAdvancedOptions.toXML(new XObjectElement("GenAnisoAdvancedOptions", typeof(GeneralizedAnisotropicAdvancedOptions)), xDoc));
            xProject.Add(project.AutomaticTensionCrackSettings.toXML(new XObjectElement("AutomaticTensionCrackSettings", typeof(TensionCrackData)), xDoc));
            xProject.Add(project.MultiPlanarSettings.toXML(new XObjectElement("MultiPlanarSettings", typeof(MultiPlanarModel)), xDoc));
            xProject.Add(project.functionLibrary.toXML(new XObjectElement("FunctionLibrary", typeof(SlideFunctionLibrary)), xDoc));

            // Each path becomes a File child holding a Path item, which is the shape the reader's
            // loop walks.
            XObjectElement xFiles = new XObjectElement("UserDefinedGeosyntheticFiles", typeof(List<string>));
            foreach (string file in project.ProjectUserDefinedGeosyntheticFiles)
            {
                XObjectElement xFile = new XObjectElement("File", typeof(string));
                xFile.Item("Path", file);
                xFiles.Add(xFile);
            }
            xProject.Add(xFiles);

            // The same xProject that was passed in is returned once it is filled.
            return xProject;
        }

        /// <summary>
        /// Writes the engine input for the project at loc (loc with the compute extension), then
        /// its CRC, which results are matched against, and marks it valid. False with the message
        /// in log when it can't be written.
        /// </summary>
        public static bool SaveComputeFile(SlideProject project, string loc, out string log)
        {
            // log stays null when the write succeeds.
            log = null;
            // The culture is captured before the try block so that finally can restore it even
            // when the writer throws.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // ChangeExtension swaps only the extension. For example, C:\a\b.slide3 becomes
                // C:\a\b with PersisterConstants.Slide_COMPUTE_EXTENSION in place of .slide3.
                string computeFileLoc = System.IO.Path.ChangeExtension(loc, PersisterConstants.Slide_COMPUTE_EXTENSION);
                // The engine reads numbers with a point as the decimal separator, so the file is
                // written in the invariant culture whatever the machine's settings.
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                new Slide3DComputeFileWriter(computeFileLoc, project).SaveSlide3ComputeFile();

                // The CRC and the valid flag follow the complete write, so an exception from the
                // writer leaves both of them unwritten.
                SaveComputeFileCRC(computeFileLoc);
                project.IsComputeFileValid = true;
                SaveComputeFileValidFlag(computeFileLoc, true);
            }
            catch (Exception ex)
            {
                // Any exception becomes a false return carrying its message, and it is not
                // rethrown.
                log = ex.Message;
                return false;
            }
            finally
            {
                // Restoring the culture here covers both the success path and the failure path.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            return true;
        }

        protected static void ReadStages(XObjectElement xStages, SlideProject project, XDocumentWithMetadata xDoc)
        {
            // A missing Stages element adds no stages.
            if (xStages == null)
                return;
            foreach (XObjectElement xStage in xStages.ObjectElements())
            {
                // Each stage starts empty, is filled by fromXML and is added in file order, so the
                // saved stage order carries over on read.
                Stage stage = new Stage("");
                stage.fromXML(xStage, xDoc);
                project.addStage(stage);
            }
        }

        /// <summary>
        /// Each property is recreated from the label SavePropertyLibrary wrote (its file label, or
        /// its type name when it has none); unknown labels are skipped.
        /// </summary>
        protected static void ReadPropertyLibrary(XObjectElement xPropertyLibrary, SlideProject project, XDocumentWithMetadata xDoc)
        {
            // A missing PropertyLibrary element leaves the project's properties unchanged.
            if (xPropertyLibrary == null)
                return;
            foreach (XObjectElement xPropertyData in xPropertyLibrary.ObjectElements())
            {
                PropertyData propData = null;
                // ValueType holds the label that SavePropertyLibrary wrote. Several cases accept
                // both a file label and the full type name, which is what gets written when
                // FileLabel is empty. For example, a MaterialData with no label is saved as
                // Slide3.MaterialData.
                switch (xPropertyData.ValueType)
                {
                    case "Material Property":
                    case "Slide3.MaterialData":
                        // restoreDefaults runs before fromXML further down, so any value that
                        // fromXML does not overwrite stays at the default for the project's units.
                        propData = new MaterialData(project);
                        (propData as MaterialData).restoreDefaults(project.Units);
                        break;
                    case "Bolt Property":
                    case "Slide3.SlideBoltData":
                        propData = new SlideBoltData(project);
                        (propData as SlideBoltData).restoreDefaults(project.Units);
                        break;
                    case LoadConditions.FILELABEL:
                    case "Slide3.SlideLoadConditions":
                        propData = new SlideLoadConditions(project);
                        (propData as SlideLoadConditions).restoreDefaults(project.Units);
                        break;
                    case "Borehole Property":
                    case "LORRAVIA.BoreholeData":
                        propData = new BoreholeData();
                        break;
                    case AnisotropicSurfaceData.ANISOTROPIC_SURFACE_STRING:
                        propData = new AnisotropicSurfaceData(project);
                        break;
                    case AnisotropicSurfaceData.ANISOTROPIC_SURFACE_BY_LOCATION_STRING:
                        propData = new AnisotropicSurfaceByLocationData(project);
                        break;
                    case WaterSurfaceData.WATER_SURFACE_STRING:
                        propData = new WaterSurfaceData();
                        break;
                    case WaterSurfaceByLocationData.WATER_SURFACE_BY_LOCATION_STRING:
                        propData = new WaterSurfaceByLocationData();
                        break;
                    case "PWP Point Set":
                        propData = new PWPPointSetData();
                        break;
                    case SingleSectionData.SINGLE_SECTION_DATA_STRING:
                        propData = new SlideSingleSectionData();
                        break;
                    case MultiSectionData.MULTI_SECTION_DATA_STRING:
                        propData = new MultiSectionData();
                        break;
                    case SlopeLimitData.SLOPE_LIMIT_STRING:
                    case "Slide3.SlopeLimitData":
                        propData = new SlopeLimitData();
                        break;
                    case MultiplanarSurfaceData.MULTIPLANAR_SURFACE_STRING:
                    case "Slide3.MultiplanarSurfaceData":
                        propData = new MultiplanarSurfaceData();
                        break;
                    case "NCPGrid Data":
                    case "Slide3.NurbControlPointGridData":
                        propData = new NurbControlPointGridData();
                        break;
                    case SurfaceResultsData.SLIDE_RESULT_DATA_STRING:
                    case "Slide3.SurfaceResultsData":
                        propData = new SurfaceResultsData();
                        break;
                    case TensionCrackData.TENSION_CRACK_STRING:
                        propData = new TensionCrackData();
                        break;
                    case TensionCrackByLocationData.TENSION_CRACK_BY_LOCATION_STRING:
                        propData = new TensionCrackByLocationData();
                        break;
                    case FocusSearchSettings.FOCUS_SEARCH_STRING:
                        propData = new FocusSearchSettings();
                        break;
                    case WeakLayerSurfaceData.WEAK_LAYER_SURFACE_STRING:
                        propData = new WeakLayerSurfaceData();
                        break;
                    case WeakLayerSurfaceByLocationData.WEAK_LAYER_SURFACE_BY_LOCATION_STRING:
                        propData = new WeakLayerSurfaceByLocationData();
                        break;
                    case UserDefinedSphereData.USER_DEFINED_SPHERE_STRING:
                        propData = new UserDefinedSphereData();
                        break;
                    case UserDefinedEllipsoidData.USER_DEFINED_ELLIPSOID_STRING:
                        propData = new UserDefinedEllipsoidData();
                        break;
                    case UserDefinedInfPlanesData.USER_DEFINED_INF_PLANES_STRING:
                        propData = new UserDefinedInfPlanesData();
                        break;
                    case UserDefinedNurbsData.USER_DEFINED_NURBS_STRING:
                        propData = new UserDefinedNurbsData();
                        break;
                }

                // An unrecognised label leaves propData null, so that entry is dropped without an
                // error.
                if (propData != null)
                {
                    propData.fromXML(xPropertyData, xDoc);
                    // Properties are added in the order they appear in the file.
                    project.AddPropertyData(propData);
                }
            }
        }

        protected static XObjectElement SaveStages(XObjectElement xStages, IReadOnlyObservableCollection<Stage> stages, XDocumentWithMetadata xDoc)
        {
            foreach (Stage stage in stages)
            {
                // Every stage element is named Stage and typed with the stage's runtime type.
                xStages.Add(stage.toXML(new XObjectElement("Stage", stage.GetType()), xDoc));
            }
            return xStages;
        }

        protected static XObjectElement SavePropertyLibrary(XObjectElement xPropertyLibrary, ReadOnlyCollection<PropertyData> propertyLibrary, XDocumentWithMetadata xDoc)
        {
            foreach (PropertyData propData in propertyLibrary)
            {
                // The element is typed with the property's runtime type, while ValueType is set
                // separately below.
                XObjectElement xPropData = new XObjectElement("PropertyData", propData.GetType());

                // The type name stands in for a missing file label.
                if (propData.FileLabel == "")
                {
                    xPropData.ValueType = propData.GetType().ToString();
                }
                else
                {
                    // The file label takes precedence whenever it is set. ReadPropertyLibrary
                    // needs a case for every label written here, or that property is lost on read.
                    xPropData.ValueType = propData.FileLabel;
                }
                // toXML fills xPropData, and its return value is what gets added to the library.
                xPropertyLibrary.Add(propData.toXML(xPropData, xDoc));
            }
            return xPropertyLibrary;
        }
    }
}
