/*
 * Download lifecycle states, with implicit values counting up from zero.
 */
namespace Downloads
{
    public enum DownloadStatus
    {
        FinishedDownloading,
        Canceled,
        Failed,
        Started,
        ProgressChanged,
        Downloading,
        Finished
    }
}
