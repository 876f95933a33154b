namespace LORRAVIA
{
    /// <summary>
    /// The commands of drawing polylines in the 3D view (the workspace's polyline command list);
    /// its drawing session, PolylineEditor, is left out of the build.
    /// </summary>
    public class PolylineCommands : CommandList
    {
        public PolylineCommands(Workspace ws) : base(ws)
        {
        }
    }
}
