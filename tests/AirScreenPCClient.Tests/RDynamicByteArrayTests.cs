using RTools;
using Xunit;

namespace AirScreenPCClient.Tests
{
    /// <summary>
    /// The ring buffer keeps one slot empty, so capacity 8 holds at most 7 bytes, also once it wraps.
    /// </summary>
    public class RDynamicByteArrayTests
    {
        [Fact]
        public void InsertIntoAFullWrappedBufferIsRejected()
        {
            RDynamicByteArray array = new RDynamicByteArray(8);
            byte[] read = new byte[7];

            Assert.True(array.insert(new byte[] { 1, 2, 3, 4, 5, 6, 7 }, 0, 7));
            Assert.True(array.remove(read, 0, 3));
            Assert.True(array.insert(new byte[] { 8, 9, 10 }, 0, 3));

            Assert.False(array.insert(new byte[] { 11 }, 0, 1));
            Assert.Equal(7, array.Count);
            Assert.True(array.remove(read, 0, 7));
            Assert.Equal(new byte[] { 4, 5, 6, 7, 8, 9, 10 }, read);
        }
    }
}
