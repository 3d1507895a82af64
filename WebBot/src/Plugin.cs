/*
 * Implements the host's plugin interface: Initialize loads stored login details, builds the menu
 * and posts a notice to chat. Connect, the command handlers and the reconnect timer all share one
 * WebBotApi, creating it on first use and calling Restart on it afterwards. Command handlers act
 * only when the user holds the command's flags or the command came from the bot itself. UnloadMe
 * detaches the timer and socket handlers, removes the menu and commands, disposes the API and then
 * asks the host to unload. The interface's Unload goes through the same path.
 */
using System;
using System.Drawing;
using System.Resources;
using Asgard3.Core.Plugin;
using Asgard3.Core.BattleNetClient;
using System.Timers;

namespace WebBot
{
    public class Plugin : IPlugin
    {
        /// <summary>
        /// The Asgard3.3 Host.
        /// </summary>
        public IHost Host { get; set; }

        /// <summary>
        /// The Web API.
        /// </summary>
        internal WebBotApi WebBot { get; set; }

        /// <summary>
        /// The Reconnect Timer.
        /// </summary>
        public System.Timers.Timer Reconnect { get; set; }

        /// <summary>
        /// Should we auto reconnect to webbot websocket.
        /// </summary>
        public bool AutoConnect { get; set; }

        /// <summary>
        /// Our Plugin Menu.
        /// </summary>
        internal Menu Menu { get; set; }

        /// <summary>
        /// Our Web Authentication Info.
        /// </summary>
        internal WebBotSettings Login { get; set; }

        #region Plugin Information
        /// <summary>
        /// Gets the author of the plugin.
        /// </summary>
        /// <returns>The name of the plugin author.</returns>
        string IPlugin.Author
        {
            get { return "Alex Example"; }
        }

        /// <summary>
        /// Returns the name of the plugin.
        /// </summary>
        /// <returns>The name of the plugin.</returns>
        string IPlugin.Name
        {
            get { return "WebBot"; }
        }

        /// <summary>
        /// Description of the plugin.
        /// </summary>
        /// <returns>The description of the plugin.</returns>
        string IPlugin.Description
        {
            get { return "A BnetWeb WebBot Plugin."; }
        }

        /// <summary>
        /// The Filename of the plugin.
        /// </summary>
        /// <returns>The Filename of the plugin.</returns>
        string IPlugin.Filename
        {
            get { return "WebBot.dll"; }
        }

        /// <summary>
        /// The URL to download the plugin from.
        /// </summary>
        /// <returns>The URL for Asgard to download from</returns>
        string IPlugin.URL
        {
            get { return "http://www.plugins.example/downloads/asgard3/plugins/webbot.dll"; }
        }
        #endregion

        /// <summary>
        /// Initializes all needed objects when plugin is created.
        /// </summary>
        void IPlugin.Initialize(IHost host)
        {
            Host = host;
            // Login must be set before the menu or any connect path runs, since those read its
            // Username and Password.
            Login = Settings.LoadSettings(Host);
            Menu = new Menu(this);
            Host.AddChat(Color.Red, "WebBot plugin is now defunct since bnetweb shutdown....");
        }
        private void Client_HandleSocketEvent(ServiceType sck, SocketEvent sckEvent, string user, string message)
        {
            if ((sck == ServiceType.BNET) && (sckEvent == SocketEvent.Connected))
            {
                // Auto-connects only when Battle.net connects, no API exists yet and both
                // credentials are stored, so later Battle.net reconnects don't restart an existing
                // session.
                if ((WebBot == null) && (Login.AutoConnect) && (!string.IsNullOrEmpty(Login.Username)) && (!string.IsNullOrEmpty(Login.Password)))
                {
                    Connect();
                }
            }
        }
        private void Handle_Whisper(string Command, UserItem u, string message, CommandLocation From)
        {
            // Users need the flags configured for this command; commands typed in the bot itself
            // skip the check.
            if ((Host.UserDatabase.CanUser(u.User.Name, Host.CommandFlags[Command])) || (From == CommandLocation.InBot))
            {
                if (WebBot == null) { return; }
                WebBot.ShowWhispers = !WebBot.ShowWhispers;
                // The toggled value is saved under the WebBotShowWhispers key.
                Host.SaveSetting("WebBotShowWhispers", WebBot.ShowWhispers);
            }
        }
        private void Handle_Clear(string Command, UserItem u, string message, CommandLocation From)
        {
            if ((Host.UserDatabase.CanUser(u.User.Name, Host.CommandFlags[Command])) || (From == CommandLocation.InBot))
            {
                if (WebBot == null) { return; }
                WebBot.ClearChat();
                Host.AddChat(Color.Gold, "Chat Cleared!");
            }
        }
        private void Handle_Connect(string Command, UserItem u, string message, CommandLocation From)
        {
            if ((Host.UserDatabase.CanUser(u.User.Name, Host.CommandFlags[Command])) || (From == CommandLocation.InBot))
            {
                if (!string.IsNullOrEmpty(message))
                {
                    // Splits on single spaces: "name pass" gives two parts and connects. "name"
                    // alone gives one part and nothing happens. "name  pass" with two spaces gives
                    // an empty second part, so Connect then refuses. Parts past the second are
                    // ignored.
                    string[] Messages = message.Split(" ".ToCharArray());
                    if (Messages.Length > 1)
                    {
                        Login.Username = Messages[0];
                        Login.Password = Messages[1];
                        Connect();
                    }
                }
                else
                {
                    // With no arguments the previously stored credentials are used.
                    Connect();
                }
            }
        }
        public void Connect()
        {
            // Does nothing, without any message, unless both credentials are present.
            if ((!string.IsNullOrEmpty(Login.Username) && (!string.IsNullOrEmpty(Login.Password))))
            {
                if (WebBot != null)
                {
                    WebBot.Restart();
                }
                else
                {
                    WebBot = new WebBotApi(this);
                    WebBot.Restart();
                }
            }
        }
        public void Disconnect()
        {
            Host.AddChat(Color.Gold, "Disconnecting!");
            if (WebBot != null)
            {
                WebBot.Disconnect();
            }
        }
        public void UnloadMe()
        {
            Host.AddChat(Color.Gold, "Unloading!");
            if (Reconnect != null)
            {
                // Removing a fresh delegate works because delegates compare equal by target and
                // method.
                Reconnect.Elapsed -= new ElapsedEventHandler(Reconnect_Elapsed);
            }
            Menu.Dispose();
            Host.Client.HandleSocketEvent -= new BattleNetClient.DelegateSocketEvent(Client_HandleSocketEvent);
            Host.RemoveCommand("webbotconnect");
            Host.RemoveCommand("wbc");
            Host.RemoveCommand("wbsw");
            Host.RemoveCommand("webbotshowwhispers");
            Host.RemoveCommand("wbclear");
            Host.RemoveCommand("webbotclearchat");
            // The API is disposed before the host unloads the plugin.
            if (WebBot != null) { WebBot.Dispose(); }
            Host.UnloadPlugin();
        }
        void IPlugin.Unload()
        {
            UnloadMe();
        }
        public void StartReconnect()
        {
            if (Reconnect == null)
            {
                // 300000 ms is five minutes. The handler stops the timer, so each StartReconnect
                // call yields one retry.
                Reconnect = new Timer(300000);
                Reconnect.Elapsed += new ElapsedEventHandler(Reconnect_Elapsed);
            }
            Reconnect.Start();
        }
        private void Reconnect_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread. Stopping first keeps the timer from firing
            // again while Restart runs.
            Reconnect.Stop();
            if (WebBot != null)
            {
                WebBot.Restart();
            }
            else
            {
                WebBot = new WebBotApi(this);
                WebBot.Restart();
            }
        }
    }
}
