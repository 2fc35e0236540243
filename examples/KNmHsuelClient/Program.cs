// Does the Delphi COM client's part: KNmHsuelClient HOST PORT USER
using System;
using System.Text;
using KNmHsuelBD;

namespace KNmHsuelClient
{
    static class Program
    {
        /// <summary>
        /// args[0] and args[1] are host and port and must be present, or indexing throws before any
        /// call; the user is args[2], or an empty string when it is missing.
        /// </summary>
        static int Main(string[] args)
        {
            var server = new KNmHsuel();
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int login = server.ProgramLogin(new object[] { args.Length > 2 ? args[2] : "" }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            // The error text is printed either way; a result of 1 ends the run with exit code 1
            // before any provider call.
            if (login == 1)
                return 1;

            int errorCount;
            // ownerData goes by ref to both calls below, so whatever one call leaves in it is sent
            // with the next.
            object ownerData = null;
            server.AS_ApplyUpdates("dspEmpleados", Encoding.UTF8.GetBytes("empleado 1"), -1, out errorCount, ref ownerData);
            server.AS_ApplyUpdates("dspEmpleados", Encoding.UTF8.GetBytes("empleado 2"), -1, out errorCount, ref ownerData);
            int recsOut;
            object parameters = DBNull.Value;
            // The reply is cast to object[] and each element to byte[] in the loop; an element of
            // another type throws InvalidCastException.
            var records = (object[])server.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " records");
            foreach (byte[] record in records)
                Console.WriteLine("  " + Encoding.UTF8.GetString(record));
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            // Reached only when nothing above throws.
            server.Dispose();
            return 0;
        }
    }
}
