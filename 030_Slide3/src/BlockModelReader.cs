/*
 * Loads block model strength functions from a serialized hierarchical document into the project's
 * function library. ReadBlockModels opens the document, reads the model count from the root, and
 * runs read_block_models_in_bk as a long action. That worker replaces the library contents,
 * deserializes each model on the GUI thread and reports progress, and its bool result decides the
 * overall outcome. The document and element fields are shared between the caller and the worker,
 * so ReadHeader must run first.
 */
using System;
using System.Linq;
using System.Diagnostics;
using LORRAVIA;
using System.IO;

namespace Slide3
{
    class BlockModelReader
    {
        protected SlideProject project;

        protected LORRAVIA.SerialHierarchicalDocumentWithMetadata _shDoc;
        protected LORRAVIA.SerialHierarchicalObjectElement _shRootObject;
        protected LORRAVIA.SerialHierarchicalObjectElement _shCurrentNodeObject;

        public BlockModelReader(SlideProject project_) {
            this.project = project_;
        }

        /// <summary>
        /// A null root label falls back to the block model root label, and log receives the
        /// loader's message.
        /// </summary>
        protected void ReadHeader(Stream stream, string rootLabel, out string log)
        {
            if (rootLabel == null) { 
                rootLabel = "SLIDE_MODEL_BLOCK_MODEL";
            }
            this._shDoc = new LORRAVIA.SerialHierarchicalDocumentWithMetadata();
            this._shRootObject = _shDoc.beginLoad(stream, rootLabel, out log);
        }

        /// <summary>
        /// Returns true at once, without the background read, when the root holds no data.
        /// Otherwise, a worker result that is missing or false sets log to a fixed message and
        /// makes the method return false.
        /// </summary>
        public bool ReadBlockModels(Stream stream, out string log) {
            this.ReadHeader(stream, null, out log);
            (this.project as LORRAVIA.Project).LongActionHandler.SetupLongAction("Reading block models", true, false, null);
            BlockModelReadArgs arg = new BlockModelReadArgs();
            if (this._shRootObject.getIsEndOfObject())
            {
                return true;
            }
            else arg.numModels = this._shRootObject.ReadInt32();

            bool? returnVal = (this.project as LORRAVIA.Project).LongActionHandler.DoLongAction(read_block_models_in_bk, arg) as bool?;

            bool success = true;
            if (!returnVal.HasValue || !returnVal.Value) {
                log = "Could not read block models.";
                success = false;
            }
                    
            this._shDoc.endLoad(false);
            
            return success;
        }

        /// <summary>
        /// Checks that the file exists first and returns false with a message rather than opening a
        /// missing file.
        /// </summary>
        public bool ReadBlockModels(string bmFileName, out string log)
        {
            log = null;
            
            bool retVal;
            if (File.Exists(bmFileName)) {
                using (FileStream fileStream = File.OpenRead(bmFileName))
                {
                    retVal = this.ReadBlockModels(fileStream, out log);
                }
            }
            else
            {
                log = "File does not exist";
                return false;
            }
                
            return retVal;
               
        }

        /// <summary>
        /// Sets bw.Result to true only if every model was read and its element fully consumed. Any
        /// exception ends the loop and is reported as a false result rather than thrown.
        /// </summary>
        protected void read_block_models_in_bk(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            LORRAVIA.RFCBackgroundWorker bw = sender as LORRAVIA.RFCBackgroundWorker;
            BlockModelReadArgs args = e.Argument as BlockModelReadArgs;
            
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Restart();
            bool success = true;
            try
            {
                if (this._shRootObject.getIsEndOfObject())
                {
                    // An empty root counts as success only when no models were expected.
                    if (bw != null) { bw.Result = args.numModels == 0; }
                    return;
                }

                // Clear the list of block models if there were any
                if (args.numModels > 0)
                {
                    // The existing functions are cleared only when at least one model follows, so
                    // a zero count keeps the current library.
                    this.project.LongActionHandler.ExecOnGUI(() =>
                    {
                        this.project.functionLibrary.BlockModelFunctions.Clear();
                    });
                }
                for (int i = 0; i < args.numModels; i++)
                {
                    // The lambda below reads this field when it runs, so the field must still hold
                    // this model's element at that time.
                    this._shCurrentNodeObject = this._shRootObject.ReadObjectElement();

                    //can only create the block model functions on the "GUI thread"
                    this.project.LongActionHandler.ExecOnGUI(() =>
                    {
                        // Read the block model function
                        BlockModelStrengthFunction bmFunc = new BlockModelStrengthFunction();
                        bmFunc.fromSerialObject(this._shCurrentNodeObject, this._shDoc);
                        bmFunc.UpdateMaterialList();
                        this.project.functionLibrary.BlockModelFunctions.Add(bmFunc);
                        bmFunc.CreateMaterialDictionary(this.project.MaterialsLibrary.Cast<MaterialData>().ToList());
                    });

                    // An element that still has unread data after deserializing stops the loop and
                    // fails the read.
                    if (!this._shCurrentNodeObject.getIsEndOfObject())
                    {
                        success = false;
                        stopWatch.Stop();
                        break;
                    }

                    // Progress is reported at most about every 100 ms and is at least 1 percent;
                    // for example, model 5 of 20 reports 25 and model 0 reports 1.
                    if (bw != null && stopWatch.ElapsedMilliseconds > 100) {
                        int progressPercentage = Math.Max(1, (int)(100.0 * ((double)i / (double)args.numModels)));
                        bw.ReportProgress(progressPercentage);
                        stopWatch.Restart();
                    }

                }
                
                    
            }
            catch (Exception) {
                
                success = false;

            }
            finally {
                stopWatch.Stop();
            }

            // Progress ends at 100 percent whether or not the read succeeded.
            if (bw != null) {
                bw.ReportProgress(100);
                bw.Result = success;
            }
            
        }

        protected class BlockModelReadArgs
        {
            public int numModels;
            public BlockModelReadArgs()
            {
                this.numModels = 0;
            }
        }

    }
}
