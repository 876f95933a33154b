/*
 * Event data for a finished background operation: success flag, log text and an optional object.
 */
namespace Rocfall3
{
    using System;

    public class CompletedBkOpArgs : EventArgs
    {
        public bool success;
        public string log;
        public object obj;

        public CompletedBkOpArgs()
        {
            success = false;
            log = "";
            obj = null;
        }
    }
}
