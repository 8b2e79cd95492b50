using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Downloads
{
    /// <summary>
    /// Asks the web service, with a bearer token, for a JSON object whose DownloadUrl field holds
    /// the real file address.
    /// </summary>
    public class DownloadUrlRetriever : IDownloadUrlRetriever
    {
        private HttpWebRequest GetWebRequestForDownload(string url, string token, string userAgent)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);

            // Replaces the whole header collection; the headers assigned below are set after this
            // line.
            request.Headers = new WebHeaderCollection
            {
                {"Authorization", $"Bearer {token}"}
            };

            //Getting the file required a GET method, with the token in the header.
            //The JSON response can then be parsed and the actual exe file will be in there
            request.Method = "GET";
            request.Accept = "application/json";

            //I had problems downloading the file, seems it otherwise includes the keep-alive as connection to the downloaded header. This fixes the issue
            request.KeepAlive = false;

            //Even thought the download for example does not require a user agent, it seems it does not work without
            request.UserAgent = userAgent;

            return request;
        }

        /// <summary>
        /// The request and JSON parsing happen inside the usings, so the response is released even
        /// if parsing throws.
        /// </summary>
        public async Task<string> GetDownloadUrl(string url, string token, string userAgent)
        {
            using (var response = await GetWebRequestForDownload(url, token, userAgent).GetResponseAsync())
            using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
            {
                dynamic downloadUrlObject = JsonConvert.DeserializeObject(reader.ReadToEnd());
                // Returns null when the field is absent; a non-string value fails at run time
                // through the dynamic conversion.
                return downloadUrlObject["DownloadUrl"];
            }
        }
    }
}
