/*
 * Runs DataStore against the real file on disk, so each test goes through actual writes and
 * reloads rather than one instance's memory. Values set on one store are read back by a fresh
 * store. Deletes empty the file. Sets made close together become a single file write. ReplaceFile
 * changes the file but not the open store's memory. The tests share the static change and replace
 * events, so each test unhooks its handler in finally to keep later tests from seeing its events.
 */
using System.Text;
using Janus.Persist;
using Xunit;
using static Janus.Tests.TestUtil;

namespace Janus.Tests
{
    public class DataStoreTests
    {
        // On a server the store always lives in user/JanusPersist under the current directory.
        static readonly string Dir = Path.Combine(Directory.GetCurrentDirectory(), "user", "JanusPersist");
        static readonly string FilePath = Path.Combine(Dir, DataStore.JANUS_PERSIST_FILE);

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test and each one
        /// starts with no file; the folder is created first because File.Delete throws when the
        /// folder itself is missing, though not when only the file is.
        /// </summary>
        public DataStoreTests()
        {
            Directory.CreateDirectory(Dir);
            File.Delete(FilePath);
        }

        [Fact]
        public void ValuesSetAreReadBackByANewStore()
        {
            // Taken before any write so LastUpdated can be checked within a minute either side of
            // it.
            int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            using (var store = new DataStore("settings"))
            {
                store.SetBool("b", true);
                store.SetDouble("d", 1.5);
                store.SetInt("i", -3);
                // 1L << 40 is 1099511627776, outside int's range, so this checks that longs are
                // not cut down; ulong.MaxValue likewise exceeds long.
                store.SetLong("l", 1L << 40);
                store.SetString("s", "text");
                store.SetUInt("u", 7);
                store.SetULong("ul", ulong.MaxValue);
                // DeleteValue reports whether the key existed: true for a key set above, false for
                // one never set.
                Assert.True(store.DeleteValue("i"));
                Assert.False(store.DeleteValue("missing"));
            } // Dispose flushes the pending write

            using (var store = new DataStore("settings"))
            {
                Assert.True(store.GetBool("b", out bool b) && b);
                Assert.True(store.GetDouble("d", out double d) && d == 1.5);
                // "i" was deleted before the flush, so the reloaded store never has it.
                Assert.False(store.GetInt("i", out _));
                Assert.True(store.GetLong("l", out long l) && l == 1L << 40);
                Assert.True(store.GetString("s", out string s) && s == "text");
                Assert.True(store.GetUInt("u", out uint u) && u == 7);
                Assert.True(store.GetULong("ul", out ulong ul) && ul == ulong.MaxValue);
                // "s" holds "text", which is not an int, so the getter returns false and sets its
                // out value to 0.
                Assert.False(store.GetInt("s", out int unparsable));
                Assert.Equal(0, unparsable);
                Assert.InRange(store.LastUpdated(), now - 60, now + 60);
                // The store enumerates as strings, and "s" is among them.
                Assert.Contains("s", store);
                // DeleteAll returns true here because there is data; on the emptied store below it
                // returns false.
                Assert.True(store.DeleteAll());
            }

            using (var store = new DataStore("settings"))
            {
                Assert.Empty(store);
                // With nothing stored, LastUpdated gives 0.
                Assert.Equal(0, store.LastUpdated());
                Assert.False(store.DeleteAll());
            }
        }

        [Fact]
        public void SetsWithinTwoSecondsAreWrittenOnce()
        {
            // Counted with Interlocked because the change event may fire from the store's delayed
            // write rather than the test thread.
            int changes = 0;
            DataStore.DataStoreChangedEventHandler onChanged = path => Interlocked.Increment(ref changes);
            DataStore.onDataStoreChanged += onChanged;
            try
            {
                using (var store = new DataStore("settings"))
                {
                    store.SetInt("a", 1);
                    store.SetInt("b", 2);
                    // Nothing is on disk right after the two sets; that delay is what lets both go
                    // out in one write.
                    Assert.False(File.Exists(FilePath));
                    // A single change event means one write, and the next line checks that it
                    // already holds the second value.
                    Assert.True(WaitFor(() => changes == 1));
                    // The int 2 appears in the file as the string "2".
                    Assert.Contains("\"b\": \"2\"", File.ReadAllText(FilePath));
                }
                // Still one after Dispose, so disposing with nothing pending writes no second
                // time.
                Assert.Equal(1, changes);
            }
            finally
            {
                DataStore.onDataStoreChanged -= onChanged;
            }
        }

        [Fact]
        public void ReplaceFileGetFileAndACorruptFile()
        {
            string replaced = null;
            DataStore.DataStoreChangedEventHandler onReplaced = path => replaced = path;
            DataStore.onDataStoreReplaced += onReplaced;
            try
            {
                using (var store = new DataStore("settings"))
                {
                    // Before any file exists, GetFile gives null.
                    Assert.Null(store.GetFile());
                    Assert.True(store.ReplaceFile(Encoding.UTF8.GetBytes("{\"k\":\"v\"}")));
                    // The replaced event passes the full path of the store's file.
                    Assert.Equal(FilePath, replaced);
                    Assert.Equal("{\"k\":\"v\"}", Encoding.UTF8.GetString(store.GetFile()));
                    Assert.False(store.GetString("k", out _)); // memory keeps its own values
                }
                // A fresh store loads the replaced file, so the key written by ReplaceFile is now
                // visible.
                using (var store = new DataStore("settings"))
                {
                    Assert.True(store.GetString("k", out string k));
                    Assert.Equal("v", k);
                }

                // Truncated JSON: the store loads as empty instead of throwing, and keeps not even
                // the readable first pair.
                File.WriteAllText(FilePath, "{\"a\":\"1\", broken");
                using (var store = new DataStore("settings"))
                {
                    Assert.Empty(store);
                }
            }
            finally
            {
                DataStore.onDataStoreReplaced -= onReplaced;
            }
        }
    }
}
