/*
 * Keeps the list of running bots and the helpers the console host uses to load, reload and save
 * profiles and to fetch update files. A profile becomes a bot through LoadProfile, which adds it
 * to Bots so that SaveProfile, FindBot and ReloadProfile can find it again by profile reference or
 * config name. Update items pass through IsInsideBaseFolder before any file is read or written.
 * CheckForUpdate compares the server response with the local file and then hands off to
 * DownloadFile, which fetches through the shared WebClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.XML;

namespace Asgard3_CLI {
    public static class BotCore {
        /// <summary>
        /// The position of a bot in this list is the number the console's /set, /connect and
        /// /disconnect commands take.
        /// </summary>
        public static List<Bot> Bots = new List<Bot>();
        /// <summary>
        /// CheckFiles sets this to true while a file check runs and back to false when it finishes.
        /// </summary>
        public static bool IsDownloading;
        /// <summary>
        /// One WebClient is shared by every download.
        /// </summary>
        public static WebClient MyWeb = new WebClient();
        public static Bot FindBot(ProfileDatabase p) {
            return Bots.Count == 0 ? null : Bots.Find(b => b.Pro == p);
        }

        /// <summary>
        /// Both sides are lower-cased and trimmed, so " Main " matches a profile whose ConfigFile
        /// is "main".
        /// </summary>
        public static Bot FindBot(string configname) {
            return Bots.Count == 0 ? null : Bots.Find(b => b.Pro.ConfigFile.ToLower().Trim() == configname.ToLower().Trim());
        }

        /// <summary>
        /// Builds the text piece by piece and ignores seconds. For example, 1 day 2 hours 5 minutes
        /// gives "1 day, 2 hours and 5 minutes", and 2 days 0 hours 3 minutes gives "2 days and 3
        /// minutes". A zero span, or one under a minute, returns null.
        /// </summary>
        public static string FormatTime(TimeSpan duration) {
            string timeStr = null;
            if (duration.Days > 0) {
                if (duration.Hours == 0) {
                    timeStr = string.Format(duration.Days == 1 ? "{0} day and " : "{0} days and ", duration.Days);
                } else {
                    timeStr = string.Format(duration.Days == 1 ? "{0} day, " : "{0} days, ", duration.Days);
                }
            }
            if (duration.Hours > 0) {
                if (duration.Minutes == 0) {
                    timeStr = string.Format(duration.Hours == 1 ? "{0}{1} hour" : "{0}{1} hours", timeStr, duration.Hours);
                } else {
                    timeStr = string.Format(duration.Hours == 1 ? "{0}{1} hour and " : "{0}{1} hours and ", timeStr, duration.Hours);
                }
            }
            if (duration.Minutes > 0) {
                timeStr = string.Format(duration.Minutes == 1 ? "{0}{1} minute" : "{0}{1} minutes", timeStr, duration.Minutes);
            }
            return timeStr;
        }

        public static void CheckBanFilters() {
            var filters = Functions.GlobalConfig.BanFilters;
            // The defaults are added only when the list is empty, so a list the user configured is
            // kept as it is.
            if (filters.Count != 0) return;

            filters.Add("automod");
            filters.Add("pingban");
            filters.Add("banned");
            filters.Add("lockdown");
            filters.Add("protect");
            filters.Add("evasion");
            filters.Add("clanbanned");
            filters.Add("ipbanned");
            filters.Add("banevasion");
            filters.Add("a");
            filters.Add("p");
        }

        /// <summary>
        /// Nothing is written unless a bot exists for the profile. Before saving, the bot's server
        /// match and plugins are refreshed from the profile.
        /// </summary>
        public static void SaveProfile(ProfileDatabase p) {
            var bot = FindBot(p);
            if (bot == null) return;
            bot.ServerMatch();
            bot.LoadPlugins();
            Functions.SaveProfile(p);
        }

        /// <summary>
        /// The bot is added to Bots before SaveProfile runs, because SaveProfile looks the bot up
        /// and would skip saving without it.
        /// </summary>
        public static void LoadProfile(ProfileDatabase db) {
            if (db == null) return;
            var newBot = new Bot(db);
            Bots.Add(newBot);
            newBot.ServerMatch();
            db.IsLoaded = true;
            // Program.Count is raised only after this call returns, so the number printed starts
            // at 0 for the first profile.
            Console.WriteLine(Resources.LoadedProfile, Program.Count, db.ConfigFile);
            newBot.LoadPlugins();
            SaveProfile(db);
        }

        /// <summary>
        /// Reads the whole file at i.FilePath as one object of type T. Errors from opening the file
        /// or from parsing are not caught here.
        /// </summary>
        public static T LoadXml<T>(UpdateItem i) {
            var xs = new XmlSerializer(typeof(T));
            using (var rdr = new StreamReader(i.FilePath)) {
                return (T)xs.Deserialize(rdr);
            }
        }

        public static void SaveXml<T>(UpdateItem i, T obj) {
            var xs = new XmlSerializer(typeof(T));
            using (var writer = new StreamWriter(i.FilePath)) {
                xs.Serialize(writer, obj);
            }
        }

        /// <summary>
        /// Reads Profiles\&lt;ConfigFile&gt;.xml again and puts the result in place of the old
        /// profile. ConfigFile and IsLoaded are carried over from the old one. The bot and its
        /// connection settings are then pointed at the new object.
        /// </summary>
        public static void ReloadProfile(ProfileDatabase profileDatabase) {
            if (profileDatabase.ConfigFile != null) {
                var profilePath = ConnectionFunctions.FormatDirectory("Profiles\\" + profileDatabase.ConfigFile + ".xml");
                var i = new UpdateItem { FilePath = profilePath };
                var newProfile = LoadXml<ProfileDatabase>(i);
                var oldProfile = Functions.FindProfile(profileDatabase.ConfigFile);
                var oldBot = FindBot(profileDatabase);

                if (newProfile != null) {
                    newProfile.ConfigFile = profileDatabase.ConfigFile;
                    newProfile.IsLoaded = oldProfile.IsLoaded;

                    // The old profile has to be in Functions.Profiles; otherwise IndexOf returns
                    // -1 and the indexer throws.
                    var index = Functions.Profiles.IndexOf(oldProfile);
                    Functions.Profiles[index] = newProfile;
                }

                if (oldBot != null && newProfile != null) {
                    oldBot.Pro = newProfile;
                    if (oldBot.Con != null)
                        oldBot.Con.Settings = newProfile.ConnectionSettings;
                }
                SaveProfile(newProfile);
            }
        }

        /// <summary>
        /// Returns false for null, empty or rooted paths. A relative path is resolved against the
        /// current directory, so "..\x" resolves outside it and is rejected.
        /// </summary>
        private static bool IsInsideBaseFolder(string path) {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path)) return false;
            // The separator is appended so that a sibling folder such as "bot2" does not pass as a
            // path inside "bot".
            var baseDir = Path.GetFullPath(".").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true only when a non-Optional item was handed to DownloadFile. Any exception,
        /// such as a missing local file or a failed request, gives false.
        /// </summary>
        public static bool CheckForUpdate(UpdateItem i) {
            try {
                if (!IsInsideBaseFolder(i.FilePath)) return false;
                var dateTime = File.GetLastWriteTime(i.FilePath);
                var file = new FileInfo(i.FilePath);

                var request = (HttpWebRequest)WebRequest.Create(i.FileURL);
                request.Method = "GET";
                using (var r = (HttpWebResponse)request.GetResponse()) {
                    // A download happens if the size differs or the server's Last-Modified is not
                    // older than the local write time. For example, the same 500 bytes with a
                    // newer server date still counts as changed.
                    if (r.ContentLength != file.Length || r.LastModified.CompareTo(dateTime) >= 0) {
                        if (i.Type == UpdateType.Optional) return false;
                        if (i.Type != UpdateType.Optional) {
                            DownloadFile(i);
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
            } catch {
                return false;
            }
        }

        /// <summary>
        /// WebException is swallowed, but copy and delete errors reach the caller.
        /// </summary>
        public static void DownloadFile(UpdateItem i) {
            if (!IsInsideBaseFolder(i.FilePath)) return;
            try {
                Console.WriteLine(Resources.DownloadingFile, ConnectionFunctions.FormatDirectory(i.FilePath));
                // The download goes beside the file, which it replaces only once it has arrived.
                MyWeb.DownloadFile(i.FileURL, ConnectionFunctions.FormatDirectory(i.FilePath) + ".download");
                File.Copy(ConnectionFunctions.FormatDirectory(i.FilePath) + ".download", ConnectionFunctions.FormatDirectory(i.FilePath), true);
                File.Delete(ConnectionFunctions.FormatDirectory(i.FilePath) + ".download");
            } catch (WebException) { }
        }
    }
}
