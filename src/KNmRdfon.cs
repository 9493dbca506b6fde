/*
 * Bridges COM callers to a remote session-based WCF service. Each IAppServer and IKNmRdfon member
 * forwards to the IAppServerService channel held in com, after reshaping variant arguments such as
 * DBNull or scalars into object arrays. Set_Appserver has to run before any other call, since
 * every method dereferences com. ProgramLogin stores its input so InicializaServer can rebuild the
 * channel and log in again. On a communication or timeout failure some methods reconnect that way
 * and repeat the call once, while others report a fixed inactivity message; errors raised inside
 * the try blocks are rethrown as COMException.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KactusDiscovery;
using System.ServiceModel;
using KNmRdfonBD.ServiceReference;

namespace KNmRdfonBD
{
    /// <summary>
    /// AutoDual publishes the class's own members to COM beside the interface, and COM clients bind
    /// to the fixed GUID and ProgId when creating the object.
    /// </summary>
    [GuidAttribute("EC4FDA5D-1311-4719-80A4-8865E7284D77"), ProgId("KNmRdfonBD.KNmRdfon"), ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmRdfon : IKNmRdfon, IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced by Set_Appserver on every reconnect, which aborts the old channel first; Dispose
        /// closes the current one.
        /// </summary>
        private IAppServerService com = null;
        /// <summary>
        /// Input of the most recent ProgramLogin call, kept even when that login fails, and passed
        /// again by InicializaServer.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// This field and the next receive the output and error text of a replayed login; only
        /// InicializaServer writes them, and the error text becomes its exception message.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// This field and the next hold the endpoint arguments from the last Set_Appserver call,
        /// reused when reconnecting.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Text put after the exception type name when a communication or timeout failure is
        /// reported instead of retried.
        /// </summary>
        private string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException is caught first because it derives from CommunicationException; in
            // the reverse order, server-side faults would fall into the reconnect path.
            try
            {
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, giving COM callers a database-null variant.
                return res == null ? DBNull.Value : res;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call once; an exception from InicializaServer or from
                // this second call leaves the method unwrapped, since sibling catch clauses do not
                // cover code running inside a catch.
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return res == null ? DBNull.Value : res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return res == null ? DBNull.Value : res;
            }
            catch (Exception Ex)
            {
                // The full type name is prefixed to the message with no separator between them.
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                // A DBNull Params turns into an empty string, which the next step wraps as a
                // one-element array.
                Params = "";
            }
            object[] PA;
            // The service takes an object array: an array is passed through and any scalar is
            // wrapped, e.g. Params = 5 gives PA = {5}.
            if (Params is object[])
            {
                PA = (object[])Params;
            }
            else
            {
                PA = new object[1];
                PA[0] = Params;
            }
            try
            {
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PA, ref OwnerData);
                // The array the service returns through PA is not copied back; on success the
                // caller's Params is always reset to an empty string.
                Params = "";
                return res;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect-and-retry as AS_ApplyUpdates, reusing the PA already built
                // before the try.
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PA, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PA, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] PA;
            // Anything other than DBNull is cast to object[] before the try, because the retry in
            // the catch uses PA, so a scalar here throws InvalidCastException to the caller.
            if (!(Data is DBNull))
            {
                PA = (object[])Data;
            }
            else
            {
                PA = new object[1];
                // DBNull is sent as a one-element array holding an empty string.
                PA[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, PA);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, PA);
            }
            catch (TimeoutException Ex)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout is not retried here; only
                // communication failures reconnect.
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Communication failures reconnect and retry once, while timeouts are only
                // reported, as in AS_DataRequest.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Same retry pattern as AS_GetProviderNames; OwnerData goes by ref to both
                // attempts.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Same single retry as AS_GetParams, with Row and RequestType passed unchanged.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // AS_Execute never reconnects: a communication failure reports its own message,
                // without the type name, and the call is not repeated.
                throw new COMException(Ex.Message);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so InicializaServer replays this input even when the
                // cast or the login fails.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException, which the last catch rethrows as
                // a COMException carrying the message alone.
                object[] data1 = (object[])p_data_in;
                object[] data2;
                int Rt = com.ProgramLogin(data1, out data2, out p_txtError);
                p_data_out = data2;
                return Rt;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Connection failures are not thrown: the caller gets 1 (a failed login), an
                // output of 0 and the exception text in p_txtError. This method must not reconnect
                // itself, because InicializaServer calls it.
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (TimeoutException Ex)
            {
                p_data_out = 0;
                p_txtError = Ex.Message;
                return 1;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data1;
            // DBNull becomes a one-element array holding an empty string; anything else must
            // already be an object array.
            if (pDataIN is DBNull)
            {
                data1 = new object[1];
                data1[0] = "";
            }
            else
            {
                // This cast runs outside the try, so a wrong type escapes as InvalidCastException
                // instead of a COMException.
                data1 = (object[])pDataIN;
            }
            try
            {
                object[] data2;
                int Rt = com.Generic(data1, out data2);
                pDataOUT = data2;
                return Rt;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // Connection failures are not retried here; both they and timeouts report the
                // inactivity text after the type name.
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + InactivityMessage);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + Ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                // From this method on, the type name and the message are joined by two spaces.
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument reaches the caller as a
                // COMException naming InvalidCastException.
                object[] data1 = (object[])pArrPrograma;
                object[] data2;
                com.BuscarPathProgramaArreglo(data1, pStParams, pStTipUsua, pStCodUsua, out data2);
                pDataOUT = data2;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // As in the other casts inside a try, a non-array input becomes a COMException,
                // and the service's integer result is returned unchanged.
                object[] data1 = (object[])pDataIN;
                return com.GenerarRMT(data1);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data1 = (object[])pDataIN;
                com.AsignaEmpresa(data1);
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data1 = (object[])pDataIN;
                object[] data2;
                int Rt = com.EjecutarSQL(data1, out data2, out pStError);
                pDataOUT = data2;
                return Rt;
            }
            catch (FaultException Ex)
            {
                throw new COMException(Ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, then casts pDataIN again because data1 from the try block is out of
                // scope here, and repeats the call once; pDataOUT and pStError come from the
                // repeated call.
                InicializaServer();
                object[] data1 = (object[])pDataIN;
                object[] data2;
                int Rt = com.EjecutarSQL(data1, out data2, out pStError);
                pDataOUT = data2;
                return Rt;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                // Timeouts take the same reconnect-and-retry path as communication failures.
                object[] data1 = (object[])pDataIN;
                object[] data2;
                int Rt = com.EjecutarSQL(data1, out data2, out pStError);
                pDataOUT = data2;
                return Rt;
            }
            catch (Exception Ex)
            {
                throw new COMException(Ex.GetType().FullName + "  " + Ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint arguments and replays the stored login. A
        /// login returning 1 throws with the server's error text, or with the connection error
        /// when the login fails to connect.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver has to come before the login so the replay travels over the new
            // channel.
            Set_Appserver(g_host, g_port);
            // Only the value 1 counts as failure; any other return lets the caller's retry go
            // ahead.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            // Host and port are stored before the channel is built, so a later reconnect reuses
            // them even if building this channel throws.
            g_host = host;
            g_port = port;
            // Abort drops the previous channel at once, without the closing exchange that Close
            // would attempt.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IAppServerService>(host, port).Channel;
        }

        public void Dispose()
        {
            // Nothing happens if Set_Appserver was never called.
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // Closing a faulted WCF channel throws, so a faulted channel is aborted; otherwise
                // Close ends the session normally.
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
