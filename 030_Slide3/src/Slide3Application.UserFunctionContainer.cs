/*
 * Defines the persistence constants (version labels, version numbers, file extensions) and a
 * reader/writer pair that move a project's block model through a hierarchical serial document and
 * the project archive. The writer writes the root object, a block model version entry in the
 * metadata, one object holding the block model function's data and an archive key, and then the
 * block data itself as an archive entry under that key. The reader loads the header, checks the
 * version entry and picks one of two background read routines; the newer one reads the key back
 * and extracts the block data from the archive. Both read routines parse on a background worker
 * and make every change to the project through the GUI thread. Material indices in the block data
 * are turned into material IDs through maps built from the project's materials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LORRAVIA;
using BlockModel;
using Slide3BlockModel;

namespace Slide3
{
    public class PersisterConstants : LORRAVIAPersisterConstants
    {
        public const string SLIDE_SURFACE_OPTION_VERSION_LABEL = "SLIDE_SURFACE_OPTION_VERSION";
        public const double SLIDE_SURFACE_OPTION_VERSION = 1.002;
        public const string SLIDE_ASSEMBLY_VERSION_LABEL = "SLIDE_ASSEMBLY_VERSION";
        public const string SLIDE_FILE_VERSION_LABEL = "SLIDE_FILE_VERSION";
        public const double SLIDE_FILE_VERSION = 3.0; //2.0 = Slide 2017, 3.0 = Slide 3.0

        public const string Slide_PROJECT_EXTENSION = "slide3m2";
        public const string Slide_PROJECT_2017_EXTENSION = "slide3dmodel";
        public const string SLIDE3_GEOMETRY_NODE_VERSION_LABEL = "SLIDE3_GEOMETRY_NODE_VERSION_LABEL";
        public const double SLIDE3_GEOMETRY_NODE_VERSION = 1.001;
        public const string SLIDE3_BLOCK_MODEL_VERSION_LABEL = "SLIDE3_BLOCK_MODEL_VERSION_LABEL";
        /// <summary>
        /// This is the threshold between the two block model formats: the reader uses the
        /// archive-based path when the stored version is at least 2.0, and the legacy inline reader
        /// only acts below it.
        /// </summary>
        public const double SLIDE3_BLOCK_MODEL_VERSION = 2.000;

        /// <summary>
        /// The new modifier hides a base constant of the same name, so code that goes through
        /// PersisterConstants gets this value.
        /// </summary>
        public new const string Slide_GEOM_EXTENSION = "slide3dgeom";
        public const string Slide_BLOCK_MODEL_EXTENSION = "slide3dbm";
        public const string Slide_COMPUTE_EXTENSION = "slide3c2";
        public const string Slide_COMPUTE_2017_EXTENSION = "slide3compute";
        public const string Slide_SURFACE_LOG_FILE = "error_summary.txt";
        public const string Slide_ENGINE_LOG_FILE = "errorcodes.txt";
        public const string Slide_ENGINE_CRC_FILE = "results.crc";
        public const string Slide_COMPUTE_TIME_FILE = "compute_time.txt";
        public const string Slide_BINARY_INDX_2017_FILE = "idx";
        public const string Slide_BINARY_INDX_FILE = "RFCIDX";

        public const string RALTEVIO_SLIDERESULT_GEOM_OBJECT_EXTENSION = "slide3dresobj";
        public const string RALTEVIO_SLIDERESULT_VERSION_LABEL = "SLIDE_RESULT_VERSION";
        public const double RALTEVIO_SLIDERESULT_VERSION = 2.008;
        public const double SLIDE7_FILE_VERSION = 7.024;
        public const double SLIDE8_FILE_VERSION = 9.041;

        public const double SLIDE2_BLOCK_MODEL_VERSION = 9.033;

        public const string Slide_STATS_GLOBAL_MIN_FILE_EXT = "sl3p";

        /// <summary>
        /// Unlike the extensions above, the extensions in this group include the leading dot.
        /// </summary>
        public const string SLIDE_MULTI_SCENARIO_FILE_EXT = ".slmd";
        public const string SLIDE_SINGLE_FILE_EXT = ".sli";
        public const string SLIDE_ZIPPED_SINGLE_FILE_EXT = ".slim";

        public const string SLIDE_SHARED_PROP_FILE_EXT = ".slsp";
        public const string SLIDE_MULTI_MANAGER_FILE_EXT = ".slmm";
        public const string SLIDE_SCENARIO_FILE_EXT = ".slsc";
        public const string SLIDE_RESULT_FILE_EXT = ".s01";
        public const string SLIDE_BLOCK_MODEL_SECTION_FILE_EXT = ".slscbm";

        public const string RS3_ZIP_EXTENSION = "rs3d";
        public const string RS3_2_PROJECT_EXTENSION = "rs3dmodel";
        public const string RS3_3_PROJECT_EXTENSION = "rs3v3model";

        public const string RS3_GEOM_EXTENSION = "rs3dgeom";
        public const string RS3_MESH_EXTENSION = "rs3dmesh";
    }

    /// <summary>
    /// Used to open files from Slide3 v1.0.4 and beyond
    /// </summary>
    internal partial class Slide3BlockModelReader : BlockModel.BlockModelReader
    {
        /// <summary>
        /// The concrete project is kept so the reader can reach its materials library and function
        /// library.
        /// </summary>
        private readonly SlideProject _project;

        public Slide3BlockModelReader(SlideProject project) : base(project, "block_model")
        {
            _project = project;
        }

        /// <summary>
        /// Returns false without reading anything when the version entry is missing or does not
        /// parse. For example, a stored "2.000" parses to 2.0 and selects the V2 routine, and
        /// "1.000" selects the older one.
        /// </summary>
        protected override bool ReadBlockModels(out string log)
        {
            log = "";

            string versionString;
            double version;
            if (_shDoc.Metadata.TryGetValue(PersisterConstants.SLIDE3_BLOCK_MODEL_VERSION_LABEL, out versionString) &&
                double.TryParse(versionString, out version))
            {
                if (version >= PersisterConstants.SLIDE3_BLOCK_MODEL_VERSION)
                    return SetUpLongActionAndRead(read_block_models_in_bk_V2, out log);
                return SetUpLongActionAndRead(read_block_models_in_bk, out log);
            }

            return false;
        }

        /// <summary>
        /// Must run before ReadBlockModels, which reads the metadata of the document created here.
        /// A null label falls back to the writer's root label, so files written by
        /// Slide3BlockModelWriter open without naming it.
        /// </summary>
        protected override void ReadHeader(Stream stream, string rootLabel, out string log)
        {
            if (rootLabel == null)
                rootLabel = Slide3BlockModelWriter.SLIDE_MODEL_BLOCK_MODEL_FILE_ROOT_LABEL;

            this._shDoc = new SerialHierarchicalDocumentWithMetadata();
            this._shRootObject = this._shDoc.beginLoad(stream, rootLabel, out log);
        }


        //May need this logic if we are reading from a block model from the database, which are stored as single ".burp" files
        public bool ReadBlockModelsLegacy(string bmFileName, out string log)
        {
            log = null;
            if (File.Exists(bmFileName))
            {
                using (var fs = File.OpenRead(bmFileName))
                {
                    ReadHeader(fs, null, out log);
                    // The log from ReadHeader is overwritten here, so only the read's log reaches
                    // the caller.
                    return ReadBlockModels(out log);
                }
            }
            log = "File does not exist";
            return false;
        }

        /// <summary>
        /// Background DoWork handler for files below version 2.0. It reads args.numModels child
        /// objects in order from the root object.
        /// </summary>
        private void read_block_models_in_bk(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            RFCBackgroundWorker worker = (sender as RFCBackgroundWorker);
            BlockModelReadArgs args = e.Argument as BlockModelReadArgs;

            var sw = new System.Diagnostics.Stopwatch();
            sw.Restart();

            var completed = true;
            try
            {
                // An empty root returns before the final progress report, so worker.Result is left
                // unset on this path.
                if (_shRootObject.getIsEndOfObject())
                    return;

                if (args.numModels > 0)
                {
                    // Any existing block model is cleared only when at least one model is
                    // expected, so a file listing no models leaves the current one in place.
                    Project.LongActionHandler.ExecOnGUI(new System.Action(() =>
                    {
                        _project.functionLibrary.BlockModelFunction = null;
                    }));
                }

                for (int i = 0; i < args.numModels; i++)
                {
                    // The element is read on the worker thread and stored in a field that the GUI
                    // closure below reads.
                    this._shCurrentNodeObject = this._shRootObject.ReadObjectElement(null);

                    Project.LongActionHandler.ExecOnGUI(new System.Action(() =>
                    {
                        BlockModelFunctionData bm = new BlockModelFunctionData(Slide3BlockModelDataTypeNamesSingleton.Instance);
                        bm.fromSerialObject(this._shCurrentNodeObject, this._shDoc);
                        // In files of this version the legacy reader then reads the define type
                        // and any inline block bytes.
                        Slide3BlockModelIOLegacy.fromSerialObjectLegacy(bm, this._shCurrentNodeObject, this._shDoc);
                        bm.UpdateMaterialList();

                        _project.functionLibrary.BlockModelFunction = bm;
                        // The material dictionary is built only after the function is assigned and
                        // uses the whole materials library.
                        bm.CreateMaterialDictionary(_project.MaterialsLibrary.Cast<MaterialProperty>().ToList());

                        // The same object also becomes the project's temporary strength function.
                        _project.TempBlockModelStrengthFunction = bm;
                    }));

                    //We have not finished loading the file
                    if (!this._shCurrentNodeObject.getIsEndOfObject())
                    {
                        completed = false;
                        sw.Stop();
                        break;
                    }

                    if (worker != null)
                    {
                        if (sw.ElapsedMilliseconds > 100)
                        {
                            // Progress is at least 1 and stays below 100 until the end. For
                            // example, i = 3 of 10 gives 30, and i = 0 gives 1. It is only
                            // reported after more than 100 ms since the last report.
                            int iProg = (int) Math.Max(1, (100 * ((double) i / ((double) args.numModels))));
                            worker.ReportProgress(iProg);
                            sw.Restart();
                        }
                    }
                }
            }
            catch (Exception )
            {
                completed = false;
            }
            finally
            {
                sw.Stop();
            }

            if (worker != null)
            {
                // The final 100% and the result are reported however the loop ended, unless the
                // root was empty.
                worker.ReportProgress(100);
                worker.Result = completed;
            }
        }

        /// <summary>
        /// Same flow as read_block_models_in_bk, but the block data comes from an archive entry
        /// instead of the inline bytes.
        /// </summary>
        private void read_block_models_in_bk_V2(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            RFCBackgroundWorker worker = (sender as RFCBackgroundWorker);
            BlockModelReadArgs args = e.Argument as BlockModelReadArgs;

            var sw = new System.Diagnostics.Stopwatch();
            sw.Restart();

            var completed = true;
            try
            {
                if (_shRootObject.getIsEndOfObject())
                    return;

                if (args.numModels > 0)
                {
                    Project.LongActionHandler.ExecOnGUI(new System.Action(() =>
                    {
                        _project.functionLibrary.BlockModelFunction = null;
                    }));
                }

                for (int i = 0; i < args.numModels; i++)
                {
                    this._shCurrentNodeObject = this._shRootObject.ReadObjectElement(null);

                    Project.LongActionHandler.ExecOnGUI(new System.Action(() =>
                    {
                        BlockModelFunctionData bm = new BlockModelFunctionData(Slide3BlockModelDataTypeNamesSingleton.Instance);
                        bm.fromSerialObject(this._shCurrentNodeObject, this._shDoc);
                        // On this path the version is at least 2.0, so this call reads nothing and
                        // the next value in the element is the key written by the writer.
                        Slide3BlockModelIOLegacy.fromSerialObjectLegacy(bm, this._shCurrentNodeObject, this._shDoc);

                        //As we migrate to the new block model format, use the block model file in the ZIP
                        string blockModelFile = _shCurrentNodeObject.ReadString();
                        // GetTempFileName creates an empty file, which the extracted entry then
                        // fills.
                        string tempFile = Path.GetTempFileName();
                        Archive.extract_file(blockModelFile, tempFile);

                        //MaterialData order is needed
                        var materialMap = GetMaterialMap();

                        //dictionary is the material map
                        BlockModelNew bmNew = FileWriterHelper.ReadBlockModel(tempFile, materialMap);
                        // The block data read from the archive becomes the function's block model.
                        bm.BlockModelNew = bmNew;

                        bm.UpdateMaterialList();
                        _project.functionLibrary.BlockModelFunction = bm;

                        bm.CreateMaterialDictionary(_project.MaterialsLibrary.Cast<MaterialProperty>().ToList());
                        _project.TempBlockModelStrengthFunction = bm;

                    }));

                    //We have not finished loading the file
                    if (!this._shCurrentNodeObject.getIsEndOfObject())
                    {
                        completed = false;
                        sw.Stop();
                        break;
                    }

                    if (worker != null)
                    {
                        if (sw.ElapsedMilliseconds > 100)
                        {
                            int iProg = (int) Math.Max(1, (100 * ((double) i / ((double) args.numModels))));
                            worker.ReportProgress(iProg);
                            sw.Restart();
                        }
                    }
                }
            }
            catch (Exception )
            {
                completed = false;
            }
            finally
            {
                sw.Stop();
            }

            if (worker != null)
            {
                worker.ReportProgress(100);
                worker.Result = completed;
            }
        }

        /// <summary>
        /// Order of Materials in the Material Library must match the mat value set in the block model.
        /// If a material is missing, it will be set to 'empty'.
        /// </summary>
        /// <returns></returns>
        private Dictionary<short, string> GetMaterialMap()
        {
            // Material indices are positions among the MaterialData entries of the library. For
            // example, a library [A, B, C] gives {0: A.ID, 1: B.ID, 2: C.ID}. Entries of other
            // types are skipped and do not take a position.
            var materialMap = new Dictionary<short, string>();
            var materials = _project.MaterialsLibrary.OfType<MaterialData>().ToList();
            for (short i = 0; i < materials.Count; i++)
                materialMap[i] = materials[i].ID;

            return materialMap;
        }

        /// <summary>
        /// Functions used to read the legacy Block Models that were stored inside the .slide proj file.
        /// This works when the .burp files are stored inside the .slide proj, as in 2017.
        /// This is no longer supported with the introduction of Slide 3.0 external databases
        /// </summary>
        private static partial class Slide3BlockModelIOLegacy
        {
            public static void fromSerialObjectLegacy(BlockModelFunctionData bm, SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {
                // The version comes from the whole document's metadata, so every object in one
                // file takes the same branch.
                double blockModelFileVersion = shDoc.getVersionMetadata(PersisterConstants
                    .SLIDE3_BLOCK_MODEL_VERSION_LABEL);

                if (blockModelFileVersion < PersisterConstants.SLIDE3_BLOCK_MODEL_VERSION) //2.0 was introduced in Slide 3.0
                {
                    // An empty define type ends the read here, leaving bm as fromSerialObject
                    // filled it and the count unread.
                    string DefType = shObject.ReadString();
                    if (!String.IsNullOrEmpty(DefType))
                    {
                        bm.DefineType =
                            (BlockModelFunctionData.BlockModelDefineType)EnumViewConverter
                                .GetEnumValueFromFileLabel(typeof(BlockModelFunctionData.BlockModelDefineType),
                                    DefType);
                    }
                    else
                        return;

                    // The count is the byte length of the serialized legacy block model. A value
                    // of zero or less means there are no inline blocks.
                    int count = shObject.ReadInt32();
                    if (count > 0)
                    {
                        BinaryReader br = new BinaryReader(new MemoryStream(shObject.ReadBytes(count)));
                        var bmOld = new BlockModelWithMaterial(0);
                        bmOld.Deserialize(br);
                        bm.BlockModelNew = ConvertOldToNew(bmOld);
                    }
                }
            }

            /// <summary>
            /// Builds a block model of the current format from a legacy one: the grid (rotation,
            /// block size and origin) is fitted to the block centres and each block's material is
            /// put at its grid index. Null when there are no blocks or no grid fits them.
            /// </summary>
            private static BlockModelNew ConvertOldToNew(BlockModelWithMaterial bmOld)
            {
                if (bmOld?.Blocks == null || bmOld.Blocks.Count == 0)
                    return null;

                List<devDept.Geometry.Point3D> centres = bmOld.Blocks
                    .Select(b => new devDept.Geometry.Point3D(b.Location.X, b.Location.Y, b.Location.Z)).ToList();
                // The old parameters are used when they are BlockModelParameters, and defaults
                // otherwise. They are passed by ref, so the estimator can update them.
                BlockModelParameters parameters = bmOld.Parameters as BlockModelParameters ?? new BlockModelParameters();
                if (!BlockModelCoordinateEstimator.Estimate(centres, ref parameters, out BlockModelCoordinateSystemWithOffset coords) || coords == null)
                    return null;

                var names = Slide3BlockModelDataTypeNamesSingleton.Instance;
                var materialBuilder = new Slide3BlockModelDataTypeFactory(names).GetDataTypeBuilders(new[] { names.Material }).First();
                foreach (MaterialBlock block in bmOld.Blocks)
                {
                    // Each block's material is stored at the grid index that the fitted coordinate
                    // system gives for the block's centre.
                    materialBuilder.AddData(block.Material, coords.WorldToIndex((block.Location.X, block.Location.Y, block.Location.Z)));
                }
                // The result holds a single data type, the materials, indexed through a
                // HashBasedIndexer.
                return new BlockModelNew(coords, new HashBasedIndexer(), new[] { materialBuilder.BuildDataType() });
            }
        }
    }

    internal class Slide3BlockModelWriter : BlockModel.BlockModelWriter
    {
        private readonly SlideProject _slidePoj;

        public const string SLIDE_MODEL_BLOCK_MODEL_FILE_ROOT_LABEL = "SLIDE_MODEL_BLOCK_MODEL";
        /// <summary>
        /// Index written for library materials that are not among the used properties.
        /// </summary>
        private const short UNUSED_MAT_INDEX = -2;

        public Slide3BlockModelWriter(SlideProject project) : base(project, "block_model")
        {
            _slidePoj = project;
        }

        /// <summary>
        /// Creates or truncates the file and closes it at once, so the result is always an empty
        /// file.
        /// </summary>
        public static void SaveBlockModelsLegacy(string bmFileName)
        {
            //No longer supported with the introduction of Slide 3.0 external databases
            using (var fs = File.Create(bmFileName))
            {
            }
        }

        /// <summary>
        /// The version entry is written with three decimals, for example "2.000", which the reader
        /// parses and compares against the same constant.
        /// </summary>
        protected override void WriteHeader(Stream stream)
        {
            this.ShDoc = new SerialHierarchicalDocumentWithMetadata();
            string errMsg;
            this.ShRootObject = this.ShDoc.beginSave(stream, SLIDE_MODEL_BLOCK_MODEL_FILE_ROOT_LABEL, out errMsg);
            this.ShRootObject.Write(1);
            ShDoc.addVersionMetadata(PersisterConstants.SLIDE3_BLOCK_MODEL_VERSION_LABEL, PersisterConstants.SLIDE3_BLOCK_MODEL_VERSION, "F3");
        }

        /// <summary>
        /// The whole body runs on the GUI thread and only when the sender is an
        /// RFCBackgroundWorker. Otherwise nothing past the header is written.
        /// </summary>
        protected override void WriteBody(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var bw = sender as RFCBackgroundWorker;
            var sw = new System.Diagnostics.Stopwatch();
            sw.Restart();

            if (bw != null)
            {
                bw.LongActionHandler.ExecOnGUI(new System.Action(() =>
                {
                    var mapFromDbToFile = new Dictionary<string, short>();

                    var materialsLibrary = _slidePoj.MaterialsLibrary.OfType<MaterialData>().ToList();

                    _slidePoj.UsedProperties.Refresh();
                    // Used properties are refreshed first so the indices reflect the materials
                    // currently in use.
                    var usedProperties = _slidePoj.UsedProperties.OfType<MaterialData>().ToList();

                    var mapMaterialToIdx = new Dictionary<MaterialData, short>();
                    for (short i = 0; i < usedProperties.Count; i++)
                    {
                        mapMaterialToIdx[usedProperties[i]] = i;
                    }

                    // Each library material ID maps to its position among the used properties, or
                    // to UNUSED_MAT_INDEX. For example, library [A, B, C] with used [C, A] gives
                    // A→1, B→-2, C→0.
                    for (short i = 0; i < materialsLibrary.Count; i++)
                    {
                        //Empty material has an index of UNUSED_MAT_INDEX
                        if (mapMaterialToIdx.TryGetValue(materialsLibrary[i], out short key))
                        {
                            mapFromDbToFile[materialsLibrary[i].ID] = key;
                        }
                        else
                        {
                            mapFromDbToFile[materialsLibrary[i].ID] = UNUSED_MAT_INDEX;
                        }
                    }

                    var bmFunction = _slidePoj.functionLibrary.BlockModelFunction;
                    // With no block model function the body returns without reporting progress or
                    // setting a result.
                    if (bmFunction == null)
                        return;

                    // The dictionary is rebuilt before the block checks below.
                    bmFunction.CreateMaterialDictionary(materialsLibrary.Cast<MaterialProperty>().ToList());

                    //if bm is null or there are no blocks to be saved, return 
                    if (!bmFunction.ContainsBlocks || bmFunction.MatDataList == null ||bmFunction.MatDataList.Count < 1)
                        return;

                    // The block data writer gets its own copy of the ID-to-index map.
                    var mapFromFileToDb = new Dictionary<string, short>(mapFromDbToFile);

                    //block model is function name
                    this.ShCurrentNodeObject = this.ShRootObject.beginWriteNewObject(bmFunction.Name);

                    bmFunction.toSerialObject(this.ShCurrentNodeObject, this.ShDoc);
                    // The key is written right after the function data, where the V2 reader reads
                    // it back, and it also names the archive entry.
                    string blockModelDbKey = base.GenerateBlockModelDatabaseKey(bmFunction);

                    this.ShCurrentNodeObject.Write(blockModelDbKey);
                    this.ShRootObject.endWriteNewObject();

                    string tempFilePath = Path.GetTempFileName();

                    // The block data goes first to a temp file and is then copied into the archive
                    // under the key.
                    FileWriterHelper.WriteBlockModel(bmFunction.BlockModelNew, tempFilePath, mapFromFileToDb);

                    //Add burp file to the archive
                    Archive.create_file_from_file(blockModelDbKey, tempFilePath);

                    // Only this path, where a model was actually saved, reports completion and
                    // sets the result to true.
                    bw.ReportProgress(100);
                    bw.Result = true;
                }));
            }
        }
    }
}
