/*
 * xUnit builds a new instance of the class for each test, so every test gets its own NetTcpHost
 * and KNmRdfon. The constructor starts the host and points the client at it; Dispose tears both
 * down. The fields owner, dataOut, error and count receive the by-ref and out values that the
 * helpers and assertions share. Restart drops every connection and listens again on the same port,
 * which lets the reconnection tests simulate a lost server. The host's tables belong to the
 * NetTcpHost instance, so rows added before a Restart are still there afterwards.
 */
using System;
using System.Runtime.InteropServices;
using AppServer;
using KNmRdfonBD;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test starts the stand-in application server on a free loopback port and drives
    /// KNmRdfon as a client program would: Set_Appserver, ProgramLogin, then the call.
    /// </summary>
    public class KNmRdfonTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port. Start then stores the real port in
        /// Port, which the constructor passes to Set_Appserver.
        /// </summary>
        private readonly NetTcpHost host = new NetTcpHost(0);
        private readonly KNmRdfon server = new KNmRdfon();
        /// <summary>
        /// owner starts as null and is shared by ref across Apply, GetRecords and AS_Execute, so a
        /// value written by one call carries into the next.
        /// </summary>
        private object owner = null;
        private object dataOut;
        private string error;
        private int count;

        public KNmRdfonTests()
        {
            host.Start();
            server.Set_Appserver("127.0.0.1", host.Port.ToString());
        }

        public void Dispose()
        {
            try
            {
                server.Dispose();
            }
            catch (Exception)
            {
                // The connection may already be gone.
            }
            host.Stop();
        }

        private void Login()
        {
            // AppService accepts any pair where both values are non-empty, returns { user } in
            // dataOut, and marks only that connection's session as logged in.
            Assert.Equal(0, server.ProgramLogin(new object[] { "usuario", "clave" }, out dataOut, out error));
        }

        private void Restart()
        {
            // Stop closes every open connection, so the client sees the drop. Start listens again
            // on the same port, because Port now holds the port assigned at the first Start rather
            // than 0. Each new connection gets a fresh AppService that starts logged out.
            host.Stop();
            host.Start();
        }

        private object Apply()
        {
            object rows = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            return server.AS_ApplyUpdates("EMPLEADOS", rows, 0, out count, ref owner);
        }

        private object GetRecords()
        {
            object param = DBNull.Value;
            object rows = server.AS_GetRecords("EMPLEADOS", -1, out count, 0, null, ref param, ref owner);
            // Params was sent as DBNull and is checked to come back as an empty string.
            Assert.Equal("", param);
            return rows;
        }

        [Fact]
        public void ProgramLogin_returns_0_and_the_user_or_1_and_the_error()
        {
            Login();
            Assert.Equal(new object[] { "usuario" }, dataOut);
            Assert.Equal("", error);
            // An empty user makes the server return 1 with a non-empty error, without throwing.
            Assert.Equal(1, server.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void AS_ApplyUpdates_rows_come_back_from_AS_GetRecords()
        {
            Login();
            // AppService returns null from AS_ApplyUpdates, and KNmRdfon hands it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, Apply());
            // Assert.Equal compares the nested arrays element by element, so each row must
            // round-trip with the same values in the same order.
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, GetRecords());
            Assert.Equal(2, count);
        }

        [Fact]
        public void AS_GetProviderNames_lists_the_providers()
        {
            Login();
            Apply();
            // The host's tables start empty, so the only provider is the one Apply created.
            Assert.Equal(new object[] { "EMPLEADOS" }, server.AS_GetProviderNames());
        }

        [Fact]
        public void AS_DataRequest_returns_the_data()
        {
            Login();
            Assert.Equal(new object[] { "a", 1 }, server.AS_DataRequest("P", new object[] { "a", 1 }));
        }

        [Fact]
        public void AS_GetParams_returns_the_provider()
        {
            Login();
            Assert.Equal(new object[] { "P" }, server.AS_GetParams("P", ref owner));
        }

        [Fact]
        public void AS_RowRequest_returns_the_row()
        {
            Login();
            Assert.Equal("fila", server.AS_RowRequest("P", "fila", 0, ref owner));
        }

        [Fact]
        public void Generic_returns_the_data_and_its_length()
        {
            Login();
            Assert.Equal(2, server.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "a", "b" }, dataOut);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_returns_the_programs()
        {
            Login();
            server.BuscarPathProgramaArreglo(new object[] { "PRG" }, "", "A", "U", out dataOut);
            Assert.Equal(new object[] { "PRG" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_returns_the_server_answer()
        {
            Login();
            Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AS_Execute_sets_OwnerData_to_the_command()
        {
            Login();
            // AS_Execute fails for an unknown provider, so Apply runs first to create EMPLEADOS.
            Apply();
            object param = null;
            server.AS_Execute("EMPLEADOS", "CERRAR", ref param, ref owner);
            Assert.Equal("CERRAR", owner);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_server_date()
        {
            Login();
            // The host runs in the same process, so its DateTime.Now must fall within a minute
            // either side of the test's own clock.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_reaches_the_server()
        {
            Login();
            server.ActualizarSalidas("PRG");
            // The server's exception message travels back inside the fault and surfaces as the
            // COMException message.
            Assert.Contains("codigo de programa vacio", Assert.Throws<COMException>(() => server.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void AsignaEmpresa_reaches_the_server()
        {
            Login();
            server.AsignaEmpresa(new object[] { "01" });
            Assert.Contains("empresa vacia", Assert.Throws<COMException>(() => server.AsignaEmpresa(new object[0])).Message);
        }

        [Fact]
        public void EjecutarSQL_returns_0_and_the_data_or_1_and_the_error()
        {
            Login();
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void A_server_fault_comes_back_as_COMException_with_its_text()
        {
            Login();
            // Without Apply, EMPLEADOS does not exist, so AppService throws. The host turns the
            // exception into a fault, and KNmRdfon raises a COMException carrying the same text.
            Assert.Contains("proveedor desconocido: EMPLEADOS", Assert.Throws<COMException>(() => GetRecords()).Message);
        }

        [Fact]
        public void DBNull_arguments_become_an_empty_string_and_scalars_fail_the_cast()
        {
            Login();
            // A DBNull argument arrives as an array holding one empty string. A scalar string
            // fails the cast with InvalidCastException, not with a COMException like the
            // server-side errors.
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("P", DBNull.Value));
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            Assert.Throws<InvalidCastException>(() => server.AS_DataRequest("P", "x"));
            Assert.Throws<InvalidCastException>(() => server.Generic("x", out dataOut));
        }

        [Fact]
        public void After_a_drop_retrying_calls_replay_the_login()
        {
            Login();
            Apply();
            Restart();
            // The new connection's AppService starts logged out, so this call can only succeed if
            // KNmRdfon reconnected and replayed ProgramLogin before retrying. Both rows survive
            // because the tables live in the host.
            Assert.Equal(2, ((object[])GetRecords()).Length);
            Restart();
            // A second drop checks that EjecutarSQL also reconnects and replays the login.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
        }

        [Fact]
        public void After_a_drop_calls_that_do_not_retry_throw()
        {
            Login();
            Apply();
            Restart();
            object param = null;
            // These three calls do not reconnect, so after the drop each one throws COMException.
            Assert.Throws<COMException>(() => server.AS_Execute("EMPLEADOS", "CERRAR", ref param, ref owner));
            Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out dataOut));
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLogin_with_the_server_down_returns_1_and_the_error()
        {
            host.Stop();
            // With the server down, ProgramLogin reports failure through its result and error
            // instead of throwing.
            Assert.Equal(1, server.ProgramLogin(new object[] { "usuario", "clave" }, out dataOut, out error));
            // dataOut holds a boxed 0, not an array.
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void After_Dispose_a_call_throws_COMException()
        {
            Login();
            server.Dispose();
            Assert.Throws<COMException>(() => server.Generic(new object[] { "a" }, out dataOut));
        }
    }
}
