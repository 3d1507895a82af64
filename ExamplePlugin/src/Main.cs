/*
 * Implements a host plugin that, once Initialize has handed it the host, installs its own message
 * queue on the client, adds a two-entry menu, listens for user-database messages and seeds one
 * database user whose name and flags it echoes to chat. The other handlers write channel, talk and
 * whisper activity to chat, answer a 0x25 packet with a ping and react to packet 0x50. Every
 * member that touches Host depends on Initialize having run first. Unload drops the database
 * subscription and the menu before asking the host to unload the plugin.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Asgard3.Core.Plugin;
using Asgard3.Core.Database;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core;
using MBNCSUtil;

namespace ExamplePlugin
{
    public class Main : IPlugin
    {
        public ToolStripMenuItem myMenu = new ToolStripMenuItem();
        /// <summary>
        /// Set only in Initialize; every handler below dereferences it.
        /// </summary>
        public IHost Host;
        public ParseCallback SID_PING;
        public ucListView myListView;
        public TabPage myTP;

        #region IPlugin Members

        public string Author
        {
            get { return "Robin"; }
        }

        public string Name
        {
            get { return "Example Plugin"; }
        }

        public string Description
        {
            get { return "A basic example of an asgard3 plugin."; }
        }

        public string Filename
        {
            get { return "ExamplePlugin.dll"; }
        }

        public string URL
        {
            get { return "http://downloads.example/asgard3/plugins/ExamplePlugin.dll"; }
        }

        public void Initialize(IHost host)
        {
            Host = host;
            // Replaces whatever queue the client had, so outgoing chat now goes through this
            // plugin's QueueSystem and its 4 s or 8 s spacing.
            Host.Client.QueueSystem = new QueueSystem();
            // One handler serves both menu entries; myMenus_Click tells them apart by the item's
            // Name.
            EventHandler menuClick = new EventHandler(myMenus_Click);

            myMenu.Text = "Example Plugin";
            myMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("Testing", "Users in Channel", menuClick));
            myMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("Unload", "Unload Me", menuClick));
            Host.SetPluginMenu(myMenu);

            host.UserDatabase.HandleDatabaseMessage += new UserDatabaseList.DelDatabaseHandle(UserDatabase_HandleDatabaseMessage);
            // Grants every flag except Admin: ANDing with the complement clears only that bit.
            host.UserDatabase.AddUser("Robin", "Example Plugin", DbFlags.AllFlags & ~DbFlags.Admin);
            Host.UserDatabase.Save();
            // The lookup assumes AddUser succeeded; user is dereferenced without a null check.
            DbUser user = host.UserDatabase.FindUser("Robin");
            Host.AddChat(Color.Yellow, string.Format("{0}:{1}", user.Username, user.Flags));
        }

        #endregion

        /// <summary>
        /// Declares the keyword Test at Basic access level; the body is empty, so the command has
        /// no effect here.
        /// </summary>
        [CommandAttribute(Keyword = "Test", AccessLevel = AccessLevel.Basic)]
        private void Command_Test(string Command, UserItem user, string message, CommandLocation ReceivedFrom)
        {
        }

        void UserDatabase_HandleDatabaseMessage(string message)
        {
            Host.AddChat(Color.Yellow, message);
        }

        private void Client_HandleSocketData(byte packetid, ServiceType socket, string username, string packet, Color col, SocketAction action)
        {
            // Of the received packets, only BNCS packet 0x50 gets a response.
            if (action == SocketAction.Receiving)
            {
                switch (socket)
                {
                    case ServiceType.BNET:
                        {
                            switch (packetid)
                            {
                                case (byte)BattleNetPacketID.SID_AUTH_INFO:
                                    {
                                        Host.AddChat(Color.AntiqueWhite, "The 0x50 packet has been received...");
                                        // A new Form1 is created for each 0x50 packet received.
                                        Host.ShowForm(new Form1());
                                        break;
                                    }
                            }
                            break;
                        }
                }
            }
        }

        private void Client_HandleBattleNetChatEvents(BattleNetChatEventID evt, params object[] o)
        {
            switch (evt)
            {
                case BattleNetChatEventID.ShowUser:
                case BattleNetChatEventID.Join:
                case BattleNetChatEventID.Leave:
                case BattleNetChatEventID.UserFlags:
                    {
                        // For these four events the first argument is cast to UserItem; any other
                        // type there throws InvalidCastException.
                        UserItem user = (UserItem)o[0];
                        Host.AddChat(Color.Orange, user.User.Name);
                        break;
                    }
                case BattleNetChatEventID.Talk:
                case BattleNetChatEventID.Emote:
                    {
                        UserItem user = (UserItem)o[0];
                        string msg = (string)o[1];
                        Host.AddChat(Color.Olive, "Username: " + user.User.Name + " <> " + msg);
                        break;
                    }
                case BattleNetChatEventID.Whisper:
                case BattleNetChatEventID.WhisperSent:
                    {
                        // Whisper events carry a BattleNetFormatUser rather than a UserItem as
                        // their first argument, so they need their own case.
                        BattleNetFormatUser fu = (BattleNetFormatUser)o[0];
                        string msg = (string)o[1];
                        Host.AddChat(Color.Olive, "Username: " + fu.Name + " <> " + msg);
                        break;
                    }
                default:
                    break;
            }
        }

        private void myMenus_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            // Matches the first arguments passed to NewToolMenu in Initialize; any other name does
            // nothing.
            switch (item.Name)
            {
                case "Testing":
                    // Writes one chat line per user currently in the channel.
                    foreach (UserItem u in Host.Client.UserList.UsersInChannel)
                    {
                        Host.AddChat(Color.Blue, u.User.Name);
                    }
                    break;
                case "Unload":
                    Unload();
                    break;
            }
        }

        private void Bnet_Handle_0x25(DataReader dr)
        {
            Host.AddChat(Color.Green, "0x25");
            DataBuffer db = new DataBuffer();
            // Echoes the 32-bit value read from the received packet back in SID_PING; a read of
            // 1234 is sent as 1234.
            db.InsertInt32(dr.ReadInt32());
            Host.Client.SendBnetPacket(BattleNetPacketID.SID_PING, db);
        }

        public void Unload()
        {
            // A fresh delegate still removes the earlier subscription, because delegates compare
            // equal by target and method.
            Host.UserDatabase.HandleDatabaseMessage -= new UserDatabaseList.DelDatabaseHandle(UserDatabase_HandleDatabaseMessage);
            Host.RemovePluginMenu(myMenu);
            // Called last, after the plugin has removed its own hooks.
            Host.UnloadPlugin();
        }
    }
}
