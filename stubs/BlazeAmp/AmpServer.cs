// Stand-in for the amplifier (a device, not rebuilt): listens on 127.0.0.1, keeps the power state,
// 4 zones (source, gain, mute) and a mixer count, answers every command from that state, pushes
// each change to every client, and prints each line it receives.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BlazeAmp
{
    public class AmpServer : IDisposable
    {
        const string Power = "SYSTEM.STATUS.STATE", Mixers = "SYSTEM.MIXER_COUNT";
        const int MinGain = -100, MaxGain = 0;

        readonly Dictionary<string, string> _state = new Dictionary<string, string>();
        readonly List<StreamWriter> _clients = new List<StreamWriter>();
        TcpListener _listener;

        public AmpServer(int mixers)
        {
            _state[Power] = "STANDBY";
            _state[Mixers] = mixers.ToString();
            foreach (char zone in "ABCD")
            {
                _state["ZONE-" + zone + ".PRIMARY_SRC"] = "NONE";
                _state["ZONE-" + zone + ".GAIN"] = "-40";
                _state["ZONE-" + zone + ".MUTE"] = "0";
            }
        }

        public int ClientCount { get { lock (_state) return _clients.Count; } }

        public string Get(string register) { lock (_state) return _state[register]; }

        /// <summary>Starts listening; port 0 takes a free one. Returns the port.</summary>
        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(_accept) { IsBackground = true }.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        /// <summary>Changes a register as the amp's own panel would, and pushes it.</summary>
        public void Set(string register, string value)
        {
            lock (_state)
            {
                _state[register] = value;
                _push(register);
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_state)
            {
                foreach (StreamWriter client in _clients) client.BaseStream.Dispose();
                _clients.Clear();
            }
        }

        void _accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => _serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // stopped
        }

        void _serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
            lock (_state) _clients.Add(writer);
            try
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine("amp < " + line);
                    lock (_state)
                    {
                        try { _handle(line.Trim().Split(' '), writer); }
                        catch (FormatException) { writer.WriteLine("-ERR bad value in " + line); }
                    }
                }
            }
            catch (Exception) { } // closed
            lock (_state) _clients.Remove(writer);
            client.Close();
        }

        void _handle(string[] words, StreamWriter sender)
        {
            string command = words[0], register = words.Length > 1 ? words[1] : "";
            if (command == "POWER_ON" || command == "POWER_OFF")
            {
                _state[Power] = command == "POWER_ON" ? "ON" : "STANDBY";
                _push(Power);
            }
            else if (!_state.ContainsKey(register))
            {
                sender.WriteLine("-ERR unknown register " + register);
            }
            else if (command == "GET")
            {
                sender.WriteLine("+" + register + " " + _state[register]);
            }
            else if (command == "SET" && words.Length > 2)
            {
                _state[register] = register.EndsWith(".GAIN") ? _gain(words[2], 0) : words[2];
                _push(register);
            }
            else if ((command == "INC" || command == "DEC") && register.EndsWith(".GAIN") && words.Length > 2
                     && int.TryParse(words[2], out int step))
            {
                _state[register] = _gain(_state[register], command == "INC" ? step : -step);
                _push(register);
            }
            else
            {
                sender.WriteLine("-ERR " + string.Join(" ", words));
            }
        }

        static string _gain(string value, int step)
        {
            return Math.Clamp((int)Math.Round(double.Parse(value)) + step, MinGain, MaxGain).ToString();
        }

        void _push(string register)
        {
            foreach (StreamWriter client in _clients.ToArray())
            {
                try { client.WriteLine("+" + register + " " + _state[register]); }
                catch (Exception) { } // that client is going
            }
        }
    }
}
