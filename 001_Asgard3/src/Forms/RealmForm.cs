using System.Collections.Generic;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Forms
{
    /// <summary>
    /// Placeholder: an empty window until this form is written (its callers open it).
    /// </summary>
    public class RealmForm : Form
    {
        public Bot Bot { get; set; }
        public List<RealmServerItem> Realms { get; set; }
        public List<CharacterItem> Characters { get; set; }

        public RealmForm(Bot bot, List<RealmServerItem> realms)
        {
            Bot = bot;
            Realms = realms;
            Text = "Realms";
        }

        public RealmForm(Bot bot, List<CharacterItem> characters)
        {
            Bot = bot;
            Characters = characters;
            Text = "Realms";
        }
    }
}
