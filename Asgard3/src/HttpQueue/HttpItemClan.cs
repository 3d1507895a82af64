using Asgard3.Classes;
using Asgard3.Core.Database;
using Asgard3.Data;

namespace Asgard3.HttpQueue
{
    /// <summary>
    /// The main Http item specified to clan commands
    /// </summary>
    public class HttpItemClan : HttpItem
    {
        /// <summary>
        /// Bot Instance
        /// </summary>
        public Bot Bot { get; set; }

        /// <summary>
        /// Clan ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Clan Tag
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Our Message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The clan ToolTip Message
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// Default constructor for clan tags
        /// </summary>
        /// <param name="bot"></param>
        /// <param name="tag"></param>
        /// <param name="id"></param>
        /// <param name="message"></param>
        /// <param name="toolTip"></param>
        /// <param name="item"></param>
        public HttpItemClan(Bot bot, string tag, string id, string message, string toolTip, ItemUpdate item)
        {
            // The clan URL uses the gateway tag of the configured server with its first character
            // removed.
            var server = ServerDatabase.Find(bot.Pro.ConnectionSettings.bnet_server);
            // The tag is added to the query string without encoding.
            URL = "http://classic.battle.net/war3/ladder/w3xp-clan-profile.aspx?ClanTag=" + tag + "&Gateway=" + server.WAR3Tag.Substring(1) + "&SortField=rank&SortDir=Desc&PageNo=1";
            Bot = bot;
            Tag = tag;
            Id = id;
            Message = message;
            Tooltip = toolTip;
            Item = item;
        }
    }
}
