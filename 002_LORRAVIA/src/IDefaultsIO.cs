/*
 * Contracts for defaults: a restore hook, and a reader and writer that take the project plus the
 * IHasDefaultsIO object whose defaults they handle.
 */
namespace LORRAVIA
{
    public interface ICanRestoreDefaults
    {
        void restore_defaults();
    }

    public interface IDefaultsIO
    {
        void WriteDefaults(IStagedProject proj, IHasDefaultsIO backingCLass);
        void ReadDefaults(IStagedProject proj, IHasDefaultsIO backingCLass);
    }
}
