namespace LORRAVIA
{
    /// <summary>
    /// The commands of drawing polylines in the 3D view: the mouse events of the view passed to a
    /// drawing interaction while it runs.
    /// </summary>
    public class PolylineCommands : CommandList
    {
        public PolylineCommands(Workspace ws) : base(ws)
        {
        }

        /// <summary>
        /// Passes (enable true) or stops passing the mouse moves and clicks of the active
        /// project's view to the interaction.
        /// </summary>
        public void EnableEvents(PolylineBaseInteraction interaction, bool enable)
        {
            var project = WorkspaceContext?.ActiveProject;
            if (interaction == null || project == null)
            {
                return;
            }
            var cadAttachment = CADViewInteractionAttachmentSource.GetInteractionEvents(project);
            if (cadAttachment == null)
            {
                return;
            }
            // Removed first, so enabling twice does not pass each event twice.
            cadAttachment.MouseMove -= interaction.OnMouseMove;
            cadAttachment.MouseUp -= interaction.OnMouseClick;
            if (enable)
            {
                cadAttachment.MouseMove += interaction.OnMouseMove;
                cadAttachment.MouseUp += interaction.OnMouseClick;
            }
        }
    }
}
