// The start program: plays the phone for the navigation program (or the app class named as the first argument).
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new ProgramHost(args.Length > 0 ? args[0] : ProgramHost.DefaultApp);
            Servers.AnalyticsServer.Received += name => Console.WriteLine("analytics: " + name);
            Console.Write(host.Start());
            string line;
            while (!host.IsClosed && (line = Console.ReadLine()) != null && line.Trim() != "quit")
                Console.Write(host.Execute(line));
            return 0;
        }
    }
}
