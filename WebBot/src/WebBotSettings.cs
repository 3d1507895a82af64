namespace WebBot
{
    /// <summary>
    /// The WebBot login class, to store login and required login data.
    /// </summary>
    internal class WebBotSettings
    {
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string Username { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }
        /// <summary>
        /// Gets or sets the base URI.
        /// </summary>
        /// <value>
        /// The base URI.
        /// </value>
        public string BaseUri { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [start login automatically].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [auto connect]; otherwise, <c>false</c>.
        /// </value>
        public bool AutoConnect { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show whispers].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show whispers]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowWhispers { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [process commands].
        /// </summary>
        /// <value>
        /// <c>true</c> if [process commands]; otherwise, <c>false</c>.
        /// </value>
        public bool ProcessCommands { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="WebBotSettings"/> class.
        /// </summary>
        public WebBotSettings() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="WebBotSettings"/> class.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="baseUri">The base URI.</param>
        public WebBotSettings(string username, string password, string baseUri)
        {
            // The username is sent as u on function calls and as the getchat value on chat polls,
            // URL-encoded in both.
            Username = username;
            // The password travels as the p query value of every request, the periodic chat poll
            // included.
            Password = password;
            // BaseUri is joined to the page name with no separator. It must be absolute and end
            // with a slash, since it prefixes "webbot.php" or "index.php" directly.
            BaseUri = baseUri;
        }
    }
}
