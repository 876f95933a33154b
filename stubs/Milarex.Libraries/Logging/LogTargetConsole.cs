// Stand-in for Milarex.Libraries.Logging.LogTargetConsole (licence vendor's logging library, not
// served by any registry): writes each entry as one line on the console (standard error for
// errors and critical entries), through the given formatter or, without one, as
// "time [severity] logger: message" followed by the exception.
using System;

namespace Milarex.Libraries.Logging
{
    public class LogTargetConsole : ILogTarget
    {
        private readonly ILogFormatter _formatter;

        public LogTargetConsole(ILogFormatter logFormatter)
        {
            _formatter = logFormatter;
        }

        public void Write(DateTime time, string loggerName, SeverityFilter severity, string message, Exception exception)
        {
            string line = _formatter != null
                ? _formatter.Format(time, loggerName, severity, message, exception)
                : $"{time:yyyy-MM-dd HH:mm:ss.fff} [{severity}] {loggerName}: {message}" + (exception != null ? Environment.NewLine + exception : string.Empty);
            if (severity >= SeverityFilter.Error)
            {
                Console.Error.WriteLine(line);
            }
            else
            {
                Console.Out.WriteLine(line);
            }
        }
    }
}
