using Crestron.SimplSharp;
using Janus.Debug;
using Janus.Timer;

namespace SwitcherSolution
{
	/// <summary>
	/// The switcher protocol's logger, console command and delayed connection-status push, as
	/// PlatformProtocol has them.
	/// </summary>
	public partial class SwitcherProtocol
	{
		private readonly Debug DBG = new Debug(typeof(SwitcherProtocol).FullName);

		public void ConsoleCommand(SimplSharpString cmd)
		{
			string[] args = cmd.ToString().Split(' ');
			if (args[0].ToLower().Contains("debug"))
			{
				Debug.ConsoleCommand(args);
			}
		}

		AsyncTimer _connectedTimer;

		/// <summary>
		/// Replaces any pending timer, so only one delayed status push is outstanding at a time.
		/// </summary>
		private void startConnectionChangedTimer()
		{
			if (_connectedTimer != null)
			{
				_connectedTimer.Stop();
			}
			_connectedTimer = new AsyncTimer("ConnectionStatusChanged");
			_connectedTimer.Callback = ConnectionChanged;
			_connectedTimer.CreateTimer(1 * 1000);
		}

		/// <summary>
		/// Pushes the wrapper's current state about one second after start, because status events
		/// raised before then may reach no one.
		/// </summary>
		protected void ConnectionChanged(AsyncTimer firedBy)
		{
			ConnectionChanged(instance.Connected);
			if (_connectedTimer != null)
			{
				_connectedTimer.Stop();
				_connectedTimer = null;
			}
		}
	}
}
