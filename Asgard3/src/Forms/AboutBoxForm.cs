using System.Drawing;
using System.Windows.Forms;
using Asgard3.Core;

namespace Asgard3.Forms
{
    /// <summary>
    /// The About window: the program's name and version.
    /// </summary>
    public class AboutBoxForm : Form
    {
        public AboutBoxForm()
        {
            var ok = new Button {Text = "OK", Location = new Point(297, 76)};
            ok.Click += (s, e) => Close();
            Controls.Add(new Label {Text = "Asgard3", Font = new Font(Font.FontFamily, 14, FontStyle.Bold), Location = new Point(12, 9), AutoSize = true});
            // The version text is taken from Functions.BotVersion each time the box is built.
            Controls.Add(new Label {Text = Functions.BotVersion, Location = new Point(12, 44), Size = new Size(360, 26)});
            Controls.Add(ok);
            // The single button is both Accept and Cancel button, so Enter and Esc both close the
            // box.
            AcceptButton = CancelButton = ok;
            Text = "About Asgard3";
            ClientSize = new Size(384, 111);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }
    }
}
