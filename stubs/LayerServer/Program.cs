// Stand-in for the Layer service: starts the local server (LayerServer.exe PORT [SEED]) and runs it until Enter or until killed.
using System;
using System.IO;
using System.Threading;

namespace LayerServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            var seedPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");

            var server = new Server(seedPath);
            server.Start(port);
            Console.WriteLine($"LayerServer listening on http://127.0.0.1:{port}/ (seed {seedPath}); Enter stops it.");

            // Without a console to read (e.g. started in the background) it runs until killed.
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            server.Stop();
        }
    }
}
