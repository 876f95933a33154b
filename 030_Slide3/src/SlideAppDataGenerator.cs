/*
 * Supplies the product-specific strings and default unit system that the shared IO layer asks for
 * through IGenerateAppData, using one shared instance created on first use. Several strings are
 * built by calling GetAppString again with other keys, so changing the product name or version
 * also changes the help file name, the registry key and the local data folder. Keys not handled
 * here give an empty string.
 */
using System;

using LORRAVIA;
using LORRAVIA.IO;
using static LORRAVIA.Units;

namespace Slide3
{
    public class SlideAppDataGenerator : IGenerateAppData
    {
        private static SlideAppDataGenerator _instance;
        public static SlideAppDataGenerator Instance
        {
            get
            {
                // The instance is created on the first read of Instance and reused for every later
                // read.
                if (_instance == null)
                {
                    _instance = new SlideAppDataGenerator();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Protected, so other classes get the generator only through Instance.
        /// </summary>
        protected SlideAppDataGenerator() {}

        public string GetAppString(eRFCIOStrings stringToGenerate)
        {
            switch (stringToGenerate)
            {
                case eRFCIOStrings.MODEL_FILE_SUFFIX:
                    return PersisterConstants.Slide_PROJECT_EXTENSION;
                case eRFCIOStrings.MODEL_FILTER_NAME:
                // The model filter name and the product name share one string.
                case eRFCIOStrings.PRODUCT_NAME:
                    return "Slide3";
                case eRFCIOStrings.PRODUCT_VERSION:
                    return "Slide3 3.0";
                case eRFCIOStrings.INSTALLER_MAINTENANCE_URL:
                    return "https://www.vendor.example/software/slide3/program-updates";
                case eRFCIOStrings.INSTALLER_URL:
                    return "https://www.vendor.example/support/program-downloads#getlink";
                case eRFCIOStrings.APP_HELP_FILE_NAME:
                    // The help file name follows the product name, for example "Slide3.htm".
                    return GetAppString(eRFCIOStrings.PRODUCT_NAME) + ".htm";
                case eRFCIOStrings.REGISTRY_PREFIX_ROC:
                    return "Software\\Dallatix\\";
                case eRFCIOStrings.REGISTRY_PREFIX_APP:
                    // Vendor prefix plus the version string: "Software\\Dallatix\\Slide3 3.0".
                    return GetAppString(eRFCIOStrings.REGISTRY_PREFIX_ROC) + GetAppString(eRFCIOStrings.PRODUCT_VERSION);
                case eRFCIOStrings.RFC_STR_LOCAL_APPDATA_PATH:
                    // The user's local application data folder, then a vendor folder, then the
                    // product name, for example ending in "\Slide3".
                    return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Dallatix\" + GetAppString(eRFCIOStrings.PRODUCT_NAME);
                default:
                    // Keys not handled here give an empty string rather than an exception.
                    return "";
            }
        }

        public UnitSystem GetDefaultUnitSystem()
        {
            return UnitSystem.LORRAVIA_METRIC_KPA;
        }
    }
}
