using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using System.IO;

namespace Slide3
{
    /// <summary>
    /// Writes all block model strength functions of the project to a serial hierarchical stream in
    /// a long action.
    /// </summary>
    class BlockModelWriter
    {
        //function library guid not needed, because this is read into functionlibrary when Slide is opened. 
        protected SlideProject project;

        protected LORRAVIA.SerialHierarchicalDocumentWithMetadata _shDoc;
        protected LORRAVIA.SerialHierarchicalObjectElement _shRootObject;
        protected LORRAVIA.SerialHierarchicalObjectElement _shCurrentNodeObject;

        public const string SLIDE_MODEL_BLOCK_MODEL_FILE_VERSION_LABEL = "SLIDE_MODEL_BLOCK_MODEL_FILE_VERSION";

        public const double SLIDE_MODEL_BLOCK_MODEL_FILE_VERSION = 1.0;
        public const string SLIDE_MODEL_BLOCK_MODEL_FILE_ROOT_LABEL = "SLIDE_MODEL_BLOCK_MODEL";

        /// <summary>
        /// Material index markers: -1 for an empty material and -2 for a library material that is
        /// not among the used properties.
        /// </summary>
        public const short empty_mat = -1;
        public const short UNUSED_MAT_INDEX = -2;

        private string log;

        public BlockModelWriter(Project project_)
        {
            this.project = project_ as SlideProject;
        }

        public void SaveBlockModels(Stream stream) 
        {
            // The count written in the header includes only the functions that the body writes.
            this.WriteHeader(stream);
            (this.project as LORRAVIA.Project).LongActionHandler.SetupLongAction("Writing block models", true, false, null);
            (this.project as LORRAVIA.Project).LongActionHandler.DoLongAction(WriteBody, null);
            (this.project as LORRAVIA.Project).LongActionHandler.KeepAlive(1000);
            // The footer closes the document only after the long action and its keep-alive have
            // returned.
            this.WriteFooter();
        }

        public void SaveBlockModels(string bmFileName) {
            using (FileStream fileStream = Alphaleonis.Win32.Filesystem.File.Create(bmFileName))
            {
                this.SaveBlockModels(fileStream);
            }
        }

        protected void WriteHeader(Stream stream)
        {
            this._shDoc = new LORRAVIA.SerialHierarchicalDocumentWithMetadata();
            this._shRootObject = _shDoc.beginSave(stream, SLIDE_MODEL_BLOCK_MODEL_FILE_ROOT_LABEL, out log);
            // The reader reads this Int32 as the number of objects that follow. The material lists
            // are rebuilt first, as the body rebuilds them, so the count matches what it writes.
            List<MaterialData> matLib = this.project.MaterialsLibrary.OfType<MaterialData>().ToList();
            foreach (BlockModelStrengthFunction bm in this.project.functionLibrary.BlockModelFunctions)
                bm?.CreateMaterialDictionary(matLib);
            this._shRootObject.Write(project.functionLibrary.BlockModelFunctions.Count(IsWritten));

            // The metadata key differs from the version label constant declared above.
            this._shDoc.addVersionMetadata("SLIDE3_BLOCK_MODEL_VERSION_LABEL", BlockModelWriter.SLIDE_MODEL_BLOCK_MODEL_FILE_VERSION, "F3");
        }

        protected void WriteBody(object sender, System.ComponentModel.DoWorkEventArgs e) { 
            LORRAVIA.RFCBackgroundWorker bw = sender as LORRAVIA.RFCBackgroundWorker;

            int total = 0;
            foreach (BlockModelStrengthFunction func in this.project.functionLibrary.BlockModelFunctions)
            {
                total += func.NumBlocks;
            }

            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Restart();
            // Without a background worker nothing is written, and the header count will not match
            // the body.
            if (bw == null)
                return;
            // Build a dictionary containing the indices of the materials that are actually used.
            // This dictionary will be given to the BlockModel in the WriteAppearOnlyFields method
            // so, only the 'used' materials will be serialized.  
            bw.LongActionHandler.ExecOnGUI(() =>
            {
                Dictionary<string, short> usedMatIndex = new Dictionary<string, short>();
                List<MaterialData> matLib = this.project.MaterialsLibrary.OfType<MaterialData>().ToList();

                List<MaterialData> usedProps = this.project.UsedProperties.OfType<MaterialData>().ToList();
                // create a parallel object search dictionary
                Dictionary<MaterialData, short> usedPropDict = new Dictionary<MaterialData, short>();
                for (short i = 0; i < usedProps.Count; i++)
                {
                    usedPropDict[usedProps[i]] = i;
                }

                // loop over all of the right hand side object available in materials view, get the values from the dictionary of used 
                // properties.
                for (short i = 0; i < matLib.Count; i++)
                {
                    short s_val = BlockModelWriter.UNUSED_MAT_INDEX;
                    // A material that appears in the library but not in the used properties maps
                    // to UNUSED_MAT_INDEX. For example, used properties [A,B] with library [B,C,A]
                    // map B to 1, C to -2 and A to 0.
                    if (usedPropDict.TryGetValue(matLib[i], out s_val))
                    {
                        usedMatIndex[matLib[i].ID] = s_val;
                    }
                    else
                    {
                        usedMatIndex[matLib[i].ID] = BlockModelWriter.UNUSED_MAT_INDEX;
                    }
                }

                for (int i = 0; i < this.project.functionLibrary.BlockModelFunctions.Count; i++)
                {
                    BlockModelStrengthFunction bm = this.project.functionLibrary.BlockModelFunctions[i];

                    bm.CreateMaterialDictionary(matLib);

                    if (bm == null)
                        return;

                    // Functions with no blocks or no materials are skipped and produce no object
                    // in the stream.
                    if (IsWritten(bm))
                    {
                        // set the used material indices
                        if (bm.BlockModel != null)
                        {
                            // Each model gets its own copy, so one model changing its map does not
                            // affect the others.
                            bm.BlockModel.MaterialIDToIndex = new Dictionary<string, short>(usedMatIndex);
                        }

                        this._shCurrentNodeObject = this._shRootObject.beginWriteNewObject(bm.Name);
                        bm.toSerialObject(this._shCurrentNodeObject, this._shDoc);
                        this._shRootObject.endWriteNewObject();
                    }
                }
                if (bw != null)
                {
                    bw.ReportProgress(100);
                    bw.Result = true;
                }
            });

        }

        /// <summary>
        /// Whether the body writes an object for the function: it needs blocks and at least one
        /// material. The header counts the functions with this same test.
        /// </summary>
        private static bool IsWritten(BlockModelStrengthFunction bm)
        {
            return bm != null && bm.ContainsBlocks && bm.MatDataList != null && bm.MatDataList.Count >= 1;
        }

        protected void WriteFooter()
        {
            this._shDoc.endSave(true);
        }
    }
}
