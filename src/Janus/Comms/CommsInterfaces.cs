/*
 * Defines a transport-neutral connection contract: connect, disconnect, query IsConnected, send
 * raw bytes, and subscribe to connection-change and received-data events.
 */
using Janus.Timer;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.DeviceTypes.General485Comms;

namespace Janus.Comms
{
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public delegate void ConnectionStatusChangedEventHandler( bool connected);

	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface CommsInterface
	{
		void Connect();
		void Disconnect();
		bool IsConnected { get; }
		void SendData( byte[] data);
		event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
		event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
	}
}
