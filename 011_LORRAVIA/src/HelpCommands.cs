namespace LORRAVIA
{
    /// <summary>
    /// The commands of the Help menu.
    /// </summary>
    public class HelpCommands : CommandList
    {
        public HelpCommands(Workspace ws) : base(ws)
        {
        }
    }
}
