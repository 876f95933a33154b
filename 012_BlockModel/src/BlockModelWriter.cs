/*
 * Saves block model data into an archive under a fixed key, with subclasses supplying the header
 * and body formats. Everything goes into a memory buffer first: header, then the body as a long
 * action, then the footer that ends the document save. Only after that is the buffer copied over
 * the archive entry.
 */
using LORRAVIA;
using LORRAVIA.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace BlockModel
{
    public abstract class BlockModelWriter
    {
        private readonly string _blockModelKey;
        private readonly CAD3DProject _project;

        protected SerialHierarchicalDocumentWithMetadata ShDoc;
        protected SerialHierarchicalObjectElement ShRootObject;
        protected SerialHierarchicalObjectElement ShCurrentNodeObject;

        protected Archiver Archive;

        protected BlockModelWriter(CAD3DProject project, string blockModelKey)
        {
            _project = project;
            _blockModelKey = blockModelKey;
        }

        protected abstract void WriteBody(object sender, DoWorkEventArgs e);

        protected abstract void WriteHeader(Stream stream);

        /// <summary>
        /// This is a method that serializes all the block model functions in the
        /// strength function library bin into the project database as a value in
        /// key-value store.
        /// </summary>
        /// <param name="archive"></param>
        public void SaveBlockModels(Archiver archive)
        {
            Archive = archive;
            // Nothing is written, and any existing entry stays, unless the function library
            // supports block models and reports having some.
            if (_project.GetFunctionLibrary() is ISupportBlockModelFunctionLibrary lib && lib.HasBlockModels())
            {
                using (var stream = new MemoryStream())
                {
                    SaveBlockModelTableOfContents(stream);
                    using (var sw = archive.serialize_overwrite(_blockModelKey))
                    {
                        // Rewinds the buffer after writing; without this, CopyTo would copy
                        // nothing.
                        stream.Position = 0;
                        stream.CopyTo(sw);
                    }
                }
            }
        }

        // Make the block model resource key for a given strength function
        protected string GenerateBlockModelDatabaseKey(FunctionData func)
        {
            // Appends the function's UUID to the base key, e.g. base "BM" and UUID "abc" give
            // "BM_abc".
            return _blockModelKey + "_" + func.UUID;
        }

        private void SaveBlockModelTableOfContents(Stream stream)
        {
            WriteHeader(stream);

            _project.LongActionHandler.SetupLongAction("Writing block models", true);
            // WriteBody runs through the long-action handler. ShDoc must be assigned by the
            // subclass before WriteFooter runs, since that method dereferences it.
            _project.LongActionHandler.DoLongAction(WriteBody);
            _project.LongActionHandler.KeepAlive(1000);

            WriteFooter();
        }

        private void WriteFooter()
        {
            ShDoc.endSave(true);
        }
    }
}
