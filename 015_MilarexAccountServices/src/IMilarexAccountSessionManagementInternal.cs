/*
 * Extends the public session interface with assembly-internal async operations for disconnecting
 * sessions and requesting close on disconnect.
 */
using System.Threading.Tasks;

namespace Milarex.AccountServices
{
	internal interface IMilarexAccountSessionManagementInternal : IMilarexAccountSessionManagement
	{
		Task DisconnectSessionAsync(int sessionID);
		Task DisconnectAllSessionsForProcessAsync();
		Task RequestCloseSessionOnDisconnect(int sessionID);
	}
}
