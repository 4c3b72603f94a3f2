/*
 * Declares message-handling types: a timed-out callback receiving a MessageItem, and BlockTagsType
 * with fixed codes 0 through 4.
 */
using Crestron.RAD.DeviceTypes.Full485Comms;
using Janus.Comms;
using Crestron.SimplSharp;

namespace Janus.MessageHandler
{
	internal delegate void MessageTimedOutDelegate( MessageItem msg);

	internal class MessageItem
	{
	}

	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public enum BlockTagsType
	{
		SINGLE = 0,
		BLOCKSTART = 1,
		BLOCKEND = 2,
		INBLOCK = 3,
		NONE = 4
	}
}
