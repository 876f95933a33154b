// Stand-in for Milarex.Libraries.Logging.ILogFormatter (licence vendor's logging library, not
// served by any registry): turns one log entry into the line a target writes.
using System;

namespace Milarex.Libraries.Logging
{
    public interface ILogFormatter
    {
        string Format(DateTime time, string loggerName, SeverityFilter severity, string message, Exception exception);
    }
}
