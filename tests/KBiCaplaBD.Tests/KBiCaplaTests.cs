using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using Xunit;

namespace KBiCaplaBD.Tests
{
    /// <summary>
    /// Each test opens the stand-in service on a free loopback port and goes through KBiCapla as a
    /// COM client would. The stand-in's console lines show what crossed the wire.
    /// </summary>
    public class KBiCaplaTests : IDisposable
    {
        /// <summary>
        /// Console.SetOut is process-wide, so the writer in use before the test is kept to put back
        /// in Dispose.
        /// </summary>
        readonly TextWriter console = Console.Out;
        /// <summary>
        /// The service runs in this process and its Log writes to Console, so every call it handles
        /// lands here.
        /// </summary>
        readonly StringWriter serviceLog = new StringWriter();
        /// <summary>
        /// Fixed for the instance, so the reconnect test can reopen a host on the same port the
        /// client still points at.
        /// </summary>
        readonly int port = FreePort();
        ServiceHost host;

        public KBiCaplaTests()
        {
            Console.SetOut(serviceLog);
            host = KBiCaplaWCF.Program.Open(port);
        }

        public void Dispose()
        {
            host.Abort();
            Console.SetOut(console);
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped so the
            // service can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        KBiCapla Connected()
        {
            var appServer = new KBiCapla();
            appServer.Set_Appserver("localhost", port.ToString());
            return appServer;
        }

        KBiCapla LoggedIn(string user)
        {
            var appServer = Connected();
            object dataOut;
            string error;
            appServer.ProgramLogin(new object[] { user }, out dataOut, out error);
            return appServer;
        }

        [Fact]
        public void Set_Appserver_ConnectsToTheServiceAtHostAndPort()
        {
            var appServer = Connected();
            appServer.BuscarFechaServidor();
            Assert.Contains("BuscarFechaServidor()", serviceLog.ToString());
            Assert.ThrowsAny<Exception>(() =>
            {
                var elsewhere = new KBiCapla();
                // A second free port has nothing listening on it, so the call is expected to
                // throw.
                elsewhere.Set_Appserver("localhost", FreePort().ToString());
                elsewhere.BuscarFechaServidor();
            });
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServiceCodeOutputAndError()
        {
            var appServer = Connected();
            object dataOut;
            string error;

            Assert.Equal(0, appServer.ProgramLogin(new object[] { "ana", "01" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana", "01" }, dataOut);
            Assert.Equal("", error);

            Assert.Equal(1, appServer.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Empty((object[])dataOut);
            Assert.Equal("Login refused: no user given", error);
        }

        [Fact]
        public void MidasReads_NormalizeParamsAndData()
        {
            IAppServer midas = LoggedIn("ana");
            object ownerData = null;
            int errorCount, recsOut;
            midas.AS_ApplyUpdates("Reads", "packet", -1, out errorCount, ref ownerData);

            object parameters = DBNull.Value;
            // A null CommandText and DBNull parameters are expected to reach the service as "" and
            // {""}, and the ref parameters to come back as {""}.
            Assert.Equal("packet", midas.AS_GetRecords("Reads", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { "" }, parameters);
            // A single value is expected to be wrapped: 5 goes out, and comes back, as {5}.
            parameters = 5;
            midas.AS_GetRecords("Reads", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal(new object[] { 5 }, parameters);
            Assert.Contains("AS_GetRecords(\"Reads\", -1, 0, \"\", {\"\"}, null)", serviceLog.ToString());
            Assert.Contains("AS_GetRecords(\"Reads\", -1, 0, \"\", {5}, null)", serviceLog.ToString());

            Assert.Contains("Reads", (string)midas.AS_GetProviderNames());
            Assert.Equal("Reads", midas.AS_GetParams("Reads", ref ownerData));
            Assert.Equal("row", midas.AS_RowRequest("Reads", "row", 1, ref ownerData));
            Assert.Equal("a,b", midas.AS_DataRequest("Reads", new object[] { "a", "b" }));
            Assert.Equal("", midas.AS_DataRequest("Reads", DBNull.Value));
            Assert.Contains("AS_DataRequest(\"Reads\", {\"\"})", serviceLog.ToString());
        }

        [Fact]
        public void MidasWrites_ApplyAndExecute()
        {
            IAppServer midas = LoggedIn("ana");
            object ownerData = null;
            int errorCount = -1;
            // The service returns null here; the test expects KBiCapla to hand back DBNull.Value
            // instead.
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("Writes", new byte[] { 1, 2 }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            object parameters = "p";
            // The service puts CommandText into OwnerData, so it comes back as "UPDATE t", while
            // the parameters are expected back unwrapped as "p".
            midas.AS_Execute("Writes", "UPDATE t", ref parameters, ref ownerData);
            Assert.Equal("UPDATE t", ownerData);
            Assert.Equal("p", parameters);
        }

        [Fact]
        public void GenericAndEjecutarSQL_PassArraysAndStatus()
        {
            var appServer = LoggedIn("ana");
            object dataOut;
            Assert.Equal(2, appServer.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, dataOut);
            // DBNull is expected to become {""}, so the service, which returns the input length,
            // answers 1.
            Assert.Equal(1, appServer.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);

            string error;
            Assert.Equal(1, appServer.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerDate()
        {
            Assert.InRange(LoggedIn("ana").BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Bookkeeping_ReachesTheService()
        {
            var appServer = LoggedIn("ana");
            appServer.ActualizarSalidas("P1");
            object paths;
            appServer.BuscarPathProgramaArreglo(new object[] { "P1" }, "x=1", "A", "ana", out paths);
            // The service appends the three strings to the program array: {"P1"} becomes {"P1",
            // "x=1", "A", "ana"}.
            Assert.Equal(new object[] { "P1", "x=1", "A", "ana" }, paths);
            Assert.Equal(3, appServer.GenerarRMT(new object[] { "a", "b", "c" }));
            appServer.AsignaEmpresa(new object[] { "01" });
            Assert.Contains("ActualizarSalidas(\"P1\")", serviceLog.ToString());
            Assert.Contains("AsignaEmpresa({\"01\"})", serviceLog.ToString());
        }

        [Fact]
        public void DroppedSession_ReconnectsReplaysTheLoginAndRepeats()
        {
            IAppServer accepted = LoggedIn("ana");
            // LoggedIn ignores the status, so this client holds a session whose login the service
            // refused.
            IAppServer refused = LoggedIn("");
            object ownerData = null, parameters = DBNull.Value;
            int errorCount, recsOut;
            accepted.AS_ApplyUpdates("Reconnect", "kept", -1, out errorCount, ref ownerData);

            // Closing the host drops both sessions; the reopened host shares the static store, so
            // "kept" is still there.
            host.Close();
            host = KBiCaplaWCF.Program.Open(port);

            // The call on the dropped session is expected to reconnect, replay the login and
            // return the stored packet.
            Assert.Equal("kept", accepted.AS_GetRecords("Reconnect", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            // The replayed login fails again, and its error text is expected as the COMException
            // message.
            var error = Assert.Throws<COMException>(() => refused.AS_GetRecords("Reconnect", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal("Login refused: no user given", error.Message);
        }

        [Fact]
        public void Failures_BecomeCOMExceptions()
        {
            var appServer = LoggedIn("ana");
            // Service faults and wrongly shaped arguments are expected as COMExceptions without
            // .NET type names, a cast failure in GenerarRMT with the exception type at the start,
            // while Generic lets the InvalidCastException through.
            Assert.DoesNotContain("System.", Assert.Throws<COMException>(() => appServer.ActualizarSalidas("")).Message);
            object dataOut;
            string error;
            Assert.DoesNotContain("System.", Assert.Throws<COMException>(() => appServer.ProgramLogin("ana", out dataOut, out error)).Message);
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => appServer.GenerarRMT("a")).Message);
            Assert.Throws<InvalidCastException>(() => appServer.Generic("a", out dataOut));
        }

        [Fact]
        public void Dispose_ReleasesTheChannel()
        {
            new KBiCapla().Dispose();
            var appServer = LoggedIn("ana");
            appServer.Dispose();
            // After Dispose the channel is gone, so a call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => appServer.BuscarFechaServidor());
        }
    }
}
