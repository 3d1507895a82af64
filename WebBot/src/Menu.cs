/*
 * Builds the plugin's WebBot drop-down menu, hands it to the host, and routes every item click
 * through one shared handler that dispatches on the clicked item's name to Plugin actions. The
 * constructor registers the menu with the host straight away, so the Plugin passed in must already
 * have its Host set. Dispose removes the same menu instance again.
 */
namespace WebBot
{
    using Asgard3.Core.Plugin;
    using System;
    using System.Diagnostics;
    using System.Windows.Forms;

    class Menu : IDisposable
    {
        /// <summary>
        /// Our Plugin
        /// </summary>
        private Plugin Plugin { get; set; }

        /// <summary>
        /// On Click event
        /// </summary>
        private EventHandler ClickHandler { get; set; }

        public Settings Set { get; set; }

        public ToolStripMenuItem myMenu = new ToolStripMenuItem();
        public Menu(Plugin plugin)
        {
            Plugin = plugin;
            // One handler instance is shared by all items; the switch in myMenus_Click tells them
            // apart by item name.
            ClickHandler = new EventHandler(myMenus_Click);

            myMenu.Text = "WebBot";
            myMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("ViewWebBot", "View WebBot", ClickHandler));
            myMenu.DropDownItems.Add(new ToolStripSeparator());
            myMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("Connect", "Connect", ClickHandler));
            myMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("Disconnect", "Disconnect", ClickHandler));
            myMenu.DropDownItems.Add(new ToolStripSeparator());
            myMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("Settings", "Settings", ClickHandler));
            myMenu.DropDownItems.Add(new ToolStripSeparator());
            myMenu.DropDownItems.Add(PluginFunctions.NewToolMenu("Unload", "Unload Me", ClickHandler));

            Plugin.Host.SetPluginMenu(myMenu);
        }

        /// <summary>
        /// Does event for when menu is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myMenus_Click(object sender, EventArgs e)
        {
            // The cast assumes every sender is a ToolStripMenuItem. Names with no matching case do
            // nothing.
            string name = ((ToolStripMenuItem)sender).Name;
            switch (name)
            {
                case "Connect":
                    Plugin.Connect();
                    break;
                case "Disconnect":
                    Plugin.Disconnect();
                    break;
                case "Settings":
                    // A closed form is disposed, so a new Settings form is built when none exists
                    // yet or the last one was closed. Otherwise the existing form is shown again.
                    if ((Set == null) || (Set.IsDisposed)) { Set = new Settings(Plugin); }
                    Plugin.Host.ShowForm(Set);
                    break;
                case "ViewWebBot":
                    // Without a stored username there is no page to open, so the click is ignored.
                    if (!string.IsNullOrEmpty(Plugin.Login.Username))
                    {
                        Process.Start(string.Format("http://webbot.bnetweb.org/{1}.html", Plugin.Login.BaseUri, Plugin.Login.Username));
                    }
                    break;
                case "Unload":
                    Plugin.UnloadMe();
                    break;
            }
        }

        /// <summary>
        /// Disposes of our menu.
        /// </summary>
        public void Dispose()
        {
            // Removes the same menu instance that the constructor registered with the host.
            Plugin.Host.RemovePluginMenu(myMenu);
        }
    }
}
