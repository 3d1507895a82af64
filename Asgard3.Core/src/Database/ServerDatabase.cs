/*
 * Builds the list of Battle.net servers from three sources, in this order: a cached server JSON
 * file, the servers saved in the global settings, and DNS lookups of four official hosts. Init
 * also starts an asynchronous download of the JSON. When the download completes, its handler reads
 * the new file and only then copies it over the cache, downloading once more if reading fails.
 * Servers and BnlsServers are shared static lists. AddServer and RemoveServer change Servers and
 * the saved settings together and then write the settings file.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Asgard3.Core.XML;

#endregion

namespace Asgard3.Core.Database
{
    public static partial class ServerDatabase
    {
        /// <summary>
        /// Filled by Init, GetServerList and AddServer. Find searches it and returns the first
        /// match.
        /// </summary>
        public static List<Server> Servers = new List<Server>();

        public static List<Server> BnlsServers = new List<Server>();

        /// <summary>
        /// Init sets this to false. It becomes true when the download ends, whether it succeeded or
        /// failed, and also just before the single retry starts.
        /// </summary>
        public static bool IsWebDownloaded;

        private static readonly WebClient _web = new WebClient();

        private static UpdateItem WebFile { get; set; }

        public static event WebFileDownloadedEvent WebFileDownloaded;

        public static void Init()
        {
            IsWebDownloaded = false;

            // This is a process-wide setting, so every connection made through ServicePointManager
            // uses TLS 1.2, not only this download.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            WebFile = new UpdateItem()
            {
                FilePath = "bnetdocs_servers.json",
                FileURL = "https://bnetdocs.org/servers.json",
                Type = UpdateType.Bot
            };

            // A missing or unreadable cache is ignored, and the download started below may still
            // supply the list.
            try
            {
                if (File.Exists(WebFile.FilePath))
                    LoadJsonFile();
            }
            catch (Exception)
            {
            }

            // LoadGlobalConfig replaces Functions.GlobalConfig. If it throws, no saved servers are
            // added and Init carries on.
            try
            {
                Functions.LoadGlobalConfig();
                // The servers the user added are kept in the global settings.
                Servers.AddRange(Functions.GlobalConfig.BnetServers);
            }
            catch
            {
            }

            // The handler is attached before the download starts so the completion event is not
            // missed. A download still running from an earlier Init is left to finish.
            if (!_web.IsBusy)
            {
                _web.DownloadFileCompleted -= _web_DownloadFileCompleted;
                _web.DownloadFileCompleted += _web_DownloadFileCompleted;
                _web.DownloadFileAsync(new Uri(WebFile.FileURL), Download);
            }

            // Each call resolves its host, and a failed lookup adds nothing for that host. These
            // calls pass only serverType, so the label and source stay empty.
            GetServerList("USWest.battle.net", "#USWest", "#Lordaeron", "Official Battle.net v1 Servers");
            GetServerList("USEast.battle.net", "#USEast", "#Azeroth", "Official Battle.net v1 Servers");
            GetServerList("Europe.battle.net", "#Europe", "#Northrend", "Official Battle.net v1 Servers");
            GetServerList("Asia.battle.net", "#Asia", "#Kalimdor", "Official Battle.net v1 Servers");
        }


        /// <summary>
        /// The download goes beside the cached file, which it replaces only once it has been read.
        /// </summary>
        private static string Download
        {
            get { return WebFile.FilePath + ".download"; }
        }

        private static void _web_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // With no answer, the servers read from the cached file stay in use.
            if (e.Error == null)
            {
                try
                {
                    // If reading throws, the copy is skipped, so the cached file keeps its earlier
                    // content.
                    LoadJsonFile(Download);
                    File.Copy(Download, WebFile.FilePath, true);
                }
                catch
                {
                    // When parsing fails, the file is downloaded again once.
                    if (!IsWebDownloaded)
                    {
                        IsWebDownloaded = true;
                        _web.DownloadFileAsync(new Uri(WebFile.FileURL), Download);
                        return;
                    }
                }
            }
            IsWebDownloaded = true;
        }

        public static Server Find(string server)
        {
            // Matches on ServerIP only, ignoring case, and returns null when nothing matches.
            // GetServerList also stores the host name as a ServerIP, so Find("uswest.battle.net")
            // returns the host-name entry for USWest.
            return Servers.Find(s => s.ServerIP.ToLower() == server.ToLower());
        }

        public static Server FindBnls(string server)
        {
            return BnlsServers.Find(s => s.ServerIP.ToLower() == server.ToLower());
        }

        public static void AddServer(Server server)
        {
            // The duplicate check compares ServerIP exactly and only against the saved list. An
            // address already in Servers from DNS or the JSON file is still added.
            if (Functions.GlobalConfig.BnetServers.Exists(x => x.ServerIP == server.ServerIP))
                return;

            Functions.GlobalConfig.BnetServers.Add(server);
            Servers.Add(server);
            Functions.SaveGlobalConfig();
        }

        public static void RemoveServer(string serverip)
        {
            // Entries with the same address but another Source stay in Servers.
            Functions.GlobalConfig.BnetServers.RemoveAll(x => x.ServerIP == serverip && (x.Source == "Manual" || x.Source == "GlobalConfig"));
            Servers.RemoveAll(x => x.ServerIP == serverip && (x.Source == "Manual" || x.Source == "GlobalConfig"));
            Functions.SaveGlobalConfig();
        }

        public static void GetServerList(string server, string tag1, string tag2, string serverType = "", string serverLabel = "", string source = "")
        {
            try
            {
                var addresses = Dns.GetHostEntry(server).AddressList;
                // This first entry uses the host name as its address and has no type or label. One
                // entry per resolved address follows it. If resolution throws, nothing is added.
                Servers.Add(new Server(server, server, tag1, tag2, source));
                foreach (var address in addresses)
                {
                    Servers.Add(new Server(server, address.ToString(), tag1, tag2, serverType, serverLabel, source));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Works like GetServerList but fills BnlsServers, which FindBnls searches.
        /// </summary>
        public static void GetBNLSServerList(string server, string tag1, string tag2, string serverType = "", string serverLabel = "", string source = "")
        {
            try
            {
                var addresses = Dns.GetHostEntry(server).AddressList;
                BnlsServers.Add(new Server(server, server, tag1, tag2, source));
                foreach (var address in addresses)
                {
                    BnlsServers.Add(new Server(server, address.ToString(), tag1, tag2, serverType, serverLabel, source));
                }
            }
            catch
            {
                
            }
        }


        #region Nested type: WebFileDownloadedEvent

        public delegate void WebFileDownloadedEvent();

        #endregion
    }
}
