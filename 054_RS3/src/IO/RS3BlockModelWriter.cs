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
    /// Handles writing block model to file
    /// </summary>
    public class RS3BlockModelWriter : BlockModelWriter
    {
        private readonly RS3Project _rs3Proj;
        public const string RS3_MODEL_BLOCK_MODEL_FILE_ROOT_LABEL = "RS3_MODEL_BLOCK_MODEL";

        /// <summary>
        /// Reserved index for materials that have no row; it sits outside the range of real row
        /// numbers.
        /// </summary>
        private const short UNUSED_MAT_INDEX = -2;

        /// <summary>
        /// Constructor.
        /// </summary>
        public RS3BlockModelWriter(RS3Project project) : base(project, "block_model")
        {
            _rs3Proj = project;
        }

        protected override void WriteBody(object sender, DoWorkEventArgs e)
        {
            var bw = sender as RFCBackgroundWorker;
            var sw = new Stopwatch();
            sw.Restart();
            // Without a background worker nothing is written, because the whole body runs inside
            // this call.
            bw?.LongActionHandler.ExecOnGUI(() =>
            {
                //get the blockModleFunctionData
                var blockModelFunctionData = _rs3Proj.PropertyFunctions.BlockModelFunction;
                if (blockModelFunctionData == null) return;
                //return if blockmodelfunctiondata doesn't have blocks or is void.
                if (!blockModelFunctionData.ContainsBlocks || blockModelFunctionData.MatDataList == null ||
                    blockModelFunctionData.MatDataList.Count < 1)
                {
                    return;
                }

                //material id to row
                IReadOnlyList<ComputeFileWriter.SolidMaterialEntry> materials =
                    ComputeFileWriter.GetSolidMaterials(_rs3Proj, false, false);
                var matIDtoMatRow = new Dictionary<string, short>();
                for (short i = 0; i < materials.Count; i++)
                {
                    // The short cast assumes every material row number fits in a short.
                    matIDtoMatRow[materials[i].Data.ID] = (short)materials[i].ID;
                }

                //write block model and archive name.
                ShCurrentNodeObject = ShRootObject.beginWriteNewObject(blockModelFunctionData.Name);
                blockModelFunctionData.toSerialObject(ShCurrentNodeObject, ShDoc);

                // This archive name must match the one used for the subfile below, because the
                // reader extracts the subfile by this stored string.
                ShCurrentNodeObject.Write("block_model_new");

                // The object is closed before the subfile is made, so the archive name is part of
                // the serialized object when it is closed.
                ShRootObject.endWriteNewObject();

                //write the blockmodel to temp file
                string tempFile = Path.GetTempFileName();
                FileWriterHelper.WriteBlockModel(blockModelFunctionData.BlockModelNew, tempFile, matIDtoMatRow);

                //add file to archive create subfile need filename as key, not full directory

                Archive.create_file_from_file("block_model_new", tempFile);

                bw.ReportProgress(100);
                bw.Result = true;
            });
        }

        protected override void WriteHeader(Stream stream)
        {
            //open document up and write rs3 data
            ShDoc = new SerialHierarchicalDocumentWithMetadata();
            string dumpMessage;
            ShRootObject = ShDoc.beginSave(stream, RS3_MODEL_BLOCK_MODEL_FILE_ROOT_LABEL, out dumpMessage);

            //write version
            ShRootObject.Write(1);
            ShDoc.addVersionMetadata("RS3_BLOCK_MODEL_VERSION_LABEL", 1d, "F3");
        }
    }
}
