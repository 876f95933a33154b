/*
 * Saves and reloads a project's DFN sets as two files beside the project file, named by swapping
 * its extension: an XML tool-data file and a compressed Eyeshot geometry file. SaveDFN serialises
 * each ToolData into one XDocumentWithMetadata. It then writes every Entity found in that
 * document's ArbitraryData under a key containing "<!DFN>". Loading runs the other way: the
 * geometry file is read first and its entities put back into ArbitraryData under their saved keys.
 * The XML is then parsed with that same document, and each DFNSetModel element is rebuilt by
 * fromXML and added to the project.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Serialization;

using devDept.Geometry;
using devDept.Graphics;

using LORRAVIA;

using Tooler;

namespace DFN3DModel
{
    public class DFNIO
    {

        /// <summary>
        /// Extension for the XML file holding the DFN sets' settings, as used by
        /// GetDFNToolDataFileLocation.
        /// </summary>
        public const string RS3_DFN_TOOLDATA_EXTENSION = "rs3_data_dfn";

        /// <summary>
        /// Extension for the compressed file holding the DFN sets' meshes.
        /// </summary>
        public const string RS3_DFN_ENTITIES_EXTENSION = "rs3_ents_dfn";


        /// <summary>
        /// Path.ChangeExtension replaces only the last extension, so "site.rs3" becomes
        /// "site.rs3_ents_dfn"; a name without an extension just gets one appended.
        /// </summary>
        public static string GetDFNEntityFileLocation(string projectFileLocation)
        {
            return Path.ChangeExtension(projectFileLocation, DFNIO.RS3_DFN_ENTITIES_EXTENSION);

        }
        public static string GetDFNToolDataFileLocation(string projectFileLocation)
        {
            return Path.ChangeExtension(projectFileLocation, DFNIO.RS3_DFN_TOOLDATA_EXTENSION);

        }

        /// <summary>
        /// Each qualifying entry's key is copied into the entity's MaterialName, the only place the
        /// file keeps it, so LoadEntities can restore the same key. Returns false without writing
        /// when the target folder is missing, and false after writing when no entry qualified.
        /// </summary>
        private static bool SaveEntities(XDocumentWithMetadata xDoc, string file_name)
        {
            //required to save meshes to files
            new devDept.Eyeshot.Model().Unlock("EYESHOT-LICENSE-KEY-PLACEHOLDER");

            if (!Directory.Exists(Path.GetDirectoryName(file_name))) return false;
      
            List<Entity> fractures_to_save = new List<Entity>();

            foreach (var keyval in xDoc.ArbitraryData)
            {
                if (keyval.Key.Contains("<!DFN>") && keyval.Value is Entity ent)
                {

                    ent.MaterialName = keyval.Key;
                    fractures_to_save.Add(ent);
                }
            }
            // Written with geometry and tessellation, compressed, in metres.
            WriteFile writeFile = new WriteFile(new WriteFileParams(fractures_to_save, null, null, null, null, null, contentType.GeometryAndTessellation, serializationType.Compressed, linearUnitsType.Meters, false, null), file_name, null);
            writeFile.DoWork();
            return fractures_to_save.Count > 0;
        }


        private static void LoadEntities(XDocumentWithMetadata xDoc, string dfn_file_loc)
        {
            //Load Meshes from File to Arbitrary Data
            if (!File.Exists(dfn_file_loc)) return;
            // As on save, a new Model is unlocked before the Eyeshot reader is used.
            new devDept.Eyeshot.Model().Unlock("EYESHOT-LICENSE-KEY-PLACEHOLDER");
            ReadFile readfile = new ReadFile(dfn_file_loc, false, contentType.GeometryAndTessellation);
            readfile.DoWork();

            foreach (var e in readfile.Entities)
            {
                // The saved key comes back from MaterialName; a later entity with the same name
                // replaces an earlier one.
                xDoc.ArbitraryData[e.MaterialName] = e;
                // Cleared because it carried only the key, not a real material.
                e.MaterialName = "";
            }

        }

        /// <summary>
        /// ValueType records the FileLabel or, if that is empty, the full type name; LoadToolData
        /// picks elements by this text.
        /// </summary>
        private static XObjectElement PrepareToolLibrary(XObjectElement xToolLibrary, IList<ToolData> toolLibrary, XDocumentWithMetadata xDoc)
        {
            foreach (var t in toolLibrary)
            {
                XObjectElement xToolData = new XObjectElement("ToolData", t.GetType());
                if (string.IsNullOrEmpty(t.FileLabel))
                {
                    xToolData.ValueType = t.GetType().ToString();
                }
                else
                {
                    xToolData.ValueType = t.FileLabel;
                }
                xToolLibrary.Add(t.toXML(xToolData, xDoc));
            }
            return xToolLibrary;
        }

        private static List<ToolData> LoadToolData(XObjectElement xToolLibrary, LORRAVIA.ICAD3DStagedProject project, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            List<ToolData> toolDataLibrary = new List<ToolData>();
            foreach (var x in xToolLibrary.ObjectElements())
            {
                Tooler.ToolData toolData = null;
                // Only elements whose ValueType contains "DFNSetModel" are rebuilt, e.g. the type
                // name "DFN3DModel.DFNSetModel"; any other element is skipped.
                if (x.ValueType.Contains("DFNSetModel"))
                {
                    // Built with placeholder values (red, box from 0,0,0 to 10,10,10) and then
                    // filled by fromXML.
                    toolData = new DFNSetModel("", "", System.Drawing.Color.Red, new devDept.Geometry.Point3D(0, 0, 0), new devDept.Geometry.Point3D(10, 10, 10));
                }
         
                
                if (toolData != null)
                {
                    toolData.fromXML(x, xDoc);
                    toolDataLibrary.Add(toolData);
                }
            }
            return toolDataLibrary;
        }
        private static List<ToolData> LoadDFN(ICAD3DStagedProject project, string root_location, string zip_ents = "", string zip_props = "")
        {
            List<ToolData> dfns = new List<ToolData>();
            string entity_loc = GetDFNEntityFileLocation(root_location);
            string dfn_toolDatafile = GetDFNToolDataFileLocation(root_location);
            // A non-empty zip path replaces the path derived from root_location.
            entity_loc = zip_ents == "" ? entity_loc : zip_ents;
            dfn_toolDatafile = zip_props == "" ? dfn_toolDatafile : zip_props;

            XDocumentWithMetadata xDoc = new XDocumentWithMetadata();
            // Entities go into xDoc before the XML is loaded, so the fromXML calls receiving this
            // xDoc can find them.
            LoadEntities(xDoc,entity_loc);


            //get tool_data (contains the metadata for the DFNS)
            if (!File.Exists(dfn_toolDatafile)) return dfns;
            var xToolLibrary = xDoc.Load(dfn_toolDatafile, out var metadataVersion);

            if (xToolLibrary == null) return dfns;
            dfns = LoadToolData(xToolLibrary, project, xDoc);
            
            return dfns;
        }

        public static void LoadDFNIntoProject(ICAD3DStagedProject project, string root_location, string zip_ents="", string zip_props="")
        {
            // Projects that don't implement RS3.IToolDataHolder receive nothing.
            foreach (var dfn in LoadDFN(project, root_location, zip_ents, zip_props))
            {
                (project as RS3.IToolDataHolder)?.AddToolData(dfn);
            }

        }

        public static bool SaveDFN(List<Tooler.ToolData> dfnsets, string root_location)
        {
            string dfn_toolDatafile = GetDFNToolDataFileLocation(root_location);
            string entity_loc = GetDFNEntityFileLocation(root_location);

            XDocumentWithMetadata xDoc = new XDocumentWithMetadata();
            // Version tag written as document metadata.
            xDoc.Metadata.Add("DFN_DATA_LIBRARY", "1.0.0");

            XObjectElement xToolLibrary = new XObjectElement("DFNLibrary", typeof(List<DFNSetModel>));
            PrepareToolLibrary(xToolLibrary, dfnsets, xDoc);
            // Creates the file and closes the stream at once, before xDoc.Save writes to it.
            Alphaleonis.Win32.Filesystem.File.Create(dfn_toolDatafile).Close();
            bool saved_tool = xDoc.Save(dfn_toolDatafile, xToolLibrary, out var status);

            // Must run after PrepareToolLibrary, since the entities it writes are taken from the
            // ArbitraryData of the same xDoc.
            var saved_ents = SaveEntities(xDoc, entity_loc);
            return saved_tool && saved_ents;
        }
    }
}
