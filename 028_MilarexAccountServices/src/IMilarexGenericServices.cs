/*
 * Lists the available generic services and requests a service token by service name and requested
 * lifetime, each with an overload that takes a parameters object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Milarex.AccountServices
{
    public interface IMilarexGenericServices
    {
        Task<List<MilarexGenericService>> GetServices();

        Task<List<MilarexGenericService>> GetServices(GetServicesParameters parameters);

        Task<MilarexGenericServiceToken> GetServiceToken(string serviceName, TimeSpan requestedDuration);

        Task<MilarexGenericServiceToken> GetServiceToken(GetServiceTokenParameters parameters);
    }
}
