using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using SubViewer.WebService;
using Xunit;

namespace SubViewer.Tests
{
    public class VersionServiceTests
    {
        [Fact]
        public void ContractReadsTheVersionOfASoftware()
        {
            string folder = Directory.CreateTempSubdirectory("versions").FullName;
            File.WriteAllText(Path.Combine(folder, "Player.xml"),
                              "<NewDataSet><Software><Version>7</Version><VersionString>7.1 beta</VersionString></Software></NewDataSet>");
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            HttpListener service = VersionService.Program.Start(url, folder);
            try
            {
                WebServiceVersionSoap client = new ChannelFactory<WebServiceVersionSoap>(new BasicHttpBinding(), new EndpointAddress(url)).CreateChannel();
                Assert.Equal(7, client.GetVersion("Player"));
                Assert.Equal("7.1 beta", client.GetVersionString("Player"));
                DataTable table = client.GetUpdateXmlFile("Player").Tables["Software"];
                Assert.Equal(1, table.Rows.Count);
                Assert.Equal("7", table.Rows[0]["Version"]);
                Assert.Equal(0, client.GetVersion("Unknown"));
            }
            finally
            {
                service.Stop();
                Directory.Delete(folder, true);
            }
        }
    }
}
