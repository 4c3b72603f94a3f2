// The host's part: creates a driver as the control system does, calls Initialize(IPAddress, port),
// then makes the host's calls from lines typed on standard input.
//   dotnet run --project example -- switcher|gateway <ip> <port>
using Crestron.SimplSharp;
using Janus.Crestron.Blaze.PowerZone_4_Zone_Dante.IP;
using Janus.Crestron.Blaze.PowerZone_MixInputs;
using PlatformSolution;

static class Program
{
    /// <summary>
    /// Returns 2 for a wrong argument count or mode, and 0 once the chosen loop ends. An address or
    /// port that does not parse throws from IPAddress.Parse or int.Parse instead.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length != 3 || (args[0] != "switcher" && args[0] != "gateway"))
        {
            Console.WriteLine("usage: switcher|gateway <ip> <port>");
            return 2;
        }
        IPAddress ip = IPAddress.Parse(args[1]);
        int port = int.Parse(args[2]);
        if (args[0] == "switcher")
        {
            RunSwitcher(ip, port);
        }
        else
        {
            RunGateway(ip, port);
        }
        return 0;
    }

    static void RunSwitcher(IPAddress ip, int port)
    {
        var switcher = new AVSwitch_Blaze_PowerZone_4_Zone_Dante_IP();
        switcher.Initialize(ip, port);
        // Remembers the direction of the last up or down, so a later "stop" releases the same
        // ramp. It starts true, so a stop before any press releases the up ramp.
        bool rampingUp = true;
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // Splits into at most three words, and the third keeps any spaces: "route 3 zone 2"
            // gives route, 3 and "zone 2". An empty line gives one empty word and falls to the
            // default case.
            string[] w = line.Trim().Split(' ', 3);
            string arg = w.Length > 1 ? w[1] : "";
            switch (w[0])
            {
                case "power" when arg == "on": switcher.PowerOn(); break;
                case "power" when arg == "off": switcher.PowerOff(); break;
                case "power" when arg == "toggle": switcher.PowerToggle(); break;
                // A source of "-" is passed on as the empty string.
                case "route" when w.Length == 3: switcher.RouteAudioInput(arg == "-" ? "" : arg, w[2]); break;
                case "volume" when w.Length == 3: switcher.SetExtenderVolume(arg, uint.Parse(w[2])); break;
                case "up": rampingUp = true; switcher.PressExtenderVolumeUp(arg); break;
                case "down": rampingUp = false; switcher.PressExtenderVolumeDown(arg); break;
                // These two cases must stay in this order. The guarded one is tried first, and the
                // unguarded one below catches every other stop.
                case "stop" when rampingUp: switcher.ReleaseExtenderVolumeUp(arg); break;
                case "stop": switcher.ReleaseExtenderVolumeDown(arg); break;
                // A mute line with fewer than three words, or with a state other than on, off or
                // toggle, matches none of these and is echoed as unknown.
                case "mute" when w.Length == 3 && w[2] == "on": switcher.ExtenderMuteOn(arg); break;
                case "mute" when w.Length == 3 && w[2] == "off": switcher.ExtenderMuteOff(arg); break;
                case "mute" when w.Length == 3 && w[2] == "toggle": switcher.ExtenderMuteToggle(arg); break;
                // Reads the value from the whole trimmed line rather than the split words, so
                // "support call the desk" stores "call the desk" intact instead of only "call".
                case "support": switcher.SetUserAttribute("Support", line.Trim().Substring("support".Length).Trim()); break;
                case "status":
                    Console.WriteLine("connected " + switcher.Connected);
                    Console.WriteLine("power " + switcher.PowerIsOn);
                    foreach (var output in switcher.Outputs)
                    {
                        // A null source id prints as "-".
                        Console.WriteLine("{0} source={1} volume={2} muted={3}", output.Id, output.AudioSourceExtenderId ?? "-", output.Volume, output.Muted);
                    }
                    break;
                default: Console.WriteLine("? " + line); break;
            }
        }
        switcher.Dispose();
    }

    static void RunGateway(IPAddress ip, int port)
    {
        var gateway = new Platform_Blaze_PowerZone_MixInputs_IP();
        gateway.Initialize(ip, port);
        // The cast throws InvalidCastException if Protocol is not a PlatformProtocol.
        var protocol = (PlatformProtocol)gateway.Protocol;
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string command = line.Trim().Split(' ')[0];
            if (command == "devices")
            {
                // Holding the monitor of the Devices object keeps any code that locks the same
                // object from changing it while it is being listed.
                lock (protocol.Devices)
                {
                    foreach (var device in protocol.Devices)
                    {
                        Console.WriteLine("{0} {1} connected={2}", device.Id, device.Name, protocol.PairedDevices[device.Id].Connected);
                    }
                }
            }
            else if (command == "debug") protocol.ConsoleCommand(line.Trim());
            else if (command == "disconnect") protocol.Disconnect();
            else Console.WriteLine("? " + line);
        }
        // Reached on "quit" or at end of input, as in RunSwitcher.
        gateway.Dispose();
    }
}
