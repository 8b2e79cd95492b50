/*
 * Turns a downloads link into a file address by parsing its url and token query values and asking
 * the link service for the real address. It also creates a new ExampleDownloader for each id and
 * address it is given.
 */
using System;
using System.Threading.Tasks;
using Downloads.Protocol;

namespace Downloads.Example
{
    /// <summary>
    /// Handles links such as downloads://get?url={service}/links/{name}&amp;token={token}.
    /// </summary>
    public class ExampleLauncher : IDownloadLauncher
    {
        private readonly IDownloadUrlRetriever _downloadUrlRetriever = new DownloadUrlRetriever();

        public string ProtocolScheme => "downloads";

        public Task<string> GetUrlFromProtocol(string protocol)
        {
            var parameters = DownloadProtocolParser.Parse(protocol);
            return _downloadUrlRetriever.GetDownloadUrl(parameters["url"], parameters["token"], "Downloads.Example");
        }

        public IDownloader GetNewDownloader(in Guid downloadId, string downloadUrl)
        {
            return new ExampleDownloader(downloadId, downloadUrl);
        }
    }
}
