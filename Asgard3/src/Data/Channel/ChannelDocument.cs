/*
 * Keeps one bot's channel user list and mirrors it into the shared GUI lists in Main.Lists. Add
 * and Update mark items as pending with a kind, Add or Update. A one-second timer marks users idle
 * or active by how long ago they last spoke. When the bot is selected and its GUI setting is on,
 * the same tick pushes up to 40 pending items to the GUI. RegenerateData instead rebuilds the
 * whole shown list at once, and Dispose stops the timer and empties the list.
 */
using Asgard3.Classes;
using static Asgard3.Classes.BotCore;
using Asgard3.Core.BattleNetClient;
using System;
using System.Collections.Generic;

namespace Asgard3.Data.Channel
{
    public class ChannelDocument : DataDocument<ChannelItem>, IDisposable
    {
        /// <summary>
        /// Fallback selection state, read only when no bot is attached.
        /// </summary>
        private bool _isSelected = false;

        /// <summary>
        /// Set by RegenerateData while it rebuilds the shown list; TimerTick pushes nothing while
        /// it is set.
        /// </summary>
        private bool _isProcessing = false;

        public System.Windows.Forms.Timer Timer { get; set; }
        public Bot Instance { get; set; }

        /// <summary>
        /// The attached bot's own selection wins; the local flag answers only when Instance is
        /// null.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if (Instance != null)
                    return Instance.IsSelected;

                return _isSelected;
            }

            set => _isSelected = value;
        }

        private bool IsDisposed { get; set; }

        public string Data { get; set; }

        private bool IsChanged { get; set; }

        ~ChannelDocument()
        {
            Dispose(false);
        }

        /// <summary>
        /// Declared with new, so a call through a base-class reference runs the base Clear and
        /// leaves the shown list alone.
        /// </summary>
        public new void Clear()
        {
            if (IsSelected)
                if(Instance.Pro.BotSettings.GUI)
                Main.Lists.ClearChannel();

            base.Clear();
        }

        public ChannelDocument(Bot bot)
        {
            // The base Clear is used here so construction never touches the GUI.
            base.Clear();

            IsChanged = true;

            Instance = bot;

            // A WinForms timer raises Tick on the thread running the message loop, which lets
            // TimerTick call the GUI lists directly.
            Timer = new System.Windows.Forms.Timer();
            Timer.Tick += new EventHandler(TimerTick);
            Timer.Interval = 1000;
            Timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // Example: a user whose last message was 301 seconds ago is set idle once; after they
            // speak again, the next tick sees under 300 seconds and sets them active by name.
            for (int i = 0; i < Count; i++)
            {
                ChannelItem item = this[i];

                if (item.Item.LastMessageTimeSpanFromNow.TotalSeconds > 300)
                {
                    if (!item.Item.IsIdle)
                    {
                        SetIdle(item);
                    }
                }
                else
                {
                    if (item.Item.IsIdle)
                        SetActive(item.Item.User.Name);
                }
            }

            // Pending items are pushed only while the bot is selected and its GUI is enabled;
            // otherwise they stay flagged for a later tick or a rebuild.
            if (IsChanged && Instance.IsSelected && Instance.Pro.BotSettings.GUI)
            {
                    if (_isProcessing)
                        return;

                    List<ChannelItem> pending = FindAll(x => x.Updated);

                    if (pending.Count == 0)
                        return;

                    /* The form collapsed when I tried updating 400 users too fast;
                       Couldn't get any sort of method to invoke the entire list. */
                    int count = ((pending.Count) < 41 ? pending.Count : 40);

                    for (int i = 0; i != count; i++)
                    {
                        switch (pending[i].UpdatedType)
                        {
                            case ChannelItemUpdatedType.Add:
                                {
                                    Main.Lists.AddUserToChannel(pending[i].Item, Instance);
                                    break;
                                }
                            case ChannelItemUpdatedType.Update:
                                Main.Lists.UpdateUserInChannel(pending[i].Item, Instance);
                                break;
                        }
                        // Clearing the flag drops the item from the next tick's FindAll; a kind
                        // other than Add or Update is cleared without any GUI call.
                        pending[i].Updated = false;
                    }

                _isProcessing = false;
            }
        }

        public override string GetData()
        {
            return null;
        }

        public override void ResetFilters()
        {
        }

        public override void RegenerateData()
        {
            if (IsSelected)
                if (Instance.Pro.BotSettings.GUI)
                {
                    _isProcessing = true;
                    // The shown list is rebuilt from scratch, so a profile save while the bot is
                    // shown does not list its users twice.
                    Main.Lists.ClearChannel();

                    for (int i = 0; i < Count; i++)
                    {
                        ChannelItem item = this[i];

                        // Cleared so the timer does not add these users a second time after the
                        // rebuild.
                        item.Updated = false;
                        Main.Lists.AddUserToChannel(item.Item, Instance);
                    }

                    _isProcessing = false;
                }
        }

        public void SetChannelInformation()
        {
            if (IsSelected)
                if (Instance.Pro.BotSettings.GUI)
                    Classes.BotCore.Main.Lists.SetChannel(Instance.Con.CurrentChannel);
        }

        public void Add(ChannelItem channelItem)
        {
            channelItem.Updated = true;
            channelItem.UpdatedType = ChannelItemUpdatedType.Add;
            base.Add(channelItem);
        }

        public void Update(ChannelItem channelItem)
        {
            // The match is on exact User.Name, so names differing only in case count as different
            // users.
            var item = Find(c => c.Item.User.Name == channelItem.Item.User.Name);

            if (item != null)
            {
                bool updated = false;

                // Only a change in RawData schedules a GUI update; an identical record replaces
                // the stored one silently.
                if (item.Item.User.RawData != channelItem.Item.User.RawData)
                    updated = true;

                item.Item = channelItem.Item;
                item.EventId = BattleNetChatEventID.MyUserInfo;
                item.Updated = updated;
                item.UpdatedType = ChannelItemUpdatedType.Update;
            }
            else
            {
                // An unknown user becomes a pending Add, the same as through Add.
                base.Add(channelItem);
                channelItem.Updated = true;
                channelItem.UpdatedType = ChannelItemUpdatedType.Add;
            }
        }

        public void SetActive(string id)
        {
            // The name match ignores case; unknown or already active users are left unchanged.
            var item = Find(u => u.Item.User.Name.ToLower() == id.ToLower());

            if (item == null)
                return;

            if (!item.Item.IsIdle)
                return;

            item.Item.IsIdle = false;

            if (Instance.IsSelected)
                if (Instance.Pro.BotSettings.GUI)
                    Classes.BotCore.Main.Lists.UpdateUserInChannel(item.Item, Instance);
        }

        public void SetIdle(ChannelItem ci)
        {
            if (ci.Item.IsIdle)
                return;

            ci.Item.IsIdle = true;

            // A user still waiting to be added is shown by that add; updating it here would list
            // it twice.
            if (ci.Updated && ci.UpdatedType == ChannelItemUpdatedType.Add)
                return;

            // Unlike SetActive, this call does not depend on the bot being selected or its GUI
            // setting.
            Classes.BotCore.Main.Lists.UpdateUserInChannel(ci.Item, Instance);
        }

        public void SetAllUsersIdle()
        {
            foreach (ChannelItem item in this)
                SetIdle(item);
        }

        public void Remove(UserItem userItem)
        {
            // The GUI removal depends only on selection; the GUI setting is not checked here.
            if (Instance.IsSelected)
                Classes.BotCore.Main.Lists.RemoveUserInChannel(userItem.User);

            // Every item with a matching UnformattedName is removed, so duplicates go together.
            RemoveAll(c => c.Item.User.UnformattedName == userItem.User.UnformattedName);
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The finalizer passes false, so only the flag is set then; the timer and list are
        /// released only by an explicit Dispose, and a second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    Timer.Stop();
                    Timer.Tick -= new EventHandler(TimerTick);
                    Data = "";
                    base.Clear();
                }
            }

            IsDisposed = true;
        }
    }
}
