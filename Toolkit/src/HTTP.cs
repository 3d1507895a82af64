/*
 * Downloads a URL with a GET request and returns the body decoded as UTF-8 text. Any exception
 * ends the download and returns the text gathered so far, so callers can get an empty string.
 */
using System.Linq;
using System.Text;
using System.Web;
using System.Net;

namespace Toolkit
{
    class HTTP
    {
        public static string Get(string url)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                byte[] buf = new byte[8192];
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                System.IO.Stream resStream = response.GetResponseStream();

                int count = 0;
                // The pages are UTF-8; one decoder keeps a character split between two reads whole.
                Decoder decoder = Encoding.UTF8.GetDecoder();
                // Sized for the most characters that 8192 bytes can decode to, so the output of
                // one read always fits.
                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buf.Length)];

                do
                {
                    // Read returns 0 only at the end of the stream, which ends the loop.
                    count = resStream.Read(buf, 0, buf.Length);

                    if (count != 0)
                    {
                        sb.Append(chars, 0, decoder.GetChars(buf, 0, count, chars, 0));
                    }
                }
                while (count > 0);
                response.Close();
            } 
            catch
            {

            }

            return sb.ToString();
        }
    }
}
