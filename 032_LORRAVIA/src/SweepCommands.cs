namespace LORRAVIA
{
    /// <summary>
    /// The commands of sweeping geometry along a path.
    /// </summary>
    public class SweepCommands : CommandList
    {
        public SweepCommands(Workspace ws) : base(ws)
        {
        }
    }
}
