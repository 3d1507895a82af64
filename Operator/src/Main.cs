/*
 * Runs channel moderation as a plugin for a Battle.net chat bot. Initialize reads saved toggles,
 * registers chat commands, takes over five clan and profile packet replies, and hooks chat events
 * and the client's timer; Unload removes the chat handler, the timer check and the commands.
 * Joins, user listings, flag updates, talk and timer ticks all pass users through HandleUser to
 * StandardCheck, which bans on the first rule that matches. Commands check their caller with
 * CanDoCommand. Clan and profile requests store a Cookie under a random id that travels in the
 * packet, so the matching Parse method can answer whoever asked. The in-memory Bans list is shared
 * by banning, unbanning, ban evasion and the ban count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Timers;
using MBNCSUtil;
using Asgard3.Core;
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Database;
using Asgard3.Core.Plugin;

namespace Operator {
	#region Class Main
	public class Main : IPlugin {
		/// <summary>
		/// Unformatted names banned through this plugin since Initialize created the list. It feeds
		/// ban evasion, wildcard unban and bancount, and it is not saved between loads.
		/// </summary>
		public List<String> Bans { get; set; }
		/// <summary>
		/// Requests still waiting for a reply, keyed by the random id written at the start of each
		/// clan or profile packet. Dictionary.Add throws if an id is already present.
		/// </summary>
		public Dictionary<Int32, Cookie> Cookies { get; set; }
		public Queue<UserItem> UserQueue { get; set; }
		public System.Threading.Timer QueueTimer { get; set; }
		public System.Threading.Thread QueueThread { get; set; }

		private List<String> LocalCommands { get; set; }
		public IHost Bot { get; set; }

		/// <summary>
		/// Toggle that lets StandardCheck apply the rules in PingBans. Each of the toggles below is
		/// loaded in Initialize and saved again whenever its command flips it.
		/// </summary>
		public Boolean PingBan { get; set; }
		public Boolean AutoModeration { get; set; }
		public Boolean BanEvasion { get; set; }
		/// <summary>
		/// Comma-separated ping rules made of an operator and a number, for example
		/// "&gt;300,&lt;5", parsed by IsPingBanned.
		/// </summary>
		public String PingBans { get; set; }
		public Boolean Lockdown { get; set; }
		public Boolean IpBan { get; set; }
		public Boolean SafeListClan { get; set; }
		public Boolean AlwaysWhisper { get; set; }

		/// <summary>
		/// Passes straight through to the client's channel user list, so reading or replacing it
		/// affects the client itself.
		/// </summary>
		public UserDatabase UserList
		{
			get
			{
				return this.Bot.Client.UserList;
			}
			set
			{
				this.Bot.Client.UserList = value;
			}
		}

		#region Unload
		/// <summary>
		/// Detaches the chat-event handler and the periodic channel check, and removes every
		/// command that AddCommand recorded, before the host unloads the plugin.
		/// </summary>
		public void Unload() {
			Bot.Client.HandleBattleNetChatEvents -= new BattleNetClient.DelegateHandleBattleNetChatEvents(ClientHandleBattleNetChatEvents);
			Bot.Client.MyTimer.Elapsed -= MyTimer_Elapsed;

			foreach(String command in LocalCommands)
				Bot.RemoveCommand(command);

			Bot.UnloadPlugin();
		}
		#endregion
		#region FirstTime
		/// <summary>
		/// Writes a default for every setting that Initialize reads. FirstTime is saved as false so
		/// that later loads skip this reset.
		/// </summary>
		private void FirstTime() {
			Bot.SaveSetting("FirstTime", false);
			Bot.SaveSetting("IpBan", false);
			Bot.SaveSetting("PingBan", false);
			Bot.SaveSetting("PingBans", "");
			Bot.SaveSetting("AutoModeration", false);
			Bot.SaveSetting("BanEvasion", false);
			Bot.SaveSetting("Lockdown", false);
			Bot.SaveSetting("SafeListClan", false);
		}
		#endregion

		#region HandleBanCount
		/// <summary>
		/// Counts only bans recorded in Bans, that is, bans made through this plugin since it was
		/// loaded.
		/// </summary>
		private void HandleBanCount(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			Respond(user, cl, "Ban Count: {0}", Bans.Count);
		}
		#endregion
		#region HandlePing
		private void HandlePing(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			var ping = new System.Net.NetworkInformation.Ping();
			try {
				// Pings the configured Battle.net server with a 250 ms timeout. The reply's status
				// is part of the message, so a timeout is reported as well as a success.
				PingReply reply = ping.Send(Bot.Client.Settings.bnet_server, 250);
				switch (reply.Status) {
					default:
						Respond(user, cl, "Ping {2} to {0}, RTT: {1} ms", reply.Address.ToString(), reply.RoundtripTime, reply.Status);
						break;
				}
			} catch (Exception) {
				Respond(user, cl, "Ping failed for: {0}" , Bot.Client.Settings.bnet_server);
			}
		}
		#endregion
		#region HandleClanRemove
		/// <summary>
		/// Clan commands run only while logged on with a Warcraft III client. An empty target gets
		/// an error instead of a request.
		/// </summary>
		private void HandleClanRemove(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			if (Bot.Client.Settings.client == BattleNetGame.W3XP ||
				Bot.Client.Settings.client == BattleNetGame.WAR3) {
					if (!String.IsNullOrEmpty(message)) {
						RemoveClanMember(user, message, cl);
						return;
					}
					Respond(user, "Failed to specify a user.", cl);				
			}
			else {
				Respond(user, "I am not currently logged on warcraft 3.", cl);
			}
		}	
		#endregion
		#region HandleSetRank
		/// <summary>
		/// Expects "name rank". Only peon, grunt and shaman are accepted, in any case. A message
		/// with no space gets no reply at all.
		/// </summary>
		private void HandleSetRank(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			if (Bot.Client.Settings.client == BattleNetGame.W3XP ||
				Bot.Client.Settings.client == BattleNetGame.WAR3) {
				if (message.Contains(" ")) {
					String[] data = message.Split(' ');
					if (data.Length > 1) {
						// Packet layout: cookie id, then the target name as a C string, then the
						// rank byte. The packet goes out only after the rank has been checked.
						DataBuffer buffer = new DataBuffer();
						Int32 number = Functions.RandomNumber(0, 99999999);
						buffer.InsertInt32(number);
						buffer.InsertCString(data[0]);
						ClanRanks Rank = ClanRanks.None;
						switch (data[1].ToLower()) {
							case "peon": Rank = ClanRanks.Peon; break;
							case "grunt": Rank = ClanRanks.Grunt; break;
							case "shaman": Rank = ClanRanks.Shaman; break;
						}
						if (Rank != ClanRanks.None) {
							buffer.InsertByte((byte)Rank);
							// The cookie is stored before the packet is sent so that
							// ParseClanRankChange can find the requester when the reply comes
							// back.
							Cookies.Add(number, new ClanRankCookie(number, user, data[0], Rank, cl));
							Bot.Client.SendBnetPacket(BattleNetPacketID.SID_CLANRANKCHANGE, buffer);
							Respond(user, cl, "Requesting rank change for {0}.", data[0]);
							return;
						}
						Respond(user, "Error invalid rank specified.", cl);
					}
				}
			} else {
				Respond(user, "I am not currently logged on warcraft 3.", cl);
			}
		}
		#endregion
		#region RemoveClanMember
		/// <summary>
		/// Sends a cookie id and the target name. ParseRemoveMember reports the server's result to
		/// the requester using the same id.
		/// </summary>
		private void RemoveClanMember(UserItem user, string username, CommandLocation CL) {
			DataBuffer buffer = new DataBuffer();
			Int32 number = Functions.RandomNumber(0, 99999999);
			buffer.InsertInt32(number);
			buffer.InsertCString(username);
			Cookies.Add(number, new ClanRemoveMemberCookie(number, user, username, CL));
			Respond(user, CL, "Attempting to remove {0} from the clan.", username);
			Bot.Client.SendBnetPacket(BattleNetPacketID.SID_CLANREMOVEMEMBER, buffer);
		}
		#endregion
		#region ExpireCookies
		/// <summary>
		/// Cookies older than 45 seconds are dropped so unanswered requests do not pile up.
		/// A copy of the values is enumerated, since removing from Cookies while enumerating it throws.
		/// </summary>
		private void ExpireCookies(object sender, ElapsedEventArgs e) {
			foreach (Cookie cookie in Cookies.Values.ToList()) {
				if (cookie.Time.Seconds > 45) {
					cookie.Remove(this);
				}
			}
		}
		#endregion
		#region ParseRemoveMember
		/// <summary>
		/// Each reply starts with the cookie id, followed by a result byte that is cast to the enum
		/// and reported by name. Ids not in Cookies are ignored.
		/// </summary>
		private void ParseRemoveMember(DataReader dr) {
			Int32 cookieId = dr.ReadInt32();
			ClanRemoveMemberResponseResult result = (ClanRemoveMemberResponseResult)dr.ReadByte();
			if(this.Cookies.ContainsKey(cookieId)) {
				ClanRemoveMemberCookie cook = ((ClanRemoveMemberCookie)this.Cookies[cookieId]);
				this.Respond(cook.Requester, cook.CommandLocation, "Remove Clan Member {0} has {1}.", cook.Username, result);					
				this.Cookies.Remove(cookieId);
			}
		}
		#endregion
		#region ParseInvite
		/// <summary>
		/// Works the same way as ParseRemoveMember: an unknown cookie id is ignored, and a known
		/// one is answered once and then removed.
		/// </summary>
		private void ParseInvite(DataReader dr) {
			Int32 cookieId = dr.ReadInt32();
			ClanInviteResponseResult result = (ClanInviteResponseResult)dr.ReadByte();
			if(this.Cookies.ContainsKey(cookieId)) {
				ClanInviteCookie cook = ((ClanInviteCookie)this.Cookies[cookieId]);
				this.Respond(cook.Inviter, cook.CommandLocation, "Clan invite response: {0}, regarding: {1}.", result, cook.Invited);					
				this.Cookies.Remove(cookieId);
			}
		}
		#endregion
		#region ParseMemberInfo
		/// <summary>
		/// Second step of the member-info lookup. ParseProfile forwards the same cookie id and
		/// leaves the cookie in Cookies, so the indexer here expects the id to be present.
		/// </summary>
		private void ParseMemberInfo(DataReader dr) {
			Int32 cookieId = dr.ReadInt32();
			ProfileCookie cook = ((ProfileCookie)this.Cookies[cookieId]);
			// A nonzero status byte means the member lookup failed. It is reported as "not in a
			// clan" and the request ends there.
			if (dr.ReadByte() != 0) {
				Respond(cook.Requester, cook.CommandLocation, "{0} is not in a clan.", cook.Username);
				this.Cookies.Remove(cookieId);
				return;
			}
			String clanName = dr.ReadCString();
			ClanRanks clanRank = (ClanRanks)dr.ReadByte();
			// The join time arrives as a 64-bit Windows FILETIME, which is converted to UTC.
			DateTime joinDate = DateTime.FromFileTimeUtc(dr.ReadInt64());
			// Writes the clan dword that ParseProfile saved into a buffer and reads it back as a
			// dword string, which turns the number into its text tag for the reply.
			DataBuffer sendBuff = new DataBuffer();
			sendBuff.InsertInt32(cook.Clan);
			DataReader backRead = new DataReader(sendBuff.GetData());
			String clanTag = backRead.ReadDwordString(0);
			Respond(cook.Requester, cook.CommandLocation, "{0} is in Clan {1} ({2}) with the rank of {3} and joined on {4} {5}", cook.Username, clanTag, clanName, clanRank, joinDate.ToLongDateString(), joinDate.ToLongTimeString());
			this.Cookies.Remove(cookieId);
		}
		#endregion
		#region ParseProfile
		/// <summary>
		/// First step of the member-info lookup. A nonzero status or a zero clan dword ends the
		/// request here; otherwise the clan goes on to the member-information request.
		/// </summary>
		private void ParseProfile(DataReader dr) {
			Int32 cookieId = dr.ReadInt32();		
			ProfileCookie cook = ((ProfileCookie)this.Cookies[cookieId]);
			if (dr.ReadByte() != 0) {
				Respond(cook.Requester, cook.CommandLocation, "Request failed for {0}.", cook.Username);
				this.Cookies.Remove(cookieId);
				return;
			}
			// The two strings are read only to move the reader forward to the clan dword.
			String realName = dr.ReadCString();
			String descriptor = dr.ReadCString();
			Int32 clan = dr.ReadInt32();
			if (clan == 0) {
				Respond(cook.Requester, cook.CommandLocation, "{0} is not in a clan.", cook.Username);
				this.Cookies.Remove(cookieId);
				return;
			}
			// The clan is kept on the cookie because ParseMemberInfo needs it to print the tag.
			cook.Clan = clan;
			DataBuffer buffer = new DataBuffer();
			// The same cookie id is reused and the cookie stays in Cookies, which ties the second
			// reply to the original requester.
			buffer.InsertInt32(cookieId);
			buffer.InsertInt32(clan);
			buffer.InsertCString(cook.Username);
			Bot.Client.SendBnetPacket(BattleNetPacketID.SID_CLANMEMBERINFORMATION, buffer);																									
		}		
		#endregion		
		#region SendProfile
		private void SendProfile(String username, UserItem user, CommandLocation CL) {
			DataBuffer buffer = new DataBuffer();
			// A new Random is seeded from the current ticks. If the id is already in Cookies,
			// Cookies.Add throws before the packet is sent.
			Int32 number = new Random((Int32)DateTime.Now.Ticks).Next(0, 999999999);
			buffer.InsertInt32(number);
			buffer.InsertCString(username);
			Cookies.Add(number, new ProfileCookie(number, user, CL, username));
			Bot.Client.SendBnetPacket(BattleNetPacketID.SID_PROFILE, buffer);									
		}
		#endregion		
		#region ParseClanRankChange
		/// <summary>
		/// An id that is not in Cookies ends the method before the cast, so stray replies are
		/// dropped.
		/// </summary>
		private void ParseClanRankChange(DataReader dr) {
			Int32 cookie = dr.ReadInt32();
			ClanRankResponseResult response = (ClanRankResponseResult)dr.ReadByte();
			if (!Cookies.ContainsKey(cookie)) return;
			ClanRankCookie cook = ((ClanRankCookie)this.Cookies[cookie]);
			this.Respond(cook.Requester, cook.CommandLocation, "Clan rank change for {1} by {0} to rank {2}, Response: {3}", cook.Requester.User.Name, cook.Requested, cook.NewRank, response);					
			Cookies.Remove(cookie);
		}
		#endregion
		#region AddCommand
		/// <summary>
		/// Every registered name is also kept in LocalCommands, which is what lets Unload remove
		/// exactly these commands.
		/// </summary>
		private void AddCommand(String command, DbFlags flags, ParseCommand commandCallback) {
			Bot.AddCommand(command, flags, commandCallback);
			LocalCommands.Add(command);
		}
		#endregion
		#region CanDoCommand
		/// <summary>
		/// In-bot and forced calls are always allowed. A user with an exact database entry is
		/// judged only by HasFlag. Users without one are tried against wildcard entries and then
		/// the clan safelist.
		/// </summary>
		private Boolean CanDoCommand(String username, DbFlags flags, CommandLocation CL) {
			if (CL == CommandLocation.InBot || CL == CommandLocation.Force)
				return true;
			DbUser user;
			if(( user = Bot.UserDatabase.FindUser(username)) == null) {
				// flags.ToString() gives something like "OwnerAccess, Program". With spaces
				// removed and split on commas, each flag name is looked up separately, and any
				// wildcard entry holding that flag that matches the name grants access.
				if ((from flag in flags.ToString().Replace(" ", null).Split(',')
				     from u in Bot.UserDatabase.FindUsersByFlag(Bot.UserDatabase.StringToFlags(flag))
				     where u.Username.Contains("*")
				     select u).Any(u => WildCardCheck(u.Username, username))) {
				    	return true;
				}
				// A member of the bot's clan list, matched by name in any case, passes only when
				// SafeListClan is on and CompareFlags pairs Sanctuary with the requested flags.
				if (Bot.Client.ClanList != null && Bot.Client.ClanList.Count > 0 && SafeListClan && Bot.Client.ClanList.Where(c => c.Name.ToLower() == username.ToLower()).Any() && DbFunctions.CompareFlags(DbFlags.Sanctuary, flags)) {
				    return true;
				}
				return false;
			}
			return user.HasFlag(flags);
		}
		/// <summary>
		/// Convenience overload that checks the chat user's name.
		/// </summary>
		private Boolean CanDoCommand(UserItem u, DbFlags flags, CommandLocation CL) {
			return CanDoCommand(u.User.Name, flags, CL);
		}
		#endregion
		#region HandleMemberInfo
		private void HandleMemberInfo(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			if (Bot.Client.Settings.client == BattleNetGame.W3XP ||
				Bot.Client.Settings.client == BattleNetGame.WAR3) {
					// The whole message is taken as the account name. Replies come back through
					// ParseProfile and then ParseMemberInfo.
					SendProfile(message, user, cl);
			} else {
				Respond(user, "I am not currently logged on warcraft 3.", cl);
			}
		}
		#endregion
		#region HandleSafeListClan
		private void HandleSafeListClan(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			// Flips the setting and saves it at once, so it survives a reload. The toggle commands
			// further down follow the same pattern.
			this.SafeListClan = !this.SafeListClan ;
			Bot.SaveSetting("SafeListClan", SafeListClan);
			Respond(user, String.Format("Safe List Clan: {0}", SafeListClan), cl);
		}
		#endregion
		#region HandleCommands
		private void HandleCommands(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			// Checks every command registered with the host, including ones from other plugins,
			// against this caller, so only usable commands are listed.
			List<String> commands = Bot.CommandDictionary.Keys.Where(s => CanDoCommand(user, this.Bot.CommandFlags[s], cl)).ToList();
			this.ShowCommands(user, cl, commands);
		}
		#endregion
		#region HandleSysInfo
		private void HandleSysInfo(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			TimeSpan up;
			RamStatistics ram;
			// Off Linux the figures come from SysInfo. On Linux they come from system tools and
			// /proc files.
			if (!ConnectionFunctions.IsLinux()) {
				up = SysInfo.GetSystemUpTime();
				Respond(user, cl, "Computer Uptime - {0}", up.ToReadableString());
				Respond(user, cl, "OS - {0} {1}", SysInfo.GetOperatingSystemName(), SysInfo.GetOperatingSystemArchitecture());
				Respond(user, cl, "CPU - {0} @ {1} MHz", SysInfo.GetProcessorName(), SysInfo.GetProcessorSpeed());
				ram = SysInfo.GetRamInformation();
				Respond(user, cl, "Ram - Total: {0}, Free {1}, Used {2}, Usage {3}%", ram.Total, ram.Free, ram.Used, ram.Usage);
				Respond(user, cl, "{0}", SysInfo.GetTotalDriveSpaceInformation());
				Respond(user, cl, "Video - {0}", SysInfo.GetVideoInformation());
			} else {
				System.Diagnostics.Process p = new System.Diagnostics.Process();
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.RedirectStandardOutput = true;
				p.StartInfo.FileName = "lsb_release";
				p.StartInfo.Arguments = "-d";
				p.Start();
				String output = p.StandardOutput.ReadToEnd().Trim();
				// lsb_release -d prints "Description:" followed by the text. Splitting into at
				// most two parts keeps any later colons in the value.
				if (output.Contains(":"))
					output = output.Split(":".ToCharArray(), 2)[1].Trim();
				Respond(user, cl, "OS - {0}", output);
				String[] runInfo = File.ReadAllLines("/proc/cpuinfo");
				// When several lines say "model name", one per core, the last one is kept.
				foreach (String replyData in runInfo) {
					if (replyData.ToLower().Contains("model name"))
						output = replyData;
				}
				if (output.Contains(":"))
					output = output.Split(":".ToCharArray(), 2)[1].Trim();
				Respond(user, cl, "CPU - {0}", output);
				p = new System.Diagnostics.Process();
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.RedirectStandardOutput = true;
				p.StartInfo.FileName = "head";
				// The first line of /proc/meminfo is the total memory line, so only its value is
				// reported.
				p.StartInfo.Arguments = "-1 /proc/meminfo";
				p.Start();
				output = p.StandardOutput.ReadToEnd().Trim();
				if (output.Contains(":"))
					output = output.Split(":".ToCharArray(), 2)[1].Trim();
				Respond(user, cl, "Memory - {0}", output);
				p = new System.Diagnostics.Process();
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.RedirectStandardOutput = true;
				p.StartInfo.FileName = "lspci";
				p.StartInfo.Arguments = "";
				p.Start();
				output = p.StandardOutput.ReadToEnd().Trim();
				runInfo = output.Split(Environment.NewLine.ToCharArray());
				output = "";
				// The last lspci line that mentions VGA is used. Its final colon-separated segment
				// is the device description, and without such a line no video reply is sent.
				foreach (String replyData in runInfo) {
					if (replyData.ToLower().Contains("vga"))
						output = replyData;
				}
				if (output.Contains(":")) {
					String[] dataSplit = output.Split(":".ToCharArray());
					if (dataSplit.Length > 0) {
						output = dataSplit[(dataSplit.Length - 1)].Trim();
					} else {
						return;
					}
					
				} else {
					return;
				}
				Respond(user, cl, "Video Card - {0}", output);
			}
		}
		#endregion
		#region HandleUptime
		private void HandleUptime(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			// On Linux, uptime -p gives readable text. A failure is written to the bot's chat in
			// red, and the bot and connection uptimes are still reported.
			if (ConnectionFunctions.IsLinux()) {
				try {
					System.Diagnostics.Process prc = new System.Diagnostics.Process();
					prc.StartInfo.UseShellExecute = false;
					prc.StartInfo.RedirectStandardOutput = true;
					prc.StartInfo.FileName = "uptime";
					prc.StartInfo.Arguments = "-p";
					prc.Start();
					String uptime = prc.StandardOutput.ReadToEnd().Trim();
					Respond(user, cl, "Computer Uptime - {0}", uptime);
				} catch (Exception e) {
					Bot.AddChat(Color.Red, e.Message);
					Bot.AddChat(Color.Red, e.StackTrace);
				}
			} else {
				TimeSpan up = SysInfo.GetSystemUpTime();
				Respond(user, cl, "Computer Uptime - {0}", up.ToReadableString());
			}
			// Bot uptime is measured from Functions.BotUptime and connection uptime from the
			// client's ConnectedTime. Both are formatted by ToReadableString.
			Respond(user, cl, "Bot Uptime - {0}", new TimeSpan(DateTime.Now.Ticks - Functions.BotUptime.Ticks).ToReadableString());
			if (Bot.Client.IsConnected) {
				Respond(user, cl, "Connection Uptime - {0}", new TimeSpan(DateTime.Now.Ticks - Bot.Client.ConnectedTime.Ticks).ToReadableString());
			} else {
				Respond(user, cl, "Connection Uptime - Client not connected.");
			}
		}
		#endregion
		#region HandleClanInvite
		private void HandleClanInvite(String command, UserItem user, String message, CommandLocation cl) {
			// An empty invite returns before the permission check, so the caller gets no reply.
			if (String.IsNullOrEmpty(message)) return;
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			if (Bot.Client.Settings.client == BattleNetGame.W3XP ||
				Bot.Client.Settings.client == BattleNetGame.WAR3) {
				// The packet carries a cookie id and the invited name. ParseInvite answers the
				// inviter when the server replies.
				Int32 number = new Random((Int32)DateTime.Now.Ticks).Next(0, 999999999);
				DataBuffer buffer = new DataBuffer();
				buffer.InsertInt32(number);
				buffer.InsertCString(message);
				Cookies.Add(number, new ClanInviteCookie(number, message, user, cl));
				Bot.Client.SendBnetPacket(BattleNetPacketID.SID_CLANINVITATION, buffer);
				Respond(user, cl, "Invite sent: {0}", message);
			} else {
				Respond(user, "I am currently not logged on warcraft 3.", cl);
			}
			return;
		}
		#endregion
		#region HandleCheckChannel
		private void HandleCheckChannel(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			// Runs StandardCheck on everyone in the channel now, the same pass the timer makes on
			// each tick.
			foreach (UserItem user2 in Bot.Client.UserList.UsersInChannel) {
				HandleUser(user2);
			}
		}
		#endregion
		#region HandleDesignate
		private void HandleDesignate(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			// Diablo II clients need a star before account names, so the star is added to the
			// target.
			if (this.Bot.Client.Settings.client == BattleNetGame.D2DV ||
			    this.Bot.Client.Settings.client == BattleNetGame.D2XP)
				Bot.Client.EnqueueMessage("/designate *" + message);
			else
				Bot.Client.EnqueueMessage("/designate " + message);
			// The rejoin follows the designation, so the bot leaves and comes back and the
			// designated user can take over.
			Bot.Client.EnqueueMessage("/rejoin");
		}
		#endregion
		#region HandleRejoin
		private void HandleRejoin(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			Bot.Client.EnqueueMessage("/rejoin");
		}
		#endregion
		#region HandleKickBan
		private void HandleKickBan(String command, UserItem user, String message, CommandLocation cl) {
			// The short aliases k and b are sent as the server's /kick and /ban.
			command = command == "K" ? "KICK" : command == "B" ? "BAN" : command;
			// Access here depends on the caller's own database entry, not on the command's flags.
			// Callers without an exact entry, or without owner or junior-operator rights, get no
			// reply.
			if (String.IsNullOrEmpty(message)) return;
			// The first word is the target and the rest is the reason. A one-word message gives a
			// null reason, for example "ban foo" becomes target "foo" with no reason.
			String[] parts = message.Split(" ".ToCharArray(), 2);
			if (parts.Length != 2)
				parts = new[] { message, null };
			if (cl == CommandLocation.InBot) {
				// DbFlags.All as the protected set means nobody is shielded when the command comes
				// from inside the bot.
				DoKickBan(user, command, parts[0], parts[1], DbFlags.All, cl);
			} else {
				DbUser caller = this.Bot.UserDatabase.FindUser(user.User.Name);
				if (caller == null)
					return;
				// Owners cannot act on owners. Junior operators also cannot act on users with
				// Sanctuary.
				if (caller.HasFlag(DbFlags.OwnerAccess))
					DoKickBan(user, command, parts[0], parts[1], DbFlags.OwnerAccess, cl);
				else if (caller.HasFlag(DbFlags.JuniorOperator))
					DoKickBan(user, command, parts[0], parts[1], DbFlags.OwnerAccess | DbFlags.Sanctuary, cl);
			}
		}
		private void DoKickBan(UserItem u, String command, String username, String message, DbFlags disallowed, CommandLocation cl) {
			// Names longer than 26 characters are refused before anything is sent.
			if (username.Length > 26) {
				Respond(u, "Error invalid username length.", cl);
				return;
			}
			// A wildcard is expanded against a copy of the users now in the channel (a kick removes
			// one from it). Each match is kicked or banned by its own name, and protected users are
			// silently left out.
			if (username.Contains("*")) {
				foreach (UserItem user in this.Bot.Client.UserList.UsersInChannel.ToList()) {
					// With a protected set, a channel user who would pass CanDoCommand for those
					// flags is skipped. Each other match is handled by a recursive call with its
					// own name, which takes the plain-name path.
					if (WildCardCheck(username, user.User.UnformattedName) && (disallowed == DbFlags.All || !CanDoCommand(user.User.UnformattedName, disallowed, cl)))
						DoKickBan(u, command, user.User.UnformattedName, message, disallowed, cl);
				}
				return;
			}
			// Commas, percent signs, quotes and stars are stripped from the formatted name before
			// it is placed in the outgoing chat command. The ban list keeps the name as given.
			String name = username;
			username = Bot.UserDatabase.FormatUserName(username);
			username = username.Replace(",", null);
			username = username.Replace("%", null);
			username = username.Replace("\"", null);
			username = username.Replace("*", null);
			if (disallowed != DbFlags.All) {
				// The cleaned name is checked against the protected flags, for example an owner
				// named by a junior operator, and the action is refused.
				if (CanDoCommand(username, disallowed, cl)) {
					Respond(u, "Access Denied!", cl);
					return;
				}
			}
			// An IP ban first puts the name on the ignore list and then continues as a normal BAN.
			if (command == "IP" || command == "IPBAN") {
				if (Bot.Client.Settings.client == BattleNetGame.D2DV ||
					Bot.Client.Settings.client == BattleNetGame.D2XP)
					Bot.Client.EnqueueMessage("/ignore *" + username);
				else
					Bot.Client.EnqueueMessage("/ignore " + username);
				command = "BAN";
			}
			// A null reason becomes empty in the string join, so the chat line ends with a space.
			// Diablo II targets again get a leading star.
			if (Bot.Client.Settings.client == BattleNetGame.D2DV ||
				Bot.Client.Settings.client == BattleNetGame.D2XP)
				Bot.Client.EnqueueMessage("/" + command + " *" + username + " " + message);
			else
				Bot.Client.EnqueueMessage("/" + command + " " + username + " " + message);
			if (command == "BAN")
				Bans.Add(name);
		}
		#endregion
		#region HandleUnBan
		private void HandleUnban(String command, UserItem user, String message, CommandLocation cl) {
			try {
				if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
				if (String.IsNullOrEmpty(message)) return;
				if (message.Contains("*")) {
					// A pattern is matched against a copy of Bans, because every recursive call
					// removes a name from the list. Each match is unbanned one at a time by name.
					foreach (String tempBan in Bans.Where(s => WildCardCheck(message, s)).ToList()) {
						HandleUnban(command, user, tempBan, cl);
					}
					return;
				}
				if (Bot.Client.Settings.client == BattleNetGame.D2DV ||
					Bot.Client.Settings.client == BattleNetGame.D2XP)
					Bot.Client.EnqueueMessage("/unban *" + message);
				else
					Bot.Client.EnqueueMessage("/unban " + message);
				// The unbanned user, when in the channel, is no longer filtered.
				UserItem userTemp = Bot.Client.UserList.Find(message);
				if (userTemp != null)
					userTemp.IsFiltered = false;
				lock (Bans) {
					Bans.Remove(message);
				}
			} catch { }
		}
		#endregion
		#region HandleFindByFlag
		private void HandleFindByFlag(String command, UserItem user, String message, CommandLocation cl) {
			if (!CanDoCommand(user, Bot.CommandFlags[command], cl)) return;
			ShowTempDb(user, Bot.UserDatabase.FindUsersByFlag(Bot.UserDatabase.StringToFlags(message)), message, cl);
		}
		#endregion
		#region HandleSet
		private void HandleSet(String command, UserItem user, String message, CommandLocation cl) {
			// Expects exactly "name flags". Any other count of space-separated parts is rejected.
			String[] parts = message.Split(" ".ToCharArray());
			if (cl == CommandLocation.InBot) {
				if (parts.Length != 2) {
					Respond(user, "Error invalid arguments supplied.", cl);
					return;
				}
				// From inside the bot, a locally built user item acts as the requester, so its
				// name is saved as the adder and no flags are protected.
				SetAccess(new UserItem(new BattleNetFormatUser("Asgard 3", 0, BattleNetUserFlags.Battle_net_Administrator, new Byte[] {})), cl, parts[0], Bot.UserDatabase.StringToFlags(parts[1]), DbFlags.All);
			} else {
				// A caller with no exact entry must still reach a staff flag through wildcard or
				// safelist matching. The tiers below then choose which flags they may not touch or
				// hand out.
				if (Bot.UserDatabase.FindUser(user.User.Name) == null && !CanDoCommand(user, DbFlags.OwnerAccess | DbFlags.OperatorAccess | DbFlags.JuniorOperator, cl))
					return;
				if (parts.Length != 2) {
					Respond(user, "Error invalid arguments supplied.", cl);
					return;
				}
				if (CanDoCommand(user, DbFlags.OwnerAccess, cl))
					SetAccess(user, cl, parts[0], Bot.UserDatabase.StringToFlags(parts[1]), DbFlags.All);
				else if (CanDoCommand(user, DbFlags.OperatorAccess, cl))
					SetAccess(user, cl, parts[0], Bot.UserDatabase.StringToFlags(parts[1]), DbFlags.PrefixAccess | DbFlags.AutoOp | DbFlags.DesignateAccess | DbFlags.OwnerAccess | DbFlags.Administrator | DbFlags.OperatorAccess);
				else if (CanDoCommand(user, DbFlags.JuniorOperator, cl))
					SetAccess(user, cl, parts[0], Bot.UserDatabase.StringToFlags(parts[1]), DbFlags.PrefixAccess | DbFlags.AutoOp | DbFlags.DesignateAccess | DbFlags.Sanctuary | DbFlags.CommandExploit | DbFlags.JuniorOperator | DbFlags.OwnerAccess | DbFlags.Administrator | DbFlags.CommandAccess | DbFlags.OperatorAccess | DbFlags.Program);
			}
		}
		/// <summary>
		/// Refuses when the target already holds a disallowed flag or when the new flags include
		/// one. A None value deletes the entry; otherwise the entry is added or updated. The
		/// database is saved after every change.
		/// </summary>
		private void SetAccess(UserItem user, CommandLocation cl, String username, DbFlags flags, DbFlags disallowed) {
			DbUser existing = Bot.UserDatabase.FindUser(username);
			if (Bot.UserDatabase.CanUser(username, disallowed)) {
				Respond(user, "Access Denied!", cl);
				return;
			}
			if (DbFunctions.CompareFlags(flags, disallowed)) {
				Respond(user, "Access Denied!", cl);
				return;
			}
			if (flags == DbFlags.None) {
				if (existing != null)
					Bot.UserDatabase.RemoveUser(username);
			} else {
				if (existing == null) {
					Bot.UserDatabase.AddUser(username, user.User.Name, flags);
				} else {
					Bot.UserDatabase.UpdateUser(username, flags);
				}
			}
			// Flags are printed with the ", " separators removed, so OwnerAccess plus Sanctuary
			// appears as "OwnerAccessSanctuary".
			Respond(user, "User " + username + " flags have been set to " + flags.ToString().Replace(", ", null), cl);
			Bot.UserDatabase.Save();
		}
		#endregion
		#region HandleWhoami
		private void HandleWhoami(String command, UserItem u, String message, CommandLocation from) {
			// With no argument the caller looks up their own entry. If there is no exact match,
			// wildcard entries that do not carry Banned or UserBan are tried, and the last match
			// wins.
			if (message == null) {
				if (from == CommandLocation.InBot) return;
				DbUser user2 = Bot.UserDatabase.FindUser(u.User.Name);
				if (user2 == null)
					foreach (DbUser user in Bot.UserDatabase.Users) {
						if (user.Username.Contains("*") && !DbFunctions.CompareFlags(user.Flags ,DbFlags.Banned | DbFlags.UserBan) && WildCardCheck(user.Username, u.User.Name))
							user2 = user;
					}
				if (user2 == null)
					return;
				Respond(u, String.Format("{4} has the flags of {0} and was added on {2} at {1} by {3}.", user2.Flags.ToString().Replace(", ", null), user2.TimeAdded.ToLongTimeString(), user2.TimeAdded.ToLongDateString(), user2.AddedBy, user2.Username), from);
			} else {
				if (from != CommandLocation.InBot) {
					// Looking up someone else needs owner or command access, except from inside
					// the bot.
					if (!CanDoCommand(u, DbFlags.OwnerAccess | DbFlags.CommandAccess, from)) return;
				}
				DbUser user = Bot.UserDatabase.FindUser(message);
				if (user == null) {
					// A pattern lists every database entry it matches. A plain name is tried
					// against the stored wildcard entries instead, and the last match wins.
					if (message.Contains("*")) {
						List<DbUser> tempDb = Bot.UserDatabase.Users.Where(user2 => WildCardCheck(message, user2.Username)).ToList();
						this.ShowTempDb(u, tempDb, message, from);
						return;
					} else {
						foreach (DbUser temp in Bot.UserDatabase.Users.Where(user2 => user2.Username.Contains("*")).Where(user2 => WildCardCheck(user2.Username, message))) {
							user = temp;
						}
					}
				}
				if (user == null) {
					Respond(u, message + " not found.", from);
					return;
				}
				Respond(u, String.Format("{4} has the flags of {0} and was added on {2} at {1} by {3}.", user.Flags.ToString().Replace(", ", null), user.TimeAdded.ToLongTimeString(), user.TimeAdded.ToLongDateString(), user.AddedBy, user.Username), from);
			}
		}
		/// <summary>
		/// Lists at most five users per line, each as name:flags. Every line starts with "Users: ".
		/// For seven users, the first line holds five and the second holds two, with the trailing
		/// ", " cut off. The list passed in ends up empty.
		/// </summary>
		private void ShowTempDb(UserItem u, List<DbUser> tempDb, String message, CommandLocation cl) {
			if (tempDb.Count == 0) {
				Respond(u, message + " not found.", cl);
				return;
			}
			Respond(u, String.Format("Found {0} user(s)", tempDb.Count), cl);
			Int32 count = 1;
			String users = null;
			while (tempDb.Count > 0) {
				if (count == 1) {
					users = "Users: " + users + tempDb[0].Username + ":" + tempDb[0].Flags.ToString().Replace(", ", null) + ", ";
					count++;
				} else if (count > 1 && count < 5) {
					users = users + tempDb[0].Username + ":" + tempDb[0].Flags.ToString().Replace(", ", null) + ", ";
					count++;
				} else if (count == 5) {
					users = users + tempDb[0].Username + ":" + tempDb[0].Flags.ToString().Replace(", ", null);
					Respond(u, users, cl);
					users = "";
					count = 1;
				}
				tempDb.RemoveAt(0);
			}
			if (!String.IsNullOrEmpty(users))
				Respond(u, users.Substring(0, users.Length - 2), cl);
		}
		#endregion
		#region HandleBanEvasion
		private void HandleBanEvasion(String command, UserItem u, String message, CommandLocation from) {
			if (!CanDoCommand(u, Bot.CommandFlags[command], from)) return;
			this.BanEvasion = !this.BanEvasion;
			Bot.SaveSetting("BanEvasion", BanEvasion);
			Respond(u, String.Format("Ban Evasion: {0}", BanEvasion), from);
		}
		#endregion
		#region HandleLockdown
		private void HandleLockdown(String command, UserItem u, String message, CommandLocation from) {
			if (!CanDoCommand(u, Bot.CommandFlags[command], from)) return;
			this.Lockdown = !this.Lockdown;
			Bot.SaveSetting("Lockdown", Lockdown);
			Respond(u, String.Format("Lockdown: {0}", Lockdown), from);
		}
		#endregion
		#region HandleAutomod
		private void HandleAutomod(String command, UserItem u, String message, CommandLocation from) {
			if (!CanDoCommand(u, Bot.CommandFlags[command], from)) return;
			this.AutoModeration = !this.AutoModeration;
			Bot.SaveSetting("AutoModeration", AutoModeration);
			Respond(u, String.Format("Auto Moderation: {0}", AutoModeration), from);
		}
		#endregion
		#region HandleIpBan
		/// <summary>
		/// With an argument this is an IP ban, handed to HandleKickBan, which checks permissions in
		/// its own way. Without one it flips the IpBan toggle.
		/// </summary>
		private void HandleIpBan(String command, UserItem u, String message, CommandLocation from) {
			if (message != null) {
				HandleKickBan(command, u, message, from);
				return;
			}
			if (!CanDoCommand(u, Bot.CommandFlags[command], from)) return;
			this.IpBan = !this.IpBan;
			Bot.SaveSetting("IpBan", IpBan);
			Respond(u, String.Format("IpBan: {0}", IpBan), from);
		}
		#endregion
		#region HandlePingban
		private void HandlePingban(String Command, UserItem u, String Message, CommandLocation from) {
			if (!CanDoCommand(u, Bot.CommandFlags[Command], from)) return;
			// With no argument the ping-ban toggle is flipped. With an argument the text replaces
			// the rule string as given, without checking it.
			if (Message == null) {
				this.PingBan = !this.PingBan;
				Bot.SaveSetting("PingBan", PingBan);
				Respond(u, String.Format("Pingban: {0}", PingBan), from);
				return;
			}
			this.PingBans = Message;
			Bot.SaveSetting("PingBans", PingBans);
			Respond(u, "Pingbans set to " + PingBans, from);
		}
		#endregion
		#region HandleOp
		private void HandleOp(String Command, UserItem u, String Message, CommandLocation from) {
			if (!CanDoCommand(u, Bot.CommandFlags[Command], from)) return;
			// The designation and the rejoin are sent as DoNotWhisper responses, and only then is
			// the caller told who was opped.
			Respond(u, "/designate " + Message, CommandLocation.DoNotWhisper);
			Respond(u, "/rejoin", CommandLocation.DoNotWhisper);
			Respond(u, "I have given operator status to " + Message + ".", from);
		}
		#endregion
		#region HandleForce
		private void HandleForce(String command, UserItem u, String message, CommandLocation from) {
			// Only usable from inside the bot. The first word names a registered command, and the
			// rest is passed as its message. CommandLocation.Force makes CanDoCommand allow it,
			// and unknown names are ignored.
			if (from != CommandLocation.InBot) return;
			if (message.Contains(" ")) {
				String[] parts = message.Split(" ".ToCharArray(), 2);
				if (this.Bot.CommandDictionary.ContainsKey(parts[0].ToUpper()))
					this.Bot.CommandDictionary[parts[0].ToUpper()].Invoke(parts[0].ToUpper(), u, parts[1], CommandLocation.Force);
			} else if (this.Bot.CommandDictionary.ContainsKey(message.ToUpper()))
				this.Bot.CommandDictionary[message.ToUpper()].Invoke(message.ToUpper(), u, null, CommandLocation.Force);
		}
		#endregion
		#region HandleSay
		/// <summary>
		/// Leading slashes are stripped for users without CommandExploit. A message made only of
		/// slashes is dropped.
		/// </summary>
		private void HandleSay(String command, UserItem u, String message, CommandLocation from) {
			// Worked example: "//join x" from a user without CommandExploit is sent as "join x",
			// while "//" shrinks to "/" and is dropped.
			if (!CanDoCommand(u, Bot.CommandFlags[command], from)) return;
			if (!CanDoCommand(u, DbFlags.CommandExploit, from))
				while (message.StartsWith("/")) {
					if (message.Length == 1)
						return;
					message = message.Substring(1);
				}
			Respond(u, message, CommandLocation.DoNotWhisper);
		}
		#endregion
		#region ShowCommands
		/// <summary>
		/// Lists up to eight names per line, each line starting with "Commands: ". Ten commands
		/// give one full line of eight and a second line of two with the trailing ", " removed. The
		/// list passed in ends up empty.
		/// </summary>
		private void ShowCommands(UserItem u, CommandLocation cl, List<String> commands) {
			Respond(u, String.Format("You can do the following command(s) [{0}]", commands.Count), cl);
			Int32 count = 1;
			String line = null;
			while (commands.Count > 0) {
				if (count == 1) {
					line = "Commands: " + line + commands[0] + ", ";
					count++;
				} else if (count > 1 && count < 8) {
					line = line + commands[0] + ", ";
					count++;
				} else if (count == 8) {
					line = line + commands[0];
					Respond(u, line, cl);
					line = "";
					count = 1;
				}
				commands.RemoveAt(0);
			}
			if (!String.IsNullOrEmpty(line))
				Respond(u, line.Substring(0, line.Length - 2), cl);
		}
		#endregion
		#region Response Handling
		internal void Respond(UserItem u, CommandLocation from, String format, params object[] objs) {
			Bot.Respond(u, from, format, objs);
		}
		internal void Respond(UserItem u, String message, CommandLocation from) {
			Bot.Respond(u, message, from);
		}
		#endregion
		#region HandleBattleNetChatEvents(BattleNetChatEventID evt, params Object[] o)
		/// <summary>
		/// Users who appear or join are checked. Those with AutoOp are designated and the bot
		/// rejoins; on ShowUser this is skipped when the user is already an operator. Flag updates,
		/// talk and information events that carry a user are checked too, and errors and emotes are
		/// ignored.
		/// </summary>
		private void ClientHandleBattleNetChatEvents(BattleNetChatEventID evt, params Object[] o) {
			switch (evt) {
				case BattleNetChatEventID.ShowUser:
					UserItem user = (UserItem)o[0];
					if (CanDoCommand(user, DbFlags.AutoOp, CommandLocation.Channel) && !user.User.IsOperator) {
						Respond(user, "/designate " + user.User.Name, CommandLocation.DoNotWhisper);
						Respond(user, "/rejoin", CommandLocation.DoNotWhisper);
					}
					HandleUser(user);
					break;
				case BattleNetChatEventID.Join:
					user = (UserItem)o[0];
					if (CanDoCommand(user, DbFlags.AutoOp, CommandLocation.Channel)) {
						Respond(user, "/designate " + user.User.Name, CommandLocation.DoNotWhisper);
						Respond(user, "/rejoin", CommandLocation.DoNotWhisper);
					}
					HandleUser(user);
					break;
				case BattleNetChatEventID.UserFlags:
					HandleUser((UserItem)o[0]);
					break;
				case BattleNetChatEventID.InformationEvent:
					if (o[0] != null) HandleUser((UserItem)o[0]);
					break;
				case BattleNetChatEventID.ErrorEvent:
					break;
				case BattleNetChatEventID.Emote:
					break;
				case BattleNetChatEventID.Talk:
					HandleUser((UserItem)o[0]);
					break;
			}
		}
		#endregion
		#region HandleInformation(String message)
		private void HandleInformation(String message) {
			if (!message.Contains("was banned by") && !message.Contains("was unbanned by")) return;
			String[] split = message.Split(" ".ToCharArray(), 5);
		}
		#endregion
		protected void HandleUser(UserItem user) {
			StandardCheck(user);
		}
		#region IsPingBanned(UserItem user)
		/// <summary>
		/// Each comma-separated rule starts with &gt;, &lt; or =, followed by a number compared
		/// with the user's ping. The first matching rule bans the user here and returns true. With
		/// "&gt;300,&lt;5" a ping of 450 matches the first rule. Entries of one character or less
		/// are skipped, and a number Convert.ToInt32 cannot read throws.
		/// </summary>
		protected Boolean IsPingBanned(UserItem user) {
			Int32 ping = user.User.Ping;
			String operatorPing = null;
			String pings = this.PingBans;
			if (PingBans == null) {
				return false;
			}
			// A trailing comma lets a single rule such as ">300" go through the same split. The
			// empty entry this creates is skipped by the length check.
			if (!pings.Contains(",")) { pings = pings + ","; }
			if (pings.Contains(",")) {
				String[] split = pings.Split(',');
				for (Int32 i = 0; i != split.Length; ++i) {
					if (split[i].Length > 1) {
						operatorPing = split[i].Substring(0, 1);
						split[i] = split[i].Remove(0, 1);
						switch (operatorPing) {
							case ">":
								if (ping > Convert.ToInt32(split[i])) {
									this.BanUser(user, "Pingban");
									return true;
								}
								break;
							case "<":
								if (ping < Convert.ToInt32(split[i])) {
									this.BanUser(user, "Pingban");
									return true;
								}
								break;
							case "=":
								if (ping == Convert.ToInt32(split[i])) {
									this.BanUser(user, "Pingban");
									return true;
								}
								break;
						}
					}
				}
			}
			return false;
		}
		#endregion
		/// <summary>
		/// Owners, Sanctuary holders and the bot's own account are never touched, and nothing
		/// happens while the bot lacks operator status. After that, the branches are tried in order
		/// and only the first that matches acts.
		/// </summary>
		protected void StandardCheck(Object arg) {
			UserItem user = (UserItem)arg;
			if (this.CanDoCommand(user, DbFlags.OwnerAccess | DbFlags.Sanctuary, CommandLocation.Channel)) return;
			if (user.User.Name == Bot.Client.Settings.username) return;
			if (!Bot.Client.IsOperator) return;
			// A user already marked banned is left alone until ExceedsBanTime(250) reports that
			// the earlier ban is old enough, so the same user is not banned over and over.
			if (user.IsBanned && !user.ExceedsBanTime(250)) {
				return;
			} else if (this.BanEvasion && Bans.Contains(user.User.UnformattedName)) {
				BanUser(user, "Evasion");
				return;
			} else if (Lockdown) {
				BanUser(user, "Lockdown");
				return;
			} else if (IpBan && user.User.IsIgnored) {
				BanUser(user, "IpBanned");
				return;
			} else if (AutoModeration && user.IsFiltered) {
				BanUser(user, "AutoMod");
				return;
			} else if (CanDoCommand(user, DbFlags.Banned, CommandLocation.Channel)) {
				BanUser(user, "Banned");
				return;
			} else if (PingBan && IsPingBanned(user)) {
				return;
			} else if(!String.IsNullOrEmpty(user.User.Clan)) {
				String clanTag = FormatForTagCheck(user.User.Clan);
				if(this.Bot.UserDatabase.FindUsersByFlag(DbFlags.UserBan).Any(u => clanTag == FormatForTagCheck(u.Username) )) {
					BanUser(user, "ClanBanned");
				}
			}
			return;
		}
		#region FormatForBanKick(String username)
		/// <summary>
		/// Names without a star get a star in front of the formatted name. Names that already
		/// contain one are only formatted.
		/// </summary>
		public String FormatForBanKick(String username) {
			if (!username.Contains("*"))
				username = "*" + this.Bot.UserDatabase.FormatUserName(username);
			else
				username = this.Bot.UserDatabase.FormatUserName(username);
			return username;
		}
		#endregion
		#region FormatForTagCheck(String data)
		public String FormatForTagCheck(String data) {
			// Lowercases the text, strips the listed realm suffixes and stars, and turns % into a
			// space, so "Foo%Bar#Azeroth" becomes "foo bar".
			return data.ToLower().Replace("#uswest", null).Replace("#useast", null).Replace("#asia", null).Replace("#europe", null).Replace("#lordaeron", null).Replace("#azeroth", null).Replace("#northrend", null).Replace("#kalimdor", null).Replace("#custom", null).Replace("#custom3", null).Replace("*", null).Replace("%", " ");
		}
		#endregion
		#region WildCardCheck(String tag, String data)
		/// <summary>
		/// Only a leading and/or trailing star makes a pattern. "*bot*" tests containment, "*bot"
		/// the end and "bot*" the start of the formatted text, so "*bot*" matches "MyBot#USEast"
		/// via "mybot". All stars are removed before the test, and a tag with no star at either end
		/// never matches.
		/// </summary>
		public Boolean WildCardCheck(String tag, String data) {
			String find = tag.ToLower();
			String check = FormatForTagCheck(data);
			if (find.StartsWith("*") && find.EndsWith("*")) {
				find = find.Replace("*", null);
				if (check.Contains(find))
					return true;
			} else if (find.StartsWith("*")) {
				find = find.Replace("*", null);
				if (check.EndsWith(find))
					return true;
			} else if (find.EndsWith("*")) {
				find = find.Replace("*", null);
				if (check.StartsWith(find))
					return true;
			} else
				return false;
			return false;
		}
		#endregion
		protected void BanUser(UserItem userItem, String reason) {
			// The user item builds the chat command and returns null when no ban should be sent.
			// In that case the name is neither recorded nor sent.
			String banCommand = userItem.BanUser(reason);
			if(banCommand != null) {
				// The name is added at most once, so repeated bans of the same user do not inflate
				// the ban count.
				if (!Bans.Contains(userItem.User.UnformattedName))
					Bans.Add(userItem.User.UnformattedName);
				Bot.Client.EnqueueMessage(banCommand);
			}
		}

		#region IPlugin Members
        #region Author
        public String Author
        {
        	get { return "Jordan Hale"; }
        }
        #endregion
        #region Name
        public String Name
        {
        	get { return "Operator"; }
        }
        #endregion
        #region Description
        public String Description
        {
        	get { return "A moderation plugin."; }
        }
        #endregion
        #region Filename
        public String Filename
        {
			get { return "Operator.dll"; }
        }
		#endregion
		#region URL
		public String URL
		{
            get { return "http://www.plugin-host.example/downloads/asgard3/plugins/Operator.dll"; }
		}
		#endregion
		#endregion
		#region void IPlugin.Initialize(IHost host)
		public void Initialize(IHost host) {
			// Cookies and Bans start empty on every load, which is why pending requests and the
			// ban list do not carry over.
			Cookies = new Dictionary<int, Cookie>();
			Bans = new List<string>();
			this.Bot = host;
			try {
				// Defaults are written when the FirstTime setting is true, or when reading or
				// casting it throws, for example because the setting does not exist yet.
				if ((Boolean)this.Bot.GetSetting("FirstTime")) {
					this.FirstTime();
				}
			} catch {
				this.FirstTime();
			}
			try {
				this.PingBan = (Boolean)this.Bot.GetSetting("PingBan");
				this.PingBans = (String)this.Bot.GetSetting("PingBans");
				this.IpBan = (Boolean)this.Bot.GetSetting("IpBan");
				this.AutoModeration = (Boolean)this.Bot.GetSetting("AutoModeration");
				this.BanEvasion = (Boolean)this.Bot.GetSetting("BanEvasion");
				this.Lockdown = (Boolean)this.Bot.GetSetting("Lockdown");
				this.SafeListClan = (Boolean)this.Bot.GetSetting("SafeListClan");
			} catch {
				this.Bot.AddChat(Color.Gold, "Error loading config values");
				this.FirstTime();
			}
			// LocalCommands must exist before the first AddCommand call, because each call appends
			// to it.
			this.LocalCommands = new List<String>();
			this.Bot.Client.HandleBattleNetChatEvents += this.ClientHandleBattleNetChatEvents;
			this.AddCommand("say", DbFlags.PrefixAccess | DbFlags.CommandExploit | DbFlags.OwnerAccess, this.HandleSay);
			this.AddCommand("force", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleForce);
			this.AddCommand("op", DbFlags.DesignateAccess | DbFlags.OwnerAccess, this.HandleOp);
			this.AddCommand("pingban", DbFlags.OwnerAccess | DbFlags.Program, this.HandlePingban);
			this.AddCommand("ipban", DbFlags.OwnerAccess | DbFlags.Program, this.HandleIpBan);
			this.AddCommand("automod", DbFlags.OwnerAccess | DbFlags.Program, this.HandleAutomod);
			this.AddCommand("automoderation", DbFlags.OwnerAccess | DbFlags.Program, this.HandleAutomod);
			this.AddCommand("banevasion", DbFlags.OwnerAccess | DbFlags.Program, this.HandleBanEvasion);
			this.AddCommand("evasion", DbFlags.OwnerAccess | DbFlags.Program, this.HandleBanEvasion);
			this.AddCommand("lockdown", DbFlags.OwnerAccess | DbFlags.Program, this.HandleLockdown);
			this.AddCommand("protect", DbFlags.OwnerAccess | DbFlags.Program, this.HandleLockdown);
			this.AddCommand("whoami", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleWhoami);
			this.AddCommand("whois", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleWhoami);
			this.AddCommand("find", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleWhoami);
			this.AddCommand("a", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleWhoami);
			this.AddCommand("set", DbFlags.JuniorOperator | DbFlags.OwnerAccess | DbFlags.OperatorAccess, this.HandleSet);
			this.AddCommand("kick", DbFlags.JuniorOperator | DbFlags.OwnerAccess, this.HandleKickBan);
			this.AddCommand("k", DbFlags.JuniorOperator | DbFlags.OwnerAccess, this.HandleKickBan);
			this.AddCommand("b", DbFlags.JuniorOperator | DbFlags.OwnerAccess, this.HandleKickBan);
			this.AddCommand("ban", DbFlags.JuniorOperator | DbFlags.OwnerAccess, this.HandleKickBan);
			this.AddCommand("unban", DbFlags.JuniorOperator | DbFlags.OwnerAccess, this.HandleUnban);
			this.AddCommand("u", DbFlags.JuniorOperator | DbFlags.OwnerAccess, this.HandleUnban);
			this.AddCommand("rj", DbFlags.DesignateAccess | DbFlags.OwnerAccess, this.HandleRejoin);
			this.AddCommand("rejoin", DbFlags.DesignateAccess | DbFlags.OwnerAccess, this.HandleRejoin);
			this.AddCommand("designate", DbFlags.DesignateAccess | DbFlags.OwnerAccess, this.HandleDesignate);
			this.AddCommand("des", DbFlags.DesignateAccess | DbFlags.OwnerAccess, this.HandleDesignate);
			this.AddCommand("ip", DbFlags.JuniorOperator | DbFlags.OwnerAccess, this.HandleIpBan);
			this.AddCommand("findby", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleFindByFlag);
			this.AddCommand("findflag", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleFindByFlag);
			this.AddCommand("flag", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleFindByFlag);
			this.AddCommand("invite", DbFlags.PrefixOperatorAccess | DbFlags.OwnerAccess, this.HandleClanInvite);
			this.AddCommand("setrank", DbFlags.OwnerAccess | DbFlags.Program, this.HandleSetRank);
			this.AddCommand("checkchannel", DbFlags.JuniorOperator | DbFlags.OwnerAccess, this.HandleCheckChannel);
			this.AddCommand("os", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleSysInfo);
			this.AddCommand("sysinfo", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleSysInfo);
			this.AddCommand("systeminformation", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleSysInfo);
			this.AddCommand("commands", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleCommands);
			this.AddCommand("uptime", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleUptime);
			this.AddCommand("mi", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleMemberInfo);
			this.AddCommand("memberinfo", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleMemberInfo);
			this.AddCommand("sfc", DbFlags.OwnerAccess | DbFlags.Program, this.HandleSafeListClan);
			this.AddCommand("safelistclan", DbFlags.OwnerAccess | DbFlags.Program, this.HandleSafeListClan);
			this.AddCommand("removemember", DbFlags.OwnerAccess | DbFlags.PrefixOperatorAccess, this.HandleClanRemove);
			this.AddCommand("bancount", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandleBanCount);
			this.AddCommand("ping", DbFlags.OwnerAccess | DbFlags.CommandAccess, this.HandlePing);
			// Replies to these five packet ids go to this plugin's parsers, which match them to
			// stored cookies by id.
			this.Bot.Client.OverrideBattleNetPacket(BattleNetPacketID.SID_CLANRANKCHANGE, this.ParseClanRankChange);
			this.Bot.Client.OverrideBattleNetPacket(BattleNetPacketID.SID_CLANINVITATION, this.ParseInvite);
			this.Bot.Client.OverrideBattleNetPacket(BattleNetPacketID.SID_PROFILE, this.ParseProfile);
			this.Bot.Client.OverrideBattleNetPacket(BattleNetPacketID.SID_CLANMEMBERINFORMATION, this.ParseMemberInfo);
			this.Bot.Client.OverrideBattleNetPacket(BattleNetPacketID.SID_CLANREMOVEMEMBER, this.ParseRemoveMember);
			// Each tick of the client's timer drops stale cookies and then rechecks the channel.
			this.Bot.Client.MyTimer.Elapsed += this.ExpireCookies;
			this.Bot.AddChat(Color.Gold, "Ready to work!");
			this.Bot.Client.MyTimer.Elapsed += this.MyTimer_Elapsed;
		}
		/// <summary>
		/// Every user now in the channel goes through StandardCheck again, so toggles such as
		/// Lockdown also reach users who were already there.
		/// </summary>
		void MyTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			foreach(UserItem user2 in Bot.Client.UserList.UsersInChannel) {
				this.HandleUser(user2);
			}
		}
		#endregion
	}
	#endregion
}
