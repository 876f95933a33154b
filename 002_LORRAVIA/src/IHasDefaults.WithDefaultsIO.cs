/*
 * Two contracts for default settings: one saves and restores program defaults with a description,
 * the other restores defaults and reads or writes them against a project depending on its read
 * flag.
 */
namespace LORRAVIA
{
    public interface IHasDefaults
    {
        string DescriptionString
        {
            get;
        }
        bool SaveCurrentAsDefaults();
        void RestoreOriginalProgramDefaults();
    }

    public interface IHasDefaultsIO
    {
        void restore_defaults();
        void io_defaults(bool read, IStagedProject proj);
        string DEFAULTS_FILENAME
        {
            get;
        }
    }
}
