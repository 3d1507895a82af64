using System.Drawing;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core.BattleNetClient;
using MBNCSUtil;

namespace Asgard3.Forms
{
    /// <summary>
    /// A user's profile fields. The bot's own profile is editable: Save writes it with
    /// SID_WRITEUSERDATA.
    /// </summary>
    public class BattlenetProfileForm : Form
    {
        public Bot Bot { get; set; }
        public BattleNetProfile Profile { get; set; }

        private readonly TextBox _age, _sex, _location, _description;

        public BattlenetProfileForm(Bot bot, BattleNetProfile profile)
        {
            Bot = bot;
            Profile = profile;
            // Field reads Profile.ReadOnly, so Profile must be set before these calls.
            _age = Field("Age:", profile.Age, 12, 20);
            _sex = Field("Sex:", profile.Sex, 38, 20);
            _location = Field("Location:", profile.Location, 64, 20);
            _description = Field("Description:", profile.Description, 90, 120);
            var close = new Button {Text = "Close", Location = new Point(297, 218)};
            close.Click += (s, e) => Close();
            Controls.Add(close);
            CancelButton = close;
            // A read-only profile gets no Save button, so only Close is offered.
            if (!profile.ReadOnly)
            {
                var save = new Button {Text = "Save", Location = new Point(216, 218)};
                save.Click += (s, e) => Save();
                Controls.Add(save);
            }
            Text = "Profile - " + profile.Username;
            ClientSize = new Size(384, 253);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }

        private TextBox Field(string label, string value, int top, int height)
        {
            // Only a height above 20 makes a box multi-line. Here that is the description alone.
            var box = new TextBox {Text = value, Location = new Point(88, top), Size = new Size(284, height), Multiline = height > 20, ReadOnly = Profile.ReadOnly};
            Controls.Add(new Label {Text = label, Location = new Point(12, top + 3), AutoSize = true});
            Controls.Add(box);
            return box;
        }

        private void Save()
        {
            // Keys and values are paired by position, so the two arrays must keep the same order.
            // That order is sex before age, unlike the form.
            var keys = new[] {"profile\\sex", "profile\\age", "profile\\location", "profile\\description"};
            var values = new[] {_sex.Text, _age.Text, _location.Text, _description.Text};
            var o = new DataBuffer();
            // The 1 counts the single account name written after the key count. All keys follow,
            // then all values.
            o.InsertInt32(1);
            o.InsertInt32(keys.Length);
            o.InsertCString(Profile.Username);
            foreach (string key in keys) o.InsertCString(key);
            foreach (string value in values) o.InsertCString(value);
            Bot.Con.SendBnetPacket(BattleNetPacketID.SID_WRITEUSERDATA, o);
            Close();
        }
    }
}
