/*
 * Keeps the bot's user access list in memory, loads it from and saves it to an XML file, and
 * answers whether a user may run a command. Names are normalised by FormatUserName, which appends
 * the primary realm tag when neither tag ends the name, and lookups compare names without regard
 * to case. Entries whose names contain '*' act as wildcard patterns, which CanDoCommand matches
 * against users who have no entry of their own. AddUser, UpdateUser and RemoveUser change only the
 * in-memory list, so Save must be called to write the file. Errors are reported through
 * HandleDatabaseMessage instead of being thrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;

namespace Asgard3.Core.Database
{
    // List of Users.
    public class UserDatabaseList
    {
        #region EventHandlers
        public delegate void DelDatabaseHandle(string message);
        public event DelDatabaseHandle HandleDatabaseMessage;
        #endregion

        #region Properties
        private object LockDB = new object();

        public readonly string DBTagPrimary;
        public readonly string DBTagSecondary;

        /// <summary>
        /// Only the setter takes LockDB; assigning replaces the whole list and does not save it.
        /// </summary>
        public List<DbUser> Users { get { return list.users; } set { lock (LockDB) list.users = value; } }

        private DBUsers list;
        private string DBFile;
        #endregion

        #region Init
        public UserDatabaseList(string FileName, string PrimaryTag, string SecondaryTag)
		{
            DBFile = FileName;
            DBTagPrimary = PrimaryTag;
            DBTagSecondary = SecondaryTag;
			
            list = new DBUsers();
            // Load runs before any handler can subscribe to HandleDatabaseMessage, so a load error
            // at construction is dropped by PassMessage. A missing file starts the database with
            // an empty list.
            Load();
		}
        #endregion

        #region Functions
        public DbUser FindUser(string Username)
        {
            if (String.IsNullOrEmpty(Username))
                return null;
            // The stored name is lowercased and compared with the formatted query, so "bob" finds
            // "Bob@USEast" when the primary tag is "@USEast".
            string name = FormatUserName(Username).ToLower();
            return list.users.Find(u => u.Username.ToLower() == name);
        }

        // Find all users by flag
        public List<DbUser> FindUsersByFlag(DbFlags Flags)
        {
            // Returns the entries that hold any one of the named flags, as decided by
            // CompareFlags.
            return list.users.FindAll(u => DbFunctions.CompareFlags(u.Flags, Flags));
        }

        #region SaveLoad
        public void Load()
        {
            if (String.IsNullOrEmpty(DBFile))
            {
                this.PassMessage("Database error, no database specified.");
                return;
            }
            if (File.Exists(DBFile))
            {
                try
                {
                    // The list is reset before reading, so a failed deserialisation leaves it
                    // empty instead of holding the previous entries.
                    list = new DBUsers();
                    using (TextReader reader = new StreamReader(DBFile))
                    {
                        list = (DBUsers)DbFunctions.slrDB.Deserialize(reader);
                    }
                }
                catch (XmlException exc)
                {
                    PassMessage(String.Format("{0} \n{1} \n{2} \n{3} \n{4} \n{5}",
                    exc.Message, exc.StackTrace, exc.LineNumber, exc.LinePosition,
                    exc.Source, exc.SourceUri));
                }
                catch (InvalidOperationException exc)
                {
                    PassMessage(exc.Message + " \n" + exc.StackTrace + " \n" + exc.Source);
                }
            }
        }

        public void Save()
        {
            // When called off the UI thread in GUI mode, the save is run again on Main's thread
            // through Invoke, and this call then returns.
            if (!ConnectionFunctions.IsCLI && ConnectionFunctions.Main != null && ConnectionFunctions.Main.InvokeRequired)
            {
                ConnectionFunctions.Main.Invoke(new ConnectionFunctions.EmptyDelegate(Save));
                return;
            }
            if (String.IsNullOrEmpty(DBFile))
            {
                PassMessage("Database error, no database specified.");
                return;
            }
            // A new file with no users gets the default DbUser placeholder, so that something is
            // written.
            if (!File.Exists(DBFile) && list.users.Count == 0)
            {
                list.users.Add(new DbUser());
            }
            // Nothing is written while the list is empty, so removing every user from an existing
            // file leaves the file's old contents in place.
            if (list.users.Count > 0)
            {
                using (TextWriter writer = new StreamWriter(DBFile))
                {
                    DbFunctions.slrDB.Serialize(writer, list);
                }
            }
        }
        #endregion

        public string FormatUserName(string username)
        {
            string priTag = DBTagPrimary;
            string secTag = DBTagSecondary;
			
			// No Formatting for Wildcard entries.
            if (username.Contains("*"))
                return username;
			
            // A name that already ends with either tag, compared without regard to case, is kept;
            // otherwise the primary tag is appended. With tags "@USEast" and "@Azeroth", "bob"
            // becomes "bob@USEast" and "Bob@Azeroth" is unchanged. If either tag is empty, no
            // suffix is added.
            String user = username.ToLower();
            if (String.IsNullOrEmpty(username))
                return null;
            if (String.IsNullOrEmpty(priTag))
                return username;
            if (String.IsNullOrEmpty(secTag))
                return username;
            if (!user.EndsWith(priTag.ToLower()) && !user.EndsWith(secTag.ToLower()))
                return username + priTag;
            return username;
        }
        public bool AddUser(string username, string addedby, DbFlags flags)
        {
            // Duplicates are found through FindUser, so "bob" and "BOB@USEast" count as the same
            // user.
            if (this.FindUser(username) != null)
                return false;
            if (String.IsNullOrEmpty(DBFile))
            {
                this.PassMessage("Database error, no database specified.");
                return false;
            }

            // The entry is added in memory only; the file changes on the next Save.
            list.users.Add(new DbUser()
            {
                Username = FormatUserName(username),
                AddedBy = addedby,
                Flags = flags,
                TimeAdded = DateTime.Now
            });
            return true;
        }
        public bool UpdateUser(string username, DbFlags newflags)
        {
            DbUser user = this.FindUser(username);
            if (user == null)
                return false;
            if (String.IsNullOrEmpty(DBFile))
            {
                this.PassMessage("Database error, no database specified.");
                return false;
            }
            // The new flags replace the old ones; they are not merged.
            user.Flags = newflags;
            return true;
        }
        public bool RemoveUser(string username)
        {
            if (list.users.Count == 0)
                return false;
            DbUser user = this.FindUser(username);
            if (user != null)
            {
                list.users.Remove(user);
                return true;
            }
            return false;
        }

        public bool CanUser(string username, DbFlags flagsallowed)
        {
            DbUser user = this.FindUser(username);
            if (user == null)
                return false;
            // True if the user holds any one of the flags named in flagsallowed, not necessarily
            // all of them.
            return DbFunctions.CompareFlags(user.Flags, flagsallowed);
        }

        public DbFlags StringToFlags(string flags)
        {
            DbFlags flag = DbFlags.None;
            // Each character names one flag and is XORed into the result, so a repeated letter
            // cancels out ("AA" gives None). A character that is not a flag name makes Enum.Parse
            // throw ArgumentException.
            foreach (Char character in flags.ToUpper().ToCharArray())
                flag ^= (DbFlags)Enum.Parse(typeof(DbFlags), character.ToString());
            return flag;
        }


        #region BotCanDoCommand
        public bool CanDoCommand(string username, DbFlags flags, CommandLocation CL)
        {
            // in bot commands always gets through
            if ((CL == CommandLocation.InBot) || (CL == CommandLocation.Force))
                return true;

            DbUser user = this.FindUser(username);
			
            // if no user entry check for wildcards
            if (user == null)
            {
				// First we have todo flag comparison from the string
                foreach (string flag in flags.ToString().Replace(" ", null).Split(','))
                {
					// Wildcard list doesnt contain user so check for wildcards.
                    foreach (DbUser wildcard in this.FindUsersByFlag(StringToFlags(flag)))
                        if (wildcard.Username.Contains("*") && WildCardCheck(wildcard.Username, username))
                            return true;
                }
                return false;
            }
			
			// Check if the user has the flags they need for this command.
            if (user.HasFlag(flags))
                return true;

            return false;
        }

        public string FormatForTagCheck(string Data)
        {
            // "#custom3" is stripped before "#custom", so it is removed whole instead of leaving a
            // "3" behind; for example "MyBot#USEast" becomes "mybot".
            return Data.ToLower().Replace("#uswest", null).Replace("#useast", null).Replace("#asia", null)
            .Replace("#europe", null).Replace("#lordaeron", null).Replace("#azeroth", null).Replace("#northrend", null)
            .Replace("#kalimdor", null).Replace("#custom3", null).Replace("#custom", null).Replace("*", null).Replace("%", " ");
        }

        public bool WildCardCheck(string Tag, string Data)
        {
            // Every '*' is removed from the pattern, including inner ones, and the rest is
            // compared with the name as stripped by FormatForTagCheck. For example, "*bot*"
            // matches "MyBot#Azeroth" because "mybot" contains "bot". A pattern with no '*' at
            // either end never matches.
            string Perm = Tag.ToLower(); // Wildcard
            string Check = FormatForTagCheck(Data); // User

            // Wildcard on both sides
            if (Perm.StartsWith("*") && Perm.EndsWith("*"))
            {
                Perm = Perm.Replace("*", null);	
                if (Check.Contains(Perm))	
                    return true;
            }
            // Wildcard at the front
            else if (Perm.StartsWith("*"))
            {
                Perm = Perm.Replace("*", null);
                if (Check.EndsWith(Perm))
                    return true;
            }
            // Wildcard at the back
            else if (Perm.EndsWith("*"))
            {
                Perm = Perm.Replace("*", null);
                if (Check.StartsWith(Perm))
                    return true;
            }
            else
                return false;

            return false;
        }

        public bool CanDoCommand(UserItem u, DbFlags flags, CommandLocation CL)
        {
            // Applies the same rules as the string overload to the name of the user behind the
            // item.
            if (CanDoCommand(u.User.Name, flags, CL))
                return true;
            return false;
        }
        #endregion

        private void PassMessage(string message)
        {
            try
            {
                // Raising the event with no subscribers throws, and that exception is discarded
                // here, as are any exceptions thrown by a handler.
                HandleDatabaseMessage(message);
            }
            catch { }
        }
        #endregion
    }

    #region UserItem
    // User Item
    public class DbUser
    {
        /// <summary>
        /// XmlSerializer calls this before filling the fields from the file, and Save adds one as a
        /// placeholder entry when a new file would otherwise be empty.
        /// </summary>
        public DbUser()
        {
            Username = @"Test@USEast";
            AddedBy = @"Test";
            TimeAdded = DateTime.Now;
            Flags = DbFlags.A | DbFlags.C | DbFlags.D;
        }

        public string Username;
        public string AddedBy;
        public DateTime TimeAdded;
        public DbFlags Flags;

        public bool HasFlag(DbFlags flags)
        {
            return DbFunctions.CompareFlags(this.Flags, flags);
        }
    }
    #endregion

    #region Functions
    public static class DbFunctions
    {
        /// <summary>
        /// Compares flags, returns true if userFlags has the allowedFlags
        /// </summary>
        public static bool CompareFlags(DbFlags userFlags, DbFlags allowedflags)
        {
            // Each comma-separated name in allowedflags.ToString() is parsed back to a flag. The
            // result is true as soon as userFlags holds every bit of any one of those flags, so
            // when the names are A and C, a user with only C passes.
            foreach (String str in allowedflags.ToString().Split(','))
            {
                DbFlags flag = (DbFlags)Enum.Parse(typeof(DbFlags), str.Trim());

                if ((userFlags & flag) == flag)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A single serializer is created once and shared by Load and Save.
        /// </summary>
        public static XmlSerializer slrDB = new XmlSerializer(typeof(DBUsers));
    }
    #endregion
}
