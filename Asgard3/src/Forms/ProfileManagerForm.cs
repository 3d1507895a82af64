/*
 * Lets the user pick a profile from Functions.Profiles and edit its connection, bot and plugin
 * settings. The list of profiles is on the left and the editor tabs are on the right.
 * RestrictAccess and GrantAccess switch the form between two modes. In list mode, Add, Clone,
 * Remove and Rename work on profile files. In edit mode, the tabs, Apply and Cancel work on the
 * profile held in _selectedProfile. DisplayProfile copies that profile into the controls.
 * SaveProfile reads the controls back, turns hex version bytes into decimal, validates the CD-keys
 * and then hands the profile to BotCore.SaveProfile. The other handlers keep BotCore's BNLS server
 * and CD-key stores and the ServerDatabase in step with their combo boxes.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.Plugin;
using Asgard3.Core.XML;
using Asgard3.UserControls;
using Asgard3.XML.BnlsDatabase;

#endregion

namespace Asgard3.Forms
{
    /// <summary>
    /// Where you can modify profiles.
    /// </summary>
    public class ProfileManagerForm : Form
    {
        #region *** Declarations ***

        /// <summary>
        /// The profile open in the editor. It is null in list mode and after Cancel.
        /// DisplayProfile, SaveProfile, GrantAccess and ChkRealmLoginCheckedChanged read it without
        /// checking for null, so they must only run while a profile is open.
        /// </summary>
        private ProfileDatabase _selectedProfile;

        /// <summary>
        /// Container handed to the MultiColumnComboBox constructor; Dispose(bool) releases it
        /// together with the form.
        /// </summary>
        private IContainer components;
        private Panel panel1;
        private ListView grt_lv_Main;
        private Panel panel4;
        private Panel panel2;
        private TabControl rst_tc_Main;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private Panel panel3;
        private Button grt_btn_Rename;
        private Button grt_btn_Clone;
        private Button grt_btn_Remove;
        private Button grt_btn_Add;
        private ColumnHeader Profiles;
        private Button rst_btn_Apply;
        private Button rst_btn_Done;
        private Button btnCancel;
        private ComboBox cmbBNETServers;
        private GroupBox groupBox2;
        private ComboBox cmbConnectionType;
        private Label label2;
        private Label label1;
        private GroupBox groupBox1;
        private TextBox txtBNLSPort;
        private Label label4;
        private ComboBox cmbBNLSServer;
        private Label label3;
        private ComboBox cmbWarden;
        private Label label5;
        private GroupBox groupBox3;
        private ComboBox cmbCDKeyXP;
        private ComboBox cmbCDKey;
        private Label label8;
        private Label label7;
        private Label label6;
        private ComboBox cmbGame;
        private ComboBox cmbPing;
        private Label label9;
        private TextBox txtCDKeyOwner;
        private TextBox txtEmail;
        private TextBox txtHomeChannel;
        private TextBox txtPassword;
        private TextBox txtUsername;
        private Label label14;
        private Label label13;
        private Label label12;
        private Label label11;
        private Label label10;
        private Button btn_CDKEYXP_Remove;
        private Button btn_CDKEYXP_Add;
        private Button btn_CDKEY_Remove;
        private Button btn_CDKEY_Add;
        private GroupBox groupBox4;
        private ComboBox cmbRealmFormat;
        private Label label15;
        private CheckBox chkAutoConnect;
        private CheckBox chkAutoLoad;
        private CheckBox chkGUI;
        private Button btnHelpVersionByte;
        private TextBox txtVersionByte;
        private Label label16;
        private Button btnBNLSRemove;
        private Button btnBNLSAdd;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem informationToolStripMenuItem;
        private ToolStripMenuItem bNLSServersToolStripMenuItem;
        private ToolStripMenuItem hashesToolStripMenuItem;
        private ToolStripMenuItem versionByteInformationToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem supportForumsToolStripMenuItem;
        private TabPage tabPage3;
        /// <summary>
        /// Available plugins, filled by LoadPlugins. listBox2 holds the active ones, and
        /// SaveProfile writes those back to the profile's Plugins.
        /// </summary>
        private ListBox listBox1;
        private Button button2;
        private Button button1;
        private ListBox listBox2;
        private GroupBox groupBox5;
        private TextBox txtTrigger;
        private CheckBox chkResetPW;
        private CheckBox chkRealmLogin;
        private CheckBox chkAutoRejoin;
        private Label label18;
        private Label label17;
        private GroupBox groupBox6;
        private Label label19;
        private TextBox txtLocalIp;
        private GroupBox groupBox7;
        private Label label22;
        private TextBox txtMaxLines;
        private Label label21;
        private Label label20;
        private ComboBox IconBox;
        private ComboBox StyleBox;
        private TextBox txtIdleGrayNameCount;
        private Label label23;
        private CheckBox AdvancedStataIconsCheckBox;
        private Button button3;
        private GroupBox groupBox8;
        private Button button4;
        private TextBox PrimaryFilterLevel;
        private Label label24;
        private CheckBox PrimaryFilterSystem;
        private GroupBox groupBox9;
        private CheckBox cycleRealmCharacters;
        private TextBox proxyPort;
        private TextBox proxyServer;
        private Label label27;
        private Label label26;
        private Label label25;
        private ComboBox proxyType;
        private CheckBox useProxy;
        private TextBox proxyPassword;
        private Label label29;
        private TextBox proxyUsername;
        private Label label28;
        private GroupBox groupBox10;
        private TextBox IdleMessage;
        private ComboBox IdleType;
        private TextBox IdleTime;
        private CheckBox IdleStatus;
        private Label label32;
        private Label label31;
        private Label label30;
        private Label label33;
        private TextBox txt_chgPass;
        private CheckBox cb_chgPass;
        /// <summary>
        /// Server picker bound to a DataTable built from ServerDatabase.Servers. Its Text, not a
        /// selected row, is what SaveProfile stores as bnet_server, so a typed address that is not
        /// in the table is saved as well.
        /// </summary>
        private MultiColumnComboBox bnetServerListCombo;
        private Button button6;
        private Button button5;

        #endregion *** Declarations ***

        #region *** Cons / Destructors ***

        /// <summary>
        /// Builds the controls and then attaches the handlers that InitializeComponent does not
        /// wire: Load fills the lists once, and Disposed removes the BNLS download subscription.
        /// </summary>
        public ProfileManagerForm()
        {
            InitializeComponent();
            Load += ProfileManagerLoad;
            Disposed += ProfileConfigDisposed;
            // The handler is attached before Load runs, so a download that finishes while the form
            // is still opening refills the BNLS box early. Load then adds only the servers that
            // are missing.
            BotCore.BnlsServers.WebFileDownloaded += BnlsServersWebFileDownloaded;
        }

        #endregion *** Cons / Destructors ***

        #region * Event Methods *

        /// <summary>
        /// Refills the BNLS combo box from BotCore.BnlsServers after the server list has been
        /// downloaded. When called off the UI thread, it re-invokes itself through Invoke so the
        /// control is only touched on the form's own thread.
        /// </summary>
        private void BnlsServersWebFileDownloaded()
        {
            // Any exception is swallowed. This includes an Invoke made after the form's window
            // handle is gone, so a late download never fails inside the event source.
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(BnlsServersWebFileDownloaded));
                }
                else
                {
                    // Clearing before refilling makes the box a copy of Servers() with empty names
                    // dropped and no entries left over from an earlier fill.
                    cmbBNLSServer.Items.Clear();
                    foreach (string server in BotCore.BnlsServers.Servers())
                    {
                        if (!string.IsNullOrEmpty(server))
                        {
                            cmbBNLSServer.Items.Add(server);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes the subscription made in the constructor. It runs on every dispose path,
        /// including the Dispose() calls in RstBtnDoneClick.
        /// </summary>
        private void ProfileConfigDisposed(object sender, EventArgs e)
        {
            BotCore.BnlsServers.WebFileDownloaded -= BnlsServersWebFileDownloaded;
        }

        /// <summary>
        /// Public way to open a profile without the list. It does the same as a double-click: store
        /// the profile, fill the controls, then switch to edit mode. GrantAccess puts
        /// pro.ConfigFile in the title, so pro must not be null.
        /// </summary>
        public void SelectProfile(ProfileDatabase pro)
        {
            // This must be set before DisplayProfile runs, because every control is filled from
            // this field and LoadPlugins splits the plugin lists by it.
            _selectedProfile = pro;
            DisplayProfile();
            GrantAccess();
        }

        /// <summary>
        /// Runs once, before the form is first shown. It lists the profiles, binds both server
        /// pickers and every enum-backed combo box, and then leaves the editor disabled until a
        /// profile is chosen.
        /// </summary>
        private void ProfileManagerLoad(object sender, EventArgs e)
        {
            // Tab switching is wired here rather than in the designer code. Only the Plugins tab
            // triggers LoadPlugins.
            rst_tc_Main.SelectedIndexChanged += RstTcMainSelectedIndexChanged;
            // Stretches the single Profiles column across the list, less 5 pixels.
            grt_lv_Main.Columns[0].Width = (grt_lv_Main.Width - 5);
            grt_lv_Main.MouseDoubleClick += ListView1MouseDoubleClick;

            // add items to main list
            foreach (ProfileDatabase profile in Functions.Profiles)
            {
                // Each item's text is the profile's ConfigFile. Double-click, Remove, Rename and
                // Clone all look the profile up again by this text.
                grt_lv_Main.Items.Add(profile.ConfigFile);
            }

            // Snapshot of ServerDatabase.Servers. The Add and Rem server buttons rebuild the table
            // the same way and rebind it after each change.
            var servers = ServerDatabase.Servers.ToList().ToDataTable();

            bnetServerListCombo.Table = servers;
            // The box shows and returns the ServerIP column as its text, while the dropdown shows
            // the five columns listed below.
            bnetServerListCombo.DisplayMember = "ServerIP";           
            bnetServerListCombo.ColumnsToDisplay = new[] { "HostName", "ServerIP", "ServerLabel", "ServerType", "Source" };
            // DropDown rather than DropDownList lets the user type an address that is not in the
            // table. button5 can then add that typed text to ServerDatabase.
            bnetServerListCombo.DropDownStyle = ComboBoxStyle.DropDown;
            // The table is empty when no server could be looked up (no network); the box then
            // starts blank and the address is typed in.
            if (servers.Rows.Count > 0)
                bnetServerListCombo.Text = servers.Rows[0]["ServerIP"].ToString();

            // The Contains filter prevents duplicates when BnlsServersWebFileDownloaded has
            // already filled the box before Load ran.
            foreach (var server in BotCore.BnlsServers.Servers().Where(server => !string.IsNullOrEmpty(server)).Where(server => !cmbBNLSServer.Items.Contains(server)))
            {
                cmbBNLSServer.Items.Add(server);
            }

            // Selecting the first server sets the box's text before CmbBNLSServerTextChanged is
            // attached, so the port box is not auto-filled at load time.
            if (cmbBNLSServer.Items.Count > 0)
            {
                cmbBNLSServer.SelectedIndex = 0;
            }

            // auto-fill bnls port
            cmbBNLSServer.TextChanged += CmbBNLSServerTextChanged;

            // add items to combobox's
            cmbConnectionType.DataSource = Enum.GetNames(typeof (ConnectionType));
            // Each enum box lists Enum.GetNames in declaration order. DisplayProfile selects an
            // item by the value's ToString, and SaveProfile parses SelectedItem back, so the items
            // must stay plain enum names. Binding a DataSource selects index 0 and raises the
            // box's SelectedIndexChanged handler.
            cmbWarden.DataSource = Enum.GetNames(typeof (WardenType));
            // The Warden box starts at index 1. Moving from index 0 to 1 raises
            // CmbWardenSelectedIndexChanged, which sets the BNLS controls for this index paired
            // with the connection type bound just above.
            cmbWarden.SelectedIndex = 1;
            // Binding cmbGame selects its first entry and raises CmbGameSelectedIndexChanged. That
            // handler fills the CD-key lists and sets which product controls are enabled for that
            // game.
            cmbGame.DataSource = Enum.GetNames(typeof (BattleNetGame));
            cmbPing.DataSource = Enum.GetNames(typeof (BattleNetPingType));
            proxyType.DataSource = Enum.GetNames(typeof (ProxyType));
            cmbPing.Enabled = false; // feature not enabled right now
            cmbRealmFormat.DataSource = Enum.GetNames(typeof (FormatUserNameType));
            IdleType.DataSource = Enum.GetNames(typeof (AntiIdleType));
            // RestrictAccess also writes the form title, so the profile count shown is the count
            // of profiles listed above.
            RestrictAccess(); // disable anyting until we pick a profile.
        }

        /// <summary>
        /// Index 2 is tabPage3, the third page added to rst_tc_Main. LoadPlugins ignores the call
        /// while either list holds items, so moving between tabs keeps any moves made with the &gt;
        /// and &lt; buttons.
        /// </summary>
        private void RstTcMainSelectedIndexChanged(object sender, EventArgs e)
        {
            // If the user is clicking on the plugins tab.
            if (((TabControl) sender).SelectedIndex >= 2)
            {
                //load the plugins
                LoadPlugins();
            }
        }

        /// <summary>
        /// Fills the two plugin lists. listBox1 first gets the Filename of every plugin found in
        /// the Plugins folder under the current directory. Then each name in the profile's Plugins
        /// is moved to listBox2. Non-empty lists mean this already ran for the open profile, which
        /// is why SaveProfile and Cancel clear both lists.
        /// </summary>
        private void LoadPlugins()
        {
            // if the plugins are already loaded, just return
            if (listBox1.Items.Count != 0 || listBox2.Items.Count != 0)
            {
                return;
            }

            // get all possible plugins
            List<IPlugin> plugins = PluginFunctions.GetPlugins<IPlugin>(Environment.CurrentDirectory + ConnectionFunctions.FormatDirectory("\\Plugins"));
            // Filename is the text both lists hold and the value stored in the profile's Plugins,
            // so the move below works by exact name. A stored name with no matching file is still
            // added to listBox2, because Remove on a missing item does nothing.
            foreach (IPlugin plugin in plugins)
            {
                // add to the list
                listBox1.Items.Add(plugin.Filename);
            }

            // if we don't have a profile, just return.
            if (_selectedProfile == null)
            {
                return;
            }

            // or, if we don't have any plugins
            if (_selectedProfile.Plugins == null)
            {
                return;
            }

            // loop through the profiles active plugins
            foreach (string activePlugin in _selectedProfile.Plugins)
            {
                //remove it from left box
                listBox1.Items.Remove(activePlugin);
                // add it to the right box
                listBox2.Items.Add(activePlugin);
            }
        }

        /// <summary>
        /// Fills in the port when the BNLS server text names a known server. Empty text, or a name
        /// PortOf returns nothing for, leaves the current port untouched.
        /// </summary>
        private void CmbBNLSServerTextChanged(object sender, EventArgs e)
        {
            // if we have no text, just return
            if (string.IsNullOrEmpty(cmbBNLSServer.Text))
            {
                return;
            }

            string port = BotCore.BnlsServers.PortOf(cmbBNLSServer.Text);

            // if we cannot find the port, just return
            if (string.IsNullOrEmpty(port))
            {
                return;
            }

            //set their corresponding port into that big textbox
            txtBNLSPort.Text = port;
        }

        /// <summary>
        /// List mode. Apply, the editor tabs and Cancel are disabled; the profile list and its four
        /// buttons are enabled. Done is never toggled, so it works in both modes.
        /// </summary>
        private void RestrictAccess()
        {
            // restrict access until a profile is loaded
            rst_btn_Apply.Enabled = false;
            rst_tc_Main.Enabled = false;

            grt_btn_Add.Enabled = true;
            btnCancel.Enabled = false;
            grt_btn_Clone.Enabled = true;
            grt_btn_Remove.Enabled = true;
            grt_btn_Rename.Enabled = true;
            grt_lv_Main.Enabled = true;

            // The title carries the current profile count. Add and Remove rewrite it in the same
            // format after the list changes.
            Text =
                string.Format("Asgard3 Profile Manager :: ({0}) Profiles :: Please select a profile to edit.",
                              Functions.Profiles.Count);
        }

        /// <summary>
        /// Edit mode, the mirror image of RestrictAccess. With the list and its buttons disabled,
        /// the open profile cannot be removed, renamed, cloned or swapped while its settings are on
        /// screen. SaveProfile also calls this after rejecting a CD-key, to stay in this mode.
        /// </summary>
        private void GrantAccess()
        {
            // grant access after a profile is loaded

            rst_btn_Apply.Enabled = true;
            rst_tc_Main.Enabled = true;

            grt_btn_Add.Enabled = false;
            grt_btn_Clone.Enabled = false;
            grt_btn_Remove.Enabled = false;
            grt_btn_Rename.Enabled = false;
            btnCancel.Enabled = true;
            grt_lv_Main.Enabled = false;

            // The title reads _selectedProfile.ConfigFile, so GrantAccess is valid only after a
            // profile has been set.
            Text =
                string.Format(
                              "Asgard3 Profile Manager :: ({0}) Profiles :: Editing Profile '{1}'",
                              Functions.Profiles.Count, _selectedProfile.ConfigFile);
        }

        /// <summary>
        /// Opens the double-clicked profile. The lookup compares lower-cased names, so an item
        /// reading "Main" finds a profile whose ConfigFile is "main".
        /// </summary>
        private void ListView1MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // make sure we have something selected
            if (grt_lv_Main.SelectedItems.Count == 0)
            {
                return;
            }

            // find the selected profile
            ProfileDatabase pro =
                Functions.Profiles.Find(
                                        p =>
                                        p.ConfigFile.ToLower() ==
                                        grt_lv_Main.SelectedItems[0].Text.ToLower());
            // make sure it's found
            if (pro == null)
            {
                return;
            }

            // set it and load it
            _selectedProfile = pro;
            DisplayProfile();
            GrantAccess();
        }

        /// <summary>
        /// Copies every stored setting into its control. Enum-backed boxes are set by finding the
        /// value's name among their items. A name not in the list makes IndexOf return -1, and that
        /// clears the selection.
        /// </summary>
        private void DisplayProfile()
        {
            txtUsername.Text = _selectedProfile.ConnectionSettings.username;
            txtPassword.Text = _selectedProfile.ConnectionSettings.password;
            txtHomeChannel.Text = _selectedProfile.ConnectionSettings.homechannel;
            txtEmail.Text = _selectedProfile.ConnectionSettings.email;
            txtCDKeyOwner.Text = _selectedProfile.ConnectionSettings.cdkeyowner;
            txtBNLSPort.Text =
                _selectedProfile.ConnectionSettings.bnls_port.ToString(CultureInfo.InvariantCulture);
            txtVersionByte.Text =
                _selectedProfile.ConnectionSettings.verbyte.ToString(CultureInfo.InvariantCulture);
            // Set as text, so a stored server that is not in the bound table still shows.
            bnetServerListCombo.Text =
                _selectedProfile.ConnectionSettings.bnet_server;
            cmbBNLSServer.Text =
                _selectedProfile.ConnectionSettings.bnls_server;
            cmbCDKey.Text = _selectedProfile.ConnectionSettings.cdkey1;
            cmbCDKeyXP.Text = _selectedProfile.ConnectionSettings.cdkey2;
            // Changing the game raises CmbGameSelectedIndexChanged when the index changes. That
            // handler refills the CD-key lists and enables or locks the expansion-key, Warden and
            // realm-login controls for the stored game.
            cmbGame.SelectedIndex =
                cmbGame.Items.IndexOf(_selectedProfile.ConnectionSettings.client.ToString());
            cmbPing.SelectedIndex =
                cmbPing.Items.IndexOf(_selectedProfile.ConnectionSettings.pingtype.ToString());
            // This runs after the game line above, so the stored Warden choice replaces the index
            // 1 that CmbGameSelectedIndexChanged forces for the Diablo II entries.
            cmbWarden.SelectedIndex =
                cmbWarden.Items.IndexOf(_selectedProfile.ConnectionSettings.warden.ToString());
            // When the index changes, this raises CmbConnectionTypeSelectedIndexChanged. By then
            // the Warden box already holds the stored value, so the BNLS controls match both
            // settings.
            cmbConnectionType.SelectedIndex =
                cmbConnectionType.Items.IndexOf(
                                                _selectedProfile.ConnectionSettings.connectiontype.ToString
                                                    ());
            chkResetPW.Checked = _selectedProfile.ConnectionSettings.ResetPassword;
            // Setting the box raises ChkRealmLoginCheckedChanged only when its state changes. At
            // that moment the box equals the stored LoginRealm, so the saved realm and character
            // are kept.
            chkRealmLogin.Checked = _selectedProfile.ConnectionSettings.LoginRealm;
            cycleRealmCharacters.Checked = _selectedProfile.ConnectionSettings.CycleRealmCharacters;
            IdleStatus.Checked = _selectedProfile.ConnectionSettings.Idle;
            IdleTime.Text = _selectedProfile.ConnectionSettings.IdleTime.ToString();
            IdleMessage.Text = _selectedProfile.ConnectionSettings.IdleMessage;
            IdleType.SelectedIndex = IdleType.Items.IndexOf(_selectedProfile.ConnectionSettings.IdleType.ToString());

            cb_chgPass.Checked = _selectedProfile.ConnectionSettings.ChangePassword;
            txt_chgPass.Text = _selectedProfile.ConnectionSettings.NewPassword;

            cmbRealmFormat.SelectedIndex =
                cmbRealmFormat.Items.IndexOf(_selectedProfile.BotSettings.UserRealmFormat.ToString());
            chkAutoConnect.Checked = _selectedProfile.BotSettings.AutoConnect;
            chkAutoLoad.Checked = _selectedProfile.BotSettings.AutoLoad;
            chkGUI.Checked = _selectedProfile.BotSettings.GUI;
            chkAutoRejoin.Checked = _selectedProfile.ConnectionSettings.AutoRejoin;
            txtTrigger.Text = _selectedProfile.BotSettings.Trigger;
            txtLocalIp.Text = _selectedProfile.ConnectionSettings.LocalIP;
            txtMaxLines.Text =
                _selectedProfile.BotSettings.LineLimit.ToString(CultureInfo.InvariantCulture);
            useProxy.Checked = _selectedProfile.ConnectionSettings.UseProxy;
            proxyServer.Text = _selectedProfile.ConnectionSettings.ProxyServer;
            proxyPort.Text = _selectedProfile.ConnectionSettings.ProxyPort.ToString(CultureInfo.InvariantCulture);
            proxyType.SelectedIndex = proxyType.Items.IndexOf(_selectedProfile.ConnectionSettings.ProxyType.ToString());
            proxyUsername.Text = _selectedProfile.ConnectionSettings.ProxyUsername;
            proxyPassword.Text = _selectedProfile.ConnectionSettings.ProxyPassword;



            // Rebuilds the plugin lists for the profile just opened. They are empty at this point
            // because save and cancel clear them.
            LoadPlugins();
            // Useful because setting useProxy.Checked to the value it already had raises no event.
            // Enabling the proxy fields directly keeps them correct either way.
            proxyServer.Enabled = useProxy.Checked;
            proxyPort.Enabled = useProxy.Checked;
            proxyType.Enabled = useProxy.Checked;
            proxyUsername.Enabled = useProxy.Checked;
            proxyPassword.Enabled = useProxy.Checked;

            // Same rule as cb_chgPass_CheckedChanged, applied directly for the same reason as the
            // proxy fields above.
            txt_chgPass.Enabled = cb_chgPass.Checked;
        }

        /// <summary>
        /// Writes every control back into _selectedProfile and returns true once
        /// BotCore.SaveProfile has been called. On a rejected CD-key it returns false and keeps
        /// edit mode: values copied before the key check stay in memory but are not written to
        /// disk. The BNLS port, proxy port, version byte, idle time and line-limit boxes must hold
        /// whole numbers, and each enum box needs a selection, because Convert.ToInt32 and
        /// Enum.Parse throw otherwise.
        /// </summary>
        private bool SaveProfile()
        {
            // save the plugins.
            // if we dont have any possible plugins, we don't have any active plugins.
            if (listBox1.Items.Count > 0 || listBox2.Items.Count > 0)
            {
                // Adds names newly moved into listBox2. The Where filter skips names the profile
                // already holds, so repeated saves add nothing twice.
                foreach (string plugin in listBox2.Items.Cast<string>().Where(p => !_selectedProfile.Plugins.Contains(p)))
                {
                    _selectedProfile.Plugins.Add(plugin);
                }

                // loop through the selected plugins
                // if our saved profile plugin does not show in the list, remove it.
                foreach (string remove in
                    (from string plugin in _selectedProfile.Plugins
                     where !listBox2.Items.Contains(plugin)
                     select plugin).ToList())
                {
                    // The names to remove are copied into a list first, so Plugins is not changed
                    // while it is being enumerated.
                    _selectedProfile.Plugins.Remove(remove);
                }
            }

            // modify the settings
            _selectedProfile.ConnectionSettings.username = txtUsername.Text;
            _selectedProfile.ConnectionSettings.password = txtPassword.Text;
            _selectedProfile.ConnectionSettings.homechannel = txtHomeChannel.Text;
            _selectedProfile.ConnectionSettings.email = txtEmail.Text;
            _selectedProfile.ConnectionSettings.cdkeyowner = txtCDKeyOwner.Text;
            // Example: "9367" stores 9367, while an empty box makes Convert.ToInt32 throw a
            // FormatException.
            _selectedProfile.ConnectionSettings.bnls_port = Convert.ToInt32(txtBNLSPort.Text);
            // Stored as the box's text, which is the ServerIP column when a row was picked.
            _selectedProfile.ConnectionSettings.bnet_server = bnetServerListCombo.Text;
            _selectedProfile.ConnectionSettings.bnls_server = cmbBNLSServer.Text;
            _selectedProfile.ConnectionSettings.ProxyPort = Convert.ToInt32(proxyPort.Text);
            _selectedProfile.ConnectionSettings.ProxyServer = proxyServer.Text;
            _selectedProfile.ConnectionSettings.UseProxy = useProxy.Checked;
            _selectedProfile.ConnectionSettings.ProxyPassword = proxyPassword.Text;
            _selectedProfile.ConnectionSettings.ProxyUsername = proxyUsername.Text;

            // Passing true makes the parse ignore case; the items are the exact names from
            // Enum.GetNames anyway.
            _selectedProfile.ConnectionSettings.connectiontype =
                (ConnectionType)
                Enum.Parse(typeof (ConnectionType), cmbConnectionType.SelectedItem.ToString(), true);
            _selectedProfile.ConnectionSettings.client =
                (BattleNetGame) Enum.Parse(typeof (BattleNetGame), cmbGame.SelectedItem.ToString(), true);

            // make sure we're not trying to save the versionbyte as a strange formatted address e.g. 0x1
            string versionByte = txtVersionByte.Text.ToLower();
            // Example: "0x1D" lowercases to "0x1d" and becomes "1d" once the prefix is removed.
            // That parses as hex 29, and the box is rewritten as "29". Text with neither prefix is
            // left as it is and read as decimal below.
            if (versionByte.Contains("&h") || versionByte.Contains("0x"))
            {
                versionByte = versionByte.Replace("&h", null);
                versionByte = versionByte.Replace("0x", null);

                int newVersionByte;
                // If the hex digits do not parse, the box keeps its prefixed text and the
                // Convert.ToInt32 below throws.
                if (int.TryParse(versionByte, NumberStyles.AllowHexSpecifier, new CultureInfo("en-US"),
                                 out newVersionByte))
                {
                    txtVersionByte.Text = newVersionByte.ToString(CultureInfo.InvariantCulture);
                }
            }

            // The box now holds decimal text, so after the example above, 29 is stored.
            _selectedProfile.ConnectionSettings.verbyte = Convert.ToInt32(txtVersionByte.Text);

            #region *** validate the cd-keys ***

            // Game and connection type are parsed again here from the same boxes whose values were
            // stored just above.
            var client =
                (BattleNetGame) Enum.Parse(typeof (BattleNetGame), cmbGame.SelectedItem.ToString(), true);
            var type =
                (ConnectionType)
                Enum.Parse(typeof (ConnectionType), cmbConnectionType.SelectedItem.ToString(), true);

            // convert from a game to a product value
            client = ConnectionFunctions.ConvertGameToProductValue(client);
            // For the two expansion products the first key is checked as the base game: SEXP as
            // STAR and D2XP as D2DV, after ConvertGameToProductValue has mapped the selected game.
            if (client == BattleNetGame.SEXP)
            {
                client = BattleNetGame.STAR;
            }

            if (client == BattleNetGame.D2XP)
            {
                client = BattleNetGame.D2DV;
            }

            // validate cd-key 1
            string newCdKey;
            int keyLength;
            string error;

            // if the cd-key is not valid
            if (ConnectionFunctions.TryValidateCDKey(cmbCDKey.Text, client, type, out newCdKey, out keyLength, out error))
            {
                // This branch runs when TryValidateCDKey returns true, which the code treats as a
                // rejected key. The validator's error text is shown and the save stops. On the
                // other path, the key stored is newCdKey as returned by the validator, not the raw
                // box text.
                MessageBox.Show("Unable to save profile " + _selectedProfile.ConfigFile + ".xml : " + error);
                // Keeps the editor open so the key can be corrected and saved again with Apply or
                // Done.
                GrantAccess();
                return false;
            }
            _selectedProfile.ConnectionSettings.cdkey1 = newCdKey;

            // validate cd-key 2.
            client =
                (BattleNetGame) Enum.Parse(typeof (BattleNetGame), cmbGame.SelectedItem.ToString(), true);
            // Only the expansion games check the second key, and they check it against the
            // expansion product rather than the base game.
            if (client == BattleNetGame.SEXP || client == BattleNetGame.D2XP)
            {
                type =
                    (ConnectionType)
                    Enum.Parse(typeof (ConnectionType), cmbConnectionType.SelectedItem.ToString(), true);
                client = ConnectionFunctions.ConvertGameToProductValue(client);
                if (ConnectionFunctions.TryValidateCDKey(cmbCDKeyXP.Text, client, type, out newCdKey, out keyLength, out error))
                {
                    MessageBox.Show("Unable to save profile " + _selectedProfile.ConfigFile + ".xml : " + error);
                    GrantAccess();
                    return false;
                }
            }

            _selectedProfile.ConnectionSettings.cdkey2 = newCdKey;

            #endregion *** validate the cd-keys ***

            // cmbPing is disabled at load, but it is still bound and set from the profile, so the
            // value it shows is saved back unchanged.
            _selectedProfile.ConnectionSettings.pingtype =
                (BattleNetPingType)
                Enum.Parse(typeof (BattleNetPingType), cmbPing.SelectedItem.ToString(), true);
            _selectedProfile.ConnectionSettings.warden =
                (WardenType) Enum.Parse(typeof (WardenType), cmbWarden.SelectedItem.ToString(), true);
            _selectedProfile.ConnectionSettings.ProxyType =
                (ProxyType) Enum.Parse(typeof (ProxyType), proxyType.SelectedItem.ToString(), true);

            _selectedProfile.ConnectionSettings.ResetPassword = chkResetPW.Checked;
            _selectedProfile.ConnectionSettings.ChangePassword = cb_chgPass.Checked;
            _selectedProfile.ConnectionSettings.LoginRealm = chkRealmLogin.Checked;
            _selectedProfile.ConnectionSettings.NewPassword = txt_chgPass.Text;
            _selectedProfile.ConnectionSettings.CycleRealmCharacters = cycleRealmCharacters.Checked;
            _selectedProfile.ConnectionSettings.Idle = IdleStatus.Checked;
            _selectedProfile.ConnectionSettings.IdleMessage = IdleMessage.Text;
            // Converted whatever the Idle box says, so the idle time must be numeric even when
            // idle is off.
            _selectedProfile.ConnectionSettings.IdleTime = Convert.ToInt32(IdleTime.Text);
            _selectedProfile.ConnectionSettings.IdleType =
                (AntiIdleType)
                Enum.Parse(typeof (AntiIdleType), IdleType.SelectedItem.ToString(), true);

            _selectedProfile.BotSettings.UserRealmFormat =
                (FormatUserNameType)
                Enum.Parse(typeof(FormatUserNameType), cmbRealmFormat.SelectedItem.ToString(), true);

            _selectedProfile.BotSettings.AutoConnect = chkAutoConnect.Checked;
            _selectedProfile.BotSettings.AutoLoad = chkAutoLoad.Checked;
            _selectedProfile.BotSettings.GUI = chkGUI.Checked;
            _selectedProfile.BotSettings.Trigger = txtTrigger.Text;
            _selectedProfile.ConnectionSettings.AutoRejoin = chkAutoRejoin.Checked;
            _selectedProfile.ConnectionSettings.LocalIP = txtLocalIp.Text;
            _selectedProfile.BotSettings.LineLimit = Convert.ToInt32(txtMaxLines.Text);

            // reset all the boxes
            listBox1.Items.Clear();
            // Clearing both lists lets LoadPlugins run again for the next profile. Otherwise it
            // would return early and show this profile's split.
            listBox2.Items.Clear();
            // Writing to disk is the last step, so a rejected CD-key above never produces a file.
            BotCore.SaveProfile(_selectedProfile);
            return true;
        }

        /// <summary>
        /// Returns to list mode only when the save succeeds. On failure SaveProfile has already
        /// called GrantAccess, so the editor stays open.
        /// </summary>
        private void RstBtnApplyClick(object sender, EventArgs e)
        {
            //save the profile
            if (SaveProfile())
            {
                // restrict access to the advanced controls
                RestrictAccess();
            }
        }

        /// <summary>
        /// Leaves edit mode without saving. Edits in the controls are dropped because only
        /// SaveProfile copies them into the profile. The realm reset done by
        /// ChkRealmLoginCheckedChanged has already changed the profile in memory, though.
        /// </summary>
        private void BtnCancelClick(object sender, EventArgs e)
        {
            // restrict access
            RestrictAccess();

            // dispose of the profile,
            _selectedProfile = null;

            // clear the boxes
            listBox1.Items.Clear();
            // Cleared for the same reason as at the end of SaveProfile, so the next profile opened
            // gets freshly built plugin lists.
            listBox2.Items.Clear();
        }

        /// <summary>
        /// Saves the open profile, if there is one, and then closes by calling Dispose. That raises
        /// Disposed, which removes the BNLS download handler. When the save fails, the Yes/No
        /// prompt defaults to No, so the form stays open in edit mode unless Yes is chosen.
        /// </summary>
        private void RstBtnDoneClick(object sender, EventArgs e)
        {
            // make sure we have a profile to save
            if (_selectedProfile != null)
            {
                //save the profile
                if (SaveProfile())
                {
                    // save was successful
                    Dispose();
                }
                else
                {
                    // save failed, would you like to continue?
                    if (
                        MessageBox.Show("Would you like to close the profile manager anyway?", "Close profile mnanager",
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2) ==
                        DialogResult.Yes)
                    {
                        // close anyway
                        Dispose();
                    }
                }
            }
            else
            {
                // nothing to save, dispose it.
                Dispose();
            }
        }

        //when select products change
        private void CmbConnectionTypeSelectedIndexChanged(object sender, EventArgs e)
        {
            // remove bnls settings when we don't need them
            if (
                ((cmbConnectionType.SelectedIndex == 0) & (cmbWarden.SelectedIndex == 1)) ||
                ((cmbConnectionType.SelectedIndex == 2) & (cmbWarden.SelectedIndex == 1)))
            {
                // The BNLS port, server box and its buttons are disabled only when the Warden box
                // is at index 1 and the connection type is at index 0 or 2. For example,
                // connection 2 with Warden 1 disables them, while connection 1 with Warden 1
                // enables them. The single & evaluates both int comparisons, which has no side
                // effects here.
                txtBNLSPort.Enabled = false;
                cmbBNLSServer.Enabled = false;
                btnBNLSAdd.Enabled = false;
                btnBNLSRemove.Enabled = false;
            }
            else
            {
                txtBNLSPort.Enabled = true;
                cmbBNLSServer.Enabled = true;
                btnBNLSAdd.Enabled = true;
                btnBNLSRemove.Enabled = true;
            }
        }

        //when game change
        private void CmbWardenSelectedIndexChanged(object sender, EventArgs e)
        {
            // remove bnls settings when we don't need them
            if (cmbWarden.SelectedIndex == 1 && cmbConnectionType.SelectedIndex == 0)
            {
                // This handler disables the BNLS controls for one pair only: Warden index 1 with
                // connection type index 0. Every other pair enables them.
                txtBNLSPort.Enabled = false;
                cmbBNLSServer.Enabled = false;
                btnBNLSAdd.Enabled = false;
                btnBNLSRemove.Enabled = false;
            }
            else
            {
                txtBNLSPort.Enabled = true;
                cmbBNLSServer.Enabled = true;
                btnBNLSAdd.Enabled = true;
                btnBNLSRemove.Enabled = true;
            }
        }

        /// <summary>
        /// Creates an empty profile. It asks for a name, returns silently on a blank name or one
        /// FindProfile already knows, adds a new ProfileDatabase with only ConfigFile set, and
        /// writes it to disk at once. Clone reads profiles from their files, so a new profile can
        /// be cloned straight away.
        /// </summary>
        private void GrtBtnAddClick(object sender, EventArgs e)
        {
            // get input
            string profileName = BotCore.InputBox("Please enter a profile name. Do not include .xml at the end.",
                                                  "Enter profile name");

            // if we didn't enter anything, just return.
            if (string.IsNullOrEmpty(profileName))
            {
                return;
            }

            // if we already have a profile with the same name, just return
            if (Functions.FindProfile(profileName) != null)
            {
                return;
            }

            // add the field to our profiles
            var xmlProfile = new ProfileDatabase {ConfigFile = profileName};
            Functions.Profiles.Add(xmlProfile);

            // save the profile
            BotCore.SaveProfile(xmlProfile);

            // add the profile item to the main list
            grt_lv_Main.Items.Add(profileName);
            // The title is refreshed because the profile count has just grown by one.
            Text = string.Format("Asgard3 Profile Manager :: ({0}) Profiles :: Please select a profile to edit.",
                                 Functions.Profiles.Count);
        }

        /// <summary>
        /// Fills the version byte box with the value BotCore.GetVersionByte finds for the selected
        /// game name, written in decimal. A false result is reported as a formatting problem in the
        /// version byte XML.
        /// </summary>
        private void BtnHelpVersionByteClick(object sender, EventArgs e)
        {
            var versionInformation = new XML.VersionByte.VersionByteItem();
            if (BotCore.GetVersionByte(cmbGame.SelectedItem.ToString(), ref versionInformation))
            {
                txtVersionByte.Text = versionInformation.versionbyte.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                MessageBox.Show("[ERROR] Loading versionbytes.xml (the xml file is not formatted correctly)", "ERROR!",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Deletes the selected profile without asking for confirmation. It stops any running bot
        /// with that name, deletes the profile's XML file if it exists, drops the profile from
        /// Functions.Profiles and removes the list item.
        /// </summary>
        private void GrtBtnRemoveClick(object sender, EventArgs e)
        {
            // if we not selected anything, just return
            if (grt_lv_Main.SelectedItems.Count == 0)
            {
                return;
            }

            // get the name of the profile
            string name = grt_lv_Main.SelectedItems[0].Text;

            //find the bot in our active bots
            Bot bot = BotCore.FindBot(name);

            // see if we have an active profile
            if (bot != null)
            {
                // make sure the profile doesn't have a gui element.
                // if it has a gui element, we need to dispose of it.
                if (bot.Pro.BotSettings.GUI)
                {
                    // A bot with a tab is disposed and its page removed from the main window's tab
                    // control. A bot without a tab is only disconnected.
                    bot.Dispose();
                    BotCore.Main.Tab.TabPages.Remove(bot.MyTabPage);
                }
                else
                {
                    // disconnect it
                    bot.Con.Disconnect();
                }
            }

            // The file path is Profiles\<ConfigFile>.xml passed through FormatDirectory, the same
            // pattern Rename and Clone use.
            ProfileDatabase profile = Functions.FindProfile(name);

            // if we have a profile, remove it.
            if (profile != null)
            {
                // make sure it exists
                if (File.Exists(ConnectionFunctions.FormatDirectory("Profiles\\" + profile.ConfigFile + ".xml")))
                {
                    //delete it.
                    File.Delete(ConnectionFunctions.FormatDirectory("Profiles\\" + profile.ConfigFile + ".xml"));
                }

                // dispose of the profile
                Functions.Profiles.Remove(profile);
            }

            // remove it fom the selected list view
            grt_lv_Main.Items.Remove(grt_lv_Main.SelectedItems[0]);
            // The title count is taken after the removal, so it already reflects one profile
            // fewer.
            Text = string.Format("Asgard3 Profile Manager :: ({0}) Profiles :: Please select a profile to edit.",
                                 Functions.Profiles.Count);
        }

        /// <summary>
        /// Adapts the product section to the chosen game. The expansion-key box and its buttons are
        /// enabled only for D2XP and SEXP. Realm login is enabled only for D2DV and D2XP. Warden is
        /// locked for D2DV, D2XP and W2BN, and the two Diablo II entries also force it to index 1.
        /// Each case refills the key lists from BotCore.CdKeys with the product that slot takes. A
        /// game without a case leaves everything as it was, apart from the first key box being
        /// enabled.
        /// </summary>
        private void CmbGameSelectedIndexChanged(object sender, EventArgs e)
        {
            // Enabled first so that W2BN is the only case that needs to turn the first key box
            // off.
            cmbCDKey.Enabled = true;
            var game = (BattleNetGame) Enum.Parse(typeof (BattleNetGame), cmbGame.SelectedItem.ToString(), true);

            switch (game)
            {
                case BattleNetGame.D2DV:
                    cmbCDKeyXP.Enabled = false;
                    cmbWarden.Enabled = false;
                    // A change of index raises CmbWardenSelectedIndexChanged, so the BNLS controls
                    // follow the forced value.
                    cmbWarden.SelectedIndex = 1;
                    chkRealmLogin.Enabled = true;
                    btn_CDKEYXP_Add.Enabled = false;
                    btn_CDKEYXP_Remove.Enabled = false;
                    cmbCDKey.Items.Clear();
                    cmbCDKey.Items.AddRange(BotCore.CdKeys.Find(BattleNetGame.D2DV));
                    break;
                case BattleNetGame.D2XP:
                    cmbCDKeyXP.Enabled = true;
                    cmbWarden.SelectedIndex = 1;
                    chkRealmLogin.Enabled = true;
                    cmbWarden.Enabled = false;
                    btn_CDKEYXP_Add.Enabled = true;
                    btn_CDKEYXP_Remove.Enabled = true;
                    cmbCDKey.Items.Clear();
                    cmbCDKey.Items.AddRange(BotCore.CdKeys.Find(BattleNetGame.D2DV));
                    cmbCDKeyXP.Items.Clear();
                    cmbCDKeyXP.Items.AddRange(BotCore.CdKeys.Find(BattleNetGame.D2XP));
                    break;
                case BattleNetGame.W3XP:
                    cmbCDKeyXP.Enabled = false;
                    cmbWarden.Enabled = true;
                    btn_CDKEYXP_Add.Enabled = false;
                    btn_CDKEYXP_Remove.Enabled = false;
                    cmbCDKey.Items.Clear();
                    chkRealmLogin.Enabled = false;
                    cmbCDKey.Items.AddRange(BotCore.CdKeys.Find(BattleNetGame.WAR3));
                    break;
                case BattleNetGame.WAR3:
                    cmbCDKeyXP.Enabled = false;
                    cmbWarden.Enabled = true;
                    btn_CDKEYXP_Add.Enabled = false;
                    btn_CDKEYXP_Remove.Enabled = false;
                    chkRealmLogin.Enabled = false;
                    cmbCDKey.Items.Clear();
                    cmbCDKey.Items.AddRange(BotCore.CdKeys.Find(BattleNetGame.WAR3));
                    break;
                case BattleNetGame.W2BN:
                    cmbCDKey.Enabled = false;
                    cmbCDKeyXP.Enabled = false;
                    cmbWarden.Enabled = false;
                    btn_CDKEYXP_Add.Enabled = false;
                    btn_CDKEYXP_Remove.Enabled = false;
                    chkRealmLogin.Enabled = false;
                    cmbCDKey.Items.Clear();
                    cmbCDKey.Items.AddRange(BotCore.CdKeys.Find(BattleNetGame.WAR3));
                    break;
                case BattleNetGame.SEXP:
                    cmbCDKeyXP.Enabled = true;
                    cmbWarden.Enabled = true;
                    btn_CDKEYXP_Add.Enabled = true;
                    chkRealmLogin.Enabled = false;
                    btn_CDKEYXP_Remove.Enabled = true;
                    cmbCDKey.Items.Clear();
                    // Each slot gets its own list: STAR keys for the first slot and SEXP keys for
                    // the expansion slot. D2XP does the same with D2DV and D2XP keys.
                    cmbCDKey.Items.AddRange(BotCore.CdKeys.Find(BattleNetGame.STAR));
                    cmbCDKeyXP.Items.Clear();
                    cmbCDKeyXP.Items.AddRange(BotCore.CdKeys.Find(BattleNetGame.SEXP));
                    break;
                case BattleNetGame.STAR:
                    cmbCDKeyXP.Enabled = false;
                    cmbWarden.Enabled = true;
                    btn_CDKEYXP_Add.Enabled = false;
                    btn_CDKEYXP_Remove.Enabled = false;
                    cmbCDKey.Items.Clear();
                    chkRealmLogin.Enabled = false;
                    cmbCDKey.Items.AddRange(BotCore.CdKeys.Find(BattleNetGame.STAR));
                    break;
            }
        }

        /// <summary>
        /// This validates the first-key text as the base product and stores it. Frozen Throne keys
        /// are stored under WAR3, so they appear in the lists those games load.
        /// </summary>
        private void BtnCdkeyAddClick(object sender, EventArgs e)
        {
            // If the converted product is SEXP it becomes STAR, and D2XP becomes D2DV, so the
            // expansion games validate their first key as the base game.
            var client =
                (BattleNetGame) Enum.Parse(typeof (BattleNetGame), cmbGame.SelectedItem.ToString(), true);
            var type =
                (ConnectionType)
                Enum.Parse(typeof (ConnectionType), cmbConnectionType.SelectedItem.ToString(), true);

            client = ConnectionFunctions.ConvertGameToProductValue(client);
            if (client == BattleNetGame.SEXP)
            {
                client = BattleNetGame.STAR;
            }

            if (client == BattleNetGame.D2XP)
            {
                client = BattleNetGame.D2DV;
            }

            // validate cd-key 1
            string newCdKey;
            int keyLength;
            string error;


            if (ConnectionFunctions.TryValidateCDKey(cmbCDKey.Text, client, type, out newCdKey, out keyLength, out error))
            {
                // A true result from the validator is handled as a rejected key: its message is
                // shown and nothing is stored or saved.
                MessageBox.Show(error);
                return;
            }

            switch (client)
            {
                case BattleNetGame.W3XP:
                    BotCore.CdKeys.Add(new XML.CDKey.CDKeyItem {CDKey = newCdKey, Client = BattleNetGame.WAR3});
                    break;
                case BattleNetGame.D2XP:
                    BotCore.CdKeys.Add(new XML.CDKey.CDKeyItem {CDKey = newCdKey, Client = BattleNetGame.D2DV});
                    break;
                default:
                    // Other products are stored under the converted value. The box then gets the
                    // key as the validator returned it, and the key file is saved straight away.
                    BotCore.CdKeys.Add(new XML.CDKey.CDKeyItem {CDKey = newCdKey, Client = client});
                    break;
            }

            // add the cd-key to the combo box
            cmbCDKey.Items.Add(newCdKey);

            // set the combo box
            cmbCDKey.Text = newCdKey;

            // save the cd-key
            BotCore.CdKeys.Save();
        }

        /// <summary>
        /// Validates the expansion-slot key and stores it under the selected game as it is, with no
        /// product conversion. SEXP keys are therefore filed under SEXP and D2XP keys under D2XP,
        /// which are the lists CmbGameSelectedIndexChanged loads into the expansion box.
        /// </summary>
        private void BtnCdkeyxpAddClick(object sender, EventArgs e)
        {
            var client =
                (BattleNetGame) Enum.Parse(typeof (BattleNetGame), cmbGame.SelectedItem.ToString(), true);
            var type =
                (ConnectionType)
                Enum.Parse(typeof (ConnectionType), cmbConnectionType.SelectedItem.ToString(), true);

            if (client != BattleNetGame.SEXP & client != BattleNetGame.D2XP)
            {
                MessageBox.Show("A battle.net game requiring an expansion key has not been selected.");
            }

            // validate cd-key 1
            string newCdKey;
            int keyLength;
            string error;

            // if the cd-key is not valid
            if (ConnectionFunctions.TryValidateCDKey(cmbCDKeyXP.Text, client, type, out newCdKey, out keyLength, out error))
            {
                MessageBox.Show(error);
                return;
            }

            BotCore.CdKeys.Add(new XML.CDKey.CDKeyItem {CDKey = newCdKey, Client = client});

            cmbCDKeyXP.Items.Add(newCdKey);
            cmbCDKeyXP.Text = newCdKey;
            // Saved immediately, so the new key is already in the store when the game is next
            // changed and the lists are refilled.
            BotCore.CdKeys.Save();
        }

        /// <summary>
        /// Removes by text. The key store and the box both drop whatever key string is currently
        /// shown in the first slot.
        /// </summary>
        private void BtnCdkeyRemoveClick(object sender, EventArgs e)
        {
            BotCore.CdKeys.Remove(cmbCDKey.Text);
            cmbCDKey.Items.Remove(cmbCDKey.Text);
        }

        /// <summary>
        /// Same as the first-slot remove, applied to the expansion box.
        /// </summary>
        private void BtnCdkeyxpRemoveClick(object sender, EventArgs e)
        {
            BotCore.CdKeys.Remove(cmbCDKeyXP.Text);
            cmbCDKeyXP.Items.Remove(cmbCDKeyXP.Text);
        }

        /// <summary>
        /// Renames the selected profile. The XML file is copied to the new name and the old file
        /// deleted. ConfigFile is then updated on the profile and on any running bot with the old
        /// name, and the list item is replaced.
        /// </summary>
        private void GrtBtnRenameClick(object sender, EventArgs e)
        {
            // make sure we have someting selected
            if (grt_lv_Main.SelectedItems.Count == 0)
            {
                return;
            }

            // get input
            string newName = BotCore.InputBox("Please enter a profile name. Do not include .xml at the end.",
                                              "Enter profile name");
            //if we have nothing here, just return
            if (string.IsNullOrEmpty(newName))
            {
                return;
            }

            // get the old profile name
            string oldProfileName = grt_lv_Main.SelectedItems[0].Text;

            // find the profile
            ProfileDatabase profile = Functions.FindProfile(oldProfileName);

            if (profile != null)
            {
                // File.Copy refuses to overwrite, so a rename that only changes letter case lands
                // in the catch. There the file goes through Temp\Temp.xml: copy out, delete the
                // original, then copy back under the new casing. Any other failed copy, such as
                // onto another profile's file, ends the rename and keeps the original.
                string configFile = ConnectionFunctions.FormatDirectory("Profiles\\" + profile.ConfigFile + ".xml");
                string newConfigFile = ConnectionFunctions.FormatDirectory("Profiles\\" + newName + ".xml");

                if (File.Exists(configFile))
                {
                    try
                    {
                        File.Copy(configFile, newConfigFile);
                    }
                    catch
                    {
                        if (configFile.ToLower() == newConfigFile.ToLower())
                        {
                            Directory.CreateDirectory("Temp");
                            if (File.Exists("Temp\\Temp.xml"))
                            {
                                File.Delete("Temp\\Temp.xml");
                            }
                            File.Copy(configFile, "Temp\\Temp.xml");
                            File.Delete(configFile);
                            File.Copy("Temp\\Temp.xml", newConfigFile);
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // After a case-only rename, the catch block has already replaced the file, and
                // both paths compare equal when lower-cased, so this delete is skipped. On a
                // case-insensitive file system, deleting here would remove the freshly renamed
                // file.
                if ((configFile.ToLower() != newConfigFile.ToLower()) && File.Exists(configFile))
                {
                    File.Delete(configFile);
                }

                // Reached only when the file step succeeded or no file existed. A failed copy has
                // already returned, leaving ConfigFile unchanged.
                profile.ConfigFile = newName;
            }

            // try and find the bot
            Bot bot = BotCore.FindBot(oldProfileName);

            // if it's active, rename it
            if (bot != null)
            {
                // The bot is found by the old name, so this must run with oldProfileName, captured
                // before the profile was renamed.
                bot.Pro.ConfigFile = newName;
            }

            // remove the field from the list
            grt_lv_Main.Items.Remove(grt_lv_Main.SelectedItems[0]);

            // re-add it
            grt_lv_Main.Items.Add(newName);
        }

        /// <summary>
        /// Adds the typed BNLS server and its port to BotCore.BnlsServers and to the box, then
        /// saves the server file. It does nothing if the name is already listed or either box is
        /// empty.
        /// </summary>
        private void BtnBNLSAddClick(object sender, EventArgs e)
        {
            // dont add it,it's already in the list

            if (cmbBNLSServer.Items.Contains(cmbBNLSServer.Text))
            {
                return;
            }

            // make sure we entered a port number
            if (string.IsNullOrEmpty(txtBNLSPort.Text))
            {
                return;
            }

            // make sure we've entered some type of server
            if (string.IsNullOrEmpty(cmbBNLSServer.Text))
            {
                return;
            }

            // add the server
            BotCore.BnlsServers.Add(cmbBNLSServer.Text, txtBNLSPort.Text);

            // add the item to the combo box
            cmbBNLSServer.Items.Add(cmbBNLSServer.Text);

            // save the database file
            BotCore.BnlsServers.Save();
        }

        /// <summary>
        /// Removes the shown BNLS server from the store and from the box, puts the default port
        /// back in the port box and saves the server file. The port box is reset even when the
        /// server was not in the box's list.
        /// </summary>
        private void BtnBNLSRemoveClick(object sender, EventArgs e)
        {
            // if we have nothing in the combo box, just return
            if (string.IsNullOrEmpty(cmbBNLSServer.Text))
            {
                return;
            }

            // remove the item from the database
            BotCore.BnlsServers.Remove(cmbBNLSServer.Text);

            // if it's in our combobox, remove it too
            if (cmbBNLSServer.Items.Contains(cmbBNLSServer.Text))
            {
                cmbBNLSServer.Items.Remove(cmbBNLSServer.Text);
            }

            //set the text back to default. (dont want to type 9367 all the time)
            txtBNLSPort.Text = @"9367";

            // save the database
            BotCore.BnlsServers.Save();
        }

        /// <summary>
        /// Closes without saving, so edits to an open profile are lost, unlike with Done.
        /// </summary>
        private void CloseToolStripMenuItemClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens a web page with the shell's default handler. The next three menu handlers do the
        /// same for other pages.
        /// </summary>
        private void BNlsServersToolStripMenuItemClick(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.botsite.example/bnls/");
        }

        private void HashesToolStripMenuItemClick(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.hashfiles.example/downloads/battle.net/");
        }

        private void VersionByteInformationToolStripMenuItemClick(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.botsite.example/bnls/verbytes.xml");
        }

        private void SupportForumsToolStripMenuItemClick(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.botsite.example/asgard/");
        }

        /// <summary>
        /// Moves the selected available plugin into the active list. SaveProfile later treats
        /// everything in listBox2 as the profile's active plugins.
        /// </summary>
        private void Button1Click(object sender, EventArgs e)
        {
            // if we have no item selected, dont do anything
            if (listBox1.SelectedItem == null)
            {
                return;
            }

            //add the selected item to the other list box
            listBox2.Items.Add(listBox1.SelectedItem);

            // remove the item from the other list box
            listBox1.Items.Remove(listBox1.SelectedItem);
        }

        /// <summary>
        /// Reverse of Button1Click: takes the selected plugin off the active list.
        /// </summary>
        private void Button2Click(object sender, EventArgs e)
        {
            // if we have no item selected, dont do anything
            if (listBox2.SelectedItem == null)
            {
                return;
            }

            //add the selected item to the other list box
            listBox1.Items.Add(listBox2.SelectedItem);

            // remove the item from the other list box
            listBox2.Items.Remove(listBox2.SelectedItem);
        }

        /// <summary>
        /// Clones the selected profile under a new name. The settings are read from the source
        /// profile's XML file, so the clone gets the last saved state, not anything held only in
        /// memory. A blank name or one FindProfile already knows ends the method without a message.
        /// </summary>
        private void GrtBtnCloneClick(object sender, EventArgs e)
        {
            // make sure we have someting selected
            if (grt_lv_Main.SelectedItems.Count == 0)
            {
                return;
            }

            // get input
            string newProfileName = BotCore.InputBox("Please enter a profile name. Do not include .xml at the end.",
                                                     "Enter profile name");

            //if we have nothing here, just return
            if (string.IsNullOrEmpty(newProfileName))
            {
                return;
            }

            // get the old profile name
            string oldProfileName = grt_lv_Main.SelectedItems[0].Text;

            //make sure we dont have that profile already
            if (Functions.FindProfile(newProfileName) != null)
            {
                return;
            }

            //find the old profile
            ProfileDatabase profile = Functions.FindProfile(oldProfileName);
            // LoadXml reads the file at FilePath, so the source profile must have been saved at
            // least once. Add does that for new profiles.
            ProfileDatabase xmlProfile = BotCore.LoadXml<ProfileDatabase>(
                                                                          new UpdateItem
                                                                              {
                                                                                  FilePath =
                                                                                      ConnectionFunctions.
                                                                                      FormatDirectory("Profiles\\" +
                                                                                                      profile.
                                                                                                          ConfigFile +
                                                                                                      ".xml")
                                                                              });


            // change the config file
            xmlProfile.ConfigFile = newProfileName;

            // add and save the profile
            Functions.Profiles.Add(xmlProfile);
            // Added to the shared list before saving, so later FindProfile calls can see the
            // clone.
            Functions.SaveProfile(xmlProfile);

            grt_lv_Main.Items.Add(newProfileName);
        }

        /// <summary>
        /// Converts a hex version byte typed into an input box into decimal. For example,
        /// "&amp;H1F" lowercases to "&amp;h1f", loses "&amp;h" and parses "1f" as 31, which goes
        /// into the box. Text that does not parse leaves the box unchanged.
        /// </summary>
        private void Button3Click(object sender, EventArgs e)
        {
            int newVersionByte;

            if (
                int.TryParse(BotCore.InputBox(
                                              "Version byte to convert \n example: 0x01 or &H1", "Version byte to convert.").ToLower().Replace(
                                                  "&h",
                                                  null).Replace(
                                                      "0x",
                                                      null),
                             NumberStyles.AllowHexSpecifier,
                             new CultureInfo(
                                             "en-US"),
                             out newVersionByte))
            {
                txtVersionByte.Text = newVersionByte.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Clears the saved realm and character whenever the box no longer matches the stored
        /// LoginRealm. This changes the profile in memory at once, while LoginRealm itself only
        /// changes in SaveProfile.
        /// </summary>
        private void ChkRealmLoginCheckedChanged(object sender, EventArgs e)
        {
            if (_selectedProfile.ConnectionSettings.LoginRealm != chkRealmLogin.Checked)
            {
                _selectedProfile.ConnectionSettings.SavedRealm = null;
                _selectedProfile.ConnectionSettings.SavedRealmCharacter = null;
            }
        }

        private void Button4Click(object sender, EventArgs e)
        {
            MessageBox.Show("The recommended filter level is 3. During the tests I performed the data showed flood and " +
                            "load bots would get a level of 3 or above and most normal users would get 2 or below.");
        }

        /// <summary>
        /// Enables or disables the five proxy fields together with the check box; DisplayProfile
        /// sets the same states after loading a profile.
        /// </summary>
        private void UseProxyCheckedChanged(object sender, EventArgs e)
        {
            proxyServer.Enabled = useProxy.Checked;
            proxyPort.Enabled = useProxy.Checked;
            proxyType.Enabled = useProxy.Checked;
            proxyPassword.Enabled = useProxy.Checked;
            proxyUsername.Enabled = useProxy.Checked;
        }

        /// <summary>
        /// While idle is off, the message and time become read-only and the type box is disabled.
        /// Their values stay visible and are still saved.
        /// </summary>
        private void IdleStatus_CheckedChanged(object sender, EventArgs e)
        {
            if (IdleStatus.Checked)
            {
                IdleMessage.ReadOnly = false;
                IdleTime.ReadOnly = false;
                IdleType.Enabled = true;
            }
            else
            {
                IdleMessage.ReadOnly = true;
                IdleTime.ReadOnly = true;
                IdleType.Enabled = false;
            }
        }

        /// <summary>
        /// The new-password box is usable only while the change-password option is checked; its
        /// text is saved either way.
        /// </summary>
        private void cb_chgPass_CheckedChanged(object sender, EventArgs e)
        {
            txt_chgPass.Enabled = cb_chgPass.Checked;
        }

        /// <summary>
        /// Adds the typed server text, upper-cased, as the first two Server constructor arguments,
        /// with "BLANK" for the next two and "GlobalConfig" as the last. Typing "abc" stores "ABC"
        /// twice. The table is then rebuilt and rebound.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            // Add bnet server
            ServerDatabase.AddServer(new Server(bnetServerListCombo.Text.ToUpper(), bnetServerListCombo.Text.ToUpper(), "BLANK", "BLANK", "GlobalConfig"));
            var servers = ServerDatabase.Servers.ToList().ToDataTable();

            bnetServerListCombo.Table = servers;
        }

        /// <summary>
        /// Removes by the upper-cased text, matching how button5 stores entries, and then rebinds a
        /// fresh table.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            // Remove bnet server
            ServerDatabase.RemoveServer(bnetServerListCombo.Text.ToUpper());
            var servers = ServerDatabase.Servers.ToList().ToDataTable();

            bnetServerListCombo.Table = servers;
        }

        #region *** Designer ***

        /// <summary>
        /// Disposes the components container, which bnetServerListCombo was created with, and then
        /// the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The left panel holds the profile list and its four buttons; the right
        /// panel holds three tabs (Battle.net Settings, Bot Settings, Plugins) above Apply, Done
        /// and Cancel. It wires most control events. Load, Disposed, tab switching and BNLS text
        /// changes are wired elsewhere in this class.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof (ProfileManagerForm));
            panel1 = new Panel();
            grt_lv_Main = new ListView();
            Profiles = new ColumnHeader();
            panel4 = new Panel();
            grt_btn_Rename = new Button();
            grt_btn_Clone = new Button();
            grt_btn_Remove = new Button();
            grt_btn_Add = new Button();
            panel2 = new Panel();
            rst_tc_Main = new TabControl();
            tabPage1 = new TabPage();
            groupBox3 = new GroupBox();
            button3 = new Button();
            btnHelpVersionByte = new Button();
            txtVersionByte = new TextBox();
            label16 = new Label();
            btn_CDKEYXP_Remove = new Button();
            btn_CDKEYXP_Add = new Button();
            btn_CDKEY_Remove = new Button();
            btn_CDKEY_Add = new Button();
            cmbCDKeyXP = new ComboBox();
            cmbCDKey = new ComboBox();
            label8 = new Label();
            label7 = new Label();
            label6 = new Label();
            cmbGame = new ComboBox();
            groupBox2 = new GroupBox();
            button6 = new Button();
            button5 = new Button();
            bnetServerListCombo = new MultiColumnComboBox(components);
            btnBNLSRemove = new Button();
            btnBNLSAdd = new Button();
            cmbPing = new ComboBox();
            label9 = new Label();
            cmbWarden = new ComboBox();
            label5 = new Label();
            txtBNLSPort = new TextBox();
            label4 = new Label();
            cmbBNLSServer = new ComboBox();
            label3 = new Label();
            cmbConnectionType = new ComboBox();
            label2 = new Label();
            label1 = new Label();
            groupBox1 = new GroupBox();
            label33 = new Label();
            txt_chgPass = new TextBox();
            cb_chgPass = new CheckBox();
            cycleRealmCharacters = new CheckBox();
            chkRealmLogin = new CheckBox();
            chkResetPW = new CheckBox();
            txtCDKeyOwner = new TextBox();
            txtEmail = new TextBox();
            txtHomeChannel = new TextBox();
            txtPassword = new TextBox();
            txtUsername = new TextBox();
            label14 = new Label();
            label13 = new Label();
            label12 = new Label();
            label11 = new Label();
            label10 = new Label();
            cmbBNETServers = new ComboBox();
            tabPage2 = new TabPage();
            groupBox10 = new GroupBox();
            IdleMessage = new TextBox();
            IdleType = new ComboBox();
            IdleTime = new TextBox();
            IdleStatus = new CheckBox();
            label32 = new Label();
            label31 = new Label();
            label30 = new Label();
            AdvancedStataIconsCheckBox = new CheckBox();
            groupBox9 = new GroupBox();
            proxyPassword = new TextBox();
            label29 = new Label();
            proxyUsername = new TextBox();
            label28 = new Label();
            proxyPort = new TextBox();
            proxyServer = new TextBox();
            label27 = new Label();
            label26 = new Label();
            label25 = new Label();
            proxyType = new ComboBox();
            useProxy = new CheckBox();
            label23 = new Label();
            txtIdleGrayNameCount = new TextBox();
            groupBox8 = new GroupBox();
            button4 = new Button();
            PrimaryFilterLevel = new TextBox();
            label24 = new Label();
            PrimaryFilterSystem = new CheckBox();
            groupBox7 = new GroupBox();
            label22 = new Label();
            txtMaxLines = new TextBox();
            groupBox6 = new GroupBox();
            label19 = new Label();
            txtLocalIp = new TextBox();
            groupBox5 = new GroupBox();
            txtTrigger = new TextBox();
            IconBox = new ComboBox();
            label21 = new Label();
            groupBox4 = new GroupBox();
            chkAutoRejoin = new CheckBox();
            cmbRealmFormat = new ComboBox();
            label15 = new Label();
            chkAutoConnect = new CheckBox();
            chkAutoLoad = new CheckBox();
            chkGUI = new CheckBox();
            label20 = new Label();
            StyleBox = new ComboBox();
            tabPage3 = new TabPage();
            label18 = new Label();
            label17 = new Label();
            button2 = new Button();
            button1 = new Button();
            listBox2 = new ListBox();
            listBox1 = new ListBox();
            panel3 = new Panel();
            rst_btn_Apply = new Button();
            rst_btn_Done = new Button();
            btnCancel = new Button();
            fileToolStripMenuItem = new ToolStripMenuItem();
            closeToolStripMenuItem = new ToolStripMenuItem();
            informationToolStripMenuItem = new ToolStripMenuItem();
            bNLSServersToolStripMenuItem = new ToolStripMenuItem();
            hashesToolStripMenuItem = new ToolStripMenuItem();
            versionByteInformationToolStripMenuItem = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            supportForumsToolStripMenuItem = new ToolStripMenuItem();
            panel1.SuspendLayout();
            panel4.SuspendLayout();
            panel2.SuspendLayout();
            rst_tc_Main.SuspendLayout();
            tabPage1.SuspendLayout();
            groupBox3.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox1.SuspendLayout();
            tabPage2.SuspendLayout();
            groupBox10.SuspendLayout();
            groupBox9.SuspendLayout();
            groupBox8.SuspendLayout();
            groupBox7.SuspendLayout();
            groupBox6.SuspendLayout();
            groupBox5.SuspendLayout();
            groupBox4.SuspendLayout();
            tabPage3.SuspendLayout();
            panel3.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(grt_lv_Main);
            panel1.Controls.Add(panel4);
            panel1.Dock = DockStyle.Left;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(242, 508);
            panel1.TabIndex = 0;
            // 
            // grt_lv_Main
            // 
            grt_lv_Main.Columns.AddRange(new[] {Profiles});
            grt_lv_Main.Dock = DockStyle.Fill;
            grt_lv_Main.HideSelection = false;
            grt_lv_Main.Location = new Point(0, 0);
            grt_lv_Main.MultiSelect = false;
            grt_lv_Main.Name = "grt_lv_Main";
            grt_lv_Main.Size = new Size(242, 481);
            grt_lv_Main.TabIndex = 1;
            grt_lv_Main.UseCompatibleStateImageBehavior = false;
            grt_lv_Main.View = View.Details;
            // 
            // Profiles
            // 
            Profiles.Text = "Profiles";
            // 
            // panel4
            // 
            panel4.Controls.Add(grt_btn_Rename);
            panel4.Controls.Add(grt_btn_Clone);
            panel4.Controls.Add(grt_btn_Remove);
            panel4.Controls.Add(grt_btn_Add);
            panel4.Dock = DockStyle.Bottom;
            panel4.Location = new Point(0, 481);
            panel4.MaximumSize = new Size(239, 27);
            panel4.MinimumSize = new Size(239, 27);
            panel4.Name = "panel4";
            panel4.Size = new Size(239, 27);
            panel4.TabIndex = 0;
            // 
            // grt_btn_Rename
            // 
            grt_btn_Rename.Location = new Point(168, 3);
            grt_btn_Rename.Name = "grt_btn_Rename";
            grt_btn_Rename.Size = new Size(71, 23);
            grt_btn_Rename.TabIndex = 3;
            grt_btn_Rename.Text = "Rename";
            grt_btn_Rename.UseVisualStyleBackColor = true;
            grt_btn_Rename.Click += GrtBtnRenameClick;
            // 
            // grt_btn_Clone
            // 
            grt_btn_Clone.Location = new Point(118, 3);
            grt_btn_Clone.Name = "grt_btn_Clone";
            grt_btn_Clone.Size = new Size(44, 23);
            grt_btn_Clone.TabIndex = 2;
            grt_btn_Clone.Text = "Clone";
            grt_btn_Clone.UseVisualStyleBackColor = true;
            grt_btn_Clone.Click += GrtBtnCloneClick;
            // 
            // grt_btn_Remove
            // 
            grt_btn_Remove.Location = new Point(52, 3);
            grt_btn_Remove.Name = "grt_btn_Remove";
            grt_btn_Remove.Size = new Size(60, 23);
            grt_btn_Remove.TabIndex = 1;
            grt_btn_Remove.Text = "Remove";
            grt_btn_Remove.UseVisualStyleBackColor = true;
            grt_btn_Remove.Click += GrtBtnRemoveClick;
            // 
            // grt_btn_Add
            // 
            grt_btn_Add.Location = new Point(3, 3);
            grt_btn_Add.Name = "grt_btn_Add";
            grt_btn_Add.Size = new Size(43, 23);
            grt_btn_Add.TabIndex = 0;
            grt_btn_Add.Text = "Add";
            grt_btn_Add.UseVisualStyleBackColor = true;
            grt_btn_Add.Click += GrtBtnAddClick;
            // 
            // panel2
            // 
            panel2.Controls.Add(rst_tc_Main);
            panel2.Controls.Add(panel3);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(242, 0);
            panel2.Name = "panel2";
            panel2.Size = new Size(675, 508);
            panel2.TabIndex = 1;
            // 
            // rst_tc_Main
            // 
            rst_tc_Main.Controls.Add(tabPage1);
            rst_tc_Main.Controls.Add(tabPage2);
            rst_tc_Main.Controls.Add(tabPage3);
            rst_tc_Main.Dock = DockStyle.Fill;
            rst_tc_Main.Location = new Point(0, 0);
            rst_tc_Main.Name = "rst_tc_Main";
            rst_tc_Main.SelectedIndex = 0;
            rst_tc_Main.Size = new Size(675, 481);
            rst_tc_Main.TabIndex = 1;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(groupBox3);
            tabPage1.Controls.Add(groupBox2);
            tabPage1.Controls.Add(groupBox1);
            tabPage1.Controls.Add(cmbBNETServers);
            tabPage1.Location = new Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new Padding(3);
            tabPage1.Size = new Size(667, 455);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Battle.net Settings";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(button3);
            groupBox3.Controls.Add(btnHelpVersionByte);
            groupBox3.Controls.Add(txtVersionByte);
            groupBox3.Controls.Add(label16);
            groupBox3.Controls.Add(btn_CDKEYXP_Remove);
            groupBox3.Controls.Add(btn_CDKEYXP_Add);
            groupBox3.Controls.Add(btn_CDKEY_Remove);
            groupBox3.Controls.Add(btn_CDKEY_Add);
            groupBox3.Controls.Add(cmbCDKeyXP);
            groupBox3.Controls.Add(cmbCDKey);
            groupBox3.Controls.Add(label8);
            groupBox3.Controls.Add(label7);
            groupBox3.Controls.Add(label6);
            groupBox3.Controls.Add(cmbGame);
            groupBox3.Location = new Point(7, 255);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(646, 149);
            groupBox3.TabIndex = 3;
            groupBox3.TabStop = false;
            groupBox3.Text = "Product Information";
            // 
            // button3
            // 
            button3.Location = new Point(580, 119);
            button3.Name = "button3";
            button3.Size = new Size(59, 21);
            button3.TabIndex = 13;
            button3.Text = "Convert";
            button3.UseVisualStyleBackColor = true;
            button3.Click += Button3Click;
            // 
            // btnHelpVersionByte
            // 
            btnHelpVersionByte.Location = new Point(540, 118);
            btnHelpVersionByte.Name = "btnHelpVersionByte";
            btnHelpVersionByte.Size = new Size(34, 23);
            btnHelpVersionByte.TabIndex = 12;
            btnHelpVersionByte.Text = "Get";
            btnHelpVersionByte.UseVisualStyleBackColor = true;
            btnHelpVersionByte.Click += BtnHelpVersionByteClick;
            // 
            // txtVersionByte
            // 
            txtVersionByte.Location = new Point(83, 121);
            txtVersionByte.Name = "txtVersionByte";
            txtVersionByte.Size = new Size(451, 20);
            txtVersionByte.TabIndex = 11;
            // 
            // label16
            // 
            label16.AutoSize = true;
            label16.Location = new Point(3, 124);
            label16.Name = "label16";
            label16.Size = new Size(69, 13);
            label16.TabIndex = 10;
            label16.Text = "Version Byte:";
            // 
            // btn_CDKEYXP_Remove
            // 
            btn_CDKEYXP_Remove.Enabled = false;
            btn_CDKEYXP_Remove.Location = new Point(580, 84);
            btn_CDKEYXP_Remove.Name = "btn_CDKEYXP_Remove";
            btn_CDKEYXP_Remove.Size = new Size(60, 23);
            btn_CDKEYXP_Remove.TabIndex = 9;
            btn_CDKEYXP_Remove.Text = "Remove";
            btn_CDKEYXP_Remove.UseVisualStyleBackColor = true;
            btn_CDKEYXP_Remove.Click += BtnCdkeyxpRemoveClick;
            // 
            // btn_CDKEYXP_Add
            // 
            btn_CDKEYXP_Add.Enabled = false;
            btn_CDKEYXP_Add.Location = new Point(540, 84);
            btn_CDKEYXP_Add.Name = "btn_CDKEYXP_Add";
            btn_CDKEYXP_Add.Size = new Size(34, 23);
            btn_CDKEYXP_Add.TabIndex = 8;
            btn_CDKEYXP_Add.Text = "Add";
            btn_CDKEYXP_Add.UseVisualStyleBackColor = true;
            btn_CDKEYXP_Add.Click += BtnCdkeyxpAddClick;
            // 
            // btn_CDKEY_Remove
            // 
            btn_CDKEY_Remove.Location = new Point(580, 50);
            btn_CDKEY_Remove.Name = "btn_CDKEY_Remove";
            btn_CDKEY_Remove.Size = new Size(60, 23);
            btn_CDKEY_Remove.TabIndex = 7;
            btn_CDKEY_Remove.Text = "Remove";
            btn_CDKEY_Remove.UseVisualStyleBackColor = true;
            btn_CDKEY_Remove.Click += BtnCdkeyRemoveClick;
            // 
            // btn_CDKEY_Add
            // 
            btn_CDKEY_Add.Location = new Point(540, 50);
            btn_CDKEY_Add.Name = "btn_CDKEY_Add";
            btn_CDKEY_Add.Size = new Size(34, 23);
            btn_CDKEY_Add.TabIndex = 6;
            btn_CDKEY_Add.Text = "Add";
            btn_CDKEY_Add.UseVisualStyleBackColor = true;
            btn_CDKEY_Add.Click += BtnCdkeyAddClick;
            // 
            // cmbCDKeyXP
            // 
            cmbCDKeyXP.FormattingEnabled = true;
            cmbCDKeyXP.Location = new Point(69, 86);
            cmbCDKeyXP.Name = "cmbCDKeyXP";
            cmbCDKeyXP.Size = new Size(466, 21);
            cmbCDKeyXP.TabIndex = 5;
            // 
            // cmbCDKey
            // 
            cmbCDKey.FormattingEnabled = true;
            cmbCDKey.Location = new Point(69, 52);
            cmbCDKey.Name = "cmbCDKey";
            cmbCDKey.Size = new Size(465, 21);
            cmbCDKey.TabIndex = 4;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(3, 94);
            label8.Name = "label8";
            label8.Size = new Size(57, 13);
            label8.TabIndex = 3;
            label8.Text = "CDKey XP";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(3, 60);
            label7.Name = "label7";
            label7.Size = new Size(40, 13);
            label7.TabIndex = 2;
            label7.Text = "CDKey";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(5, 27);
            label6.Name = "label6";
            label6.Size = new Size(35, 13);
            label6.TabIndex = 1;
            label6.Text = "Game";
            // 
            // cmbGame
            // 
            cmbGame.FormattingEnabled = true;
            cmbGame.Location = new Point(69, 19);
            cmbGame.Name = "cmbGame";
            cmbGame.Size = new Size(571, 21);
            cmbGame.TabIndex = 0;
            cmbGame.SelectedIndexChanged += CmbGameSelectedIndexChanged;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(button6);
            groupBox2.Controls.Add(button5);
            groupBox2.Controls.Add(bnetServerListCombo);
            groupBox2.Controls.Add(btnBNLSRemove);
            groupBox2.Controls.Add(btnBNLSAdd);
            groupBox2.Controls.Add(cmbPing);
            groupBox2.Controls.Add(label9);
            groupBox2.Controls.Add(cmbWarden);
            groupBox2.Controls.Add(label5);
            groupBox2.Controls.Add(txtBNLSPort);
            groupBox2.Controls.Add(label4);
            groupBox2.Controls.Add(cmbBNLSServer);
            groupBox2.Controls.Add(label3);
            groupBox2.Controls.Add(cmbConnectionType);
            groupBox2.Controls.Add(label2);
            groupBox2.Controls.Add(label1);
            groupBox2.Location = new Point(289, 13);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(363, 212);
            groupBox2.TabIndex = 2;
            groupBox2.TabStop = false;
            groupBox2.Text = "Connection Information";
            // 
            // button6
            // 
            button6.Location = new Point(318, 76);
            button6.Name = "button6";
            button6.Size = new Size(39, 23);
            button6.TabIndex = 15;
            button6.Text = "Rem";
            button6.UseVisualStyleBackColor = true;
            button6.Click += button6_Click;
            // 
            // button5
            // 
            button5.Location = new Point(278, 76);
            button5.Name = "button5";
            button5.Size = new Size(34, 23);
            button5.TabIndex = 14;
            button5.Text = "Add";
            button5.UseVisualStyleBackColor = true;
            button5.Click += button5_Click;
            // 
            // bnetServerListCombo
            // 
            bnetServerListCombo.FormattingEnabled = true;
            bnetServerListCombo.Location = new Point(82, 76);
            bnetServerListCombo.Name = "bnetServerListCombo";
            bnetServerListCombo.Size = new Size(190, 21);
            bnetServerListCombo.TabIndex = 4;
            // 
            // btnBNLSRemove
            // 
            btnBNLSRemove.Location = new Point(318, 103);
            btnBNLSRemove.Name = "btnBNLSRemove";
            btnBNLSRemove.Size = new Size(39, 23);
            btnBNLSRemove.TabIndex = 13;
            btnBNLSRemove.Text = "Rem";
            btnBNLSRemove.UseVisualStyleBackColor = true;
            btnBNLSRemove.Click += BtnBNLSRemoveClick;
            // 
            // btnBNLSAdd
            // 
            btnBNLSAdd.Location = new Point(278, 103);
            btnBNLSAdd.Name = "btnBNLSAdd";
            btnBNLSAdd.Size = new Size(34, 23);
            btnBNLSAdd.TabIndex = 11;
            btnBNLSAdd.Text = "Add";
            btnBNLSAdd.UseVisualStyleBackColor = true;
            btnBNLSAdd.Click += BtnBNLSAddClick;
            // 
            // cmbPing
            // 
            cmbPing.FormattingEnabled = true;
            cmbPing.Location = new Point(82, 159);
            cmbPing.Name = "cmbPing";
            cmbPing.Size = new Size(275, 21);
            cmbPing.TabIndex = 10;
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(6, 164);
            label9.Name = "label9";
            label9.Size = new Size(28, 13);
            label9.TabIndex = 9;
            label9.Text = "Ping";
            // 
            // cmbWarden
            // 
            cmbWarden.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbWarden.FormattingEnabled = true;
            cmbWarden.Location = new Point(82, 49);
            cmbWarden.Name = "cmbWarden";
            cmbWarden.Size = new Size(275, 21);
            cmbWarden.TabIndex = 8;
            cmbWarden.SelectedIndexChanged += CmbWardenSelectedIndexChanged;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(6, 57);
            label5.Name = "label5";
            label5.Size = new Size(45, 13);
            label5.TabIndex = 7;
            label5.Text = "Warden";
            // 
            // txtBNLSPort
            // 
            txtBNLSPort.Location = new Point(82, 133);
            txtBNLSPort.Name = "txtBNLSPort";
            txtBNLSPort.Size = new Size(275, 20);
            txtBNLSPort.TabIndex = 6;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(6, 136);
            label4.Name = "label4";
            label4.Size = new Size(57, 13);
            label4.TabIndex = 5;
            label4.Text = "BNLS Port";
            // 
            // cmbBNLSServer
            // 
            cmbBNLSServer.FormattingEnabled = true;
            cmbBNLSServer.Location = new Point(82, 103);
            cmbBNLSServer.Name = "cmbBNLSServer";
            cmbBNLSServer.Size = new Size(190, 21);
            cmbBNLSServer.TabIndex = 4;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(6, 111);
            label3.Name = "label3";
            label3.Size = new Size(69, 13);
            label3.TabIndex = 3;
            label3.Text = "BNLS Server";
            // 
            // cmbConnectionType
            // 
            cmbConnectionType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbConnectionType.FormattingEnabled = true;
            cmbConnectionType.Location = new Point(82, 22);
            cmbConnectionType.Name = "cmbConnectionType";
            cmbConnectionType.Size = new Size(275, 21);
            cmbConnectionType.TabIndex = 2;
            cmbConnectionType.SelectedIndexChanged += CmbConnectionTypeSelectedIndexChanged;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(6, 30);
            label2.Name = "label2";
            label2.Size = new Size(61, 13);
            label2.TabIndex = 1;
            label2.Text = "Connection";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(6, 84);
            label1.Name = "label1";
            label1.Size = new Size(70, 13);
            label1.TabIndex = 0;
            label1.Text = "BNET Server";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(label33);
            groupBox1.Controls.Add(txt_chgPass);
            groupBox1.Controls.Add(cb_chgPass);
            groupBox1.Controls.Add(cycleRealmCharacters);
            groupBox1.Controls.Add(chkRealmLogin);
            groupBox1.Controls.Add(chkResetPW);
            groupBox1.Controls.Add(txtCDKeyOwner);
            groupBox1.Controls.Add(txtEmail);
            groupBox1.Controls.Add(txtHomeChannel);
            groupBox1.Controls.Add(txtPassword);
            groupBox1.Controls.Add(txtUsername);
            groupBox1.Controls.Add(label14);
            groupBox1.Controls.Add(label13);
            groupBox1.Controls.Add(label12);
            groupBox1.Controls.Add(label11);
            groupBox1.Controls.Add(label10);
            groupBox1.Location = new Point(6, 6);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(277, 243);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Basic Information";
            // 
            // label33
            // 
            label33.AutoSize = true;
            label33.Location = new Point(48, 211);
            label33.Name = "label33";
            label33.Size = new Size(53, 13);
            label33.TabIndex = 15;
            label33.Text = "New PW:";
            // 
            // txt_chgPass
            // 
            txt_chgPass.Location = new Point(107, 208);
            txt_chgPass.Name = "txt_chgPass";
            txt_chgPass.PasswordChar = '*';
            txt_chgPass.Size = new Size(157, 20);
            txt_chgPass.TabIndex = 14;
            // 
            // cb_chgPass
            // 
            cb_chgPass.AutoSize = true;
            cb_chgPass.Location = new Point(179, 184);
            cb_chgPass.Name = "cb_chgPass";
            cb_chgPass.Size = new Size(89, 17);
            cb_chgPass.TabIndex = 13;
            cb_chgPass.Text = "Change Pass";
            cb_chgPass.UseVisualStyleBackColor = true;
            cb_chgPass.CheckedChanged += cb_chgPass_CheckedChanged;
            // 
            // cycleRealmCharacters
            // 
            cycleRealmCharacters.AutoSize = true;
            cycleRealmCharacters.Location = new Point(13, 184);
            cycleRealmCharacters.Name = "cycleRealmCharacters";
            cycleRealmCharacters.Size = new Size(139, 17);
            cycleRealmCharacters.TabIndex = 12;
            cycleRealmCharacters.Text = "Cycle Realm Characters";
            cycleRealmCharacters.UseVisualStyleBackColor = true;
            // 
            // chkRealmLogin
            // 
            chkRealmLogin.AutoSize = true;
            chkRealmLogin.Location = new Point(179, 161);
            chkRealmLogin.Name = "chkRealmLogin";
            chkRealmLogin.Size = new Size(85, 17);
            chkRealmLogin.TabIndex = 11;
            chkRealmLogin.Text = "Realm Login";
            chkRealmLogin.UseVisualStyleBackColor = true;
            chkRealmLogin.CheckedChanged += ChkRealmLoginCheckedChanged;
            // 
            // chkResetPW
            // 
            chkResetPW.AutoSize = true;
            chkResetPW.Location = new Point(13, 161);
            chkResetPW.Name = "chkResetPW";
            chkResetPW.Size = new Size(115, 17);
            chkResetPW.TabIndex = 10;
            chkResetPW.Text = "Request Password";
            chkResetPW.UseVisualStyleBackColor = true;
            // 
            // txtCDKeyOwner
            // 
            txtCDKeyOwner.Location = new Point(90, 127);
            txtCDKeyOwner.Name = "txtCDKeyOwner";
            txtCDKeyOwner.Size = new Size(181, 20);
            txtCDKeyOwner.TabIndex = 9;
            // 
            // txtEmail
            // 
            txtEmail.Location = new Point(90, 101);
            txtEmail.Name = "txtEmail";
            txtEmail.Size = new Size(181, 20);
            txtEmail.TabIndex = 8;
            // 
            // txtHomeChannel
            // 
            txtHomeChannel.Location = new Point(90, 75);
            txtHomeChannel.Name = "txtHomeChannel";
            txtHomeChannel.Size = new Size(181, 20);
            txtHomeChannel.TabIndex = 7;
            // 
            // txtPassword
            // 
            txtPassword.Location = new Point(90, 49);
            txtPassword.Name = "txtPassword";
            txtPassword.PasswordChar = '*';
            txtPassword.Size = new Size(181, 20);
            txtPassword.TabIndex = 6;
            // 
            // txtUsername
            // 
            txtUsername.Location = new Point(90, 19);
            txtUsername.Name = "txtUsername";
            txtUsername.Size = new Size(181, 20);
            txtUsername.TabIndex = 5;
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.Location = new Point(8, 134);
            label14.Name = "label14";
            label14.Size = new Size(74, 13);
            label14.TabIndex = 4;
            label14.Text = "CDKey Owner";
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Location = new Point(8, 108);
            label13.Name = "label13";
            label13.Size = new Size(32, 13);
            label13.TabIndex = 3;
            label13.Text = "Email";
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Location = new Point(6, 82);
            label12.Name = "label12";
            label12.Size = new Size(77, 13);
            label12.TabIndex = 2;
            label12.Text = "Home Channel";
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new Point(7, 56);
            label11.Name = "label11";
            label11.Size = new Size(53, 13);
            label11.TabIndex = 1;
            label11.Text = "Password";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new Point(8, 26);
            label10.Name = "label10";
            label10.Size = new Size(55, 13);
            label10.TabIndex = 0;
            label10.Text = "Username";
            // 
            // cmbBNETServers
            // 
            cmbBNETServers.FormattingEnabled = true;
            cmbBNETServers.Location = new Point(752, 35);
            cmbBNETServers.Name = "cmbBNETServers";
            cmbBNETServers.Size = new Size(275, 21);
            cmbBNETServers.TabIndex = 0;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(groupBox10);
            tabPage2.Controls.Add(AdvancedStataIconsCheckBox);
            tabPage2.Controls.Add(groupBox9);
            tabPage2.Controls.Add(label23);
            tabPage2.Controls.Add(txtIdleGrayNameCount);
            tabPage2.Controls.Add(groupBox8);
            tabPage2.Controls.Add(groupBox7);
            tabPage2.Controls.Add(groupBox6);
            tabPage2.Controls.Add(groupBox5);
            tabPage2.Controls.Add(IconBox);
            tabPage2.Controls.Add(label21);
            tabPage2.Controls.Add(groupBox4);
            tabPage2.Controls.Add(label20);
            tabPage2.Controls.Add(StyleBox);
            tabPage2.Location = new Point(4, 22);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new Padding(3);
            tabPage2.Size = new Size(667, 455);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "Bot Settings";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // groupBox10
            // 
            groupBox10.Controls.Add(IdleMessage);
            groupBox10.Controls.Add(IdleType);
            groupBox10.Controls.Add(IdleTime);
            groupBox10.Controls.Add(IdleStatus);
            groupBox10.Controls.Add(label32);
            groupBox10.Controls.Add(label31);
            groupBox10.Controls.Add(label30);
            groupBox10.Location = new Point(7, 192);
            groupBox10.Name = "groupBox10";
            groupBox10.Size = new Size(249, 121);
            groupBox10.TabIndex = 9;
            groupBox10.TabStop = false;
            groupBox10.Text = "Idle Settings";
            // 
            // IdleMessage
            // 
            IdleMessage.Location = new Point(8, 91);
            IdleMessage.Name = "IdleMessage";
            IdleMessage.Size = new Size(223, 20);
            IdleMessage.TabIndex = 6;
            // 
            // IdleType
            // 
            IdleType.DropDownStyle = ComboBoxStyle.DropDownList;
            IdleType.FormattingEnabled = true;
            IdleType.Location = new Point(65, 46);
            IdleType.Name = "IdleType";
            IdleType.Size = new Size(166, 21);
            IdleType.TabIndex = 5;
            // 
            // IdleTime
            // 
            IdleTime.Location = new Point(118, 21);
            IdleTime.Name = "IdleTime";
            IdleTime.Size = new Size(100, 20);
            IdleTime.TabIndex = 4;
            // 
            // IdleStatus
            // 
            IdleStatus.AutoSize = true;
            IdleStatus.Location = new Point(10, 20);
            IdleStatus.Name = "IdleStatus";
            IdleStatus.Size = new Size(43, 17);
            IdleStatus.TabIndex = 3;
            IdleStatus.Text = "Idle";
            IdleStatus.UseVisualStyleBackColor = true;
            IdleStatus.CheckedChanged += IdleStatus_CheckedChanged;
            // 
            // label32
            // 
            label32.AutoSize = true;
            label32.Location = new Point(8, 73);
            label32.Name = "label32";
            label32.Size = new Size(70, 13);
            label32.TabIndex = 2;
            label32.Text = "Idle Message";
            // 
            // label31
            // 
            label31.AutoSize = true;
            label31.Location = new Point(8, 54);
            label31.Name = "label31";
            label31.Size = new Size(51, 13);
            label31.TabIndex = 1;
            label31.Text = "Idle Type";
            // 
            // label30
            // 
            label30.AutoSize = true;
            label30.Location = new Point(62, 24);
            label30.Name = "label30";
            label30.Size = new Size(50, 13);
            label30.TabIndex = 0;
            label30.Text = "Idle Time";
            // 
            // AdvancedStataIconsCheckBox
            // 
            AdvancedStataIconsCheckBox.AutoSize = true;
            AdvancedStataIconsCheckBox.Location = new Point(120, 376);
            AdvancedStataIconsCheckBox.Name = "AdvancedStataIconsCheckBox";
            AdvancedStataIconsCheckBox.Size = new Size(126, 17);
            AdvancedStataIconsCheckBox.TabIndex = 8;
            AdvancedStataIconsCheckBox.Text = "Advanced Stat Icons";
            AdvancedStataIconsCheckBox.UseVisualStyleBackColor = true;
            AdvancedStataIconsCheckBox.Visible = false;
            // 
            // groupBox9
            // 
            groupBox9.Controls.Add(proxyPassword);
            groupBox9.Controls.Add(label29);
            groupBox9.Controls.Add(proxyUsername);
            groupBox9.Controls.Add(label28);
            groupBox9.Controls.Add(proxyPort);
            groupBox9.Controls.Add(proxyServer);
            groupBox9.Controls.Add(label27);
            groupBox9.Controls.Add(label26);
            groupBox9.Controls.Add(label25);
            groupBox9.Controls.Add(proxyType);
            groupBox9.Controls.Add(useProxy);
            groupBox9.Location = new Point(383, 192);
            groupBox9.Name = "groupBox9";
            groupBox9.Size = new Size(273, 174);
            groupBox9.TabIndex = 5;
            groupBox9.TabStop = false;
            groupBox9.Text = "Proxy";
            // 
            // proxyPassword
            // 
            proxyPassword.Location = new Point(79, 144);
            proxyPassword.Name = "proxyPassword";
            proxyPassword.Size = new Size(184, 20);
            proxyPassword.TabIndex = 10;
            // 
            // label29
            // 
            label29.AutoSize = true;
            label29.Location = new Point(10, 147);
            label29.Name = "label29";
            label29.Size = new Size(53, 13);
            label29.TabIndex = 9;
            label29.Text = "Password";
            // 
            // proxyUsername
            // 
            proxyUsername.Location = new Point(79, 119);
            proxyUsername.Name = "proxyUsername";
            proxyUsername.Size = new Size(184, 20);
            proxyUsername.TabIndex = 8;
            // 
            // label28
            // 
            label28.AutoSize = true;
            label28.Location = new Point(8, 119);
            label28.Name = "label28";
            label28.Size = new Size(55, 13);
            label28.TabIndex = 7;
            label28.Text = "Username";
            // 
            // proxyPort
            // 
            proxyPort.Location = new Point(79, 92);
            proxyPort.Name = "proxyPort";
            proxyPort.Size = new Size(184, 20);
            proxyPort.TabIndex = 6;
            // 
            // proxyServer
            // 
            proxyServer.Location = new Point(79, 66);
            proxyServer.Name = "proxyServer";
            proxyServer.Size = new Size(184, 20);
            proxyServer.TabIndex = 5;
            // 
            // label27
            // 
            label27.AutoSize = true;
            label27.Location = new Point(8, 92);
            label27.Name = "label27";
            label27.Size = new Size(55, 13);
            label27.TabIndex = 4;
            label27.Text = "Proxy Port";
            // 
            // label26
            // 
            label26.AutoSize = true;
            label26.Location = new Point(6, 66);
            label26.Name = "label26";
            label26.Size = new Size(67, 13);
            label26.TabIndex = 3;
            label26.Text = "Proxy Server";
            // 
            // label25
            // 
            label25.AutoSize = true;
            label25.Location = new Point(6, 38);
            label25.Name = "label25";
            label25.Size = new Size(60, 13);
            label25.TabIndex = 2;
            label25.Text = "Proxy Type";
            // 
            // proxyType
            // 
            proxyType.DropDownStyle = ComboBoxStyle.DropDownList;
            proxyType.FormattingEnabled = true;
            proxyType.Location = new Point(79, 38);
            proxyType.Name = "proxyType";
            proxyType.Size = new Size(184, 21);
            proxyType.TabIndex = 1;
            // 
            // useProxy
            // 
            useProxy.AutoSize = true;
            useProxy.Location = new Point(7, 20);
            useProxy.Name = "useProxy";
            useProxy.Size = new Size(74, 17);
            useProxy.TabIndex = 0;
            useProxy.Text = "Use Proxy";
            useProxy.UseVisualStyleBackColor = true;
            useProxy.CheckedChanged += UseProxyCheckedChanged;
            // 
            // label23
            // 
            label23.AutoSize = true;
            label23.Location = new Point(96, 372);
            label23.Name = "label23";
            label23.Size = new Size(111, 13);
            label23.TabIndex = 6;
            label23.Text = "Idle Count in Seconds";
            label23.Visible = false;
            // 
            // txtIdleGrayNameCount
            // 
            txtIdleGrayNameCount.Location = new Point(283, 384);
            txtIdleGrayNameCount.Name = "txtIdleGrayNameCount";
            txtIdleGrayNameCount.Size = new Size(141, 20);
            txtIdleGrayNameCount.TabIndex = 7;
            txtIdleGrayNameCount.Visible = false;
            // 
            // groupBox8
            // 
            groupBox8.Controls.Add(button4);
            groupBox8.Controls.Add(PrimaryFilterLevel);
            groupBox8.Controls.Add(label24);
            groupBox8.Controls.Add(PrimaryFilterSystem);
            groupBox8.Location = new Point(457, 16);
            groupBox8.Name = "groupBox8";
            groupBox8.Size = new Size(194, 74);
            groupBox8.TabIndex = 4;
            groupBox8.TabStop = false;
            groupBox8.Text = "Filter System";
            groupBox8.Visible = false;
            // 
            // button4
            // 
            button4.Location = new Point(146, 37);
            button4.Name = "button4";
            button4.Size = new Size(44, 26);
            button4.TabIndex = 3;
            button4.Text = "Help";
            button4.UseVisualStyleBackColor = true;
            button4.Visible = false;
            button4.Click += Button4Click;
            // 
            // PrimaryFilterLevel
            // 
            PrimaryFilterLevel.Location = new Point(71, 41);
            PrimaryFilterLevel.Name = "PrimaryFilterLevel";
            PrimaryFilterLevel.Size = new Size(69, 20);
            PrimaryFilterLevel.TabIndex = 2;
            PrimaryFilterLevel.Visible = false;
            // 
            // label24
            // 
            label24.AutoSize = true;
            label24.Location = new Point(7, 44);
            label24.Name = "label24";
            label24.Size = new Size(58, 13);
            label24.TabIndex = 1;
            label24.Text = "Filter Level";
            label24.Visible = false;
            // 
            // PrimaryFilterSystem
            // 
            PrimaryFilterSystem.AutoSize = true;
            PrimaryFilterSystem.Location = new Point(9, 20);
            PrimaryFilterSystem.Name = "PrimaryFilterSystem";
            PrimaryFilterSystem.Size = new Size(53, 17);
            PrimaryFilterSystem.TabIndex = 0;
            PrimaryFilterSystem.Text = "Filters";
            PrimaryFilterSystem.UseVisualStyleBackColor = true;
            // 
            // groupBox7
            // 
            groupBox7.Controls.Add(label22);
            groupBox7.Controls.Add(txtMaxLines);
            groupBox7.Location = new Point(289, 81);
            groupBox7.Name = "groupBox7";
            groupBox7.Size = new Size(162, 75);
            groupBox7.TabIndex = 3;
            groupBox7.TabStop = false;
            groupBox7.Text = "UI Settings";
            // 
            // label22
            // 
            label22.AutoSize = true;
            label22.Location = new Point(6, 20);
            label22.Name = "label22";
            label22.Size = new Size(80, 13);
            label22.TabIndex = 5;
            label22.Text = "Max Chat Lines";
            // 
            // txtMaxLines
            // 
            txtMaxLines.Location = new Point(6, 36);
            txtMaxLines.Name = "txtMaxLines";
            txtMaxLines.Size = new Size(103, 20);
            txtMaxLines.TabIndex = 4;
            // 
            // groupBox6
            // 
            groupBox6.Controls.Add(label19);
            groupBox6.Controls.Add(txtLocalIp);
            groupBox6.Location = new Point(457, 96);
            groupBox6.Name = "groupBox6";
            groupBox6.Size = new Size(194, 70);
            groupBox6.TabIndex = 2;
            groupBox6.TabStop = false;
            groupBox6.Text = "Socket Settings";
            // 
            // label19
            // 
            label19.AutoSize = true;
            label19.Location = new Point(9, 20);
            label19.Name = "label19";
            label19.Size = new Size(139, 13);
            label19.TabIndex = 1;
            label19.Text = "Force Use Specific Local IP";
            // 
            // txtLocalIp
            // 
            txtLocalIp.Location = new Point(9, 41);
            txtLocalIp.Name = "txtLocalIp";
            txtLocalIp.Size = new Size(139, 20);
            txtLocalIp.TabIndex = 0;
            // 
            // groupBox5
            // 
            groupBox5.Controls.Add(txtTrigger);
            groupBox5.Location = new Point(289, 24);
            groupBox5.Name = "groupBox5";
            groupBox5.Size = new Size(162, 51);
            groupBox5.TabIndex = 1;
            groupBox5.TabStop = false;
            groupBox5.Text = "Trigger";
            // 
            // txtTrigger
            // 
            txtTrigger.Location = new Point(9, 19);
            txtTrigger.Name = "txtTrigger";
            txtTrigger.Size = new Size(139, 20);
            txtTrigger.TabIndex = 0;
            // 
            // IconBox
            // 
            IconBox.DropDownStyle = ComboBoxStyle.DropDownList;
            IconBox.FormattingEnabled = true;
            IconBox.Location = new Point(66, 372);
            IconBox.Name = "IconBox";
            IconBox.Size = new Size(220, 21);
            IconBox.TabIndex = 1;
            IconBox.Visible = false;
            // 
            // label21
            // 
            label21.AutoSize = true;
            label21.Location = new Point(27, 369);
            label21.Name = "label21";
            label21.Size = new Size(33, 13);
            label21.TabIndex = 3;
            label21.Text = "Icons";
            label21.Visible = false;
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(chkAutoRejoin);
            groupBox4.Controls.Add(cmbRealmFormat);
            groupBox4.Controls.Add(label15);
            groupBox4.Controls.Add(chkAutoConnect);
            groupBox4.Controls.Add(chkAutoLoad);
            groupBox4.Controls.Add(chkGUI);
            groupBox4.Location = new Point(6, 16);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new Size(277, 170);
            groupBox4.TabIndex = 0;
            groupBox4.TabStop = false;
            groupBox4.Text = "Settings";
            // 
            // chkAutoRejoin
            // 
            chkAutoRejoin.AutoSize = true;
            chkAutoRejoin.Location = new Point(6, 88);
            chkAutoRejoin.Name = "chkAutoRejoin";
            chkAutoRejoin.Size = new Size(123, 17);
            chkAutoRejoin.TabIndex = 5;
            chkAutoRejoin.Text = "Channel Auto Rejoin";
            chkAutoRejoin.UseVisualStyleBackColor = true;
            // 
            // cmbRealmFormat
            // 
            cmbRealmFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbRealmFormat.FormattingEnabled = true;
            cmbRealmFormat.Location = new Point(6, 143);
            cmbRealmFormat.Name = "cmbRealmFormat";
            cmbRealmFormat.Size = new Size(262, 21);
            cmbRealmFormat.TabIndex = 4;
            // 
            // label15
            // 
            label15.AutoSize = true;
            label15.Location = new Point(6, 127);
            label15.Name = "label15";
            label15.Size = new Size(159, 13);
            label15.TabIndex = 3;
            label15.Text = "Realm Information in Usernames";
            // 
            // chkAutoConnect
            // 
            chkAutoConnect.AutoSize = true;
            chkAutoConnect.Location = new Point(6, 65);
            chkAutoConnect.Name = "chkAutoConnect";
            chkAutoConnect.Size = new Size(234, 17);
            chkAutoConnect.TabIndex = 2;
            chkAutoConnect.Text = "Connect to battle.net when the profile loads.";
            chkAutoConnect.UseVisualStyleBackColor = true;
            // 
            // chkAutoLoad
            // 
            chkAutoLoad.AutoSize = true;
            chkAutoLoad.Location = new Point(6, 42);
            chkAutoLoad.Name = "chkAutoLoad";
            chkAutoLoad.Size = new Size(195, 17);
            chkAutoLoad.TabIndex = 1;
            chkAutoLoad.Text = "Load the profile when the bot starts.";
            chkAutoLoad.UseVisualStyleBackColor = true;
            // 
            // chkGUI
            // 
            chkGUI.AutoSize = true;
            chkGUI.Location = new Point(6, 19);
            chkGUI.Name = "chkGUI";
            chkGUI.Size = new Size(126, 17);
            chkGUI.TabIndex = 0;
            chkGUI.Text = "The profile has a tab.";
            chkGUI.UseVisualStyleBackColor = true;
            // 
            // label20
            // 
            label20.AutoSize = true;
            label20.Location = new Point(394, 372);
            label20.Name = "label20";
            label20.Size = new Size(30, 13);
            label20.TabIndex = 2;
            label20.Text = "Style";
            label20.Visible = false;
            // 
            // StyleBox
            // 
            StyleBox.DropDownStyle = ComboBoxStyle.DropDownList;
            StyleBox.FormattingEnabled = true;
            StyleBox.Location = new Point(430, 369);
            StyleBox.Name = "StyleBox";
            StyleBox.Size = new Size(223, 21);
            StyleBox.TabIndex = 0;
            StyleBox.Visible = false;
            // 
            // tabPage3
            // 
            tabPage3.Controls.Add(label18);
            tabPage3.Controls.Add(label17);
            tabPage3.Controls.Add(button2);
            tabPage3.Controls.Add(button1);
            tabPage3.Controls.Add(listBox2);
            tabPage3.Controls.Add(listBox1);
            tabPage3.Location = new Point(4, 22);
            tabPage3.Name = "tabPage3";
            tabPage3.Padding = new Padding(3);
            tabPage3.Size = new Size(667, 455);
            tabPage3.TabIndex = 2;
            tabPage3.Text = "Plugins";
            tabPage3.UseVisualStyleBackColor = true;
            // 
            // label18
            // 
            label18.AutoSize = true;
            label18.Location = new Point(294, 7);
            label18.Name = "label18";
            label18.Size = new Size(78, 13);
            label18.TabIndex = 5;
            label18.Text = "Current Plugins";
            // 
            // label17
            // 
            label17.AutoSize = true;
            label17.Location = new Point(21, 7);
            label17.Name = "label17";
            label17.Size = new Size(87, 13);
            label17.TabIndex = 4;
            label17.Text = "Available Plugins";
            // 
            // button2
            // 
            button2.Location = new Point(211, 180);
            button2.Name = "button2";
            button2.Size = new Size(77, 24);
            button2.TabIndex = 3;
            button2.Text = "<";
            button2.UseVisualStyleBackColor = true;
            button2.Click += Button2Click;
            // 
            // button1
            // 
            button1.Location = new Point(211, 150);
            button1.Name = "button1";
            button1.Size = new Size(77, 24);
            button1.TabIndex = 2;
            button1.Text = ">";
            button1.UseVisualStyleBackColor = true;
            button1.Click += Button1Click;
            // 
            // listBox2
            // 
            listBox2.FormattingEnabled = true;
            listBox2.Location = new Point(294, 29);
            listBox2.Name = "listBox2";
            listBox2.Size = new Size(189, 316);
            listBox2.TabIndex = 1;
            // 
            // listBox1
            // 
            listBox1.FormattingEnabled = true;
            listBox1.Location = new Point(21, 29);
            listBox1.Name = "listBox1";
            listBox1.Size = new Size(184, 316);
            listBox1.TabIndex = 0;
            // 
            // panel3
            // 
            panel3.Controls.Add(rst_btn_Apply);
            panel3.Controls.Add(rst_btn_Done);
            panel3.Controls.Add(btnCancel);
            panel3.Dock = DockStyle.Bottom;
            panel3.Location = new Point(0, 481);
            panel3.MaximumSize = new Size(0, 27);
            panel3.Name = "panel3";
            panel3.Size = new Size(675, 27);
            panel3.TabIndex = 0;
            // 
            // rst_btn_Apply
            // 
            rst_btn_Apply.Location = new Point(470, 0);
            rst_btn_Apply.Name = "rst_btn_Apply";
            rst_btn_Apply.Size = new Size(75, 23);
            rst_btn_Apply.TabIndex = 2;
            rst_btn_Apply.Text = "Apply";
            rst_btn_Apply.UseVisualStyleBackColor = true;
            rst_btn_Apply.Click += RstBtnApplyClick;
            // 
            // rst_btn_Done
            // 
            rst_btn_Done.Location = new Point(551, 0);
            rst_btn_Done.Name = "rst_btn_Done";
            rst_btn_Done.Size = new Size(75, 23);
            rst_btn_Done.TabIndex = 1;
            rst_btn_Done.Text = "Done";
            rst_btn_Done.UseVisualStyleBackColor = true;
            rst_btn_Done.Click += RstBtnDoneClick;
            // 
            // btnCancel
            // 
            btnCancel.Location = new Point(389, 0);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 0;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancelClick;
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {closeToolStripMenuItem});
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new Size(37, 20);
            fileToolStripMenuItem.Text = "File";
            // 
            // closeToolStripMenuItem
            // 
            closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            closeToolStripMenuItem.Size = new Size(103, 22);
            closeToolStripMenuItem.Text = "Close";
            closeToolStripMenuItem.Click += CloseToolStripMenuItemClick;
            // 
            // informationToolStripMenuItem
            // 
            informationToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
                                                                    {
                                                                        bNLSServersToolStripMenuItem,
                                                                        hashesToolStripMenuItem,
                                                                        versionByteInformationToolStripMenuItem,
                                                                        toolStripMenuItem1,
                                                                        supportForumsToolStripMenuItem
                                                                    });
            informationToolStripMenuItem.Name = "informationToolStripMenuItem";
            informationToolStripMenuItem.Size = new Size(82, 20);
            informationToolStripMenuItem.Text = "Information";
            // 
            // bNLSServersToolStripMenuItem
            // 
            bNLSServersToolStripMenuItem.Name = "bNLSServersToolStripMenuItem";
            bNLSServersToolStripMenuItem.Size = new Size(204, 22);
            bNLSServersToolStripMenuItem.Text = "BNLS Servers";
            bNLSServersToolStripMenuItem.Click += BNlsServersToolStripMenuItemClick;
            // 
            // hashesToolStripMenuItem
            // 
            hashesToolStripMenuItem.Name = "hashesToolStripMenuItem";
            hashesToolStripMenuItem.Size = new Size(204, 22);
            hashesToolStripMenuItem.Text = "Hashes";
            hashesToolStripMenuItem.Click += HashesToolStripMenuItemClick;
            // 
            // versionByteInformationToolStripMenuItem
            // 
            versionByteInformationToolStripMenuItem.Name = "versionByteInformationToolStripMenuItem";
            versionByteInformationToolStripMenuItem.Size = new Size(204, 22);
            versionByteInformationToolStripMenuItem.Text = "Version Byte Information";
            versionByteInformationToolStripMenuItem.Click += VersionByteInformationToolStripMenuItemClick;
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(201, 6);
            // 
            // supportForumsToolStripMenuItem
            // 
            supportForumsToolStripMenuItem.Name = "supportForumsToolStripMenuItem";
            supportForumsToolStripMenuItem.Size = new Size(204, 22);
            supportForumsToolStripMenuItem.Text = "Support Forums";
            supportForumsToolStripMenuItem.Click += SupportForumsToolStripMenuItemClick;
            // 
            // ProfileManagerForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(917, 508);
            Controls.Add(panel2);
            Controls.Add(panel1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon) resources.GetObject("$this.Icon");
            Name = "ProfileManagerForm";
            Text = "frmProfileManager";
            panel1.ResumeLayout(false);
            panel4.ResumeLayout(false);
            panel2.ResumeLayout(false);
            rst_tc_Main.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            groupBox10.ResumeLayout(false);
            groupBox10.PerformLayout();
            groupBox9.ResumeLayout(false);
            groupBox9.PerformLayout();
            groupBox8.ResumeLayout(false);
            groupBox8.PerformLayout();
            groupBox7.ResumeLayout(false);
            groupBox7.PerformLayout();
            groupBox6.ResumeLayout(false);
            groupBox6.PerformLayout();
            groupBox5.ResumeLayout(false);
            groupBox5.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            tabPage3.ResumeLayout(false);
            tabPage3.PerformLayout();
            panel3.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion *** Designer ***
    }

    #endregion * Event Methods *
}
