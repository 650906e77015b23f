// Stand-in for LE_DB_Connector, the client of the lab database (LE-dB) web service, which is not served as a
// package. Only the members 103 ProjectManagement calls. SetKalibriert sends the call to the configured address as a
// plain HTTP GET in the form of an ASMX HTTP-GET binding: <address>/SetKalibriert?detailId=<order detail id>.
using System.Net;

namespace LE_DB_Connector
{
    public class LEDBWSWrapper
    {
        private readonly string url;

        public LEDBWSWrapper(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Marks the order detail (e.g. "A-123_2") as calibrated in the lab database. Errors of the
        /// request are thrown.
        /// </summary>
        public void SetKalibriert(string detailId)
        {
            using (WebClient client = new WebClient())
            {
                client.QueryString.Add("detailId", detailId);
                client.DownloadString(url.TrimEnd('/') + "/SetKalibriert");
            }
        }
    }
}
