using System;

namespace Janus.Crestron.Blaze.PowerZone
{
	public static class Driver
	{
		public enum ConnectionState
		{
			Disconnected,
			Connected
		}
	}

	public class ConnectionStatusEventArgs : EventArgs
	{
		public Driver.ConnectionState State { get; private set; }

		public ConnectionStatusEventArgs(Driver.ConnectionState state)
		{
			State = state;
		}
	}

	public class StringEventArgs : EventArgs
	{
		public string Value { get; private set; }

		public StringEventArgs(string value)
		{
			Value = value;
		}
	}

	/// <summary>
	/// Output is the zone number; Value is an input number, a native level or a mute state (1 = on).
	/// </summary>
	public class OutputEventArgs : EventArgs
	{
		public ushort Output { get; private set; }
		public ushort Value { get; private set; }

		public OutputEventArgs(ushort output, ushort value)
		{
			Output = output;
			Value = value;
		}
	}

	public class IntegerEventArgs : EventArgs
	{
		public ushort Value { get; private set; }

		public IntegerEventArgs(ushort value)
		{
			Value = value;
		}
	}
}
