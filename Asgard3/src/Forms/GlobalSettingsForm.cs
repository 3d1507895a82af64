using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core;
using Asgard3.Core.XML;
using Asgard3.Data.RTF;

namespace Asgard3.Forms
{
    /// <summary>
    /// Edits the global settings (GlobalConfigSettings): the chat and list fonts, the ban filter
    /// words and the update and display options. Save writes global.xml and the main window
    /// applies the fonts; the menu's checks show the options from the next start.
    /// </summary>
    public class GlobalSettingsForm : Form
    {
        /// <summary>
        /// Column 0 must name a public bool field of GlobalConfigSettings. It is read and written
        /// by reflection, so renaming the field without changing this string breaks the form.
        /// Column 1 is the checkbox text.
        /// </summary>
        private static readonly string[,] Options =
        {
            {"CheckForUpdatesOnStartup", "Check for updates on startup"},
            {"CheckForHashesOnStartup", "Check for hashes on startup"},
            {"CheckForPluginsOnStartup", "Check for plugins on startup"},
            {"CheckForUpdatesPeriodically", "Check for updates periodically"},
            {"MinimizeToTray", "Minimize to tray"},
            {"StatusMenu", "Show the status bar"},
            {"DisplayNameAndServerForProfile", "Name and server on tabs"}
        };

        private readonly CheckBox[] _options = new CheckBox[Options.GetLength(0)];
        private readonly TextBox _banFilters = new TextBox {Location = new Point(12, 98), Size = new Size(180, 180), Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical};
        private readonly Label _rtbFont = new Label {Location = new Point(118, 17), Size = new Size(274, 20)};
        private readonly Label _listFont = new Label {Location = new Point(118, 47), Size = new Size(274, 20)};
        /// <summary>
        /// Both fonts are copied when the form is created. Picking changes only these copies until
        /// Save.
        /// </summary>
        private Font _chatFont = Functions.GlobalConfig.RTBFont;
        private Font _listViewFont = Functions.GlobalConfig.ListViewFont;

        public GlobalSettingsForm()
        {
            var chatFont = new Button {Text = "Chat Font...", Location = new Point(12, 12), Size = new Size(100, 23)};
            var listFont = new Button {Text = "List Font...", Location = new Point(12, 42), Size = new Size(100, 23)};
            chatFont.Click += (s, e) => { _chatFont = PickFont(_chatFont); ShowFonts(); };
            listFont.Click += (s, e) => { _listViewFont = PickFont(_listViewFont); ShowFonts(); };
            Controls.AddRange(new Control[] {chatFont, listFont, _rtbFont, _listFont, new Label {Text = "Ban filter words (one a line):", Location = new Point(12, 78), AutoSize = true}, _banFilters});
            _banFilters.Lines = Functions.GlobalConfig.BanFilters.ToArray();
            for (int i = 0; i < _options.Length; i++)
            {
                // Rows are 25 pixels apart from y = 98, so the seventh option sits at 98 + 6 * 25
                // = 248.
                _options[i] = new CheckBox {Text = Options[i, 1], Location = new Point(204, 98 + i * 25), Size = new Size(200, 22)};
                // The cast requires the field to be a bool.
                _options[i].Checked = (bool)typeof(GlobalConfigSettings).GetField(Options[i, 0]).GetValue(Functions.GlobalConfig);
                Controls.Add(_options[i]);
            }
            var save = new Button {Text = "Save", Location = new Point(236, 290)};
            var cancel = new Button {Text = "Cancel", Location = new Point(317, 290)};
            save.Click += (s, e) => Save();
            cancel.Click += (s, e) => Close();
            Controls.AddRange(new Control[] {save, cancel});
            AcceptButton = save;
            CancelButton = cancel;
            ShowFonts();
            Text = "Global Settings";
            ClientSize = new Size(404, 325);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }

        private Font PickFont(Font font)
        {
            // Cancelling the dialog returns the font that was passed in, unchanged.
            using (var dialog = new FontDialog {Font = font})
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    font = dialog.Font;
                }
            }
            return font;
        }

        private void ShowFonts()
        {
            // A null font shows as an empty label.
            _rtbFont.Text = _chatFont == null ? "" : _chatFont.Name + ", " + _chatFont.SizeInPoints + "pt";
            _listFont.Text = _listViewFont == null ? "" : _listViewFont.Name + ", " + _listViewFont.SizeInPoints + "pt";
        }

        private void Save()
        {
            var config = Functions.GlobalConfig;
            config.RTBFont = _chatFont;
            config.ListViewFont = _listViewFont;
            // Surrounding spaces and blank lines are dropped, so "  spam \n\n flood" is saved as
            // two words.
            config.BanFilters = _banFilters.Lines.Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            for (int i = 0; i < _options.Length; i++)
            {
                typeof(GlobalConfigSettings).GetField(Options[i, 0]).SetValue(config, _options[i].Checked);
            }
            Functions.SaveGlobalConfig();
            // New chat lines take the font's size from the settings and its name from the header.
            RTFLib.RTFHeader = @"{\rtf1\ansi\ansicpg1250\deff0\deflang1033{\fonttbl{\f0\fnil\fcharset0 " + config.RTBFont.Name + ";}}";
            // The header is rebuilt before SetFont, so the main window applies the new name and
            // size together.
            BotCore.Main.SetFont();
            Close();
        }
    }
}
