// The start program: plays the phone for the navigation program (or the app class named as the first argument, launched at the address named as the second).
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new ProgramHost(args.Length > 0 ? args[0] : ProgramHost.DefaultApp);
            Console.Write(host.Start(args.Length > 1 ? args[1] : null));
            string line;
            while (!host.IsClosed && (line = Console.ReadLine()) != null && line.Trim() != "quit")
                Console.Write(host.Execute(line));
            return 0;
        }
    }
}
