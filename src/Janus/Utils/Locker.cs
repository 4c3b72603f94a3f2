using System;
using System.Threading;

namespace Janus.Utils
{
	/// <summary>
	/// Re-entrant lock held until the object returned by Acquire is disposed, on the same thread,
	/// so it fits a using block.
	/// </summary>
	public class Locker
	{
		private readonly object _lock = new object();

		public IDisposable Acquire()
		{
			Monitor.Enter(_lock);
			return new Releaser(_lock);
		}

		private sealed class Releaser : IDisposable
		{
			private object _lock;

			internal Releaser(object lockObject)
			{
				_lock = lockObject;
			}

			public void Dispose()
			{
				// A second Dispose releases nothing more.
				if (_lock != null)
				{
					Monitor.Exit(_lock);
					_lock = null;
				}
			}
		}
	}
}
