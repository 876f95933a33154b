// Stand-in for Milarex.Libraries.Logging.LogManager (licence vendor's logging library, not served
// by any registry): loggers format their message (composite format when arguments are given) and
// pass it to every target whose namespace and severity filter accept it.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Milarex.Libraries.Logging
{
    public class LogManager : ILogManager
    {
        private readonly object _targetsLock = new object();
        private readonly List<Tuple<ILogTarget, string, SeverityFilter>> _targets = new List<Tuple<ILogTarget, string, SeverityFilter>>();

        public void AddLogTarget(ILogTarget logTarget, string syncNamespace, SeverityFilter severityFilter)
        {
            lock (_targetsLock)
            {
                _targets.Add(Tuple.Create(logTarget, syncNamespace ?? string.Empty, severityFilter));
            }
        }

        public ILogger GetLogger(string name)
        {
            return new Logger(this, name ?? string.Empty);
        }

        private void Write(string loggerName, SeverityFilter severity, Exception exception, string message, object[] args)
        {
            List<Tuple<ILogTarget, string, SeverityFilter>> targets;
            lock (_targetsLock)
            {
                targets = _targets.FindAll(t => (t.Item3 & severity) != 0 && loggerName.StartsWith(t.Item2, StringComparison.Ordinal));
            }
            if (targets.Count == 0)
            {
                return;
            }

            string text = args != null && args.Length > 0
                ? string.Format(CultureInfo.InvariantCulture, message ?? string.Empty, args)
                : message;
            DateTime time = DateTime.Now;
            foreach (var target in targets)
            {
                target.Item1.Write(time, loggerName, severity, text, exception);
            }
        }

        private sealed class Logger : ILogger
        {
            private readonly LogManager _manager;
            private readonly string _name;

            public Logger(LogManager manager, string name)
            {
                _manager = manager;
                _name = name;
            }

            public void Trace(string message, params object[] args) => _manager.Write(_name, SeverityFilter.Trace, null, message, args);

            public void Trace(Exception exception, string message, params object[] args) => _manager.Write(_name, SeverityFilter.Trace, exception, message, args);

            public void Info(string message, params object[] args) => _manager.Write(_name, SeverityFilter.Info, null, message, args);

            public void Info(Exception exception, string message, params object[] args) => _manager.Write(_name, SeverityFilter.Info, exception, message, args);

            public void Warning(string message, params object[] args) => _manager.Write(_name, SeverityFilter.Warning, null, message, args);

            public void Warning(Exception exception, string message, params object[] args) => _manager.Write(_name, SeverityFilter.Warning, exception, message, args);

            public void Error(string message, params object[] args) => _manager.Write(_name, SeverityFilter.Error, null, message, args);

            public void Error(Exception exception, string message, params object[] args) => _manager.Write(_name, SeverityFilter.Error, exception, message, args);

            public void Critical(string message, params object[] args) => _manager.Write(_name, SeverityFilter.Critical, null, message, args);

            public void Critical(Exception exception, string message, params object[] args) => _manager.Write(_name, SeverityFilter.Critical, exception, message, args);
        }
    }
}
