using System;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace AsgardQueueSharingSystem
{
    /// <summary>
    /// The link to the queue sharing server. The bot logs in with the password, which names the group
    /// of bots sharing one queue; the master sends its queued lines and clear-queues to the server, and
    /// every bot queues the lines the server hands it. A packet is byte 0xFF, byte AsgardPacketId,
    /// Int16 length of the whole packet (so LenStart is 2), then the body: null-terminated strings, or
    /// for Master one byte, 1 when this bot is the master now.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Port used when the server is given without ":port".
        /// </summary>
        public const int DefaultPort = 6200;

        private readonly Main _main;

        public Client(Main main)
        {
            _main = main;
            MClient = new SocketClient { LenStart = 2 };
            MClient.EventClientConnected += sock =>
            {
                IsConnected = true;
                Master = false;
                Send(AsgardPacketId.Login, _main.Password, _main.Host.Client.CurrentChannel);
                Tell("Connected to queue server: " + _main.Server);
            };
            MClient.EventClientDisconnected += sock =>
            {
                if (!IsConnected)
                    return;
                IsConnected = false;
                Master = false;
                Tell("Disconnected from queue server: " + _main.Server);
            };
            MClient.EventSocketError += ex => Tell("Queue server error: " + ex.Message);
            MClient.EventError += ex =>
            {
                if (IsConnected)
                    Tell("Queue server error: " + ex.Message);
            };
            MClient.EventTimerElapsed += () => Send(AsgardPacketId.KeepAlive);
            MClient.EventDataReceived += DataReceived;
        }

        public SocketClient MClient { get; private set; }
        public bool IsConnected { get; private set; }
        public bool Master { get; private set; }

        /// <summary>
        /// Connects to Main.Server, "host" or "host:port".
        /// </summary>
        public void Connect()
        {
            string[] server = (_main.Server ?? String.Empty).Split(':');
            int port;
            if (server.Length < 2 || !int.TryParse(server[1], out port))
                port = DefaultPort;
            MClient.Connect(server[0], port);
        }

        /// <summary>
        /// Logs in again, telling the server the bot's current channel.
        /// </summary>
        public void ChannelUpdate()
        {
            Send(AsgardPacketId.Login, _main.Password, _main.Host.Client.CurrentChannel);
        }

        public void SetMaster()
        {
            Send(AsgardPacketId.Master);
        }

        public void SendMessage(string message)
        {
            Send(AsgardPacketId.Message, message);
        }

        public void SendClearQueue()
        {
            Send(AsgardPacketId.ClearQueue);
        }

        private void DataReceived(Socket sck, byte[] data)
        {
            // SocketClient also passes on runs of three bytes or fewer that are not whole packets.
            if (data.Length < 4 || data[0] != 0xFF)
                return;
            switch ((AsgardPacketId)data[1])
            {
                case AsgardPacketId.Message:
                    _main.MyQ.FromServer(Encoding.UTF8.GetString(data, 4, data.Length - 4).TrimEnd('\0'));
                    break;
                case AsgardPacketId.Master:
                    Master = data.Length > 4 && data[4] == 1;
                    Tell(Master ? "This bot is now the queue master." : "Another bot is now the queue master.");
                    break;
                case AsgardPacketId.ClearQueue:
                    _main.MyQ.Cq();
                    break;
                case AsgardPacketId.MaxConnectionsReached:
                    MClient.Disconnect();
                    Tell("The queue server is full (max connections reached).");
                    break;
            }
        }

        private void Send(AsgardPacketId id, params string[] strings)
        {
            if (!IsConnected)
                return;
            byte[] body = Encoding.UTF8.GetBytes(string.Concat(strings.Select(s => s + "\0")));
            var packet = new byte[body.Length + 4];
            packet[0] = 0xFF;
            packet[1] = (byte)id;
            BitConverter.GetBytes((short)packet.Length).CopyTo(packet, 2);
            body.CopyTo(packet, 4);
            try
            {
                MClient.Sck.Send(packet);
            }
            catch (Exception ex)
            {
                Tell("Queue server error: " + ex.Message);
            }
        }

        /// <summary>
        /// Replies to the user and place of the last queue command, or in the bot's window when none.
        /// </summary>
        private void Tell(string message)
        {
            if (_main.lastUser != null)
                _main.Host.Respond(_main.lastUser, message, _main.CommandLocation);
            else
                _main.Host.AddChat(Color.Gold, message);
        }
    }
}
