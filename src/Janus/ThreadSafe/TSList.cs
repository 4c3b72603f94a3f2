/*
 * Makes a List<T> usable from several threads by hiding its common members with versions that run
 * the base call while holding one per-list Locker. Because the members are hidden with new rather
 * than overridden, only calls made through a TSList<T> reference take the lock. The same object
 * used as List<T>, IList<T> or IEnumerable<T> goes straight to the unguarded base. A foreach over
 * a TSList<T> uses TSEnumerator, which holds the lock for the whole loop, and Acquire hands the
 * same lock to callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

using Janus.Utils;

namespace Janus.ThreadSafe
{
    [ComVisible(true)]
    public class TSList<T> : List<T> 
	{
        /// <summary>
        /// One lock per list, taken by every hidden member, by TSEnumerator and by Acquire.
        /// </summary>
        private Locker _locker = new Locker();

		public TSList() : base() {}
		public TSList(IEnumerable<T> collection) : base(collection) {}
		public TSList(int capacity) : base(capacity) {}

		public new int Capacity 
		{ 
			get
			{
                using (this._locker.Acquire())
                {
                    return base.Capacity;
                }
			}
			
			set
			{
                using (this._locker.Acquire())
                {
                    base.Capacity = value;
                }
			}
		}

		/// <summary>
		/// The value can be stale as soon as the lock is released, because another thread may add
		/// or remove items before the caller uses it.
		/// </summary>
		public new int Count { 
			get 
			{
				using ( this._locker.Acquire() )
				{
					return base.Count;
				}
			}
		}

		public new T this[int index] 
		{
			get	
			{
                using (this._locker.Acquire())
                {
                    return base[index];
                }
			}

			set
			{
                using (this._locker.Acquire())
                {
                    base[index] = value;
                }
			}
		}

		public new void Add(T item)
		{
            using (this._locker.Acquire())
            {
                base.Add(item);
            }
		}

		public new void AddRange(IEnumerable<T> collection)
		{
            using (this._locker.Acquire())
            {
                base.AddRange(collection);
            }
		}

		/// <summary>
		/// The wrapper reads the live list directly, so reads through it do not take this lock.
		/// </summary>
		public new ReadOnlyCollection<T> AsReadOnly()
		{
			using ( this._locker.Acquire() )
			{
				return base.AsReadOnly();
			}
		}

		/// <summary>
		/// The list must already be sorted by the same ordering for the result to mean anything; a
		/// negative result is the bitwise complement of the index where the item would be inserted.
		/// </summary>
		public new int BinarySearch(T item)
		{
			using ( this._locker.Acquire() )
			{
				return base.BinarySearch(item);
			}
		}

		public new int BinarySearch(T item, IComparer<T> comparer)
		{
			using ( this._locker.Acquire() )
			{
				return base.BinarySearch(item, comparer);
			}
		}

		public new int BinarySearch(int index, int count, T item, IComparer<T> comparer)
		{
			using ( this._locker.Acquire() )
			{
				return base.BinarySearch(index, count, item, comparer);
			}
		}

		public new void Clear()
		{
			using ( this._locker.Acquire() )
			{
				base.Clear();
			}
		}

		public new bool Contains(T item)
		{
            using (this._locker.Acquire())
            {
                return base.Contains(item);
            }
		}

		/// <summary>
		/// The converter runs while the lock is held; the returned list is a plain
		/// List&lt;TOutput&gt; that has no lock of its own.
		/// </summary>
		public new List<TOutput> ConvertAll<TOutput>(Converter<T, TOutput> converter)
		{
			using ( this._locker.Acquire() )
			{
				return base.ConvertAll(converter);
			}
		}

		public new void CopyTo(T[] array)
		{
			using ( this._locker.Acquire() )
			{
				base.CopyTo(array);
			}
		}

		public new void CopyTo(T[] array, int arrayIndex)
		{
			using ( this._locker.Acquire() )
			{
				base.CopyTo(array, arrayIndex);
			}
		}

		public new void CopyTo(int index, T[] array, int arrayIndex, int count)
		{
			using ( this._locker.Acquire() )
			{
				base.CopyTo(index, array, arrayIndex, count);
			}
		}

		public new bool Exists(Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.Exists(match);
			}
		}

		public new T Find(Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.Find(match);
			}
		}

		/// <summary>
		/// The match runs under the lock, and the result is a new plain List&lt;T&gt;.
		/// </summary>
		public new List<T> FindAll(Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.FindAll(match);
			}
		}

		public new int FindIndex(Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.FindIndex(match);
			}
		}

		public new int FindIndex(int startIndex, Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.FindIndex(startIndex, match);
			}
		}

		public new int FindIndex(int startIndex, int count, Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.FindIndex(startIndex, count, match);
			}
		}

		public new T FindLast(Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.FindLast(match);
			}
		}

		public new int FindLastIndex(Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.FindLastIndex(match);
			}
		}

		public new int FindLastIndex(int startIndex, Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.FindLastIndex(startIndex, match);
			}
		}

		public new int FindLastIndex(int startIndex, int count, Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.FindLastIndex(startIndex, count, match);
			}
		}

		/// <summary>
		/// The action runs with the lock held, so it should not wait on another thread that needs
		/// this list.
		/// </summary>
		public new void ForEach(Action<T> action)
		{
			using ( this._locker.Acquire() )
			{
				base.ForEach(action);
			}
		}

        /// <summary>
        /// Takes the list lock when created and keeps it until Dispose, so other threads' TSList
        /// calls wait until the loop ends. foreach disposes it, but an enumerator driven by hand
        /// and never disposed keeps the lock held.
        /// </summary>
        public struct TSEnumerator : IEnumerator<T>
        {
            private List<T>.Enumerator _enumerator;
            private IDisposable _locker;

            public TSEnumerator(TSList<T> list)
            {
                this._locker = list.Acquire();
                // The cast to List<T> calls the base GetEnumerator rather than the hidden one,
                // which would build another TSEnumerator; the lock is taken first so the
                // enumerator starts from a list no TSList call is changing.
                this._enumerator = ((List<T>)list).GetEnumerator();
            }

            public T Current
            {
                get
                {
                    return this._enumerator.Current;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return this._enumerator.Current;
                }
            }

            public void Dispose()
            {
                this._locker.Dispose();
            }

            public bool MoveNext()
            {
                return this._enumerator.MoveNext();
            }

            /// <summary>
            /// Not supported; create a new enumerator instead.
            /// </summary>
            public void Reset()
            {
                throw new NotImplementedException();
            }
        }

        public new TSEnumerator GetEnumerator()
		{
            return new TSEnumerator(this);
		}

		/// <summary>
		/// Returns a shallow copy of the range as a plain List&lt;T&gt;.
		/// </summary>
		public new List<T> GetRange(int index, int count)
		{
			using ( this._locker.Acquire() )
			{
				return base.GetRange(index, count);
			}
		}

		public new int IndexOf(T item)
		{
			using ( this._locker.Acquire() )
			{
				return base.IndexOf(item);
			}
		}

		public new int IndexOf(T item, int index)
		{
			using ( this._locker.Acquire() )
			{
				return base.IndexOf(item, index);
			}
		}

		public new int IndexOf(T item, int index, int count)
		{
			using ( this._locker.Acquire() )
			{
				return base.IndexOf(item, index, count);
			}
		}

		public new void Insert(int index, T item)
		{
			using ( this._locker.Acquire() )
			{
				base.Insert(index, item);
			}
		}

		public new void InsertRange(int index, IEnumerable<T> collection)
		{
			using ( this._locker.Acquire() )
			{
				base.InsertRange(index, collection);
			}
		}

		public new int LastIndexOf(T item)
		{
			using ( this._locker.Acquire() )
			{
				return base.LastIndexOf(item);
			}
		}

		public new int LastIndexOf(T item, int index)
		{
			using ( this._locker.Acquire() )
			{
				return base.LastIndexOf(item, index);
			}
		}

		public new int LastIndexOf(T item, int index, int count)
		{
			using ( this._locker.Acquire() )
			{
				return base.LastIndexOf(item, index, count);
			}
		}

		public new bool Remove(T item)
		{
            using (this._locker.Acquire())
            {
                return base.Remove(item);
            }
		}

		/// <summary>
		/// The match runs under the lock; returns how many items were removed.
		/// </summary>
		public new int RemoveAll(Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.RemoveAll(match);
			}
		}

		public new void RemoveAt(int index)
		{
			using ( this._locker.Acquire() )
			{
				base.RemoveAt(index);
			}
		}

		public new void RemoveRange(int index, int count)
		{
			using ( this._locker.Acquire() )
			{
				base.RemoveRange(index, count);
			}
		}

		public new void Reverse()
		{
			using ( this._locker.Acquire() )
			{
				base.Reverse();
			}
		}

		public new void Reverse(int index, int count)
		{
			using ( this._locker.Acquire() )
			{
				base.Reverse(index, count);
			}
		}

		public new void Sort()
		{
			using ( this._locker.Acquire() )
			{
				base.Sort();
			}
		}

		public new void Sort(Comparison<T> comparison)
		{
			using ( this._locker.Acquire() )
			{
				base.Sort(comparison);
			}
		}

		public new void Sort(IComparer<T> comparer)
		{
			using ( this._locker.Acquire() )
			{
				base.Sort(comparer);
			}
		}

		public new void Sort(int index, int count, IComparer<T> comparer)
		{
			using ( this._locker.Acquire() )
			{
				base.Sort(index, count, comparer);
			}
		}

		public new T[] ToArray()
		{
			using ( this._locker.Acquire() )
			{
				return base.ToArray();
			}
		}

		public new void TrimExcess()
		{
			using ( this._locker.Acquire() )
			{
				base.TrimExcess();
			}
		}

		public new bool TrueForAll(Predicate<T> match)
		{
			using ( this._locker.Acquire() )
			{
				return base.TrueForAll(match);
			}
		}

		/// <summary>
		/// Returns the list lock for a using block; it is the same lock that every member and
		/// TSEnumerator take.
		/// </summary>
		public IDisposable Acquire()
		{
			return this._locker.Acquire();
		}
	}
}
