namespace LORRAVIA
{
    /// <summary>
    /// Strings the application gives through RFCApp.get_app_string.
    /// </summary>
    public enum eRFC_AppStrings
    {
        /// <summary>
        /// The program's folder below the user's local application data.
        /// </summary>
        APP_POST_NAME,

        /// <summary>
        /// The folder the program keeps its default settings in.
        /// </summary>
        DEFAULTS_DIRECTORY_NAME,
    }
}
