// Stand-in for Milarex.Libraries.Logging.ILogManager (licence vendor's logging library, not served
// by any registry): holds log targets and hands out named loggers that write to them.
namespace Milarex.Libraries.Logging
{
    public interface ILogManager
    {
        /// <summary>
        /// Adds a target that receives the entries of loggers whose name starts with syncNamespace
        /// (every logger for an empty one) at the severities in severityFilter.
        /// </summary>
        void AddLogTarget(ILogTarget logTarget, string syncNamespace, SeverityFilter severityFilter);

        ILogger GetLogger(string name);
    }
}
