/*
 * Supplies a string for each eRFCIOStrings key, plus a default unit system.
 */
namespace LORRAVIA
{
    public interface IGenerateAppData
    {
        string GetAppString(eRFCIOStrings stringToGenerate);
        Units.UnitSystem GetDefaultUnitSystem();
    }
}
