using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core;
using Asgard3.Core.XML;

namespace Asgard3.Forms
{
    /// <summary>
    /// Asked by BotCore.AskForUpdate when the file check finds a newer bot: Download fetches the
    /// bot's files (progress in the Updates tab), Not Now asks no more until the next check from
    /// the menu.
    /// </summary>
    public class UpdateForm : Form
    {
        public UpdateForm()
        {
            var download = new Button {Text = "Download", Location = new Point(216, 76)};
            var later = new Button {Text = "Not Now", Location = new Point(297, 76)};
            download.Click += (s, e) =>
            {
                ThreadPool.QueueUserWorkItem(o => DownloadBotFiles());
                Close();
            };
            later.Click += (s, e) =>
            {
                BotCore.ShowUpdates = false;
                Close();
            };
            Controls.AddRange(new Control[] {new Label {Text = "An update for Asgard3 is available. Download it now? It is used from the next start.", Location = new Point(12, 12), Size = new Size(360, 52)}, download, later});
            AcceptButton = download;
            CancelButton = later;
            Text = "Update";
            ClientSize = new Size(384, 111);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }

        private static void DownloadBotFiles()
        {
            foreach (var item in Functions.UpdateFiles.Items.Where(i => i.Type == UpdateType.Bot).ToList())
            {
                BotCore.DownloadFile(item);
            }
            BotCore.Main.AddText(BotCore.Main.UpdateRTF, Color.Green, "Update download finished: restart Asgard3 to use it.");
        }
    }
}
