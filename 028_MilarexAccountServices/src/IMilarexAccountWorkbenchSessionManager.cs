using Milarex.Libraries.Notification;
using System.Collections.Generic;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Tracks workbench sessions and sends messages to them by process id.
    /// </summary>
    public interface IMilarexAccountWorkbenchSessionManager
    {
        IReadOnlyList<IMilarexAccountWorkbenchSession> WorkbenchSessions { get; }

        /// <summary>
        /// Notifies the system that a workbench session has started.
        /// </summary>
        /// <param name="session">The session that has started.</param>
        void SessionStarted(IMilarexAccountWorkbenchSession session);

        /// <summary>
        /// Sends a message to the specified process.
        /// </summary>
        /// <param name="processId">The process the message is for.</param>
        /// <param name="message">The message text</param>
        /// <param name="context">The context of the message (results lost if notification dropped)</param>
        void SendMessageToSession(int processId, string message, IMessageContext context);
    }
}
