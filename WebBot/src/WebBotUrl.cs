using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace WebBot
{
    /// <summary>
    /// The URL class, which stores the webbot data.
    /// </summary>
    internal class WebBotUrl
    {
        /// <summary>
        /// Gets or sets the query.
        /// </summary>
        /// <value>
        /// The query.
        /// </value>
        public StringBuilder Query { get; set; }
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public FunctionID ID { get; set; }
        /// <summary>
        /// Gets the identifier string.
        /// </summary>
        /// <value>
        /// The identifier string.
        /// </value>
        public string GetId
        {
            get
            {
                // This is the numeric enum value, so leading zeros in the literal are lost: Login
                // gives "99" and ErrorMessage gives "0".
                return ((int)ID).ToString();
            }
        }
        /// <summary>
        /// Gets or sets the request.
        /// </summary>
        /// <value>
        /// The request.
        /// </value>
        public HttpWebRequest Request { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [resend].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [resend]; otherwise, <c>false</c>.
        /// </value>
        public bool Resend
        {
            get
            {
                // ProcessStarted is 0 until Process is called, so an unsent entry always reports
                // true.
                return TimeSpan.FromTicks(DateTime.Now.Ticks - ProcessStarted).TotalSeconds > 59;
            }
        }
        /// <summary>
        /// Gets or sets the process started.
        /// </summary>
        /// <value>
        /// The process started.
        /// </value>
        private long ProcessStarted { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="WebBotUrl" /> class.
        /// </summary>
        /// <param name="login">The login.</param>
        /// <param name="page">The page.</param>
        /// <param name="iD">The identifier.</param>
        public WebBotUrl(WebBotSettings login, string page, FunctionID iD)
        {
            ID = iD;
            Query = new StringBuilder();
            // The result has the form BaseUri + "webbot.php?f=99&u=name&p=pw", with further values
            // appended by AddQuery.
            Query.Append(login.BaseUri + page + "?f=" + HttpUtility.UrlEncode(GetId));
            AddQuery("u", login.Username);
            AddQuery("p", login.Password);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WebBotUrl"/> class.
        /// </summary>
        /// <param name="login">The login.</param>
        public WebBotUrl(WebBotSettings login)
        {
            ID = FunctionID.GetChat;
            Query = new StringBuilder();
            // Chat polls go to index.php with no f value. The reply is still routed by ID GetChat.
            Query.Append(string.Format("{0}index.php?getchat={1}",
                login.BaseUri, HttpUtility.UrlEncode(login.Username)));
            AddQuery("p", login.Password);
        }
        /// <summary>
        /// Processes this instance (make the request).
        /// </summary>
        /// <returns></returns>
        public HttpWebRequest Process()
        {
            // Each call builds a new request and restarts the 59 s clock used by Resend.
            Request = (HttpWebRequest)WebRequest.Create(Uri);
            ProcessStarted = DateTime.Now.Ticks;
            return Request;
        }
        /// <summary>
        /// Adds the query.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="data">The data.</param>
        public void AddQuery(string variable, string data)
        {
            // Only the value is URL-encoded, so the name must already be URL-safe. A null value
            // adds "&name=" with nothing after it.
            Query.Append("&" + variable + "=" + HttpUtility.UrlEncode(data));
        }
        /// <summary>
        /// Adds the time query.
        /// </summary>
        public void AddTime()
        {
            AddQuery("d", DateTime.Now.ToLongTimeString());
        }
        /// <summary>
        /// Converts the query to a string.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return Query.ToString();
        }
        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <value>
        /// The URI.
        /// </value>
        public Uri Uri
        {
            get
            {
                // This is parsed on every read and throws UriFormatException when BaseUri is not
                // absolute.
                return new Uri(Query.ToString());
            }
        }
    }
}
