namespace WebBot
{
    /// <summary>
    /// The function class, used to send commands to the webbot
    /// </summary>
    /// <seealso cref="WebBotUrl" />
    internal class WebBotFunction : WebBotUrl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebBotFunction"/> class.
        /// </summary>
        /// <param name="login">The login.</param>
        /// <param name="iD">The identifier.</param>
        public WebBotFunction(WebBotSettings login, FunctionID iD)
            : base(login, "webbot.php", iD)
        { }
    }
}
