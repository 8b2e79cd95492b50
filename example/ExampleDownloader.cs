/*
 * Adapts WebClientWrapper to IDownloader for the console example. DownloadAsync sets the running
 * flag, prints a Started line and passes the address and destination to the wrapper, whose events
 * print the rest. The completion handler clears the flag. It prints Canceled or
 * FinishedDownloading unless the transfer failed, and raises DownloadFinished in every case. A
 * failure's message is printed only when a caller passes it to ReportFailure.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Downloads.Example
{
    /// <summary>
    /// Downloads into the current folder under the address's file name and prints what happens.
    /// </summary>
    public class ExampleDownloader : IDownloader
    {
        private readonly Guid _downloadId;
        private readonly string _downloadUrl;
        private readonly string _destination;
        /// <summary>
        /// The 200 ms and 10 s values follow the constructor's order of a progress report delay and
        /// then a progress time-out, as WebClientWrapperTests names them.
        /// </summary>
        private readonly WebClientWrapper _webClient = new WebClientWrapper(TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(10));
        private bool _downloading;

        public event EventHandler<DownloadFinishedEventArgs> DownloadFinished;

        public ExampleDownloader(Guid downloadId, string downloadUrl)
        {
            _downloadId = downloadId;
            _downloadUrl = downloadUrl;
            _destination = Path.GetFullPath(Path.GetFileName(new Uri(downloadUrl).LocalPath));
            _webClient.DownloadProgressChanged += (s, e) =>
            {
                // The wrapper's final report passes null when the transfer ended before any progress.
                if (e != null)
                {
                    Print(new DownloadProgress(DownloadStatus.ProgressChanged, $"{e.ProgressPercentage}%"));
                }
            };
            _webClient.DownloadFileCompleted += (s, e) =>
            {
                _downloading = false;
                // A failed transfer prints nothing here, so its message shows only if the caller
                // reports it.
                if (e.Cancelled || e.Error == null)
                {
                    Print(e.Cancelled ? new DownloadProgress(DownloadStatus.Canceled) : new DownloadProgress(DownloadStatus.FinishedDownloading, _destination));
                }
                DownloadFinished?.Invoke(this, new DownloadFinishedEventArgs(_downloadId));
            };
        }

        public Task DownloadAsync()
        {
            _downloading = true;
            Print(new DownloadProgress(DownloadStatus.Started, _downloadUrl));
            return _webClient.DownloadAsync(_downloadUrl, _destination);
        }

        public void CancelDownload()
        {
            _webClient.CancelAsync();
        }

        public void ReportFailure(string message)
        {
            Print(new DownloadProgress(DownloadStatus.Failed, message));
        }

        public bool IsDownloading()
        {
            return _downloading;
        }

        private void Print(DownloadProgress progress)
        {
            // Joins the progress data with spaces and trims the end, so a status with no data
            // prints as the id and the status alone, with no trailing space.
            Console.WriteLine($"{_downloadId}: {progress.Status} {string.Join(" ", progress.Data)}".TrimEnd());
        }
    }
}
