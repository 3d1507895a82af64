using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.XML.CDKey
{
    /// <summary>
    /// One saved CD key and the product it belongs to.
    /// </summary>
    public class CDKeyItem
    {
        public string CDKey { get; set; }
        public BattleNetGame Client { get; set; }
    }

    /// <summary>
    /// The CD keys the profile manager offers per product, saved in cdkeys.xml in the working folder.
    /// </summary>
    public class CDKeyDatabase
    {
        public const string FileName = "cdkeys.xml";

        public List<CDKeyItem> Items = new List<CDKeyItem>();

        public CDKeyDatabase()
        {
            try
            {
                string path = ConnectionFunctions.FormatDirectory(FileName);
                if (!File.Exists(path)) return;
                using (var reader = new StreamReader(path))
                {
                    Items = (List<CDKeyItem>)new XmlSerializer(typeof(List<CDKeyItem>)).Deserialize(reader);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The keys saved for a product, as items for a combo box.
        /// </summary>
        public object[] Find(BattleNetGame client)
        {
            return Items.Where(i => i.Client == client).Select(i => (object)i.CDKey).ToArray();
        }

        /// <summary>
        /// A key already saved is not added twice.
        /// </summary>
        public void Add(CDKeyItem item)
        {
            if (Items.Exists(i => i.CDKey == item.CDKey && i.Client == item.Client)) return;
            Items.Add(item);
        }

        public void Remove(string cdKey)
        {
            Items.RemoveAll(i => i.CDKey == cdKey);
        }

        public void Save()
        {
            using (var writer = new StreamWriter(ConnectionFunctions.FormatDirectory(FileName)))
            {
                new XmlSerializer(typeof(List<CDKeyItem>)).Serialize(writer, Items);
            }
        }
    }
}
