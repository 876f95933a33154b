// Stand-in for Milarex.Libraries.WCFSupport.ClientErrorHandlerBehavior (licence vendor's WCF
// library, not served by any registry): an endpoint behaviour that logs, on the given log, every
// error raised while this client handles a callback from the service.
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Milarex.Libraries.Logging;

namespace Milarex.Libraries.WCFSupport
{
    public class ClientErrorHandlerBehavior : IEndpointBehavior, IErrorHandler
    {
        private readonly ILogger _log;

        public ClientErrorHandlerBehavior(ILogger log)
        {
            _log = log;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.CallbackDispatchRuntime.ChannelDispatcher?.ErrorHandlers.Add(this);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public bool HandleError(Exception error)
        {
            _log?.Error(error, "Error while handling a callback from the service.");
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
        }
    }
}
