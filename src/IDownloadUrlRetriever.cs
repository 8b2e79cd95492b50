/*
 * Contract for fetching a download URL using a token and a user agent.
 */
using System.Threading.Tasks;

namespace Downloads
{
    public interface IDownloadUrlRetriever
    {
        Task<string> GetDownloadUrl(string url, string token, string userAgent);
    }
}
