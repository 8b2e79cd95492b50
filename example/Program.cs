using System;
using System.Net;

namespace Downloads.Example
{
    /// <summary>
    /// Downloads each download link given on the command line, one after another.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var downloadManager = new DownloadManager(new[] { new ExampleLauncher() }, new GuidGenerator());
            downloadManager.DownloadFailedToStart += (s, e) => Console.WriteLine("Download failed to start: the file address could not be fetched");

            DispatcherLoop.Run(async () =>
            {
                foreach (var link in args)
                {
                    Console.WriteLine(downloadManager.IsDownloadProtocol(link) ? $"{link}: download link" : $"{link}: not a download link, ignored");
                    try
                    {
                        await downloadManager.DownloadAsync(link);
                    }
                    catch (WebException ex) when (ex.Status == WebExceptionStatus.RequestCanceled)
                    {
                        // DownloadManager passes a cancelled download on; the downloader has printed it.
                    }
                }
            });
        }
    }
}
