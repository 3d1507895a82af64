/*
 * Holds the parts of one command request, namely the command text, the sending user, the full
 * message and where it came from; all of them stay settable after construction.
 */
using Asgard3.Core.BattleNetClient;
using Asgard3.Core.Plugin;

namespace Asgard3.Classes
{
    public class CommandRequestVariables
    {
        public CommandRequestVariables(string command, UserItem userItem, string message,
            CommandLocation commandLocation)
        {
            Command = command;
            UserItem = userItem;
            Message = message;
            CommandLocation = commandLocation;
        }

        public string Command { get; set; }
        public UserItem UserItem { get; set; }
        public string Message { get; set; }
        public CommandLocation CommandLocation { get; set; }
    }
}
