/*
 * Performs a blocking request to a URL and returns the whole response body as a string; exceptions
 * from the request propagate to the caller.
 */
using System;
using System.Net;
using System.IO;

namespace CopyProtectorLib
{
    public class Remote
    {
        public static String callRemoteURL(String url)
        {
            HttpWebResponse response = (HttpWebResponse)WebRequest.Create(url).GetResponse();
            StreamReader reader = new StreamReader(response.GetResponseStream());
            String rstr = reader.ReadToEnd();
            response.Close();
            return rstr;
        }
    }
}
