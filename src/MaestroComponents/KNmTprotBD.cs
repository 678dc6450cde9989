/*
 * Exposes to COM a class that forwards each call to a WCF channel created by Set_Appserver from a
 * server and port. On the way it converts COM variant arguments, such as DBNull or a single boxed
 * value, into the object[] shapes the channel contract expects. ProgramLogin keeps its input so
 * that InicializaServer can rebuild the channel and log in again when a call fails with a
 * CommunicationException or TimeoutException. Service faults and other errors reach the COM caller
 * as COMException. Until Set_Appserver runs, com is null, so calls end in the general catch as a
 * COMException. Dispose closes the current channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Net.NetworkInformation;
using KactusDiscovery;
using AppServerBridge.ServiceReference;

namespace AppServerBridge
{
    /// <summary>
    /// AutoDual builds a class interface from all public members, so COM clients reach the
    /// Midas.IAppServer methods and the IKNmTprot methods through one interface; the ProgId is the
    /// name clients use to create the object.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5E3DC366-0E83-4C09-A522-358B960F7C7D")]
    [ProgId("KNmTprotBD.KNmTprot")]
    public class KNmTprot : IKNmTprot, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Current service channel. It is replaced on every Set_Appserver call, including the
        /// reconnects made by InicializaServer.
        /// </summary>
        IAppServerService com;

        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can repeat the same login
        /// after rebuilding the channel.
        /// </summary>
        Object g_data_in;
        /// <summary>
        /// Receives the output and error text of the login repeated by InicializaServer; g_Txterror
        /// becomes the COMException message when that login returns 1.
        /// </summary>
        Object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to open a
        /// fresh channel.
        /// </summary>
        string g_Servidor, g_Puerto;
        /// <summary>
        /// Fixed re-login message appended to the exception type name when a timeout or
        /// communication failure is reported instead of retried.
        /// </summary>
        string g_TxtInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        

        /// <summary>
        /// COM creates the object through this parameterless constructor, so no channel exists
        /// until the client calls Set_Appserver.
        /// </summary>
        public KNmTprot()
        {
        }

        /// <summary>
        /// Reconnects by opening a new channel to the stored server and port and repeating the
        /// stored login; the calling method then retries its own request on the new channel.
        /// </summary>
        void InicializaServer()
        {
            this.Set_Appserver(this.g_Servidor, this.g_Puerto);
            // ProgramLogin returns 1 when it catches a communication or timeout error, so a failed
            // reconnect becomes a COMException carrying that error text.
            if (this.ProgramLogin(this.g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            this.g_Servidor = pStServidor;
            this.g_Puerto = pStPuerto;
            // The channel is taken from a ServiceWrapper built from the same server and port that
            // were just stored.
            this.com = new ServiceWrapper<IAppServerService>(pStServidor, pStPuerto).Channel;
        }

        /// <summary>
        /// FaultException derives from CommunicationException, so it is caught first; a fault
        /// returned by the service is reported rather than triggering a reconnect and retry.
        /// </summary>
        public Object AS_ApplyUpdates(System.String ProviderName, Object Delta, System.Int32 MaxErrors, out System.Int32 ErrorCount, ref Object OwnerData)
        {
            object lObjResult;
            try
            {
                lObjResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // Under COM interop, null marshals as an empty variant and DBNull.Value as a null
                // variant, so a missing result reaches the caller as a null variant.
                if (lObjResult == null)
                    return DBNull.Value;
                return lObjResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The reconnect and retry run inside the catch block, so an exception from either
                // one leaves the method directly and skips the catches below.
                this.InicializaServer();
                lObjResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (lObjResult == null)
                    return DBNull.Value;
                return lObjResult;
            }
            catch (System.TimeoutException ex)
            {
                // After a timeout the channel is rebuilt but the update is not resent; the caller
                // gets the re-login message and the next call uses the new channel.
                this.InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetRecords(System.String ProviderName, System.Int32 Count, out System.Int32 RecsOut, System.Int32 Options, System.String CommandText, ref Object Params, ref Object OwnerData)
        {
            // The channel receives an empty string rather than null when the caller passes no
            // command text.
            if (CommandText == null)
                CommandText = "";
            // A DBNull Params becomes an empty string and is then wrapped below, so the channel
            // receives {""}.
            if (Params is DBNull)
                Params = "";

            // The contract takes object[]. An array is passed as is, and any other value is
            // wrapped as the single element, e.g. Params = 5 becomes {5}.
            object[] lObjParams;
            if (Params is object[] && !(Params is DBNull))
            {
                lObjParams = (object[])Params;
            }
            else
            {
                lObjParams = new object[1];
                lObjParams[0] = Params;
            }

            object lObjResult;
            try
            {
                lObjResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lObjParams, ref OwnerData);
                // On every successful path the caller's Params comes back as an empty string;
                // values the service writes into lObjParams are not copied back.
                Params = "";
                return lObjResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                lObjResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lObjParams, ref OwnerData);
                Params = "";
                return lObjResult;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other methods, a timeout here reconnects and retries the read instead
                // of throwing.
                this.InicializaServer();
                lObjResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref lObjParams, ref OwnerData);
                Params = "";
                return lObjResult;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_DataRequest(System.String ProviderName, Object Data)
        {
            object[] lObjDatos;
            // A non-DBNull Data must already be an object[]. The cast is outside the try, so a
            // mismatch escapes as an InvalidCastException rather than a COMException.
            if (!(Data is DBNull))
            {
                lObjDatos = (object[])Data;
            }
            else
            {
                // DBNull becomes a one-element array holding an empty string, the same
                // substitution used by Generic.
                lObjDatos = new object[1];
                lObjDatos[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, lObjDatos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, lObjDatos);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same pattern as AS_DataRequest: communication errors reconnect and retry once,
                // and timeouts throw the re-login message without reconnecting.
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_GetParams(System.String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Object AS_RowRequest(System.String ProviderName, Object Row, System.Int32 RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(System.String ProviderName, System.String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // This method does not reconnect; a communication error is reported with its own
                // message, and the channel stays as it is.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so the input is kept even if this login fails, and a
                // later InicializaServer replays it.
                g_data_in = p_data_in;
                // The cast is inside the try, so an input that is not an object[] becomes a
                // COMException through the general catch.
                object[] lObjDatos = (object[])p_data_in;
                object[] lObjSalida;
                int lIntResult = com.ProgramLogin(lObjDatos, out lObjSalida, out p_txtError);
                p_data_out = lObjSalida;
                return lIntResult;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication and timeout errors do not throw here. They return 1 with the
                // message in p_txtError and a boxed 0 in p_data_out, which InicializaServer turns
                // into an exception.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] lObjDatos;
            // DBNull becomes {""}; any other input is cast to object[] outside the try, as in
            // AS_DataRequest.
            if (pDataIN is DBNull)
            {
                lObjDatos = new object[1];
                lObjDatos[0] = "";
            }
            else
            {
                lObjDatos = (object[])pDataIN;
            }

            try
            {
                object[] lObjSalida;
                int lIntResult = com.Generic(lObjDatos, out lObjSalida);
                pDataOUT = lObjSalida;
                return lIntResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Generic does not reconnect: both communication errors and timeouts become the
                // re-login message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + g_TxtInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // The methods from here down separate the type name and message with two spaces,
                // and none of them reconnect.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + g_TxtInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + g_TxtInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument becomes a COMException with
                // the InvalidCastException type name.
                object[] lObjarrPrograma = (object[])pArrPrograma;
                object[] lObjSalida;
                com.BuscarPathProgramaArreglo(lObjarrPrograma, pStParams, pStTipUsua, pStCodUsua, out lObjSalida);
                pDataOUT = lObjSalida;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + g_TxtInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // An input that is not an object[] is reported through the general catch, like any
                // other non-WCF error.
                object[] lObjDatos = (object[])pDataIN;
                return com.GenerarRMT(lObjDatos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + g_TxtInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // Same handling as GenerarRMT, but the service returns no value to pass back.
                object[] lObjDatos = (object[])pDataIN;
                com.AsignaEmpresa(lObjDatos);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + g_TxtInactividad);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            object[] lObjDatos;
            object[] lObjSalida;
            int lIntResult;
            try
            {
                lObjDatos = (object[])pDataIN;
                // pStError is set only by the channel call; on the exception paths that return, it
                // comes from the retried call.
                lIntResult = com.EjecutarSQL(lObjDatos, out lObjSalida, out pStError);
                pDataOUT = lObjSalida;
                return lIntResult;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // The cast is repeated because the retry runs in its own catch block, with a fresh
                // channel from InicializaServer.
                lObjDatos = (object[])pDataIN;
                lIntResult = com.EjecutarSQL(lObjDatos, out lObjSalida, out pStError);
                pDataOUT = lObjSalida;
                return lIntResult;
            }
            catch (System.TimeoutException ex)
            {
                // The channel is rebuilt before the error is thrown, so a statement that timed out
                // is not re-executed, but the next call starts on a new session.
                this.InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + g_TxtInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void Dispose()
        {
            if (this.com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead;
                // a null com means Set_Appserver never ran and there is nothing to release.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }

    }
}
