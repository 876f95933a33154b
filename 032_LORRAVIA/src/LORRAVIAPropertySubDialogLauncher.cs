namespace LORRAVIA
{
    /// <summary>
    /// Opens the sub-dialogs of the properties shown in a generated property grid (the properties
    /// marked with SubDialogProperty). The program hands one to its property generators through
    /// RFCApp.GetPropertyGenerator and GetStatsPropertyGenerator.
    /// </summary>
    public class LORRAVIAPropertySubDialogLauncher
    {
    }
}
