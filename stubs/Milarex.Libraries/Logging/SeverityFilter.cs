// Stand-in for Milarex.Libraries.Logging.SeverityFilter (licence vendor's logging library, not
// served by any registry): the severities a log target accepts, combined as flags.
using System;

namespace Milarex.Libraries.Logging
{
    [Flags]
    public enum SeverityFilter
    {
        None = 0,
        Trace = 1,
        Info = 2,
        Warning = 4,
        Error = 8,
        Critical = 16,
        All = Trace | Info | Warning | Error | Critical,
    }
}
