// Stand-in for Milarex.Libraries.Logging.NullLogger (licence vendor's logging library, not served
// by any registry): a log that discards every message.
using System;

namespace Milarex.Libraries.Logging
{
    public class NullLogger : ILogger
    {
        public void Trace(string message, params object[] args) { }

        public void Trace(Exception exception, string message, params object[] args) { }

        public void Info(string message, params object[] args) { }

        public void Info(Exception exception, string message, params object[] args) { }

        public void Warning(string message, params object[] args) { }

        public void Warning(Exception exception, string message, params object[] args) { }

        public void Error(string message, params object[] args) { }

        public void Error(Exception exception, string message, params object[] args) { }

        public void Critical(string message, params object[] args) { }

        public void Critical(Exception exception, string message, params object[] args) { }
    }
}
