using System.Threading;

namespace Janus.Utils
{
	/// <summary>
	/// Re-entrant lock taken and released explicitly, on the same thread.
	/// </summary>
	public class Sync
	{
		private readonly object _lock = new object();

		public void Lock()
		{
			Monitor.Enter(_lock);
		}

		public void Unlock()
		{
			Monitor.Exit(_lock);
		}
	}
}
