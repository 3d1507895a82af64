// Stand-in for the queue-sharing server of the AsgardQueueSharingSystem plugin (an outside program that can't be had): bots log in
// with a password that names their group, one bot of the group is its master, and each line the master
// sends is handed to the group's bots in turn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QueueServer
{
    /// <summary>
    /// Serves the plugin's packets on 127.0.0.1, in-process or from Main: byte 0xFF, byte id
    /// (KeepAlive 0, Login 1, Message 2, Master 3, ClearQueue 4, MaxConnectionsReached 5), Int16 length
    /// of the whole packet, then the body (null-terminated UTF-8 strings; Master carries one byte, 1 for
    /// the bot that is the master now). Port 0 picks a free port; Port holds it after Start.
    /// </summary>
    public sealed class Server
    {
        private sealed class Member
        {
            public Socket Socket;
            public string Name;
            public string Group;
        }

        private readonly List<Member> members = new List<Member>();
        private readonly Dictionary<string, Member> masters = new Dictionary<string, Member>();
        private readonly Dictionary<string, int> turns = new Dictionary<string, int>();
        private TcpListener listener;

        public Server(int port = 6200, int maxConnections = 50)
        {
            Port = port;
            MaxConnections = maxConnections;
        }

        public int Port { get; private set; }

        /// <summary>Connections past this many are sent MaxConnectionsReached and closed.</summary>
        public int MaxConnections { get; set; }

        /// <summary>What the server received and sent; use GetLog to read it.</summary>
        public List<string> Log { get; } = new List<string>();

        /// <summary>Also print each log line to stdout (default true).</summary>
        public bool WriteToConsole { get; set; } = true;

        public string[] GetLog()
        {
            lock (Log)
                return Log.ToArray();
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            AddLog("LISTEN 127.0.0.1:" + Port);
        }

        public void Stop()
        {
            listener?.Stop();
            lock (members)
                members.ForEach(m => m.Socket.Close());
        }

        private void AddLog(string line)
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

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var member = new Member { Socket = listener.AcceptSocket() };
                    member.Name = member.Socket.RemoteEndPoint.ToString();
                    lock (members)
                    {
                        if (members.Count >= MaxConnections)
                        {
                            AddLog("REFUSE " + member.Name);
                            Send(member, 5, new byte[0]);
                            member.Socket.Close();
                            continue;
                        }
                        members.Add(member);
                    }
                    AddLog("CONNECT " + member.Name);
                    new Thread(() => Serve(member)) { IsBackground = true }.Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // Stopped.
            }
        }

        private void Serve(Member member)
        {
            try
            {
                var stream = new NetworkStream(member.Socket);
                while (true)
                {
                    byte[] header = Read(stream, 4);
                    if (header[0] != 0xFF || BitConverter.ToInt16(header, 2) < 4)
                        break;
                    byte[] body = Read(stream, BitConverter.ToInt16(header, 2) - 4);
                    string[] strings = Encoding.UTF8.GetString(body).Split('\0');
                    lock (members)
                        Handle(member, header[1], strings);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
            }
            lock (members)
            {
                members.Remove(member);
                if (member.Group != null && masters.TryGetValue(member.Group, out Member master) && master == member)
                    masters.Remove(member.Group);
            }
            member.Socket.Close();
            AddLog("CLOSE " + member.Name);
        }

        private void Handle(Member member, byte id, string[] body)
        {
            Member master = null;
            if (member.Group != null)
                masters.TryGetValue(member.Group, out master);
            var group = members.Where(m => m.Group != null && m.Group == member.Group).ToList();
            switch (id)
            {
                case 0:
                    Send(member, 0, new byte[0]);
                    break;
                case 1:
                    // A repeated login (the plugin sends one when its channel changes) moves the bot
                    // to the group its password names.
                    if (master == member && member.Group != body[0])
                        masters.Remove(member.Group);
                    member.Group = body[0];
                    AddLog("LOGIN " + member.Name + " group " + member.Group + " channel " + (body.Length > 1 ? body[1] : ""));
                    break;
                case 2:
                    if (master != member || group.Count == 0)
                    {
                        AddLog("IGNORE " + member.Name + ": " + body[0]);
                        break;
                    }
                    turns.TryGetValue(member.Group, out int turn);
                    Member next = group[turn % group.Count];
                    turns[member.Group] = turn + 1;
                    AddLog("MESSAGE " + member.Name + " -> " + next.Name + ": " + body[0]);
                    Send(next, 2, Encoding.UTF8.GetBytes(body[0] + "\0"));
                    break;
                case 3:
                    if (member.Group == null)
                        break;
                    masters[member.Group] = member;
                    AddLog("MASTER " + member.Name + " group " + member.Group);
                    group.ForEach(m => Send(m, 3, new[] { (byte)(m == member ? 1 : 0) }));
                    break;
                case 4:
                    if (master != member)
                        break;
                    AddLog("CLEARQUEUE " + member.Name + " group " + member.Group);
                    group.ForEach(m => Send(m, 4, new byte[0]));
                    break;
            }
        }

        private static void Send(Member member, byte id, byte[] body)
        {
            var packet = new byte[body.Length + 4];
            packet[0] = 0xFF;
            packet[1] = id;
            BitConverter.GetBytes((short)packet.Length).CopyTo(packet, 2);
            body.CopyTo(packet, 4);
            try
            {
                member.Socket.Send(packet);
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
            }
        }

        private static byte[] Read(Stream stream, int count)
        {
            var data = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(data, read, count - read)) == 0)
                    throw new IOException("closed");
            return data;
        }

        public static void Main(string[] args)
        {
            var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 6200, args.Length > 1 ? int.Parse(args[1]) : 50);
            server.Start();
            Console.WriteLine("READY");
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
