/*
 * Plugin entry point for the host. Initialize stores the host, creates the Toolbox, installs a
 * menu with an Unload item and registers the four tools as commands. The host then calls
 * HandleCommand, which forwards the lowercased command plus its text to Toolbox.Handle. Unload
 * removes each tool's trigger and the menu before asking the host to unload the plugin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Asgard3.Core;
using Asgard3.Core.Database;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;

namespace Toolkit
{
    public class Main : IPlugin
    {
        public Toolbox Tools;

        public IHost Host
        {
            get;
            set;
        }

        public string Author
        {
            get { return "evtavia"; }
        }

        public string Name
        {
            get { return "Toolkit"; }
        }

        public string Description
        {
            get { return "A set of tools for use over Battle.net chat."; }
        }

        public void Initialize(IHost host)
        {
            // Host must be set before the Toolbox registers tools, because Register calls
            // Host.AddCommand.
            Host = host;

            Tools = new Toolbox(this);

            ToolStripItem[] subMenus = new ToolStripItem[] {
					PluginFunctions.NewToolMenu("Unload", "Unload Me", new EventHandler(OnMenuClick))
				};

            m_menu.Text = "Toolkit";
            m_menu.DropDownItems.AddRange(subMenus);

            Host.SetPluginMenu(m_menu);

            Tools.Register(new Google(this));
            Tools.Register(new Wolfram(this));
            Tools.Register(new Translate(this));
            Tools.Register(new Twitter(this));
        }

        public void HandleCommand(string Command, UserItem user, string message, CommandLocation ReceivedFrom)
        {
            // Commands from this location run for anyone. All others need the sender to have the
            // Op flag in the host's user database, and are ignored otherwise.
            if (ReceivedFrom == CommandLocation.DoNotWhisper)
            {
                // For example, command "GOOGLE" with message "cats" becomes "google cats", whose
                // first word Toolbox.Handle matches against the lowercase triggers.
                Tools.Handle(Command.ToLower() + " " + message);
                return;
            }
            else if (Host.UserDatabase.CanUser(user.User.Name, DbFlags.Op))
            {
                Tools.Handle(Command.ToLower() + " " + message);
            }
        }

        public void OnMenuClick(object sender, EventArgs e)
        {
            //There should only be one event, but we'll check the Name anyway to make sure we only handle the right cases
            ToolStripMenuItem Clicked = (ToolStripMenuItem)sender;

            if (Clicked.Name == "Unload")
            {
                Unload();
            }
        }

        public void Unload()
        {
            foreach (Tool tool in Tools.Tools)
            {
                Host.RemoveCommand(tool.Trigger);
            }

            Host.RemovePluginMenu(m_menu);

            Host.AddChat(Color.Yellow, "Unloading plugin " + Name);
            Host.UnloadPlugin();
        }

        #region Variables

        //Make sure not to overwrite this one
        private ToolStripMenuItem m_menu = new ToolStripMenuItem();

        #endregion

        #region PluginUpdating
        
		/// <summary>
		/// The plugin file name and download address returned to the host under plugin updating.
		/// </summary>
		public string Filename
		{
			get {
				return "Toolkit.dll";
			}
		}
		public string URL
		{
			get {	
				return "http://www.jalrorex.com/downloads/asgard3/plugins/Toolkit.dll";
			}
		}

		#endregion
    }
}
