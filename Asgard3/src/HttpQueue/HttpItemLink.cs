using Asgard3.Classes;
using Asgard3.Data;

namespace Asgard3.HttpQueue
{
    /// <summary>
    /// This is the Args class which gets passed into our special Link - specific Http item
    /// </summary>
    public class HttpItemLinkArgs
    {
        /// <summary>
        /// Determines if we are going to use the HttpQueue
        /// </summary>
        public bool UseQueue { get; set; }
        /// <summary>
        /// Message parameter for our special Link
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Main Id object for calling before we Queue the requested item
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Our Tooltip text
        /// </summary>
        public string Tooltip { get; set; }
        /// <summary>
        /// Our Bot instance
        /// </summary>
        public Bot Bot { get; set; }
        /// <summary>
        /// Our Url
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// Our Item Update file
        /// </summary>
        public ItemUpdate Item { get; set; }

        /// <summary>
        /// Constructor for our Http Item Link Args
        /// </summary>
        /// <param name="bot"></param>
        /// <param name="message"></param>
        /// <param name="item"></param>
        public HttpItemLinkArgs(Bot bot, string message, ItemUpdate item)
        {
            // Url, Id and Tooltip are not set here and stay null until assigned.
            Bot = bot;
            Message = message;
            Item = item;
        }
    }

    /// <summary>
    /// This class is our special implementation of the base class
    /// </summary>
    public class HttpItemLink : HttpItem
    {
        /// <summary>
        /// Constructor for our Special link item
        /// </summary>
        /// <param name="args"></param>
        public HttpItemLink(HttpItemLinkArgs args) : base(args.Url)
        {
            // The base URL is read from args.Url, so it must be set before this constructor runs.
            Args = args;
        }

        #region Special Properties
        /// <summary>
        /// Check to see if it has been loaded
        /// </summary>
        public bool Loaded { get; set; }
        /// <summary>
        /// Our actual Args class which we are retrieving the info from
        /// </summary>
        public HttpItemLinkArgs Args { get; set; }
        #endregion

        #region Main Overrides
        /// <summary>
        /// Override which is not used for this item
        /// </summary>
        /// <param name="data"></param>
        public override void Handle(string data)
        {
            // not used
        }
        #endregion
    }
}
