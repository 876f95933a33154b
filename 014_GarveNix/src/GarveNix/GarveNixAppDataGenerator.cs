using LORRAVIA;
using System;

namespace GarveNix
{
    /// <summary>
    /// Utility function for generates various app data values from the operating system.
    /// Things like temporary directory paths, logfile extension types, and more.
    /// </summary>
    public class GarveNixAppDataGenerator : IGenerateAppData
    {
        #region Singleton Implementation

        /// <summary>
        /// Created lazily on first access with no locking, so a first access from two threads at
        /// once can make two instances.
        /// </summary>
        private static GarveNixAppDataGenerator _instance;

        /// <summary>
        /// The actual singleton instance object
        /// </summary>
        public static GarveNixAppDataGenerator Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GarveNixAppDataGenerator();
                }  
                return _instance;
            }
        }

        /// <summary>
        /// Protected constructor to prevent direct instantiation
        /// </summary>
        protected GarveNixAppDataGenerator() : base() {}

        #endregion

        /// <summary>
        /// Generates a string of the given type if possible
        /// </summary>
        /// <param name="stringToGenerate"></param>
        /// <returns></returns>
        public string GetAppString(eRFCIOStrings stringToGenerate)
        {
            switch (stringToGenerate)
            {
                case eRFCIOStrings.BRIEF_NAME:
                    // These strings feed file names, the registry and the user interface. Changing
                    // one moves where settings and files are looked for.
                    return "garvenix_model";
                case eRFCIOStrings.COMPANY_PRODUCT_NAME:
                    return "GarveNix3";
                case eRFCIOStrings.SHORT_PRODUCT_NAME:
                    return "GarveNix3";
                case eRFCIOStrings.FULL_VERSION:
                    return "GarveNix3 1.0";
                case eRFCIOStrings.RELEASE_NOTES_LINK:
                    return "https://www.vendor.example/support/garvenix3/release-notes";
                case eRFCIOStrings.PRODUCT_DOWNLOAD_LINK:
                    return "https://www.vendor.example/support/program-downloads#getlink";
                case eRFCIOStrings.HTML_HELP_FILE_NAME:
                    return "GarveNix3.htm";
                case eRFCIOStrings.ROOT_REGISTRY_PATH:
                    return "Software\\Dallatix\\";
                case eRFCIOStrings.PRODUCT_REGISTRY_PATH:
                    // Built from the root path, so the result is the root path followed by
                    // "GarveNix3 1.0".
                    return GetAppString(eRFCIOStrings.ROOT_REGISTRY_PATH) + "GarveNix3 1.0";
                case eRFCIOStrings.RFC_STR_LOCAL_APPDATA_PATH:
                    // Per-user local data folder with the product subfolders appended.
                    return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Dallatix\\GarveNix3";
                case eRFCIOStrings.CREDIT_OR_LICENSES_LINK:
                    return @"https://www.vendor.example/support/credits";
            }

            // Any string type not listed comes back empty, never null.
            return "";
        }

        /// <summary>
        /// Generates the unit system to use by default. Can be overridden using "--units=si", for example when launching app.
        /// </summary>
        /// <returns></returns>
        public LORRAVIA.Units.UnitSystem GetDefaultUnitSystem()
        {
            // A launch option can replace this, as the summary above states.
            return Units.UnitSystem.LORRAVIA_IMPERIAL_PSF;
        }
    }
}
