/*
 * Holds the bot behaviour settings for one profile in XML form; the field initialisers are the
 * values kept when a setting is absent from the file.
 */
using System;
using System.Xml.Serialization;
using Asgard3.Core.Plugin;

namespace Asgard3.Core.XML
{
    public class BotSettings
    {
        public bool AutoLoad = false;
        public bool AutoConnect = false;
        public bool GUI = true;
        public FormatUserNameType UserRealmFormat = FormatUserNameType.Show_Realm_Normal;
        public int LineLimit = 250;
        public String TimeStampFormat = "{0} - ";
        public bool ShowJoinsAndLeaves = true;
        public bool ShowBans = true;
        public bool ShowFilteredBans = true;
        public bool Filters = true;
        public string Trigger = ".";
        public int IsIdleCount = 300;
        public bool UseAdvancedIcons = true;
        public string Style = "default";
        public string IconSet = "modern";
        public bool AlwaysWhisper = true;
    }
    public class BotSettingsList
    {
		private object lockthis = new object();
        /// <summary>
        /// Profile is left out of XML, so BotSettingsList writes nothing itself. Only assignment
        /// takes lockthis, and the list starts with a default BotSettings.
        /// </summary>
        [XmlIgnore]
        public BotSettings Profile { get { return _Profile; } set { lock (lockthis) _Profile = value; } }
        BotSettings _Profile = new BotSettings();
    }
}
