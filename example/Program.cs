/*
 * Runs one client session against a live application server and prints what each KNmRdfon call
 * returns. The KNmRdfon instance is disposed in the finally block on every path, including the
 * early return after a failed login. Only COMException is caught and printed. Anything else, such
 * as an IndexOutOfRangeException from too few arguments, still propagates once Dispose has run.
 * Show flattens the nested object arrays that the calls return, so they print on one line.
 */
using System;
using System.Runtime.InteropServices;
using KNmRdfonBD;

namespace Example
{
    /// <summary>
    /// Does the client program's part: Set_Appserver, ProgramLogin, then a few calls.
    /// Arguments: host port user password.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmRdfon server = new KNmRdfon();
            try
            {
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + Show(dataOut) + " '" + error + "'");
                // A result of 1 is a failed login, and error holds the reason that was just
                // printed. Returning here still runs the finally block.
                if (login == 1)
                {
                    return;
                }
                // owner is passed by ref to each AS_ call, so a value that one call writes into it
                // is sent with the next call.
                object owner = null;
                int count;
                // Each row is itself an object[], wrapped as object to match the parameter type.
                // Against the in-memory AppService these two rows are appended to EMPLEADOS, so
                // the AS_GetRecords call below returns them with count 2.
                object rows = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                Console.WriteLine("AS_ApplyUpdates: " + Show(server.AS_ApplyUpdates("EMPLEADOS", rows, 0, out count, ref owner)) + ", errores " + count);
                Console.WriteLine("AS_GetProviderNames: " + Show(server.AS_GetProviderNames()));
                // Params goes in as DBNull. The tests show it comes back as an empty string after
                // AS_GetRecords.
                object param = DBNull.Value;
                // A Count of -1 asks for every row: AppService takes the whole table for any
                // negative count.
                Console.WriteLine("AS_GetRecords: " + Show(server.AS_GetRecords("EMPLEADOS", -1, out count, 0, null, ref param, ref owner)) + ", " + count + " registros");
                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
                int sql = server.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + sql + " " + Show(dataOut) + " '" + error + "'");
            }
            catch (COMException Ex)
            {
                Console.WriteLine("COMException: " + Ex.Message);
            }
            finally
            {
                // After Dispose, any further call on server throws COMException, as the tests
                // show.
                server.Dispose();
            }
        }

        /// <summary>Writes an object[] element by element, nested arrays in braces.</summary>
        private static string Show(object value)
        {
            object[] items = value as object[];
            if (items == null)
            {
                // Convert.ToString turns DBNull into an empty string, so DBNull is named
                // explicitly to stay visible in the output.
                return value is DBNull ? "DBNull" : Convert.ToString(value);
            }
            // Recurses into nested arrays. For example, the two rows above print as {{1, Ana}, {2,
            // Luis}}.
            return "{" + string.Join(", ", Array.ConvertAll(items, Show)) + "}";
        }
    }
}
