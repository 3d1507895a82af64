/*
 * Queries Wolfram Alpha for the text and picks one result's alt text from the page. It posts that
 * text as chat lines of at most 200 characters each.
 */
using System;
using System.Linq;
using HtmlAgilityPack;
using System.Web;

namespace Toolkit
{
    class Wolfram : Tool
    {
        Main MyInstance;

        public Wolfram(Main myInstance)
        {
            MyInstance = myInstance;
        }

        public string Trigger
        {
            get { return "wolfram"; }
        }

        public bool Handle(string query)
        {
            string strHTML = HTTP.Get("http://www.wolframalpha.com/input/?i=" + HttpUtility.UrlEncode(query));
            string strResponse = "Unhandled response type";

            HtmlDocument doc = new HtmlDocument();
            // A page without matching nodes (or no page) selects an empty list, not null.
            doc.OptionEmptyCollection = true;
            doc.LoadHtml(strHTML);

            // When the page shows an input section, the first "output" div is taken as that echo
            // and skipped. Otherwise the flag starts true and the first one is used.
            bool bMatchInput = !strHTML.Contains("Input interpretation:") && !strHTML.Contains("Input:");

            foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//div[@class]"))
            {
                string attr = node.GetAttributeValue("class", "");
                if (attr.Equals("output"))
                {
                    if (!bMatchInput)
                    {
                        bMatchInput = true;
                    }
                    else
                    {
                        // The answer is the alt attribute of the output div's first child, or
                        // empty if that attribute is absent.
                        strResponse = node.FirstChild.GetAttributeValue("alt", "");
                        break;
                    }
                }
            }
            
            // Splits on the two characters backslash and n, not on a newline. Empty pieces are
            // dropped, so an empty alt posts nothing.
            string[] strSplit = strResponse.Split(new string[] { "\\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string answer in strSplit)
            {
                string tmp = answer;
                do
                {
                    // For example, a 450-character line goes out as pieces of 200, 200 and 50
                    // characters.
                    if (tmp.Length > Wolfram.MESSAGE_LENGTH)
                    {
                        MyInstance.Host.Client.EnqueueMessage("Wolfram: " + tmp.Substring(0, MESSAGE_LENGTH));
                        tmp = tmp.Substring(MESSAGE_LENGTH);
                    }
                    else
                    {
                        MyInstance.Host.Client.EnqueueMessage("Wolfram: " + tmp);
                        tmp = null;
                    }
                } while (tmp != null);
            }

            return true;
        }

        const int MESSAGE_LENGTH = 200;
    }
}
