using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Janus.Timer;

namespace Janus.Crestron.Blaze.PowerZone
{
	/// <summary>
	/// Runs the amplifier over its open text API: one TCP link, kept up from Initialize until
	/// Disconnect, with LF-terminated lines. Commands are GET / SET / INC / DEC on registers,
	/// POWER_ON and POWER_OFF; every reply or push "+register value" raises the matching event.
	/// Inputs are numbered in the driver data's order: analog, S/PDIF, Dante, then mixer inputs;
	/// 0 is no source.
	/// </summary>
	public class BlazeWrapper : IDisposable
	{
		private const string POWER_REGISTER = "SYSTEM.STATUS.STATE";
		private const string MIXER_COUNT_REGISTER = "SYSTEM.MIXER_COUNT";
		private const string POWER_ON_STATE = "ON";
		private const string NO_SOURCE = "NONE";
		/// <summary>Source values are KIND-n, e.g. DANTE-2, in the order the inputs are numbered.</summary>
		private static readonly string[] SOURCE_KINDS = { "ANALOG", "SPDIF", "DANTE", "MIX" };
		/// <summary>Native level = gain in dB + GAIN_OFFSET, so levels 0..100 are -100..0 dB.</summary>
		private const int GAIN_OFFSET = 100;
		private const int VOLUME_STEP = 1;
		private const int RAMP_INTERVAL = 200;
		private const int RETRY_INTERVAL = 1000;

		private readonly Debug.Debug DBG = new Debug.Debug(typeof(BlazeWrapper).FullName);

		private readonly object _linkLock = new object();
		private readonly AutoResetEvent _wake = new AutoResetEvent(false);
		private readonly AsyncTimer _rampTimer = new AsyncTimer("BlazeVolumeRamp");
		private volatile bool _running;
		private TcpClient _client;
		private StreamWriter _writer;

		private string _ip;
		private ushort _port;
		private ushort _zones;
		private ushort[] _inputCounts;
		private ushort[] _sources;
		private bool[] _mutes;
		private bool _powerOn;
		private ushort _rampZone;
		private string _rampCommand;

		public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
		public event EventHandler<StringEventArgs> PowerStatusChanged;
		public event EventHandler<OutputEventArgs> AudioSwitchChanged;
		public event EventHandler<OutputEventArgs> VolumeNativeChanged;
		public event EventHandler<OutputEventArgs> MuteChanged;
		public event EventHandler<IntegerEventArgs> MixCountChanged;

		public bool Connected { get; private set; }
		public string IntegrationID { get; private set; }
		public ushort MixerCount { get; private set; }

		/// <summary>
		/// For a caller that reads only the power state and the mixer count.
		/// </summary>
		public void Initialize(string ip, ushort port)
		{
			Initialize(ip, port, 0, 0, 0, 0, 0);
		}

		public void Initialize(string ip, ushort port, ushort zones, ushort analogInputs, ushort spdifInputs, ushort danteInputs, ushort mixerInputs)
		{
			_ip = ip;
			_port = port;
			_zones = zones;
			_inputCounts = new ushort[] { analogInputs, spdifInputs, danteInputs, mixerInputs };
			_sources = new ushort[zones + 1];
			_mutes = new bool[zones + 1];
			IntegrationID = ip.Replace('.', '_');
			_rampTimer.Callback = timer => _send(_rampCommand);

			_running = true;
			Thread thread = new Thread(_run);
			thread.IsBackground = true;
			thread.Name = "BlazeWrapper " + ip;
			thread.Start();
		}

		public void SetPower(int state)
		{
			_send(state != 0 ? "POWER_ON" : "POWER_OFF");
		}

		/// <summary>
		/// Powers the amplifier on when any zone has a source and off when none has, using the
		/// sources last set or reported.
		/// </summary>
		public void AlignPower()
		{
			bool anySource = false;
			for (int zone = 1; zone <= _zones; zone++)
			{
				anySource |= _sources[zone] != 0;
			}
			if (anySource != _powerOn)
			{
				SetPower(anySource ? 1 : 0);
			}
		}

		/// <summary>
		/// An input beyond the counts is logged and not sent; a zone beyond the count throws.
		/// </summary>
		public void SetOutputToInput(ushort zone, int input)
		{
			string source = _sourceValue(input);
			if (source == null)
			{
				DBG.w(string.Format("No input {0} on this amplifier", input));
				return;
			}
			_sources[zone] = (ushort)input;
			_send(string.Format("SET {0}.PRIMARY_SRC {1}", _zoneName(zone), source));
		}

		public void SetVolumeNativeLevel(ushort zone, ushort level)
		{
			_send(string.Format("SET {0}.GAIN {1}", _zoneName(zone), level - GAIN_OFFSET));
		}

		public void VolumeUp(ushort zone)
		{
			_startRamp(zone, "INC");
		}

		public void VolumeDown(ushort zone)
		{
			_startRamp(zone, "DEC");
		}

		public void VolumeStop(ushort zone)
		{
			if (zone == _rampZone)
			{
				_rampTimer.Stop();
			}
		}

		public void MuteOn(ushort zone)
		{
			_setMute(zone, true);
		}

		public void MuteOff(ushort zone)
		{
			_setMute(zone, false);
		}

		/// <summary>
		/// Toggles from the mute state last reported for the zone.
		/// </summary>
		public void MuteToggle(ushort zone)
		{
			_setMute(zone, !_mutes[zone]);
		}

		/// <summary>
		/// Closes the link and stops retrying.
		/// </summary>
		public void Disconnect()
		{
			_running = false;
			_rampTimer.Stop();
			_wake.Set();
			lock (_linkLock)
			{
				if (_client != null)
				{
					_client.Close();
				}
			}
		}

		public void Dispose()
		{
			Disconnect();
			_rampTimer.Dispose();
		}

		private static string _zoneName(ushort zone)
		{
			return "ZONE-" + (char)('A' + zone - 1);
		}

		private void _startRamp(ushort zone, string command)
		{
			_rampZone = zone;
			_rampCommand = string.Format("{0} {1}.GAIN {2}", command, _zoneName(zone), VOLUME_STEP);
			_send(_rampCommand);
			_rampTimer.CreateTimerWithRepeat(RAMP_INTERVAL, RAMP_INTERVAL);
		}

		private void _setMute(ushort zone, bool muted)
		{
			_send(string.Format("SET {0}.MUTE {1}", _zoneName(zone), muted ? 1 : 0));
		}

		/// <summary>
		/// KIND-n for an input number, NONE for 0, null outside the counts.
		/// </summary>
		private string _sourceValue(int input)
		{
			if (input == 0)
			{
				return NO_SOURCE;
			}
			int first = 1;
			for (int kind = 0; kind < SOURCE_KINDS.Length && input > 0; kind++)
			{
				if (input < first + _inputCounts[kind])
				{
					return string.Format("{0}-{1}", SOURCE_KINDS[kind], input - first + 1);
				}
				first += _inputCounts[kind];
			}
			return null;
		}

		/// <summary>
		/// The input number for a source value; 0 for NONE or a source beyond the counts.
		/// </summary>
		private ushort _inputNumber(string source)
		{
			int first = 1;
			for (int kind = 0; kind < SOURCE_KINDS.Length; kind++)
			{
				if (source.StartsWith(SOURCE_KINDS[kind] + "-"))
				{
					int? n = Janus.Utils.Int.ParseOrNull(source.Substring(SOURCE_KINDS[kind].Length + 1));
					return n >= 1 && n <= _inputCounts[kind] ? (ushort)(first + n - 1) : (ushort)0;
				}
				first += _inputCounts[kind];
			}
			return 0;
		}

		private void _send(string line)
		{
			lock (_linkLock)
			{
				if (_writer == null)
				{
					DBG.w("Not connected; dropped " + line);
					return;
				}
				try
				{
					DBG.v("Send " + line);
					_writer.WriteLine(line);
				}
				catch (Exception e)
				{
					DBG.w("Send failed: " + e.Message);
				}
			}
		}

		private void _setConnected(bool connected)
		{
			if (Connected == connected)
			{
				return;
			}
			Connected = connected;
			DBG.i("Connected " + connected);
			EventHandler<ConnectionStatusEventArgs> handler = ConnectionStatusChanged;
			if (handler != null)
			{
				handler(this, new ConnectionStatusEventArgs(connected ? Driver.ConnectionState.Connected : Driver.ConnectionState.Disconnected));
			}
		}

		/// <summary>
		/// The link's own thread: connects, reads the state, then raises events from each line
		/// until the link drops, and retries every second until Disconnect.
		/// </summary>
		private void _run()
		{
			while (_running)
			{
				try
				{
					using (TcpClient client = new TcpClient())
					{
						lock (_linkLock)
						{
							if (!_running)
							{
								return;
							}
							_client = client;
						}
						client.Connect(_ip, _port);
						NetworkStream stream = client.GetStream();
						lock (_linkLock)
						{
							_writer = new StreamWriter(stream, Encoding.ASCII);
							_writer.NewLine = "\n";
							_writer.AutoFlush = true;
						}
						_setConnected(true);
						_queryState();

						StreamReader reader = new StreamReader(stream, Encoding.ASCII);
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							try
							{
								_parse(line);
							}
							catch (Exception e)
							{
								Debug.Debug.LogException(e);
							}
						}
					}
				}
				catch (Exception e)
				{
					DBG.d("Link: " + e.Message);
				}
				lock (_linkLock)
				{
					_client = null;
					_writer = null;
				}
				_rampTimer.Stop();
				_setConnected(false);
				if (_running)
				{
					_wake.WaitOne(RETRY_INTERVAL);
				}
			}
		}

		private void _queryState()
		{
			_send("GET " + POWER_REGISTER);
			_send("GET " + MIXER_COUNT_REGISTER);
			for (ushort zone = 1; zone <= _zones; zone++)
			{
				_send(string.Format("GET {0}.PRIMARY_SRC", _zoneName(zone)));
				_send(string.Format("GET {0}.GAIN", _zoneName(zone)));
				_send(string.Format("GET {0}.MUTE", _zoneName(zone)));
			}
		}

		/// <summary>
		/// Lines other than "+register value", and zones beyond the count, are ignored.
		/// </summary>
		private void _parse(string line)
		{
			DBG.v("Received " + line);
			int space = line.IndexOf(' ');
			if (!line.StartsWith("+") || space < 0)
			{
				return;
			}
			string register = line.Substring(1, space - 1);
			string value = line.Substring(space + 1).Trim();

			if (register == POWER_REGISTER)
			{
				_powerOn = value == POWER_ON_STATE;
				_raise(PowerStatusChanged, new StringEventArgs(value));
				return;
			}
			if (register == MIXER_COUNT_REGISTER)
			{
				ushort? count = Janus.Utils.UInt16.ParseOrNull(value);
				if (count != null)
				{
					MixerCount = count.Value;
					_raise(MixCountChanged, new IntegerEventArgs(MixerCount));
				}
				return;
			}

			int dot = register.IndexOf('.');
			ushort zone = 0;
			for (ushort z = 1; z <= _zones; z++)
			{
				if (dot > 0 && register.Substring(0, dot) == _zoneName(z))
				{
					zone = z;
				}
			}
			if (zone == 0)
			{
				return;
			}
			switch (register.Substring(dot + 1))
			{
				case "PRIMARY_SRC":
					_sources[zone] = _inputNumber(value);
					_raise(AudioSwitchChanged, new OutputEventArgs(zone, _sources[zone]));
					break;
				case "GAIN":
					double gain;
					if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out gain))
					{
						ushort level = (ushort)Math.Max(0, Math.Round(gain) + GAIN_OFFSET);
						_raise(VolumeNativeChanged, new OutputEventArgs(zone, level));
					}
					break;
				case "MUTE":
					_mutes[zone] = value == "1";
					_raise(MuteChanged, new OutputEventArgs(zone, (ushort)(_mutes[zone] ? 1 : 0)));
					break;
			}
		}

		private void _raise<T>(EventHandler<T> handler, T args)
		{
			if (handler != null)
			{
				handler(this, args);
			}
		}
	}
}
