using LORRAVIA;
using LORRAVIA.IO;
using LORRAVIA.IO.CSV;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace BlockModel
{
    public abstract class BlockModelReader
    {
        protected readonly CAD3DProject Project;
        protected SerialHierarchicalDocumentWithMetadata _shDoc;
        protected SerialHierarchicalObjectElement _shRootObject;
        protected SerialHierarchicalObjectElement _shCurrentNodeObject;

        protected Archiver Archive;
        private readonly string _blockModelKey;

        protected BlockModelReader(CAD3DProject project, string blockModelKey)
        {
            Project = project;
            _blockModelKey = blockModelKey;
        }

        protected abstract bool ReadBlockModels(out string log);

        protected abstract void ReadHeader(Stream stream, string rootLabel, out string log);

        public bool ReadBlockModels(Archiver archive, out string log)
        {
            Archive = archive;
            // A missing key is treated as a failure, not as an empty model list.
            if (archive.file_exists(_blockModelKey))
            {
                using (var stream = archive.deserialize(_blockModelKey))
                {
                    // This log is overwritten by the abstract ReadBlockModels call that follows.
                    ReadHeader(stream, null, out log);
                    if (ReadBlockModels(out log))
                        return true;
                    log = "Failed to read block model parameters";
                    return false;
                }
            }
            else
            {
                log = "Could not read block models.";
                return false;
            }
        }

        /// <summary>
        /// This a method used to read the block model information from the database
        /// contained in the serial hierarchical document. This function does not support
        /// reading more than one block model at that level, because the blocks will not be
        /// deserialized afterwards when reconstructing a block model.
        /// </summary>
        /// <returns>True if the reading is successfull, false otherwise</returns>
        /// 
        protected bool SetUpLongActionAndRead(DoWorkEventHandler eventHandler, out string log)
        {
            Project.LongActionHandler.SetupLongAction("Reading block models", true);

            var args = new BlockModelReadArgs();

            //If the root of the block models is the end of the object, then
            //there are no block models to read.
            if (_shRootObject.getIsEndOfObject())
            {
                log = "";
                return true;
            }
            else
            {
                // The model count must be read here, before the long action, so the handler
                // receives it in args.
                args.numModels = _shRootObject.ReadInt32();
            }

            var result = Project.LongActionHandler.DoLongAction(eventHandler, args) as bool?;

            var retVal = true;
            if (!result.HasValue || !result.Value)
            {
                log = "Could not read block models.";
                retVal = false;
            }

            // endLoad runs whether or not the read succeeded.
            _shDoc.endLoad(false);
            log = "";
            return retVal;
        }


        protected class BlockModelReadArgs
        {
            public int numModels;
        }
    }
}
