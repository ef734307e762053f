using System.IO;
using AirScreenPCClient;
using Xunit;

namespace AirScreenPCClient.Tests
{
    /// <summary>
    /// Sending dropped files reads them whole; saving received annotations writes through the stream.
    /// </summary>
    public class FileWrapperTests
    {
        [Fact]
        public void ReadDataFillsDataFromTheFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5 });
            try
            {
                FileWrapper wrapper = new FileWrapper(7, 5, Path.GetFileName(path));
                wrapper.ReadData(path);

                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, wrapper.data);
                Assert.Equal(5, wrapper.left);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WriteDataThenCloseWritesThroughTheStream()
        {
            string path = Path.GetTempFileName();
            try
            {
                FileWrapper wrapper = new FileWrapper(7, 3, new FileStream(path, FileMode.Append));
                wrapper.WriteData(new byte[] { 9, 9, 1, 2, 3 }, 2, 3);
                wrapper.Close();

                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
