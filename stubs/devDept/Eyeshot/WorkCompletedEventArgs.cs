// Stand-in for devDept.Eyeshot.WorkCompletedEventArgs (outside library not served by any registry): the arguments of a finished work unit: the work unit.
using System;

namespace devDept.Eyeshot
{

    public class WorkCompletedEventArgs : EventArgs
    {
        public WorkCompletedEventArgs(WorkUnit workUnit)
        {
            WorkUnit = workUnit;
        }

        public WorkUnit WorkUnit { get; }
    }
}
