/*
 * Tests DownloadManager against a fake launcher and fake downloaders, so no network or dispatcher
 * is involved. FixedGuidGenerator lets a test choose the id the next download gets. FakeLauncher
 * hands out its current FakeDownloader and puts a fresh one in its place, so a test can take the
 * downloader before starting and later check what the manager called on it. The tests cover scheme
 * matching, which failures are ignored, reported or passed on, and cancel and retry by id.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Downloads.Protocol;
using Xunit;

namespace Downloads.Tests
{
    public class DownloadManagerTests
    {
        private const string Link = "downloads://get?url=x";

        private class FixedGuidGenerator : IGuidGenerator
        {
            /// <summary>
            /// Public and settable, so a test chooses the id for the next download; every call
            /// returns the same value until it is changed.
            /// </summary>
            public Guid Next = Guid.NewGuid();

            public Guid GetNewGuid() => Next;
        }

        private class FakeDownloader : IDownloader
        {
            public int Starts, Cancels;
            public Exception Failure;
            public string ReportedFailure;
            public bool Downloading;

            /// <summary>
            /// Adding and removing do nothing, so no test ever sees a download finish.
            /// </summary>
            public event EventHandler<DownloadFinishedEventArgs> DownloadFinished { add { } remove { } }

            public Task DownloadAsync()
            {
                Starts++;
                // Setting Failure makes the returned task fault with it, which stands for a
                // download that fails after it has started.
                return Failure == null ? Task.CompletedTask : Task.FromException(Failure);
            }

            public void CancelDownload() => Cancels++;

            public void ReportFailure(string message) => ReportedFailure = message;

            public bool IsDownloading() => Downloading;
        }

        private class FakeLauncher : IDownloadLauncher
        {
            public Exception UrlFailure;
            public Guid DownloadId;
            public string DownloadUrl;
            public FakeDownloader Downloader = new FakeDownloader();

            public string ProtocolScheme => "downloads";

            public Task<string> GetUrlFromProtocol(string protocol) =>
                UrlFailure == null ? Task.FromResult("http://host/files/" + protocol.Length) : Task.FromException<string>(UrlFailure);

            public IDownloader GetNewDownloader(in Guid downloadId, string downloadUrl)
            {
                DownloadId = downloadId;
                DownloadUrl = downloadUrl;
                // Hands out the current fake and replaces it, so each download gets its own
                // downloader, and the one read before a start is the one the manager receives.
                var downloader = Downloader;
                Downloader = new FakeDownloader();
                return downloader;
            }
        }

        private readonly FakeLauncher _launcher = new FakeLauncher();
        private readonly FixedGuidGenerator _guids = new FixedGuidGenerator();
        private readonly DownloadManager _manager;
        private int _failedToStart;

        public DownloadManagerTests()
        {
            _manager = new DownloadManager(new[] { _launcher }, _guids);
            _manager.DownloadFailedToStart += (s, e) => _failedToStart++;
        }

        private async Task<FakeDownloader> StartAsync(Guid id)
        {
            // Read before starting, because GetNewDownloader swaps the field for a fresh fake.
            var downloader = _launcher.Downloader;
            _guids.Next = id;
            await _manager.DownloadAsync(Link);
            return downloader;
        }

        [Fact]
        public void IsDownloadProtocol_HoldsOnlyForALaunchersScheme()
        {
            Assert.True(_manager.IsDownloadProtocol(Link));
            Assert.False(_manager.IsDownloadProtocol("other://get?url=x"));
        }

        [Fact]
        public async Task DownloadAsync_IgnoresALinkNoLauncherClaims()
        {
            await _manager.DownloadAsync("other://get?url=x");

            // DownloadUrl still being null shows that GetNewDownloader was never called.
            Assert.Null(_launcher.DownloadUrl);
            Assert.Equal(0, _failedToStart);
        }

        [Fact]
        public async Task DownloadAsync_StartsTheLaunchersDownloaderWithTheAddressAndId()
        {
            var id = Guid.NewGuid();
            var downloader = await StartAsync(id);

            Assert.Equal("http://host/files/" + Link.Length, _launcher.DownloadUrl);
            Assert.Equal(id, _launcher.DownloadId);
            Assert.Equal(1, downloader.Starts);
        }

        [Fact]
        public async Task DownloadAsync_IgnoresAnInvalidLinkButRaisesFailedToStartOnAWebError()
        {
            // An InvalidProtocolException from the address lookup is expected to be dropped
            // silently, while a WebException raises DownloadFailedToStart once; in neither case is
            // a downloader created.
            _launcher.UrlFailure = new InvalidProtocolException();
            await _manager.DownloadAsync(Link);
            Assert.Equal(0, _failedToStart);

            _launcher.UrlFailure = new WebException("unauthorized");
            await _manager.DownloadAsync(Link);
            Assert.Equal(1, _failedToStart);
            Assert.Null(_launcher.DownloadUrl);
        }

        [Fact]
        public async Task DownloadAsync_ReportsADownloadFailureButPassesOnACancellation()
        {
            // A failure that is not a cancellation is expected to reach the downloader's
            // ReportFailure with the exception's message and not to be rethrown.
            _launcher.Downloader.Failure = new InvalidOperationException("disk full");
            var failed = await StartAsync(Guid.NewGuid());
            Assert.Equal("disk full", failed.ReportedFailure);

            // Read after the first start, so this is the fresh fake the next download will
            // receive.
            var cancelled = _launcher.Downloader;
            cancelled.Failure = new WebException("cancelled", WebExceptionStatus.RequestCanceled);
            // A RequestCanceled WebException is expected to come back out of DownloadAsync
            // unreported, which is what Program's catch depends on.
            await Assert.ThrowsAsync<WebException>(() => _manager.DownloadAsync(Link));
            Assert.Null(cancelled.ReportedFailure);
        }

        [Fact]
        public async Task CancelAndRetry_ActOnTheDownloadsById()
        {
            var first = await StartAsync(Guid.NewGuid());
            var secondId = Guid.NewGuid();
            var second = await StartAsync(secondId);

            _manager.CancelDownload(secondId);
            Assert.Equal(0, first.Cancels);
            Assert.Equal(1, second.Cancels);

            // Trace: cancelling the second id gives counts 0 and 1, and cancelling all gives 1 and
            // 2.
            _manager.CancelAllDownloads();
            Assert.Equal(1, first.Cancels);
            Assert.Equal(2, second.Cancels);

            // Retrying the second id starts it again, to 2 starts, while an unknown id starts
            // nothing, leaving the first at 1.
            await _manager.RetryDownload(secondId);
            await _manager.RetryDownload(Guid.NewGuid());
            Assert.Equal(1, first.Starts);
            Assert.Equal(2, second.Starts);
        }

        [Fact]
        public async Task AnyDownloadsInProgress_FollowsTheDownloaders()
        {
            var downloader = await StartAsync(Guid.NewGuid());
            // A started fake reports false, so the manager must ask its downloaders rather than
            // count its starts.
            Assert.False(_manager.AnyDownloadsInProgress());

            downloader.Downloading = true;
            Assert.True(_manager.AnyDownloadsInProgress());
        }
    }
}
