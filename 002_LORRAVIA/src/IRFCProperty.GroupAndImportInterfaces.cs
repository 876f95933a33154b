/*
 * Small property contracts: grouping by name, a chart number format, a display name for a type,
 * and import handling.
 */
namespace LORRAVIA
{
    public interface IGroupableProperty
    {
        string GroupName
        {
            get;
        }
    }

    public interface INumberFormatSource
    {
        string getChartNumberFormat();
    }

    public interface IImportableProperty
    {
        string DisplayNameOfType
        {
            get;
        }
    }

    /// <summary>
    /// Import choices for one property: add it, remove it, override an existing one or restore the
    /// old one, each returning a bool, plus whether it is duplicated and its type name, ID and
    /// name.
    /// </summary>
    public interface IPropertyForImport
    {
        bool AddThisProperty();
        bool RemoveThisProperty();
        bool OverrideExisting();
        bool RestoreToOld();

        bool IsPropertyDuplicated
        {
            get;
        }

        string GetPropertyDisplayNameOfType();
        string GetPropertyID();
        string GetPropertyName();
    }

}
