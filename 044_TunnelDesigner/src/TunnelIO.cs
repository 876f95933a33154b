/*
 * Saves and loads tunnel designs as two files sharing a project file's name: an XML property
 * library and an Eyeshot entity file. Entities pass between the two through an
 * XDocumentWithMetadata's ArbitraryData. Each entity's dictionary key travels inside the entity
 * file in its MaterialName. SaveDesign serializes properties through PrepareTunnelLibrary, then
 * writes both files. LoadDesign reads the entities into a fresh document before parsing the
 * library, so they are already present when LoadProps calls fromXML.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using TunnelDesigner;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Serialization;
using Translators = devDept.Eyeshot.Translators;
using System.IO;
using Alphaleonis.Win32.Filesystem;

namespace TunnelDesigner
{
    public class TunnelIO
    {
        public const string RS3_TUNNEL_PROPERTIES_EXTENTION = "rs3prop_tunnel";
        public const string RS3_TUNNEL_ENTITIES_EXTENTION = "rs3_ents_tunnel";



        /// <summary>
        /// Path.ChangeExtension keeps the directory and file name, so model.abc becomes
        /// model.rs3_ents_tunnel; the properties path below works the same way.
        /// </summary>
        public static string GetTunnelEntFileLocation(string projectFileLocation)
        {
            return System.IO.Path.ChangeExtension(projectFileLocation, RS3_TUNNEL_ENTITIES_EXTENTION);
        }


        public static string GetTunnelPropFileLocation(string projectFileLocation)
        {
            return System.IO.Path.ChangeExtension(projectFileLocation, RS3_TUNNEL_PROPERTIES_EXTENTION);
        }


        /// <summary>
        /// Returns false without writing when the target directory is missing. It also returns
        /// false when no entity qualifies, although the file is still written in that case.
        /// </summary>
        public static bool SaveEntities(XDocumentWithMetadata xDoc, string file_name)
        {
            devDept.Eyeshot.Model m = new devDept.Eyeshot.Model();
            m.Unlock("EYESHOT-LICENSE-KEY-PLACEHOLDER");
            var dir = System.IO.Path.GetDirectoryName(file_name);
            if (!System.IO.Directory.Exists(dir))
            {
                return false;
            }


            List<Entity> entList = new List<Entity>();
            foreach (var item in xDoc.ArbitraryData)
            {
                // Only entries whose key contains "<!Tunnel>" and whose value is an Entity are
                // saved. The key is written into the stored entity's own MaterialName so
                // LoadEntities can restore it as the key.
                if (item.Key.Contains("<!Tunnel>") && item.Value is Entity)
                {
                    var tunnelEnt = item.Value as Entity;
                    tunnelEnt.MaterialName = item.Key;
                    entList.Add(tunnelEnt);
                }
            }

            Translators.WriteFileParams wfp = new Translators.WriteFileParams(entList, null, null, null, null, null
                , contentType.GeometryAndTessellation, default(serializationType));
            Translators.WriteFile wf = new Translators.WriteFile(wfp, file_name);
            wf.DoWork();

            return entList.Count > 0;
        }

        /// <summary>
        /// Does nothing if the file is missing. Each entity read is stored under the key held in
        /// its MaterialName, which is then cleared; a repeated key keeps the last entity read.
        /// </summary>
        public static void LoadEntities(XDocumentWithMetadata xDoc, string tunnel_file_loc)
        {
            if (System.IO.File.Exists(tunnel_file_loc) == false)
            {
                return;
            }


            devDept.Eyeshot.Model m = new devDept.Eyeshot.Model();
            m.Unlock("EYESHOT-LICENSE-KEY-PLACEHOLDER");

            Translators.ReadFile rf = new Translators.ReadFile(tunnel_file_loc);
            rf.DoWork();
            foreach (var ent in rf.Entities)
            {
                xDoc.ArbitraryData[ent.MaterialName] = ent;
                ent.MaterialName = "";
            }
        }



        /// <summary>
        /// Appends one element per property to xPropertyLibrary and returns that same element.
        /// ValueType takes the property's FileLabel, or its runtime type name when FileLabel is
        /// empty; LoadProps later matches on this value.
        /// </summary>
        protected static XObjectElement PrepareTunnelLibrary(XObjectElement xPropertyLibrary, IList<PropertyData> propertyLibrary, XDocumentWithMetadata xDoc)
        {
            foreach (var prop in propertyLibrary)
            {
                XObjectElement el = new XObjectElement("PropertyData", prop.GetType());
                if (prop.FileLabel == "")
                {
                    el.ValueType = prop.GetType().ToString();
                }
                else
                {
                    el.ValueType = prop.FileLabel;
                }

                xPropertyLibrary.Add(prop.toXML(el, xDoc));
            }

            return xPropertyLibrary;
        }

        public static List<PropertyData> LoadProps(XObjectElement xPropertyLibrary, ICAD3DStagedProject project, XDocumentWithMetadata xDoc)
        {
            List<PropertyData> output = new List<PropertyData>();
            foreach (var element in xPropertyLibrary.ObjectElements())
            {
                PropertyData p = null;
                // Only elements typed "TunnelDesign" are rebuilt, as a TunnelDesignModel created
                // with an empty name and red and then read by fromXML. Any other ValueType is
                // skipped without error.
                if (element.ValueType == "TunnelDesign")
                {
                    p = new TunnelDesignModel(project, "", System.Windows.Media.Colors.Red);
                }

                if (p != null)
                {
                    p.fromXML(element, xDoc);
                    output.Add(p);
                }
            }
            return output;
        }

        public static List<PropertyData> LoadDesign(ICAD3DStagedProject project, string root_location, string zip_ents = "", string zip_props = "")
        {

            List<PropertyData> output = new List<PropertyData>();
            string tunnel_path_file_loc = TunnelIO.GetTunnelEntFileLocation(root_location);
            string tunnel_prop_file_loc = TunnelIO.GetTunnelPropFileLocation(root_location);



            // A non-empty zip_ents or zip_props replaces the path derived from root_location, so
            // either file can be read from elsewhere.
            tunnel_path_file_loc = zip_ents == "" ? tunnel_path_file_loc : zip_ents;
            tunnel_prop_file_loc = zip_props == "" ? tunnel_prop_file_loc : zip_props;

            XDocumentWithMetadata xDoc = new XDocumentWithMetadata();
            LoadEntities(xDoc, tunnel_path_file_loc);


            // A missing property file or a null result from Load yields an empty list; the error
            // text is not examined.
            if (System.IO.File.Exists(tunnel_prop_file_loc) == false)
            {
                return output;
            }
            string error;
            var propLibElems = xDoc.Load(tunnel_prop_file_loc, out error);
            if (propLibElems == null)
            {
                return output;
            }

            output = LoadProps(propLibElems, project, xDoc);

            return output;
        }

        public static void LoadDesignsIntoProject(ICAD3DStagedProject project, string root_location, string zip_ents = "", string zip_props = "")
        {
            var tunnels = LoadDesign(project, root_location, zip_ents, zip_props);
            foreach (var item in tunnels)
            {
                project.AddPropertyData(item);
            }
        }

        public static bool SaveDesign(List<PropertyData> tunnels,
            string root_location)
        {
            XDocumentWithMetadata xDoc = new XDocumentWithMetadata();
            xDoc.Metadata.Add("TUNNEL_PROP_LIBRARY", "1.0.0");

            XObjectElement element = new XObjectElement("TunnelDesignLibrary", typeof(List<TunnelDesignModel>));
            TunnelIO.PrepareTunnelLibrary(element, tunnels, xDoc);

            string tunnel_prop_file_loc = TunnelIO.GetTunnelPropFileLocation(root_location);
            string tunnel_ent_file_loc = TunnelIO.GetTunnelEntFileLocation(root_location);



            // File.Create creates the property file, or truncates an existing one to zero length,
            // before xDoc.Save writes it; the stream is disposed at once.
            using (var stream = Alphaleonis.Win32.Filesystem.File.Create(tunnel_prop_file_loc))
            {
            }


            string ErrorMessege;
            // The non-short-circuit & runs SaveEntities even if xDoc.Save fails. SaveEntities runs
            // after every toXML call, so it sees whatever those calls stored in
            // xDoc.ArbitraryData. With no "<!Tunnel>" entity, it returns false and the whole
            // result is false.
            return xDoc.Save(tunnel_prop_file_loc, element, out ErrorMessege) & TunnelIO.SaveEntities(xDoc, tunnel_ent_file_loc);
        }
    }
}
