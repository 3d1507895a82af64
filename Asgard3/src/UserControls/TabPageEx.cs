using System;
using System.Data;
using System.Windows.Forms;
using Asgard3.Classes;

namespace Asgard3.UserControls
{
    public delegate void AfterRowSelectEventHandler(object sender, DataRow SelectedRow);

    public delegate void AfterSelectEventHandler();

    public delegate void ExitEventEventHandler(object sender);

    /// <summary>
    /// A tab of the main window: the Console tab, the Updates tab, or the tab of one loaded bot.
    /// </summary>
    public class TabPageEx : TabPage
    {
        public TabPageEx(string text, TabPageExPageType pageType) : base(text)
        {
            PageType = pageType;
        }

        /// <summary>
        /// The tab of a bot; its text is the profile's user name until SaveProfile formats it.
        /// </summary>
        public TabPageEx(Bot bot) : this(bot.Pro.ConnectionSettings.username, TabPageExPageType.BattleNetProfile)
        {
            // The chained constructor reads bot.Pro.ConnectionSettings for the tab text before
            // this line runs, so a null bot throws there.
            Bot = bot;
        }

        public TabPageExPageType PageType { get; set; }

        /// <summary>
        /// The bot shown by this tab; null for the Console and Updates tabs.
        /// </summary>
        public Bot Bot { get; set; }
    }

    /// <summary>
    /// Numbering starts at 1, so a PageType left at 0 matches none of these pages.
    /// </summary>
    public enum TabPageExPageType
    {
        Console = 1,
        Updates = 2,
        BattleNetProfile = 3
    }
}
