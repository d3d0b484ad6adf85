using belreren.Extensions;
using Xunit;

namespace BifElevator.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void PortalAddressesMustBeHttpWithAHost()
        {
            Assert.True("http://tv.example.com:8080/c/".IsValidPortal());
            Assert.False("ftp://tv.example.com/".IsValidPortal());
            Assert.False("".IsValidPortal());
        }

        [Fact]
        public void MacAddressesAreSixHexPairsJoinedByColons()
        {
            Assert.True("00:1A:79:ab:CD:ef".IsValidMac());
            Assert.False("00-1A-79-AB-CD-EF".IsValidMac());
            Assert.False(((string)null).IsValidMac());
        }
    }
}
