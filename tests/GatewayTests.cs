/*
 * Exercises the mixer gateway against an in-process amp server on loopback, checking the
 * paired-device list, connection state and teardown. The constructor starts a fresh server and
 * initialises the gateway for each test, and Dispose tears both down. Devices renders every device
 * as "id name connected" so a whole expected list from Expected can be compared in one
 * SequenceEqual. WaitFor polls because these updates arrive asynchronously over the link.
 */
using BlazeAmp;
using Crestron.RAD.Common.Interfaces;
using Crestron.SimplSharp;
using ExtensionSolution;
using Janus.Crestron.Blaze.PowerZone_MixInputs;
using PlatformSolution;
using Xunit;
using static Janus.Tests.TestUtil;

namespace Janus.Tests
{
    public class GatewayTests : IDisposable
    {
        const string MixerCount = "SYSTEM.MIXER_COUNT";
        /// <summary>
        /// Not readonly because ConnectionStateReachesTheGatewayAndEveryMixer replaces the server
        /// to simulate the amp coming back.
        /// </summary>
        AmpServer _amp = new AmpServer(2);
        readonly int _port;
        readonly Platform_Blaze_PowerZone_MixInputs_IP _gateway = new Platform_Blaze_PowerZone_MixInputs_IP();

        public GatewayTests()
        {
            // The port the server reports is kept so a replacement server can start on the same
            // one and the gateway reconnects to the address it already has.
            _port = _amp.Start(0);
            _gateway.Initialize(IPAddress.Parse("127.0.0.1"), _port);
        }

        public void Dispose()
        {
            _gateway.Dispose();
            _amp.Dispose();
        }

        PlatformProtocol Protocol => (PlatformProtocol)_gateway.Protocol;

        string[] Devices()
        {
            // Locks the device list so it cannot change while it is enumerated; each device's
            // Connected flag comes from the paired-device entry with the same id.
            lock (Protocol.Devices)
            {
                return Protocol.Devices.Select(d => d.Id + " " + d.Name + " " + Protocol.PairedDevices[d.Id].Connected).ToArray();
            }
        }

        /// <summary>
        /// For count 3 this yields ids Extension_127_0_0_1_Mixer_1 to _3, each named "Mixer n",
        /// with the host address's dots written as underscores.
        /// </summary>
        static string[] Expected(int count, bool connected) =>
            Enumerable.Range(1, count).Select(n => "Extension_127_0_0_1_Mixer_" + n + " Mixer " + n + " " + connected).ToArray();

        [Fact]
        public void MixersAreAddedAsPairedDevicesAsTheCountGrows()
        {
            Assert.True(WaitFor(() => Devices().SequenceEqual(Expected(2, true))));
            Assert.Equal(_port, ((ITcp)_gateway).Port);
            Assert.IsType<Extention_Blaze_PowerZone_MixInputs_IP>(Protocol.PairedDevices["Extension_127_0_0_1_Mixer_1"]);
            _amp.Set(MixerCount, "5");
            Assert.True(WaitFor(() => Devices().SequenceEqual(Expected(5, true))));
        }

        [Fact]
        public void SmallerRepeatedAndOversizedCounts()
        {
            Assert.True(WaitFor(() => Devices().Length == 2));
            _amp.Set(MixerCount, "1"); // removes none
            // Going from 1 to 3 adds only mixer 3 to the two already present.
            _amp.Set(MixerCount, "3");
            Assert.True(WaitFor(() => Devices().SequenceEqual(Expected(3, true))));
            _amp.Set(MixerCount, "12"); // only 8 mixers exist
            _amp.Set(MixerCount, "12"); // adds none twice
            _amp.Set(MixerCount, "oops");
            _amp.Set(MixerCount, "4");
            // Neither the non-numeric value nor the later 4 removes any mixer, so the list ends at
            // eight.
            Assert.True(WaitFor(() => Protocol.PairedDevices.Count == 8));
            Assert.Equal(Expected(8, true), Devices());
        }

        [Fact]
        public void ConnectionStateReachesTheGatewayAndEveryMixer()
        {
            Assert.True(WaitFor(() => _gateway.Connected && Devices().SequenceEqual(Expected(2, true))));
            // Closing the server must clear Connected on the gateway and on every mixer, and a
            // restart on the same port must set them again.
            _amp.Dispose();
            Assert.True(WaitFor(() => !_gateway.Connected && Devices().SequenceEqual(Expected(2, false))));
            _amp = new AmpServer(2);
            _amp.Start(_port);
            Assert.True(WaitFor(() => _gateway.Connected && Devices().SequenceEqual(Expected(2, true))));
        }

        public class RecordedExtension : Extension
        {
            /// <summary>
            /// Static, so it can collect the extensions the platform builds through the generic
            /// Initialize; the test clears it first because it persists across tests.
            /// </summary>
            public static readonly List<RecordedExtension> Created = new List<RecordedExtension>();
            public RecordedExtension(string id, string name) : base(id, name) { Created.Add(this); }
        }

        [Fact]
        public void StatusReachesMixersNotYetAdded()
        {
            RecordedExtension.Created.Clear();
            var platform = new Platform();
            platform.Initialize<RecordedExtension>(IPAddress.Parse("127.0.0.1"), _port);
            // All eight extensions exist right after Initialize and all receive the connected
            // status, though only the two the amp reports are marked Added.
            Assert.Equal(8, RecordedExtension.Created.Count);
            Assert.True(WaitFor(() => RecordedExtension.Created.All(e => e.Connected)));
            Assert.Equal(2, RecordedExtension.Created.Count(e => e.Added));
            platform.Dispose();
        }

        [Fact]
        public void ConsoleCommandAndDisconnect()
        {
            Assert.True(WaitFor(() => Devices().SequenceEqual(Expected(2, true))));
            string log = Capture(() =>
            {
                // Raising this logger to debug makes Disconnect print its trace; the level goes
                // back to w afterwards because debug levels are shared by every test.
                Protocol.ConsoleCommand("debug d PlatformSolution");
                Protocol.Disconnect();
                Assert.True(WaitFor(() => Devices().SequenceEqual(Expected(2, false))));
                Protocol.ConsoleCommand("debug w PlatformSolution");
            });
            Assert.Contains("[d] PlatformSolution.PlatformProtocol: Disconnect", log);
            Assert.True(WaitFor(() => _amp.ClientCount == 0));
        }

        [Fact]
        public void DisposeClosesTheLinkForGood()
        {
            // Dispose must drop the single client connection and, unlike a lost link, start no
            // reconnect within the following 2.5 seconds.
            Assert.True(WaitFor(() => _amp.ClientCount == 1));
            _gateway.Dispose();
            Assert.True(WaitFor(() => _amp.ClientCount == 0));
            Assert.False(WaitFor(() => _amp.ClientCount > 0, 2500));
        }
    }
}
