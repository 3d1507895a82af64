using System;
using System.Windows.Forms;

namespace AsgardQueueSharingSystem
{
    /// <summary>
    /// The plugin menu's settings window: the queue's costs and limits (read back by Main.TryGetSetting
    /// when the plugin loads) and the queue server and password. Save stores them through the host and
    /// applies the costs to the running queue.
    /// </summary>
    public class AsgardQueueSystemSettings : Form
    {
        /// <summary>
        /// The order is shared with the values array in the constructor and the indices 0 to 6 in
        /// SaveClick, and each name is also the key its value is saved under. Reorder all three
        /// together.
        /// </summary>
        private static readonly string[] CostNames = { "BaseCost", "Threshold", "HighCost", "LowCost", "Maximum", "GrowthRate", "BanListThreshold" };
        private readonly Main _main;
        private readonly NumericUpDown[] _costs = new NumericUpDown[CostNames.Length];
        private readonly TextBox _server = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox _password = new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = true };

        public AsgardQueueSystemSettings(Main main)
        {
            _main = main;
            Text = "Asgard Queue System Settings";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            int[] values = { main.MyQ.BaseCost, main.MyQ.Threshold, main.MyQ.HighCost, main.MyQ.LowCost, main.MyQ.Maximum, main.MyQ.GrowthRate, main.MyQ.BanListThreshold };
            for (int i = 0; i < CostNames.Length; i++)
            {
                // Setting Value outside 0 to 1000000 throws ArgumentOutOfRangeException, so a
                // negative or larger queue value stops the window from opening.
                _costs[i] = new NumericUpDown { Maximum = 1000000, Value = values[i], Dock = DockStyle.Fill };
                AddRow(table, CostNames[i], _costs[i]);
            }
            // A missing or non-string setting gives null, which the TextBox shows as empty.
            _server.Text = main.Host.GetSetting("AsgardQueueServer") as string;
            _password.Text = main.Host.GetSetting("AsgardQueuePassword") as string;
            AddRow(table, "Server (host[:port])", _server);
            AddRow(table, "Password", _password);
            var save = new Button { Text = "Save" };
            save.Click += SaveClick;
            AddRow(table, String.Empty, save);
            Controls.Add(table);
        }

        private static void AddRow(TableLayoutPanel table, string label, Control control)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }

        private void SaveClick(object sender, EventArgs e)
        {
            var host = _main.Host;
            for (int i = 0; i < CostNames.Length; i++)
                host.SaveSetting(CostNames[i], (int)_costs[i].Value);
            var q = _main.MyQ;
            q.BaseCost = (int)_costs[0].Value;
            q.Threshold = (int)_costs[1].Value;
            q.HighCost = (int)_costs[2].Value;
            q.LowCost = (int)_costs[3].Value;
            q.Maximum = (int)_costs[4].Value;
            q.GrowthRate = (int)_costs[5].Value;
            q.BanListThreshold = (int)_costs[6].Value;
            // A saved server makes the bot connect on its own once it is a channel operator.
            _main.Server = _server.Text;
            _main.Password = _password.Text;
            // Any non-empty text turns auto-connect on, even spaces alone. Clearing the server
            // turns it off.
            _main.AutoConnect = !String.IsNullOrEmpty(_server.Text);
            host.SaveSetting("AsgardQueueConfigured", _main.AutoConnect);
            host.SaveSetting("AsgardQueueServer", _server.Text);
            host.SaveSetting("AsgardQueuePassword", _password.Text);
            host.SaveProfile(host.GetEntireProfile());
            Close();
        }
    }
}
