/*
 * Defines an event-driven HTTP transport: callers connect, send requests with a timeout and learn
 * outcomes through events. Separate delegates carry a response, an HTTP error with its status code
 * and body text, or raw network bytes.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.Net.Http;
using Crestron.RAD.DeviceTypes.Gateway;
using Janus.Timer;
using Timeout = Janus.Timer.PollingTimeout;

namespace Janus.Comms
{
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public delegate void ErrorFromHTTPEventHandler( HTTPReq request, int statusCode, string content);

	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public delegate void ReceivedFromHTTPEventHandler( HTTPResp response);

	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public delegate void ReceivedFromNetworkEventHandler( byte[] data);

	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public interface HttpCommsInterface
	{
		void Connect();
		void Disconnect();
		bool IsConnected { get; }

		/// <summary>
		/// Has no return value, so callers must subscribe to the events below to see any outcome.
		/// </summary>
		void SendRequest( HTTPReq request, int timeout);
		event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
		event ReceivedFromHTTPEventHandler onReceivedFromServer;
		event ErrorFromHTTPEventHandler onReceivedHttpError;
	}
}
