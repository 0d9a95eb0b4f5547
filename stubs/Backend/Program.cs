// Stand-in for the app's web backend, run on its own:
//   dotnet run --project stubs/Backend -- [port] [seed.json]
// Prints the base URL for DatabaseConnection and serves until Ctrl+C.
using System;
using System.Threading;

namespace Backend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            string seedPath = args.Length > 1 ? args[1] : null;
            using (BackendServer server = new BackendServer(port, seedPath))
            using (ManualResetEventSlim stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                server.Start();
                Console.WriteLine(server.BaseUrl);
                stop.Wait();
            }
        }
    }
}
