/*
 * Carries one chat event: its id, the message text and an integer of flags, all fixed at
 * construction in readonly fields.
 */
using System;

namespace Asgard3.Core.BattleNetClient
{
    // Bnet Message
    public class BattleNetMessageArgs
    {
        public BattleNetMessageArgs(BattleNetChatEventID eventId, String message, int flags)
        {
            this.EventId = eventId;
            this.Message = message;
            this.Flags = flags;
        }
        public readonly String Message;
        public readonly int Flags;
        public readonly BattleNetChatEventID EventId;
    }
}
