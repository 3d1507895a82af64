namespace Asgard3.UserControls
{
    partial class UcLists
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tcControl = new System.Windows.Forms.TabControl();
            this.Channel = new System.Windows.Forms.TabPage();
            this.ucChannel = new Asgard3.Core.ucListView();
            this.Friends = new System.Windows.Forms.TabPage();
            this.ucFriends = new Asgard3.Core.ucListView();
            this.Clan = new System.Windows.Forms.TabPage();
            this.ucClan = new Asgard3.Core.ucListView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.profileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem14 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem15 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toggleFilterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripSeparator();
            this.safelistToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem13 = new System.Windows.Forms.ToolStripMenuItem();
            this.clearFlagsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.editProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleTabToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.unloadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tcControl.SuspendLayout();
            this.Channel.SuspendLayout();
            this.Friends.SuspendLayout();
            this.Clan.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.contextMenuStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tcControl
            // 
            this.tcControl.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.tcControl.Controls.Add(this.Channel);
            this.tcControl.Controls.Add(this.Friends);
            this.tcControl.Controls.Add(this.Clan);
            this.tcControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcControl.Location = new System.Drawing.Point(0, 0);
            this.tcControl.Multiline = true;
            this.tcControl.Name = "tcControl";
            this.tcControl.Padding = new System.Drawing.Point(0, 0);
            this.tcControl.SelectedIndex = 0;
            this.tcControl.Size = new System.Drawing.Size(256, 420);
            this.tcControl.TabIndex = 0;
            // 
            // Channel
            // 
            this.Channel.Controls.Add(this.ucChannel);
            this.Channel.Location = new System.Drawing.Point(4, 4);
            this.Channel.Name = "Channel";
            this.Channel.Padding = new System.Windows.Forms.Padding(3);
            this.Channel.Size = new System.Drawing.Size(248, 394);
            this.Channel.TabIndex = 0;
            this.Channel.Text = "Channel";
            this.Channel.UseVisualStyleBackColor = true;
            // 
            // ucChannel
            // 
            this.ucChannel.BackColor = System.Drawing.Color.Black;
            this.ucChannel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucChannel.ForeColor = System.Drawing.Color.DeepSkyBlue;
            this.ucChannel.Location = new System.Drawing.Point(3, 3);
            this.ucChannel.Name = "ucChannel";
            this.ucChannel.Size = new System.Drawing.Size(242, 388);
            this.ucChannel.TabIndex = 0;
            // 
            // Friends
            // 
            this.Friends.Controls.Add(this.ucFriends);
            this.Friends.Location = new System.Drawing.Point(4, 4);
            this.Friends.Name = "Friends";
            this.Friends.Padding = new System.Windows.Forms.Padding(3);
            this.Friends.Size = new System.Drawing.Size(248, 394);
            this.Friends.TabIndex = 1;
            this.Friends.Text = "Friends";
            this.Friends.UseVisualStyleBackColor = true;
            // 
            // ucFriends
            // 
            this.ucFriends.BackColor = System.Drawing.Color.Black;
            this.ucFriends.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucFriends.Location = new System.Drawing.Point(3, 3);
            this.ucFriends.Margin = new System.Windows.Forms.Padding(0);
            this.ucFriends.Name = "ucFriends";
            this.ucFriends.Size = new System.Drawing.Size(242, 388);
            this.ucFriends.TabIndex = 0;
            // 
            // Clan
            // 
            this.Clan.Controls.Add(this.ucClan);
            this.Clan.Location = new System.Drawing.Point(4, 4);
            this.Clan.Name = "Clan";
            this.Clan.Padding = new System.Windows.Forms.Padding(3);
            this.Clan.Size = new System.Drawing.Size(248, 394);
            this.Clan.TabIndex = 2;
            this.Clan.Text = "Clan";
            this.Clan.UseVisualStyleBackColor = true;
            // 
            // ucClan
            // 
            this.ucClan.BackColor = System.Drawing.Color.Black;
            this.ucClan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucClan.Location = new System.Drawing.Point(3, 3);
            this.ucClan.Margin = new System.Windows.Forms.Padding(0);
            this.ucClan.Name = "ucClan";
            this.ucClan.Size = new System.Drawing.Size(242, 388);
            this.ucClan.TabIndex = 0;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.profileToolStripMenuItem,
            this.toolStripMenuItem10,
            this.toolStripMenuItem3,
            this.toolStripMenuItem4,
            this.toolStripMenuItem5,
            this.toolStripMenuItem6,
            this.toolStripMenuItem7,
            this.toolStripMenuItem8,
            this.toolStripMenuItem9,
            this.toolStripMenuItem11,
            this.toolStripMenuItem14,
            this.toolStripMenuItem15,
            this.toolStripSeparator1,
            this.toggleFilterToolStripMenuItem,
            this.toolStripMenuItem12,
            this.safelistToolStripMenuItem,
            this.toolStripMenuItem13,
            this.clearFlagsToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(159, 352);
            // 
            // profileToolStripMenuItem
            // 
            this.profileToolStripMenuItem.Name = "profileToolStripMenuItem";
            this.profileToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
            this.profileToolStripMenuItem.Text = "Profile";
            this.profileToolStripMenuItem.Click += new System.EventHandler(this.profileToolStripMenuItem_Click);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            this.toolStripMenuItem10.Size = new System.Drawing.Size(155, 6);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem3.Text = "Whois";
            this.toolStripMenuItem3.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem4.Text = "Copy Username";
            this.toolStripMenuItem4.Click += new System.EventHandler(this.toolStripMenuItem4_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem5.Text = "Whisper";
            this.toolStripMenuItem5.Click += new System.EventHandler(this.toolStripMenuItem5_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem6.Text = "Address";
            this.toolStripMenuItem6.Click += new System.EventHandler(this.toolStripMenuItem6_Click);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem7.Text = "Kick";
            this.toolStripMenuItem7.Click += new System.EventHandler(this.toolStripMenuItem7_Click);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            this.toolStripMenuItem8.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem8.Text = "Ban";
            this.toolStripMenuItem8.Click += new System.EventHandler(this.toolStripMenuItem8_Click);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            this.toolStripMenuItem9.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem9.Text = "Ignore";
            this.toolStripMenuItem9.Click += new System.EventHandler(this.toolStripMenuItem9_Click);
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            this.toolStripMenuItem11.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem11.Text = "Unignore";
            this.toolStripMenuItem11.Click += new System.EventHandler(this.toolStripMenuItem11_Click);
            // 
            // toolStripMenuItem14
            // 
            this.toolStripMenuItem14.Name = "toolStripMenuItem14";
            this.toolStripMenuItem14.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem14.Text = "Friend";
            this.toolStripMenuItem14.Click += new System.EventHandler(this.ToolStripMenuItem14Click);
            // 
            // toolStripMenuItem15
            // 
            this.toolStripMenuItem15.Name = "toolStripMenuItem15";
            this.toolStripMenuItem15.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem15.Text = "Unfriend";
            this.toolStripMenuItem15.Click += new System.EventHandler(this.ToolStripMenuItem15Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(155, 6);
            // 
            // toggleFilterToolStripMenuItem
            // 
            this.toggleFilterToolStripMenuItem.Name = "toggleFilterToolStripMenuItem";
            this.toggleFilterToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
            this.toggleFilterToolStripMenuItem.Text = "Toggle Filter";
            this.toggleFilterToolStripMenuItem.Click += new System.EventHandler(this.toggleFilterToolStripMenuItem_Click);
            // 
            // toolStripMenuItem12
            // 
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            this.toolStripMenuItem12.Size = new System.Drawing.Size(155, 6);
            // 
            // safelistToolStripMenuItem
            // 
            this.safelistToolStripMenuItem.Name = "safelistToolStripMenuItem";
            this.safelistToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
            this.safelistToolStripMenuItem.Text = "Safelist";
            this.safelistToolStripMenuItem.Click += new System.EventHandler(this.safelistToolStripMenuItem_Click);
            // 
            // toolStripMenuItem13
            // 
            this.toolStripMenuItem13.Name = "toolStripMenuItem13";
            this.toolStripMenuItem13.Size = new System.Drawing.Size(158, 22);
            this.toolStripMenuItem13.Text = "Banlist";
            this.toolStripMenuItem13.Click += new System.EventHandler(this.toolStripMenuItem13_Click);
            // 
            // clearFlagsToolStripMenuItem
            // 
            this.clearFlagsToolStripMenuItem.Name = "clearFlagsToolStripMenuItem";
            this.clearFlagsToolStripMenuItem.Size = new System.Drawing.Size(158, 22);
            this.clearFlagsToolStripMenuItem.Text = "Clear flags";
            this.clearFlagsToolStripMenuItem.Click += new System.EventHandler(this.clearFlagsToolStripMenuItem_Click);
            // 
            // contextMenuStrip2
            // 
            this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectToolStripMenuItem,
            this.disconnectToolStripMenuItem,
            this.toolStripMenuItem1,
            this.editProfileToolStripMenuItem,
            this.toggleTabToolStripMenuItem,
            this.toolStripMenuItem2,
            this.unloadToolStripMenuItem});
            this.contextMenuStrip2.Name = "contextMenuStrip2";
            this.contextMenuStrip2.Size = new System.Drawing.Size(135, 126);
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.connectToolStripMenuItem.Text = "Connect";
            this.connectToolStripMenuItem.Click += new System.EventHandler(this.connectToolStripMenuItem_Click);
            // 
            // disconnectToolStripMenuItem
            // 
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            this.disconnectToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.disconnectToolStripMenuItem.Text = "Disconnect";
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.disconnectToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(131, 6);
            // 
            // editProfileToolStripMenuItem
            // 
            this.editProfileToolStripMenuItem.Name = "editProfileToolStripMenuItem";
            this.editProfileToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.editProfileToolStripMenuItem.Text = "Edit Profile";
            this.editProfileToolStripMenuItem.Click += new System.EventHandler(this.editProfileToolStripMenuItem_Click);
            // 
            // toggleTabToolStripMenuItem
            // 
            this.toggleTabToolStripMenuItem.Name = "toggleTabToolStripMenuItem";
            this.toggleTabToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.toggleTabToolStripMenuItem.Text = "Toggle Tab";
            this.toggleTabToolStripMenuItem.Click += new System.EventHandler(this.toggleTabToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(131, 6);
            // 
            // unloadToolStripMenuItem
            // 
            this.unloadToolStripMenuItem.Name = "unloadToolStripMenuItem";
            this.unloadToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.unloadToolStripMenuItem.Text = "Unload";
            this.unloadToolStripMenuItem.Click += new System.EventHandler(this.unloadToolStripMenuItem_Click);
            // 
            // UcLists
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.tcControl);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UcLists";
            this.Size = new System.Drawing.Size(256, 420);
            this.Load += new System.EventHandler(this.UcListsLoad);
            this.tcControl.ResumeLayout(false);
            this.Channel.ResumeLayout(false);
            this.Friends.ResumeLayout(false);
            this.Clan.ResumeLayout(false);
            this.contextMenuStrip1.ResumeLayout(false);
            this.contextMenuStrip2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tcControl;
        private System.Windows.Forms.TabPage Channel;
        private System.Windows.Forms.TabPage Friends;
        private System.Windows.Forms.TabPage Clan;
        private Asgard3.Core.ucListView ucChannel;
        private Asgard3.Core.ucListView ucFriends;
        private Asgard3.Core.ucListView ucClan;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem profileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toggleFilterToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem editProfileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toggleTabToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem unloadToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem10;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem11;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem12;
        private System.Windows.Forms.ToolStripMenuItem safelistToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearFlagsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem13;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem14;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem15;
    }
}
