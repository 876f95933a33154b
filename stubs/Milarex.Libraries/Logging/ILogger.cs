// Stand-in for Milarex.Libraries.Logging.ILogger (licence vendor's logging library, not served by
// any registry): a named log that takes a composite-format message (and optionally an exception)
// at one of five severities.
using System;

namespace Milarex.Libraries.Logging
{
    public interface ILogger
    {
        void Trace(string message, params object[] args);

        void Trace(Exception exception, string message, params object[] args);

        void Info(string message, params object[] args);

        void Info(Exception exception, string message, params object[] args);

        void Warning(string message, params object[] args);

        void Warning(Exception exception, string message, params object[] args);

        void Error(string message, params object[] args);

        void Error(Exception exception, string message, params object[] args);

        void Critical(string message, params object[] args);

        void Critical(Exception exception, string message, params object[] args);
    }
}
