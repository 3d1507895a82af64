using System;
using System.Drawing;
using System.Windows.Forms;

namespace GatewayConnector
{
    /// <summary>
    /// Shows every packet the gateway receives from or sends to its clients, as Main.HandleDebugData hands them over.
    /// </summary>
    public class GcDebugWindow : Form
    {
        readonly Main m_Main;
        public readonly TextBox txtDebug = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };

        public GcDebugWindow(Main main)
        {
            m_Main = main;
            Text = "Gateway Connector Debug Window";
            ClientSize = new Size(640, 400);
            var btnClear = new Button { Text = "Clear", Dock = DockStyle.Bottom };
            btnClear.Click += (s, e) => txtDebug.Clear();
            Controls.Add(txtDebug);
            Controls.Add(btnClear);
            m_Main.HandleDebugData += Main_HandleDebugData;
            // Unsubscribing on close stops Main from calling into, and holding on to, a window
            // that is gone.
            FormClosed += (s, e) => m_Main.HandleDebugData -= Main_HandleDebugData;
        }

        void Main_HandleDebugData(CommunicationDirection direction, int client, string data)
        {
            // A call queued by BeginInvoke can run after the window has closed, and touching a
            // disposed control throws.
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new Main.DelegateHandleDebugData(Main_HandleDebugData), direction, client, data);
                return;
            }
            // For example "12:00:01 Client -> Gateway 3", then a new line, the data and another
            // new line.
            txtDebug.AppendText(string.Format("{0} {1} {2}{3}{4}{3}",
                DateTime.Now.ToLongTimeString(), direction == CommunicationDirection.ClientToGateway ? "Client -> Gateway" : "Gateway -> Client",
                client, Environment.NewLine, data));
        }
    }
}
