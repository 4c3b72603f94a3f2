using Crestron.SimplSharp;
using System.Timers;
using Janus.Components;

namespace Janus.Timer
{
	/// <summary>
	/// Callbacks are handed the AsyncTimer that fired them.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(true)]
	public delegate void TimerCallback( AsyncTimer firedBy);

	public class PollingTimeout
	{
	}
}
