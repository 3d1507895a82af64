/*
 * Root of a profile's XML file, written as an Asgard3 element that holds the connection, bot and
 * plugin settings and the plugin list. Fields marked XmlIgnore, such as IsLoaded, ConfigFile and
 * the two server tags, exist only at runtime.
 */
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Core.XML
{
    // Root File
    [XmlRoot("Asgard3")]
    public class ProfileDatabase
    {
        [XmlIgnore]
        public bool IsLoaded = false;
        public ConnectionSettings ConnectionSettings = new ConnectionSettings();
        public BotSettings BotSettings = new BotSettings();
        public PluginSettings PluginVariables = new PluginSettings();

        #region Plugin List
        [XmlArray("Plugins")]
        [XmlArrayItem("Plugin")]
        // The saved list
        public List<string> Plugins = new List<string>();
        #endregion

        #region Properties
        [XmlIgnore]
        public string ConfigFile = "Main";
        [XmlIgnore]
        public string ServerTag1;
        [XmlIgnore]
        public string ServerTag2;
        #endregion
    }
}
