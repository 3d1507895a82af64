/*
 * Shows three tabbed lists (channel users, friends and clan members) for the bot on the main
 * window's selected tab, and two right-click menus that act on the selected rows. The public
 * builder methods create a ListViewItem whose Name holds the raw username and whose Text holds the
 * realm-formatted name, then hand it to the matching ucListView through AddItem, InsertItem,
 * UpdateItem or RemoveItem. Before building anything, those methods re-run themselves on the UI
 * thread through Invoke when called from another thread. On a console page, ShowConsoleProfiles
 * reuses the channel list to show one row per bot, and contextMenuStrip2 acts on those bots. On a
 * Battle.net profile page, contextMenuStrip1 queues chat commands or changes database flags for
 * the selected users. UcListsLoad must run before the lists are clicked, because it finishes the
 * columns and attaches the mouse handlers.
 */
#region

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Asgard3.Classes;
using static Asgard3.Classes.BotCore;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using static Asgard3.Core.Functions;
using Asgard3.Core.Plugin;
using Asgard3.Forms;

#endregion

namespace Asgard3.UserControls
{
    public partial class UcLists : UserControl
    {
        #region initfunctions

        /// <summary>
        /// Only the designer layout is built here; column captions, mouse handlers and image lists
        /// are attached later in UcListsLoad when the control's Load event fires.
        /// </summary>
        public UcLists()
        {
            InitializeComponent();
        }

        //Keeping the listview icon updated
        private void MyIconsIconsUpdated()
        {
            // Handler for Icons.IconsUpdated. When called off the UI thread it re-invokes itself
            // synchronously there and returns, so the image list assignment below always runs on
            // the control's thread.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(MyIconsIconsUpdated));
                return;
            }
            // Reassigning the shared image list makes existing ImageIndex values resolve against
            // the refreshed icons; the clan list is not touched because it uses BotCore.ClanIcons.
            ucChannel.lstView.SmallImageList = Icons.MyImages;
            ucFriends.lstView.SmallImageList = Icons.MyImages;
        }

        /// <summary>
        /// Rebuilds the channel list from scratch from the bot on the selected main tab.
        /// </summary>
        public void UpdateChannelList()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(UpdateChannelList));
                return;
            }
            var tab = BotCore.Main.GetSelectedTab();
            // Only a Battle.net profile tab has a bot whose user list can be shown; for any other
            // page type the list is left as it is.
            if (tab.PageType != TabPageExPageType.BattleNetProfile)
                return;
            var bot = tab.Bot;
            ucChannel.ClearList();
            // Captions are restored here because ShowConsoleProfiles gives the same list view
            // different column titles.
            ucChannel.lstView.Columns[0].Text = "Username";
            ucChannel.lstView.Columns[1].Text = "Ping";
            // Each user goes through AddUserToChannel, so users flagged as operator or
            // representative are each inserted at index 0 and all others are appended in
            // UsersInChannel order.
            foreach (var u in bot.Con.UserList.UsersInChannel)
                AddUserToChannel(u, bot);
        }

        /// <summary>
        /// Finishes the three lists after designer setup: double buffering, extra friend columns,
        /// captions, mouse handlers and image lists.
        /// </summary>
        private void UcListsLoad(object sender, EventArgs e)
        {
            PluginFunctions.SetDoubleBuffered(ucChannel);
            PluginFunctions.SetDoubleBuffered(ucClan);
            PluginFunctions.SetDoubleBuffered(ucFriends);
            ucChannel.lstView.ShowItemToolTips = true;
            ucFriends.SetStatus("Friends");
            // Location and Information columns are appended for the extra subitems that the friend
            // builders add after the status cell.
            ucFriends.lstView.Columns.Add("Location", 100);
            ucFriends.lstView.Columns[1].Width = 70;
            ucFriends.lstView.Columns.Add("Information", 250);
            // Mouse handlers are attached to the channel and friends list views; the handlers work
            // out which list is meant from the inner tab caption.
            ucChannel.lstView.MouseClick += LstViewMouseClick;
            ucChannel.lstView.DoubleClick += LstViewDoubleClick;
            ucFriends.lstView.MouseClick += LstViewMouseClick;
            ucFriends.lstView.DoubleClick += LstViewDoubleClick;
            // Subscribing here lets MyIconsIconsUpdated refresh the two client-icon image lists
            // assigned at the end of this method.
            Icons.IconsUpdated += MyIconsIconsUpdated;
            ucChannel.lstView.Columns[0].Text = "Username";
            ucChannel.lstView.Columns[1].Text = "Ping";

            ucClan.lstView.Columns[0].Text = "Username";
            ucFriends.lstView.Columns[0].Text = "Username";

            ucFriends.lstView.Columns[1].Text = "Status";
            ucClan.lstView.Columns[1].Text = "Rank";
            // Clan rows use the numeric rank as ImageIndex, so the clan list takes
            // BotCore.ClanIcons instead of the client icon set.
            ucClan.lstView.SmallImageList=BotCore.ClanIcons;
            ucChannel.lstView.SmallImageList = Icons.MyImages;
            ucFriends.lstView.SmallImageList = Icons.MyImages;

        }

        /// <summary>
        /// Maps the visible inner tab to its list view by the tab page's caption text; a caption
        /// that matches none of the three falls back to the channel list.
        /// </summary>
        private ucListView SelectedList
        {
            get
            {
                // MyTabs returns tcControl, so the current inner selection is read again each time
                // the property is used.
                switch (MyTabs.SelectedTab.Text)
                {
                    case "Channel":
                        return ucChannel;
                    case "Friends":
                        return ucFriends;
                    case "Clan":
                        return ucClan;
                    default:
                        return ucChannel;
                }
            }
            // The setter replaces the field for whichever tab is currently selected, using the
            // same caption mapping and fallback as the getter.
            set
            {
                switch (MyTabs.SelectedTab.Text)
                {
                    case "Channel":
                        ucChannel = value;
                        break;
                    case "Friends":
                        ucFriends = value;
                        break;
                    case "Clan":
                        ucClan = value;
                        break;
                    default:
                        ucChannel = value;
                        break;
                }
            }
        }

        //Address a user in channel
        //Only works in battle.net
        private void LstViewDoubleClick(object sender, EventArgs e)
        {
            // Addressing needs a real user list; on a console page the rows are bot profiles, so
            // nothing happens there.
            if (BotCore.Main.GetSelectedTab().PageType != TabPageExPageType.BattleNetProfile)
                return;
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            // Name is the raw username key, while Text may be realm-formatted, so the raw name
            // goes into the chat prefix.
            var username = SelectedList.lstView.SelectedItems[0].Name;
            if (string.IsNullOrEmpty(username))
                return;
            // Prefixes the address to whatever is already typed, e.g. existing text "hi" becomes
            // "@name, hi".
            BotCore.Main.ChatText.Text = "@" + username + ", " + BotCore.Main.ChatText.Text;
            // Putting the caret at the end and focusing lets the user keep typing after the
            // existing text.
            BotCore.Main.ChatText.SelectionStart = BotCore.Main.ChatText.Text.Length;
            BotCore.Main.ChatText.Focus();
        }

        //Show pop up menu
        private void LstViewMouseClick(object sender, MouseEventArgs e)
        {
            // Only the right button opens a menu; left clicks just change the selection.
            if (e.Button != MouseButtons.Right)
                return;
            if (BotCore.Main.GetSelectedTab().PageType == TabPageExPageType.BattleNetProfile)
            {
                // The user menu appears over the list matching the inner tab caption, and its item
                // handlers later read SelectedList to act on that same list's selection.
                if (tcControl.SelectedTab.Text == "Channel")
                    contextMenuStrip1.Show(ucChannel.lstView, new Point(e.X, e.Y));
                if (tcControl.SelectedTab.Text == "Friends")
                    contextMenuStrip1.Show(ucFriends.lstView, new Point(e.X, e.Y));
                if (tcControl.SelectedTab.Text == "Clan")
                    contextMenuStrip1.Show(ucClan.lstView, new Point(e.X, e.Y));
            }
            // On a console page the channel list holds bot profiles, so the per-bot menu is used
            // instead of the user menu.
            if (BotCore.Main.GetSelectedTab().PageType == TabPageExPageType.Console)
                HandleConsoleMenu(e);
        }

        /// <summary>
        ///     Context menu for console page
        /// </summary>
        /// <param name="e">mouse coordinates</param>
        private void HandleConsoleMenu(MouseEventArgs e)
        {
            // Only the first selected row is used; its Name is the profile key set by
            // ShowConsoleProfiles, which FindBot resolves to a bot. If no bot matches, no menu is
            // shown.
            if (ucChannel.lstView.SelectedItems.Count == 0)
                return;
            if (string.IsNullOrEmpty(ucChannel.lstView.SelectedItems[0].Name))
                return;
            var curbot = BotCore.FindBot(ucChannel.lstView.SelectedItems[0].Name);
            if (curbot == null)
                return;
            contextMenuStrip2.Show(ucChannel.lstView, new Point(e.X, e.Y));
            // The Toggle Tab check mark mirrors the bot's GUI setting, which
            // toggleTabToolStripMenuItem_Click flips and saves.
            toggleTabToolStripMenuItem.Checked = curbot.Pro.BotSettings.GUI;
        }

        public void SetChannel(string channel)
        {
            ucChannel.SetStatus(channel);
        }

        public void SetClan(string clan)
        {
            // Prefixes "Clan " to the given clan name for the clan list's status caption.
            ucClan.SetStatus("Clan " + clan);
        }

        /// <summary>
        /// Builds the same four-cell friend row as AddUserToFriends but passes it to
        /// ucFriends.UpdateItem instead of AddItem, so the two builders must be changed together
        /// when cells or colours change.
        /// </summary>
        public void UpdateUserToFriends(BattleNetFriendUser user)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the calling thread until the row has been built and handed to the
                // list on the UI thread.
                Invoke(new MethodInvoker(() => UpdateUserToFriends(user)));
                return;
            }
            // Friend rows are built only for a Battle.net profile tab, and the bot whose settings
            // format the name is taken from the selected tab, since this method receives no bot.
            if (BotCore.Main.GetSelectedTab().PageType != TabPageExPageType.BattleNetProfile)
                return;
            var bot = BotCore.Main.GetSelectedTab().Bot;
            var item = new ListViewItem();
            item.Name = user.Name;
            item.Text = bot.FormatUserName(user.Name, bot.Pro.BotSettings.UserRealmFormat);
            item.ImageIndex = Icons.GetIcon(user.ProductID, 0);
            // With item styling off, each subitem keeps its own colour set below instead of
            // inheriting the row's white.
            item.UseItemStyleForSubItems = false;
            item.ForeColor = Color.White;

            var status = new ListViewItem.ListViewSubItem();
            // The status enum name is shown with underscores removed by RemoveUnderScore.
            status.Text = (user.Status.ToString()).RemoveUnderScore();
            switch (user.Status)
            {
                // MUTUAL, OFFLINE and DND status cells are green; every other status value is red.
                case BattleNetFriendsStatus.MUTUAL:
                case BattleNetFriendsStatus.OFFLINE:
                case BattleNetFriendsStatus.DND:
                    status.ForeColor = Color.Green;
                    break;
                default:
                    status.ForeColor = Color.Red;
                    break;
            }
            item.SubItems.Add(status);

            status = new ListViewItem.ListViewSubItem();
            status.Text = (user.Location.ToString()).RemoveUnderScore();
            // The location cell is red only for NOTCHAT; every other location is green.
            if (user.Location == BattleNetFriendsLocation.NOTCHAT)
                status.ForeColor = Color.Red;
            else
                status.ForeColor = Color.Green;
            item.SubItems.Add(status);

            status = new ListViewItem.ListViewSubItem();
            status.ForeColor = Color.White;
            // The free-text location detail fills the last cell, in white.
            status.Text = user.LocationInformation;
            item.SubItems.Add(status);
            ucFriends.UpdateItem(item);
        }

        /// <summary>
        /// Appends a new friend row; UpdateUserToFriends builds an identical row for in-place
        /// updates.
        /// </summary>
        public void AddUserToFriends(BattleNetFriendUser user)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => AddUserToFriends(user)));
                return;
            }
            // Like the update path, nothing is added unless the selected tab is a Battle.net
            // profile page.
            if (BotCore.Main.GetSelectedTab().PageType != TabPageExPageType.BattleNetProfile)
                return;

            var myBot = BotCore.Main.GetSelectedTab().Bot;
            var item = new ListViewItem();
            item.Name = user.Name;
            item.Text = myBot.FormatUserName(user.Name, myBot.Pro.BotSettings.UserRealmFormat);
            item.ImageIndex = Icons.GetIcon(user.ProductID, 0);
            item.UseItemStyleForSubItems = false;
            item.ForeColor = Color.White;

            var status = new ListViewItem.ListViewSubItem();
            status.Text = (user.Status.ToString()).RemoveUnderScore();
            switch (user.Status)
            {
                case BattleNetFriendsStatus.MUTUAL:
                case BattleNetFriendsStatus.OFFLINE:
                case BattleNetFriendsStatus.DND:
                    status.ForeColor = Color.Green;
                    break;
                default:
                    status.ForeColor = Color.Red;
                    break;
            }
            item.SubItems.Add(status);

            status = new ListViewItem.ListViewSubItem();
            status.Text = (user.Location.ToString()).RemoveUnderScore();
            if (user.Location == BattleNetFriendsLocation.NOTCHAT)
                status.ForeColor = Color.Red;
            else
                status.ForeColor = Color.Green;
            item.SubItems.Add(status);

            status = new ListViewItem.ListViewSubItem();
            status.ForeColor = Color.White;
            status.Text = user.LocationInformation;
            item.SubItems.Add(status);
            // The finished row carries the username, status, location and information cells, in
            // that order.
            ucFriends.AddItem(item);
        }

        //Manage clan members adding to list
        public void AddUserToClan(BattleNetClanUser user)
        {
            // Builds a two-cell clan row (name and status) and places it according to the member's
            // rank.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => AddUserToClan(user)));
                return;
            }
            if (BotCore.Main.GetSelectedTab().PageType != TabPageExPageType.BattleNetProfile)
                return;
            var myBot = BotCore.Main.GetSelectedTab().Bot;
            var item = new ListViewItem();
            item.Name = user.Name;
            item.Text = myBot.FormatUserName(user.Name, myBot.Pro.BotSettings.UserRealmFormat);
            // The rank enum's numeric value is the index into ClanIcons, so that image list's
            // order must follow the enum values.
            item.ImageIndex = (int) user.Rank;
            item.UseItemStyleForSubItems = false;
            item.ForeColor = Color.White;
            var status = new ListViewItem.ListViewSubItem();
            status.Text = user.Status.ToString();
            // Only OFFLINE and ONLINE set a colour; any other status keeps the subitem's default
            // colour.
            switch (user.Status)
            {
                case BattleNetClanStatus.OFFLINE:
                    status.ForeColor = Color.Red;
                    break;
                case BattleNetClanStatus.ONLINE:
                    status.ForeColor = Color.Green;
                    break;
            }
            item.SubItems.Add(status);
            // Chieftain rows are inserted at index 0 and Grunt rows at index 1; every other rank
            // is appended. Example: with rows [Chieftain, A], a Grunt arriving gives [Chieftain,
            // Grunt, A].
            if (user.Rank == BattleNetClanRank.Chieftain)
            {
                ucClan.InsertItem(item, 0);
                return;
            }
            if (user.Rank == BattleNetClanRank.Grunt)
            {
                ucClan.InsertItem(item, 1);
                return;
            }
            ucClan.AddItem(item);
        }

        /// <summary>
        /// Builds the same row as AddUserToClan and sends it to ucClan.UpdateItem, passing the same
        /// rank positions.
        /// </summary>
        public void UpdateUserToClan(BattleNetClanUser user)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => UpdateUserToClan(user)));
                return;
            }
            if (BotCore.Main.GetSelectedTab().PageType != TabPageExPageType.BattleNetProfile)
                return;
            var myBot = BotCore.Main.GetSelectedTab().Bot;
            var item = new ListViewItem();
            item.Name = user.Name;
            item.Text = myBot.FormatUserName(user.Name, myBot.Pro.BotSettings.UserRealmFormat);
            item.ImageIndex = (int) user.Rank;
            item.UseItemStyleForSubItems = false;
            item.ForeColor = Color.White;
            var status = new ListViewItem.ListViewSubItem();
            status.Text = user.Status.ToString();
            switch (user.Status)
            {
                case BattleNetClanStatus.OFFLINE:
                    status.ForeColor = Color.Red;
                    break;
                case BattleNetClanStatus.ONLINE:
                    status.ForeColor = Color.Green;
                    break;
            }
            item.SubItems.Add(status);
            // Chieftain uses position 0 and Grunt position 1, as in AddUserToClan; other ranks are
            // updated without a position.
            if (user.Rank == BattleNetClanRank.Chieftain)
            {
                ucClan.UpdateItem(item, 0);
                return;
            }
            if (user.Rank == BattleNetClanRank.Grunt)
            {
                ucClan.UpdateItem(item, 1);
                return;
            }
            ucClan.UpdateItem(item);
        }

        /// <summary>
        /// Unlike the friend and clan builders, this takes the bot explicitly and does not check
        /// the selected tab, so the caller decides whose users are shown.
        /// </summary>
        public void AddUserToChannel(UserItem user, Bot bot)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => AddUserToChannel(user, bot)));
                return;
            }
            var item = new ListViewItem();
            item.Name = user.User.Name;
            item.Text = bot.FormatUserName(user.User.Name, bot.Pro.BotSettings.UserRealmFormat);
            item.Font = GlobalConfig.ListViewFont;
            item.UseItemStyleForSubItems = false;
            // The icon depends on both the client code and the user flags, which are converted to
            // int for Icons.GetIcon.
            item.ImageIndex = Icons.GetIcon(user.User.Client, Convert.ToInt32(user.User.Flags));
            // The name colour comes from the bot's ClientColor for this user, and the hover text
            // comes from GenerateChannelTooltip; ShowItemToolTips was enabled for this list in
            // UcListsLoad.
            item.ForeColor = bot.ClientColor(user);
            item.ToolTipText = GenerateChannelTooltip(user);

            var ping = new ListViewItem.ListViewSubItem();
            ping.Text = user.User.Ping.ToString();
            // The bot picks the ping cell's colour from the numeric ping value.
            ping.ForeColor = bot.GetPingColor(user.User.Ping);
            ping.Font = GlobalConfig.ListViewFont;
            item.SubItems.Add(ping);
            // A user carrying either the Channel_Operator or the Blizzard_Representative flag is
            // inserted at index 0; everyone else is appended.
            if ((user.User.Flags & BattleNetUserFlags.Channel_Operator) == BattleNetUserFlags.Channel_Operator || (user.User.Flags & BattleNetUserFlags.Blizzard_Representative) == BattleNetUserFlags.Blizzard_Representative)
            {
                ucChannel.InsertItem(item, 0);
                return;
            }
            ucChannel.AddItem(item);
        }

        /// <summary>
        ///     Generate a tooltp from the user's stats.  Makes it easier to show to see user stats
        /// </summary>
        /// <param name="user">UserItem containing User stats</param>
        /// <returns></returns>
        public string GenerateChannelTooltip(UserItem user)
        {
            // Client codes D2DV and D2XP with OpenCharacter false get character details. Arguments
            // are not in placeholder order: {8} is the username, {6} the client and {9} the user
            // flags, so editing the list means keeping these indices matched.
            if (user.User.Client == "D2DV" || user.User.Client == "D2XP")
                if (!user.User.OpenCharacter)
                    return
                        string.Format(
                                      "Username {8}\nClient {6}\nPing {7}\nFlags {9}\nCharacter Name {0}\nCharacter {1}\nLevel {2}\nAct: {3}\nFlags {4}\nLadder {5}\nFiltered: {10}",
                                      user.User.CharacterName,
                                      string.Format("{0}", user.User.D2CharacterClass).RemoveUnderScore(),
                                      user.User.Level, user.User.D2IsExpansion
                                          ? string.Format("{0}", user.User.D2ExpansionActs).RemoveUnderScore()
                                          : string.Format("{0}", user.User.D2OriginalActs).RemoveUnderScore(),
                                      (user.User.D2CharacterFlags & BattleNetD2CharacterFlags.Expansion) == BattleNetD2CharacterFlags.Expansion ? "Expansion" : "Regular",
                                      user.User.D2IsLadder, user.User.Client, user.User.Ping, user.User.Name,
                                      string.Format("{0}", user.User.Flags).RemoveUnderScore(), user.IsFiltered);

            // For the same two clients with OpenCharacter true, no character data exists to show,
            // so the tooltip says "Character N/A".
            if (user.User.Client == "D2DV" || user.User.Client == "D2XP")
                if (user.User.OpenCharacter)
                    return
                        string.Format(
                                      "Username {0}\nClient {1}\nPing {2}\nFlags {3}\nCharacter N/A\nFiltered: {4}",
                                      user.User.Name, user.User.Client, user.User.Ping,
                                      string.Format("{0}", user.User.Flags).RemoveUnderScore(), user.IsFiltered);

            // This client group adds wins, ladder rating and ladder rank after the basic fields.
            if (user.User.Client == "STAR" || user.User.Client == "SEXP" || user.User.Client == "W2BN" ||
                user.User.Client == "JSTR")
                return
                    string.Format(
                                  "Username {0}\nClient {1}\nPing {2}\nFlags {3}\nWins {4}\nLadder Rating {5}\nLadder Rank {6}\nFiltered: {7}",
                                  user.User.Name, user.User.Client, user.User.Ping,
                                  string.Format("{0}", user.User.Flags).RemoveUnderScore(), user.User.Wins,
                                  user.User.LadderRating,
                                  user.User.LadderRank, user.IsFiltered);

            // For WAR3 and W3XP the clan line is folded into {6}: a null or empty Clan gives
            // "\nClan N/A", otherwise "\nClan " followed by the value, so it appears on its own
            // line after Level.
            if (user.User.Client == "WAR3" || user.User.Client == "W3XP")
                return
                    string.Format(
                                  "Username {0}\nClient {1}\nPing {2}\nFlags {3}\nIcon {4}\nLevel {5}{6}\nFiltered: {7}",
                                  user.User.Name, user.User.Client, user.User.Ping,
                                  string.Format("{0}", user.User.Flags).RemoveUnderScore(), user.User.Icon,
                                  user.User.Level,
                                  string.IsNullOrEmpty(user.User.Clan) ? "\nClan N/A" : "\nClan " + user.User.Clan,
                                  user.IsFiltered);

            // Any other client code, including empty, gets only name, client, ping, flags and the
            // filter state.
            return
                string.Format(
                              "Username {0}\nClient {1}\nPing {2}\nFlags {3}\nFiltered: {4}",
                              user.User.Name, user.User.Client, user.User.Ping,
                              string.Format("{0}", user.User.Flags).RemoveUnderScore(), user.IsFiltered);
        }

        /// <summary>
        ///     Show bot profiles when running multiple icons
        /// </summary>
        public void ShowConsoleProfiles()
        {
            // Repurposes the channel list as a list of every loaded bot, clearing all three lists
            // first.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(ShowConsoleProfiles));
                return;
            }
            // The final caption of column 1 is "Status", which describes the connection cell added
            // to each row below.
            ucChannel.lstView.Columns[1].Text = "Profile";
            ucChannel.lstView.Columns[1].Text = "Status";
            ucChannel.ClearList();
            ucClan.ClearList();
            ucFriends.ClearList();
            ucChannel.SetStatus("Profiles");
            // Each bot becomes one row keyed by Pro.ConfigFile; that Name is what
            // HandleConsoleMenu and the contextMenuStrip2 handlers pass to BotCore.FindBot.
            foreach (var bot in BotCore.Bots)
            {
                // The display text is TabProfileName when DisplayNameAndServerForProfile is set
                // and ProfileName otherwise; the name is green for a connected bot and red
                // otherwise.
                var item = new ListViewItem
                {
                    Name = bot.Pro.ConfigFile,
                    Text =
                        GlobalConfig.DisplayNameAndServerForProfile
                            ? bot.TabProfileName
                            : bot.ProfileName,
                    Font = GlobalConfig.ListViewFont,
                    UseItemStyleForSubItems = false,
                    ForeColor = bot.Con.IsConnected ? Color.Green : Color.Red
                };
                // Icons are only assigned once the icon set is loaded, so rows built before then
                // keep no image index.
                if (Icons.IsLoaded)
                    item.ImageIndex = Icons.GetIcon(
                                                    bot.Pro.ConnectionSettings.client.ToString(), 0);
                // The second cell shows the current channel when connected and "offline"
                // otherwise, coloured to match the row.
                var ping = new ListViewItem.ListViewSubItem
                {
                    Text = bot.Con.IsConnected ? bot.Con.CurrentChannel : "offline",
                    Font = GlobalConfig.ListViewFont,
                    ForeColor =
                        bot.Con.IsConnected
                            ? Color.Green
                            : Color.Red
                };
                item.SubItems.Add(ping);
                ucChannel.AddItem(item);
            }
        }

        /// <summary>
        /// Builds the same row as AddUserToChannel, but only for the selected bot, so changes to
        /// users of bots on other tabs leave the list untouched.
        /// </summary>
        public void UpdateUserInChannel(UserItem user, Bot bot)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => UpdateUserInChannel(user, bot)));
                return;
            }
            if (!bot.IsSelected)
                return;
            var item = new ListViewItem();
            item.Name = user.User.Name;
            item.Text = bot.FormatUserName(user.User.Name, bot.Pro.BotSettings.UserRealmFormat);
            item.Font = GlobalConfig.ListViewFont;
            item.UseItemStyleForSubItems = false;
            item.ImageIndex = Icons.GetIcon(user.User.Client, Convert.ToInt32(user.User.Flags));
            item.ForeColor = bot.ClientColor(user);
            item.ToolTipText = GenerateChannelTooltip(user);

            var ping = new ListViewItem.ListViewSubItem();
            ping.Text = user.User.Ping.ToString();
            ping.ForeColor = bot.GetPingColor(user.User.Ping);
            ping.Font = GlobalConfig.ListViewFont;
            item.SubItems.Add(ping);
            // This uses the same top-of-list test as AddUserToChannel. If a pinned user's icon
            // index differs from the listed row's, the row is moved to index 0 instead of being
            // updated in place. That keeps it at the top after a flag change.
            if ((user.User.Flags & BattleNetUserFlags.Channel_Operator) == BattleNetUserFlags.Channel_Operator || (user.User.Flags & BattleNetUserFlags.Blizzard_Representative) == BattleNetUserFlags.Blizzard_Representative)
            {
                var useritem = ucChannel.FindItem(item.Name);
                if (useritem != null)
                {
                    if (useritem.ImageIndex != item.ImageIndex)
                        ucChannel.UpdateItem(item, 0);
                    else
                        ucChannel.UpdateItem(item);
                }
                else
                    ucChannel.InsertItem(item, 0);
                return;
            }
            // Users without either pinning flag are updated in place with no position.
            ucChannel.UpdateItem(item);
        }

        public void ClearChannel()
        {
            ucChannel.ClearList();
        }

        public void CleanFriends()
        {
            ucFriends.ClearList();
        }

        public void ClearClan()
        {
            ucClan.ClearList();
        }

        //Remove a clan member from the list
        public void RemoveUserFromClan(string username)
        {
            // Rows are keyed by raw username in Name, so removal needs the raw name, not the
            // formatted display text.
            ucClan.RemoveItem(username);
        }

        public void RemoveUserInChannel(BattleNetFormatUser user)
        {
            // Uses the user's Name, the same key AddUserToChannel stores in the row's Name.
            ucChannel.RemoveItem(user.Name);
        }

        //remove friend
        public void RemoveUserFromFriends(string username)
        {
            ucFriends.RemoveItem(username);
        }

        //Ask for profile information.  The Bnet object takes care of the rest.
        private void profileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Requests a profile for each selected row from the selected tab's connection; a row
            // with an empty Name ends the loop, so any rows after it are not requested.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                BotCore.Main.GetSelectedTab().Bot.Con.RequestProfile(username, 0);
            }
        }

        /// <summary>
        /// Exposes the inner tab control that SelectedList reads; the setter replaces the field
        /// through tcControl's Invoke when called off its thread.
        /// </summary>
        public TabControl MyTabs
        {
            get { return tcControl; }
            set
            {
                if (tcControl.InvokeRequired)
                    tcControl.Invoke(
                                    new MethodInvoker(
                                                      () =>
                                                      {
                                                          tcControl = value;
                                                      }));
                else
                    tcControl = value;
            }
        }

        #endregion

        #region MenuFunctions

        private void toggleFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Flips each selected user's filter state, locks it, and rebuilds the row so the
            // tooltip's Filtered line shows the new value.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                if (string.IsNullOrEmpty(lst.Name))
                    return;
                var curbot = BotCore.Main.GetSelectedTab().Bot;
                // The lookup compares the raw Name key against User.Name with exact string
                // equality; a row with no matching channel user ends the loop.
                var user = curbot.Con.UserList.UsersInChannel.Find(u => u.User.Name == lst.Name);
                if (user == null)
                    return;
                user.LockFilterStatus(!user.IsFiltered);
                UpdateUserInChannel(user, curbot);
            }
        }

        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Rows here come from ShowConsoleProfiles, so each Name is a profile key resolved by
            // FindBot; a row with no matching bot ends the loop.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                var curbot = BotCore.FindBot(username);
                if (curbot == null)
                    return;
                curbot.Con.Connect();
            }
        }

        private void DoConnect(object o)
        {
            var curbot = (Bot) o;
            curbot.Con.Connect();
        }

        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Mirrors connectToolStripMenuItem_Click but calls Disconnect on each bot found.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                var curbot = BotCore.FindBot(username);
                if (curbot == null)
                    return;
                curbot.Con.Disconnect();
            }
        }

        private void editProfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Uses the first selected row only, and reuses a single ProfileManagerForm stored on
            // BotCore.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            if (string.IsNullOrEmpty(SelectedList.lstView.SelectedItems[0].Name))
                return;
            var curbot = BotCore.FindBot(SelectedList.lstView.SelectedItems[0].Name);
            if (curbot == null)
                return;
            // The form is recreated when it was never made or has already been disposed, since a
            // disposed form cannot be shown again.
            if (BotCore.ProfileManager == null)
                BotCore.ProfileManager = new ProfileManagerForm();
            if (BotCore.ProfileManager.IsDisposed)
                BotCore.ProfileManager = new ProfileManagerForm();
            // Showing the form before SelectProfile lets the manager open with the bot's profile
            // selected.
            BotCore.ProfileManager.Show();
            BotCore.ProfileManager.SelectProfile(curbot.Pro);
        }

        //Hide/Show console tab.  You can still access the console via clicking the icon of your bot
        private void toggleTabToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // For each selected bot, GUI is read first to choose HideTab or ShowTab, then inverted
            // and saved. Example: GUI true hides the tab and saves GUI as false.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var curbot = BotCore.FindBot(lst.Name);
                if (curbot == null)
                    return;
                if (curbot.Pro.BotSettings.GUI)
                    BotCore.HideTab(curbot);
                else
                    BotCore.ShowTab(curbot);
                curbot.Pro.BotSettings.GUI = !curbot.Pro.BotSettings.GUI;
                BotCore.SaveProfile(curbot.Pro);
            }
        }

        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            // Queues "/whois name" on the selected tab's connection for each selected row.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                BotCore.Main.GetSelectedTab().Bot.Con.EnqueueMessage("/whois " + username);
            }
        }

        private void toolStripMenuItem4_Click(object sender, EventArgs e)
        {
            // Copies only the first selected row's raw username, clearing the clipboard first.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            var username = SelectedList.lstView.SelectedItems[0].Name;
            if (string.IsNullOrEmpty(username))
                return;
            Clipboard.Clear();
            Clipboard.SetText(username);
        }

        private void toolStripMenuItem5_Click(object sender, EventArgs e)
        {
            // Prefixes "/w name " to the typed text for the first selected row, e.g. "hi" becomes
            // "/w name hi", then puts the caret at the end.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            var username = SelectedList.lstView.SelectedItems[0].Name;
            if (string.IsNullOrEmpty(username))
                return;
            BotCore.Main.ChatText.Text = "/w " + username + " " + BotCore.Main.ChatText.Text;
            BotCore.Main.ChatText.SelectionStart = BotCore.Main.ChatText.Text.Length;
            BotCore.Main.ChatText.Focus();
        }

        private void toolStripMenuItem6_Click(object sender, EventArgs e)
        {
            // Same chat prefix as the double-click handler, using the first selected row.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            var username = SelectedList.lstView.SelectedItems[0].Name;
            if (string.IsNullOrEmpty(username))
                return;
            BotCore.Main.ChatText.Text = "@" + username + ", " + BotCore.Main.ChatText.Text;
            BotCore.Main.ChatText.SelectionStart = BotCore.Main.ChatText.Text.Length;
            BotCore.Main.ChatText.Focus();
        }

        //Kick someone
        private void toolStripMenuItem7_Click(object sender, EventArgs e)
        {
            // Queues "/kick name" for each selected row on the selected tab's connection.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                BotCore.Main.GetSelectedTab().Bot.Con.EnqueueMessage("/kick " + username);
            }
        }

        //Ban someone
        private void toolStripMenuItem8_Click(object sender, EventArgs e)
        {
            // Queues "/ban name" with no reason text, unlike the Banlist item, which appends
            // "Banned".
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                BotCore.Main.GetSelectedTab().Bot.Con.EnqueueMessage("/ban " + username);
            }
        }

        private void toolStripMenuItem9_Click(object sender, EventArgs e)
        {
            // Queues "/ignore name" for each selected row.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                BotCore.Main.GetSelectedTab().Bot.Con.EnqueueMessage("/ignore " + username);
            }
        }

        private void toolStripMenuItem11_Click(object sender, EventArgs e)
        {
            // Queues "/unignore name" for each selected row.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                BotCore.Main.GetSelectedTab().Bot.Con.EnqueueMessage("/unignore " + username);
            }
        }

        private void safelistToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Adds each user to the bot's database with DbFlags.Sacred, passing the bot's own
            // login name as the second argument, and saves after each user.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                var curbot = BotCore.Main.GetSelectedTab().Bot;
                curbot.MyDatabase.AddUser(username, curbot.Con.Settings.username, DbFlags.Sacred);
                curbot.MyDatabase.Save();
                var user =
                    curbot.Con.UserList.UsersInChannel.Find(u => u.User.Name == username);
                // A user not in the channel still gets the database entry; only the list refresh
                // is skipped with continue, whereas an empty Name ends the whole loop.
                if (user == null)
                    continue;
                user.LockFilterStatus(false);
                UpdateUserInChannel(user, curbot);
            }
        }

        private void toolStripMenuItem13_Click(object sender, EventArgs e)
        {
            // Records each user as DbFlags.Banned, saves, queues "/ban name Banned" and locks the
            // user as filtered.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                var curbot = BotCore.Main.GetSelectedTab().Bot;
                curbot.MyDatabase.AddUser(username, curbot.Con.Settings.username, DbFlags.Banned);
                curbot.MyDatabase.Save();
                curbot.Con.EnqueueMessage("/ban " + username + " Banned");
                var user =
                    curbot.Con.UserList.UsersInChannel.Find(u => u.User.Name == username);
                if (user == null)
                    continue;
                // Locking the filter to true keeps the channel user marked filtered; the rebuilt
                // row's tooltip shows this.
                user.LockFilterStatus(true);
                UpdateUserInChannel(user, curbot);
            }
        }

        private void clearFlagsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Removes each user's database entry and unlocks the filter to false, refreshing the
            // row when the user is still in the channel.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                var curbot = BotCore.Main.GetSelectedTab().Bot;
                curbot.MyDatabase.RemoveUser(username);
                var user =
                    curbot.Con.UserList.UsersInChannel.Find(u => u.User.Name == username);
                if (user == null)
                    continue;
                user.LockFilterStatus(false);
                UpdateUserInChannel(user, curbot);
            }
        }

        private void unloadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            // Walks the selection by index, resolving each row's profile key with FindBot and
            // calling UnloadMe on that bot.
            for (var i = 0; i < SelectedList.lstView.SelectedItems.Count; i++)
            {
                var username = SelectedList.lstView.SelectedItems[i].Name;
                if (string.IsNullOrEmpty(username))
                    return;
                var curbot = BotCore.FindBot(username);
                curbot.UnloadMe();
            }
        }

        private void ToolStripMenuItem14Click(object sender, EventArgs e)
        {
            // Queues "/f a name" for each selected row on the selected tab's connection.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                BotCore.Main.GetSelectedTab().Bot.Con.EnqueueMessage("/f a " + username);
            }
        }

        private void ToolStripMenuItem15Click(object sender, EventArgs e)
        {
            // Queues "/f r name" for each selected row, the counterpart of the Friend item.
            if (SelectedList.lstView.SelectedItems.Count == 0)
                return;
            foreach (ListViewItem lst in SelectedList.lstView.SelectedItems)
            {
                var username = lst.Name;
                if (string.IsNullOrEmpty(username))
                    return;
                BotCore.Main.GetSelectedTab().Bot.Con.EnqueueMessage("/f r " + username);
            }
        }

        #endregion
    }
}
