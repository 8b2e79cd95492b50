/*
 * Runs DownloadUrlRetriever over loopback HTTP against the file service stub. The right bearer
 * token is expected to give the files/ address the stub builds, and a wrong token, which the stub
 * answers with 401, is expected to throw a WebException.
 */
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Downloads.Tests
{
    public class DownloadUrlRetrieverTests
    {
        [Fact]
        public async Task GetDownloadUrl_ReturnsTheServicesAddressOnlyForTheRightToken()
        {
            using (var service = new TestService())
            {
                var retriever = new DownloadUrlRetriever();

                Assert.Equal(service.Prefix + "files/a.bin",
                    await retriever.GetDownloadUrl(service.Prefix + "links/a.bin", TestService.Token, "Tests"));
                await Assert.ThrowsAsync<WebException>(
                    () => retriever.GetDownloadUrl(service.Prefix + "links/a.bin", "wrong", "Tests"));
            }
        }
    }
}
