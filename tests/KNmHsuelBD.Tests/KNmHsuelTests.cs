using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmHsuelBD;
using KNmHsuelWCF;
using Xunit;

namespace KNmHsuelBD.Tests
{
    // Drives KNmHsuel as the Delphi COM client does, against the stand-in back end opened in this process.
    public class KNmHsuelTests : IDisposable
    {
        /// <summary>
        /// Computed once for the class; every test and every Restart bind this same port.
        /// </summary>
        static readonly int Port = FreePort();
        // One host per test: Mono's listener can miss a connection that comes in as it starts to wait for the next.
        ServiceHost backend = KNmHsuelService.Open(Port);
        readonly KNmHsuel server = new KNmHsuel();
        /// <summary>
        /// Starts null and goes by ref into every provider call, so its value carries from call to
        /// call within one test.
        /// </summary>
        object ownerData;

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
            // Port 0 lets the system pick a free port; reading LocalEndpoint after Start gives it,
            // and Stop frees it for the host to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Closed rather than aborted: Mono's ServiceHost.Abort stops the listener while it still counts as open,
        // which can crash the process; the client loses its session either way.
        void Restart()
        {
            backend.Close();
            backend = KNmHsuelService.Open(Port);
        }

        int Login(string user, out object dataOut, out string error)
        {
            return server.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error);
        }

        void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("ana", out dataOut, out error));
        }

        void ApplyUpdates(string provider, params byte[][] deltas)
        {
            foreach (var delta in deltas)
            {
                int errorCount;
                Assert.Equal(DBNull.Value, server.AS_ApplyUpdates(provider, delta, -1, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);
            }
        }

        object GetRecords(string provider, object parameters, out int recsOut)
        {
            return server.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData);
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
            // With the host closed, login does not throw: the client gives 1 and a non-empty
            // error.
            backend.Close();
            Assert.Equal(1, Login("ana", out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void AppliedUpdatesAreReadBack()
        {
            Login();
            ApplyUpdates("dspLeido", new byte[] { 1 }, new byte[] { 2, 3 });
            int recsOut;
            Assert.Equal(new object[] { new byte[] { 1 }, new byte[] { 2, 3 } }, GetRecords("dspLeido", DBNull.Value, out recsOut));
            Assert.Equal(2, recsOut);
            Assert.Equal(new object[] { new byte[] { 1 }, new byte[] { 2, 3 } }, GetRecords("dspLeido", new object[] { "ana", 7 }, out recsOut));
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void ProviderNamesNameTheStoredProviders()
        {
            Login();
            ApplyUpdates("dspNombrado", new byte[] { 1 });
            // The names come back as one comma-joined string of every provider stored in this
            // process, other tests' included, hence Contains rather than Equal.
            Assert.Contains("dspNombrado", ((string)server.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void ExecutedParamsAreReturned()
        {
            Login();
            object parameters = new object[] { new object[] { "codigo", 1 }, new object[] { "nombre", "ana" } };
            server.AS_Execute("dspEjecutado", "update", ref parameters, ref ownerData);
            Assert.Equal(parameters, server.AS_GetParams("dspEjecutado", ref ownerData));
        }

        [Fact]
        public void RowAndDataRequestsReturnWhatWasSent()
        {
            Login();
            Assert.Equal(new byte[] { 4, 5 }, server.AS_RowRequest("dspFila", new byte[] { 4, 5 }, 0, ref ownerData));
            Assert.Equal(new object[] { "a", 1 }, server.AS_DataRequest("dspFila", new object[] { "a", 1 }));
            // DBNull.Value sent as Data comes back as a one-element array holding an empty string;
            // Generic below does the same and counts it as 1.
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("dspFila", DBNull.Value));
        }

        [Fact]
        public void GenericEchoesItsInput()
        {
            Login();
            object dataOut;
            Assert.Equal(2, server.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServersDate()
        {
            Login();
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void SalidasAndEmpresaReachTheBackEnd()
        {
            Login();
            server.ActualizarSalidas("NM0001");
            server.AsignaEmpresa(new object[] { "EMP01" });
            // Salidas and Empresa are static fields of the service running in this process, so the
            // test reads them directly.
            Assert.Equal("NM0001", KNmHsuelService.Salidas);
            Assert.Equal(new object[] { "EMP01" }, KNmHsuelService.Empresa);
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesOnePathPerProgram()
        {
            Login();
            object dataOut;
            server.BuscarPathProgramaArreglo(new object[] { "NM0001", "NM0002" }, "/kactus", "A", "ana", out dataOut);
            // Path.Combine joins "/kactus" with each code, so "NM0001" gives "/kactus/NM0001", one
            // entry per program in the same order.
            Assert.Equal(new object[] { "/kactus/NM0001", "/kactus/NM0002" }, dataOut);
        }

        [Fact]
        public void GenerarRMTGivesTheBackEndsAnswer()
        {
            Login();
            Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQLGivesItsData()
        {
            Login();
            object dataOut;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void LostSessionsAreOpenedAndLoggedInAgain()
        {
            Login();
            ApplyUpdates("dspReconectado", new byte[] { 1 });
            Restart();
            int recsOut;
            Assert.Equal(new object[] { new byte[] { 1 } }, GetRecords("dspReconectado", DBNull.Value, out recsOut));
            Restart();
            ApplyUpdates("dspReconectado", new byte[] { 2 });
            Restart();
            object dataOut;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        }

        [Fact]
        public void FaultsComeBackAsCOMExceptions()
        {
            object dataOut;
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out dataOut)).Message);
            Login();
            int recsOut;
            Assert.Contains("Proveedor desconocido: dspNinguno",
                Assert.Throws<COMException>(() => GetRecords("dspNinguno", DBNull.Value, out recsOut)).Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            Login();
            server.Dispose();
            object dataOut;
            // After Dispose the call throws COMException instead of reopening the session.
            Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out dataOut));
        }
    }
}
