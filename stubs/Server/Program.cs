// Stand-in server entry point: `Server PORT` serves the OpenAI API and time API stand-ins on 127.0.0.1:PORT until killed.
using System;
using System.Threading;

namespace StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new StandInServer();
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("listening on " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
