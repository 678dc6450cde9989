// Does the Delphi client's part: creates KNmTprot as the COM host would and makes a few calls.
// Arguments: host port user password sql
using System;
using AppServerBridge;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            KNmTprot lObjServidor = new KNmTprot();
            lObjServidor.Set_Appserver(args[0], args[1]);
            object lObjSalida;
            string lStError;
            // User and password go in one array; any result but 0 leaves the reason in lStError.
            int lIntResult = lObjServidor.ProgramLogin(new object[] { args[2], args[3] }, out lObjSalida, out lStError);
            Console.WriteLine("ProgramLogin: " + lIntResult + " " + lStError);
            if (lIntResult == 0)
            {
                Console.WriteLine("BuscarFechaServidor: " + lObjServidor.BuscarFechaServidor());
                lObjServidor.EjecutarSQL(new object[] { args[4] }, out lObjSalida, out lStError);
                // The output comes back as object; the cast throws InvalidCastException unless it
                // is an object array.
                foreach (object lObjItem in (object[])lObjSalida)
                    Console.WriteLine("EjecutarSQL: " + lObjItem);
            }
            lObjServidor.Dispose();
        }
    }
}
