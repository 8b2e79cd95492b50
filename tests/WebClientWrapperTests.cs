/*
 * Tests WebClientWrapper on a dispatcher thread from TestService, recording every progress
 * percentage and the last completion arguments in fields. One test downloads a real file from the
 * stub service. The other uses a bare TCP server that promises more bytes than it sends, so the
 * transfer stalls and the wrapper's time-out has to act.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Downloads.Tests
{
    public class WebClientWrapperTests
    {
        /// <summary>
        /// GetTempFileName creates an empty file at this path, which serves as the download's
        /// destination.
        /// </summary>
        private readonly string _destination = Path.GetTempFileName();
        private readonly List<int> _progress = new List<int>();
        private AsyncCompletedEventArgs _completed;

        private WebClientWrapper NewWrapper(TimeSpan progressReportDelay, TimeSpan progressTimeOut)
        {
            var wrapper = new WebClientWrapper(progressReportDelay, progressTimeOut);
            wrapper.DownloadProgressChanged += (s, e) => _progress.Add(e.ProgressPercentage);
            wrapper.DownloadFileCompleted += (s, e) => _completed = e;
            return wrapper;
        }

        [Fact]
        public void DownloadAsync_SavesTheFileAndRaisesProgressOnTheFirstChunkAndOnCompletion()
        {
            using (var service = new TestService())
            {
                // 4 MiB of seeded random bytes, so comparing the saved file catches any chunk that
                // was lost or reordered.
                var bytes = new byte[4 * 1024 * 1024];
                new Random(1).NextBytes(bytes);
                File.WriteAllBytes(Path.Combine(service.Folder, "a.bin"), bytes);

                TestService.OnDispatcher(() =>
                    NewWrapper(TimeSpan.FromHours(1), TimeSpan.FromHours(1)).DownloadAsync(service.Prefix + "files/a.bin", _destination));

                Assert.Equal(bytes, File.ReadAllBytes(_destination));
                Assert.False(_completed.Cancelled);
                Assert.Equal(2, _progress.Count);
                Assert.Equal(100, _progress[1]);
            }
        }

        [Fact]
        public async Task DownloadAsync_CancelsATransferThatStalls()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/stalls.bin";
            var serving = Task.Run(async () =>
            {
                var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                await stream.ReadAsync(new byte[4096], 0, 4096);
                // The head promises 1,000,000 bytes but only 1000 follow and the socket stays
                // open, so the client waits with no progress until the 500 ms time-out cancels it.
                var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000000\r\n\r\n");
                await stream.WriteAsync(head, 0, head.Length);
                await stream.WriteAsync(new byte[1000], 0, 1000);
                // The client is returned rather than disposed so that the connection stays open
                // while the wrapper waits; the finally block closes it.
                return client;
            });

            try
            {
                TestService.OnDispatcher(async () =>
                {
                    var error = await Assert.ThrowsAsync<WebException>(() =>
                        NewWrapper(TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(500)).DownloadAsync(address, _destination));
                    // The time-out is expected to surface as a cancellation, the same status
                    // Program treats as a cancelled download.
                    Assert.Equal(WebExceptionStatus.RequestCanceled, error.Status);
                });

                Assert.True(_completed.Cancelled);
            }
            finally
            {
                // Stopping the listener also ends the accept if no client ever connected, so
                // awaiting the serving task cannot hang.
                listener.Stop();
                (await serving).Close();
            }
        }
    }
}
