/*
 * Runs KNmTprot end to end against an AppServerService host that is opened in this process on a
 * free loopback port. The console is redirected to a ConsolaServidor, so tests can read the lines
 * the host logs for each call it receives. The constructor picks the port, redirects the console,
 * opens the host and points the client at it, and Dispose undoes these steps. Helpers restart the
 * host to drop its sessions, count logged lines, and shorten the client's timeout while the
 * console holds back one log line, so that a call times out after the server has already received
 * it. Most tests log in first, because the host refuses other calls before ProgramLogin.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using AppServerBridge;
using Xunit;

namespace MaestroComponents.Tests
{
    // Consola del servidor que retiene un segundo la primera linea que empieza por gStRetener,
    // y con ella la llamada que el servidor ya recibio.
    class ConsolaServidor : StringWriter
    {
        /// <summary>
        /// Prefix of the line to hold back, set by VencerTrasRecibir; a null value holds nothing.
        /// </summary>
        public string gStRetener;
        /// <summary>
        /// Set once the held line has been written, so a test can wait until the stalled server
        /// call has logged.
        /// </summary>
        public ManualResetEventSlim gRetenida = new ManualResetEventSlim();

        public override void WriteLine(string value)
        {
            // Registrar logs before doing any work, so sleeping inside this write stalls a server
            // call that has already arrived but not yet returned.
            bool lBoRetener = gStRetener != null && value.StartsWith(gStRetener);
            if (lBoRetener)
            {
                // Cleared before the sleep, so any later line with the same prefix, such as a
                // resent call, is written without delay.
                gStRetener = null;
                // One second is longer than the 200 ms timeout that VencerTrasRecibir sets, so the
                // client gives up while the server is still inside the call.
                Thread.Sleep(1000);
            }
            base.WriteLine(value);
            // Signaled only after the line is in the buffer, so a test that wakes up can count it.
            if (lBoRetener)
                gRetenida.Set();
        }
    }

    public class KNmTprotTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own buffer, port, host
        /// and client.
        /// </summary>
        ConsolaServidor gConsola = new ConsolaServidor();
        /// <summary>
        /// Captured before the constructor calls SetOut, so that Dispose can restore it.
        /// </summary>
        TextWriter gConsolaOriginal = Console.Out;
        int gPuerto;
        ServiceHost gHost;
        KNmTprot gServidor = new KNmTprot();

        public KNmTprotTests()
        {
            // Port 0 asks the OS for a free loopback port; its number is read back and the
            // listener is released so the host can bind that port.
            TcpListener lObjLibre = new TcpListener(IPAddress.Loopback, 0);
            lObjLibre.Start();
            gPuerto = ((IPEndPoint)lObjLibre.LocalEndpoint).Port;
            lObjLibre.Stop();
            // Console.SetOut is process-wide, so every line the host writes from its call threads
            // lands in gConsola.
            Console.SetOut(gConsola);
            gHost = AppServerService.Abrir(gPuerto);
            gServidor.Set_Appserver("localhost", gPuerto.ToString());
        }

        public void Dispose()
        {
            // The console is restored last, so lines logged while the client and host close are
            // still captured.
            gServidor.Dispose();
            gHost.Close();
            Console.SetOut(gConsolaOriginal);
        }

        void ReiniciarHost()
        {
            // The reopened host on the same port has no sessions, so the client's login is gone;
            // the static gProveedores data is kept.
            gHost.Close();
            gHost = AppServerService.Abrir(gPuerto);
        }

        int Veces(string pStLinea)
        {
            // Counts occurrences in all output so far; splitting "a X b X" on "X" gives 3 parts,
            // so the count is 2.
            return gConsola.ToString().Split(new[] { pStLinea }, StringSplitOptions.None).Length - 1;
        }

        void VencerTrasRecibir(string pStOperacion)
        {
            // Reset first, so that a later Wait returns only for this hold and not for an earlier
            // one.
            gConsola.gRetenida.Reset();
            gConsola.gStRetener = pStOperacion;
            // Reads the client's private field "com" by reflection as an IContextChannel; if no
            // such field exists, GetField gives null and this line throws.
            object lObjCanal = typeof(KNmTprot).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gServidor);
            ((IContextChannel)lObjCanal).OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        int Login(string pStUsuario, out object pDataOUT, out string pStError)
        {
            // The host only reads the first item, the user, and requires it to be non-empty.
            return gServidor.ProgramLogin(new object[] { pStUsuario, "clave" }, out pDataOUT, out pStError);
        }

        void Login()
        {
            object lObjSalida;
            string lStError;
            Assert.Equal(0, Login("ana", out lObjSalida, out lStError));
        }

        [Fact]
        public void ProgramLogin_ConUsuarioDevuelve0_SinUsuarioOSinServidor1YElError()
        {
            object lObjSalida;
            string lStError;
            Assert.Equal(0, Login("ana", out lObjSalida, out lStError));
            // The host echoes pDataIN as pDataOUT, so the output equals what was sent.
            Assert.Equal(new object[] { "ana", "clave" }, (object[])lObjSalida);

            Assert.Equal(1, Login("", out lObjSalida, out lStError));
            Assert.Equal("A user is required to log in", lStError);

            gHost.Close();
            // With the host closed, the test expects a result of 1 and a non-empty error, not an
            // exception.
            Assert.Equal(1, Login("ana", out lObjSalida, out lStError));
            Assert.NotEqual("", lStError);
        }

        [Fact]
        public void LecturaDeProveedor_RespondeConLoQueSeEnvio()
        {
            Login();
            Midas.IAppServer lObjMidas = gServidor;
            object lObjOwner = null;
            int lIntErrores;
            // AS_ApplyUpdates stores the delta under the provider name in the host's static
            // dictionary, and AS_GetRecords returns it: two items give RecsOut 2.
            lObjMidas.AS_ApplyUpdates("EMPLEADOS", new object[] { "ana", "luis" }, 0, out lIntErrores, ref lObjOwner);

            int lIntRegistros;
            object lObjParams = DBNull.Value;
            Assert.Equal(new object[] { "ana", "luis" }, (object[])lObjMidas.AS_GetRecords("EMPLEADOS", -1, out lIntRegistros, 0, "", ref lObjParams, ref lObjOwner));
            Assert.Equal(2, lIntRegistros);
            // Other tests may already have stored provider names, so only Contains is checked.
            Assert.Contains("EMPLEADOS", ((string)lObjMidas.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "EMPLEADOS" }, (object[])lObjMidas.AS_GetParams("EMPLEADOS", ref lObjOwner));
            Assert.Equal(new object[] { 7, "ana" }, (object[])lObjMidas.AS_RowRequest("EMPLEADOS", new object[] { 7, "ana" }, 0, ref lObjOwner));
            Assert.Equal(new object[] { "CARGOS" }, (object[])lObjMidas.AS_DataRequest("EMPLEADOS", new object[] { "CARGOS" }));
        }

        [Fact]
        public void AS_ApplyUpdates_NullDelServidorEsDBNull()
        {
            Login();
            object lObjOwner = null;
            int lIntErrores = -1;
            // The host returns null, and the test expects the client to turn it into DBNull.Value
            // and to set ErrorCount from -1 to 0.
            Assert.Same(DBNull.Value, ((Midas.IAppServer)gServidor).AS_ApplyUpdates("CARGOS", new object[] { "JEFE" }, 0, out lIntErrores, ref lObjOwner));
            Assert.Equal(0, lIntErrores);
        }

        [Fact]
        public void AS_Execute_LlegaAlServidorConElComando()
        {
            Login();
            object lObjParams = null, lObjOwner = null;
            ((Midas.IAppServer)gServidor).AS_Execute("EMPLEADOS", "DELETE FROM EMPLEADOS", ref lObjParams, ref lObjOwner);
            // The host logs AS_Execute with only the command text, which Texto wraps in quotes.
            Assert.Contains("AS_Execute \"DELETE FROM EMPLEADOS\"", gConsola.ToString());
        }

        [Fact]
        public void Generic_DevuelveLosDatosYSuCantidad()
        {
            Login();
            object lObjSalida;
            Assert.Equal(2, gServidor.Generic(new object[] { "a", 1 }, out lObjSalida));
            Assert.Equal(new object[] { "a", 1 }, (object[])lObjSalida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            Login();
            // The host returns its own DateTime.Now on the same machine, so a one-minute window
            // either way is enough.
            Assert.InRange(gServidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Login();
            gServidor.ActualizarSalidas("NM001");
            Assert.Contains("ActualizarSalidas \"NM001\"", gConsola.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLosProgramas()
        {
            Login();
            object lObjSalida;
            gServidor.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "A", "ana", out lObjSalida);
            Assert.Equal(new object[] { "NM001", "NM002" }, (object[])lObjSalida);
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultado()
        {
            Login();
            // The host returns the item count, so three items give 3.
            Assert.Equal(3, gServidor.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_LlegaAlServidor()
        {
            Login();
            gServidor.AsignaEmpresa(new object[] { "EMP01" });
            // Texto puts brackets around arrays and quotes around strings, so the array logs as
            // ["EMP01"].
            Assert.Contains("AsignaEmpresa [\"EMP01\"]", gConsola.ToString());
        }

        [Fact]
        public void EjecutarSQL_DevuelveLosDatos0YSinError()
        {
            Login();
            object lObjSalida;
            string lStError;
            Assert.Equal(0, gServidor.EjecutarSQL(new object[] { "SELECT 1" }, out lObjSalida, out lStError));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])lObjSalida);
            Assert.Equal("", lStError);
        }

        [Fact]
        public void SesionPerdida_VuelveAEntrarYReintenta()
        {
            Login();
            ReiniciarHost();

            object lObjSalida;
            string lStError;
            // The new host has no session, and the test expects the first call to throw and the
            // retry to succeed with the echoed data.
            Assert.Throws<COMException>(() => gServidor.EjecutarSQL(new object[] { "SELECT 1" }, out lObjSalida, out lStError));
            Assert.Equal(0, gServidor.EjecutarSQL(new object[] { "SELECT 1" }, out lObjSalida, out lStError));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])lObjSalida);

            ReiniciarHost();
            int lIntRegistros;
            object lObjParams = DBNull.Value, lObjOwner = null;
            ((Midas.IAppServer)gServidor).AS_GetRecords("SESION", -1, out lIntRegistros, 0, "", ref lObjParams, ref lObjOwner);
            // Three logins for ana: the first from Login and one after each of the two restarts.
            Assert.Equal(3, Veces("ProgramLogin \"ana\""));
        }

        [Fact]
        public void LlamadaVencida_NoSeReenviaLoQueElServidorYaRecibio()
        {
            Login();
            object lObjSalida;
            string lStError;
            // The client's timeout is 200 ms, while the host holds the EjecutarSQL line for a
            // second.
            VencerTrasRecibir("EjecutarSQL");
            COMException lObjError = Assert.Throws<COMException>(() => gServidor.EjecutarSQL(new object[] { "INSERT INTO CARGOS" }, out lObjSalida, out lStError));
            // The expected message ends with the prompt to log in again.
            Assert.EndsWith("por favor ingrese nuevamente", lObjError.Message);
            Assert.True(gConsola.gRetenida.Wait(10000));
            // Checked only after the held line is written; exactly one logged EjecutarSQL means
            // the timed-out call was not sent again.
            Assert.Equal(1, Veces("EjecutarSQL [\"INSERT INTO CARGOS\"]"));

            // Arms the hold and the timeout again for AS_ApplyUpdates, on whatever channel the
            // "com" field now holds.
            VencerTrasRecibir("AS_ApplyUpdates");
            object lObjOwner = null;
            int lIntErrores;
            Assert.Throws<COMException>(() => ((Midas.IAppServer)gServidor).AS_ApplyUpdates("CARGOS", new object[] { "JEFE" }, 0, out lIntErrores, ref lObjOwner));
            Assert.True(gConsola.gRetenida.Wait(10000));
            Assert.Equal(1, Veces("AS_ApplyUpdates \"CARGOS\""));
        }

        [Fact]
        public void SesionPerdida_LoginGuardadoRechazadoLanzaElError()
        {
            Login();
            object lObjSalida;
            string lStError;
            Assert.Equal(1, Login("", out lObjSalida, out lStError));
            ReiniciarHost();

            COMException lObjError = Assert.Throws<COMException>(() => gServidor.EjecutarSQL(new object[] { "SELECT 1" }, out lObjSalida, out lStError));
            // The host gives this text only from ProgramLogin with an empty user, so the client is
            // expected to log in again with the last, empty, login and not with ana.
            Assert.Equal("A user is required to log in", lObjError.Message);
        }

        [Fact]
        public void ErrorDelServidor_EsCOMExceptionConSuMensaje()
        {
            // Without a login, the host's Registrar throws a FaultException, and its reason is
            // expected as the COMException message.
            COMException lObjError = Assert.Throws<COMException>(() => gServidor.BuscarFechaServidor());
            Assert.Equal("BuscarFechaServidor: the session has not logged in", lObjError.Message);
        }

        [Fact]
        public void Dispose_CierraElCanalYNoFallaSinServidor()
        {
            Login();
            gServidor.Dispose();
            // After Dispose, a call is expected to throw a COMException.
            Assert.Throws<COMException>(() => gServidor.BuscarFechaServidor());

            KNmTprot lObjOtro = new KNmTprot();
            lObjOtro.Set_Appserver("localhost", gPuerto.ToString());
            object lObjSalida;
            string lStError;
            lObjOtro.ProgramLogin(new object[] { "ana" }, out lObjSalida, out lStError);
            gHost.Close();
            // The second client's host is closed before Dispose, which is expected not to throw.
            lObjOtro.Dispose();
        }

        [Fact]
        public void AS_GetRecords_AjustaCommandTextYParams()
        {
            Login();
            Midas.IAppServer lObjMidas = gServidor;
            int lIntRegistros;
            object lObjOwner = null;
            object lObjParams = DBNull.Value;
            lObjMidas.AS_GetRecords("VACIO", -1, out lIntRegistros, 0, null, ref lObjParams, ref lObjOwner);
            // A null CommandText and DBNull Params are expected to reach the host as "" and as a
            // one-item array holding "".
            Assert.Contains("AS_GetRecords \"VACIO\" \"\" [\"\"]", gConsola.ToString());

            lObjParams = 5;
            lObjMidas.AS_GetRecords("VACIO", -1, out lIntRegistros, 0, "X", ref lObjParams, ref lObjOwner);
            Assert.Contains("AS_GetRecords \"VACIO\" \"X\" [5]", gConsola.ToString());
            // "VACIO" has no stored data, so the host returns an empty array and RecsOut 0; Params
            // is expected back as "", not 5.
            Assert.Equal(0, lIntRegistros);
            Assert.Equal("", lObjParams);
        }

        [Fact]
        public void DataRequestYGeneric_EnvianDBNullComoUnItemVacio()
        {
            Login();
            // DBNull.Value as Data is expected to reach the host as [""], which AS_DataRequest
            // echoes back and Generic counts as 1.
            Assert.Equal(new object[] { "" }, (object[])((Midas.IAppServer)gServidor).AS_DataRequest("EMPLEADOS", DBNull.Value));
            object lObjSalida;
            Assert.Equal(1, gServidor.Generic(DBNull.Value, out lObjSalida));
            Assert.Equal(new object[] { "" }, (object[])lObjSalida);
        }
    }
}
