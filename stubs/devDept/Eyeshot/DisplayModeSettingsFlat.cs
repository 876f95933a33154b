// Stand-in for devDept.Eyeshot.DisplayModeSettingsFlat (outside library not served by any registry): the flat display mode's settings as plain state.

namespace devDept.Eyeshot
{
    public class DisplayModeSettingsFlat
    {
        public bool ShowEdges { get; set; } = true;

        public bool ShowInternalWires { get; set; }
    }
}
