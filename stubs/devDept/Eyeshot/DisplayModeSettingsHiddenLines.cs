// Stand-in for devDept.Eyeshot.DisplayModeSettingsHiddenLines (outside library not served by any registry): the hidden-lines display mode's settings as plain state.

namespace devDept.Eyeshot
{
    public class DisplayModeSettingsHiddenLines
    {
        public bool ShowEdges { get; set; } = true;

        public silhouettesDrawingType SilhouettesDrawingMode { get; set; } = silhouettesDrawingType.LastFrame;
    }
}
