using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Asgard3.Classes;
using Asgard3.Core;
using Asgard3.Core.XML;

namespace Asgard3.Forms
{
    /// <summary>
    /// The profiles on disk, checked when loaded: Apply loads the checked ones as bots and
    /// unloads the loaded ones left unchecked.
    /// </summary>
    public class LoadProfileForm : Form
    {
        private readonly CheckedListBox _profiles = new CheckedListBox {Location = new Point(12, 12), Size = new Size(260, 199), CheckOnClick = true};
        /// <summary>
        /// This copy is taken once when the form opens. Item i in the list box is always _shown[i],
        /// even if Functions.Profiles changes while the form is open.
        /// </summary>
        private readonly List<ProfileDatabase> _shown = Functions.Profiles.ToList();

        public LoadProfileForm()
        {
            foreach (ProfileDatabase profile in _shown)
            {
                // Items are added in _shown order, and Apply relies on that order.
                _profiles.Items.Add(profile.ConfigFile, profile.IsLoaded);
            }
            var apply = new Button {Text = "Apply", Location = new Point(116, 220)};
            var cancel = new Button {Text = "Cancel", Location = new Point(197, 220)};
            apply.Click += (s, e) => Apply();
            cancel.Click += (s, e) => Close();
            Controls.AddRange(new Control[] {_profiles, apply, cancel});
            AcceptButton = apply;
            CancelButton = cancel;
            Text = "Load Profiles";
            ClientSize = new Size(284, 255);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
        }

        private void Apply()
        {
            for (int i = 0; i < _profiles.Items.Count; i++)
            {
                var profile = _shown[i];
                bool check = _profiles.GetItemChecked(i);
                // Only a change from the current state does anything. Profiles left as they were
                // are not touched.
                if (check && !profile.IsLoaded)
                {
                    BotCore.LoadProfile(profile);
                }
                else if (!check && profile.IsLoaded)
                {
                    // When no bot is found for the profile, nothing is unloaded.
                    BotCore.FindBot(profile)?.UnloadMe();
                }
            }
            Close();
        }
    }
}
