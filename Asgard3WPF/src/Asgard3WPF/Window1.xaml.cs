using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Asgard3.Core;
using Asgard3.Core.Database;
using Asgard3WPF;
using MBNCSUtil;

namespace Asgard3WPF
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {

        public static RoutedCommand PageUpCommand = new RoutedCommand();

        public static RoutedCommand PageDownCommand = new RoutedCommand();

        public static RoutedCommand F1Command = new RoutedCommand();

        public static RoutedCommand F2Command = new RoutedCommand();

        /// <summary>
        /// The CanExecute handlers always return true, so these keys stay enabled whatever the
        /// connection state.
        /// </summary>
        private void F1Command_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void F1Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ConnectProfile();
        }

        private void F2Command_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void F2Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DisconnectProfile();
        }

        private void PageDownCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void PageDownCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SelectPreviousProfile();
        }

        private void PageUpCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void PageUpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SelectNextProfile();
        }

        private void listView2_KeyDown(object sender, KeyEventArgs e)
        {
            // PageUp moves to the next profile and PageDown to the previous one. Marking the key
            // handled keeps the ListView from also scrolling a page.
            if (e.Key == Key.PageUp)
            {
                e.Handled = true;
                SelectNextProfile();
            }
            if (e.Key == Key.PageDown)
            {
                e.Handled = true;
                SelectPreviousProfile();
            }
        }

        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.PageUp)
            {
                e.Handled = true;
                SelectNextProfile();
            }
            if (e.Key == Key.PageDown)
            {
                e.Handled = true;
                SelectPreviousProfile();
            }
        }

        /// <summary>
        /// Binds PgUp to the next profile, PgDn to the previous one, F1 to connect and F2 to
        /// disconnect. Each binding is placed on the window and on each input control.
        /// </summary>
        private void SetupHotkeys()
        {
            KeyGesture mygesture = new KeyGesture(Key.PageUp);

            KeyBinding mybinding;
            mybinding = new KeyBinding(PageUpCommand, mygesture);
            this.InputBindings.Add(mybinding);
            this.textBox1.InputBindings.Add(mybinding);
            this.listView1.InputBindings.Add(mybinding);
            this.listView2.InputBindings.Add(mybinding);

            mygesture = new KeyGesture(Key.PageDown);
            mybinding = new KeyBinding(PageDownCommand, mygesture);
            this.InputBindings.Add(mybinding);
            this.textBox1.InputBindings.Add(mybinding);
            this.listView1.InputBindings.Add(mybinding);
            this.listView2.InputBindings.Add(mybinding);

            mygesture = new KeyGesture(Key.F1);
            mybinding = new KeyBinding(F1Command, mygesture);
            this.InputBindings.Add(mybinding);
            this.textBox1.InputBindings.Add(mybinding);
            this.listView1.InputBindings.Add(mybinding);
            this.listView2.InputBindings.Add(mybinding);

            mygesture = new KeyGesture(Key.F2);
            mybinding = new KeyBinding(F2Command, mygesture);
            this.InputBindings.Add(mybinding);
            this.textBox1.InputBindings.Add(mybinding);
            this.listView1.InputBindings.Add(mybinding);
            this.listView2.InputBindings.Add(mybinding);
        }
        internal List<BotProfile> Profiles = new List<BotProfile>();

        internal BotProfile Selected;

        public Window1()
        {
            InitializeComponent();
            SetupHotkeys();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeComponent();
            Title = Functions.BotVersion;

            ServerDatabase.Init();

            textBox1.KeyDown += new KeyEventHandler(textBox1_KeyDown);

            foreach (var o in Functions.LoadProfiles() ?? new List<Asgard3.Core.XML.ProfileDatabase>())
            {
                Profiles.Add(new BotProfile(this, o));
            }
            foreach (var o in Profiles)
            {
                ComboBoxItem myitem = new ComboBoxItem();
                // The combo box text doubles as the key used to find the profile when the
                // selection changes.
                myitem.Content = o.Items.FormattedUsername;
                comboBox1.Items.Add(myitem);
            }

            // With no profiles loaded, Selected stays null and no list is bound.
            if (Profiles.Count > 0)
            {
                Selected = Profiles[0];
                listView1.DataContext = Selected.Channel;
                listView2.DataContext = Selected.Chat;
                textBlock1.DataContext = Selected.Items;
                comboBox1.SelectedIndex = 0;
            }

            // This handler is attached only after the initial SelectedIndex = 0, so selecting the
            // first profile on load does not run it.
            comboBox1.SelectionChanged += new SelectionChangedEventHandler(comboBox1_SelectionChanged);
            listView1.KeyDown += new KeyEventHandler(listView1_KeyDown);
            listView2.KeyDown += new KeyEventHandler(listView2_KeyDown);
            listView1.SelectionChanged += new SelectionChangedEventHandler(listView1_SelectionChanged);
            listView2.SelectionChanged += new SelectionChangedEventHandler(listView2_SelectionChanged);

            Closing += new System.ComponentModel.CancelEventHandler(Window1_Closing);
        }

        void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The profile is found by the shown FormattedUsername. Find returns the first match,
            // so profiles sharing a formatted name all resolve to the first one.
            ComboBoxItem temp = (ComboBoxItem)e.AddedItems[0];
            var b = Profiles.Find(
                p => p.Items.FormattedUsername == temp.Content.ToString()
                );
            // Selected is set on load only when at least one profile exists. Until then, a
            // selection change does nothing.
            if (Selected == null) { return; }
            Selected = b;
            listView1.DataContext = Selected.Channel;
            listView2.DataContext = Selected.Chat;
            textBlock1.DataContext = Selected.Items;
            // Scrolls the switched-in chat to its latest entry. It is skipped for an empty chat,
            // where Count - 1 would be -1.
            if (Selected.Chat.Count > 0)
            {
                listView2.ScrollIntoView(Selected.Chat[Selected.Chat.Count - 1]);
            }
        }

        void Window1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void listView2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection keeps rows from staying highlighted, so the list only
            // displays entries.
            listView2.SelectedValue = null;
        }

        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            listView1.SelectedValue = null;
        }

        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && Selected != null)
            {
                // Marking Return handled keeps the TextBox from processing it further.
                e.Handled = true;
                // Lines over 223 characters are cut to their first 223, and the same cut text is
                // both echoed locally and queued. For example, a 300-character line sends 223
                // characters and drops the last 77.
                if(textBox1.Text.Length > 223)
                {
                    Selected.Chat.Add(new ChatItem() { user = Selected.client.UniqueUserName, message = textBox1.Text.Substring(0, 223) });
                    Selected.client.EnqueueMessage(textBox1.Text.Substring(0, 223));
                } else {
                    Selected.Chat.Add(new ChatItem() { user = Selected.client.UniqueUserName, message = textBox1.Text   });
                    Selected.client.EnqueueMessage(textBox1.Text);
                }
                // Clearing the box after queueing means the next Return does not send the same
                // line again.
                textBox1.Text = null;
            }
        }

        private void ExitProgram_Click(object sender, RoutedEventArgs e)
        {
            Close();
            
        }

        private void SelectPreviousProfile()
        {
            // Steps back with wrap-around. With 3 profiles, index 0 goes to 2, and 2 goes to 1.
            if(comboBox1.SelectedIndex > 0)
            {
                comboBox1.SelectedIndex--;
            }
            
            else {
                comboBox1.SelectedIndex = comboBox1.Items.Count-1;
            }
        }

        private void SelectNextProfile()
        {
            // Steps forward with wrap-around. With 3 profiles, index 2 goes to 0, and 0 goes to 1.
            if (comboBox1.SelectedIndex != comboBox1.Items.Count - 1)
            {
                comboBox1.SelectedIndex++;
            }

            else
            {
                comboBox1.SelectedIndex = 0;
            }
        }

        private void ConnectProfile()
        {
            Selected?.Connect();
        }

        private void DisconnectProfile()
        {
            Selected?.client.Disconnect();
        }

        private void PageUpCommand_Click(object sender, RoutedEventArgs e)
        {
            SelectNextProfile();
        }

        private void PageDownCommand_Click(object sender, RoutedEventArgs e)
        {
            SelectPreviousProfile();
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            ConnectProfile();
        }

        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            DisconnectProfile();
        }
    }

    /// <summary>
    /// Holds display state for one profile. Each setter raises PropertyChanged so bound controls
    /// refresh, and ChannelInfo reads "Offline" until it is set.
    /// </summary>
    class BotProfileItems : INotifyPropertyChanged
    {
        private String _ChannelInfo = "Offline";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name passed must equal the property name, or bindings on that property will not
        /// update.
        /// </summary>
        void OnChange(string objectname)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(objectname));
            }
        }

        public String ChannelInfo
        {
            get
            {
                return _ChannelInfo;
            }

            set
            {
                _ChannelInfo = value;
                OnChange("ChannelInfo");
            }
        }

        string _FormattedUsername;
        public string FormattedUsername
        {
            get
            {
                return _FormattedUsername;
            }

            set
            {
                _FormattedUsername = value;
                OnChange("FormattedUsername");
            }
        }
    }
}
