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

                string tempString = null;
                int count = 0;

                do
                {
                    count = resStream.Read(buf, 0, buf.Length);

                    if (count != 0)
                    {
                        tempString = System.Text.Encoding.ASCII.GetString(buf, 0, count);

                        sb.Append(tempString);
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
