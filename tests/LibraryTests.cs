/*
 * Unit tests for the shared utility code. They cover per-logger and global debug levels set by
 * console commands, and AsyncTimer one-shot, repeating, reset, stop and dispose behaviour. They
 * also cover TSList locking during enumeration, Discoverer event delivery and the ParseOrNull
 * helpers. Debug levels are process-wide, so the global-level test restores w at its end.
 */
using Janus.Discovery;
using Janus.ThreadSafe;
using Janus.Timer;
using Janus.Utils;
using Xunit;
using static Janus.Tests.TestUtil;

namespace Janus.Tests
{
    public class DebugTests
    {
        [Fact]
        public void ConsoleCommandChangesWhatIsPrinted()
        {
            var log = new Janus.Debug.Debug("Tests.Debug.Logger");
            var other = new Janus.Debug.Debug("Tests.Other");
            string output = Capture(() =>
            {
                log.d("hidden by default");
                log.w("warning shown");
                // A logger name given with the command acts as a prefix: Tests.Debug.Logger gains
                // verbose while Tests.Other keeps the default, where d is hidden.
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "v", "Tests.Debug" });
                log.v("verbose now shown");
                other.d("other still hidden");
                // "off" silences even errors for matching loggers, yet LogException still prints
                // its [e] line.
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "off", "Tests.Debug" });
                log.e("error now hidden");
                Janus.Debug.Debug.LogException(new InvalidOperationException("boom"));
            });
            Assert.DoesNotContain("hidden by default", output);
            Assert.Contains("[w] Tests.Debug.Logger: warning shown", output);
            Assert.Contains("[v] Tests.Debug.Logger: verbose now shown", output);
            Assert.DoesNotContain("other still hidden", output);
            Assert.DoesNotContain("error now hidden", output);
            Assert.Contains("[e] Exception: System.InvalidOperationException: boom", output);
        }

        [Fact]
        public void GlobalLevelAndUnknownLevel()
        {
            var log = new Janus.Debug.Debug("Tests.Global");
            string output = Capture(() =>
            {
                // Both an unknown word and an unknown letter print the usage text and leave levels
                // unchanged, hence two usage lines and the warning still shown.
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "nonsense" });
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "x" });
                log.w("warning after unknown letter");
                log.i("info hidden");
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "v", "Tests.Global" });
                // A later global level overrides the earlier per-logger verbose setting, and
                // repeating the per-logger command wins again: the most recent command decides.
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "i" });
                log.i("info shown");
                log.v("verbose hidden by global level");
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "v", "Tests.Global" });
                log.v("verbose shown again");
                // Puts the shared global level back to w for the tests that follow.
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "w" });
            });
            Assert.Equal(2, output.Split("debug <e|w|i|d|v|off>").Length - 1);
            Assert.Contains("warning after unknown letter", output);
            Assert.DoesNotContain("info hidden", output);
            Assert.Contains("info shown", output);
            Assert.DoesNotContain("verbose hidden", output);
            Assert.Contains("verbose shown again", output);
        }
    }

    public class AsyncTimerTests
    {
        [Fact]
        public void OneShotRepeatResetStopAndDispose()
        {
            int oneShot = 0, repeats = 0, stopped = 0;
            var once = new AsyncTimer("once") { Callback = t => Interlocked.Increment(ref oneShot) };
            var repeat = new AsyncTimer("repeat") { Callback = t => Interlocked.Increment(ref repeats) };
            var stop = new AsyncTimer("stop") { Callback = t => Interlocked.Increment(ref stopped) };

            once.CreateTimer(20);
            // Starting a timer already created replaces its 20 ms timeout with 50 ms, so the
            // callback runs exactly once.
            once.Start(50); // reset before firing: still one call
            Assert.True(once.Running);
            repeat.CreateTimerWithRepeat(10, 10);
            stop.Start(50);
            stop.Stop();
            Assert.False(stop.Running);

            Assert.True(WaitFor(() => repeats >= 3));
            Assert.True(WaitFor(() => oneShot == 1 && !once.Running));
            repeat.Dispose();
            int afterDispose = repeats;
            // The sentinel's 300 ms gives the stopped and disposed timers time to fire if they
            // were going to; repeats may exceed its value at disposal by one in-flight call at
            // most.
            var sentinel = new AsyncTimer("sentinel");
            bool sentinelFired = false;
            sentinel.Callback = t => sentinelFired = true;
            sentinel.Start(300);
            Assert.True(WaitFor(() => sentinelFired));
            Assert.Equal(1, oneShot);
            Assert.Equal(0, stopped);
            Assert.InRange(repeats, afterDispose, afterDispose + 1);
        }

        [Fact]
        public void NullCallbackStartsNothingAndThrowingCallbackIsContained()
        {
            var timer = new AsyncTimer("nocallback");
            // With no callback set, Start leaves the timer not running.
            timer.Start(10);
            Assert.False(timer.Running);

            int calls = 0;
            // The exception is contained: the repeating timer keeps firing, so calls reach at
            // least two.
            timer.Callback = t => { calls++; throw new InvalidOperationException("callback"); };
            timer.CreateTimerWithRepeat(10, 10);
            Assert.True(WaitFor(() => calls >= 2));
            timer.Dispose();
        }
    }

    public class TSListTests
    {
        [Fact]
        public void LockedForeachHoldsWritersOff()
        {
            // Sort gives 1,2,3, Insert puts 0 in front and removing 3 leaves 0,1,2, with 2 at
            // index 2.
            var list = new TSList<int> { 3, 1, 2 };
            list.Sort();
            list.Insert(0, 0);
            Assert.True(list.Remove(3));
            Assert.Equal(new[] { 0, 1, 2 }, list.ToArray());
            Assert.Equal(2, list.IndexOf(2));

            Task writer = null;
            var attempted = new ManualResetEventSlim();
            var seen = new List<int>();
            foreach (int item in list)
            {
                seen.Add(item);
                Assert.Equal(3, list.Count); // re-entrant on the enumerating thread
                if (writer == null)
                {
                    // The writer signals just before calling Add, and Add blocks while the
                    // enumeration holds the lock, so seen never includes 9 and Count reaches four
                    // only after the loop.
                    writer = Task.Run(() => { attempted.Set(); list.Add(9); });
                    Assert.True(attempted.Wait(10000));
                }
            }
            Assert.True(writer.Wait(10000));
            Assert.Equal(new[] { 0, 1, 2 }, seen);
            Assert.Equal(4, list.Count);
        }
    }

    public class DiscovererTests
    {
        class TestDiscoverer : Discoverer<string>
        {
            public override void StartDiscovery() { RaiseDiscovery("amp1"); }
            public override void StopDiscovery() { RaiseOffline("amp1"); }
        }

        [Fact]
        public void SubscribersGetDiscoveryAndOffline()
        {
            var discoverer = new TestDiscoverer();
            // With no subscribers the raise has nothing to call and must not throw; no event is
            // recorded.
            discoverer.StartDiscovery(); // no subscriber: nothing to call
            var events = new List<string>();
            Discoverer<string>.DiscoveredEventHandler onFound = (d, dev) => events.Add("found " + dev);
            discoverer.DeviceDiscovered += onFound;
            discoverer.DeviceOffline += (d, dev) => events.Add("offline " + dev);
            discoverer.StartDiscovery();
            discoverer.StopDiscovery();
            discoverer.DeviceDiscovered -= onFound;
            // With onFound removed this call records nothing, leaving just the two events.
            discoverer.StartDiscovery();
            Assert.Equal(new[] { "found amp1", "offline amp1" }, events);
        }
    }

    public class ParseTests
    {
        [Fact]
        public void IntAndUInt16ParseOrNull()
        {
            Assert.Equal(-12, Int.ParseOrNull("-12"));
            Assert.Null(Int.ParseOrNull("twelve"));
            Assert.Null(Int.ParseOrNull(null));
            Assert.Equal((ushort)65535, Janus.Utils.UInt16.ParseOrNull("65535"));
            // Values above 65535 wrap rather than fail: 70000 minus 65536 gives 4464.
            Assert.Equal((ushort)4464, Janus.Utils.UInt16.ParseOrNull("70000"));
            // A decimal string is not an integer and yields null.
            Assert.Null(Janus.Utils.UInt16.ParseOrNull("1.5"));
        }
    }
}
