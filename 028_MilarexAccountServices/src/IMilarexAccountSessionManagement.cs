/*
 * Opens an account session asynchronously from connection parameters, and checks whether the
 * server is available.
 */
using System.Threading.Tasks;

namespace Milarex.AccountServices
{
    public interface IMilarexAccountSessionManagement
    {
        Task<IMilarexAccountSession> ConnectSessionAsync(SessionConnectionParams connectionParams);

        Task<bool> IsMilarexAccountServerAvailable();
    }
}
