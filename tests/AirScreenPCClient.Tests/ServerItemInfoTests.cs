using AirScreenPCClient;
using Xunit;

namespace AirScreenPCClient.Tests
{
    /// <summary>
    /// The rules the server list rests on: a receiver with a PIN is locked, and an item that stops
    /// being renewed runs out after 20 decrements.
    /// </summary>
    public class ServerItemInfoTests
    {
        [Fact]
        public void EmptyPinLeavesItUnlockedAndAnyOtherPinLocksIt()
        {
            Assert.False(new ServerItemInfo("TV", "10.0.0.2", "", "").IsLocked);
            Assert.True(new ServerItemInfo("TV", "10.0.0.2", "", "1234").IsLocked);
        }

        [Fact]
        public void PinCodeSetterFlipsIsLocked()
        {
            ServerItemInfo item = new ServerItemInfo("TV", "10.0.0.2", "", "");

            item.PinCode = "1234";
            Assert.True(item.IsLocked);

            item.PinCode = "";
            Assert.False(item.IsLocked);
        }

        [Fact]
        public void DecreaseTtlCountsDownFromTwentyAndRenewTtlRestoresIt()
        {
            ServerItemInfo item = new ServerItemInfo("TV", "10.0.0.2", "", "");
            Assert.Equal(20, item.Ttl);

            for (int i = 0; i < 20; i++)
            {
                item.DecreaseTtl();
            }
            Assert.Equal(0, item.Ttl);

            item.RenewTtl();
            Assert.Equal(20, item.Ttl);
        }
    }
}
