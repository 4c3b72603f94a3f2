/*
 * Declares string and debug callback delegates, and extends CommsInterface with sending of an
 * untyped message object.
 */
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;

namespace Janus.Comms
{
	internal delegate void StringParamDelegate( SimplSharpString str);
	internal delegate void PrintDebug( string str);

	internal interface ExtendedCommsInterface : CommsInterface
	{
		void SendData( object msg);
	}
}
