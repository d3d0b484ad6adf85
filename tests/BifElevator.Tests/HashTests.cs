using belreren.M3U;
using Xunit;

namespace BifElevator.Tests
{
    public class HashTests
    {
        [Fact]
        public void DigestsAreCutToLengthInTheChosenCase()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hash.Md5Hash("abc", 0, 'A', null));
            Assert.Equal("ba7816bf", Hash.Sha256Hash("abc", 8, 'a', null));
        }
    }
}
