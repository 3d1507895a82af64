using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace Asgard3.Core.Database
{
    public static partial class ServerDatabase
    {
        /// <summary>
        /// Reads bnetdocs_servers.json (or the download at path) into Servers as "Web" entries, replacing those read before.
        /// The file may be an array of servers or an object holding such arrays (e.g. "servers");
        /// each server is an object whose address is read from address, host, hostname or ip,
        /// and whose label and type are read from region, label or name, and type. The port is
        /// not kept: Server has none.
        /// </summary>
        private static void LoadJsonFile(string path = null)
        {
            var found = new List<Server>();
            Collect(new JavaScriptSerializer().DeserializeObject(File.ReadAllText(path ?? WebFile.FilePath)), found);
            Servers.RemoveAll(s => s.Source == "Web");
            Servers.AddRange(found);
        }

        private static void Collect(object node, List<Server> found)
        {
            var entry = node as Dictionary<string, object>;
            string address = entry == null ? null : Field(entry, "address", "host", "hostname", "ip");
            if (address != null)
                found.Add(new Server(address, address, null, null, Field(entry, "type"), Field(entry, "region", "label", "name"), "Web"));
            else if (entry != null)
                foreach (object value in entry.Values)
                    Collect(value, found);
            else if (node is IEnumerable && !(node is string))
                foreach (object value in (IEnumerable)node)
                    Collect(value, found);
        }

        private static string Field(Dictionary<string, object> entry, params string[] names)
        {
            return names.Select(n => entry.FirstOrDefault(e => e.Key.ToLower() == n).Value)
                .Where(v => v != null && !(v is IDictionary) && !(v is object[])).Select(v => v.ToString()).FirstOrDefault();
        }
    }
}
