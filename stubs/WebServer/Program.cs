// Stand-in for the Teldelix web API (its PHP server can't be had here): runs TeldelixWebServer until Ctrl+C or the process is stopped.
using System;
using System.Threading;

namespace WebServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using TeldelixWebServer server = new TeldelixWebServer(args.Length > 1 ? args[1] : null);
            server.Start(port);
            Console.WriteLine($"Teldelix web API stand-in listening at {server.url} (ends with Ctrl+C)");

            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, eventArgs) =>
            {
                eventArgs.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, eventArgs) => stop.Set();
            stop.Wait();
        }
    }
}
