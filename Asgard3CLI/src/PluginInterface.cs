/*
 * Gives each loaded plugin a host object tied to one bot and one plugin, and forwards the plugin's
 * calls to that bot. Chat output, replies, commands, settings and the client connection all go
 * through the bot, tagged with the plugin so the bot knows the source. Calls that need a window,
 * menu, tab or profile dialog do nothing or throw NotSupportedException in this console host. Chat
 * messages the bot raises are re-raised through EventPluginAddChat.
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

namespace Asgard3_CLI {
    public class PluginInterface : IHost {
        private readonly Bot _bot;
        private readonly IPlugin _plug;
        public PluginInterface(Bot bot, IPlugin plug) {
            _bot = bot;
            _plug = plug;
            // The event passes along the plugin it was given without filtering, so each interface
            // on a bot re-raises the messages of every plugin on that bot.
            bot.EventPluginMessage += BotEventPluginMessage;
        }

        private void BotEventPluginMessage(IPlugin plug, Color color, string text) {
            if (EventPluginAddChat != null)
                EventPluginAddChat(plug, color, text);
        }

        public UserDatabaseList UserDatabase {
            get { return _bot.MyDatabase; } set { _bot.MyDatabase = value; }
        }

        public string FormatUsername(string username, FormatUserNameType typ) {
            return _bot.FormatUserName(username, typ);
        }

        public string GetProfileFilename() {
            return _bot.Pro.ConfigFile;
        }

        public void ShowForm(object frm) {
        }


        public void UnloadProfile() {
            //no.
        }

        public void SetPluginMenu(ToolStripMenuItem menu) {
        }

        public void RemovePluginMenu(ToolStripMenuItem menu) {
        }

        public void AddChat(Color chatColor, string msg) {
            _bot.AddChat(_plug, chatColor, msg);
        }

        public void UnloadPlugin() {
            // This removes only the plugin from the bot's list; commands it added stay until
            // RemoveCommand is called.
            _bot.Plugins.Remove(_plug);
        }

        public BattleNetClient Client {
            get { return _bot.Con; } set { _bot.Con = value; }
        }

        public void SaveSetting(string variablename, object variable) {
            // The value is stored under the plugin's Name, and the whole profile is written at
            // once.
            _bot.Pro.PluginVariables.AddVariable(_plug.Name, variablename, variable);
            Functions.SaveProfile(_bot.Pro);
        }

        public object GetSetting(string variablename) {
            return _bot.Pro.PluginVariables.FindVariable(_plug.Name, variablename).Variable;
        }

        public void ShowProfileConfigWindow() {
        }

        public void AddCommand(string commandName, DbFlags flags, ParseCommand commandCallBack) {
            // Names are stored upper-cased, so "ban" and "BAN" map to one entry. Adding a name
            // that already exists makes Dictionary.Add throw an ArgumentException, and in that
            // case the flags are not added.
            _bot.Commands.Add(commandName.ToUpper(), commandCallBack);
            _bot.CommandFlags.Add(commandName.ToUpper(), flags);
        }

        public void RemoveCommand(string commandName) {
            // Dictionary.Remove returns false for a missing name and does not throw.
            _bot.Commands.Remove(commandName.ToUpper());
            _bot.CommandFlags.Remove(commandName.ToUpper());
        }

        public Dictionary<string, ParseCommand> CommandDictionary {
            get { return _bot.Commands; }
        }

        public Dictionary<string, DbFlags> CommandFlags {
            get { return _bot.CommandFlags; }
        }

        public TabPage AddListView(string name, ucListView lstView) {
            throw new NotSupportedException();
        }

        public void RemoveListView(TabPage tp) {
            throw new NotSupportedException();
        }

        public ProfileDatabase GetEntireProfile() {
            return _bot.Pro;
        }

        /// <summary>
        /// Profile saving is handled by the bot and by SaveSetting, so this call does nothing.
        /// </summary>
        public void SaveProfile(ProfileDatabase pd) {
            //no.
        }

        public void Respond(UserItem u, string message, CommandLocation commandLocation) {
            _bot.Respond(_plug, u, message, commandLocation);
        }

        public void Respond(UserItem u, CommandLocation commandLocation, string format, params object[] objs) {
            _bot.Respond(_plug, u, commandLocation, format, objs);
        }

        public bool CanDoCommand(string username, DbFlags flags, CommandLocation commandLocation) {
            return _bot.CanDoCommand(username, flags, commandLocation);
        }

        public event PluginAddChat EventPluginAddChat;
    }
}
