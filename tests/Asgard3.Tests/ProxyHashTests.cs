using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Asgard3.Core.BattleNetClient;
using Xunit;

namespace Asgard3.Tests
{
    /// <summary>
    /// Logons through real proxy servers (dante, tinyproxy, microsocks) started on loopback, and
    /// logons that hash locally from game files the tests write.
    /// </summary>
    [Collection("server")]
    public class ProxyHashTests
    {
        readonly ServerFixture server;

        public ProxyHashTests(ServerFixture server)
        {
            this.server = server;
        }

        [Theory]
        [InlineData(ProxyType.HTTP, "tinyproxy", null)]
        [InlineData(ProxyType.Socks4, "danted", null)]
        [InlineData(ProxyType.Socks5, "danted", null)]
        [InlineData(ProxyType.Socks5, "microsocks", "proxyuser")]
        public void LogsOnThroughEachProxy(ProxyType type, string program, string proxyUser)
        {
            // Stopped on Dispose whether the logon passes or fails, so no proxy process outlives
            // its row.
            using (var proxy = new ProxyServer(program, proxyUser, "proxypass"))
            {
                // Unique per row, e.g. "pxSocks5d" for danted and "pxSocks5m" for microsocks, so
                // the Socks5 rows never share an account.
                string name = "px" + type + program[0];
                var profile = server.Profile(name);
                Proxied(profile, type, proxy.Port, proxyUser, "proxypass");
                using (var bot = new ChatClient(profile).Connect())
                {
                    Assert.True(bot.Has("Socket PROXY Connected"));
                    // The server's own log proves the logon went through the proxy to the server,
                    // not just that the proxy accepted the socket.
                    Assert.Contains(server.Server.GetLog(), line => line.Contains("BNCS logon " + name));
                }
            }
        }

        [Theory]
        [InlineData("wrongpass", false, "refused the user name or password (0x")]
        [InlineData("proxypass", true, "refused the Request: RefusedByDestination")]
        public void ASocks5RefusalIsToldWithTheProxysStatus(string password, bool closedPort, string told)
        {
            using (var proxy = new ProxyServer("microsocks", "proxyuser", "proxypass"))
            {
                var profile = server.Profile("pxrefused");
                Proxied(profile, ProxyType.Socks5, proxy.Port, "proxyuser", password);
                // A port that was just released and has no listener, so the proxy itself is
                // refused when it connects onward and reports that status.
                if (closedPort)
                    profile.bnet_port = FreePort();
                using (var bot = new ChatClient(profile))
                {
                    var messages = new List<string>();
                    // Each message is kept with its socket name, so the assertion can pick out the
                    // PROXY socket's messages.
                    bot.Client.HandleSocketEvent += (sck, evt, user, message) => { lock (messages) messages.Add(sck + " " + message); };
                    bot.Client.Connect();
                    bot.WaitFor("Socket BNET Error");
                    Assert.True(bot.Has("Socket PROXY Error"));
                    lock (messages)
                        Assert.True(messages.Any(m => m.StartsWith("PROXY ") && m.Contains(told)), string.Join("\n", messages));
                    Assert.False(bot.Client.IsConnected);
                }
            }
        }

        [Theory]
        [InlineData(BattleNetGame.STAR, 0xD3)]
        [InlineData(BattleNetGame.D2DV, 0x0E)]
        [InlineData(BattleNetGame.W3XP, 0x1C)]
        public void LogsOnWithLocalHashesFromTheGameFiles(BattleNetGame game, int versionByte)
        {
            using (new GameFolder(game))
            {
                var profile = HashesProfile("hx" + game, game, versionByte);
                using (var bot = new ChatClient(profile).Connect())
                {
                    Assert.True(bot.Has("Logon VersionCheckPassed"));
                    Assert.True(bot.Has("Logon AccountCreated"));
                    // Local hashing must never open a BNLS connection.
                    Assert.False(bot.Has("Socket BNLS Connecting"));
                }
            }
        }

        [Fact]
        public void AMissingGameFileIsReportedAndTheConnectionCloses()
        {
            // Only Battle.snp is left out, so the failure message must name that file.
            using (new GameFolder(BattleNetGame.STAR, "Battle.snp"))
            using (var bot = new ChatClient(HashesProfile("hxmissing", BattleNetGame.STAR, 0xD3)))
            {
                var infos = Logons(bot);
                bot.Client.Connect();
                bot.WaitFor("Logon VersionCheckFailed");
                bot.WaitFor("Socket BNET Disconnected");
                lock (infos)
                    Assert.Contains(infos, i => i.EndsWith("Battle.snp is missing."));
            }
        }

        [Fact]
        public void AKeyThatDoesNotDecodeIsReportedForLocalHashes()
        {
            string key = ValidKey(BattleNetGame.STAR, 7, 13, "0123456789");
            // Only the last of the 13 digits changes, by one and wrapping 9 to 0, e.g. "...5"
            // becomes "...6".
            string wrongDigit = key.Substring(0, 12) + (char)('0' + (key[12] - '0' + 1) % 10);
            string newKey, error;
            int length;
            // The BNLS check rejects the altered key while the Hashes check accepts it; the later
            // logon shows how local hashing then reports it.
            Assert.False(ConnectionFunctions.TryValidateCDKey(wrongDigit, BattleNetGame.STAR, ConnectionType.BNLS, out newKey, out length, out error));
            Assert.True(ConnectionFunctions.TryValidateCDKey(wrongDigit, BattleNetGame.STAR, ConnectionType.Hashes, out newKey, out length, out error));

            using (new GameFolder(BattleNetGame.STAR))
            {
                var profile = HashesProfile("hxbadkey", BattleNetGame.STAR, 0xD3);
                // The message below counts 8 characters, so the dash is not counted against the 13
                // a StarCraft key needs.
                profile.cdkey1 = "1234-5678";
                using (var bot = new ChatClient(profile))
                {
                    var infos = Logons(bot);
                    bot.Client.Connect();
                    bot.WaitFor("Logon CDKeyInvalid");
                    bot.WaitFor("Socket BNET Disconnected");
                    lock (infos)
                        Assert.Contains(infos, i => i.Contains("has 13 characters, not 8"));
                }
            }
        }

        [Fact]
        public void AWarcraftIIIPasswordIsChangedWithLocalHashes()
        {
            using (new GameFolder(BattleNetGame.W3XP))
            {
                var profile = HashesProfile("hxchange", BattleNetGame.W3XP, 0x1C);
                // The first logon creates the account, so the second logon has a password to
                // change.
                using (new ChatClient(profile).Connect())
                {
                }
                profile.ChangePassword = true;
                profile.NewPassword = "changed";
                using (var bot = new ChatClient(profile).Connect())
                {
                    Assert.True(bot.Has("Logon PasswordChanged"));
                    // The profile keeps the new password after the change.
                    Assert.Equal("changed", profile.password);
                    Assert.Contains("BNCS change password hxchange: changed", server.Server.GetLog());
                }
            }
        }

        [Fact]
        public void WardenGoesToTheBnlsServerWithLocalHashes()
        {
            using (new GameFolder(BattleNetGame.STAR))
            {
                var profile = HashesProfile("hxwarden", BattleNetGame.STAR, 0xD3);
                profile.bnls_port = server.Server.BnlsPort;
                profile.warden = WardenType.BNLS;
                server.Server.Warden = true;
                // Warden is state of the server shared by the whole collection, so it is switched
                // off again even when the assertion fails.
                try
                {
                    using (new ChatClient(profile).Connect())
                        Assert.True(SpinWait.SpinUntil(() => server.Server.GetLog().Any(l => l.StartsWith("BNCS warden answer from hxwarden")), 10000));
                }
                finally
                {
                    server.Server.Warden = false;
                }
            }
        }

        static void Proxied(ConnectionSettings profile, ProxyType type, int port, string user, string password)
        {
            profile.UseProxy = true;
            profile.ProxyType = type;
            profile.ProxyServer = "127.0.0.1";
            profile.ProxyPort = port;
            profile.ProxyUsername = user;
            profile.ProxyPassword = password;
        }

        ConnectionSettings HashesProfile(string name, BattleNetGame game, int versionByte)
        {
            var profile = server.Profile(name, game);
            profile.connectiontype = ConnectionType.Hashes;
            // Nothing listens there, so any BNLS attempt would fail the logon.
            profile.bnls_port = FreePort();     // never asked
            profile.verbyte = versionByte;
            // Fixed by name and game, so each profile gets the same keys on every run. '%' binds
            // before '+', so only the game value is reduced modulo 1000.
            int seed = name.Length * 31 + (int)game % 1000;
            if (game == BattleNetGame.STAR)
                profile.cdkey1 = ValidKey(game, seed, 13, "0123456789");
            else if (game == BattleNetGame.D2DV)
                profile.cdkey1 = ValidKey(game, seed, 16, "246789BCDEFGHJKMNPRTVWXZ");
            else
            {
                profile.cdkey1 = ValidKey(game, seed, 26, "246789BCDEFGHJKMNPRTVWXYZ");
                // The next seed, so the second key differs from the first.
                profile.cdkey2 = ValidKey(game, seed + 1, 26, "246789BCDEFGHJKMNPRTVWXYZ");
            }
            return profile;
        }

        /// <summary>
        /// The first key of random characters that the local decoding accepts.
        /// </summary>
        static string ValidKey(BattleNetGame game, int seed, int length, string alphabet)
        {
            var random = new Random(seed);
            string key, newKey, error;
            int keyLength;
            do
                key = new string(Enumerable.Range(0, length).Select(i => alphabet[random.Next(alphabet.Length)]).ToArray());
            while (ConnectionFunctions.TryValidateCDKey(key, game, ConnectionType.Hashes, out newKey, out keyLength, out error));
            return key;
        }

        static List<string> Logons(ChatClient bot)
        {
            var infos = new List<string>();
            bot.Client.HandleBattleNetLogonEvents += (user, evt, info) => { lock (infos) infos.Add(info); };
            return infos;
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Hashes\&lt;product&gt;\ with random game files (all but the one left out) in a temporary
        /// current directory, restored and removed on Dispose.
        /// </summary>
        sealed class GameFolder : IDisposable
        {
            readonly string previous = Environment.CurrentDirectory;
            readonly string root = Path.Combine(Path.GetTempPath(), "asgard3-hashes-" + Guid.NewGuid().ToString("N"));

            public GameFolder(BattleNetGame game, string leftOut = null)
            {
                // Both Warcraft III products hash from the WAR3 folder.
                string code = game == BattleNetGame.W3XP ? "WAR3" : game.ToString();
                string[] files = code == "D2DV" ? new[] { "Game.exe", "Bnclient.dll", "D2Client.dll" }
                    : code == "WAR3" ? new[] { "war3.exe", "Storm.dll", "game.dll" } : new[] { "StarCraft.exe", "Storm.dll", "Battle.snp" };
                string folder = Path.Combine(root, "Hashes", code);
                Directory.CreateDirectory(folder);
                // The seed is always 3, so the files have the same sizes (3000 to 5999 bytes) and
                // contents on every run.
                var random = new Random(files.Length);
                foreach (string file in files.Where(f => f != leftOut))
                {
                    var data = new byte[3000 + random.Next(3000)];
                    random.NextBytes(data);
                    File.WriteAllBytes(Path.Combine(folder, file), data);
                }
                // Set only after every file is written. The folder is process-wide state that the
                // local hashing looks up Hashes\<code> under.
                Environment.CurrentDirectory = root;
            }

            public void Dispose()
            {
                Environment.CurrentDirectory = previous;
                // The old directory is restored first, so the folder being deleted is no longer
                // the current one.
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// A proxy server from the system's packages on a free loopback port, with its output kept
        /// for the failure message; stopped (SIGTERM, then killed) on Dispose.
        /// </summary>
        sealed class ProxyServer : IDisposable
        {
            /// <summary>
            /// Chosen before the config is written, because every program's config or arguments
            /// name it.
            /// </summary>
            public readonly int Port = FreePort();
            readonly Process process;
            readonly StringBuilder output = new StringBuilder();
            readonly string config = Path.GetTempFileName();

            public ProxyServer(string program, string user, string password)
            {
                string arguments;
                switch (program)
                {
                    case "danted":
                        // Doubled braces are string.Format escapes for the literal braces danted
                        // expects.
                        File.WriteAllText(config, string.Format("logoutput: stderr\ninternal: 127.0.0.1 port = {0}\nexternal: 127.0.0.1\n" +
                            "clientmethod: none\nsocksmethod: none\nuser.privileged: root\nuser.unprivileged: root\n" +
                            "client pass {{ from: 127.0.0.0/8 to: 0.0.0.0/0 }}\nsocks pass {{ from: 127.0.0.0/8 to: 0.0.0.0/0 }}\n", Port));
                        arguments = "-f " + config;
                        break;
                    case "tinyproxy":
                        File.WriteAllText(config, string.Format("Port {0}\nListen 127.0.0.1\nTimeout 60\nAllow 127.0.0.1\n", Port));
                        // -d keeps tinyproxy in the foreground, so the started process is the
                        // server that Dispose stops.
                        arguments = "-d -c " + config;
                        break;
                    default:
                        arguments = string.Format("-i 127.0.0.1 -p {0} -u {1} -P {2}", Port, user, password);
                        break;
                }
                // Output and error are redirected so they can be shown if the server never
                // listens.
                var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                try
                {
                    process = Process.Start(start);
                }
                catch (Exception ex)
                {
                    throw new Xunit.Sdk.XunitException(program + " could not be started (.ci/run installs it): " + ex.Message);
                }
                process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // At most 100 probes 50 ms apart, about 5 seconds. The loop stops early if the
                // process has already exited.
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        using (var probe = new TcpClient())
                            probe.Connect(IPAddress.Loopback, Port);
                        return;
                    }
                    catch (SocketException)
                    {
                        if (process.HasExited)
                            break;
                        Thread.Sleep(50);
                    }
                }
                // A throwing constructor leaves nothing for a using block to dispose, so the
                // process is stopped here.
                Dispose();
                lock (output)
                    throw new Xunit.Sdk.XunitException(program + " did not listen on port " + Port + ":\n" + output);
            }

            public void Dispose()
            {
                if (!process.HasExited)
                {
                    // The kill command sends SIGTERM so the server can exit on its own.
                    // Process.Kill is the fallback after 3 seconds.
                    Process.Start("kill", process.Id.ToString()).WaitForExit();
                    if (!process.WaitForExit(3000))
                        process.Kill();
                }
                // For microsocks this is the empty temp file GetTempFileName created.
                File.Delete(config);
            }
        }
    }
}
