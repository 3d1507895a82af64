/*
 * Translates the text after a leading language name from English into that language with Google
 * Translate. It posts the first child text of the span whose id is "result_box". The first word is
 * looked up as a language name and is always removed from the text, whether or not it matched.
 */
using System;
using System.Linq;
using HtmlAgilityPack;
using System.Web;

namespace Toolkit
{
    class Translate : Tool
    {
        Main MyInstance;

        public Translate(Main myInstance)
        {
            MyInstance = myInstance;
        }

        public string Trigger
        {
            get { return "translate"; }
        }

        /// <summary>
        /// The query arrives with a leading space from Toolbox.Handle, so it is trimmed before
        /// splitting and again before the language word is cut off.
        /// </summary>
        public bool Handle(string query)
        {
            //Extract the language phrase
            string[] args = query.Trim().Split(' ');
            // Target code used when the first word names no listed language.
            string strLanguage = "en";

            // Matching ignores case. Each listed English language name maps to a two-letter code
            // that goes in the tl parameter, and the source language is always en.
            switch (args[0].ToLower())
            {
                // Cases are kept in alphabetical order of the language name.
                case "afrikaans":
                    strLanguage = "af"; break;
                case "albanian":
                    strLanguage = "sq"; break;
                case "arabic":
                    strLanguage = "ar"; break;
                case "belarusian":
                    strLanguage = "be"; break;
                case "bulgarian":
                    strLanguage = "bg"; break;
                case "catalan":
                    strLanguage = "ca"; break;
                case "croatian":
                    strLanguage = "hr"; break;
                case "czech":
                    strLanguage = "cs"; break;
                case "danish":
                    strLanguage = "da"; break;
                case "dutch":
                    strLanguage = "nl"; break;
                // This gives the same code as the default, so naming English has the same effect
                // as an unknown first word.
                case "english":
                    strLanguage = "en"; break;
                case "estonian":
                    strLanguage = "et"; break;
                case "filipino":
                    strLanguage = "tl"; break;
                case "finnish":
                    strLanguage = "fi"; break;
                case "french":
                    strLanguage = "fr"; break;
                case "galician":
                    strLanguage = "gl"; break;
                case "german":
                    strLanguage = "de"; break;
                case "greek":
                    strLanguage = "el"; break;
                case "hebrew":
                    strLanguage = "iw"; break;
                case "hindi":
                    strLanguage = "hi"; break;
                case "hungarian":
                    strLanguage = "hu"; break;
                case "icelandic":
                    strLanguage = "is"; break;
                case "indonesian":
                    strLanguage = "id"; break;
                case "irish":
                    strLanguage = "ga"; break;
                case "italian":
                    strLanguage = "it"; break;
                case "japanese":
                    strLanguage = "ja"; break;
                case "korean":
                    strLanguage = "ko"; break;
                case "latvian":
                    strLanguage = "lv"; break;
                case "lithuanian":
                    strLanguage = "lt"; break;
                case "macedonian":
                    strLanguage = "mk"; break;
                case "malay":
                    strLanguage = "ms"; break;
                case "maltese":
                    strLanguage = "mt"; break;
                case "norwegian":
                    strLanguage = "no"; break;
                case "persian":
                    strLanguage = "fa"; break;
                case "polish":
                    strLanguage = "pl"; break;
                case "portuguese":
                    strLanguage = "pt"; break;
                case "romanian":
                    strLanguage = "ro"; break;
                case "russian":
                    strLanguage = "ru"; break;
                case "serbian":
                    strLanguage = "sr"; break;
                case "slovak":
                    strLanguage = "sk"; break;
                case "slovenian":
                    strLanguage = "sl"; break;
                case "spanish":
                    strLanguage = "es"; break;
                case "swahili":
                    strLanguage = "sw"; break;
                case "swedish":
                    strLanguage = "sv"; break;
                case "thai":
                    strLanguage = "th"; break;
                case "turkish":
                    strLanguage = "tr"; break;
                case "ukrainian":
                    strLanguage = "uk"; break;
                case "vietnamese":
                    strLanguage = "vi"; break;
                case "welsh":
                    strLanguage = "cy"; break;
                case "yiddish":
                    strLanguage = "yi"; break;
            }

            //Remove language phrase from the query
            query = query.Trim().Substring(Math.Min(args[0].Length + 1, query.Trim().Length));

            // After the cut above, " french hello world" leaves "hello world" with code "fr". A
            // lone word like "french" leaves empty text, because Math.Min caps the start at the
            // trimmed length. An unknown first word still goes, so "hello world" leaves only
            // "world".
            string strHTML = HTTP.Get("http://translate.google.com/translate_t?hl=&ie=UTF-8&text=" + HttpUtility.UrlEncode(query) + "&sl=en&tl=" + strLanguage);
            // Posted unchanged if no span with id "result_box" is found, including when the
            // download fails and the page is empty.
            string strResponse = "Unhandled response type";

            HtmlDocument doc = new HtmlDocument();
            // A page without matching nodes (or no page) selects an empty list, not null.
            doc.OptionEmptyCollection = true;
            doc.LoadHtml(strHTML);

            // Only spans that carry an id are visited, and the first whose id equals "result_box"
            // ends the search.
            foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//span[@id]"))
            {
                string attr = node.GetAttributeValue("id", "");
                if (attr.Equals("result_box"))
                {
                    // Only the text of the first child node is used, so text in later children of
                    // the span is not posted.
                    strResponse = node.FirstChild.InnerText;
                    break;
                }
            }

            // Returns true even when the fallback text is posted.
            MyInstance.Host.Client.EnqueueMessage("Translation: " + strResponse);
            return true;
        }
    }
}
