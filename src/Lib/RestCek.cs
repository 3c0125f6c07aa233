using System;
using System.Net;
using System.Text;

namespace Lib
{
    public class RestCek
    {
        /// <summary>
        /// HTTP GET of the url. Returns the body ("" when it is empty), or text starting "Hata:"
        /// when the call fails.
        /// </summary>
        public static string Veri(string url)
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    return wc.DownloadString(url) ?? "";
                }
            }
            catch (Exception exc)
            {
                return "Hata: " + exc.Message;
            }
        }
    }
}
