using System;
using System.Drawing;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Forms
{
    /// <summary>
    /// The bot's packet log: every packet the client sends (yellow) and receives (cyan), with its
    /// hex dump, as it passes.
    /// </summary>
    public class DebugForm : Form
    {
        public Bot Bot { get; set; }
        private readonly RichTextBox _log = new RichTextBox {Dock = DockStyle.Fill, ReadOnly = true, BackColor = Color.Black, Font = new Font(FontFamily.GenericMonospace, 9), WordWrap = false};

        public DebugForm(Bot bot)
        {
            Bot = bot;
            Controls.Add(_log);
            Text = "Debug Window - " + bot.ProfileName;
            ClientSize = new Size(640, 400);
            // Bot.Con outlives this window. The handler is removed on close so it stops running
            // against a disposed form.
            Bot.Con.HandleSocketData += ConHandleSocketData;
            FormClosed += (s, e) => Bot.Con.HandleSocketData -= ConHandleSocketData;
        }

        private void ConHandleSocketData(byte packetid, ServiceType socket, string username, string packet, Color col, SocketAction action)
        {
            // Packets can arrive off the UI thread, so BeginInvoke posts the write to the form's
            // thread without blocking the sender. It is skipped while the form has no window
            // handle.
            if (IsDisposed || !IsHandleCreated) return;
            BeginInvoke(new MethodInvoker(() =>
            {
                _log.SelectionStart = _log.TextLength;
                _log.SelectionColor = col;
                // The packet ID is two hex digits, so ID 5 shows as "0x05". The dump follows on
                // its own line, with a blank line after it.
                _log.AppendText(string.Format("[{0:T}] {1} {2} 0x{3:X2}{4}{5}{4}", DateTime.Now, action, socket, packetid, Environment.NewLine, packet));
                _log.ScrollToCaret();
            }));
        }
    }
}
