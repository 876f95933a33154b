using System;
using System.Globalization;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Runs test code under a named culture, e.g. "de-DE" for decimal commas, and restores the
    /// thread's previous culture afterwards, also when the code throws.
    /// </summary>
    internal static class TestCulture
    {
        public static void In(string name, Action action)
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try { action(); }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }
    }
}
