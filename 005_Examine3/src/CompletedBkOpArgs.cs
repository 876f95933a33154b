using System;

/* arguments reported on completion of a background operation */

namespace Examine3
{
    public class CompletedBkOpArgs : EventArgs
    {
        public bool success;
        public string log;
        public object obj;

        public CompletedBkOpArgs() : base()
        {
            // Starts as a failure with an empty log, so a handler must set success explicitly.
            success = false;
            log = "";
            obj = null;
        }
    }
}
