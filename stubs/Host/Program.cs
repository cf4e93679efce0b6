// The start program: plays the phone for the navigation program (or the app class named as the first argument).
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
            Console.Write(host.Start());
            string line;
            while (!host.IsClosed && (line = Console.ReadLine()) != null && line.Trim() != "quit")
                Console.Write(host.Execute(line));
            return 0;
        }
    }
}
