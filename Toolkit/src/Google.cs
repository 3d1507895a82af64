/*
 * Looks up a chat query on Google search and posts one line back. The line is the text of the
 * first h2 element whose class is exactly "r", or a fixed fallback when no such element is found.
 */
using System;
using HtmlAgilityPack;
using System.Web;

namespace Toolkit
{
    class Google : Tool
    {
        Main MyInstance;

        public Google(Main myInstance)
        {
            MyInstance = myInstance;
        }

        public string Trigger
        {
            get { return "google"; }
        }

        public bool Handle(string query)
        {
            // The query arrives from Toolbox.Handle with a leading space, which UrlEncode turns
            // into a leading plus.
            string strHTML = HTTP.Get("http://www.google.com/search?hl=en&source=hp&q=" + HttpUtility.UrlEncode(query) + "&aq=f&aql=&aqi=g9g-z1&oq=");
            string strResponse = "Unhandled response type";

            HtmlDocument doc = new HtmlDocument();
            // A page without matching nodes (or no page) selects an empty list, not null.
            doc.OptionEmptyCollection = true;
            doc.LoadHtml(strHTML);

            foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//h2[@class]"))
            {
                string attr = node.GetAttributeValue("class", "");
                // The match is exact, so an h2 with class "r x" is skipped.
                if (attr.Equals("r"))
                {
                    strResponse = node.InnerText;
                    break;
                }
            }

            MyInstance.Host.Client.EnqueueMessage("Google: " + strResponse);
            return true;
        }
    }
}
