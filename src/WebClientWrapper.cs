/*
 * Throttles a WebClient file download's progress events: the first report starts a DispatcherTimer
 * and is raised at once, later reports only replace the stored args, and each tick re-raises the
 * stored ones. A stopwatch restarted on every report detects stalls, and a tick past the timeout
 * cancels the download and stops the timer. Completion stops the timer, raises a final progress
 * event, then forwards the completion.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Downloads
{
    public class WebClientWrapper : IWebClientWrapper, IDisposable
    {
        /// <summary>
        /// This is a field so that CancelAsync and Dispose can reach the client created in
        /// DownloadAsync.
        /// </summary>
        private WebClient _webClient;
        private DownloadProgressChangedEventArgs _lastProgressChangedEventArgs;

        private readonly DispatcherTimer _progressReportTimer;
        private readonly TimeSpan _progressTimeOut;
        private readonly Stopwatch _progressChangedStopWatch;

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        /// <summary>
        /// progressReportDelay sets how often progress is raised; progressTimeOut is how long without
        /// progress counts as a stall.
        /// </summary>
        public WebClientWrapper(TimeSpan progressReportDelay, TimeSpan progressTimeOut)
        {
            _progressChangedStopWatch = new Stopwatch();
            _progressTimeOut = progressTimeOut;
            // For example, a 500 ms delay and a 30 s timeout raise progress about twice a second,
            // and they cancel on the first tick after 30 s without a report.
            _progressReportTimer = new DispatcherTimer { Interval = progressReportDelay };
            _progressReportTimer.Tick += OnProgressReportTimerTick;
        }

        public async Task DownloadAsync(string downloadUrl, string destination)
        {
            // The using block disposes the client when the await ends, whether the download
            // completes, fails or is canceled.
            using (_webClient = new WebClient())
            {
                //Assigning above global _webClient will allow the cancel method to work
                _webClient.DownloadProgressChanged += _webClient_DownloadProgressChanged;
                _webClient.DownloadFileCompleted += _webClient_DownloadFileCompleted;
                await _webClient.DownloadFileTaskAsync(downloadUrl, destination);
            }
        }

        public void CancelAsync()
        {
            _webClient?.CancelAsync();
        }

        private void OnProgressReportTimerTick(object sender, EventArgs e)
        {
            // Elapsed is the time since the last report. The timer only runs after a first report,
            // so a download that never reports progress is not timed out here.
            if (_progressChangedStopWatch.Elapsed >= _progressTimeOut)
            {
                CancelAsync();
                _progressReportTimer.Stop();
                return;
            }

            RaiseProgressChangedEvent();
        }

        private void RaiseProgressChangedEvent()
        {
            DownloadProgressChanged?.Invoke(this, _lastProgressChangedEventArgs);
        }

        private void _webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs downloadProgressChangedEventArgs)
        {
            _progressChangedStopWatch.Restart();
            _lastProgressChangedEventArgs = downloadProgressChangedEventArgs;

            // Throttling starts on the first report, or again after a stall or completion stopped
            // the timer, and that report is raised without waiting for a tick.
            if (!_progressReportTimer.IsEnabled)
            {
                _progressReportTimer.Start();
                RaiseProgressChangedEvent();
            }
        }

        private void _webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            _progressReportTimer.Stop();
            RaiseProgressChangedEvent();
            DownloadFileCompleted?.Invoke(this, asyncCompletedEventArgs);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _webClient?.Dispose();
            }
        }
    }
}
