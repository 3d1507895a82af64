using System;
using System.Drawing;
using System.Windows.Forms;

namespace GatewayConnector
{
    /// <summary>
    /// The plugin's settings (server port, listen on logon, packet logging), saved to the profile,
    /// with buttons that start and stop the server now.
    /// </summary>
    public class SettingsForm : Form
    {
        readonly Main m_Main;
        readonly NumericUpDown numPort = new NumericUpDown { Minimum = 1, Maximum = 65535, Location = new Point(90, 12), Width = 80 };
        readonly CheckBox chkAutoListen = new CheckBox { Text = "Listen when the bot enters chat", Location = new Point(12, 42), AutoSize = true };
        readonly CheckBox chkPacketLogging = new CheckBox { Text = "Log packets", Location = new Point(12, 68), AutoSize = true };

        public SettingsForm(Main main)
        {
            m_Main = main;
            Text = "Gateway Connector Settings";
            ClientSize = new Size(270, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;

            // NumericUpDown throws when Value is outside 1 to 65535, so a stored 0 shows as 1 and
            // 70000 as 65535. Saving then stores the clamped port.
            numPort.Value = Math.Max(1, Math.Min(65535, main.ServerPort));
            chkAutoListen.Checked = main.AutoListen;
            chkPacketLogging.Checked = main.PacketLogging;

            var btnSave = new Button { Text = "Save", Location = new Point(12, 100), Width = 75 };
            var btnStart = new Button { Text = "Start", Location = new Point(95, 100), Width = 75 };
            var btnStop = new Button { Text = "Stop", Location = new Point(178, 100), Width = 75 };
            btnSave.Click += (s, e) => SaveSettings();
            // Start saves the form first, so the port and options on screen are stored before the
            // server starts. Stop saves nothing.
            btnStart.Click += (s, e) =>
            {
                SaveSettings();
                m_Main.StartServer();
            };
            btnStop.Click += (s, e) => m_Main.StopServer();

            Controls.AddRange(new Control[] { new Label { Text = "Server port:", Location = new Point(12, 15), AutoSize = true },
                numPort, chkAutoListen, chkPacketLogging, btnSave, btnStart, btnStop });
        }

        void SaveSettings()
        {
            m_Main.ServerPort = (int) numPort.Value;
            m_Main.AutoListen = chkAutoListen.Checked;
            m_Main.PacketLogging = chkPacketLogging.Checked;
            // Every save from this form, Start included, clears FirstTime.
            m_Main.FirstTime = false;
            m_Main.SaveSettings();
        }
    }
}
