using AirScreenPCClient;
using Xunit;

namespace AirScreenPCClient.Tests
{
    /// <summary>
    /// Connecting by a typed address rests on finding the address in the IP box's text.
    /// </summary>
    public class UHelperTests
    {
        [Fact]
        public void MatchIPAddressFindsTheAddressOrGivesNull()
        {
            Assert.Equal("192.168.1.20", UHelper.MatchIPAddress(" tv 192.168.1.20 "));
            Assert.Null(UHelper.MatchIPAddress("Living room TV"));
            Assert.Null(UHelper.MatchIPAddress("300.1.2.3"));
            Assert.Null(UHelper.MatchIPAddress(""));
        }
    }
}
