using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Forms
{
    /// <summary>
    /// The realms to log on to (SelectRealm) or, once on a realm, its characters: one is logged
    /// on (SelectCharacter), created or deleted. The realm answers a creation or deletion with a
    /// new list, which opens a new window.
    /// </summary>
    public class RealmForm : Form
    {
        public Bot Bot { get; set; }
        public List<RealmServerItem> Realms { get; set; }
        public List<CharacterItem> Characters { get; set; }

        /// <summary>
        /// Row order matches Realms or Characters, which are indexed by SelectedIndex, so the list
        /// must not be sorted.
        /// </summary>
        private readonly ListBox _list = new ListBox {Location = new Point(12, 12), Size = new Size(360, 134)};
        /// <summary>
        /// The items are enum names, which the create handler parses back by name.
        /// </summary>
        private readonly ComboBox _class = new ComboBox {Location = new Point(12, 184), Size = new Size(110, 21), DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetNames(typeof(BattleNetD2StatsCharacterClass))};
        private readonly TextBox _name = new TextBox {Location = new Point(128, 184), Size = new Size(163, 20)};

        /// <summary>
        /// Only Realms is set here, so Choose selects a realm.
        /// </summary>
        public RealmForm(Bot bot, List<RealmServerItem> realms) : this(bot, "Realms")
        {
            Realms = realms;
            _list.Items.AddRange(realms.Select(r => r.Title + " - " + r.Description).ToArray());
            ClientSize = new Size(384, 186);
        }

        /// <summary>
        /// Only Characters is set here, so Choose selects a character.
        /// </summary>
        public RealmForm(Bot bot, List<CharacterItem> characters) : this(bot, "Characters")
        {
            Characters = characters;
            _list.Items.AddRange(characters.Select(c => string.Format("{0} - level {1} {2} ({3}), expires {4:d}", c.Name, c.Level, c.D2CharacterClass, c.Game, c.Expires)).ToArray());
            var delete = new Button {Text = "Delete", Location = new Point(216, 152)};
            var create = new Button {Text = "Create", Location = new Point(297, 182)};
            delete.Click += (s, e) =>
            {
                // Nothing is sent when no row is selected.
                if (_list.SelectedIndex < 0) return;
                Bot.Con.RealmPackets.DeleteCharacter0x0a(Characters[_list.SelectedIndex].Name);
                // The form closes as soon as the request is sent; the realm's new list opens a new
                // window.
                Close();
            };
            // Classes start at 0 in the request and at 1 in the stats; 0x20 makes an expansion character.
            create.Click += (s, e) =>
            {
                // An empty name sends no request.
                if (_name.Text.Length == 0) return;
                var cls = (BattleNetD2StatsCharacterClass)Enum.Parse(typeof(BattleNetD2StatsCharacterClass), (string)_class.SelectedItem);
                Bot.Con.RealmPackets.CreateCharacter0x02((int)cls - 1, (short)(Bot.Con.Settings.client == BattleNetGame.D2XP ? 0x20 : 0), _name.Text);
                Close();
            };
            Controls.AddRange(new Control[] {delete, new Label {Text = "New character (class, name):", Location = new Point(12, 166), AutoSize = true}, _class, _name, create});
            ClientSize = new Size(384, 216);
        }

        /// <summary>
        /// Shared setup. Enter and a double click both call Choose, as the Log On button does.
        /// </summary>
        private RealmForm(Bot bot, string title)
        {
            Bot = bot;
            var ok = new Button {Text = "Log On", Location = new Point(297, 152)};
            ok.Click += (s, e) => Choose();
            _list.DoubleClick += (s, e) => Choose();
            Controls.AddRange(new Control[] {_list, ok});
            AcceptButton = ok;
            Text = title + " - " + bot.ProfileName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }

        /// <summary>
        /// Logs on to the chosen realm or character.
        /// </summary>
        private void Choose()
        {
            if (_list.SelectedIndex < 0) return;
            // Realms is not null only for the realm window.
            if (Realms != null)
                Bot.Con.SelectRealm(Realms[_list.SelectedIndex].Title);
            else
                Bot.Con.SelectCharacter(Characters[_list.SelectedIndex].Name);
            Close();
        }
    }
}
