/*
 * Holds application-wide settings saved as XML: startup and update options, window size, display
 * behaviour, fonts, ban filters and the server list. The fonts are kept as Font objects for use,
 * but they are written through string properties, because the Font properties themselves are left
 * out of XML.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using Asgard3.Core.Database;
using Asgard3.Core.Plugin;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Core.XML
{
    public class GlobalConfigSettings
    {
        #region Props
        public bool CheckForUpdatesOnStartup = true;
        public bool CheckForHashesOnStartup = false;
        public bool CheckForPluginsOnStartup = false;
        public bool MinimizeToTray = true;
        public int FormHeight = 600;
        public int FormWidth = 800;
        public string Template = "default";
        public string ChatBehavior = "addChatSlide";
        public string YouTubeBehavior = "popup";
        public string ImageBehavior = "popup";
        public bool ConvertLinks = true;
        public bool DisplayNameAndServerForProfile = false;
        public bool CheckForUpdatesPeriodically = true;
        public int CheckForUpdateTime = 360;
        public bool LeftChannel = false;
        public bool StatusMenu = true;

        /// <summary>
        /// The string form below is what gets saved, and setting it when the file is loaded
        /// rebuilds this Font.
        /// </summary>
        [XmlIgnore]
        public Font RTBFont { get; set; }
        public string RTBFontString
        {
            get
            {
                // Converts with the Font TypeConverter, so the getter returns null when no font is
                // set, and the setter parses the same text format back into a Font.
                if (RTBFont != null)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));
                    return converter.ConvertToString(RTBFont);
                }
                return null;
            }
            set
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));
                RTBFont = (Font)converter.ConvertFromString(value);
            }
        }

        [XmlIgnore]
        public Font ListViewFont { get; set; }
        /// <summary>
        /// Works the same way as RTBFontString, for the list view font.
        /// </summary>
        public string ListViewFontString
        {
            get
            {
                if (ListViewFont != null)
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));
                    return converter.ConvertToString(ListViewFont);
                }
                return null;
            }
            set
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));
                ListViewFont = (Font)converter.ConvertFromString(value);
            }
        }

        #region BanFilters
        /// <summary>
        /// Saved as a BanFilters element with one BanFilter child per entry. The list starts empty,
        /// and assigning it replaces the whole list.
        /// </summary>
        [XmlArray("BanFilters")]
        [XmlArrayItem("BanFilter")]
        // The saved list
        public List<String> BanFilters
        {
            get
            {
                return _banFilters;
            }
            set
            {
                _banFilters = value;
            }
        }

        // Temporary list in memory.
        [XmlIgnore]
        List<string> _banFilters = new List<string>();
        #region BattleNetServers

        /// <summary>
        /// Saved as a BnetServers element with one BnetServer child per Server; the list starts
        /// empty.
        /// </summary>
        [XmlArray("BnetServers")]
        [XmlArrayItem("BnetServer")]
        // The saved list
        public List<Server> BnetServers
        {
            get
            {
                return _bnetServers;
            }
            set
            {
                _bnetServers = value;
            }
        }

        // Temporary list in memory.
        List<Server> _bnetServers = new List<Server>();
        #endregion

        #endregion
        #endregion
    }
}
