// Stands in for Maestro: starts the stand-in server and prints what it receives until stopped.
using System;
using System.Threading;

namespace MaestroStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            var server = new MaestroServer(args);
            server.CommandReceived += command => Console.WriteLine("command: " + command);
            server.Start();
            Console.WriteLine("Maestro stand-in listening on port " + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
