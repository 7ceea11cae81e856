/*
 * Checks that SQLAccess.TrySqlConnect reports success against a running local TDS server. A second
 * case points it at a port where nothing listens and checks that it fails with the message
 * "Connection failed".
 */
using System.Net;
using System.Net.Sockets;
using QualeBex.Core;
using SqlServerStandIn;
using Xunit;

namespace QualeBex.Core.Tests
{
    public class SqlAccessTests
    {
        [Fact]
        public void TrySqlConnectAcceptsTheServerAndReportsAClosedPort()
        {
            TestProfile.Start();
            using (TdsServer server = new TdsServer().Start())
            {
                SQLConnectionModel connection = AnalysisStandIn.Connect(server);

                Assert.True(SQLAccess.TrySqlConnect(connection).Successfull);
                // The first recorded login carries the plain password.
                Assert.Equal("geheim", server.Logins[0].Password);
            }

            // Port 0 lets the operating system pick a free port. Stopping the listener straight
            // away leaves that port with nothing listening.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int closedPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Pass is stored encrypted, as in saved connection models. MaxTimeout 1 keeps the
            // failing attempt short.
            SQLConnectionModel closed = new SQLConnectionModel { Server = "127.0.0.1," + closedPort, Database = "x", User = "sa", Pass = Helper.Encrypt("geheim"), MaxTimeout = 1 };

            Info info = SQLAccess.TrySqlConnect(closed);

            Assert.False(info.Successfull);
            Assert.Equal("Connection failed", info.Message);
        }
    }
}
