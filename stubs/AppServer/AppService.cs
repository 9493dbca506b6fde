// Stand-in for the application server's service: plain, in memory, every answer computed from the
// call's own input. One instance serves one connection (one session); the tables are shared.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmRdfonBD.ServiceReference;

namespace AppServer
{
    public class AppService : IAppServerService
    {
        private readonly Dictionary<string, List<object>> tables;
        private bool loggedIn;

        public AppService(Dictionary<string, List<object>> tables)
        {
            this.tables = tables;
        }

        private void Check()
        {
            if (!loggedIn)
            {
                throw new Exception("sesion no iniciada");
            }
        }

        private List<object> Table(string ProviderName)
        {
            List<object> rows;
            if (!tables.TryGetValue(ProviderName, out rows))
            {
                throw new Exception("proveedor desconocido: " + ProviderName);
            }
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check();
            lock (tables)
            {
                List<object> rows;
                if (!tables.TryGetValue(ProviderName, out rows))
                {
                    rows = tables[ProviderName] = new List<object>();
                }
                rows.AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Check();
            object[] rows;
            lock (tables)
            {
                List<object> table = Table(ProviderName);
                rows = (Count < 0 ? table : table.Take(Count)).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Check();
            lock (tables)
            {
                return tables.Keys.ToArray<object>();
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Check();
            return new object[] { ProviderName };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Check();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Check();
            lock (tables)
            {
                Table(ProviderName);
            }
            OwnerData = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = Convert.ToString(pDataIN[0]);
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = new object[0];
                pStError = "usuario o clave vacios";
                return 1;
            }
            loggedIn = true;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Check();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check();
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new Exception("codigo de programa vacio");
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check();
            if (pDataIN == null || pDataIN.Length == 0)
            {
                throw new Exception("empresa vacia");
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check();
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = new object[0];
                pStError = "sentencia SQL vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
