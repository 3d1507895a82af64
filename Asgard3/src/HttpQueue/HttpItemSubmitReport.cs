using System.Linq;
using System.Windows.Forms;

namespace Asgard3.HttpQueue
{
    /// <summary>
    /// Class in charge of Submit report specific Http item
    /// This class inherits base methods from its parent
    /// </summary>
    public class HttpItemSubmitReport : HttpItem
    {
        #region Constructors
        /// <summary>
        /// Constructor which takes a string as a url parameter
        /// </summary>
        /// <param name="url"></param>
        public HttpItemSubmitReport(string url)
            : base(url)
        {
            // The base constructor already sets URL, so this line changes nothing.
            URL = url;
        }
        #endregion

        #region Main Overrides
        /// <summary>
        /// The Handle method for the HttpItem base class
        /// </summary>
        /// <param name="data"></param>
        public override void Handle(string data)
        {
            // Like the error report, this message is shown whether the request succeeded or
            // returned an error text.
            MessageBox.Show(@"Report submitted.");
        }
        #endregion
    }
}
