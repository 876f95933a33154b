namespace LORRAVIA
{
    /// <summary>
    /// Marks a GenericUIC that the command line (CommandLineUIC) may run by its type name. Such a
    /// command needs a constructor taking only the Workspace.
    /// </summary>
    public interface ICommandLineUIC
    {
    }
}
