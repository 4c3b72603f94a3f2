// Stand-in for the Crestron SDK (RAD gateway device type): keeps the gateway's paired devices and
// connection state and forwards the host's calls to the protocol, no more.
using Crestron.RAD.Common.Interfaces;

namespace Crestron.RAD.DeviceTypes.Gateway
{
    public class GatewayPairedDeviceInformation : IDeviceInformation
    {
        public string Id { get; private set; }
        public string Name { get; private set; }

        public GatewayPairedDeviceInformation(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
