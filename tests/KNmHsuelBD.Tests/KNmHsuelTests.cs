using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmHsuelBD;
using KNmHsuelWCF;
using Xunit;

namespace KNmHsuelBD.Tests
{
    // Drives KNmHsuel as the Delphi COM client does, against the stand-in back end opened in this process.
    public class KNmHsuelTests : IDisposable
    {
        static readonly int Port = FreePort();
        ServiceHost backend = KNmHsuelService.Open(Port);
        readonly KNmHsuel server = new KNmHsuel();

        public KNmHsuelTests()
        {
            server.Set_Appserver("localhost", Port.ToString());
        }

        public void Dispose()
        {
            server.Dispose();
            backend.Close();
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        int Login(string user, out object dataOut, out string error)
        {
            return server.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
        }

        [Fact]
        public void ProgramLoginAnswersTheUserOrItsAbsence()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", out dataOut, out error));
            Assert.Equal(new object[] { "ana", "clave" }, dataOut);
            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Equal("Falta el usuario", error);
        }
    }
}
