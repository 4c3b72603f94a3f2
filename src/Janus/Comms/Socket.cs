/*
 * Declares socket event delegates: status changes carry a Crestron socket status, while receive
 * and transmit events carry raw byte arrays.
 */
using Crestron.SimplSharp;
using Janus.Timer;
using SockStatus = Crestron.SimplSharp.CrestronSockets.SocketStatus;
using SockErr = Crestron.SimplSharp.CrestronSockets.SocketErrorCodes;

namespace Janus.Comms
{
	internal class Socket
	{
		public delegate void J_SocketStatusChangeEventHandler( SockStatus status);
		public delegate void J_SocketRXEventHandler( byte[] data);
		public delegate void J_SocketTXEventHandler( byte[] data);
	}
}
