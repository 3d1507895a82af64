namespace WebBot
{
    /// <summary>
    /// The function ID enum to to send to the webbot.
    /// </summary>
    internal enum FunctionID
    {
        /// <summary>
        /// No function
        /// </summary>
        None = -1,
        /// <summary>
        /// Do login
        /// </summary>
        Login = 99,
        /// <summary>
        /// Sets the server.
        /// </summary>
        SetServer = 10,
        /// <summary>
        /// Sets the bot version.
        /// </summary>
        SetBotVersion = 15,
        /// <summary>
        /// Error message
        /// </summary>
        ErrorMessage = 00,
        /// <summary>
        /// Information message
        /// </summary>
        InformationMessage = 01,
        /// <summary>
        /// Join a new channel
        /// </summary>
        JoinChannel = 02,
        /// <summary>
        /// Shows a user in the channel when joining
        /// </summary>
        UserShown = 18,
        /// <summary>
        /// Joins a user and show it as a message
        /// </summary>
        UserJoin = 04,
        /// <summary>
        /// Joins a user without showing it as a message
        /// </summary>
        UserJoinNoMessage = 03,
        /// <summary>
        /// Makes a user leave and show it is a message
        /// </summary>
        UserLeave = 16,
        /// <summary>
        /// Makes a user leave without showing it as a message
        /// </summary>
        UserLeaveNoMessage = 05,
        /// <summary>
        /// Sends a whisper from
        /// </summary>
        WhisperFrom = 06,
        /// <summary>
        /// Sends a whisper to
        /// </summary>
        WhisperTo = 07,
        /// <summary>
        /// Lets a user talk
        /// </summary>
        UserTalk = 08,
        /// <summary>
        /// Sends a self-talk
        /// </summary>
        SelfTalk = 19,
        /// <summary>
        /// Lets a user talk in emote form
        /// </summary>
        UserEmote = 09,
        /// <summary>
        /// Updates a users flags
        /// </summary>
        FlagUpdate = 12,
        /// <summary>
        /// Clears a chat function
        /// </summary>
        ClearFunction = 11,
        /// <summary>
        /// Returns the word given
        /// </summary>
        GetChat = 9999,
        /// <summary>
        /// Webbot-only message
        /// </summary>
        WebBotOnlyMessage = 17,
    }
}
