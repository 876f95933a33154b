// Stand-in for Milarex.Libraries.WCFSupport.ChannelBinding (licence vendor's WCF library, not
// served by any registry): builds the WCF binding for a transport; named pipes get the
// framework's NetNamedPipeBinding, which carries the duplex broker contract on one machine.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Milarex.Libraries.WCFSupport
{
    public static class ChannelBinding
    {
        public static Binding Create(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.NamedPipes:
                    return new NetNamedPipeBinding();
                default:
                    throw new ArgumentOutOfRangeException(nameof(connectionType), connectionType, null);
            }
        }
    }
}
