/*
 * Restores block models that are stored as subfiles of the project archive. ReadHeader must run
 * first, because it opens the hierarchical document and sets the root object that
 * ReadBlockModelsInBk walks, one object per model, on the worker started by
 * SetUpLongActionAndRead. For each model the function data is deserialized, and the named archive
 * entry is extracted to a temp file and read using an index-to-material-ID map, all on the GUI
 * thread. The worker's Result reports success or failure.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BlockModel;
using LORRAVIA;

namespace RS3.IO
{
    /// <summary>
    /// Handles reading block model from file
    /// </summary>
    public class RS3BlockModelReader : BlockModelReader
    {
        /// <summary>
        /// This holds the same project as the base, typed as RS3Project so RS3-only libraries can
        /// be reached.
        /// </summary>
        private readonly RS3Project _rs3Proj;
        public RS3BlockModelReader(RS3Project project) : base(project, "block_model")
        {
            _rs3Proj = project;
        }

        protected override bool ReadBlockModels(out string log)
        {
            // The actual reading happens in ReadBlockModelsInBk, run as a long action, and its log
            // comes back through the out parameter.
            return SetUpLongActionAndRead(ReadBlockModelsInBk, out log);
        }

        protected override void ReadHeader(Stream stream, string rootLabel, out string log)
        {
            // With no label given, this falls back to the root label RS3BlockModelWriter saves
            // under, so files from that writer open.
            if (rootLabel == null)
                rootLabel = RS3BlockModelWriter.RS3_MODEL_BLOCK_MODEL_FILE_ROOT_LABEL;
            // Both fields are replaced here, and ReadBlockModelsInBk dereferences them later, so
            // this must precede it.
            _shDoc = new SerialHierarchicalDocumentWithMetadata();
            _shRootObject = _shDoc.beginLoad(stream, rootLabel, out log);
        }

        /// <summary>
        /// Reads the block model(s), which are saved as subfiles in a zipfile, from the Archive.
        /// This version starts a long action, so that the reading can be performed in a background thread.
        /// This does not necessarily need to be the last serialized part of the project (though it may often
        /// be for some applications, like RS3).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReadBlockModelsInBk(object sender, DoWorkEventArgs e)
        {
            var bw = sender as RFCBackgroundWorker;
            BlockModelReadArgs arg = e.Argument as BlockModelReadArgs;
            var sw = new Stopwatch();
            sw.Restart();
            bool success = true;
            try
            {
                // An already-ended root means nothing was stored. This return, and the two below
                // it, skip the final progress report and leave Result unset.
                if (_shRootObject.getIsEndOfObject())
                {
                    return;
                }

                var functionLibrary1 = _rs3Proj.GetFunctionLibrary();
                if (!(functionLibrary1 is RS3FunctionLibrary functionLibrary))
                {
                    return;
                }
                if (arg == null)
                {
                    return;
                }

                // One child object is read per model. arg.numModels must match how many were
                // written.
                for (int i = 0; i < arg.numModels; i++)
                {
                    _shCurrentNodeObject = _shRootObject.ReadObjectElement(null);
                    Project.LongActionHandler.ExecOnGUI(() =>
                    {
                        //blockmodelfunction should have been deserialized in the projection deserialization.
                        var blockModelFunction = functionLibrary.BlockModelFunction;

                        blockModelFunction.fromSerialObject(_shCurrentNodeObject, _shDoc);
                        // The string follows the serialized function data and names the archive
                        // entry that holds the block model file.
                        string archivedName = _shCurrentNodeObject.ReadString();
                        string tempFile = Path.GetTempFileName();
                        Archive.extract_file(archivedName, tempFile);
                        // The map is rebuilt for every model from the current library order.
                        var materialMap = GetMaterialMap();
                        var blockModelRead = FileWriterHelper.ReadBlockModel(tempFile, materialMap);
                        blockModelFunction.BlockModelNew = blockModelRead;
                        blockModelFunction.CreateMaterialDictionary(_rs3Proj.MaterialsLibrary.Cast<MaterialProperty>().ToList());
                        //initiallize materilidtomaterialrow dictionary
                        foreach (var obj in _rs3Proj.PropertyLibrary.OfType<MaterialData>())
                        {
                            // Only the first CHILD material found is promoted, because of the
                            // break.
                            if (obj.BlockType == MaterialData.BlockModelType.CHILD)
                            {
                                obj.SetAsBlockModelMasterMaterial();
                                break;
                            }
                        }
                    });
                    // Any data left unread in the model's object marks the read as failed and
                    // stops the loop.
                    if (!_shCurrentNodeObject.getIsEndOfObject())
                    {
                        success = false;
                        sw.Stop();
                        break;
                    }

                    if (bw != null && sw.ElapsedMilliseconds > 100L)
                    {
                        // The percentage is clamped to at least 1. For example, i = 0 gives 0,
                        // which becomes 1, and i = 3 of 4 gives 75.
                        int prog = System.Math.Max(1, (int)(100.0 * ((double)i / (double)arg.numModels)));
                        bw.ReportProgress(prog);
                        sw.Restart();
                    }
                }
            }
            catch (System.Exception)
            {
                // Exceptions are swallowed here, and the failure is reported only through Result.
                success = false;
            }
            finally
            {
                sw.Stop();
            }

            // Without a worker, nothing reports progress or a result.
            if (bw == null)
            {
                return;
            }
            bw.ReportProgress(100);
            bw.Result = success;
        }

        /// <summary>
        /// Maps each MaterialData's zero-based position in MaterialsLibrary, as a short, to its ID.
        /// An empty library gives an empty map.
        /// </summary>
        private Dictionary<short,string> GetMaterialMap()
        {
            Dictionary<short,string> map = new Dictionary<short,string>();
            List<MaterialData> mats = _rs3Proj.MaterialsLibrary.OfType<MaterialData>().ToList();
            for (short i = 0; i < mats.Count; i++)
            {
                map[i] = mats[i].ID;
            }
            return map;
        }
    }
}
