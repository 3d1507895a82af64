using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.XML.BnlsDatabase
{
    /// <summary>
    /// One saved BNLS server with its port.
    /// </summary>
    public class BnlsServerItem
    {
        public string Server { get; set; }
        public string Port { get; set; }
    }

    /// <summary>
    /// The BNLS servers the profile manager offers, saved in bnlsservers.xml in the working folder.
    /// </summary>
    public class BnlsDatabase
    {
        public const string FileName = "bnlsservers.xml";

        public delegate void WebFileDownloadedEvent();

        /// <summary>
        /// Raised when the server list has been read again, so open lists can refill.
        /// </summary>
        public event WebFileDownloadedEvent WebFileDownloaded;

        public List<BnlsServerItem> Items = new List<BnlsServerItem>();

        public BnlsDatabase()
        {
            Load();
        }

        /// <summary>
        /// Reads the saved file; an unreadable or missing file leaves the list empty.
        /// </summary>
        public void Load()
        {
            try
            {
                string path = ConnectionFunctions.FormatDirectory(FileName);
                if (!File.Exists(path)) return;
                using (var reader = new StreamReader(path))
                {
                    Items = (List<BnlsServerItem>)new XmlSerializer(typeof(List<BnlsServerItem>)).Deserialize(reader);
                }
                WebFileDownloaded?.Invoke();
            }
            catch
            {
            }
        }

        public IEnumerable<string> Servers()
        {
            return Items.Select(i => i.Server).ToList();
        }

        public string PortOf(string server)
        {
            return Items.Find(i => i.Server.ToLower() == server.ToLower())?.Port;
        }

        /// <summary>
        /// Adds the server, or sets the port of one already listed.
        /// </summary>
        public void Add(string server, string port)
        {
            var item = Items.Find(i => i.Server.ToLower() == server.ToLower());
            if (item != null) item.Port = port;
            else Items.Add(new BnlsServerItem {Server = server, Port = port});
        }

        public void Remove(string server)
        {
            Items.RemoveAll(i => i.Server.ToLower() == server.ToLower());
        }

        public void Save()
        {
            using (var writer = new StreamWriter(ConnectionFunctions.FormatDirectory(FileName)))
            {
                new XmlSerializer(typeof(List<BnlsServerItem>)).Serialize(writer, Items);
            }
        }
    }
}
