/*
 * Device paired under a gateway: it exposes its pairing information and lets callers set its
 * connection status.
 */
using Crestron.RAD.DeviceTypes.Gateway;
namespace Janus.Crestron.Manufacture.Model
{
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface IPairedDevice
	{
		GatewayPairedDeviceInformation PairedDeviceInformation { get; }
		void SetConnectionStatus(bool connected);
	}
}
