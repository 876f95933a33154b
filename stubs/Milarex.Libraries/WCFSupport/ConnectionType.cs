// Stand-in for Milarex.Libraries.WCFSupport.ConnectionType (licence vendor's WCF library, not
// served by any registry): the transports ChannelBinding can build a binding for.
namespace Milarex.Libraries.WCFSupport
{
    public enum ConnectionType
    {
        NamedPipes,
    }
}
