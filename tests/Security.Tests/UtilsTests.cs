/*
 * Checks that Utils.IPToInt and IntToIP round-trip an address whose octets are above 127, and that
 * unparsable text packs to zero.
 */
using Launcher.Models;
using Xunit;

namespace Security.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void AddressWithHighOctetsMakesTheRoundTrip()
        {
            Assert.Equal("192.168.200.255", Utils.IntToIP(Utils.IPToInt("192.168.200.255")));
        }

        [Theory]
        [InlineData("not an address")]
        [InlineData("10.0.0.x")]
        public void UnparsableTextPacksToZero(string text)
        {
            Assert.Equal(0, Utils.IPToInt(text));
        }
    }
}
