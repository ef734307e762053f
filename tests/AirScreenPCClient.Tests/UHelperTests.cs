using System.IO;
using System.Xml.Linq;
using AirScreenPCClient;
using Xunit;

namespace AirScreenPCClient.Tests
{
    /// <summary>
    /// Connecting by a typed address rests on finding the address in the IP box's text, and the
    /// IP box starts from the last address saved in ClientConfig.xml.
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

        [Fact]
        public void WriteKeyValueToXMLKeepsTheStoredValueForNull()
        {
            // UHelper writes ./ClientConfig.xml until a config is loaded.
            string oldDirectory = Directory.GetCurrentDirectory();
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            Directory.SetCurrentDirectory(directory);
            try
            {
                UHelper.WriteKeyValueToXML("LastConnectServerIP", "192.168.1.20");
                UHelper.WriteKeyValueToXML("LastConnectServerIP", null);

                Assert.Equal("192.168.1.20", (string)XDocument.Load("ClientConfig.xml").Root.Element("LastConnectServerIP"));
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDirectory);
                Directory.Delete(directory, true);
            }
        }
    }
}
