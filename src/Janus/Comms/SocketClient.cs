/*
 * Socket client contract built on CommsInterface: it exposes the port and both addresses, raises
 * status, receive and transmit events, and connects with an optional buffer size.
 */
using Crestron.SimplSharp;

namespace Janus.Comms
{
	internal interface SocketClient : CommsInterface
	{
		int Port { get; }	

		string RemoteAddress { get; }	
		string LocalAddress { get; }	

		event Socket.J_SocketStatusChangeEventHandler SocketStatusChange;
		event Socket.J_SocketRXEventHandler DataRX;
		event Socket.J_SocketTXEventHandler DataTX;

		void SendDataASync( byte[] theData);
		void ConnectTo( string host, int port, int bufferSize);
		void ConnectTo( string host, int port);
	}
}
