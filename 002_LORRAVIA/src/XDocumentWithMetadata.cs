/*
 * Reads and writes XML files with a fixed layout: a root element holding a Metadata element of
 * name/value entries and exactly one content element. Load parses a stream, fills Metadata, and
 * returns the single content element, or null when the layout does not match. Save builds a new
 * document from the current Metadata plus the given content. Version numbers are stored as
 * invariant-culture text in Metadata.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using System.Globalization;

namespace LORRAVIA
{
    public class XDocumentWithMetadata
    {
        public XDocumentWithMetadata()
        {
            this.Metadata = new Dictionary<string, string>();
            this.ArbitraryData = new Dictionary<string, object>();
        }

        public string FilePath { get; private set; }
        public Dictionary<string, string> Metadata { get; private set; }
        /// <summary>
        /// Existing labels are never overwritten; false means the label was already present.
        /// Example: 1.5 with "F3" is stored as "1.500".
        /// </summary>
        public bool addVersionMetadata( string label, double version, string formatString = "F3" )
        {
            bool success = false;

            string value = version.ToString(formatString, CultureInfo.InvariantCulture);
            if ( !this.Metadata.ContainsKey( label ) )
            {
                this.Metadata.Add(label, value);
                success = true;
            }

            return success;
        }
        /// <summary>
        /// Returns NaN when the label is missing or its value cannot be parsed. Parsing uses the
        /// invariant culture without group separators, then the current culture for text written
        /// by older files.
        /// </summary>
        public double getVersionMetadata( string label )
        {
            double version = double.NaN;

            string value;
            if ( this.Metadata.TryGetValue( label, out value ) )
            {
                try
                {
                    // A failed fallback Parse throws, and the catch below turns that into NaN.
                    if ( !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out version) )
                        version = double.Parse(value, NumberStyles.Float, CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                    version = double.NaN;
                }
            }

            return version;
        }
        public Dictionary<string, object> ArbitraryData { get; private set; }

        public const string ROOT_TAG_NAME = "XDocumentWithMetadata";
        public const string METADATA_TAG_NAME = "Metadata";
        public const string NULL_DATA = "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}";

        public XObjectElement Load(string path, out string log)
        {
            log = "";

            // A missing file returns null with an empty log instead of throwing.
            if ( !Alphaleonis.Win32.Filesystem.File.Exists( path ) )
            {
                return null;
            }

            using ( var stream = Alphaleonis.Win32.Filesystem.File.Open(path, FileMode.Open, FileAccess.Read ) )
            {
                return Load(stream, out log);
            }
        }

        public XObjectElement Load(Stream input_stream, out string log)
        {
            XObjectElement content = null;
            // The log stays null when parsing succeeds, and holds the parser's message when it
            // fails.
            log = null;
            try
            {
                this.InternalXDocument = XDocument.Load(input_stream);
            }
            catch ( Exception e )
            {
                this.InternalXDocument = null;
                log = e.Message;
            }

            if ( this.InternalXDocument != null )
            {
                XObjectElement xo = this.loadRootObjectElement();
                if ( xo != null )
                {
                    XObjectElement xoMetadata = xo.ObjectElement(XDocumentWithMetadata.METADATA_TAG_NAME);
                    // Without a Metadata element, no content is returned even if other elements
                    // exist.
                    if ( xoMetadata != null )
                    {
                        this.loadMetadata( xoMetadata );

                        // load content (should be the remaining object element to find ... make sure there is only one ...)
                        foreach ( XObjectElement ooo in xo.ObjectElements() )
                        {
                            if ( ooo.Name.ToString() == METADATA_TAG_NAME )
                            {
                                continue;
                            }

                            if ( content == null )
                            {
                                content = ooo;
                            }
                            else
                            {
                                // more than one content element: treat as invalid
                                content = null;
                                break;
                            }
                        }
                    }
                }
            }

            return content;
        }

        protected XObjectElement loadRootObjectElement()
        {
            XObjectElement xoRoot = null;
            if ( this.InternalXDocument != null )
            {
                XElement xeRoot = this.InternalXDocument.Element( XDocumentWithMetadata.ROOT_TAG_NAME );
                if ( xeRoot != null )
                {
                    xoRoot = new XObjectElement( xeRoot );
                }
            }
            return xoRoot;
        }

        /// <summary>
        /// Each call replaces the internal document. Metadata is written before the content,
        /// matching the order Load expects. Only the Save call is guarded, so errors while building
        /// elements propagate.
        /// </summary>
        public bool Save(Stream stream, XObjectElement content, out string log)
        {
            log = "";

            this.InternalXDocument = new XDocument();

            XObjectElement xoRoot = new XObjectElement(XDocumentWithMetadata.ROOT_TAG_NAME, typeof(XDocumentWithMetadata));

            // save metadata
            XObjectElement xoMetadata = this.saveMetadata();
            xoRoot.Add(xoMetadata);

            // save data
            xoRoot.Add(content);

            this.InternalXDocument.Add(xoRoot);

            try
            {
                this.InternalXDocument.Save(stream);
            }
            catch (Exception e)
            {
                log = e.Message;
                return false;
            }

            return true;
        }

        public bool Save( string filepath, XObjectElement content, out string log)
        {
            log = "";

            // Only existing files are written. FileMode.Create then truncates the file before the
            // new XML is written.
            if (!Alphaleonis.Win32.Filesystem.File.Exists(filepath))
            {
                return false;
            }

            // The path is recorded before writing, so it stays set even when the write fails.
            this.FilePath = filepath;

            try
            {
                using (var stream = Alphaleonis.Win32.Filesystem.File.Open(filepath, FileMode.Create, FileAccess.Write))
                {
                    return this.Save(stream, content, out log);
                }
            }
            catch (Exception)
            {
                // Open and write errors end here with an empty log; only errors caught inside the
                // stream overload fill the log.
                return false;
            }
        }

        protected XDocument InternalXDocument { get; set; }

        protected void loadMetadata( XObjectElement xoMetadata )
        {
            foreach ( XObjectElement xoEntry in xoMetadata.ObjectElements() )
            {
                // Missing name or value children read as empty strings.
                string name = xoEntry.Item("MetadataName", "");
                string val = xoEntry.Item("MetadataValue", "");
                
                // Add throws ArgumentException on a name already present, including keys from an
                // earlier load or from addVersionMetadata, and Load does not catch it.
                this.Metadata.Add( name, val );
            }
        }
        protected XObjectElement saveMetadata()
        {
            XObjectElement xoMetadata = new XObjectElement(XDocumentWithMetadata.METADATA_TAG_NAME, typeof(Dictionary<String, String>));

            foreach (KeyValuePair<string, string> metadata in this.Metadata)
            {
                // Each entry holds a MetadataName and MetadataValue child, the names loadMetadata
                // reads back.
                XObjectElement xoMetadataEntry = new XObjectElement("MetadataEntry", typeof(KeyValuePair<String, String>));

                // record keyvaluepair (<string, string>)
                XObjectElement xoMetadataName = new XObjectElement("MetadataName", typeof(string), metadata.Key);
                xoMetadataEntry.Add(xoMetadataName);

                XObjectElement xoMetadataValue = new XObjectElement("MetadataValue", typeof(string), metadata.Value);
                xoMetadataEntry.Add(xoMetadataValue);
                
                xoMetadata.Add( xoMetadataEntry );
            }

            return xoMetadata;
        }
    }
}
