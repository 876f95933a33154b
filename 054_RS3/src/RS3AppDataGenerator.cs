/*
 * Supplies the application's identifying strings, registry paths and default unit system through
 * one lazily created instance. GetAppString maps each requested kind to a fixed value. The main
 * registry path is composed from the roaming base path, and any kind without a case returns an
 * empty string.
 */
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Implements the class to generate all different strings used by the project
    /// </summary>
    public class RS3AppDataGenerator : IGenerateAppData
    {
        static RS3AppDataGenerator _instance;
        public static RS3AppDataGenerator Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RS3AppDataGenerator();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The constructor is protected, so outside code reaches the object through Instance while
        /// subclasses can still be created.
        /// </summary>
        protected RS3AppDataGenerator()
        {
        }

        public string GetAppString(eRFCIOStrings stringToGenerate)
        {
            switch (stringToGenerate)
            {
                case eRFCIOStrings.proj_key:
                    return "rs3v3model";
                case eRFCIOStrings.proj_key_short:
                    return "RS3_4";
                case eRFCIOStrings.short_name:
                    return "RS3";
                case eRFCIOStrings.long_name:
                    return "RS3 4.0";
                case eRFCIOStrings.current_version_website:
                    return "https://www.dallatix.com/software/rs3/program-updates";
                case eRFCIOStrings.latest_version_website:
                    return "https://www.dallatix.com/support/program-downloads#getlink";
                case eRFCIOStrings.help_file:
                    return "RS3.htm";
                case eRFCIOStrings.product_credits_url:
                    return "https://www.dallatix.com/support/credits";

                case eRFCIOStrings.roaming_base_reg_path:
                    return "Software\\Dallatix\\";
                case eRFCIOStrings.main_reg_path:
                    // The main path is built by calling this method for the base path, so changing
                    // the roaming base value also changes this result.
                    return GetAppString(eRFCIOStrings.roaming_base_reg_path) + "RS3 4.0";
                case eRFCIOStrings.RFC_STR_LOCAL_APPDATA_PATH:
                    // The folder is looked up from the current user's environment on each request
                    // rather than stored.
                    return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\Rocscience\RS3 4.0";
                default:
                    return "";
            }
        }

        public Units.UnitSystem GetDefaultUnitSystem()
        {
            return Units.UnitSystem.LORRAVIA_METRIC_KPA;
        }
    }
}
