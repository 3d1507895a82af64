using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;

namespace Operator
{
	/// <summary>
	/// This class contains the information used when we invite someone to the clan,
	/// invited is the name of the user being invited and inviter is the user who asked for it.
	/// </summary>
	public class ClanInviteCookie : Cookie
	{
		/// <summary>
		/// This says who they are trying to invite to a clan.
		/// </summary>
		public string Invited { get; protected set; }

		/// <summary>
		/// This says who was trying to invite the person to a clan.
		/// </summary>
		public UserItem Inviter { get; protected set; }

		/// <summary>
		/// This returns the CommandLocation, whether the command was sent by whisper or in channel.
		/// </summary>
		public CommandLocation CommandLocation { get; protected set; }

		/// <summary>
		/// This is the type of operation being stored, so we know what to do once wew have an answer.
		/// </summary>
		public override System.Type Type { get { return typeof(ClanInviteCookie); } }

		/// <summary>
		/// This creates a new ClanInviteCookie Object, invited is the name of the user being invited
		/// and inviter is the user who asked for the invite.
		/// </summary>
		public ClanInviteCookie(int cookieInt, string invited, UserItem inviter, CommandLocation CL): base(cookieInt)
		{
			// The name is kept as plain text because the person being invited may not be in the
			// channel, so there may be no UserItem for them.
			Invited = invited;
			// The whole UserItem is kept, not just a name, so the reply to the request can be
			// addressed to the person who asked for it.
			Inviter = inviter;
			// This is saved with the request so the answer can be sent back the same way the
			// command arrived, by whisper or in channel.
			CommandLocation = CL;
		}
	}

	/// <summary>
	/// This class contains the information used when we make someone's clan rank
	/// something other than what it was.
	/// This is sotored in the cookies database.
	/// </summary>
	public class ClanRankCookie : Cookie
	{
		/// <summary>
		/// This is who is trying to change someone's clan rank.
		/// </summary>
		public UserItem Requester { get; protected set; }

		/// <summary>
		/// This is who is having their clan rank changed.
		/// </summary>
		public string Requested { get; protected set; }

		/// <summary>
		/// This is what Requsted's clan rank will be changed to on success
		/// </summary>
		public ClanRanks NewRank { get; protected set; }

		/// <summary>
		/// This return where the command was sent from and where
		/// the response should go if not sent to the requester.
		/// </summary>
		public CommandLocation CommandLocation { get; set; }

		/// <summary>
		/// This is the type of operation being stored, so we know what to do once wew have an answer.
		/// </summary>
		public override System.Type Type { get { return typeof(ClanRankCookie); } }

		/// <summary>
		/// This creates a new ClanRankCookie.
		/// </summary>
		public ClanRankCookie(int cookie, UserItem requester, string requested, ClanRanks newrank, CommandLocation CL) : base(cookie)
		{
			// The affected member is stored by name only. The requester and the rank are stored as
			// objects.
			Requested = requested;
			Requester = requester;
			// Unlike Invited and Requested, CommandLocation has a public setter, so it can be
			// changed after the request is stored.
			CommandLocation = CL;
			// This is the rank asked for, not a rank that has been confirmed. It only takes effect
			// if the reply reports success.
			NewRank = newrank;
		}
	}

	/// <summary>
	/// This class contains the information used when we remove someone from the clan.
	/// This is sotored in the cookies database.
	/// </summary>
	public class ClanRemoveMemberCookie : Cookie
	{
		/// <summary>
		/// Who are we trying to remove from the clan.
		/// </summary>
		public string Username { get; protected set; }

		/// <summary>
		/// Who is trying to get this person removed.
		/// </summary>
		public UserItem Requester { get; set; }

		/// <summary>
		/// This return where the command was sent from and where
		/// the response should go if not sent to the requester.
		/// </summary>
		public CommandLocation CommandLocation { get; set; }

		/// <summary>
		/// This is ClanRemoveMemberCookie's constructor.
		/// </summary>
		public ClanRemoveMemberCookie(int cookie, UserItem requester, string username, CommandLocation commandlocation) : base(cookie)
		{
			// This class does not override Type, so Type returns whatever the base class property
			// holds.
			CommandLocation = commandlocation;
			Username = username;
			// Requester has a public setter here, while the removed member's name can only be set
			// from inside the class.
			Requester = requester;
		}
	}
}
