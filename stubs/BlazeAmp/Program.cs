// Stand-in for the amplifier: dotnet run --project stubs/BlazeAmp -- <port> [mixers]
// A line "mixers N" typed here changes the mixer count and pushes it.
namespace BlazeAmp
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            using AmpServer amp = new AmpServer(args.Length > 1 ? int.Parse(args[1]) : 2);
            amp.Start(port);
            Console.WriteLine("amp listening on 127.0.0.1:" + port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ');
                if (words.Length == 2 && words[0] == "mixers" && int.TryParse(words[1], out int mixers))
                {
                    amp.Set("SYSTEM.MIXER_COUNT", mixers.ToString());
                }
            }
            Thread.Sleep(Timeout.Infinite); // no console: run until killed
        }
    }
}
