using SelraLor;
using Xunit;

namespace SybeTix.Tests
{
    public class AmplifierIpTests
    {
        [Fact]
        public void AmplifierIpWithOctetOutsideByteRangeIsInvalid()
        {
            Assert.True(Misc.IsIPaddressValid("172.27.27.1"));
            // Octets 256 and -1 fall outside 0..255.
            Assert.False(Misc.IsIPaddressValid("172.27.27.256"));
            Assert.False(Misc.IsIPaddressValid("172.27.-1.1"));
        }
    }
}
