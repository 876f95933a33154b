// Stand-in for devDept.Eyeshot.WorkCancelledEventHandler (outside library not served by any registry): the handler of a cancelled work unit.

namespace devDept.Eyeshot
{
    public delegate void WorkCancelledEventHandler(object sender, System.EventArgs e);
}
