/*
 * Gives tests a FileServer on a loopback port, serving a fresh temporary folder that is created in
 * the constructor and deleted along with the server on Dispose. It also offers helpers to find a
 * free port and to run async code on a thread with a running dispatcher.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Downloads.Example;
using FileService;

namespace Downloads.Tests
{
    /// <summary>
    /// The stub file service on a free loopback port, serving a new temporary folder.
    /// </summary>
    internal sealed class TestService : IDisposable
    {
        public const string Token = "secret";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor, so Folder and Prefix are already set when
        /// the server is created.
        /// </summary>
        public readonly string Prefix = $"http://127.0.0.1:{FreePort()}/";
        private readonly FileServer _server;

        public TestService()
        {
            Directory.CreateDirectory(Folder);
            _server = new FileServer(Prefix, Folder, Token);
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so the
            // FileServer can bind to the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs the job on a new thread with a running dispatcher, as WebClientWrapper needs.
        /// </summary>
        public static void OnDispatcher(Func<Task> job)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    DispatcherLoop.Run(job);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }) { IsBackground = true };
            thread.Start();
            // A job still running after a minute is left behind; IsBackground stops that thread
            // from keeping the test process alive.
            if (!thread.Join(TimeSpan.FromMinutes(1)))
            {
                throw new TimeoutException();
            }
            if (error != null)
            {
                // Wrapping throws on the test thread with the job's exception as the inner
                // exception, including a failed assertion made inside the job.
                throw new AggregateException(error);
            }
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
