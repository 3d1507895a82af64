using System.IO;
using System.Net;
using System.Windows.Forms;
using Asgard3.Data;

namespace Asgard3.HttpQueue
{
    /// <summary>
    /// Our main HttpItem class definition
    /// </summary>
    public class HttpItem
    {
        /// <summary>
        /// Default constructor for Http item - always go through the queue
        /// </summary>
        public HttpItem()
        {
            UseHttpQueue = true;
        }

        /// <summary>
        /// Constructor that takes in a string as a url to contact
        /// </summary>
        /// <param name="url"></param>
        public HttpItem(string url)
        {
            UseHttpQueue = true;
            URL = url;
        }

        /// <summary>
        /// The url of the Http item which will be used when making a request
        /// </summary>
        public string URL { get; set; }
        /// <summary>
        /// Should we use the queue on this item
        /// </summary>
        public bool UseHttpQueue { get; set; }
        /// <summary>
        /// the main ItemUpdate package
        /// </summary>
        public ItemUpdate Item { get; set; }
        /// <summary>
        /// Is this an Errore report
        /// </summary>
        public bool ErrorReport { get; set; }
        /// <summary>
        /// request
        /// </summary>
        public WebRequest Request
        {
            get
            {
                // The first request built is cached and reused on every later read.
                if (request != null) 
                    return request;
                if (URL.StartsWith("http://") || URL.StartsWith("https://"))
                {
                    if (System.Uri.TryCreate(URL, System.UriKind.RelativeOrAbsolute, out System.Uri uri))
                    {
                        return request = System.Net.WebRequest.Create(uri);
                    }
                }
                else
                {
                    if (System.Uri.TryCreate("http://" + URL, System.UriKind.RelativeOrAbsolute, out System.Uri uri))
                    {
                        return request = System.Net.WebRequest.Create(uri);
                    }
                }

                // When the URL cannot be parsed, the request stays null and Process returns
                // without a request.
                return this.request = null;
            }
            set { request = value; }
        }

        /// <summary>
        /// The actual request item
        /// </summary>
        private WebRequest request;

        /// <summary>
        /// Main handle method for our Http item
        /// </summary>
        /// <param name="data"></param>
        public virtual bool Handle(Stream data)
        {
            return false;
        }

        /// <summary>
        /// The process method will actually process the command we requested and will handle the item
        /// </summary>
        public virtual void Process()
        {
            if (request == null)
                return;
            try
            {
                // The response is read synchronously here, even when the queue reached this
                // through the async callback.
                using (var r = (HttpWebResponse)request.GetResponse())
                {
                    using (var s = r.GetResponseStream())
                    {
                        if (s == null)
                            return;
                        // A subclass that handles the raw stream returns true, and the text Handle
                        // is then skipped.
                        if (Handle(s))
                            return;
                        using (var sr = new StreamReader(s))
                        {
                            Handle(sr.ReadToEnd());
                        }
                    }
                }
            }
            catch (System.Net.WebException ex)
            {
                // A network error is passed on as page text in a title tag, so handlers see it
                // like a normal response.
                Handle("<title>" + ex.Message + "</title>");
            }
        }

        /// <summary>
        /// The handle method for an HttpItem item
        /// </summary>
        /// <param name="data"></param>
        public virtual void Handle(string data)
        {
            // nothing for the base
        }
    }
}
