/*
 * Plugs a shared message queue into the Asgard3 host. Initialize builds a QueueSystem and installs
 * it as the client's queue, registers chat commands and a Tools menu, reads saved settings, and
 * hooks socket and chat events. The queue commands (connect, master, status, disconnect) check
 * SetMOTD rights, record the caller and location, persist the server settings and drive the Client
 * link to the queue server. The chat-event handler connects, updates or drops that link as the
 * bot's channel and operator status change, but only while AutoConnect is set. Both Unload and the
 * "Unload" menu item end in DoUnload, which undoes this registration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.Plugin;
using Asgard3.Core.XML;
using System.Windows.Forms;


namespace AsgardQueueSharingSystem
{
    /// <summary>
    /// Plugin entry point; it holds the shared state (queue, client link, cached channel and
    /// operator flag) that the commands and event handlers read and change.
    /// </summary>
    public class Main : IPlugin
    {
        #region public vars
        /// <summary>
        /// Created first in Initialize and handed to the host client as its QueueSystem, so
        /// outgoing chat passes through it.
        /// </summary>
        public QueueSystem MyQ;
        public ToolStripMenuItem MyMenu = new ToolStripMenuItem();
        /// <summary>
        /// Last operator flag seen by the chat handler; a change from this value triggers a
        /// connect, update or disconnect.
        /// </summary>
        public bool IsOperator;
        /// <summary>
        /// Last channel seen by the chat handler, compared the same way as IsOperator.
        /// </summary>
        public string CurrentChannel = String.Empty;
        /// <summary>
        /// Set by each queue command to the caller, after the rights check passes.
        /// </summary>
        public UserItem lastUser;
        /// <summary>
        /// Set next to lastUser to where that command came from.
        /// </summary>
        public CommandLocation CommandLocation;
        /// <summary>
        /// Kept so DoUnload can remove the same delegate instance that Initialize added.
        /// </summary>
        private BattleNetClient.DelegateSocketEvent _socketEvent;
        private BattleNetClient.DelegateHandleBattleNetChatEvents _chatEvents;
        #endregion

        #region public properties
        public IHost Host { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public bool AutoConnect { get; set; }
        public Client QueueClient { get; set; }
        public AsgardQueueSystemSettings SettingsForm{ get; set; }
        #endregion

        #region Properties
        string IPlugin.Author
        {
        	get { return "Alex Sample"; }
        }
        string IPlugin.Name
        {
        	get { return "AsgardQueueSharingSystem"; }
        }
        string IPlugin.Description
        {
        	get { return "An advanced queue system for Asgard3 which uses the Asgard Queue Sharing Server which can be found at http://www.pluginsite.example/downloads/asgardserver/"; }
        }
        string IPlugin.Filename
        {
        	get { return "AsgardQueueSharingSystem.dll"; }
        }
        string IPlugin.URL
        {
            get { return "http://www.pluginsite.example/downloads/asgard3/plugins/AsgardQueueSharingSystem.dll"; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Looks the key up among this plugin's variables in the current profile and returns
        /// fallback when the entry or its value is null; otherwise the stored object is cast to T,
        /// which throws InvalidCastException if it holds another type.
        /// </summary>
        public T TryGetSetting<T>(string key, T fallback)
        {
            PluginVariables setting =
                Host.GetEntireProfile().PluginVariables.FindVariable("AsgardQueueSharingSystem", key);
            if (setting == null)
                return fallback;
            if(setting.Variable == null)
                return fallback;
            return (T)setting.Variable;
        }
		void IPlugin.Initialize(IHost host)
		{
			// MyQ must exist before the Client below is built and before the settings are applied
			// to it.
			MyQ = new QueueSystem(host, this);
		    Host = host;
			Host.Client.QueueSystem = MyQ;
			
            // One handler serves all three clear-queue aliases; MyCommand checks rights through
            // the flag registered for the alias used.
            var myCommand = new ParseCommand(MyCommand);

            Host.AddCommand("cq", DbFlags.CreateChannel, myCommand);
            Host.AddCommand("clearq", DbFlags.CreateChannel, myCommand);
            Host.AddCommand("clearqueue", DbFlags.CreateChannel, myCommand);
			// Each queue command is registered under a long name and a two-letter alias; DoUnload
			// removes all eleven names.
			Host.AddCommand("queueconnect", DbFlags.SetMOTD, QueueConnect);
            host.AddCommand("queuemaster", DbFlags.SetMOTD, QueueMaster);
			host.AddCommand("queuedisconnect", DbFlags.SetMOTD, QueueDisconnect);
			host.AddCommand("queuestatus", DbFlags.SetMOTD, QueueStatus);
			Host.AddCommand("qc", DbFlags.SetMOTD, QueueConnect);
            host.AddCommand("qm", DbFlags.SetMOTD, QueueMaster);
			host.AddCommand("qd", DbFlags.SetMOTD, QueueDisconnect);
			host.AddCommand("qs", DbFlags.SetMOTD, QueueStatus);
            // Built after MyQ, so the link to the queue server can reach the queue through this
            // plugin.
            QueueClient = new Client(this);

            //Toolsmenus
            var NewMenuClick = (EventHandler)MyMenusClick;
			// The Name given to each item ("AsgardQueueSettings", "Cq", "Unload") is what
			// MyMenusClick switches on.
			MyMenu.Text = "AsgardQueueSharingSystem";
			MyMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("AsgardQueueSettings", "Asgard Queue System Settings", NewMenuClick));
			MyMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("Cq", "Clear Queue", NewMenuClick));
			MyMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("Unload", "Unload Me", NewMenuClick));
			Host.SetPluginMenu(MyMenu);
			
            //Settings
            MyQ.BaseCost = TryGetSetting<int>("BaseCost", 3600);
            MyQ.Threshold = TryGetSetting<int>("Threshold", 60);
            MyQ.HighCost = TryGetSetting<int>("HighCost", 49);
            MyQ.LowCost = TryGetSetting<int>("LowCost", 23);
            MyQ.Maximum = TryGetSetting<int>("Maximum", 20500);
            MyQ.GrowthRate = TryGetSetting<int>("GrowthRate", 10);
            MyQ.BanListThreshold = TryGetSetting<int>("BanListThreshold", 3);

            // A missing "AsgardQueueConfigured" value makes the lookup or the cast throw; the
            // catch then stores empty defaults for all three keys and AutoConnect stays false.
            try
            {
                AutoConnect = (bool) host.GetSetting("AsgardQueueConfigured");
            }
            catch
            {
                host.SaveSetting("AsgardQueueConfigured", false);
                host.SaveSetting("AsgardQueueServer", String.Empty);
                host.SaveSetting("AsgardQueuePassword", String.Empty);
            }
            Host.AddChat(Color.Gold, "Loaded!");
            Host.AddChat(Color.Gold, String.Format("Will auto connect upon connection to battle.net: {0}", AutoConnect));

            // Losing the Battle.net connection also closes the queue server link.
            host.Client.HandleSocketEvent += _socketEvent = (sck, @event, user, message) =>
            {
                if (sck == ServiceType.BNET)
                {
                    if (@event == SocketEvent.Disconnected)
                    {
                        if (QueueClient.IsConnected)
                            QueueClient.MClient.Disconnect();
                    }
                }
            };

            // Reacts only to user list and flag events, which is where a channel change or a
            // change of the bot's operator status becomes visible.
            host.Client.HandleBattleNetChatEvents += _chatEvents = (id, objects) =>
            {
                if (AutoConnect)
                {
                    if (id == BattleNetChatEventID.ShowUser || id == BattleNetChatEventID.UserFlags)
                    {
                        // Acts only when the channel or the operator flag differs from the cached
                        // values, which are then updated.
                        if(CurrentChannel != Host.Client.CurrentChannel || Host.Client.IsOperator != IsOperator)
                        {
                            CurrentChannel = Host.Client.CurrentChannel;
                            IsOperator = Host.Client.IsOperator;
                            if (QueueClient.IsConnected)
                            {
                                // Losing operator status drops the link; keeping it in a new
                                // channel only reports the channel to the server.
                                if (!IsOperator)
                                    QueueClient.MClient.Disconnect();
                                else
                                    QueueClient.ChannelUpdate();
                            }
                            else
                            {
                                // Not yet connected: reconnects with the saved server and
                                // password, but only once the bot is an operator.
                                if (Host.Client.IsOperator)
                                {
                                    Server = (string) host.GetSetting("AsgardQueueServer");
                                    Password = (string) host.GetSetting("AsgardQueuePassword");
                                    Host.AddChat(Color.Gold, "Connecting to queue server: " + Server + "! ");
                                    QueueClient.Connect();
                                }
                            }
                        }
                    }
                }
            };
		}
        
		/// <summary>
		/// Forgets the saved server and password and saves the profile, clears local lines and bans
		/// with Cq, then closes the link if open.
		/// </summary>
		private void QueueDisconnect(string command, UserItem user, string message, CommandLocation location)
		{
		    // CommandLocation.InBot skips the rights check; every other location needs SetMOTD on
		    // the calling user.
		    if (location != CommandLocation.InBot)
		    {
                if (!Host.UserDatabase.CanUser(user.User.Name, DbFlags.SetMOTD))
                    return;
		    }

		    lastUser = user;
		    CommandLocation = location;

            Host.SaveSetting("AsgardQueueConfigured", false);
            Host.SaveSetting("AsgardQueueServer", String.Empty);
            Host.SaveSetting("AsgardQueuePassword", String.Empty);
            Host.SaveProfile(Host.GetEntireProfile());

            MyQ.Cq();
            if (QueueClient.IsConnected)
                QueueClient.MClient.Disconnect();
            else
		        Host.Respond(user, "Error not connected to a server!", location);
		    
		}
        
		/// <summary>
		/// Asks the server to make this bot the master, the only one that sends shared lines.
		/// </summary>
		private void QueueMaster(string command, UserItem user, string message, CommandLocation location)
		{
		    if (location != CommandLocation.InBot)
		    {
		        if (!Host.UserDatabase.CanUser(user.User.Name, DbFlags.SetMOTD))
		            return;
		    }

		    lastUser = user;
		    CommandLocation = location;
            if (QueueClient.IsConnected)
                QueueClient.SetMaster();
            else
				Host.Respond(user, "Error not connected to a server!", location);
		    
		}
        
		/// <summary>
		/// Reports the server address and whether this bot is master, or that no link is open.
		/// </summary>
		private void QueueStatus(string command, UserItem user, string message, CommandLocation location)
		{
            if (location != CommandLocation.InBot)
            {
                if (!Host.UserDatabase.CanUser(user.User.Name, DbFlags.SetMOTD))
                    return;
            }

            lastUser = user;
            CommandLocation = location;

            if (QueueClient.IsConnected)
                Host.Respond(user,
                             String.Format("Connected to server: {0}, Master Status: {1}", Server, QueueClient.Master), location );
            else
                Host.Respond(user, "No active connection.", location);
		}
		
		/// <summary>
		/// Needs exactly "server password" split by one space: "host pass" gives two parts and
		/// connects, while a double space gives three parts and is rejected.
		/// </summary>
		private void QueueConnect(string command, UserItem user, string message, CommandLocation location)
		{
            if (location != CommandLocation.InBot)
            {
                if (!Host.UserDatabase.CanUser(user.User.Name, DbFlags.SetMOTD))
                    return;
            }
		    if(String.IsNullOrEmpty(message))
		    {
		        Host.Respond(user, "Error no parameters passed. Example usage: ?qc server channelpassword", location);
		        return;
		    }
		    var parts = message.Split(" ".ToCharArray());
		    if(parts.Length != 2 || !message.Contains(" "))
		    {
                Host.Respond(user, "Error invalid number of parameters passed. Example usage: ?qc server channelpassword", location);
		        return;
		    }

		    // Caller and location are recorded only after the arguments pass.
		    lastUser = user;
		    CommandLocation = location;

		    Server = parts[0];
			Password = parts[1];
			
			// Saving before connecting lets the chat handler reconnect with these values after a
			// later channel or operator change.
			AutoConnect = true;
            Host.SaveSetting("AsgardQueueConfigured", true);
            Host.SaveSetting("AsgardQueueServer", parts[0]);
            Host.SaveSetting("AsgardQueuePassword", parts[1]);
            Host.SaveProfile(Host.GetEntireProfile());
            // Connects only when no link is open; otherwise the new settings are saved but the
            // current link is kept.
            if (!QueueClient.IsConnected)
                QueueClient.Connect();
            else
                Host.Respond(user, "Error already connected to a server!", location);
		    
		}

        /// <summary>
        /// Clears the queue through MyQ.ClearQueue, which with an open link sends the clear to the
        /// server if this bot is master and otherwise does nothing.
        /// </summary>
        private void MyCommand(string command, UserItem user, string message, CommandLocation location)
        {
            // Check if the user has the proper flags to do this command
            if (Host.CanDoCommand(user.User.Name, Host.CommandFlags[command], location) == false)
                return;
            MyQ.ClearQueue();
            Host.Respond(user, "Queue Cleared!", location);
        }

		private void MyMenusClick(object sender, EventArgs e)
		{
			switch(((ToolStripMenuItem)sender).Name)
			{
                case "AsgardQueueSettings":
                    // A new settings form is created and shown only when none exists or the last
                    // one was closed and disposed; an open form is left as it is.
                    if(SettingsForm == null)
                    {
                        SettingsForm = new AsgardQueueSystemSettings(this);
                        Host.ShowForm(SettingsForm);
                    }
                    if (SettingsForm.IsDisposed)
                    {
                        SettingsForm = new AsgardQueueSystemSettings(this);
                        Host.ShowForm(SettingsForm);
                    }
                    break;
                case "Cq":
                    // Clears the queue without a rights check, since it comes from the local menu.
                    MyQ.ClearQueue();
                    break;
				case "Unload":
					DoUnload();
					break;
			}
		}
        void IPlugin.Unload()
        {
            // Same path as the "Unload" menu item.
            DoUnload();
        }

        /// <summary>
        /// Removes every command alias and both client handlers registered in Initialize, closes
        /// the queue server link, stops the QueueSystem timers and detaches MyQ from the client.
        /// </summary>
        private void DoUnload()
        {
            Host.RemoveCommand("cq");
            Host.RemoveCommand("clearq");
            Host.RemoveCommand("clearqueue");
            Host.RemoveCommand("queueconnect");
            Host.RemoveCommand("queuemaster");
            Host.RemoveCommand("queuedisconnect");
            Host.RemoveCommand("queuestatus");
            Host.RemoveCommand("qc");
            Host.RemoveCommand("qm");
            Host.RemoveCommand("qd");
            Host.RemoveCommand("qs");
            Host.Client.HandleSocketEvent -= _socketEvent;
            Host.Client.HandleBattleNetChatEvents -= _chatEvents;
            MyQ.Stop();
            Host.Client.QueueSystem = null;
            // Detached first, so the disconnect notice goes out without the queue.
            if (QueueClient.IsConnected)
                QueueClient.MClient.Disconnect();
            Host.RemovePluginMenu(MyMenu);
            // Runs last, after all commands, handlers, timers and the link have been released.
            Host.UnloadPlugin();
        }
        #endregion
    }
}
