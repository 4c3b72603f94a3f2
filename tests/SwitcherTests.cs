/*
 * Drives the four-zone switcher driver against an in-process amp server over loopback. The
 * constructor connects and waits for start-up feedback. Each test then either issues driver calls
 * and checks both the driver's extenders and the values stored on the amp, or changes amp values
 * and checks the feedback. Outputs output1 to output4 correspond to zones ZONE-A to ZONE-D, and
 * inputs are numbered analog first, then SPDIF, Dante and mixer sources.
 */
using BlazeAmp;
using Crestron.RAD.Common.Interfaces;
using Crestron.SimplSharp;
using Janus.Crestron.Blaze.PowerZone_4_Zone_Dante.IP;
using Xunit;
using static Janus.Tests.TestUtil;

namespace Janus.Tests
{
    public class SwitcherTests : IDisposable
    {
        AmpServer _amp = new AmpServer(2);
        readonly int _port;
        readonly AVSwitch_Blaze_PowerZone_4_Zone_Dante_IP _driver = new AVSwitch_Blaze_PowerZone_4_Zone_Dante_IP();

        public SwitcherTests()
        {
            _port = _amp.Start(0);
            _driver.Initialize(IPAddress.Parse("127.0.0.1"), _port);
            // Waiting until output4 reports volume 60 means start-up zone feedback has arrived
            // before any test runs.
            Assert.True(WaitFor(() => _driver.Connected && Output("output4").Volume == 60));
        }

        public void Dispose()
        {
            _driver.Dispose();
            _amp.Dispose();
        }

        /// <summary>
        /// The extender's volume, mute and source fields are the driver's view of that output's
        /// zone.
        /// </summary>
        global::Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender.AudioVideoExtender Output(string id) => _driver.GetExtender(id);

        [Fact]
        public void StartReadsEveryZoneAndTheLinkFollowsTheAmp()
        {
            Assert.Equal(_port, ((ITcp)_driver).Port);
            Assert.Equal(new[] { "output1", "output2", "output3", "output4" }, _driver.Outputs.Select(o => o.Id));
            // Losing the server clears Connected, and a new server on the same port lets the
            // driver reconnect by itself.
            _amp.Dispose();
            Assert.True(WaitFor(() => !_driver.Connected));
            _amp = new AmpServer(2);
            _amp.Start(_port);
            Assert.True(WaitFor(() => _driver.Connected));
        }

        [Fact]
        public void PowerOnOffAndToggle()
        {
            _driver.PowerOn();
            Assert.True(WaitFor(() => _driver.PowerIsOn && _amp.Get("SYSTEM.STATUS.STATE") == "ON"));
            // Toggle works from the current power state, so two toggles go off and then on again.
            _driver.PowerToggle();
            Assert.True(WaitFor(() => !_driver.PowerIsOn));
            _driver.PowerToggle();
            Assert.True(WaitFor(() => _driver.PowerIsOn));
            _driver.PowerOff();
            Assert.True(WaitFor(() => !_driver.PowerIsOn && _amp.Get("SYSTEM.STATUS.STATE") == "STANDBY"));
        }

        [Fact]
        public void RouteClearAndUnknownInputWithPowerAligned()
        {
            _driver.RouteAudioInput("input3", "output1");
            // Routing a source to a zone also powers the amp on.
            Assert.True(WaitFor(() => Output("output1").AudioSourceExtenderId == "input3" && _driver.PowerIsOn));
            _driver.RouteAudioInput("input1", "output2");
            // An empty or null input id clears the zone's source; power stays on while any output
            // still has a source and goes off once none does.
            _driver.RouteAudioInput("", "output1");
            Assert.True(WaitFor(() => Output("output1").AudioSourceExtenderId == null && Output("output2").AudioSourceExtenderId == "input1"));
            Assert.True(_driver.PowerIsOn); // output2 still has a source
            _driver.RouteAudioInput(null, "output2");
            Assert.True(WaitFor(() => Output("output2").AudioSourceExtenderId == null && !_driver.PowerIsOn));

            // An unknown input id is only logged and nothing is sent, so zone A, cleared above,
            // stays at NONE on the amp.
            string log = Capture(() => _driver.RouteAudioInput("nosuch", "output1"));
            Assert.Contains("RouteAudioInput - Invalid , inputId ====> nosuch", log);
            Assert.Equal("NONE", _amp.Get("ZONE-A.PRIMARY_SRC"));
        }

        [Fact]
        public void InputsAreNumberedAnalogSpdifDanteMixer()
        {
            // input1 to input4 are ANALOG-1 to 4, input5 is SPDIF-1, Dante sources start at input6
            // and mixer sources follow, so MIX-4 is input13.
            var expected = new Dictionary<string, string> { { "input4", "ANALOG-4" }, { "input5", "SPDIF-1" }, { "input6", "DANTE-1" }, { "input13", "MIX-4" } };
            foreach (var pair in expected)
            {
                _driver.RouteAudioInput(pair.Key, "output1");
                Assert.True(WaitFor(() => _amp.Get("ZONE-A.PRIMARY_SRC") == pair.Value && Output("output1").AudioSourceExtenderId == pair.Key));
            }
            // The mapping also runs in reverse for feedback: DANTE-2 on zone B shows as input7 on
            // output2.
            _amp.Set("ZONE-B.PRIMARY_SRC", "DANTE-2");
            Assert.True(WaitFor(() => Output("output2").AudioSourceExtenderId == "input7"));
            _amp.Set("ZONE-B.PRIMARY_SRC", "MIX-9"); // beyond the mixer count: no source
            Assert.True(WaitFor(() => Output("output2").AudioSourceExtenderId == null));
        }

        [Fact]
        public void VolumeSetAndRampedUntilRelease()
        {
            _driver.SetExtenderVolume("output2", 40);
            // A driver volume of 40 is stored on the amp as a gain of -60.
            Assert.True(WaitFor(() => Output("output2").Volume == 40 && _amp.Get("ZONE-B.GAIN") == "-60"));

            _driver.PressExtenderVolumeUp("output2");
            // Holding volume up keeps ramping until release; afterwards the volume may move one
            // more step at most in the next 1.5 seconds.
            Assert.True(WaitFor(() => Output("output2").Volume >= 43));
            _driver.ReleaseExtenderVolumeUp("output2");
            uint released = Output("output2").Volume;
            Assert.False(WaitFor(() => Output("output2").Volume > released + 1, 1500));

            _driver.PressExtenderVolumeDown("output2");
            Assert.True(WaitFor(() => Output("output2").Volume < released - 1));
            _driver.ReleaseExtenderVolumeDown("output2");
        }

        [Fact]
        public void MuteOnOffAndToggleFromTheKnownState()
        {
            _driver.ExtenderMuteOn("output3");
            Assert.True(WaitFor(() => Output("output3").Muted));
            _driver.ExtenderMuteOff("output3");
            Assert.True(WaitFor(() => !Output("output3").Muted && _amp.Get("ZONE-C.MUTE") == "0"));
            _driver.ExtenderMuteToggle("output3");
            Assert.True(WaitFor(() => Output("output3").Muted));

            // Toggle starts from the state the amp reported, so a mute set on the amp itself is
            // cleared by the next toggle.
            _amp.Set("ZONE-D.MUTE", "1"); // muted on the amp itself
            Assert.True(WaitFor(() => Output("output4").Muted));
            _driver.ExtenderMuteToggle("output4");
            Assert.True(WaitFor(() => !Output("output4").Muted && _amp.Get("ZONE-D.MUTE") == "0"));
        }

        [Fact]
        public void FeedbackForAnUnknownZoneIsIgnored()
        {
            string log = Capture(() =>
            {
                // ZONE-E has no output, so its line must be skipped without an exception being
                // logged, and later feedback for ZONE-A still applies.
                _amp.Set("ZONE-E.MUTE", "1");
                _amp.Set("ZONE-A.MUTE", "1");
                Assert.True(WaitFor(() => Output("output1").Muted));
            });
            Assert.DoesNotContain("BlazeWrapper._parse", log); // no exception on that line
        }

        [Fact]
        public void SupportAttributeRunsTheDebugCommand()
        {
            string log = Capture(() =>
            {
                // The Support user attribute runs the debug console command, here raising the
                // switcher logger to info so the routing trace prints; it is set back to w
                // afterwards.
                _driver.SetUserAttribute("Support", "debug i SwitcherSolution");
                _driver.RouteAudioInput("input2", "output1");
                Assert.True(WaitFor(() => Output("output1").AudioSourceExtenderId == "input2"));
                _driver.SetUserAttribute("Support", "debug w SwitcherSolution");
            });
            Assert.Contains("[i] SwitcherSolution.SwitcherProtocol: RouteAudioInput, inputId ====> input2", log);
        }

        [Fact]
        public void DisposeDetachesAndClosesTheLink()
        {
            // Dispose must close the one connection and start no reconnect afterwards.
            Assert.True(WaitFor(() => _amp.ClientCount == 1));
            _driver.Dispose();
            Assert.True(WaitFor(() => _amp.ClientCount == 0));
            Assert.False(WaitFor(() => _amp.ClientCount > 0, 2500)); // no reconnect
        }
    }
}
