using System;
using System.Net;
using System.Net.Sockets;
using StandIn.Server;

namespace AlsaLix.Head
{
    /// <summary>
    /// dotnet run --project head [-- --server http://127.0.0.1:N | --port N]
    /// Without --server it starts the stand-in server in this process (on --port, or a free port).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string server = null;
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--server") server = args[i + 1];
                else if (args[i] == "--port") port = int.Parse(args[i + 1]);
            }
            if (server == null)
            {
                if (port == 0)
                {
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                }
                StandInServer.Start(port);
                server = "http://127.0.0.1:" + port;
            }
            Console.WriteLine("AlsaLix en el teléfono de prueba, servidor " + server + ". Órdenes: tap, type, pick, back, menu, quit.");
            Phone.Start(new Uri(server)).RunConsole(Console.In, Console.Out);
            return 0;
        }
    }
}
