using System.Collections.Generic;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Forms
{
    /// <summary>
    /// Placeholder: an empty window until this form is written (its callers open it).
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
            Text = "Clan Invitation";
        }

        public AcceptClanInviteForm(BattleNetClient client, BattleNetClanCreationArgs creation)
        {
            Client = client;
            Creation = creation;
            Text = "Clan Invitation";
        }
    }
}
