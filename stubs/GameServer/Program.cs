// Stand-in for the games' server: listens on loopback, one port a game, and answers each
// client from its own World. Usage: GameServer [game1Port] [game2Port] [dataFile]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int[] ports = { args.Length > 0 ? int.Parse(args[0]) : 14441, args.Length > 1 ? int.Parse(args[1]) : 14442 };
            string data = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "data.json");
            for (int game = 0; game < 2; game++) Listen(new World(data, game == 1), ports[game], "Game" + (game + 1));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Starts listening on 127.0.0.1:port and serves each client on its own thread.</summary>
        public static TcpListener Listen(World world, int port, string name)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine(name + " server on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            List<TcpClient> clients = new List<TcpClient>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        lock (clients) clients.Add(client);
                        new Thread(() => Serve(world, client)) { IsBackground = true }.Start();
                    }
                }
                // A stopped listener ends its clients' connections too.
                catch (Exception) { lock (clients) foreach (TcpClient client in clients) client.Close(); }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Serve(World world, TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    foreach (Message reply in world.Welcome()) reply.write(stream);
                    while (true)
                        foreach (Message reply in world.Handle(Message.read(stream))) reply.write(stream);
                }
                catch (Exception) { }
            }
        }
    }
}
