// Stand-in for Milarex.Libraries.Logging.ILogTarget (licence vendor's logging library, not served
// by any registry): where a log manager sends the entries its filters let through.
using System;

namespace Milarex.Libraries.Logging
{
    public interface ILogTarget
    {
        void Write(DateTime time, string loggerName, SeverityFilter severity, string message, Exception exception);
    }
}
