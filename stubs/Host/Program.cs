// The start program: plays the phone for the navigation program (or the app class named as the first argument, launched at the address named as the second).
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The outside hosts the code names are served by the replacement servers behind a loopback proxy (see README.md).
            using var proxy = Servers.LoopbackProxy.StartFromSettings();
            var host = new ProgramHost(args.Length > 0 ? args[0] : ProgramHost.DefaultApp);
            Servers.AnalyticsServer.Received += name => Console.WriteLine("analytics: " + name);
            Console.Write(host.Start(args.Length > 1 ? args[1] : null));
            string line;
            while (!host.IsClosed && (line = Console.ReadLine()) != null && line.Trim() != "quit")
                Console.Write(host.Execute(line));
            return 0;
        }
    }
}
