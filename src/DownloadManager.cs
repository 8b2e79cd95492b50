/*
 * Matches a protocol URI to the first launcher with that scheme, gets the real download URL from
 * it, and has it build a downloader that is stored under a new id and started. Starts and retries
 * both go through TryDownloadAsync, which hooks the finish event and reports most exceptions on
 * the downloader. The id map backs cancel, retry and the in-progress check.
 */
using System;
using Downloads.Protocol;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Downloads
{
    public class DownloadManager : IDownloadManager
    {
        private readonly IEnumerable<IDownloadLauncher> _downloadLaunchers;
        private readonly IGuidGenerator _guidGenerator;

        /// <summary>
        /// Entries stay after a download finishes, so RetryDownload can still find them.
        /// </summary>
        private Dictionary<Guid, IDownloader> _downloads = new Dictionary<Guid, IDownloader>();

        public DownloadManager(IEnumerable<IDownloadLauncher> downloadLaunchers,
            IGuidGenerator guidGenerator)
        {
            _downloadLaunchers = downloadLaunchers ?? throw new ArgumentNullException(nameof(downloadLaunchers));
            _guidGenerator = guidGenerator ?? throw new ArgumentNullException(nameof(guidGenerator));
        }

        void IDownloadManager.CancelDownload(in Guid downloadId)
        {
            CancelDownload(in downloadId);
        }

        public bool IsDownloadProtocol(string protocol)
        {
            return _downloadLaunchers.Any(dl => DownloadProtocolParser.IsProtocolForScheme(protocol, dl.ProtocolScheme));
        }

        public async Task DownloadAsync(string protocol)
        {
            IDownloadLauncher downloadLauncher;
            string downloadUrl;

            try
            {
                downloadLauncher = GetDownloadLauncherForProtocol(protocol);

                // No launcher matched, so the request is dropped without raising any event.
                if (downloadLauncher == null)
                {
                    return;
                }

                downloadUrl = await downloadLauncher.GetUrlFromProtocol(protocol);
            }
            catch (InvalidProtocolException)
            {
                return;
            }
            catch (WebException)
            {
                // Only a WebException while fetching the URL counts as a failed start. No id
                // exists yet, so the args are empty.
                DownloadFailedToStart?.Invoke(this, EventArgs.Empty);
                return;
            }

            var downloadId = _guidGenerator.GetNewGuid();
            var downloader = downloadLauncher.GetNewDownloader(in downloadId, downloadUrl);

            _downloads[downloadId] = downloader;

            await TryDownloadAsync(downloader);
        }

        public event EventHandler<EventArgs> DownloadFailedToStart;

        private async Task TryDownloadAsync(IDownloader downloader)
        {
            try
            {
                // The handler is subscribed on each attempt, and the finish handler removes it.
                downloader.DownloadFinished += Downloader_DownloadFinished;
                await downloader.DownloadAsync();
            }
            catch (Exception ex) when ((ex as WebException)?.Status != WebExceptionStatus.RequestCanceled)
            {
                // The filter lets a canceled WebException escape to the caller instead of being
                // reported. Any other exception, web or not, is reported here.
                downloader.ReportFailure(ex.Message);
            }
        }

        private IDownloadLauncher GetDownloadLauncherForProtocol(string protocol)
        {
            // The first match wins, and the result is null when no launcher matches.
            return _downloadLaunchers.FirstOrDefault(dl => DownloadProtocolParser.IsProtocolForScheme(protocol, dl.ProtocolScheme));
        }

        public void CancelAllDownloads()
        {
            foreach(var download in _downloads.Values)
            {
                download.CancelDownload();
            }
        }

        public void CancelDownload(in Guid downloadId)
        {
            if(_downloads.TryGetValue(downloadId, out var downloader))
            {
                downloader.CancelDownload();
            }
        }

        /// <summary>
        /// An unknown id completes without doing anything.
        /// </summary>
        public async Task RetryDownload(Guid downloadId)
        {
            if (_downloads.TryGetValue(downloadId, out var downloader))
            {
                await TryDownloadAsync(downloader);
            }
        }

        public bool AnyDownloadsInProgress()
        {
            return _downloads.Any(d => d.Value.IsDownloading());
        }

        /// <summary>
        /// The downloader is found by the event's id, not by the sender, before unsubscribing.
        /// </summary>
        private void Downloader_DownloadFinished(object sender, DownloadFinishedEventArgs downloaderDownloadFinishedEventArgs)
        {
            if(_downloads.TryGetValue(downloaderDownloadFinishedEventArgs.DownloadId, out var downloader))
            {
                downloader.DownloadFinished -= Downloader_DownloadFinished;
            }
        }
    }
}
