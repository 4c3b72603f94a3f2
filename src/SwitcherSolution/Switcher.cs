/*
 * Builds a Crestron audio/video switcher driver whose protocol sends routing, power, volume and
 * mute commands to a BlazeWrapper and turns the wrapper's events back into driver state.
 * Switcher.Initialize takes the zone and input counts set by a model subclass, creates a
 * TcpTransport and a SwitcherProtocol from them, and then feeds the protocol the JSON resource
 * named after the concrete class. SwitcherProtocol.Initialize creates the wrapper once, subscribes
 * five event handlers and passes the wrapper the address and counts; Dispose removes those
 * handlers before it disposes the wrapper. Commands map identifiers such as OUTPUT#2 to numbers
 * through the lookup tables, and feedback maps the numbers back.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Janus.Crestron.Blaze.PowerZone;
using Janus.Debug;
using Janus.ProjectInfo;
using Janus.Timer;
using System;
using System.Collections.Generic;
using System.IO;
using Crestron.SimplSharp;
using System.Linq;

namespace SwitcherSolution
{
	public class Switcher : AAudioVideoSwitcher, ITcp, ISerial
	{
		/// <summary>
		/// These counts stay 0 until a subclass constructor sets them, and they must be set before
		/// Initialize, which copies them into SwitcherProtocol only once.
		/// </summary>
		private ushort _zoneOuputsNumber;
		private ushort _danteInputsNumber;
		private ushort _analogInputsNumber;
		private ushort _spDifInputsNumber;
		private ushort _mixerInputsNumber;

		public ushort ZoneOuputsNumber
		{
			get { return _zoneOuputsNumber; }
			set { _zoneOuputsNumber = value; }
		}

		public ushort DanteInputsNumber
		{
			get { return _danteInputsNumber; }
			set { _danteInputsNumber = value; }
		}

		public ushort AnalogInputsNumber
		{
			get { return _analogInputsNumber; }
			set { _analogInputsNumber = value; }
		}
		public ushort SpDifInputsNumber
		{
			get { return _spDifInputsNumber; }
			set { _spDifInputsNumber = value; }
		}

		public ushort MixerInputsNumber
		{
			get { return _mixerInputsNumber; }
			set { _mixerInputsNumber = value; }
		}

		public Switcher()
		{
		}

		/// <summary>
		/// The host's start: builds the transport and the protocol from the counts, then hands the
		/// protocol the driver data embedded beside the driver class.
		/// </summary>
		public void Initialize(IPAddress ipAddress, int port)
		{
			Port = port;
			TcpTransport transport = new TcpTransport();
			ConnectionTransport = transport;
			// The counts are passed by value here, so changing the properties after Initialize
			// does not reach the protocol or the wrapper.
			SwitcherProtocol switcherProtocol = new SwitcherProtocol(transport, Id, ipAddress.ToString(), port, ZoneOuputsNumber, AnalogInputsNumber, SpDifInputsNumber, DanteInputsNumber, MixerInputsNumber);
			Protocol = switcherProtocol;
			// Example: for AVSwitch_Blaze_PowerZone_4_Zone_Dante_IP, the resource looked up is
			// "Janus.Crestron.Blaze.PowerZone_4_Zone_Dante.IP.AVSwitch_Blaze_PowerZone_4_Zone_Dante_IP.json";
			// if it is not embedded, GetManifestResourceStream returns null and the StreamReader
			// constructor throws ArgumentNullException.
			using (StreamReader reader = new StreamReader(GetType().Assembly.GetManifestResourceStream(GetType().FullName + ".json")))
			{
				switcherProtocol.Initialize(reader.ReadToEnd());
			}
		}


		/// <summary>
		/// The explicit ITcp member returns the same Port that Initialize stored.
		/// </summary>
		int ITcp.Port
		{
			get { return this.Port; }
		}
	}

	public partial class SwitcherProtocol : AAudioVideoSwitcherProtocol
	{		
		/// <summary>
		/// Maps host input ids to device numbers 1–17; any other id throws KeyNotFoundException in
		/// RouteAudioInput, where the exception is caught and logged.
		/// </summary>
		protected Dictionary<string, ushort> inputLookup = new Dictionary<string, ushort>()
		{
			{"input1", 1},
			{"input2", 2},
			{"input3", 3},
			{"input4", 4},
			{"input5", 5},
			{"input6", 6},
			{"input7", 7},
			{"input8", 8},
			{"input9", 9},
			{"input10", 10},
			{"input11", 11},
			{"input12", 12},
			{"input13", 13},
			{"input14", 14},
			{"input15", 15},
			{"input16", 16},
			{"input17", 17}
		};

		/// <summary>
		/// Maps host output ids for RouteAudioInput; an id outside output1–output17 is handled the
		/// same way as an unknown input.
		/// </summary>
		protected Dictionary<string, ushort> outputLookup = new Dictionary<string, ushort>()
		{
			{"output1", 1},
			{"output2", 2},
			{"output3", 3},
			{"output4", 4},
			{"output5", 5},
			{"output6", 6},
			{"output7", 7},
			{"output8", 8},
			{"output9", 9},
			{"output10", 10},
			{"output11", 11},
			{"output12", 12},
			{"output13", 13},
			{"output14", 14},
			{"output15", 15},
			{"output16", 16},
			{"output17", 17}
		};

		/// <summary>
		/// Used in both directions: key to number for every extender command, and number back to
		/// key through FirstOrDefault for switch and volume feedback.
		/// </summary>
		protected Dictionary<string, ushort> OutputApiIdentifierLookup = new Dictionary<string, ushort>()
		{
			{"OUTPUT#1", 1},
			{"OUTPUT#2", 2},
			{"OUTPUT#3", 3},
			{"OUTPUT#4", 4},
			{"OUTPUT#5", 5},
			{"OUTPUT#6", 6},
			{"OUTPUT#7", 7},
			{"OUTPUT#8", 8},
			{"OUTPUT#9", 9},
			{"OUTPUT#10", 10},
			{"OUTPUT#11", 11},
			{"OUTPUT#12", 12},
			{"OUTPUT#13", 13},
			{"OUTPUT#14", 14},
			{"OUTPUT#15", 15},
			{"OUTPUT#16", 16},
			{"OUTPUT#17", 17}
		};

		/// <summary>
		/// Used only in reverse, to turn a reported input number into the extender ApiIdentifier.
		/// </summary>
		protected Dictionary<string, ushort> InputApiIdentifierLookup = new Dictionary<string, ushort>()
		{
			{"INPUT#1", 1},
			{"INPUT#2", 2},
			{"INPUT#3", 3},
			{"INPUT#4", 4},
			{"INPUT#5", 5},
			{"INPUT#6", 6},
			{"INPUT#7", 7},
			{"INPUT#8", 8},
			{"INPUT#9", 9},
			{"INPUT#10", 10},
			{"INPUT#11", 11},
			{"INPUT#12", 12},
			{"INPUT#13", 13},
			{"INPUT#14", 14},
			{"INPUT#15", 15},
			{"INPUT#16", 16},
			{"INPUT#17", 17}
		};

		/// <summary>
		/// Created in Initialize; PowerOn and PowerOff call it without a null check, so Initialize
		/// must run before them.
		/// </summary>
		public BlazeWrapper instance;
		protected string _ipAddress;
		protected int _port;
		/// <summary>
		/// These defaults are always replaced by the constructor arguments.
		/// </summary>
		public ushort zoneOutputs = 4;
		public ushort danteInputs = 4;
		public ushort analogInputs = 4;
		public ushort spDifInputs = 1;
		public ushort mixerInputs = 4;

		public SwitcherProtocol(TcpTransport transport, byte id, string ipAddress, int port, ushort zoneNumbers, ushort analogInputsNumbers, ushort spDifInputsNumbers, ushort danteInputsNumbers, ushort mixerInputsNumbers)
			: base(transport, id)
		{
			_ipAddress = ipAddress;
			_port = port;
			// The base transport is stopped at once; the device link is opened by BlazeWrapper
			// from _ipAddress and _port in Initialize.
			transport.Stop();

			zoneOutputs = zoneNumbers;
			danteInputs = danteInputsNumbers;
			spDifInputs = spDifInputsNumbers;
			analogInputs = analogInputsNumbers;
			mixerInputs = mixerInputsNumbers;
		}

		public override void Initialize(object driverData)
		{
			// The base Initialize receives the embedded JSON first; the null check means a
			// repeated Initialize keeps the first wrapper and its handlers, and it starts only the
			// timer again.
			base.Initialize(driverData);

			if (instance == null)
			{
				instance = new BlazeWrapper();
				instance.ConnectionStatusChanged += _onConnectionStateFeedback;
				instance.PowerStatusChanged += _onPowerFeedback;
				instance.AudioSwitchChanged += _onOutputToInputFeedback;
				instance.VolumeNativeChanged += _onVolumeFeedback;
				instance.MuteChanged += _onMuteFeedback;
				instance.Initialize(
					_ipAddress,
					(ushort)_port,
					zoneOutputs,
					analogInputs,
					spDifInputs,
					danteInputs,
					mixerInputs
					);
			}
			startConnectionChangedTimer();
		}

		protected override void ConnectionChanged(bool connected)
		{
			DBG.i(string.Format("ConnectionChanged: {0}", connected));
			base.ConnectionChanged(connected);
		}

		private void _onConnectionStateFeedback(object sender, ConnectionStatusEventArgs args)
		{
			// Only ConnectionState.Connected reports true; every other state is passed on as
			// disconnected.
			ConnectionChanged(args.State == Driver.ConnectionState.Connected);
		}

		private void _onPowerFeedback(object sender, StringEventArgs args)
		{
			// Only the exact string "ON" counts as on, so "on" or any other text sets PowerIsOn to
			// false.
			var state = args.Value == "ON";
			DBG.i(string.Format("_onPowerFeedback  state {0}", state));
			base.PowerIsOn = state;
		}

		private void _onOutputToInputFeedback(object sender, OutputEventArgs args)
		{
			var output = args.Output;
			var input = args.Value;
			DBG.i(string.Format("_onOutputToInputFeedback  out {0} <- in {1}", output, input));

			// Example: input 3 gives "INPUT#3"; a number with no entry, such as 0, makes
			// FirstOrDefault return a default pair whose Key is null, and the HasValue check below
			// then skips the input lookup.
			var inputId = InputApiIdentifierLookup.FirstOrDefault(x => x.Value.Equals(input)).Key;
			var outputId = OutputApiIdentifierLookup.FirstOrDefault(x => x.Value.Equals(output)).Key;

			if (!outputId.HasValue()) return;

			var inputExtender = inputId.HasValue() ? GetExtenderByApiIdentifier(inputId) : null;

			var outputExtender = GetExtenderByApiIdentifier(outputId);

			if (outputExtender != null)
			{
				var inputName = inputExtender == null ? null : inputExtender.Id;
				DBG.i(string.Format("AudioSourceExtenderId  out {0} <- in {1}", outputExtender.Id, inputName));
				// A null inputName clears the output's audio source on the extender.
				outputExtender.AudioSourceExtenderId = inputName;
			}
		}

		private void _onVolumeFeedback(object sender, OutputEventArgs args)
		{
			var output = args.Output;
			var value = args.Value;
			DBG.i(string.Format("_onOutputToInputFeedback  out {0} <- level {1}", output, value));

			// The number is mapped through the same reverse lookup as switch feedback, so numbers
			// above 17 return before any extender is touched.
			var outputId = OutputApiIdentifierLookup.FirstOrDefault(x => x.Value.Equals(output)).Key;

			if (!outputId.HasValue()) return;

			// Feedback for an output with no registered extender is ignored.
			var outputExtender = GetExtenderByApiIdentifier(outputId);
			if (outputExtender == null) return;

			DBG.i(string.Format("_onVolumeFeedback - outputExtender : {0} - level : {1}", outputExtender.ApiIdentifier, value.ToString()));
			DeConstructExtenderVolume(outputExtender, value.ToString());
		}

		private void _onMuteFeedback(object sender, OutputEventArgs args)
		{
			var output = args.Output;
			var value = args.Value;
			DBG.d(string.Format("_onMuteFeedback output {0} - state {1}", output, value));

			// Unlike volume feedback, this path builds the key with a format string, so any output
			// number gives a key, and the extender null check drops outputs that are not
			// registered.
			var outputApiId = string.Format("OUTPUT#{0}", output.ToString());
			DBG.v(string.Format("_onMuteFeedback - outputApiId : {0}", outputApiId));

			if (outputApiId.HasValue())
			{
				var outputExtender = GetExtenderByApiIdentifier(outputApiId);
				if (outputExtender == null) return;
				// Only a value of 1 sets Muted; every other value shows the output unmuted.
				outputExtender.Muted = value == 1;
				DBG.v(string.Format("_onMuteFeedback - outputExtender : {0} - state : {1}", outputExtender.ApiIdentifier, value == 1));
			}
		}

		public override void PowerOn()
		{
			DBG.i("PowerOn");
			// The call does not set PowerIsOn; that value changes only when _onPowerFeedback
			// receives "ON" or another value from the wrapper.
			instance.SetPower(1);
		}

		public override void PowerOff()
		{
			DBG.i("PowerOff");
			instance.SetPower(0);
		}

		public override void PowerToggle()
		{
			DBG.i("PowerToggle");
			// The toggle acts on the last power state reported by the device, not on the last
			// command sent.
			if (PowerIsOn) PowerOff();
			else PowerOn();
		}

		public override void RouteVideoInput(string inputId, string outputId)
		{
			DBG.i("RouteVideoInput, inputId ====> " + inputId + " , outputId ====> " + outputId);
		}

		public override void RouteAudioInput(string inputId, string outputId)
		{
			DBG.i("RouteAudioInput, inputId ====> " + inputId + " , outputId ====> " + outputId);
			try
			{
				// A null or empty inputId sends input 0 and skips inputLookup; AlignPower runs
				// only when SetOutputToInput does not throw.
				instance.SetOutputToInput(outputLookup[outputId], string.IsNullOrEmpty(inputId) ? 0 : inputLookup[inputId]);
				instance.AlignPower();
			}
			catch
			{
				DBG.e("RouteAudioInput - Invalid , inputId ====> " + inputId + " , outputId ====> " + outputId);
			}
		}

		public override void ExtenderSetVolume(AudioVideoExtender extender, uint volume)
		{
			DBG.i("ExtenderSetVolume");

			DBG.i(string.Format("Extender {0} to Volume {1}", extender.ApiIdentifier, volume.ToString()));
			try
			{
				// An ApiIdentifier missing from OutputApiIdentifierLookup throws
				// KeyNotFoundException, which is caught below and only logged.
				instance.SetVolumeNativeLevel(OutputApiIdentifierLookup[extender.ApiIdentifier], (ushort)volume);
			}
			catch
			{
				DBG.e(string.Format("Could not set {0} volume to {1}", extender.ApiIdentifier, volume.ToString()));
			}

		}

		public override void ExtenderPressVolumeUp(AudioVideoExtender extender)
		{
			DBG.i("ExtenderPressVolumeUp");
			try
			{
				// Pressing starts a volume ramp on that output number, and releasing either button
				// sends VolumeStop for the same output.
				instance.VolumeUp(OutputApiIdentifierLookup[extender.ApiIdentifier]);
			}
			catch
			{
				DBG.e(string.Format("Could not increase {0} volume", extender.ApiIdentifier));
			}
		}
		public override void ExtenderReleaseVolumeUp(AudioVideoExtender extender)
		{
			DBG.i("ExtenderReleaseVolumeUp");
			try
			{
				instance.VolumeStop(OutputApiIdentifierLookup[extender.ApiIdentifier]);
			}
			catch
			{
				DBG.e(string.Format("Could not stop {0} volume", extender.ApiIdentifier));
			}
		}
		public override void ExtenderPressVolumeDown(AudioVideoExtender extender)
		{
			DBG.i("ExtenderPressVolumeDown");
			try
			{
				instance.VolumeDown(OutputApiIdentifierLookup[extender.ApiIdentifier]);
			}
			catch
			{
				DBG.e(string.Format("Could not decrease {0} volume", extender.ApiIdentifier));
			}
		}
		public override void ExtenderReleaseVolumeDown(AudioVideoExtender extender)
		{
			DBG.i("ExtenderReleaseVolumeDown");
			try
			{
				instance.VolumeStop(OutputApiIdentifierLookup[extender.ApiIdentifier]);
			}
			catch
			{
				DBG.e(string.Format("Could not stop {0} volume", extender.ApiIdentifier));
			}
		}
		public override void ExtenderMuteOff(AudioVideoExtender extender)
		{
			DBG.i("ExtenderMuteOff");

			DBG.i(string.Format("Extender {0} mute off", extender.ApiIdentifier));
			try
			{
				instance.MuteOff(OutputApiIdentifierLookup[extender.ApiIdentifier]);
			}
			catch
			{
				DBG.e(string.Format("Could not set {0} mute off", extender.ApiIdentifier));
			}
		}
		public override void ExtenderMuteOn(AudioVideoExtender extender)
		{
			DBG.i("ExtenderMuteOn");

			DBG.i(string.Format("Extender {0} mute on", extender.ApiIdentifier));
			try
			{
				instance.MuteOn(OutputApiIdentifierLookup[extender.ApiIdentifier]);
			}
			catch
			{
				DBG.e(string.Format("Could not set {0} mute on", extender.ApiIdentifier));
			}
		}
		public override void ExtenderMute(AudioVideoExtender extender)
		{
			DBG.i("ExtenderMuteToggle");

			DBG.i(string.Format("Extender {0} mute toggle", extender.ApiIdentifier));
			try
			{
				// The toggle is done by the wrapper, so the new state arrives through
				// _onMuteFeedback.
				instance.MuteToggle(OutputApiIdentifierLookup[extender.ApiIdentifier]);
			}
			catch
			{
				DBG.e(string.Format("Could not set {0} mute toggle", extender.ApiIdentifier));
			}
		}

		public override void SetUserAttribute(string attributeId, string attributeValue)
		{
			// The attribute id is logged even when EnableLogging is false; only the empty-value
			// message depends on it.
			Log("attributeId" + attributeId);
			if (string.IsNullOrEmpty(attributeValue))
			{
				if (EnableLogging)
				{
					Log("User attribute value was null or empty");
				}
			}
			else
			{
				switch (attributeId)
				{
					// Only the "Support" attribute does anything: its value is run as a console
					// command, and other ids are ignored.
					case "Support":
						ConsoleCommand(attributeValue);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Boolean user attributes are accepted and ignored.
		/// </summary>
		public override void SetUserAttribute(string attributeId, bool attributeValue)
		{
		}

		public override void Dispose()
		{
			DBG.d("SwitcherProtocol Dispose");
			// The handlers are removed from the wrapper before it is disposed, and base.Dispose
			// runs last, even when no wrapper was created.
			if (instance != null)
			{
				instance.ConnectionStatusChanged -= _onConnectionStateFeedback;
				instance.PowerStatusChanged -= _onPowerFeedback;
				instance.AudioSwitchChanged -= _onOutputToInputFeedback;
				instance.VolumeNativeChanged -= _onVolumeFeedback;
				instance.MuteChanged -= _onMuteFeedback;

				instance.Dispose();
			}
			base.Dispose();
		}
	}
}
