/*
 * Adapts one bot and one plugin to the IHost contract, so the plugin reaches the bot's database,
 * connection, commands, chat, settings and menus through this object. Each instance holds the
 * plugin it serves and passes it on with chat, responses and setting lookups, so these are tied to
 * that plugin. Most work that touches forms or menus is moved onto the main form's thread with
 * Invoke when the caller is on another thread. The constructor subscribes to the bot's
 * plugin-message event and UnloadPlugin unsubscribes, so forwarding stops only after UnloadPlugin
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.Plugin;
using Asgard3.Core.XML;
using Asgard3.Forms;

namespace Asgard3.Classes
{
    public class PluginInterface : IHost
    {
        private Bot Bot;
        private IPlugin Plug;
        private object LockCommands = new object();
        /// <summary>
        /// Menu item most recently installed by SetPluginMenu, kept so that SetPluginMenu(null) and
        /// UnloadPlugin can take it back out of the bot's plugin menu.
        /// </summary>
        private ToolStripMenuItem _pluginMenu;

        public PluginInterface(Bot bot, IPlugin plug)
        {
            Bot = bot;
            Plug = plug;
            // The handler does not filter by plugin, so every plugin message the bot raises is
            // forwarded, including messages from other plugins.
            bot.EventPluginMessage += bot_EventPluginMessage;
        }

        private void bot_EventPluginMessage(IPlugin plug, Color color, String Text)
        {
            // Checked for null because raising an event with no subscribers would throw
            // NullReferenceException.
            if (EventPluginAddChat != null)
                EventPluginAddChat(plug, color, Text);
        }

        #region IHost Members

        public Asgard3.Core.Database.UserDatabaseList UserDatabase
        {
            get { return Bot.MyDatabase; }
            set { Bot.MyDatabase = value; }
        }

        public string FormatUsername(string username, FormatUserNameType typ)
        {
            return Bot.FormatUserName(username, typ);
        }

        public string GetProfileFilename()
        {
            return Bot.Pro.ConfigFile;
        }

        public void ShowForm(object frm)
        {
            try
            {
                // Invoke blocks until Show has run on the main form's thread; an exception from
                // the cast or from Show is discarded by the empty catch.
                BotCore.Main.Invoke(new BotCore.EmptyDelegate(() => ((Form)frm).Show()));
            }
            catch
            {                
            }
        }

        public void UnloadProfile()
        {
            // Only profiles running with a GUI have a tab page to dispose.
            if (Bot.Pro.BotSettings.GUI)
            {
                Bot.MyTabPage.Dispose();
            }
        }

        public void SetPluginMenu(ToolStripMenuItem menu)
        {
            if (menu == null)
            {
                // A null argument removes the current item; with no item installed the call does
                // nothing.
                if (_pluginMenu != null)
                {
                    RemovePluginMenu(_pluginMenu);
                    _pluginMenu = null;
                }
                return;
            }

            // From another thread the add, rebuild and notification run on the UI thread, and
            // _pluginMenu is set only after the item has been added there.
            if (BotCore.Main.InvokeRequired)
            {
                BotCore.Main.Invoke(new BotCore.EmptyDelegate(() =>
                {
                    Bot.PluginMenu.DropDownItems.Add(menu);
                    // CreateMenu rebuilds the menu and MenuChanged notifies the main form, so the
                    // new item appears.
                    Bot.CreateMenu();
                    BotCore.Main.MenuChanged(Bot);
                    _pluginMenu = menu;
                }));
                return;
            }

            _pluginMenu = menu;
            Bot.PluginMenu.DropDownItems.Add(menu);
            Bot.CreateMenu();
            BotCore.Main.MenuChanged(Bot);
        }

        public void RemovePluginMenu(ToolStripMenuItem menu)
        {
            // Same marshalling as SetPluginMenu, so the DropDownItems collection is changed only
            // on the UI thread.
            if (BotCore.Main.InvokeRequired)
            {
                BotCore.Main.Invoke(new BotCore.EmptyDelegate(() =>
                {
                    Bot.PluginMenu.DropDownItems.Remove(menu);
                    Bot.CreateMenu();
                    BotCore.Main.MenuChanged(Bot);
                }));
                return;
            }

            Bot.PluginMenu.DropDownItems.Remove(menu);
            Bot.CreateMenu();
            BotCore.Main.MenuChanged(Bot);
        }

        public void AddChat(System.Drawing.Color chatColor, string msg)
        {
            Bot.AddChat(Plug, chatColor, msg);
        }

        public void UnloadPlugin()
        {
            // Unsubscribes first, so no further messages are forwarded while removal runs.
            Bot.EventPluginMessage -= bot_EventPluginMessage;

            if (BotCore.Main.InvokeRequired)
            {
                try
                {
                    BotCore.Main.Invoke(new BotCore.EmptyDelegate(() =>
                    {
                        // Removes every entry whose Name matches, so another plugin with the same
                        // name is removed too.
                        Bot.Plugins.RemoveAll(x => x.Name == Plug.Name);

                        if (_pluginMenu != null)
                        {
                            // Inside the invoked delegate InvokeRequired is false, so
                            // RemovePluginMenu runs directly here.
                            RemovePluginMenu(_pluginMenu);
                        }

                        Bot.CreateMenu();
                    }));
                }
                catch
                {                    
                }
            }
            else
            {
                try
                {
                    Bot.Plugins.RemoveAll(x => x.Name == Plug.Name);

                    if (_pluginMenu != null)
                    {
                        RemovePluginMenu(_pluginMenu);
                    }

                    Bot.CreateMenu();
                }
                catch
                {

                }
            }
        }

        public Core.BattleNetClient.BattleNetClient Client
        {
            get
            {
                return this.Bot.Con;
            }
            set
            {
                Bot.Con = value;
            }
        }

        public void SaveSetting(string variablename, object variable)
        {
            // Always marshalled, even from the UI thread, where Control.Invoke simply runs the
            // delegate directly.
            BotCore.Main.Invoke(new BotCore.EmptyDelegate(() => { this.saveSetting(variablename, variable); }));
        }

        private void saveSetting(string variablename, object variable)
        {
            // Stored under the plugin name plus the variable name, so plugins with different names
            // keep separate values; the whole profile is written after every change.
            this.Bot.Pro.PluginVariables.AddVariable(Plug.Name, variablename, variable);

            Functions.SaveProfile(Bot.Pro);
        }

        public object GetSetting(string variablename)
        {
            return this.Bot.Pro.PluginVariables.FindVariable(Plug.Name, variablename).Variable;
        }

        public void ShowProfileConfigWindow()
        {
            if (BotCore.Main.InvokeRequired)
            {
                BotCore.Main.Invoke(new BotCore.EmptyDelegate(() =>
                    {
                        // Re-enters on the UI thread, where InvokeRequired is false, so the code
                        // below runs there exactly once.
                        ShowProfileConfigWindow();
                    }));
                return;
            }

            if (BotCore.ProfileManager == null)
            {
                // The profile manager form is created lazily and shared through BotCore.
                BotCore.ProfileManager = new ProfileManagerForm();
            }

            BotCore.ProfileManager.Show();
            BotCore.ProfileManager.SelectProfile(Bot.Pro);
        }


        public void AddCommand(string commandName, DbFlags flags, ParseCommand commandCallBack)
        {
            // Names are stored upper-cased, so "say" and "Say" both map to the key "SAY";
            // Dictionary.Add throws ArgumentException if that key already exists, and the flags
            // line is then skipped.
            Bot.Commands.Add(commandName.ToUpper(), commandCallBack);
            Bot.CommandFlags.Add(commandName.ToUpper(), flags);
        }

        public void RemoveCommand(string commandName)
        {
            // Dictionary.Remove returns false for a missing key instead of throwing, so removing
            // an unknown command has no effect.
            Bot.Commands.Remove(commandName.ToUpper());
            Bot.CommandFlags.Remove(commandName.ToUpper());
        }

        public Dictionary<string, ParseCommand> CommandDictionary
        {
            get { return Bot.Commands; }
        }

        public Dictionary<string, DbFlags> CommandFlags
        {
            get { return Bot.CommandFlags; }
        }

        public TabPage AddListView(string name, ucListView lstView)
        {
            throw new NotSupportedException();
        }

        public void RemoveListView(TabPage tp)
        {
            throw new NotSupportedException();
        }

        public ProfileDatabase GetEntireProfile()
        {
            return Bot.Pro;
        }




        public void SaveProfile(ProfileDatabase pd)
        {
            if (BotCore.Main.InvokeRequired)
            {
                // Same marshalling as the menu methods; this path saves through
                // BotCore.SaveProfile, whereas saveSetting uses Functions.SaveProfile.
                BotCore.Main.Invoke(new BotCore.EmptyDelegate(() => BotCore.SaveProfile(pd)));
                return;
            }
            BotCore.SaveProfile(pd);
        }

        public void Respond(UserItem u, string message, CommandLocation commandLocation)
        {
            // Passes Plug so the bot knows which plugin is responding.
            Bot.Respond(Plug, u, message, commandLocation);
        }

        public void Respond(UserItem u, CommandLocation commandLocation, string format, params object[] objs)
        {
            Bot.Respond(Plug, u, commandLocation, format, objs);
        }


        public bool CanDoCommand(string username, DbFlags flags, CommandLocation commandLocation)
        {
            return Bot.CanDoCommand(username, flags, commandLocation);
        }

        /// <summary>
        /// Raised for each plugin message the bot reports, through the handler subscribed in the
        /// constructor.
        /// </summary>
        public event PluginAddChat EventPluginAddChat;

        #endregion
    }
}
