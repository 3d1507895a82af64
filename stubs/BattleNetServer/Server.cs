// Stand-in for the Battle.net servers (BNCS, BNLS, realm/MCP) for tests and tries; no hash is verified.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BattleNetServer
{
    /// <summary>
    /// Runs the BNCS chat server, the BNLS server and the realm (MCP) server on 127.0.0.1, in-process or from Main.
    /// Port 0 picks a free port; BncsPort/BnlsPort/McpPort hold the real ports after Start.
    /// </summary>
    public sealed class Server
    {
        private readonly List<Socket> connections = new List<Socket>();
        private TcpListener bncsListener;
        private TcpListener bnlsListener;
        private TcpListener mcpListener;
        private Timer keepAliveTimer;

        public Server(int bncsPort = 6112, int bnlsPort = 9367, int mcpPort = 6113)
        {
            BncsPort = bncsPort;
            BnlsPort = bnlsPort;
            McpPort = mcpPort;
            Chat = new Chat(this);
        }

        /// <summary>The listening ports (the chosen ones after Start when 0 was asked for).</summary>
        public int BncsPort { get; private set; }
        public int BnlsPort { get; private set; }
        public int McpPort { get; private set; }

        /// <summary>What the server received and sent; lock the list while reading it, or use GetLog.</summary>
        public List<string> Log { get; } = new List<string>();

        /// <summary>Also print each log line to stdout (default true).</summary>
        public bool WriteToConsole { get; set; } = true;

        /// <summary>Send a SID_WARDEN request to each client that logs on (the -warden option).</summary>
        public bool Warden { get; set; }

        internal Chat Chat { get; }

        /// <summary>A copy of Log, taken under its lock.</summary>
        public string[] GetLog()
        {
            lock (Log)
            {
                return Log.ToArray();
            }
        }

        public void Start()
        {
            bncsListener = Listen(BncsPort, socket => new BncsClient(this, socket));
            bnlsListener = Listen(BnlsPort, socket => new BnlsConnection(this, socket));
            mcpListener = Listen(McpPort, socket => new RealmConnection(this, socket));
            BncsPort = ((IPEndPoint)bncsListener.LocalEndpoint).Port;
            BnlsPort = ((IPEndPoint)bnlsListener.LocalEndpoint).Port;
            McpPort = ((IPEndPoint)mcpListener.LocalEndpoint).Port;
            keepAliveTimer = new Timer(state => Chat.SendKeepAlive(), null, 60000, 60000);
            AddLog("LISTEN BNCS 127.0.0.1:" + BncsPort + " BNLS 127.0.0.1:" + BnlsPort + " MCP 127.0.0.1:" + McpPort);
        }

        public void Stop()
        {
            keepAliveTimer?.Dispose();
            bncsListener?.Stop();
            bnlsListener?.Stop();
            mcpListener?.Stop();
            lock (connections)
            {
                connections.ForEach(socket => socket.Close());
                connections.Clear();
            }
        }

        internal void AddLog(string line)
        {
            lock (Log)
            {
                Log.Add(line);
                if (WriteToConsole)
                {
                    Console.WriteLine(line);
                    Console.Out.Flush();
                }
            }
        }

        /// <summary>Listens on the port and serves each connection on its own thread.</summary>
        private TcpListener Listen(int port, Func<Socket, Connection> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            StartThread(() => AcceptLoop(listener, serve));
            return listener;
        }

        private void AcceptLoop(TcpListener listener, Func<Socket, Connection> serve)
        {
            try
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    socket.NoDelay = true;
                    socket.SendTimeout = 5000;
                    lock (connections)
                    {
                        connections.Add(socket);
                    }
                    StartThread(() =>
                    {
                        serve(socket).Run();
                        lock (connections)
                        {
                            connections.Remove(socket);
                        }
                    });
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // Stopped.
            }
        }

        private static void StartThread(ThreadStart body) => new Thread(body) { IsBackground = true }.Start();

        public static void Main(string[] args)
        {
            bool warden = args.Contains("-warden");
            args = args.Where(a => a != "-warden").ToArray();
            int bncsPort = args.Length > 0 ? int.Parse(args[0]) : 6112;
            int bnlsPort = args.Length > 1 ? int.Parse(args[1]) : 9367;
            int mcpPort = args.Length > 2 ? int.Parse(args[2]) : 6113;
            var server = new Server(bncsPort, bnlsPort, mcpPort) { Warden = warden };
            server.Start();
            Console.WriteLine("READY");
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
