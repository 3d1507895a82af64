using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Tests
{
    /// <summary>
    /// Starts the stand-in Battle.net server once for the tests, on free loopback ports.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public readonly BattleNetServer.Server Server = new BattleNetServer.Server(0, 0, 0) { WriteToConsole = false };

        public ServerFixture()
        {
            Server.Start();
        }

        public ConnectionSettings Profile(string name, BattleNetGame game = BattleNetGame.STAR, string channel = "Asgard")
        {
            return new ConnectionSettings
            {
                username = name,
                password = "secret",
                homechannel = channel,
                bnet_server = "127.0.0.1",
                bnet_port = Server.BncsPort,
                bnls_server = "127.0.0.1",
                bnls_port = Server.BnlsPort,
                client = game,
                // One key per account, since the server refuses a key that is already in use.
                cdkey1 = (1000000000000 + (uint)name.GetHashCode()).ToString(),
                cdkey2 = "KEY" + name.ToUpper(),
                connectiontype = ConnectionType.BNLS,
            };
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// A client with its events recorded as lines such as "Talk alice: hi", "Logon LoginSuccess"
    /// or "Socket BNET Disconnected", which a test waits for.
    /// </summary>
    public sealed class ChatClient : IDisposable
    {
        public readonly BattleNetClient Client;
        public readonly List<string> Lines = new List<string>();

        public ChatClient(ConnectionSettings settings)
        {
            Client = new BattleNetClient(settings);
            Client.HandleBattleNetChatEvents += (evt, o) =>
            {
                string who = o[0] is UserItem ? ((UserItem)o[0]).User.Name : o[0] is BattleNetFormatUser ? ((BattleNetFormatUser)o[0]).Name : "";
                Add(string.Format("{0} {1}: {2}", evt, who, o[3]));
            };
            Client.HandleBattleNetLogonEvents += (user, evt, info) => Add("Logon " + evt);
            Client.HandleSocketEvent += (sck, evt, user, message) => Add(string.Format("Socket {0} {1}", sck, evt));
        }

        void Add(string line)
        {
            lock (Lines)
                Lines.Add(line);
        }

        public bool Has(string line)
        {
            lock (Lines)
                return Lines.Contains(line);
        }

        /// <summary>
        /// Waits up to ten seconds for the line and fails with what was seen when it does not come.
        /// </summary>
        public void WaitFor(string line)
        {
            for (int i = 0; i < 200 && !Has(line); i++)
                Thread.Sleep(50);
            if (!Has(line))
                lock (Lines)
                    throw new Xunit.Sdk.XunitException("Did not see \"" + line + "\" in:\n" + string.Join("\n", Lines));
        }

        /// <summary>
        /// Accepts every clan invitation and clan creation invitation, as the invitation window
        /// does on Accept.
        /// </summary>
        public ChatClient AcceptClanInvitations()
        {
            Client.HandleBattleNetClanEvents += (evt, o) =>
            {
                var answer = new MBNCSUtil.DataBuffer();
                if (evt == BattleNetPacketID.SID_CLANCREATIONINVITATION)
                {
                    var args = (BattleNetClanCreationArgs)o[0];
                    answer.InsertInt32(args.Cookie);
                    answer.InsertInt32(args.Clantag);
                    answer.InsertCString(args.Inviter);
                }
                else if (evt == BattleNetPacketID.SID_CLANINVITATIONRESPONSE)
                {
                    answer.InsertInt32((int)o[1]);
                    answer.InsertInt32((int)o[2]);
                    answer.InsertCString((string)o[4]);
                }
                else
                    return;
                answer.InsertByte(0x06);
                Client.SendBnetPacket(evt, answer);
            };
            return this;
        }

        public ChatClient Connect(string channel = "Asgard")
        {
            Client.Connect();
            WaitFor("ChannelJoined : " + channel);
            return this;
        }

        public void Dispose()
        {
            Client.Disconnect();
        }
    }
}
