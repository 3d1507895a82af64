/*
 * Runs the bot as a console program. Load clears the Temp folder, creates the working folders,
 * starts a bot for each profile marked AutoLoad and connects those bots. Main then reads lines
 * until the input ends or /quit is given. A line starting with "/" is matched against the commands
 * by its first word. Any other line, or an unknown command, goes to the bot chosen by Index.
 */
using System;
using System.IO;
using System.Linq;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.XML;

namespace Asgard3_CLI {
    class Program {
        public static bool IsRunning { get; set; }
        /// <summary>
        /// The number of profiles the last Load started.
        /// </summary>
        public static int Count;
        /// <summary>
        /// The bot that chat lines go to. /set changes it without a range check, and Chat checks
        /// the range.
        /// </summary>
        public static int Index { get; set; }

        /// <summary>
        /// Takes the second word as a bot index, so "/connect 2" connects Bots[2]. A missing word,
        /// a non-number or an index out of range is caught and reported.
        /// </summary>
        private static void ConnectBot(string message) {
            try {
                var index = int.Parse(message.Split(' ')[1]);
                BotCore.Bots[index].Con.Connect();
            } catch {
                Console.WriteLine(Resources.InvalidIndex, message);
            }
        }

        private static void SetBot(string message) {
            try {
                Index = int.Parse(message.Split(' ')[1]);
            } catch {
                Console.WriteLine(Resources.InvalidIndex, message);
            }
        }

        private static void ConnectAllBots() {
            foreach (var b in BotCore.Bots) {
                b.Con.Connect();
            }
        }

        private static void DisconnectBot(string message) {
            try {
                var index = int.Parse(message.Split(' ')[1]);
                BotCore.Bots[index].Con.Disconnect();
            } catch {
                Console.WriteLine(Resources.InvalidIndex, message);
            }
        }

        private static void Load() {
            try {
                if (Directory.Exists("Temp")) {
                    // Clear runs even if deleting Temp throws, but that exception still ends Load.
                    Directory.Delete("Temp", true);
                }
            }
            finally {
                Console.Clear();
            }
            Console.Clear();
            Functions.CreateFolderIfNotExist("Hashes");
            Functions.CreateFolderIfNotExist("Warden");
            Functions.CreateFolderIfNotExist("Lockdown");
            Functions.CreateFolderIfNotExist("Profiles");
            Functions.CreateFolderIfNotExist("Plugins");
            Functions.CreateFolderIfNotExist("Databases");
            Functions.CreateFolderIfNotExist("Icons");
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory(@"Hashes\WAR3\"));
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory(@"Hashes\W2BN\"));
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory(@"Hashes\D2DV\"));
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory(@"Hashes\STAR\"));
            Functions.CreateFolderIfNotExist(ConnectionFunctions.FormatDirectory(@"Hashes\D2XP\"));
            ServerDatabase.Init();
            if (ConnectionFunctions.IsLinux()) {
                foreach (var item in Functions.RelocatedPlugins()) {
                    // Each relocated plugin is copied into Plugins, overwriting any earlier copy,
                    // and the original is then deleted.
                    File.Copy(item, ConnectionFunctions.FormatDirectory("Plugins\\" + item), true);
                    File.Delete(ConnectionFunctions.FormatDirectory(item));
                }
            }
            // A copy is iterated, so changes to Bots made during disposal cannot break the loop.
            foreach (var b in BotCore.Bots.ToList())
                b.Dispose();

            if (Functions.Profiles.Count != 0)
                Functions.Profiles.Clear();
            var database = Functions.LoadProfiles();
            Count = 0;
            if (database == null) return;
            // Only AutoLoad profiles become bots, and Count rises by one for each.
            foreach (var p in database) {
                if (p.BotSettings.AutoLoad) {
                    BotCore.LoadProfile(p);
                    Count++;
                }
            }
            foreach (var b in BotCore.Bots) {
                if (b.Pro.BotSettings.AutoLoad) {
                    b.Con.Connect();
                }
            }
        }

        private static void Chat(string input) {
            if (BotCore.Bots.Count == 0) return;
            if (Index < 0 || Index >= BotCore.Bots.Count) return;
            var bot = BotCore.Bots[Index];
            // Lines typed while the chosen bot is offline are dropped without any message.
            if (!bot.Con.IsConnected) return;
            // Bot commands are handled by the bot; any other line is queued as chat.
            if (!bot.IsCommand(input))
                bot.Con.EnqueueMessage(input);
        }

        static void Main(string[] args) {
            // These are set before Load, which already uses Functions.
            ConnectionFunctions.IsCLI = true;
            Functions.Instance = new Functions();
            IsRunning = true;
            Load();
            // The argument is matched case-insensitively, so "/CONNECT-ALL" also connects every
            // bot.
            if (args.Any(s => s.ToLower() == "/connect-all")) {
                foreach (var b in BotCore.Bots) {
                    b.Con.Connect();
                }
            }
            while (IsRunning) {
                Console.Title = Functions.BotVersion;
                var input = Console.ReadLine();
                // ReadLine returns null when the input stream ends, which stops the loop.
                if (input == null)
                    break;
                if (input.StartsWith("/")) {
                    // Only the first word after the slash is lower-cased and matched, so "/Connect
                    // 1" selects "connect".
                    switch (input.Substring(1).Split(' ')[0].ToLower()) {
                        case "quit":
                        case "exit":
                            IsRunning = false;
                            break;
                        case "hashes":
                            var checknow = new CheckFiles(FileCheckType.Hashes);
                            checknow.Execute();
                            break;
                        case "connect-all":
                            ConnectAllBots();
                            break;
                        case "connect":
                            ConnectBot(input);
                            break;
                        case "disconnect":
                            DisconnectBot(input);
                            break;
                        case "set":
                            SetBot(input);
                            break;
                        case "make-config":
                            // This writes a profile named "default" with AutoLoad and two plugins.
                            // It is not started until Load runs again, for example through
                            // /reload-profiles.
                            Functions.SaveProfile(new ProfileDatabase {
                                ConfigFile = "default",
                                BotSettings = { AutoLoad = true },
                                Plugins = {
                                    "Operator.dll",
                                    "AsgardQueueSharingSystem.dll"
                                }
                            });
                            break;
                        case "reload-profiles":
                            Load();
                            break;
                        case "profiles":
                            Console.WriteLine("[Index] Profile - Status - Channel ");
                            // The index printed here is the one /set, /connect and /disconnect
                            // take.
                            foreach (var p in BotCore.Bots) {
                                Console.WriteLine("[{0}] {1} - {2} - {3} ", BotCore.Bots.IndexOf(p), p.ProfileName, p.Con.IsConnected, p.Con.CurrentChannel);
                            }
                            break;
                        default:
                            Chat(input);
                            break;
                    }
                    continue;
                }
                Chat(input);
            }
        }
    }
}
