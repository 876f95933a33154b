// Stand-in for devDept.Eyeshot.TurboSettings (outside library not served by any registry): the settings of the fast display mode for large scenes, as plain state.

namespace devDept.Eyeshot
{
    public class TurboSettings
    {
        public int MaxComplexity { get; set; }
    }
}
