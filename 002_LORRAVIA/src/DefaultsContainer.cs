using Alphaleonis.Win32.Filesystem;
using System;
using System.IO;
using File = Alphaleonis.Win32.Filesystem.File;

namespace LORRAVIA
{
    /// <summary>
    /// Serves as an abstract base class for a set of "sane" defaults
    /// for any properties accessible via the user interface for RFC.  
    /// This base contains all of the functionality for loading and saving
    /// the defaults to/from XML.  The descendants have to implement 
    /// the abstract members.
    /// </summary>
    public abstract class DefaultsContainer
        : PropertyChangedRaiser, IXMLConvertible, IHasDefaults
    {
        #region Constrctor
        public DefaultsContainer() { }
        
        /// <summary>
        /// The overrides of the derived classes may rely on state that is only
        /// set up in their own constructors, so the defaults cannot be set and
        /// restored from within the base class constructor.  This helper function
        /// therefore needs to be called by the derived classes once their
        /// construction has completed.
        /// </summary>
        protected void initializeDuringConstruction() {
            // Order matters: the original defaults must be set first so that any value not present
            // in the saved file keeps its built-in default.
            setOriginalDefaults();
            restoreFromDefaults();
        }
        #endregion
        /// <summary>
        /// Returns the descriptive name of the container
        /// </summary>
        public abstract string DescriptionString { get; }

        #region overrides

        /// <summary>
        /// Each XML-storable parameter group has a different name used to look up its
        /// list of default values.  A descendant class must override this to specify
        /// the group being handled by this class.
        /// </summary>
        protected abstract string defaultFileName { get; }

        /// <summary>
        /// Saves what the program interprets as defaults for each container when the
        /// user selects the save as default option.  They are then used to reset 
        /// all of the data for the program the next time it is executed.  This is 
        /// necessary first to store the data to XML, and then to read it back.
        /// </summary>
        /// <param name="root">object to store into</param>
        /// <param name="xDoc">document to store it to</param>
        /// <returns></returns>
        public abstract XObjectElement toXML(XObjectElement root, XDocumentWithMetadata xDoc);

        /// <summary>
        /// Loads the XML data into the object being persisted
        /// </summary>
        /// <param name="root">Object for which to load the data</param>
        /// <param name="xDoc">document from which to load the data</param>
        public abstract void fromXML(XObjectElement root, XDocumentWithMetadata xDoc);

        /// <summary>
        /// Overrides must set the default values using their parameter groups' constructors.
        /// </summary>
        protected abstract void setOriginalDefaults();

        #endregion

        #region helper methods

        /// <summary>
        /// Saves the current configuration into the persistent storage as the default
        /// as a result of the user clicking the button that does that.
        /// </summary>
        /// <returns>True if successful, false if not</returns>
        public bool SaveCurrentAsDefaults()
        {
            try
            {
                string path = string.Format("{0}\\{1}"
                      , AppDataGeneratorContainer.Instance.AppDataGenerator.GetAppString(
                          eRFCIOStrings.RFC_STR_LOCAL_APPDATA_PATH), defaultFileName);
                // File.Create truncates any existing defaults file, so if the later save fails the
                // user's stored defaults are lost rather than kept.
                using (FileStream f = File.Create(path))
                {  // ensures that if this program has been saved previously that the current defaults get saved
                    // if the program has never been saved before, then an innocuous error will occur when saving it again
                    f.Close();

                    // silently fail if the file is read-only
                    if (!File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly))
                    {
                        XDocumentWithMetadata xDoc = new XDocumentWithMetadata();
                        XObjectElement obj = toXML(new XObjectElement("ResultsToUse", typeof(DefaultsContainer)), xDoc);
                        // The save warning is discarded; only an exception turns the result into
                        // false.
                        xDoc.Save(path, obj, out string warning);
                    }
                    // ignore the warning
                    else
                        return false;
                }
            }
            catch (Exception e2)
            {
                // Any failure, including a missing app-data path or an exception from a derived
                // toXML, is reported only as false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restores the reinitialized defaults using setOriginalDefaults() and SaveCurrentAsDefaults()
        /// </summary>
        public void RestoreOriginalProgramDefaults()
        {
            // Resets to the built-in values first and then overwrites the stored file, so the next
            // start-up restores these values too.
            setOriginalDefaults();
            SaveCurrentAsDefaults();
        }

        /// <summary>
        /// Restores the defaults saved not in the program, this is intended to be called when the
        /// program is started to get back the user specified preferences
        /// </summary>
        protected void restoreFromDefaults()
        {
            string path = "";
            try
            {
                path = string.Format("{0}\\{1}"
                      , AppDataGeneratorContainer.Instance.AppDataGenerator.GetAppString(
                          eRFCIOStrings.RFC_STR_LOCAL_APPDATA_PATH), defaultFileName);
            }
            catch (Exception e1)
            {
                // ignore if an error occurs -- it's because the user declined the UAC
            }

            // If building the path failed, path is still empty and File.Exists returns false, so
            // control falls into the first-start branch and tries to save.
            if (File.Exists(path))
            {
                try
                {
                    XDocumentWithMetadata xDoc = new XDocumentWithMetadata();
                    // A null root leaves the current values untouched; a load or fromXML failure
                    // is swallowed, so some properties may already be changed.
                    XObjectElement obj = xDoc.Load(path, out string warning);
                    if (obj != null)
                        fromXML(obj, xDoc);
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                // good, first start with defaults from app dir
                SaveCurrentAsDefaults();
            }

        }
        #endregion
    }
}
