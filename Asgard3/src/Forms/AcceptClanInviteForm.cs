using System.Drawing;
using System.Windows.Forms;
using Asgard3.Core.BattleNetClient;
using MBNCSUtil;

namespace Asgard3.Forms
{
    /// <summary>
    /// An invitation to join a clan (SID_CLANINVITATIONRESPONSE) or to found one
    /// (SID_CLANCREATIONINVITATION): Accept or Decline goes back to the server.
    /// </summary>
    public class AcceptClanInviteForm : Form
    {
        public BattleNetClient Client { get; set; }
        public int Cookie { get; set; }
        public int ClanTag { get; set; }
        public string ClanName { get; set; }
        public string Inviter { get; set; }
        public BattleNetClanCreationArgs Creation { get; set; }

        public AcceptClanInviteForm(BattleNetClient client, int cookie, int clanTag, string clanName, string inviter)
        {
            Client = client;
            Cookie = cookie;
            ClanTag = clanTag;
            ClanName = clanName;
            Inviter = inviter;
            // Build adds the message label first, so the label is Controls[0]. The creation
            // constructor depends on that.
            Build(string.Format("{0} invites you to join the clan {1} [{2}].", inviter, clanName, Tag(clanTag)));
        }

        public AcceptClanInviteForm(BattleNetClient client, BattleNetClanCreationArgs creation)
            : this(client, creation.Cookie, creation.Clantag, creation.Clanname, creation.Inviter)
        {
            Creation = creation;
            // The chained constructor has already run Build, so Controls[0] is the label and this
            // replaces its message.
            Controls[0].Text = string.Format("{0} invites you to found the clan {1} [{2}] with {3}.", Inviter, ClanName, Tag(ClanTag), string.Join(", ", creation.Users));
        }

        private static string Tag(int tag)
        {
            // NUL characters at either end are trimmed before the tag is shown.
            return ConnectionFunctions.ReverseString(ConnectionFunctions.DwordToString(tag)).Trim('\0');
        }

        private void Build(string message)
        {
            var accept = new Button {Text = "Accept", Location = new Point(216, 76)};
            var decline = new Button {Text = "Decline", Location = new Point(297, 76)};
            accept.Click += (s, e) => Answer(0x06);
            decline.Click += (s, e) => Answer(0x04);
            Controls.AddRange(new Control[] {new Label {Text = message, Location = new Point(12, 12), Size = new Size(360, 52)}, accept, decline});
            Text = "Clan Invitation";
            ClientSize = new Size(384, 111);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }

        /// <summary>
        /// Sends 0x06 to accept or 0x04 to decline.
        /// </summary>
        private void Answer(byte response)
        {
            // The same fields go out in this order (cookie, tag, inviter, response) for both
            // packet IDs. Only the ID changes.
            var o = new DataBuffer();
            o.InsertInt32(Cookie);
            o.InsertInt32(ClanTag);
            o.InsertCString(Inviter);
            o.InsertByte(response);
            // Creation is set only by the clan-creation constructor, so that is the only way to
            // send SID_CLANCREATIONINVITATION.
            Client.SendBnetPacket(Creation != null ? BattleNetPacketID.SID_CLANCREATIONINVITATION : BattleNetPacketID.SID_CLANINVITATIONRESPONSE, o);
            Close();
        }
    }
}
