using System.Collections.Generic;
using System.Xml.Serialization;

namespace Asgard3.XML.VersionByte
{
    /// <summary>
    /// One product's version byte, as listed in versionbytes.xml; the first four letters of client
    /// are the product code (STAR, SEXP, W2BN, D2DV, D2XP, WAR3, W3XP).
    /// </summary>
    public class VersionByteItem
    {
        public string client;
        public int versionbyte;
    }

    /// <summary>
    /// The version byte file BotCore.GetVersionByte downloads and reads (versionbytes.xml).
    /// </summary>
    [XmlRoot("versionbytes")]
    public class VersionByteList
    {
        [XmlElement("item")]
        public List<VersionByteItem> Bytes = new List<VersionByteItem>();
    }
}
