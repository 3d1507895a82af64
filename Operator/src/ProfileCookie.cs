/*
 * Bundles a numeric cookie with the requesting user, the command's location and a target username,
 * so they travel together.
 */
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;

namespace Operator {
    public class ProfileCookie : Cookie {
        public string Username { get; set; }
        /// <summary>
        /// The constructor doesn't set this, so it stays 0 until assigned.
        /// </summary>
        public int Clan { get; set; }
        public UserItem Requester { get; set; }
        public CommandLocation CommandLocation { get; set; }

        public ProfileCookie(int cookie, UserItem requester, CommandLocation commandlocation, string username) : base(cookie) {
            Requester = requester;
            CommandLocation = commandlocation;
            Username = username;
        }
    }
}
