// Command line start of the stand-in account / feed / support server (see StandInServer.cs):
//   StandInServer <port> [feedFolder]
// Listens on http://127.0.0.1:<port>/ until Enter or Ctrl+C.
using System;
using System.Threading;

namespace StandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port) || port < 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: StandInServer <port> [feedFolder]");
                return 2;
            }
            StandInServer server = new StandInServer(port, args.Length > 1 ? args[1] : null);
            server.Log = Console.WriteLine;
            server.Start();
            Console.WriteLine("Stand-in server listening on " + server.BaseUrl + "/ (Enter or Ctrl+C to stop)");

            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            // Enter stops; end of input (no console) does not, so it keeps running until Ctrl+C.
            new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
            stop.Wait();

            server.Stop();
            return 0;
        }
    }
}
