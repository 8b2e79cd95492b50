/*
 * Pairs a download status with an array of extra values, which params lets callers pass inline.
 */
namespace Downloads
{
    public class DownloadProgress
    {
        public DownloadProgress(DownloadStatus status, params object[] data)
        {
            Status = status;
            Data = data;
        }

        public DownloadStatus Status { get; }

        public object[] Data { get; }
    }
}
