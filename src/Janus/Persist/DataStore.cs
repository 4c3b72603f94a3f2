/*
 * Keeps a flat set of named values as strings in memory and saves them as one JSON object of
 * string properties in a file. The constructor works out the file path from the platform, takes a
 * per-file lock shared with every other store on the same path, and loads any existing file. Typed
 * setters turn values into strings, stamp LastUpdated and start the write timer if it is idle.
 * When the timer fires, _doWrite snapshots the values, rewrites the whole file and raises the
 * static onDataStoreChanged event. Typed getters parse the stored strings back, GetFile and
 * ReplaceFile move raw file bytes under the same file lock, and Dispose flushes a pending write
 * before releasing the shared lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Janus.Utils;
using Janus.ThreadSafe;
using Janus.Timer;

namespace Janus.Persist
{
	[ComVisible(true)]
	public class DataStore : IEnumerable<string>, IDisposable
	{
        public delegate void DataStoreChangedEventHandler(string filePath);

		/// <summary>
		/// Key under which every typed setter stores the time of the last set, as whole seconds
		/// since the Unix epoch; it is an ordinary entry, so it is saved, enumerated and cleared by
		/// DeleteAll like any other.
		/// </summary>
		public readonly static string LAST_UPDATED = "LastUpdated";

		public const string JANUS_PERSIST_PATH = @"\user\JanusPersist\";
		public const string JANUS_PERSIST_FILE = @"janus_persist.json";

		private static Debug.Debug DBG = new Debug.Debug(typeof(DataStore).FullName);

		private string _persistFile;

        private LockData _lockData;

        /// <summary>
        /// One entry per persist-file path, shared by every DataStore that resolves to that path
        /// and counted by reference, so all their file reads and writes go through one FileLock.
        /// </summary>
        private class LockData : IDisposable
        {
            /// <summary>
            /// Registry from file path to its LockData; lookups, adds and removals all happen under
            /// g_lockersLock.
            /// </summary>
            private static Dictionary<string, LockData> g_lockers = new Dictionary<string, LockData>();
            private static Locker g_lockersLock = new Locker();

            internal readonly Locker FileLock;

            private string _storeName;
            private int _refCount;
            
            private LockData(string storeName)
            {
                FileLock = new Locker();
                _storeName = storeName;
            }

            /// <summary>
            /// Returns the existing entry for the path, or creates one, and counts one more user;
            /// each call must be matched by one Dispose. Example: two stores on the same path get
            /// the same object with _refCount 2.
            /// </summary>
            internal static LockData getLockData(string storeName)
            {
                LockData res;
                using (g_lockersLock.Acquire())
                {
                    if (!g_lockers.TryGetValue(storeName, out res))
                    {
                        res = new LockData(storeName);
                        g_lockers.Add(storeName, res);
                    }
                    res._refCount++;
                }
                return res;
            }

            /// <summary>
            /// Drops one user; when the count reaches zero the entry leaves the registry, so a
            /// later getLockData for that path builds a new entry with a fresh FileLock.
            /// </summary>
            public void Dispose()
            {
                using (g_lockersLock.Acquire())
                {
                    if ((--_refCount) <= 0 && g_lockers.ContainsKey(_storeName))
                    {
                        g_lockers.Remove(_storeName);
                    }
                }
            }
        }

        private AsyncTimer _writeTimer = new AsyncTimer("DataStore");
        /// <summary>
        /// Every value, whatever its type, held as its string form under the name given to the
        /// setter.
        /// </summary>
        private TSDictionary<string, string> _values = new TSDictionary<string, string>();
        public DataStore(string databasePath)
		{
            string dbPath = databasePath;
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Appliance)
            {
                if(dbPath.Length == 0 || dbPath[0] != '\\')
                {
                    dbPath = JANUS_PERSIST_PATH + dbPath;
                }
            }
            else if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                // On a server the given path is ignored and the file is placed in
                // user\JanusPersist under the application root; on other platforms the path is
                // used unchanged.
                dbPath = Path.Combine(Directory.GetApplicationRootDirectory(), "user");
                dbPath = Path.Combine(dbPath, "JanusPersist");
                dbPath = dbPath + Path.DirectorySeparatorChar;
            }

			this._persistFile = dbPath + JANUS_PERSIST_FILE;
            
			_lockData = LockData.getLockData(this._persistFile);

            _writeTimer.Callback = _doWrite;

			// Each top-level JSON property becomes one entry read as a string; if parsing or a
			// conversion throws, the error is logged, entries added before the failure stay, and
			// the store starts with them.
			if ( File.Exists(this._persistFile) )
			{
				using (_lockData.FileLock.Acquire())
				{
					using (StreamReader sr = File.OpenText( this._persistFile ) )
					{
						try
						{
                            JObject o = JObject.Parse( sr.ReadToEnd() );

                            using(_values.Acquire())
                            {
                                foreach (KeyValuePair<string, JToken> pair in o)
                                {
                                    _values.Add(pair.Key, pair.Value.Value<string>());
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            DBG.e("Failed to read persistent store: " + e);
						}
					}
				}
			}
			else
			{
				DBG.d("No persistent file to open");
			}
		}

        /// <summary>
        /// Returns the stored LastUpdated seconds, or 0 when the key is missing or does not parse
        /// as an int.
        /// </summary>
        public int LastUpdated()
        {
            int res = 0;
            this.GetInt(DataStore.LAST_UPDATED, out res);

            return res;
        }

        /// <summary>
        /// Overwrites the file with the given bytes under the file lock and returns true once they
        /// are written. onDataStoreReplaced then gets the file path; any exception, including one
        /// from a handler, is logged and leaves the return value as it already was.
        /// </summary>
        public bool ReplaceFile(byte[] byteArray)
        {
            bool ret = false;
            try
            {
                DBG.d("Persistent write locking file");
                using (_lockData.FileLock.Acquire())
                {
                    DBG.d("Persistent write overwriting file");
                    using (FileStream fs = new FileStream(_persistFile, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(byteArray, 0, byteArray.Length);
                        ret = true;
                    }
                }
                DBG.d("Persistent write complete");

                if (DataStoreReplaced != null)
                {
                    DataStoreReplaced(_persistFile);
                }
            }
            catch (Exception e)
            {
                DBG.e("Failed to write persistent data: " + e);
            }

            return ret;
        }

        /// <summary>
        /// Reads the file through a temporary copy at the same path plus _copy, all under the file
        /// lock, and deletes the copy in finally; returns null when the file is missing or any step
        /// fails.
        /// </summary>
        public byte[] GetFile()
        {
            byte[] res = null;

            try
            {
                DBG.d("Persistent write locking file");
                using (_lockData.FileLock.Acquire())
                {
                    if (File.Exists(_persistFile))
                    {
                        try
                        {
                            string tempPath = _persistFile + "_copy";
                            File.Copy(_persistFile, tempPath, true);
                            FileInfo fi = new FileInfo(tempPath);
                            res = new byte[fi.Length];
                            using (FileStream fs = File.OpenRead(_persistFile + "_copy"))
                            {
                                fs.Read(res, 0, (int)fs.Length);
                            }
                        }
                        catch (Exception e)
                        {
                            DBG.e("Failed to get file bytes: " + e);
                        }
                        finally
                        {
                            File.Delete(_persistFile + "_copy");
                        }
                    }
                    else
                    {
                        DBG.d("No persistent file to read");
                    }
                }
            }
            catch (Exception e)
            {
                DBG.e("Failed to get file bytes: " + e);
            }

            return res;
        }

        /// <summary>
        /// A pending write is stopped and run at once, so changes made while the timer was waiting
        /// reach the file; the shared lock entry is released last because _doWrite needs it.
        /// </summary>
        public void Dispose()
		{
			if ( _writeTimer.Running )
			{
                _writeTimer.Stop();
                _doWrite(_writeTimer);
			}
            _writeTimer.Dispose();

			_lockData.Dispose();
        }

        /// <summary>
        /// Walks the keys of the value dictionary; Current is null before the first MoveNext and
        /// keeps the last key after the end, and Reset is not supported.
        /// </summary>
        public struct DSEnumerator : IEnumerator<string>
        {
            private IEnumerator<string> _reader;

            private string _current;

            internal DSEnumerator(TSDictionary<string,string> values)
            {
                _reader = values.Keys.GetEnumerator();
                _current = null;
            }

            public string Current
            {
                get
                {
                    return _current;
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return _current;
                }
            }

            public void Dispose()
            {
                _reader.Dispose();
            }

            public bool MoveNext()
            {
                bool res = _reader.MoveNext();
                if (res)
                {
                    _current = _reader.Current;
                }
                return res;
            }

            public void Reset()
            {
                throw new NotImplementedException();
            }
        }
        public IEnumerator<string> GetEnumerator()
        {
            return new DSEnumerator(_values);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Returns whether anything was there to delete and schedules a write only in that case;
        /// LAST_UPDATED is cleared with the rest, so LastUpdated returns 0 afterwards.
        /// </summary>
        public bool DeleteAll()
		{
            bool res = (_values.Count > 0);
            using (_values.Acquire())
            {
                _values.Clear();
            }
            if (res)
                this._scheduleWrite();
            return res;
        }

		/// <summary>
		/// Removes one key and schedules a write only if the key existed; unlike the setters it
		/// does not refresh LAST_UPDATED.
		/// </summary>
		public bool DeleteValue(string name)
		{
            bool res;
            using (_values.Acquire())
            {
                res = _values.ContainsKey(name);
                if (res)
                    _values.Remove(name);
            }
            if (res)
                this._scheduleWrite();
            return res;
        }

        private delegate T _ParseValue<T>(string s);
        /// <summary>
        /// Shared by the typed getters: returns false when the key is missing or the parser throws,
        /// leaving value at the default the caller set. Example: a stored abc or 4000000000 read
        /// with GetInt makes int.Parse throw, so the result is false with value 0.
        /// </summary>
        private bool _getValue<T>(string name, ref T value, _ParseValue<T> parser)
        {
            using (this._values.Acquire())
            {
                if (!this._values.ContainsKey(name))
                {
                    return false;
                }

                try
                {
                    value = parser(this._values[name]);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

		public bool GetBool(string name, out bool value)
		{
            value = false;
            return _getValue<bool>(name, ref value, bool.Parse);
		}

		public bool GetDouble(string name, out double value)
		{
            value = 0;
            return _getValue<double>(name, ref value, double.Parse);
		}

		public bool GetInt(string name, out int value)
		{
            value = 0;
            return _getValue<int>(name, ref value, int.Parse);
		}

		public bool GetLong(string name, out long value)
		{
            value = 0;
            return _getValue<long>(name, ref value, long.Parse);
		}

        /// <summary>
        /// Identity parser so GetString can reuse _getValue; it cannot throw, so GetString fails
        /// only on a missing key.
        /// </summary>
        string nullOp(string s)
        {
            return s;
        }

		public bool GetString(string name, out string value)
		{
            value = null;
            return _getValue<string>(name, ref value, nullOp);
		}

		public bool GetUInt(string name, out uint value)
		{
            value = 0;
            return _getValue<uint>(name, ref value, uint.Parse);
		}

		public bool GetULong(string name, out ulong value)
		{
            value = 0;
            return _getValue<ulong>(name, ref value, ulong.Parse);
		}

		/// <summary>
		/// Stores the value's ToString form, so each getter must parse that same form back.
		/// LAST_UPDATED gets the seconds since the Unix epoch truncated to int, so 1000000000.7
		/// seconds is stored as 1000000000.
		/// </summary>
		private void _setValue<T>(string name, T value)
		{
			this._values[name] = value.ToString();
            this._values[DataStore.LAST_UPDATED] = ((int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
			this._scheduleWrite();
		}

		/// <summary>
		/// Starts the timer only if it is idle, so any number of changes made before it fires are
		/// saved by one write.
		/// </summary>
		private void _scheduleWrite()
		{
			if ( !this._writeTimer.Running )
			{
                DBG.d("Scheduling persistent write");
				this._writeTimer.Start(2000);
			}
			else
			{
                DBG.v("Persistent write already scheduled");
			}
		}

		/// <summary>
		/// Copies the values into a JObject under the values lock, then writes the file without
		/// holding that lock, so file I/O does not hold up getters and setters; FileMode.Create
		/// truncates the old content. onDataStoreChanged fires only after a successful write, and
		/// failures, including handler exceptions, are logged.
		/// </summary>
		private void _doWrite(AsyncTimer timer)
		{
			JObject data = new JObject();

            DBG.d("Persistent write locking data");
			using ( this._values.Acquire() )
			{
                foreach (KeyValuePair<string, string> pair in _values)
				{
					data[pair.Key] = pair.Value;
				}
			}

			try
			{
                DBG.d("Persistent write locking file");
                using (_lockData.FileLock.Acquire())
                {
                    using (FileStream fs = File.Open(_persistFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.Write(data.ToString());
                            sw.Close();
                        }
                        fs.Close();
                    }
                }
                DBG.d("Persistent write complete");

                if (DataStoreChanged != null)
                {
                    DataStoreChanged(_persistFile);
                }
            }
            catch (Exception e)
            {
				DBG.e("Failed to write persistent data: " + e);
            }
        }

		public void SetBool(string name, bool value)
		{
            this._setValue<bool>(name, value);
		}

		public void SetDouble(string name, double value)
		{
            this._setValue<double>(name, value);
		}

		public void SetInt(string name, int value)
		{
            this._setValue<int>(name, value);
		}

		public void SetLong(string name, long value)
		{
            this._setValue<long>(name, value);
		}

		public void SetString(string name, string value)
		{
            this._setValue<string>(name, value);
		}

		public void SetUInt(string name, uint value)
		{
            this._setValue<uint>(name, value);
		}

		public void SetULong(string name, ulong value)
		{
            this._setValue<ulong>(name, value);
        }

        /// <summary>
        /// Static, so subscribers hear about writes from every DataStore instance, and the argument
        /// tells which file changed; the synchronized accessors serialize add and remove on the
        /// type.
        /// </summary>
        static DataStoreChangedEventHandler DataStoreChanged;
        public static event DataStoreChangedEventHandler onDataStoreChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                DataStoreChanged = (DataStoreChangedEventHandler)Delegate.Combine(DataStoreChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                DataStoreChanged = (DataStoreChangedEventHandler)Delegate.Remove(DataStoreChanged, value);
            }
        }

        /// <summary>
        /// Same pattern as DataStoreChanged, raised only by ReplaceFile.
        /// </summary>
        static DataStoreChangedEventHandler DataStoreReplaced;
        public static event DataStoreChangedEventHandler onDataStoreReplaced
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                DataStoreReplaced = (DataStoreChangedEventHandler)Delegate.Combine(DataStoreReplaced, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                DataStoreReplaced = (DataStoreChangedEventHandler)Delegate.Remove(DataStoreReplaced, value);
            }
        }
    }
}
