using System;

namespace LORRAVIA.IO
{
    /// <summary>
    /// An exception that is thrown when loading a project file fails; its message is the one shown
    /// to the user.
    /// </summary>
    public class LoadException : Exception
    {
        public LoadException(string message) : base(message)
        {
        }
    }
}
