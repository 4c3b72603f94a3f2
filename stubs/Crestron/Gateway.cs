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

namespace Crestron.RAD.DeviceTypes.Gateway
{
    using System.Collections.Generic;
    using Crestron.RAD.Common.BasicDriver;
    using Crestron.RAD.Common.Transports;

    public abstract class AGatewayProtocol : ADriverProtocol
    {
        /// <summary>The paired devices' information; lock it to read it from another thread.</summary>
        public readonly List<IDeviceInformation> Devices = new List<IDeviceInformation>();
        /// <summary>The paired devices by id.</summary>
        public readonly Dictionary<string, ABasicDriver> PairedDevices = new Dictionary<string, ABasicDriver>();

        protected AGatewayProtocol(ISerialTransport transport, byte id)
            : base(transport, id)
        {
        }

        protected void AddPairedDevice(GatewayPairedDeviceInformation deviceInformation, ABasicDriver device)
        {
            lock (Devices)
            {
                Devices.Add(deviceInformation);
                PairedDevices[deviceInformation.Id] = device;
            }
        }

        protected void RemovePairedDevice(string deviceId)
        {
            lock (Devices)
            {
                Devices.RemoveAll(device => device.Id == deviceId);
                PairedDevices.Remove(deviceId);
            }
        }
    }

    public abstract class AGateway : ABasicDriver
    {
        public AGatewayProtocol Protocol { get; protected set; }

        public override bool Connected
        {
            get { return Protocol != null && Protocol.IsConnected; }
        }

        public override void Dispose()
        {
            if (Protocol != null)
            {
                Protocol.Dispose();
            }
        }
    }
}
