/*
 * Contract per protocol scheme: it resolves a protocol to a download URL, then builds a downloader
 * for it.
 */
using System;
using System.Threading.Tasks;

namespace Downloads
{
    public interface IDownloadLauncher
    {
        IDownloader GetNewDownloader(in Guid downloadId, string downloadUrl);

        Task<string> GetUrlFromProtocol(string protocol);

        string ProtocolScheme { get; }
    }
}
