/*
 * Contract over a file download client that starts and cancels asynchronously and exposes progress
 * and completion events.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;

namespace Downloads
{
    public interface IWebClientWrapper
    {
        event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        Task DownloadAsync(string downloadUrl, string destination);

        void CancelAsync();
    }
}
