/*
 * A Dictionary whose Count, indexer, Add, Clear, ContainsKey and Remove each run under one
 * per-instance Locker, released by the using block even when the base call throws. These members
 * hide rather than override, so only calls made through a TSDictionary reference take the lock.
 * Acquire returns that same re-entrant lock, so its holder can still call these members on its own
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Janus.Utils;

namespace Janus.ThreadSafe
{
    [ComVisible(true)]
    public class TSDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
        private Locker _locker = new Locker();

		public new int Count
		{
			get
			{
				using ( this._locker.Acquire() )
				{
					return base.Count;
				}
			}
		}

		public new TValue this[TKey key]
		{
			get
			{
				using ( this._locker.Acquire() )
				{
					return base[key];
				}
			}

			set
			{
				using ( this._locker.Acquire() )
				{
					base[key] = value;
				}
			}
		}

		public new void Add(TKey key, TValue value)
		{
			using ( this._locker.Acquire() )
			{
				base.Add(key, value);
			}
		}

		public new void Clear()
		{
			using ( this._locker.Acquire() )
			{
				base.Clear();
			}
		}

		public new bool ContainsKey(TKey key)
		{
			using ( this._locker.Acquire() )
			{
				return base.ContainsKey(key);
			}
		}

		public new bool Remove(TKey key)
		{
			using ( this._locker.Acquire() )
			{
				return base.Remove(key);
			}
		}

		/// <summary>
		/// Lets callers hold the lock across several calls, e.g. a ContainsKey check followed by
		/// an index, so the pair is atomic.
		/// </summary>
		public IDisposable Acquire()
		{
			return this._locker.Acquire();
		}
	}
}
