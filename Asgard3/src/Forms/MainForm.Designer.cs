namespace Asgard3.Forms
{
    using Asgard3.UserControls;
    using System.Windows.Forms;

    partial class MainForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem18 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem19 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem15 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem16 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem14 = new System.Windows.Forms.ToolStripMenuItem();
            this.checkHashesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkForBotUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.MinimizeToTrayMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripDisplayNameAndServerOnProfile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.checkForUpdatesOnStartupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem17 = new System.Windows.Forms.ToolStripSeparator();
            this.checkForUpdatesPeriodicallyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this.toggleConsoleTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleUpdatesTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleStatusMenuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.trmMain = new System.Windows.Forms.Timer(this.components);
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel4 = new System.Windows.Forms.ToolStripStatusLabel();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.rtbControl1 = new Asgard3.UserControls.RTBControl();
            this.rtbControl2 = new Asgard3.UserControls.RTBControl();
            this.ucLists1 = new Asgard3.UserControls.UcLists();
            this.toolStripMenuItem20 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolStripMenuItem14,
            this.aboutToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1033, 24);
            this.menuStrip1.TabIndex = 3;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem2,
            this.toolStripMenuItem3,
            this.toolStripMenuItem4,
            this.toolStripMenuItem13,
            this.toolStripMenuItem12,
            this.toolStripMenuItem5,
            this.toolStripMenuItem18,
            this.toolStripMenuItem19,
            this.toolStripMenuItem7,
            this.toolStripMenuItem15,
            this.toolStripMenuItem16,
            this.toolStripMenuItem11,
            this.toolStripMenuItem8,
            this.toolStripMenuItem20,
            this.toolStripMenuItem9,
            this.toolStripMenuItem10,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "Bot";
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem2.Text = "Connect All";
            this.toolStripMenuItem2.Click += new System.EventHandler(this.ToolStripMenuItem2Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem3.Text = "Disconnect All";
            this.toolStripMenuItem3.Click += new System.EventHandler(this.ToolStripMenuItem3Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(177, 6);
            // 
            // toolStripMenuItem13
            // 
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            this.toolStripMenuItem13.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem13.Text = "Profile Manager";
            this.toolStripMenuItem13.Click += new System.EventHandler(this.ToolStripMenuItem13Click);
            // 
            // toolStripMenuItem12
            // 
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            this.toolStripMenuItem12.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem12.Text = "Load Profiles";
            this.toolStripMenuItem12.Click += new System.EventHandler(this.ToolStripMenuItem12Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(177, 6);
            this.toolStripMenuItem5.Visible = false;
            // 
            // toolStripMenuItem18
            // 
            this.toolStripMenuItem18.Name = "toolStripMenuItem18";
            this.toolStripMenuItem18.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem18.Text = "Global Settings";
            this.toolStripMenuItem18.Click += new System.EventHandler(this.ToolStripMenuItem18Click);
            // 
            // toolStripMenuItem19
            // 
            this.toolStripMenuItem19.Name = "toolStripMenuItem19";
            this.toolStripMenuItem19.Size = new System.Drawing.Size(177, 6);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem7.Text = "View Folder";
            this.toolStripMenuItem7.Click += new System.EventHandler(this.ToolStripMenuItem7Click);
            // 
            // toolStripMenuItem15
            // 
            this.toolStripMenuItem15.Name = "toolStripMenuItem15";
            this.toolStripMenuItem15.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem15.Text = "View Change Log";
            this.toolStripMenuItem15.Click += new System.EventHandler(this.ToolStripMenuItem15Click);
            // 
            // toolStripMenuItem16
            // 
            this.toolStripMenuItem16.Name = "toolStripMenuItem16";
            this.toolStripMenuItem16.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem16.Text = "View Read Me";
            this.toolStripMenuItem16.Click += new System.EventHandler(this.ToolStripMenuItem16Click);
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            this.toolStripMenuItem11.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem11.Text = "View PDF";
            this.toolStripMenuItem11.Click += new System.EventHandler(this.toolStripMenuItem11_Click);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            this.toolStripMenuItem8.Size = new System.Drawing.Size(177, 6);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            this.toolStripMenuItem9.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem9.Text = "Support";
            this.toolStripMenuItem9.Click += new System.EventHandler(this.ToolStripMenuItem9Click);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            this.toolStripMenuItem10.Size = new System.Drawing.Size(177, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.ExitToolStripMenuItemClick);
            // 
            // toolStripMenuItem14
            // 
            this.toolStripMenuItem14.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.checkHashesToolStripMenuItem,
            this.checkForBotUpdatesToolStripMenuItem,
            this.toolStripMenuItem1,
            this.toolStripSeparator2,
            this.MinimizeToTrayMenuItem,
            this.toolStripSeparator3,
            this.toolStripDisplayNameAndServerOnProfile,
            this.toolStripSeparator1,
            this.checkForUpdatesOnStartupToolStripMenuItem,
            this.toolStripMenuItem17,
            this.checkForUpdatesPeriodicallyToolStripMenuItem,
            this.toolStripMenuItem6,
            this.toggleConsoleTabToolStripMenuItem,
            this.toggleUpdatesTabToolStripMenuItem,
            this.toggleStatusMenuToolStripMenuItem});
            this.toolStripMenuItem14.Name = "toolStripMenuItem14";
            this.toolStripMenuItem14.Size = new System.Drawing.Size(63, 20);
            this.toolStripMenuItem14.Text = "Features";
            // 
            // checkHashesToolStripMenuItem
            // 
            this.checkHashesToolStripMenuItem.Name = "checkHashesToolStripMenuItem";
            this.checkHashesToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
            this.checkHashesToolStripMenuItem.Text = "Check For Hash Updates";
            this.checkHashesToolStripMenuItem.Click += new System.EventHandler(this.CheckHashesToolStripMenuItemClick);
            // 
            // checkForBotUpdatesToolStripMenuItem
            // 
            this.checkForBotUpdatesToolStripMenuItem.Name = "checkForBotUpdatesToolStripMenuItem";
            this.checkForBotUpdatesToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
            this.checkForBotUpdatesToolStripMenuItem.Text = "Check For Bot Updates";
            this.checkForBotUpdatesToolStripMenuItem.Click += new System.EventHandler(this.CheckForBotUpdatesToolStripMenuItemClick);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(264, 22);
            this.toolStripMenuItem1.Text = "Check For Plugin Updates";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.ToolStripMenuItem1Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(261, 6);
            // 
            // MinimizeToTrayMenuItem
            // 
            this.MinimizeToTrayMenuItem.Name = "MinimizeToTrayMenuItem";
            this.MinimizeToTrayMenuItem.Size = new System.Drawing.Size(264, 22);
            this.MinimizeToTrayMenuItem.Text = "Minimize To Tray";
            this.MinimizeToTrayMenuItem.Click += new System.EventHandler(this.ToolStripMenuItem5Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(261, 6);
            // 
            // toolStripDisplayNameAndServerOnProfile
            // 
            this.toolStripDisplayNameAndServerOnProfile.Name = "toolStripDisplayNameAndServerOnProfile";
            this.toolStripDisplayNameAndServerOnProfile.ShortcutKeys = System.Windows.Forms.Keys.F7;
            this.toolStripDisplayNameAndServerOnProfile.Size = new System.Drawing.Size(264, 22);
            this.toolStripDisplayNameAndServerOnProfile.Text = "Display Profile Name with Server";
            this.toolStripDisplayNameAndServerOnProfile.Click += new System.EventHandler(this.toolStripDisplayNameAndServerOnProfile_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(261, 6);
            // 
            // checkForUpdatesOnStartupToolStripMenuItem
            // 
            this.checkForUpdatesOnStartupToolStripMenuItem.Name = "checkForUpdatesOnStartupToolStripMenuItem";
            this.checkForUpdatesOnStartupToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
            this.checkForUpdatesOnStartupToolStripMenuItem.Text = "Check For Updates on Startup";
            this.checkForUpdatesOnStartupToolStripMenuItem.Click += new System.EventHandler(this.CheckForUpdatesOnStartupToolStripMenuItemClick);
            // 
            // toolStripMenuItem17
            // 
            this.toolStripMenuItem17.Name = "toolStripMenuItem17";
            this.toolStripMenuItem17.Size = new System.Drawing.Size(261, 6);
            // 
            // checkForUpdatesPeriodicallyToolStripMenuItem
            // 
            this.checkForUpdatesPeriodicallyToolStripMenuItem.Name = "checkForUpdatesPeriodicallyToolStripMenuItem";
            this.checkForUpdatesPeriodicallyToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
            this.checkForUpdatesPeriodicallyToolStripMenuItem.Text = "Check For Updates Periodically";
            this.checkForUpdatesPeriodicallyToolStripMenuItem.Click += new System.EventHandler(this.CheckForUpdatesPeriodicallyToolStripMenuItemClick);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Size = new System.Drawing.Size(261, 6);
            // 
            // toggleConsoleTabToolStripMenuItem
            // 
            this.toggleConsoleTabToolStripMenuItem.Name = "toggleConsoleTabToolStripMenuItem";
            this.toggleConsoleTabToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
            this.toggleConsoleTabToolStripMenuItem.Text = "Toggle Console Tab";
            this.toggleConsoleTabToolStripMenuItem.Click += new System.EventHandler(this.ToggleConsoleTabToolStripMenuItemClick);
            // 
            // toggleUpdatesTabToolStripMenuItem
            // 
            this.toggleUpdatesTabToolStripMenuItem.Name = "toggleUpdatesTabToolStripMenuItem";
            this.toggleUpdatesTabToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
            this.toggleUpdatesTabToolStripMenuItem.Text = "Toggle Updates Tab";
            this.toggleUpdatesTabToolStripMenuItem.Click += new System.EventHandler(this.ToggleUpdatesTabToolStripMenuItemClick);
            // 
            // toggleStatusMenuToolStripMenuItem
            // 
            this.toggleStatusMenuToolStripMenuItem.Name = "toggleStatusMenuToolStripMenuItem";
            this.toggleStatusMenuToolStripMenuItem.Size = new System.Drawing.Size(264, 22);
            this.toggleStatusMenuToolStripMenuItem.Text = "Toggle Status Menu";
            this.toggleStatusMenuToolStripMenuItem.Click += new System.EventHandler(this.ToggleStatusMenuToolStripMenuItemClick);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(52, 20);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.AboutToolStripMenuItemClick);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControl1.Location = new System.Drawing.Point(0, 24);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1033, 22);
            this.tabControl1.TabIndex = 4;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.TabControl1SelectedIndexChanged);
            this.tabControl1.ControlRemoved += new System.Windows.Forms.ControlEventHandler(this.TabControl1ControlRemoved);
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(1025, 0);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Console";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon1MouseDoubleClick);
            // 
            // trmMain
            // 
            this.trmMain.Enabled = true;
            this.trmMain.Interval = 60000;
            this.trmMain.Tick += new System.EventHandler(this.TrmMainTick);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2,
            this.toolStripStatusLabel3,
            this.toolStripStatusLabel4});
            this.statusStrip1.Location = new System.Drawing.Point(0, 604);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.statusStrip1.Size = new System.Drawing.Size(1033, 22);
            this.statusStrip1.TabIndex = 7;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 0);
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(0, 0);
            // 
            // toolStripStatusLabel3
            // 
            this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            this.toolStripStatusLabel3.Size = new System.Drawing.Size(0, 0);
            // 
            // toolStripStatusLabel4
            // 
            this.toolStripStatusLabel4.Name = "toolStripStatusLabel4";
            this.toolStripStatusLabel4.Size = new System.Drawing.Size(0, 17);
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.Color.Black;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.textBox1.ForeColor = System.Drawing.Color.White;
            this.textBox1.Location = new System.Drawing.Point(0, 584);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(1033, 20);
            this.textBox1.TabIndex = 8;
            this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox1KeyPress);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.Location = new System.Drawing.Point(0, 46);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.ucLists1);
            this.splitContainer1.Size = new System.Drawing.Size(1033, 538);
            this.splitContainer1.SplitterDistance = 761;
            this.splitContainer1.TabIndex = 9;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.rtbControl1);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.rtbControl2);
            this.splitContainer2.Size = new System.Drawing.Size(761, 538);
            this.splitContainer2.SplitterDistance = 409;
            this.splitContainer2.TabIndex = 0;
            // 
            // rtbControl1
            // 
            this.rtbControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbControl1.LineLimit = 250;
            this.rtbControl1.Location = new System.Drawing.Point(0, 0);
            this.rtbControl1.Name = "rtbControl1";
            this.rtbControl1.Size = new System.Drawing.Size(761, 409);
            this.rtbControl1.TabIndex = 1;
            // 
            // rtbControl2
            // 
            this.rtbControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbControl2.LineLimit = 250;
            this.rtbControl2.Location = new System.Drawing.Point(0, 0);
            this.rtbControl2.Name = "rtbControl2";
            this.rtbControl2.Size = new System.Drawing.Size(761, 125);
            this.rtbControl2.TabIndex = 2;
            // 
            // ucLists1
            // 
            this.ucLists1.BackColor = System.Drawing.SystemColors.Control;
            this.ucLists1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucLists1.Location = new System.Drawing.Point(0, 0);
            this.ucLists1.Margin = new System.Windows.Forms.Padding(0);
            this.ucLists1.Name = "ucLists1";
            this.ucLists1.Size = new System.Drawing.Size(268, 538);
            this.ucLists1.TabIndex = 0;
            // 
            // toolStripMenuItem20
            // 
            this.toolStripMenuItem20.Name = "toolStripMenuItem20";
            this.toolStripMenuItem20.Size = new System.Drawing.Size(180, 22);
            this.toolStripMenuItem20.Text = "Website";
            this.toolStripMenuItem20.Click += new System.EventHandler(this.toolStripMenuItem20_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1033, 626);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.menuStrip1);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = "Asgard3";
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FrmMainMouseMove);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private MenuStrip menuStrip1;
        private TabControl tabControl1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem toolStripMenuItem3;
        private ToolStripSeparator toolStripMenuItem4;
        private TabPage tabPage1;
        private NotifyIcon notifyIcon1;
        private ToolStripMenuItem toolStripMenuItem7;
        private ToolStripSeparator toolStripMenuItem8;
        private ToolStripMenuItem toolStripMenuItem9;
        private ToolStripSeparator toolStripMenuItem10;
        private ToolStripMenuItem toolStripMenuItem12;
        private ToolStripMenuItem toolStripMenuItem13;
        private ToolStripMenuItem toolStripMenuItem14;
        private ToolStripMenuItem checkHashesToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem15;
        private ToolStripMenuItem toolStripMenuItem16;
        private ToolStripMenuItem checkForBotUpdatesToolStripMenuItem;
        private Timer trmMain;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem checkForUpdatesOnStartupToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem MinimizeToTrayMenuItem;
        private ToolStripSeparator toolStripMenuItem17;
        private ToolStripMenuItem checkForUpdatesPeriodicallyToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem5;
        private ToolStripSeparator toolStripMenuItem6;
        private ToolStripMenuItem toggleConsoleTabToolStripMenuItem;
        private ToolStripMenuItem toggleUpdatesTabToolStripMenuItem;
        private StatusStrip statusStrip1;
        private TextBox textBox1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabel2;
        private ToolStripStatusLabel toolStripStatusLabel3;
        private ToolStripStatusLabel toolStripStatusLabel4;
        private SplitContainer splitContainer1;
        private ToolStripMenuItem toolStripMenuItem18;
        private ToolStripSeparator toolStripMenuItem19;
        private ToolStripMenuItem toggleStatusMenuToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem11;
        private UcLists ucLists1;
        private SplitContainer splitContainer2;
        private RTBControl rtbControl1;
        private RTBControl rtbControl2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem toolStripDisplayNameAndServerOnProfile;
        private ToolStripMenuItem toolStripMenuItem20;
    }
}
