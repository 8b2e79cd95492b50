/*
 * Contract for one download: start, cancel, report failure, query activity and signal completion.
 */
using System;
using System.Threading.Tasks;

namespace Downloads
{
    public interface IDownloader
    {
        Task DownloadAsync();

        void CancelDownload();

        event EventHandler<DownloadFinishedEventArgs> DownloadFinished;

        void ReportFailure(string message);

        bool IsDownloading();
    }
}
