// Stand-in for devDept.Eyeshot.ProgressChangedEventArgs (outside library not served by any registry): the arguments of a work unit's progress report: the percentage done.
using System;

namespace devDept.Eyeshot
{

    public class ProgressChangedEventArgs : EventArgs
    {
        public ProgressChangedEventArgs(int progress)
        {
            Progress = progress;
        }

        public int Progress { get; }
    }
}
