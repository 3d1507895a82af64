using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Asgard3.Core.BattleNetClient
{
    /// <summary>
    /// Every user seen, keyed by lower-case name (Users, saved with the profile), the users now in
    /// the channel (UsersInChannel) and the users filtered or banned (UsersBanned). A name may be
    /// given as the event sends it ("character*account", "%" or "," inside): the account name is
    /// the key, as in BattleNetFormatUser.Name.
    /// </summary>
    public class UserDatabase
    {
        private readonly object _lock = new object();

        [XmlIgnore]
        public List<UserItem> UsersInChannel = new List<UserItem>();
        [XmlIgnore]
        public List<UserItem> UsersBanned = new List<UserItem>();
        [XmlIgnore]
        public Dictionary<string, UserItem> Users = new Dictionary<string, UserItem>();

        /// <summary>
        /// Users as key/value pairs for XmlSerializer; an array, so reading it sets it.
        /// </summary>
        [XmlArray("Users")]
        [XmlArrayItem("User")]
        public SerializableKeyValuePair<string, UserItem>[] SavedUsers
        {
            get
            {
                lock (_lock)
                    return Users.Select(u => new SerializableKeyValuePair<string, UserItem>(u.Key, u.Value)).ToArray();
            }
            set
            {
                lock (_lock)
                    Users = (value ?? new SerializableKeyValuePair<string, UserItem>[0]).ToDictionary(u => u.Key, u => u.Value);
            }
        }

        private static string Key(string name)
        {
            return name.Substring(name.IndexOf('*') + 1).Replace("%", null).Replace(",", null).Replace(" ", null).ToLower();
        }

        /// <summary>
        /// Adds a user now in the channel, or refreshes the known one with the new flags, ping and
        /// stats, and marks it in the channel.
        /// </summary>
        public UserItem Add(BattleNetFormatUser user)
        {
            lock (_lock)
            {
                UserItem item;
                if (Users.TryGetValue(Key(user.Name), out item))
                    item.User = user;
                else
                    Users[Key(user.Name)] = item = new UserItem(user);
                item.InChannel = true;
                if (!UsersInChannel.Contains(item))
                    UsersInChannel.Add(item);
                return item;
            }
        }

        /// <summary>
        /// Marks the user as gone from the channel; null when the user was not in it.
        /// </summary>
        public UserItem Remove(string name)
        {
            lock (_lock)
            {
                UserItem item = Find(name);
                if (item == null || !UsersInChannel.Remove(item))
                    return null;
                item.InChannel = false;
                return item;
            }
        }

        public UserItem Find(string name)
        {
            UserItem item;
            lock (_lock)
                return Users.TryGetValue(Key(name), out item) ? item : null;
        }

        public UserItem Find(BattleNetFormatUser user)
        {
            return Find(user.Name);
        }

        /// <summary>
        /// Empties the channel list when the bot changes channel or disconnects.
        /// </summary>
        public void ClearChannel()
        {
            lock (_lock)
            {
                foreach (UserItem item in UsersInChannel)
                    item.InChannel = false;
                UsersInChannel.Clear();
            }
        }

        /// <summary>
        /// Unfilters every known user (a locked filter status stays) and empties UsersBanned.
        /// </summary>
        public void ResetFilter()
        {
            lock (_lock)
            {
                foreach (UserItem item in Users.Values)
                    item.IsFiltered = false;
                UsersBanned.Clear();
            }
        }
    }
}
