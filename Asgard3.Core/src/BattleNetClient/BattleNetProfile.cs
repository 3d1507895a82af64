/*
 * Holds one user's profile as returned for a profile request, filling fields from an ordered list
 * of key values according to the request type. Standard requests map the values by position to
 * age, sex, location and description. Logon requests convert three timestamps and a duration. The
 * raw integer timestamps are kept next to the converted dates. A second class pairs a chat event
 * id with the user item it concerns.
 */
using System;
using System.Collections.Generic;

namespace Asgard3.Core.BattleNetClient
{
    // BNET Profile
    public class BattleNetProfile
    {
        public string Username { get; set; }
        public BattleNetProfileRequestType ProfileType { get; set; }
        public bool ReadOnly { get; set; }
        public string Age { get; set; }
        public string Sex { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public DateTime AccountCreated { get; set; }
        public DateTime LastLogon { get; set; }
        public DateTime LastLogoff { get; set; }
        public TimeSpan TotalTimeLogged { get; set; }

        public int AccountCreatedRaw { get; set; }
        public int LastLogonRaw { get; set; }
        public int LastLogoffRaw { get; set; }

        public BattleNetProfile(string user, BattleNetProfileRequestType type, bool isreadonly, List<String> keys)
        {
            Username = user;
            ProfileType = type;
            ReadOnly = isreadonly;
            // The null check runs after Username, ProfileType and ReadOnly are assigned, and it
            // throws before any key is read.
            if (keys == null)
                throw new ArgumentNullException("keys");
			
            switch (type)
            {
                case BattleNetProfileRequestType.Standard:
                    // Three values mean no age was given, so each field shifts down one place; any
                    // other count leaves all four fields null.
                    switch (keys.Count)
                    {
                        case 3:
                            Sex = keys[0];
                            Location = keys[1];
                            Description = keys[2];
                            break;
                        case 4:
                            Age = keys[0];
                            Sex = keys[1];
                            Location = keys[2];
                            Description = keys[3];
                            break;
                    }
                    break;

                case BattleNetProfileRequestType.UserLogon:
                    // With fewer than four values the dates and the duration stay at their
                    // defaults. The fourth value is a count of seconds, so "3600" becomes one hour
                    // of TotalTimeLogged.
                    if (keys.Count < 4)
                        return;
					
                    // Account created
                    String[] split = keys[0].Split(' ');
                    // Only the first space-separated token of each timestamp value is converted.
                    // Convert.ToInt32 throws FormatException on non-numeric text, which ends
                    // construction.
                    if (String.IsNullOrEmpty(split[0]))
                        return;
                    AccountCreatedRaw = Convert.ToInt32(split[0]);
                    AccountCreated = ConnectionFunctions.FromBattleNetTime(AccountCreatedRaw);

                    //Last logon
                    split = keys[1].Split(' ');
                    LastLogonRaw = Convert.ToInt32(split[0]);
                    LastLogon = ConnectionFunctions.FromBattleNetTime(LastLogonRaw);

                    // Last Logoff
                    split = keys[2].Split(' ');
                    LastLogoffRaw = Convert.ToInt32(split[0]);
                    LastLogoff = ConnectionFunctions.FromBattleNetTime(LastLogoffRaw);

                    // Total Time Logged
                    TotalTimeLogged = TimeSpan.FromSeconds(Convert.ToDouble(keys[3]));
                    break;
            }
        }
    }

    // User Message Args
    public class BattleNetUserMessageArgs
    {
        public BattleNetUserMessageArgs(BattleNetChatEventID id, UserItem userItem)
        {
            this.UserItem = userItem;
            this.EventId = id;
        }

        public readonly BattleNetChatEventID EventId;
        public readonly UserItem UserItem;
    }
	
}
