/*
 * Supplies fixed application strings and the default unit system through IGenerateAppData. The
 * strings cover the file header text, the help file name, support links, registry key paths and
 * the local data folder. One lazily created instance is shared through Instance. The protected
 * constructor stops outside code from calling new, but subclasses can still construct.
 * GetAppString is a switch keyed by eRFCIOStrings. Any key it does not list returns an empty
 * string, so an unknown key cannot be told apart from an empty value.
 */
using System;
using LORRAVIA;


namespace Rocfall3
{
    public class Rocfall3AppDataGenerator : IGenerateAppData
    {
        private static Rocfall3AppDataGenerator _instance;

        public static Rocfall3AppDataGenerator Instance
        {
            get
            {
                // The instance is created on the first read of Instance and reused after that.
                if (_instance == null)
                    _instance = new Rocfall3AppDataGenerator();
                return _instance;
            }
        }

        protected Rocfall3AppDataGenerator(){}

        #region IGenerateAppData Members GENERATION OF RFC CONST APP DATA
        public string GetAppString(eRFCIOStrings stringToGenerate)
        {
            switch (stringToGenerate)
            {
                case eRFCIOStrings.RFC_IO_STRING_3D_MESH_APP_STRING:
                    return "r3Dmodel";
                case eRFCIOStrings.RFC_IO_STRING_ROCFALL_3_SMALL:
                    return "Rocfall3";
                case eRFCIOStrings.RFC_IO_STRING_ROCFALL_3_LARGE:
                    return "Rocfall3";
                case eRFCIOStrings.RFC_IO_STRING_ROCFALL_3_FILE_DESCRIPTION_HEADER:
                    return "Rocfall3 1.0";
                case eRFCIOStrings.RFC_IO_STRING_UPDATELINK:
                    return "https://www.vendor.example/support/Rocfall3/release-notes";
                case eRFCIOStrings.RFC_IO_STRING_GETUPDATESLINK:
                    return "https://www.vendor.example/support/program-downloads#getlink";
                case eRFCIOStrings.RFC_IO_STRING_HELP_FILE_NAME:
                    return "Rocfall3.htm";
                case eRFCIOStrings.RFC_IO_STRING_ABOUTLINK:
                    return "https://www.vendor.example/support/credits";
                case eRFCIOStrings.RFC_IO_STRING_REGISTRY_BASE:
                    return "Software\\Dallatix\\";
                case eRFCIOStrings.RFC_IO_STRING_REGISTRY_APP_NAME:
                    // Builds this key by calling itself for the base registry path and appending
                    // the versioned app name, so changing the base case changes both results.
                    return GetAppString(eRFCIOStrings.RFC_IO_STRING_REGISTRY_BASE) + "Rocfall3 1.0";
                case eRFCIOStrings.RFC_STR_LOCAL_APPDATA_PATH:
                    // Appends a fixed subfolder to the user's local application data folder using
                    // a backslash separator. The folder is not created here.
                    return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Rocscience\Rocfall3";
                default:
                    return "";
            }
        }

        public Units.UnitSystem GetDefaultUnitSystem()
        {
            // The same unit system is returned on every call.
            return Units.UnitSystem.LORRAVIA_METRIC_KPA;
        }
        #endregion

    }
}
