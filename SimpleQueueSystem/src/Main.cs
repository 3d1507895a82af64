/*
 * Hooks a queue into the host: Initialize builds a QueueSystem, gives it to the client, and
 * registers a menu and three admin commands that all empty it. Unloading from the menu or through
 * IPlugin.Unload detaches the queue, stops its timers and removes the menu before asking the host
 * to unload. Every handler relies on Host and MyQ, which only Initialize sets.
 */
using System;
using System.Windows.Forms;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.Plugin;

namespace SimpleQueueSystem
{
    public class Main : IPlugin
    {
        public IHost Host;
        public ToolStripMenuItem MyMenu = new ToolStripMenuItem();
        public QueueSystem MyQ;

        string IPlugin.Author
        {
            get { return "Jordan Sample"; }
        }

        string IPlugin.Name
        {
            get { return "SimpleQueueSystem"; }
        }

        string IPlugin.Description
        {
            get { return "A simple queue system for Asgard3."; }
        }

        string IPlugin.Filename
        {
            get { return "SimpleQueueSystem.dll"; }
        }

        string IPlugin.URL
        {
            get { return "http://www.pluginhost.example/downloads/asgard3/plugins/SimpleQueueSystem.dll"; }
        }

        void IPlugin.Initialize(IHost host)
        {
            MyQ = new QueueSystem(host);
            Host = host;
            // The client's QueueSystem now refers to this queue until an unload path sets it back
            // to null.
            Host.Client.QueueSystem = MyQ;

            EventHandler myClickHandler = MyMenusClick;

            MyMenu.Text = "SimpleQueueSystem";
            // "Cq" and "Unload" are the same strings MyMenusClick compares with the clicked item's
            // Name.
            MyMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("Cq", "Clear Queue", myClickHandler));
            MyMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("Unload", "Unload Me", myClickHandler));
            Host.SetPluginMenu(MyMenu);

            ParseCommand myCommands = MyCommand;

            // The three aliases share one handler, which receives the typed alias and uses it to
            // look up that alias's flags.
            Host.AddCommand("cq", DbFlags.Admin, myCommands);
            Host.AddCommand("clearq", DbFlags.Admin, myCommands);
            Host.AddCommand("clearqueue", DbFlags.Admin, myCommands);
            
        }

        private void MyCommand(string command, UserItem User, string message, CommandLocation location)
        {
            // Permission is checked again against the alias's flags and the location. When it is
            // refused, the queue is untouched and no reply is sent.
            if (Host.CanDoCommand(User.User.Name, Host.CommandFlags[command], location))
            {
                MyQ.ClearQueue();
                Host.Respond(User, "Queue Cleared!", location);
            }
        }

        private void MyMenusClick(object sender, EventArgs e)
        {
            var item = (ToolStripMenuItem) sender;
            switch (item.Name)
            {
                case "Cq":
                    MyQ.ClearQueue();
                    return;
                case "Unload":
                    // The queue is detached before its timers stop, then the menu is removed and
                    // the host unloads the plugin.
                    Host.Client.QueueSystem = null;
                    MyQ.Stop();
                    Host.RemovePluginMenu(MyMenu);
                    Host.UnloadPlugin();
                    return;
            }
        }

        void IPlugin.Unload()
        {
            Host.RemoveCommand("cq");
            Host.RemoveCommand("clearq");
            Host.RemoveCommand("clearqueue");
            Host.Client.QueueSystem = null;
            MyQ.Stop();
            Host.RemovePluginMenu(MyMenu);
            Host.UnloadPlugin();
        }
    }
}
