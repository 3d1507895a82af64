/*
 * Holds one server entry: host name, address, two tags, type, label and source. ServerDatabase
 * builds these from DNS lookups and the saved settings, and matches them on ServerIP.
 */
#region


#endregion

namespace Asgard3.Core.Database
{
    public class Server
    {
        public string HostName { get; set; }
        public string ServerIP { get; set; }
        public string LegacyTag { get; set; }
        public string WAR3Tag { get; set; }
        public string ServerType { get; set; }
        public string ServerLabel { get; set; }
        /// <summary>
        /// RemoveServer deletes only entries whose Source is "Manual" or "GlobalConfig".
        /// </summary>
        public string Source { get; set; }


        /// <summary>
        /// XmlSerializer needs a public parameterless constructor, and Server objects are saved
        /// inside the global settings.
        /// </summary>
        public Server()
        {
        }

        /// <summary>
        /// ServerType and ServerLabel stay null with this constructor.
        /// </summary>
        public Server(string hostname, string serverip, string legacytag, string war3tag, string source)
        {
            HostName = hostname;
            ServerIP = serverip;
            LegacyTag = legacytag;
            WAR3Tag = war3tag;
            Source = source;
        }

        public Server(string hostname, string serverip, string legacytag, string war3tag, string serverType,
            string serverLabel, string source)
        {
            HostName = hostname;
            ServerIP = serverip;
            LegacyTag = legacytag;
            WAR3Tag = war3tag;
            ServerType = serverType;
            ServerLabel = serverLabel;
            Source = source;
        }
    }
}
