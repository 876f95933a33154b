/*
 * Extends a workbench session so it can receive a message together with its notification context.
 */
using Milarex.Libraries.Notification;

namespace Milarex.AccountServices
{
    public interface IMilarexAccountLocalWorkbenchSession : IMilarexAccountWorkbenchSession
    {
        void SendMessageToSession(string message, IMessageContext context);
    }
}
