// Plain stand-in for the Kactus application server, a whole ERP back end that is not rebuilt here.
// It hosts IAppServerService over net.tcp so that each call of KNmTprot runs end to end. It holds no
// fixed data: every answer comes from what the call sent or from what earlier calls kept.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using AppServerBridge.ServiceReference;
using KactusDiscovery;

namespace AppServer
{
    // Mono sends the reason of a plain FaultException only with the exception details on.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        static Dictionary<string, object> gProveedores = new Dictionary<string, object>();
        string gUsuario;

        static void Main(string[] args)
        {
            ServiceHost lObjHost = Abrir(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on net.tcp://localhost:" + args[0] + "/KNmTprotWCF");
            while (Console.ReadLine() != null)
            {
            }
            lObjHost.Close();
        }

        public static ServiceHost Abrir(int pPuerto)
        {
            ServiceHost lObjHost = new ServiceHost(typeof(AppServerService));
            ServiceEndpoint lObjEndpoint = lObjHost.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + pPuerto + "/KNmTprotWCF");
            KnownTypesSerializerBehavior.Aplicar(lObjEndpoint.Contract);
            lObjHost.Open();
            return lObjHost;
        }

        static string Texto(object pObjValor)
        {
            if (pObjValor == null)
                return "null";
            if (pObjValor is string)
                return "\"" + pObjValor + "\"";
            if (pObjValor is object[])
                return "[" + string.Join(",", Array.ConvertAll((object[])pObjValor, Texto)) + "]";
            return Convert.ToString(pObjValor);
        }

        void Registrar(string pStOperacion, params object[] pArgumentos)
        {
            Console.WriteLine(pStOperacion + " " + string.Join(" ", Array.ConvertAll(pArgumentos, Texto)));
            if (gUsuario == null)
                throw new FaultException(pStOperacion + ": the session has not logged in");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string lStUsuario = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            Console.WriteLine("ProgramLogin " + Texto(lStUsuario));
            pDataOUT = pDataIN;
            if (lStUsuario == "")
            {
                pStError = "A user is required to log in";
                return 1;
            }
            gUsuario = lStUsuario;
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registrar("AS_ApplyUpdates", ProviderName);
            lock (gProveedores)
                gProveedores[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registrar("AS_GetRecords", ProviderName, CommandText, Params);
            object lObjDatos;
            lock (gProveedores)
                if (!gProveedores.TryGetValue(ProviderName, out lObjDatos))
                    lObjDatos = new object[0];
            RecsOut = lObjDatos is object[] ? ((object[])lObjDatos).Length : 1;
            return lObjDatos;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registrar("AS_DataRequest", ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            lock (gProveedores)
                return string.Join(",", gProveedores.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registrar("AS_GetParams", ProviderName);
            return new object[] { ProviderName };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registrar("AS_RowRequest", ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registrar("AS_Execute", CommandText);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registrar("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", (object)pArrPrograma);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registrar("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registrar("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registrar("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
