using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Asgard3.Core.Plugin;
using MBNCSUtil;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// The GatewayConnector plugin in the console program: raw TCP clients reach the bot's channel through it.
    /// </summary>
    [Collection("server")]
    public class GatewayTests
    {
        readonly ServerFixture server;

        public GatewayTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Loads the bot with the plugin listening on a free port (settings in the profile, read by the plugin as it loads),
        /// puts another account in the channel and logs the bot on; the plugin starts its server when the bot enters chat.
        /// </summary>
        static IPlugin Start(ConsoleHost host, out int port)
        {
            // Port 0 has the OS pick a free port. The listener is stopped again so the plugin can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var variables = host.Bot.Pro.PluginVariables;
            // Set before ReloadPlugins, because the plugin reads its settings as it loads.
            variables.AddVariable("Gateway Connector", "ServerPort", port);
            variables.AddVariable("Gateway Connector", "AutoListen", true);
            variables.AddVariable("Gateway Connector", "PacketLogging", true);
            host.Bot.ReloadPlugins();
            host.Bot.Con.Connect();
            // Exactly one plugin is loaded, the gateway.
            return host.Bot.Plugins.Single();
        }

        [Fact]
        public void TextClientSeesTheChannelAndTalksThroughTheBotWithPacketsLoggedAndShown()
        {
            using (var host = new ConsoleHost(server.Profile("gwbot", channel: "GateRoom"), new[] { "GatewayConnector.dll" }))
            using (var other = new ChatClient(server.Profile("gwother", channel: "GateRoom")).Connect("GateRoom"))
            {
                int port;
                var plugin = Start(host, out port);
                other.WaitFor("Join gwbot: RATS");

                // The debug window, opened from the plugin's menu, as the Windows Forms program shows it.
                plugin.GetType().GetMethod("MenuEventHandler").Invoke(plugin, new object[] { new ToolStripMenuItem { Name = "GatewayConnector_Debug" }, EventArgs.Empty });
                var window = (Form)plugin.GetType().GetProperty("DebugForm1").GetValue(plugin);
                window.Show();

                using (var text = new RawClient(port))
                {
                    // The first byte picks the protocol: 3 for this text client, and 1 for the
                    // binary client below.
                    text.Send(3);
                    text.WaitText("Enter your login name and password.");
                    // Any login name is taken; the gateway answers with the bot's name.
                    text.Line("someone");
                    text.WaitText("Username: gwbot");
                    // The password is the bot's account's.
                    text.Line("wrong");
                    text.WaitText("Login incorrect.");
                    // A refused password must not let the client into the channel.
                    Assert.DoesNotContain("1007 CHANNEL", text.Text);
                    text.Line("someone");
                    text.Line("secret");
                    text.WaitText("1007 CHANNEL \"GateRoom\"");
                    text.WaitText("1001 USER gwother 0002 [STAR]");
                    text.WaitText("1001 USER gwbot");

                    other.Client.EnqueueMessage("hello gateway");
                    text.WaitText("1005 TALK gwother 0002 \"hello gateway\"");
                    text.Line("hi from text");
                    other.WaitFor("Talk gwbot: hi from text");
                }

                // The plugin logs each bot's gateway traffic under
                // Logs/Plugins/GatewayConnection/<bot name>.
                string log = File.ReadAllText(Path.Combine(host.Folder, "Logs", "Plugins", "GatewayConnection", "gwbot", "0.log"));
                Assert.Contains("Client -> Gateway 0", log);
                Assert.Contains("Gateway -> client 0", log);
                Assert.Contains("hi from text", log.Replace(Environment.NewLine, ""));

                var box = window.Controls.OfType<TextBox>().Single();
                // DoEvents lets the window process its updates; the wait is up to 100 × 50 ms = 5
                // s.
                for (int i = 0; i < 100 && !box.Text.Contains("Client -> Gateway 0"); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                Assert.Contains("Client -> Gateway 0", box.Text);
                Assert.Contains("1005 TALK gwother", box.Text);
                window.Close();
            }
        }

        [Fact]
        public void BinaryClientLogsOnThroughTheGatewayEntersChatAndTalks()
        {
            using (var host = new ConsoleHost(server.Profile("gwbinbot", channel: "GateBin"), new[] { "GatewayConnector.dll" }))
            using (var other = new ChatClient(server.Profile("gwbinother", channel: "GateBin")).Connect("GateBin"))
            {
                int port;
                Start(host, out port);
                other.WaitFor("Join gwbinbot: RATS");

                using (var bin = new RawClient(port))
                {
                    // The protocol byte and the first packet come in one segment.
                    // SID_CLIENTID is answered with its own id (the first commit answered it as 0x50).
                    bin.Send(new byte[] { 1 }.Concat(Bncs(0x05, new DataBuffer())).ToArray());
                    bin.WaitPacket(0x05);
                    var info = new DataBuffer();
                    info.InsertInt32(0);
                    info.InsertByteArray(Encoding.ASCII.GetBytes("68XIRATS"));
                    info.InsertInt32(0xD3);
                    // The answer is checked only for the version-check file name it carries.
                    bin.Send(Bncs(0x50, info));
                    Assert.Contains("IX86ver0.mpq", Encoding.ASCII.GetString(bin.WaitPacket(0x50)));

                    var check = new DataBuffer();
                    check.InsertInt32(0);
                    check.InsertInt32(0);
                    // A packet split over two reads.
                    bin.Send(Bncs(0x51, check).Take(6).ToArray());
                    bin.Send(Bncs(0x51, check).Skip(6).ToArray());
                    // Offset 4 is the first Int32 after the 4-byte header, the result, which is
                    // expected to be 0.
                    Assert.Equal(0, BitConverter.ToInt32(bin.WaitPacket(0x51), 4));

                    // A wrong password hash is refused, and chat waits for a logon.
                    var wrong = new DataBuffer();
                    // Client token 1, server token 2 and a 20-byte all-zero hash. For
                    // SID_LOGONRESPONSE (0x29) a result of 0 means the logon failed.
                    wrong.InsertInt32(1);
                    wrong.InsertInt32(2);
                    wrong.InsertByteArray(new byte[20]);
                    wrong.InsertCString("someone");
                    bin.Send(Bncs(0x29, wrong));
                    Assert.Equal(0, BitConverter.ToInt32(bin.WaitPacket(0x29), 4));
                    var early = new DataBuffer();
                    early.InsertCString("said before logon");
                    // Sent before any logon; the end of the test checks that it never reached the
                    // channel.
                    bin.Send(Bncs(0x0E, early));

                    var logon = new DataBuffer();
                    logon.InsertInt32(1);
                    logon.InsertInt32(2);
                    // The tokens match those in the packet, 1 and 2. For SID_LOGONRESPONSE2 (0x3A)
                    // a result of 0 means success.
                    logon.InsertByteArray(OldAuth.DoubleHashPassword(Encoding.ASCII.GetBytes("secret"), 1, 2));
                    logon.InsertCString("someone");
                    bin.Send(Bncs(0x3A, logon));
                    Assert.Equal(0, BitConverter.ToInt32(bin.WaitPacket(0x3A), 4));

                    // An NLS logon's proof is checked against the password too.
                    var nls = new NLS("someone", "secret");
                    var challenge = new DataBuffer();
                    challenge.InsertByteArray(nls.LoginChallenge());
                    challenge.InsertCString("someone");
                    bin.Send(Bncs(0x53, challenge));
                    byte[] keys = bin.WaitPacket(0x53);
                    var proof = new DataBuffer();
                    // The reply is a 4-byte header, a 4-byte status, a 32-byte salt from offset 8,
                    // and a 32-byte server key from offset 40.
                    proof.InsertByteArray(nls.LoginProof(keys.Skip(8).Take(32).ToArray(), keys.Skip(40).Take(32).ToArray()));
                    bin.Send(Bncs(0x54, proof));
                    Assert.Equal(0, BitConverter.ToInt32(bin.WaitPacket(0x54), 4));

                    var enter = new DataBuffer();
                    // Empty username and statstring. The reply's first string after the header is
                    // the unique name, the bot's.
                    enter.InsertCString("");
                    enter.InsertCString("");
                    bin.Send(Bncs(0x0A, enter));
                    Assert.Equal("gwbinbot", new DataReader(bin.WaitPacket(0x0A).Skip(4).ToArray()).ReadCString());

                    var join = new DataBuffer();
                    join.InsertInt32(2);
                    join.InsertCString("GateBin");
                    bin.Send(Bncs(0x0C, join));
                    // 0x0F chat events, matched by event id: 7 for the channel, 1 for a user
                    // shown, 5 for talk.
                    bin.WaitPacket(0x0F, "GateBin", 7);
                    bin.WaitPacket(0x0F, "gwbinother", 1);

                    other.Client.EnqueueMessage("hello binary");
                    bin.WaitPacket(0x0F, "hello binary", 5);
                    var say = new DataBuffer();
                    say.InsertCString("hi from binary");
                    bin.Send(Bncs(0x0E, say));
                    other.WaitFor("Talk gwbinbot: hi from binary");
                    Assert.DoesNotContain(other.Lines.ToList(), l => l.Contains("said before logon"));
                }
                // The log is a hex dump; "ff 0e" is the chat packet's header.
                Assert.Contains("ff 0e", File.ReadAllText(Path.Combine(host.Folder, "Logs", "Plugins", "GatewayConnection", "gwbinbot", "0.log")));
            }
        }

        /// <summary>
        /// BNCS header: 0xFF, the id, then a UInt16 length that counts the 4 header bytes. An empty
        /// body gives FF id 04 00 on a little-endian machine.
        /// </summary>
        static byte[] Bncs(byte id, DataBuffer body)
        {
            byte[] data = body.GetData();
            return new byte[] { 0xFF, id }.Concat(BitConverter.GetBytes((ushort)(data.Length + 4))).Concat(data).ToArray();
        }

        /// <summary>
        /// A TCP client that keeps all it receives, for waiting on text or on BNCS packets.
        /// </summary>
        sealed class RawClient : IDisposable
        {
            readonly TcpClient tcp = new TcpClient();
            readonly List<byte> received = new List<byte>();

            public RawClient(int port)
            {
                // Retries while the listener is not up yet. When i reaches 50 the filter is false,
                // so that failure throws; that is at most 50 retries about 100 ms apart.
                for (int i = 0; !tcp.Connected; i++)
                {
                    try
                    {
                        tcp.Connect(IPAddress.Loopback, port);
                    }
                    catch (SocketException) when (i < 50)
                    {
                        Thread.Sleep(100);
                    }
                }
                // A background thread, so it never keeps the test process alive. Its loop ends
                // when the socket closes or a read throws.
                new Thread(() =>
                {
                    var buffer = new byte[4096];
                    int n;
                    try
                    {
                        while ((n = tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                            lock (received)
                                received.AddRange(buffer.Take(n));
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
            }

            public void Send(params byte[] data)
            {
                tcp.GetStream().Write(data, 0, data.Length);
                Thread.Sleep(100); // the gateway splits a client's packets only within one receive
            }

            public void Line(string line)
            {
                Send(Encoding.ASCII.GetBytes(line + "\r\n"));
            }

            public string Text
            {
                get { lock (received) return Encoding.ASCII.GetString(received.ToArray()); }
            }

            public void WaitText(string text)
            {
                // Waits up to 100 × 50 ms = 5 s, then asserts with everything received so far.
                for (int i = 0; i < 100 && !Text.Contains(text); i++)
                    Thread.Sleep(50);
                Assert.True(Text.Contains(text), "Did not see \"" + text + "\" in:\n" + Text);
            }

            /// <summary>
            /// The first packet with the id (and, when given, the event id and a text it holds), waiting up to five seconds.
            /// </summary>
            public byte[] WaitPacket(byte id, string text = null, int eventId = -1)
            {
                for (int i = 0; i < 100; i++)
                {
                    byte[] all;
                    lock (received)
                        all = received.ToArray();
                    // Walks the packets by their length fields. It stops at a byte that is not
                    // 0xFF, or when fewer than 4 bytes remain.
                    for (int at = 0; at + 4 <= all.Length && all[at] == 0xFF; at += BitConverter.ToUInt16(all, at + 2))
                    {
                        byte[] packet = all.Skip(at).Take(BitConverter.ToUInt16(all, at + 2)).ToArray();
                        // For chat events, the event id is the Int32 at offset 4.
                        if (packet[1] == id && (text == null || Encoding.ASCII.GetString(packet).Contains(text))
                            && (eventId < 0 || BitConverter.ToInt32(packet, 4) == eventId))
                            return packet;
                    }
                    Thread.Sleep(50);
                }
                throw new Xunit.Sdk.XunitException("Did not get packet 0x" + id.ToString("X2") + " " + text + " in:\n" + DataBuffer.HexDump(received.ToArray()));
            }

            public void Dispose()
            {
                tcp.Close();
            }
        }
    }
}
