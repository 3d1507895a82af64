namespace WebBot
{
    using Asgard3.Core.Plugin;
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The WebBot settings window: edits the plugin's <see cref="WebBotSettings"/> and keeps them
    /// through the host's SaveSetting, from which <see cref="LoadSettings(IHost)"/> reads them back.
    /// </summary>
    class Settings : Form
    {
        /// <summary>
        /// Our Plugin
        /// </summary>
        private Plugin Plugin { get; set; }

        private TextBox txtUsername = new TextBox(), txtPassword = new TextBox { UseSystemPasswordChar = true }, txtBaseUri = new TextBox();
        private CheckBox chkAutoConnect = new CheckBox { Text = "Auto connect", AutoSize = true }, chkShowWhispers = new CheckBox { Text = "Show whispers", AutoSize = true }, chkProcessCommands = new CheckBox { Text = "Process commands", AutoSize = true };

        public Settings(Plugin plugin)
        {
            Plugin = plugin;
            Text = "WebBot Settings";
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
            var save = new Button { Text = "Save" };
            // The form's values become Plugin.Login and are written through the host, then the
            // window closes. Closing the window any other way keeps nothing.
            save.Click += (s, e) => { Plugin.Login = ReadForm(); SaveSettings(Plugin.Host, Plugin.Login); Close(); };
            layout.Controls.AddRange(new Control[] { new Label { Text = "Username" }, txtUsername, new Label { Text = "Password" }, txtPassword,
                new Label { Text = "Base URI" }, txtBaseUri, chkAutoConnect, chkShowWhispers, chkProcessCommands, save });
            txtBaseUri.Width = 250;
            Controls.Add(layout);
            AutoSize = true;
            // Pressing Enter in the form presses Save.
            AcceptButton = save;

            // Login can be null if nothing was loaded. Defaults then fill the form, and a null
            // string shows as an empty box.
            var login = Plugin.Login ?? new WebBotSettings();
            txtUsername.Text = login.Username;
            txtPassword.Text = login.Password;
            txtBaseUri.Text = login.BaseUri;
            chkAutoConnect.Checked = login.AutoConnect;
            chkShowWhispers.Checked = login.ShowWhispers;
            chkProcessCommands.Checked = login.ProcessCommands;
        }

        private WebBotSettings ReadForm()
        {
            return new WebBotSettings(txtUsername.Text, txtPassword.Text, txtBaseUri.Text)
            {
                AutoConnect = chkAutoConnect.Checked,
                ShowWhispers = chkShowWhispers.Checked,
                ProcessCommands = chkProcessCommands.Checked
            };
        }

        /// <summary>
        /// Keeps the settings in the profile through the host.
        /// </summary>
        public static void SaveSettings(IHost host, WebBotSettings login)
        {
            // These keys must match the ones LoadSettings reads.
            host.SaveSetting("WebBotUsername", login.Username);
            host.SaveSetting("WebBotPassword", login.Password);
            host.SaveSetting("WebBotBaseUri", login.BaseUri);
            host.SaveSetting("WebBotAutoConnect", login.AutoConnect);
            host.SaveSetting("WebBotShowWhispers", login.ShowWhispers);
            host.SaveSetting("WebBotProcessCommands", login.ProcessCommands);
        }

        /// <summary>
        /// Reads the settings the host keeps; missing values stay empty or false.
        /// </summary>
        public static WebBotSettings LoadSettings(IHost host)
        {
            // "as" gives null for a missing key or a value of another type, so such a flag reads
            // as false, even when it is stored as the text "True".
            return new WebBotSettings(host.GetSetting("WebBotUsername") as string, host.GetSetting("WebBotPassword") as string, host.GetSetting("WebBotBaseUri") as string)
            {
                AutoConnect = host.GetSetting("WebBotAutoConnect") as bool? ?? false,
                ShowWhispers = host.GetSetting("WebBotShowWhispers") as bool? ?? false,
                ProcessCommands = host.GetSetting("WebBotProcessCommands") as bool? ?? false
            };
        }
    }
}
