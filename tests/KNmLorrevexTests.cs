using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using KNmLorrevexBD;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the stand-in application server as its own process on a free port.
    /// </summary>
    public class ServerProcess : IDisposable
    {
        /// <summary>
        /// The port is picked once, so Start can restart the server on the port that existing
        /// clients were set to.
        /// </summary>
        public readonly string Port;
        private Process server;

        public ServerProcess()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public void Start()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", exe + " " + Port) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, which it does only after its host is
            // open, so Start returns once connections can be made.
            server.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Waits for the exit so the old process has ended before Start runs a new one on the same
        /// port.
        /// </summary>
        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }

    public class KNmLorrevexTests : IClassFixture<ServerProcess>
    {
        // Every client stays referenced, so that no finalized channel ends its session while
        // another connects: Mono's service then loses the new connection.
        private static readonly List<KNmLorrevex> clients = new List<KNmLorrevex>();
        private readonly ServerProcess server;
        private object owner;
        private object dataOut;
        private string error;
        private int count;

        public KNmLorrevexTests(ServerProcess server)
        {
            this.server = server;
        }

        /// <summary>
        /// A null password skips the login. Otherwise the login's count, data and error go to the
        /// fields for the test to check.
        /// </summary>
        private KNmLorrevex Connect(string password = "clave1")
        {
            KNmLorrevex lorrevex = new KNmLorrevex();
            lorrevex.Set_Appserver("localhost", server.Port);
            clients.Add(lorrevex);
            if (password != null)
                count = lorrevex.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
            return lorrevex;
        }

        private static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        [Fact]
        public void ProgramLoginReturnsTheServersDataOrOneWithTheError()
        {
            Connect();
            Assert.Equal(0, count);
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Connect("mala");
            Assert.Equal(1, count);
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void CallsBeforeALoginComeBackAsTheServersReason()
        {
            KNmLorrevex lorrevex = Connect(null);
            // The server's fault is expected to reach the caller as a COMException that carries
            // the fault's text.
            Assert.Equal("A login is needed before any other call", Assert.Throws<COMException>(() => lorrevex.AS_GetProviderNames()).Message);
            Assert.Equal("A login is needed before any other call", Assert.Throws<COMException>(() => lorrevex.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void GetProviderNamesAndParamsDescribeTheTables()
        {
            KNmLorrevex lorrevex = Connect();
            Assert.Contains("EMPLEADOS", ((string)lorrevex.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("CODIGO\tNOMBRE", Text(lorrevex.AS_GetParams("EMPLEADOS", ref owner)));
            Assert.Contains("no such table", Assert.Throws<COMException>(() => lorrevex.AS_GetParams("NADA", ref owner)).Message);
        }

        [Fact]
        public void GetRecordsSendsNullsAsEmptyAndWrapsASingleParam()
        {
            KNmLorrevex lorrevex = Connect();
            object parameters = DBNull.Value;
            // DBNull parameters and a null command are expected to arrive as an empty parameter
            // and an empty command, so the server reads the whole table. Count 2 stops it after
            // two rows.
            Assert.Equal("CODIGO\tNOMBRE\n1\tMarta\n2\tPedro", Text(lorrevex.AS_GetRecords("EMPLEADOS", 2, out count, 0, null, ref parameters, ref owner)));
            Assert.Equal(2, count);
            parameters = 2;
            // -1 never equals the server's row counter, so all matching rows come back. Afterwards
            // the by-ref parameters are expected to be an empty string.
            Assert.Equal("NOMBRE\nPedro", Text(lorrevex.AS_GetRecords("EMPLEADOS", -1, out count, 0, "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = ?", ref parameters, ref owner)));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ApplyUpdatesReturnsNullOrTheFailedRows()
        {
            KNmLorrevex lorrevex = Connect();
            // A clean update gives null from the server, which is expected here as DBNull.Value.
            Assert.Equal(DBNull.Value, lorrevex.AS_ApplyUpdates("EMPLEADOS", Encoding.UTF8.GetBytes("CODIGO\tNOMBRE\n10\tLucia"), -1, out count, ref owner));
            Assert.Equal(0, count);
            Assert.Equal("CODIGO\tNOMBRE\n10\tLucia", Text(lorrevex.AS_RowRequest("EMPLEADOS", 10, 0, ref owner)));
            // The insert for the seeded key 1 is expected to fail. It comes back under an added
            // ERROR column followed by the database's message, so only the start is compared.
            Assert.StartsWith("CODIGO\tNOMBRE\tERROR\n1\tOtra\t", Text(lorrevex.AS_ApplyUpdates("EMPLEADOS", Encoding.UTF8.GetBytes("CODIGO\tNOMBRE\n1\tOtra"), -1, out count, ref owner)));
            Assert.Equal(1, count);
        }

        [Fact]
        public void DataRequestCountsTheKnownItems()
        {
            KNmLorrevex lorrevex = Connect();
            Assert.Equal(2, lorrevex.AS_DataRequest("EMPLEADOS", new object[] { 1, 3, 99 }));
            Assert.Equal(0, lorrevex.AS_DataRequest("EMPLEADOS", DBNull.Value));
        }

        [Fact]
        public void ExecuteRunsTheCommandWithItsParam()
        {
            KNmLorrevex lorrevex = Connect();
            object parameters = "Eva";
            lorrevex.AS_Execute("EMPLEADOS", "UPDATE EMPLEADOS SET NOMBRE = ? WHERE CODIGO = 3", ref parameters, ref owner);
            Assert.Equal("CODIGO\tNOMBRE\n3\tEva", Text(lorrevex.AS_RowRequest("EMPLEADOS", 3, 0, ref owner)));
        }

        [Fact]
        public void GenericSendsNullAsEmptyAndCastsBeforeTheTry()
        {
            KNmLorrevex lorrevex = Connect();
            Assert.Equal(2, lorrevex.Generic(new object[] { "a", 5 }, out dataOut));
            Assert.Equal(new object[] { "a", 5 }, (object[])dataOut);
            // DBNull is expected to go out as an array holding one empty string, hence a count of
            // 1.
            Assert.Equal(1, lorrevex.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
            // A non-array argument is expected to throw InvalidCastException itself rather than a
            // COMException, so the cast comes before the client's conversion of errors.
            Assert.Throws<InvalidCastException>(() => lorrevex.Generic("a", out dataOut));
        }

        [Fact]
        public void EjecutarSQLReturnsTheRowsOrOneWithTheError()
        {
            KNmLorrevex lorrevex = Connect();
            Assert.Equal(0, lorrevex.EjecutarSQL(new object[] { "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = ?", 1 }, out dataOut, out error));
            Assert.Equal(new object[] { new object[] { "Marta" } }, (object[])dataOut);
            // The server catches the SQLite error and reports it through the result and the error
            // text instead of a fault.
            Assert.Equal(1, lorrevex.EjecutarSQL(new object[] { "SELEC" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServersDate()
        {
            Assert.InRange(Connect().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsTheUserAndTheAssignedCompany()
        {
            // The company is kept per server session, so AsignaEmpresa and ActualizarSalidas must
            // go through the same client for the row to hold both values.
            KNmLorrevex lorrevex = Connect();
            lorrevex.AsignaEmpresa(new object[] { "E07" });
            lorrevex.ActualizarSalidas("NOMINA");
            lorrevex.EjecutarSQL(new object[] { "SELECT USUARIO, EMPRESA FROM SALIDAS WHERE PROGRAMA = ?", "NOMINA" }, out dataOut, out error);
            Assert.Equal(new object[] { new object[] { "ana", "E07" } }, (object[])dataOut);
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsThePathsAndFailsInsideTheTry()
        {
            KNmLorrevex lorrevex = Connect();
            lorrevex.BuscarPathProgramaArreglo(new object[] { "NOMINA", "PERSONAL" }, "-x", "1", "ana", out dataOut);
            Assert.Equal(new object[] { "/programas/nomina.exe -x", "/programas/personal.exe -x" }, (object[])dataOut);
            Assert.Equal("Programa no encontrado: OTRO", Assert.Throws<COMException>(() => lorrevex.BuscarPathProgramaArreglo(new object[] { "OTRO" }, "", "1", "ana", out dataOut)).Message);
            // Unlike with Generic, the InvalidCastException is expected inside a COMException's
            // message here.
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => lorrevex.BuscarPathProgramaArreglo("NOMINA", "", "1", "ana", out dataOut)).Message);
        }

        [Fact]
        public void GenerarRMTStoresTheItemsUnderTheNewId()
        {
            KNmLorrevex lorrevex = Connect();
            int id = lorrevex.GenerarRMT(new object[] { "a", "b" });
            lorrevex.EjecutarSQL(new object[] { "SELECT DATOS FROM RMT WHERE ID = ?", id }, out dataOut, out error);
            Assert.Equal(new object[] { new object[] { "a\tb" } }, (object[])dataOut);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            // Runs on its own server, so the session this Dispose ends can't cost the shared
            // server a new connection, as the note on clients describes.
            using (ServerProcess own = new ServerProcess())
            {
                KNmLorrevex lorrevex = new KNmLorrevex();
                lorrevex.Set_Appserver("localhost", own.Port);
                lorrevex.Dispose();
                // The call is expected to fail on the disposed channel itself, reported as
                // ObjectDisposedException inside a COMException.
                Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => lorrevex.BuscarFechaServidor()).Message);
            }
        }

        [Fact]
        public void ALostConnectionIsRetriedOnANewLoggedInChannelOrReported()
        {
            KNmLorrevex records = Connect(), updates = Connect(), sql = Connect(), date = Connect();
            // Killing the server and restarting it on the same port drops every session and
            // reseeds the in-memory database.
            server.Dispose();
            server.Start();
            object parameters = DBNull.Value;
            // A read is expected to be retried on a new, logged-in channel and to succeed.
            Assert.Equal("CODIGO\tNOMBRE\n1\tMarta", Text(records.AS_GetRecords("EMPLEADOS", 1, out count, 0, null, ref parameters, ref owner)));
            // A write is expected to be reported, not retried.
            Assert.EndsWith("por favor ingrese nuevamente", Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("EMPLEADOS", Encoding.UTF8.GetBytes("CODIGO\tNOMBRE\n20\tRosa"), -1, out count, ref owner)).Message);
            Assert.EndsWith("por favor ingrese nuevamente", Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "INSERT INTO EMPLEADOS VALUES (21, 'Ines')" }, out dataOut, out error)).Message);
            // The same client is expected to work for a read afterwards. Finding no code above 3
            // shows that neither insert reached the restarted database.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT CODIGO FROM EMPLEADOS WHERE CODIGO > 3" }, out dataOut, out error));
            Assert.Empty((object[])dataOut);
            Assert.EndsWith("por favor ingrese nuevamente", Assert.Throws<COMException>(() => date.BuscarFechaServidor()).Message);
        }
    }
}
