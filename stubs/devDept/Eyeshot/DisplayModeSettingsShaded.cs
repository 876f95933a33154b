// Stand-in for devDept.Eyeshot.DisplayModeSettingsShaded (outside library not served by any registry): the shaded display mode's settings as plain state.

namespace devDept.Eyeshot
{
    public class DisplayModeSettingsShaded
    {
        public bool ShowEdges { get; set; } = true;

        public bool ShowInternalWires { get; set; }

    public devDept.Graphics.shadowType ShadowMode { get; set; }
    }
}
