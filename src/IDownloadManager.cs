/*
 * Contract for starting downloads from protocol strings, cancelling or retrying them by id, and
 * signalling downloads that fail to start.
 */
using System;
using System.Threading.Tasks;

namespace Downloads
{
    public interface IDownloadManager
    {
        bool IsDownloadProtocol(string protocol);

        void CancelAllDownloads();

        void CancelDownload(in Guid downloadId);

        bool AnyDownloadsInProgress();

        Task DownloadAsync(string protocol);

        Task RetryDownload(Guid downloadId);

        event EventHandler<EventArgs> DownloadFailedToStart;
    }
}
