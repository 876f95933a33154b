// Stand-in for devDept.Eyeshot.WorkCompletedEventHandler (outside library not served by any registry): the handler of a finished work unit.

namespace devDept.Eyeshot
{
    public delegate void WorkCompletedEventHandler(object sender, WorkCompletedEventArgs e);
}
