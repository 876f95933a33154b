/*
 * Loads and saves per-property default values as an XML file in an app-data folder. io_defaults is
 * the entry point: on read it loads name/value pairs from the file's root element, resolves each
 * name to its owning object through RFCPropertyGeneratorModel, and assigns the string value by
 * reflection. On write it collects the current values and stores them as child elements of a root
 * element. The root element is named by the backing object's ToString in both directions, so saved
 * files are only found again when that name matches.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using System.IO;
using Alphaleonis.Win32.Filesystem;
using File = Alphaleonis.Win32.Filesystem.File;

namespace Rocfall3
{
    public static class HasDefaultsExtension
    {
        /// <summary>
        /// The read flag picks the direction; proj is only passed through to the model and to
        /// Preferences.
        /// </summary>
        public static void io_defaults(bool read, IStagedProject proj, IRFCProperty backingCLass, string fileName, string appDataPath)
        {
            if(read)
            {
                // A new dictionary on each call, filled by the loader; a repeated tag name makes
                // Add throw inside the loader, so only the entries read before the duplicate
                // arrive here.
                var settings = new Dictionary<string, object>();
                Preferences.LoadRFCPropertyDefaults(backingCLass, proj, settings, fileName, appDataPath, backingCLass.ToString());
                foreach(var expression in settings)
                {
                    // Each entry is applied on its own, so one name that fails to parse or set
                    // does not stop the rest.
                    try
                    {
                        string propertyString = expression.Key;                                                                 // parse property string grouping
                        IRFCProperty ownerProperty = RFCPropertyGeneratorModel.ParseStringForVariable(ref propertyString, backingCLass);      // returns the object which owns the property; the parser changes the property string to the final name
                        PropertyInfo propInfo = ownerProperty.GetType().GetProperty(propertyString); // get just the property from the owner's type
                        // Names that match no property on the owner's type are skipped.
                        if(propInfo != null)                                                                                    // ensure not null
                        {
                            RFCPropertyGeneratorModel.SetValueStringForProperty(propInfo, ownerProperty, expression.Value as string); 
                        }
                    }
                    catch
                    {

                    } 
                }
            }
            else
            {
                // Takes values for the whole tree, as eRFCPropertyTreeFilters.All is used.
                var value = RFCPropertyGeneratorModel.GetDataValueLookup(backingCLass, proj, eRFCPropertyTreeFilters.All);
                Preferences.SaveRFCPropertyDefaults(backingCLass, proj, value, fileName, appDataPath, backingCLass.ToString());
            }
        }
    }
    class Preferences
    {
        public static void LoadRFCPropertyDefaults(IRFCProperty property, IStagedProject proj, Dictionary<string, object> settings, string fileName, string appDataPath, string headerString)
        {
            // The folder and file name are joined with a backslash, so "Data" and "defaults.xml"
            // give "Data\defaults.xml".
            string appDataPath1 = String.Join(@"\", appDataPath, fileName);
            // With no file, settings stays empty and the caller applies nothing.
            if (File.Exists(appDataPath1))
            {
                XDocument preferencesDocument = null;
                try
                {
                    var loadFail = false;
                    // A file that cannot be parsed as XML yields no settings.
                    try { preferencesDocument = XDocument.Load(appDataPath1); } catch (Exception) { loadFail = true; }
                    if (!loadFail)
                    {
                        var rootElement = new XObjectElement(preferencesDocument.Element(headerString));
                        var childrenTags = rootElement.ObjectElements();
                        foreach (var tag in childrenTags)
                        {
                            // Keys are the local element names and values are the element text.
                            settings.Add(tag.Name.LocalName, tag.Value);
                        }
                    }
                }
                catch (Exception)
                {


                }
            }
        }

        /// <summary>
        /// Rebuilds the property tree before writing, so the file uses the current references.
        /// </summary>
        public static void SaveRFCPropertyDefaults(IRFCProperty property, IStagedProject proj, Dictionary<string, object> settings, string fileName, string appDataPath, string headerString)
        {
            /*rebuild tree to ensure reference is updated */
            property.buildTree(proj);


            string appDataPath1 = String.Join(@"\", appDataPath, fileName);

            try
            {
                // Creates or truncates the file, then closes the stream at once so that the
                // attribute check and XDocument.Save can open the path themselves.
                using (FileStream fs = File.Create(appDataPath1))
                { 
                    fs.Close();
                    var attr = File.GetAttributes(appDataPath1);
                    if ((attr & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
                    {
                        var document = new XDocument();
                        var rootElement = new XObjectElement(headerString, null);
                        var childrenTags = rootElement.ObjectElements();
                        // Every value is written through ToString, so a null value throws and ends
                        // the save inside the catch below.
                        foreach (var keyPair in settings.ToList())
                        {
                            rootElement.Item(keyPair.Key, keyPair.Value.ToString());
                        }

                        document.Add(rootElement);
                        // Overwrites the just-created empty file with the full document.
                        document.Save(appDataPath1);
                    }
                }
            }
            catch (Exception)
            {

            }



        }
    }
}
