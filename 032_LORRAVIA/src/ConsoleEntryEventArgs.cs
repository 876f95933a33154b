using System;

namespace LORRAVIA
{
    /// <summary>
    /// A line typed into the console.
    /// </summary>
    public class ConsoleEntryEventArgs : EventArgs
    {
        public ConsoleEntryEventArgs(string entry)
        {
            Entry = entry;
        }

        public string Entry { get; private set; }
    }
}
