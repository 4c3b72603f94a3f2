using System;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.Gateway;
using Janus.Crestron.Blaze.PowerZone;
using Janus.Crestron.Manufacture.Model;

namespace ExtensionSolution
{
    /// <summary>
    /// A paired device of the gateway: one mixer of the amplifier, reached through the gateway's
    /// core driver.
    /// </summary>
    public class Extension : ABasicDriver, IPairedDevice
    {
        /// <summary>
        /// The constructor every extension type must have: (string id, string name).
        /// </summary>
        public static readonly Type[] CONSTRUCTOR_SIGNATURE = { typeof(string), typeof(string) };

        public Extension(string id, string name)
        {
            PairedDeviceInformation = new GatewayPairedDeviceInformation(id, name);
        }

        public GatewayPairedDeviceInformation PairedDeviceInformation { get; private set; }

        public ushort MixId { get; set; }

        public BlazeWrapper CoreDriver { get; set; }

        /// <summary>
        /// Set once the gateway has added this device as a paired device.
        /// </summary>
        public bool Added { get; set; }

        /// <summary>
        /// The device's connection state as the host sees it.
        /// </summary>
        public void SetConnectionStatus(bool connected)
        {
            Connected = connected;
        }
    }
}
