using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using File = Alphaleonis.Win32.Filesystem.File;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace LORRAVIA
{
    public class SerialHierarchicalDocumentWithMetadata
    {
        public const string ROOT_TAG_NAME = "SerialHierarchicalDocumentWithMetadata";
        public const string METADATA_TAG_NAME = "Metadata";

        public const string NULL_DATA = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";

        private SerialHierarchicalObjectElement _shRoot;

        public const string DEFAULT_FILE_VERSION_LABEL = "DEFAULT_FILE_VERSION";
        public const double DEFAULT_FILE_VERSION = 2.007;

        public SerialHierarchicalDocumentWithMetadata()
        {
            Metadata = new Dictionary<string, string>();
            ArbitraryData = new Dictionary<string, Object>();
        }

        public string FilePath { get; private set; }

        /// <summary>
        /// Field <c>Metadata</c> stores an arbitrary collection of string data and their associated keys.
        /// This class does not add any application specific metadata to any serial document that is
        /// created. However, the derived project class does add metadata such as:
        /// 
        /// - Contruction Tool version information.
        /// - Engine Dataset version information.
        /// - Project name.
        /// - Rock tier info.
        /// - Colour data.
        /// </summary>
        public Dictionary<string, string> Metadata { get; private set; }

        /// <summary>
        /// Adds new metadata of the version holder to Metadata map if label does not exist.
        ///
        /// Returns true iff version metadata was added.
        /// </summary>
        public bool addVersionMetadata(string label, double version, string formatString = "F3")
        {
            bool result = false;
            // Stored as text in the invariant culture, so precision is fixed by formatString; with
            // "F3", 2.007 is stored as "2.007" and 2.0074 as "2.007".
            string version_string = version.ToString(formatString, CultureInfo.InvariantCulture);
            // An existing label is never overwritten, so the first version recorded for a label
            // wins.
            if (!Metadata.ContainsKey(label))
            {
                Metadata.Add(label, version_string);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Returns NaN if the version is not stored in serial doc.
        /// </summary>
        public double getVersionMetadata(string label)
        {
            double result = double.NaN;
            if (Metadata.TryGetValue(label, out string version_val))
            {
                try
                {
                    // Parsing uses the invariant culture without group separators, then the
                    // current culture for text written by older files; failure gives NaN, the
                    // same as a missing label.
                    if (!double.TryParse(version_val, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                        result = double.Parse(version_val, NumberStyles.Float, CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                    result = double.NaN;
                }
            }
            return result;
        }

        /// <summary>
        /// Field <c>ArbitraryData</c> can be used to store arbitrary data objects that are module specific.
        /// </summary>
        public Dictionary<string, Object> ArbitraryData { get; private set; }

        /// <summary>
        /// Attaches stream to a reader. Moves pointer to the root object. Loads metatdata.
        /// Returns reader to data after this.
        /// </summary>
        public SerialHierarchicalObjectElement beginLoad(Stream stream, string expectedLabel, out string log)
        {
            SerialHierarchicalObjectElement result = null;
            log = null;

            try { InternalReader = new BinaryReader(stream); }
            catch (Exception e)
            {
                InternalReader = null;
                log = e.Message;
            }

            if (InternalReader != null)
            {
                // Must run before any read: it builds the root element over InternalReader, and on
                // failure leaves _shRoot null so loading stops.
                loadRootObject(); //Attaches internal binary reader to SerialHierarchicalObjectElement
                if (_shRoot != null)
                {
                    try
                    {
                        // Metadata is written after the content object, so the content is read and
                        // skipped first to reach it, then the stream is rewound to the remembered
                        // position and the content is read again for the caller. The stream must
                        // therefore be seekable.
                        long root_position = InternalReader.BaseStream.Position;
                        result = _shRoot.ReadObjectElement();
                        result.skipToEnd();
                        loadMetadata();
                        InternalReader.BaseStream.Seek(root_position, SeekOrigin.Begin);
                        result = _shRoot.ReadObjectElement();
                    }
                    catch (Exception e)
                    {
                        result = null;
                        log = e.Message;
                    }
                }
            }

            // On any failure the reader is closed, which also closes the caller's stream.
            if (result == null)
            {
                _shRoot = null;
                if (InternalReader != null)
                {
                    InternalReader.Close();
                    InternalReader.Dispose();
                }
            }

            return result;
        }

        public SerialHierarchicalObjectElement beginLoad(string filePath, string expectedLabel, out string log,
                                                         FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read,
                                                         FileShare share = FileShare.Read)
        {
            log = "";
            // A missing file returns null with an empty log, unlike other failures, which set log
            // to a message.
            if (!File.Exists(filePath))
                return null;          

            // The stream is owned by the document from here and is closed by endLoad or by a
            // failed beginLoad.
            Stream stream = File.Open(filePath, mode, access, share);
            return beginLoad(stream, expectedLabel, out log);                      
        }

        /// <summary>
        /// Unwrapps SerialHierarchicalDocumentWithMetadata from SerialHierarchicalObjectElement,
        /// deletes reference to SerialHierarchicalObjectElement for SerialHierarchicalDocumentWithMetadata, closes
        /// internal binary reader, and flushes the reader.
        /// </summary>
        public void endLoad(bool leave_open = false)
        {
            // With leave_open the root and reader stay alive so the caller can keep reading.
            if (leave_open)
                return;

            _shRoot = null;
            InternalReader.Close();
            InternalReader.Dispose();
        }

        /// <summary>
        /// Wraps StreamWriter from SerialHierarchicalObjectElement (generated on-the-fly from path argument of this call)
        /// with SerialHierarchicalDocumentWithMetadata. Also, sets _shRoot reference, costructs a
        /// SerialHierarchicalObjectElement for the current stream.
        /// </summary>
        public SerialHierarchicalObjectElement beginSaveToFile(string path, string contentLabel, out string log,
                                                               FileMode mode = FileMode.Create, FileAccess access = FileAccess.ReadWrite,
                                                               FileShare share = FileShare.None)
        {
            try 
            {
                // Default FileMode.Create truncates an existing file before writing.
                Stream stream = File.Open(path, mode, access, share);
                return beginSave(stream, contentLabel, out log);
            }
            catch (Exception e)
            {
                log = e.Message;                
                return null;
            }                              
        }
                                                                                                        
        /// <summary>
        /// Wraps the given stream in a binary writer for SerialHierarchicalDocumentWithMetadata.
        /// Also, sets _shRoot reference, costructs a SerialHierarchicalObjectElement for the current stream.
        /// </summary>
        public SerialHierarchicalObjectElement beginSave(Stream stream, string contentLabel, out string log)
        {
            log = null;

            try { InternalWriter = new BinaryWriter(stream); }
            catch (Exception e)
            {
                InternalWriter = null;
                log = e.Message;
            }

            SerialHierarchicalObjectElement result = null;

            if (InternalWriter != null)
            {
                // Only the root tag is written here; metadata is appended by endSave after the
                // content object.
                _shRoot = new SerialHierarchicalObjectElement(ROOT_TAG_NAME, InternalWriter);
                result = _shRoot.beginWriteNewObject(contentLabel);
            }

            return result;
        }

        /// <summary>
        /// Unwrapps SerialHierarchicalDocumentWithMetadata from SerialHierarchicalObjectElement,
        /// deletes reference to SerialHierarchicalObjectElement for SerialHierarchicalDocumentWithMetadata,
        /// closes internal binary writer, and flushes the writer.
        /// </summary>
        public void endSave(bool leave_open = false)
        {
            // Order matters: the content object must be closed before the metadata object is
            // written as its sibling, and the root must be closed last, since beginLoad expects
            // content first, then metadata.
            _shRoot.endWriteNewObject();
                        
            saveMetadata();
            ((ISerialHierarchicalObjectForWriting)_shRoot).endWriteThis();

            if (leave_open)
                return;

            _shRoot = null;
            // Closing the writer also closes the underlying stream.
            InternalWriter.Close();
        }

        public static string GetReaderFieldName() { return "InternalReader"; }
        public static string GetWriterFieldName() { return "InternalWriter"; }
        protected BinaryReader InternalReader { get; private set; }
        protected BinaryWriter InternalWriter { get; private set; }

        protected SerialHierarchicalObjectElement loadRootObject()
        {
            try { _shRoot = new SerialHierarchicalObjectElement(InternalReader, ROOT_TAG_NAME); }
            catch (Exception e)
            {
                _ = e.Message;
                _shRoot = null;
            }

            return _shRoot;
        }

        protected void loadMetadata()
        {            
            SerialHierarchicalObjectElement foc = _shRoot.ReadObjectElement();
            // Count prefix written by saveMetadata; keys are added with Add, so a duplicate key in
            // the file throws and fails the load.
            int count = foc.ReadInt32();

            for (int i = 0; i < count; ++i)
            {
                string key = foc.ReadString();
                string data = foc.ReadString();
                Metadata.Add(key, data);
            }
        }

        protected void saveMetadata()
        {
            SerialHierarchicalObjectElement soe = _shRoot.beginWriteNewObject(SerialHierarchicalDocumentWithMetadata.METADATA_TAG_NAME);
            soe.Write(Metadata.Count);
            foreach (var kvp in Metadata)
            {
                soe.Write(kvp.Key);
                soe.Write(kvp.Value);
            }
            _shRoot.endWriteNewObject();
        }

        /// <summary>
        /// Writes values in row-major order with no size prefix; fourByFourMatrixFromBinary reads
        /// back exactly 16 values, so only 4x4 matrices round-trip.
        /// </summary>
        public void matrixToBinary(double[,] matrix)
        {
            foreach (var cur_val in matrix)
                InternalWriter.Write(cur_val);
        }

        /// <summary>
        /// Byte order A, R, G, B must match the colourFromBinary readers.
        /// </summary>
        public void colourToBinary(Color colour)
        {
            InternalWriter.Write(colour.A);
            InternalWriter.Write(colour.R);
            InternalWriter.Write(colour.G);
            InternalWriter.Write(colour.B);
        }

        public void colourToBinary(System.Drawing.Color colour)
        {
            InternalWriter.Write(colour.A);
            InternalWriter.Write(colour.R);
            InternalWriter.Write(colour.G);
            InternalWriter.Write(colour.B);
        }

        public double[,] fourByFourMatrixFromBinary()
        {
            double[,] result = new double[4, 4];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    result[r, c] = InternalReader.ReadDouble();
            return result;
        }

        public Color colourFromBinary()
        {
            byte a = InternalReader.ReadByte();
            byte r = InternalReader.ReadByte();
            byte g = InternalReader.ReadByte();
            byte b = InternalReader.ReadByte();

            return Color.FromArgb(a, r, g, b);
        }

        public System.Drawing.Color colourDrawingFromBinary()
        {
            byte a = InternalReader.ReadByte();
            byte r = InternalReader.ReadByte();
            byte g = InternalReader.ReadByte();
            byte b = InternalReader.ReadByte();

            return System.Drawing.Color.FromArgb(a, r, g, b);
        }

        public static Color colourFromBinary(BinaryReader reader)
        {
            byte a = reader.ReadByte();
            byte r = reader.ReadByte();
            byte g = reader.ReadByte();
            byte b = reader.ReadByte();

            return Color.FromArgb(a, r, g, b);
        }

        public static System.Drawing.Color colourDrawingFromBinary(BinaryReader reader)
        {
            byte a = reader.ReadByte();
            byte r = reader.ReadByte();
            byte g = reader.ReadByte();
            byte b = reader.ReadByte();

            return System.Drawing.Color.FromArgb(a, r, g, b);
        }
    }
}
