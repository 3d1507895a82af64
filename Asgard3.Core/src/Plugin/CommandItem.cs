using Asgard3.Core.Database;
using Asgard3.Core.BattleNetClient;

namespace Asgard3.Core.Plugin
{
    /// <summary>
    /// Base for plugin commands; Flags are compared against a user's rights before ProcessCommand
    /// runs.
    /// </summary>
    public abstract class CommandItem
    {
        #region Abstract methods
        /// <summary>
        /// Called when the command item needs processing.
        /// </summary>
        /// <param name="command">name of command executed by a user</param>
        /// <param name="u">reference to the User object representing the user</param>
        /// <param name="message">message after the command name, for example "-noob SomeUser"
        /// would have a command string of "noob" and a message string of "SomeUser".</param>
        public abstract void ProcessCommand(string command, UserItem u, string message, CommandLocation commandLocation);
        #endregion

        #region Properties
        /// <summary>
        /// Gets the command.
        /// </summary>
        public string Command { get; private set; }
        /// <summary>
        /// Gets the usage.
        /// </summary>
        public string Usage { get; private set; }
        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// Flags which will be used to check against a User's rights.
        /// </summary>
        public DbFlags Flags { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Protected constructor.
        /// Only inheriting classes can call this constructor.
        /// </summary>
        protected CommandItem(string command, string usage, string description, DbFlags flags)
        {
            this.Command = command;
            this.Usage = usage;
            this.Description = description;
            this.Flags = flags;
        }

        /// <summary>
        /// Usage stays null with this constructor.
        /// </summary>
        protected CommandItem(string command, string description, DbFlags flags)
        {
            this.Command = command;
            this.Description = description;
            this.Flags = flags;
        }
        #endregion
    }
}
