// Stand-in of the app's web API (sign-in, profile, courses and purchases, leaderboard, files): not the
// real service. `dotnet run --project stubs/ApiServer -- --port 5077 --files DIR`.
using System;
using System.Threading;

namespace ApiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5077;
            string files = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--files") files = args[i + 1];
                else throw new ArgumentException("unknown argument " + args[i]);
            }
            using (var api = Api.Start(port, files))
            {
                Console.WriteLine("API stand-in on " + api.Url + (files == null ? "" : ", files from " + files));
                var quit = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
                quit.Wait();
            }
        }
    }
}
