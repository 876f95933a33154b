// Stand-in for devDept.Eyeshot.ProgressBar (outside library not served by any registry): the viewport's progress bar for work units, as plain state; it is never drawn.

namespace devDept.Eyeshot
{
    public class ProgressBar
    {
        public bool Visible { get; set; } = true;

        public string Text { get; set; }
    }
}
