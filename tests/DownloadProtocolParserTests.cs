/*
 * Tests the static DownloadProtocolParser. IsProtocolForScheme is expected to ignore case and to
 * reject null, empty and non-URI text. Parse is expected to decode percent-escaped query values
 * and to throw InvalidProtocolException for text that is not a link.
 */
using Downloads.Protocol;
using Xunit;

namespace Downloads.Tests
{
    public class DownloadProtocolParserTests
    {
        [Theory]
        [InlineData("downloads://get?url=x", true)]
        [InlineData("DownLoads://get?url=x", true)]
        [InlineData("other://get?url=x", false)]
        [InlineData(null, false)]
        [InlineData("", false)]
        [InlineData("not a link", false)]
        public void IsProtocolForScheme_MatchesOnlyTheSchemeOfAnAbsoluteUri(string protocol, bool expected)
        {
            Assert.Equal(expected, DownloadProtocolParser.IsProtocolForScheme(protocol, "downloads"));
        }

        [Fact]
        public void Parse_ReturnsTheQueryValues()
        {
            // The url value is percent-encoded so that its own colon and slashes do not break the
            // outer link's query.
            var values = DownloadProtocolParser.Parse("downloads://get?url=http%3A%2F%2Fhost%2Flinks%2Fa.bin&token=abc");

            Assert.Equal("http://host/links/a.bin", values["url"]);
            Assert.Equal("abc", values["token"]);
        }

        [Fact]
        public void Parse_ThrowsInvalidProtocolExceptionForAnUnparseableLink()
        {
            Assert.Throws<InvalidProtocolException>(() => DownloadProtocolParser.Parse("not a link"));
        }
    }
}
