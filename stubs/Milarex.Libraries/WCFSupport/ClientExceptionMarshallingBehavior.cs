// Stand-in for Milarex.Libraries.WCFSupport.ClientExceptionMarshallingBehavior (licence vendor's
// WCF library, not served by any registry): the endpoint behaviour the client adds so that the
// service's exceptions reach it; this stand-in adds nothing to the channel, so a service-side
// exception arrives as the framework's FaultException.
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Milarex.Libraries.WCFSupport
{
    public class ClientExceptionMarshallingBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
