// Stand-in for the app's catalogue web service: serves a data folder on a loopback port until the
// process is stopped, logging each request on standard output. Usage: CatalogServer PORT DATAFOLDER
using System;
using System.Threading;

namespace CatalogServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: CatalogServer PORT DATAFOLDER");
                return 2;
            }
            Server server = Server.Start(int.Parse(args[0]), args[1], Console.Out);
            Console.WriteLine("listening on http://127.0.0.1:" + server.Port + "/, serving " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
