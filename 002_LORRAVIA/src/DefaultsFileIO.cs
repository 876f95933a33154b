using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace LORRAVIA
{
    public class DefaultsFileIO : IDefaultsIO
    {
        private readonly string rootPath;

        public DefaultsFileIO(string rootPath)
        {
            this.rootPath = rootPath;
        }

        private static string MakeFileNameFromRootAndFileName(string root, string fileName)
        {
            // The parts are joined with a backslash, so a root that already ends in one gives a
            // doubled separator.
            return string.Join("\\", root, fileName);
        }

        private static void LoadRFCPropertyDefaults(Dictionary<string, object> settings, Stream streamToLoadFrom, string headerString)
        {
            XDocument doc = null;
            try
            {
                // Some very strange behavior happens here.  It looks like we get a memory
                // leak if doc.Load throws an exception, which is natural, since we're
                // doing a fishing expedition with XML.
                bool readError = false;
                try
                {
                    doc = XDocument.Load(streamToLoadFrom);
                }
                catch (Exception)
                {
                    readError = true;
                }

                if (!readError)
                {
                    // The root element name is backingCLass.ToString(), the same header
                    // SaveRFCPropertyDefaults writes.
                    var xlm_element = new XObjectElement(doc.Element(headerString));

                    foreach (XObjectElement curMemberNode in xlm_element.ObjectElements())
                    {
                        // Add throws on a duplicate element name; the outer catch then keeps the
                        // entries read so far and drops the rest.
                        settings.Add(curMemberNode.Name.LocalName, curMemberNode.Value);
                    }
                }

            }
            catch (Exception)
            {
                // We don't want to be throwing in this function - we won't ever need to
                // save if we fail to load this, and it doesn't directly affect 
                // the system, except what the user may expect the defaults to be. 
            }
        }

        private static void SaveRFCPropertyDefaults(Dictionary<string, object> settings, Stream streamToLoadFrom, string headerString)
        {
            // make a XmlDocument for the entire file, and for each settings entry, add
            // \settings key to the document
            try
            {
                var doc = new XDocument();
                XObjectElement toFileXMLSettings = new XObjectElement(headerString, settings.GetType());

                // The settings are iterated over a snapshot taken by ToList.
                foreach (var setting in settings.ToList())
                {
                    // A null value throws here, and the catch then leaves the stream unwritten.
                    toFileXMLSettings.Item(setting.Key, setting.Value.ToString());
                }

                // save the document as the (root) element of the xml document
                doc.Add(toFileXMLSettings);
                doc.Save(streamToLoadFrom);
            }
            catch (Exception)
            {
                // We don't want to be throwing in this function - it doesn't directly affect 
                // the system, except what the user may expect the defaults to be. 
            }
        }

        public void ReadDefaults(IStagedProject proj, IHasDefaultsIO backingCLass)
        {
            Dictionary<string, object> settings = new Dictionary<string, object>();

            if (File.Exists(MakeFileNameFromRootAndFileName(rootPath, backingCLass.DEFAULTS_FILENAME)))
            {
                using (Stream streamToLoadFrom = new FileStream(MakeFileNameFromRootAndFileName(rootPath, backingCLass.DEFAULTS_FILENAME), FileMode.Open))
                {
                    // load settings from the file into the lookup.  This is done in a separate function
                    // since there is some annoying XDocument memory leakage issues if we try to 
                    // CATCH an exception (see function body)
                    LoadRFCPropertyDefaults(settings, streamToLoadFrom, backingCLass.ToString());


                    // set the data value for all of these
                    foreach (KeyValuePair<string, object> kvp in settings)
                    {
                        // Each setting is applied on its own, so a key that fails to parse or set
                        // is skipped without stopping the rest.
                        try
                        {
                            string subVariableName = kvp.Key;

                            // get the IRFCProperty from the class
                            IRFCProperty p = RFCPropertyGeneratorModel.ParseStringForVariable(ref subVariableName, backingCLass);

                            // set the property as a string (which will set it as the right value)
                            PropertyInfo subProperty = p.GetType().GetProperty(subVariableName);

                            // Keys with no matching property on p are ignored.
                            if (subProperty != null)
                            {
                                RFCPropertyGeneratorModel.SetValueStringForProperty(subProperty, p, kvp.Value as string);
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        public void WriteDefaults(IStagedProject proj, IHasDefaultsIO backingCLass)
        {
            // pseudo lookup - key is the variable name, value is the value in the property from the instance
            Dictionary<string, object> settings =
                RFCPropertyGeneratorModel.GetDataValueLookup(backingCLass, proj, eRFCPropertyTreeFilters.DEFAULTS);

            string filename = MakeFileNameFromRootAndFileName(rootPath, backingCLass.DEFAULTS_FILENAME);

            // Replace any existing file.
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }

            // FileMode.OpenOrCreate does not truncate, so the delete above is what stops a shorter
            // document from leaving stale trailing bytes from an older, longer file.
            using (Stream streamToLoadFrom = new FileStream(MakeFileNameFromRootAndFileName(rootPath, backingCLass.DEFAULTS_FILENAME), FileMode.OpenOrCreate))
            {
                SaveRFCPropertyDefaults(settings, streamToLoadFrom, backingCLass.ToString());
            }
        }
    }
}
