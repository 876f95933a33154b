/*
 * Answers the shared library's requests for application-specific strings and the default unit
 * system through one lazily created instance. Strings are chosen by enum key. Several are built by
 * calling GetAppString again, so the product name and version feed into the help file name, the
 * registry path and the local data folder.
 */
using System;

using LORRAVIA;
using LORRAVIA.IO;
using static LORRAVIA.Units;

namespace Examine3
{
    public class Examine3AppDataGenerator : IGenerateAppData
    {
        /// <summary>
        /// Holds the shared instance. It is set on the first read of Instance and returned
        /// unchanged after that.
        /// </summary>
        private static Examine3AppDataGenerator _instance;
        public static Examine3AppDataGenerator Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Examine3AppDataGenerator();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Protected, so other code reaches the object through Instance while subclasses can still
        /// construct it.
        /// </summary>
        protected Examine3AppDataGenerator() {}

        public string GetAppString(eRFCIOStrings stringToGenerate)
        {
            switch (stringToGenerate)
            {
                case eRFCIOStrings.MODEL_FILE_SUFFIX:
                    return "ex3model";
                case eRFCIOStrings.MODEL_FILTER_NAME:
                case eRFCIOStrings.PRODUCT_NAME:
                    return "EX3";
                case eRFCIOStrings.PRODUCT_VERSION:
                    return "EX3 1.0";
                case eRFCIOStrings.INSTALLER_MAINTENANCE_URL:
                    return "https://www.vendor.example/software/examine3/program-updates";
                case eRFCIOStrings.INSTALLER_URL:
                    return "https://www.vendor.example/support/program-downloads#getlink";
                case eRFCIOStrings.APP_HELP_FILE_NAME:
                    // Recurses to PRODUCT_NAME, giving "EX3.htm".
                    return GetAppString(eRFCIOStrings.PRODUCT_NAME) + ".htm";
                case eRFCIOStrings.REGISTRY_PREFIX_ROC:
                    return "Software\\Dallatix\\";
                case eRFCIOStrings.REGISTRY_PREFIX_APP:
                    // The registry path is built from the vendor prefix plus the version string,
                    // giving "Software\\Dallatix\\EX3 1.0".
                    return GetAppString(eRFCIOStrings.REGISTRY_PREFIX_ROC) + GetAppString(eRFCIOStrings.PRODUCT_VERSION);
                case eRFCIOStrings.RFC_STR_LOCAL_APPDATA_PATH:
                    // Appends a fixed vendor folder and the product name to the user's local
                    // application data folder, so the path ends in "\EX3".
                    return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Rocscience\" + GetAppString(eRFCIOStrings.PRODUCT_NAME);
                // Any key not handled above gets an empty string rather than an exception.
                default:
                    return "";
            }
        }

        public UnitSystem GetDefaultUnitSystem()
        {
            // New models default to the metric kPa unit system.
            return UnitSystem.LORRAVIA_METRIC_KPA;
        }
    }
}
