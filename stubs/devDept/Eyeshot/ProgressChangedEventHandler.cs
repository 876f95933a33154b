// Stand-in for devDept.Eyeshot.ProgressChangedEventHandler (outside library not served by any registry): the handler of a work unit's progress report.

namespace devDept.Eyeshot
{
    public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);
}
