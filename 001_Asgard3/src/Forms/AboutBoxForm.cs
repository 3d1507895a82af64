using System.Collections.Generic;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Forms
{
    /// <summary>
    /// Placeholder: an empty window until this form is written (its callers open it).
    /// </summary>
    public class AboutBoxForm : Form
    {
        public AboutBoxForm()
        {
            Text = "About Asgard3";
        }
    }
}
