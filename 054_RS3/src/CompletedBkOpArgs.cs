using System;

namespace RS3
{
    /// <summary>
    /// Contains information on whether the background operation was successful
    /// </summary>
    public class CompletedBkOpArgs : EventArgs
    {
        public bool success;
        public string log;
        public object obj;

        /// <summary>
        /// Starts as a failure with an empty log and no result object, so the operation must set
        /// success explicitly.
        /// </summary>
        public CompletedBkOpArgs() : base()
        {
            success = false;
            log = "";
            obj = null;
        }
    }
}
