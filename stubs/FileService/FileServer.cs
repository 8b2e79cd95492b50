// Stand-in for the outside download service: it answers the link requests of DownloadUrlRetriever
// and serves the files that WebClientWrapper downloads, with only what the library calls.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace FileService
{
    /// <summary>
    /// GET links/{name} with the bearer token answers {"DownloadUrl": "{prefix}files/{name}"};
    /// GET files/{name} answers the bytes of that file in the folder.
    /// </summary>
    public class FileServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _basePath;
        private readonly string _folder;
        private readonly string _token;

        public FileServer(string prefix, string folder, string token)
        {
            _basePath = new Uri(prefix).AbsolutePath;
            _folder = folder;
            _token = token;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath.Substring(_basePath.Length);
            var name = path.Substring(path.IndexOf('/') + 1);
            var file = Path.Combine(_folder, Uri.UnescapeDataString(name));

            if (path.StartsWith("links/"))
            {
                if (request.Headers["Authorization"] != $"Bearer {_token}")
                {
                    response.StatusCode = 401;
                }
                else
                {
                    var downloadUrl = new Uri(request.Url, "../files/" + name);
                    var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { DownloadUrl = downloadUrl.AbsoluteUri }));
                    response.ContentType = "application/json";
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
            else if (path.StartsWith("files/") && File.Exists(file))
            {
                using (var stream = File.OpenRead(file))
                {
                    response.ContentType = "application/octet-stream";
                    response.ContentLength64 = stream.Length;
                    stream.CopyTo(response.OutputStream);
                }
            }
            else
            {
                response.StatusCode = 404;
            }

            response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: FileService.exe <prefix> <folder> <token>");
                Environment.Exit(2);
            }

            using (new FileServer(args[0], args[1], args[2]))
            {
                Console.WriteLine($"Serving {Path.GetFullPath(args[1])} at {args[0]}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
