/*
 * Holds one friend-list entry built from values already read from a message. The status and
 * location bytes become enums, and the product number becomes a text code.
 */
using System;

namespace Asgard3.Core.BattleNetClient
{
    public class BattleNetFriendUser
    {
        public BattleNetFriendUser(String username, byte status, byte location, int product, String info)
        {
            this.Name = username;
            // A byte with no matching enum member is kept as its raw value, since an enum cast
            // does not check it.
            this.Status = (BattleNetFriendsStatus)status;
            this.Location = (BattleNetFriendsLocation)location;

            // The product dword is turned into four characters and reversed to get the product
            // code.
            this.ProductID = ConnectionFunctions.ReverseString(ConnectionFunctions.DwordToString(product));
            this.LocationInformation = info;
        }

        public String Name;
        public BattleNetFriendsStatus Status;
        public BattleNetFriendsLocation Location;
        public String ProductID;
        public String LocationInformation;
    }
}
