/*
 * Declares the COM-visible contract for a client that binds to an application server by host and
 * port, logs in, and forwards generic, SQL and program-lookup requests. Its Object parameters
 * carry COM variants, which the implementation converts to object arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
    [ComVisible(true)]
    [Guid("CEA74638-B3C5-462A-909B-DFDB3AD3996A")]
    public interface IKNmTprot
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);

        int Generic(Object pDataIN, out Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        
        int GenerarRMT(Object pDataIN);

        void AsignaEmpresa(Object pDataIN);

        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
