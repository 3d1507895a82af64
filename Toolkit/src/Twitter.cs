/*
 * Fetches a Twitter user's XML profile, using the trimmed query as the user name, and posts the
 * content of the first "text" element.
 */
using System;
using System.Xml;

namespace Toolkit
{
    class Twitter : Tool
    {
        Main MyInstance;

        public Twitter(Main myInstance)
        {
            MyInstance = myInstance;
        }

        public string Trigger
        {
            get { return "twitter"; }
        }

        public bool Handle(string query)
        {
            string strResponse = "Unhandled response type";

            try
            {
                string xmlString = HTTP.Get("http://twitter.com/users/show/" + System.Web.HttpUtility.UrlEncode(query.Trim()) + ".xml");

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlString);
                // Any failure is caught and leaves the fallback message, such as an empty or
                // non-XML body or no "text" element.
                strResponse = doc.GetElementsByTagName("text").Item(0).InnerText;
            } catch (Exception)
            {

            }

            MyInstance.Host.Client.EnqueueMessage("Twitter: " + strResponse);
            // Returns true even when the fallback is posted.
            return true;
        }
    }
}
