using System.Windows.Forms;

namespace Asgard3.HttpQueue
{
    /// <summary>
    /// Class in charge of Error report specific Http item
    /// This class inherits base methods from its parent
    /// </summary>
    public class HttpItemErrorReport : HttpItem
    {
        #region Constructors
        /// <summary>
        /// Constructor which takes a string as a url parameter
        /// </summary>
        /// <param name="url"></param>
        public HttpItemErrorReport(string url)
            : base(url)
        {
            // Error reports skip the shared queue and are sent straight from the thread pool.
            ErrorReport = true; // no aditional processing needed before we process
            URL = url; // set our url and continue to process
            Processed = false;
        }
        #endregion

        #region Link Specific Methods
        /// <summary>
        /// The Link specific args for this Web httpItem
        /// </summary>
        public HttpItemLinkArgs Args { get; set; }
        /// <summary>
        /// Has the item beem processed.
        /// </summary>
        public bool Processed { get; set; }
        #endregion

        #region Main Overrides
        /// <summary>
        /// The Handle method for the HttpItem base class
        /// </summary>
        /// <param name="data"></param>
        public override void Handle(string data)
        {
            // The message box is shown for any response, including the WebException text passed in
            // by Process.
            MessageBox.Show(@"Error message submitted.");
            Processed = true;
        }
        #endregion
    }
}
