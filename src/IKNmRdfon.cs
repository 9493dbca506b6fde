/*
 * Declares the COM-visible contract, under a fixed interface GUID, for setting a host and port,
 * logging in and forwarding the other named calls; loosely typed object parameters let COM callers
 * pass variant arrays and receive results.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRdfonBD
{
    [GuidAttribute("7088B0C6-22D6-4CDB-B750-C40EFC73C32D"), ComVisible(true)]
    public interface IKNmRdfon
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
