namespace LORRAVIA
{
    /// <summary>
    /// INVALID_STRING is 0 so a default value names no string; later members count up from 1 in
    /// declaration order, so inserting or reordering members shifts their numbers.
    /// </summary>
    public enum eRFCIOStrings
    {
        INVALID_STRING = 0,
        /// <summary>
        /// File extension associated with RFC Main Project file.
        /// </summary>
        RFC_STR_MAIN_FILE_EXTENSION,

        /// <summary>
        /// Program name and version with no spaces for settings and registry paths.
        /// </summary>
        RFC_STR_NAME_VERSION_NO_SPACES,

        /// <summary>
        /// Program name with no version for registry setting paths.
        /// </summary>
        RFC_STR_NAME_NO_VERSION,

        /// <summary>
        /// Program name for the update webservice.
        /// </summary>
        RFC_STR_NAME_WEB_UPDATE,

        /// <summary>
        /// Unique, GUID string for the program single instance mutex.
        /// </summary>
        RFC_STR_SINGLE_INSTANCE_MUTEX_NAME,

        /// <summary>
        /// URL for web updates.
        /// </summary>
        RFC_STR_WEB_UPDATES_URL,

        /// <summary>
        /// URL for updates by officially licensed M+ customer with expired support before Trial 1 allocation is exhausted.
        /// </summary>
        RFC_STR_WEB_UPDATES_MPLUS_EXPIRED_URL,

        /// <summary>
        /// Prefix for default HTML help topic file name.
        /// </summary>
        RFC_STR_HELP_DEFAULT_TOPIC,

        /// <summary>
        /// URL for the third party licenses page.
        /// </summary>
        RFC_STR_THIRD_PARTY_LICENSES_URL,

        /// <summary>
        /// Application's special registry key (under HKEY_LOCAL_MACHINE) where the local installation directory is stored by the Installer.
        /// Also used to get tester's registry key (under HKEY_CURRENT_USER)
        /// </summary>
        RFC_STR_REGISTRY_DALLATIX_ROOT,
        RFC_STR_REGISTRY_PROGRAM_PATH,

        /// <summary>
        /// Get the local path for the current user's AppData.
        /// </summary>
        RFC_STR_LOCAL_APPDATA_PATH,

        // The strings each program's app data generator names in its own words (RS3, Examine3,
        // GarveNix, Rocfall3 in that order).
        proj_key,
        proj_key_short,
        short_name,
        long_name,
        current_version_website,
        latest_version_website,
        help_file,
        product_credits_url,
        roaming_base_reg_path,
        main_reg_path,

        MODEL_FILE_SUFFIX,
        MODEL_FILTER_NAME,
        PRODUCT_NAME,
        PRODUCT_VERSION,
        INSTALLER_MAINTENANCE_URL,
        INSTALLER_URL,
        APP_HELP_FILE_NAME,
        REGISTRY_PREFIX_ROC,
        REGISTRY_PREFIX_APP,

        BRIEF_NAME,
        COMPANY_PRODUCT_NAME,
        SHORT_PRODUCT_NAME,
        FULL_VERSION,
        RELEASE_NOTES_LINK,
        PRODUCT_DOWNLOAD_LINK,
        HTML_HELP_FILE_NAME,
        ROOT_REGISTRY_PATH,
        PRODUCT_REGISTRY_PATH,
        CREDIT_OR_LICENSES_LINK,

        RFC_IO_STRING_3D_MESH_APP_STRING,
        RFC_IO_STRING_ROCFALL_3_SMALL,
        RFC_IO_STRING_ROCFALL_3_LARGE,
        RFC_IO_STRING_ROCFALL_3_FILE_DESCRIPTION_HEADER,
        RFC_IO_STRING_UPDATELINK,
        RFC_IO_STRING_GETUPDATESLINK,
        RFC_IO_STRING_HELP_FILE_NAME,
        RFC_IO_STRING_ABOUTLINK,
        RFC_IO_STRING_REGISTRY_BASE,
        RFC_IO_STRING_REGISTRY_APP_NAME,
    };

    /// <summary>
    /// Each filter is a distinct power of two so filters combine with |, e.g. DIALOG | DEFAULTS =
    /// 9.
    /// </summary>
    [System.Flags]
    public enum eRFCPropertyTreeFilters
    {
        /// <summary>
        /// NONE is 0 and matches no bits; HasFlag(NONE) is always true.
        /// </summary>
        NONE = 0,
        /// <summary>
        /// Takes every property: like NONE it sets no bit, so a tree filtered by it hides nothing.
        /// </summary>
        All = NONE,
        /// <summary>
        /// Takes every public property; sets no bit either.
        /// </summary>
        AllPublic = NONE,
        DIALOG = 1,
        INFOVIEWER = 2,
        DATATIP = 4,
        DEFAULTS = 8,
        MERGED = 16,
        //PROPERTY_TABLE defines the property column display
        PROPERTY_TABLE = 32,
        // No node carries this bit, so a tree filtered by it hides nothing.
        TESTINGONLY = 64
    }
}
