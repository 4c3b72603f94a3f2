using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Console output is captured by some tests, and the persist file and the debug levels are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Janus.Tests
{
    static class TestUtil
    {
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Polls the condition until it holds or the generous limit passes.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>Runs the action with the console captured and returns what it printed.</summary>
        public static string Capture(Action action)
        {
            TextWriter original = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(writer));
            try { action(); }
            finally { Console.SetOut(original); }
            return writer.ToString();
        }
    }
}
