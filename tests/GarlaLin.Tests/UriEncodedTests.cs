/*
 * Checks that UriEncoded's ToString percent-escapes non-ASCII letters as their UTF-8 bytes (ž
 * gives %C5%BE) and a space as %20.
 */
using Xunit;

namespace GarlaLin.Tests
{
    public class UriEncodedTests
    {
        [Fact]
        public void StreamAddressIsHandedOnEscaped()
        {
            var uri = new UriEncoded("https://cdn.example/živě tv/stream.m3u8");

            Assert.Equal("https://cdn.example/%C5%BEiv%C4%9B%20tv/stream.m3u8", uri.ToString());
        }
    }
}
