// Does the COM client's part: Example HOST PORT USER PROVIDER
using System;
using System.Text;
using KBiCaplaBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // args[0] and args[1] give the host and port; a missing argument throws
            // IndexOutOfRangeException before anything is sent.
            var appServer = new KBiCapla();
            appServer.Set_Appserver(args[0], args[1]);

            object loginOut;
            string loginError;
            int login = appServer.ProgramLogin(new object[] { args[2] }, out loginOut, out loginError);
            Console.WriteLine("ProgramLogin: " + login + " " + loginError);
            // Only a status of 1 ends the run, with exit code 1; the error text was already
            // printed.
            if (login == 1) return 1;

            object ownerData = null;
            int errorCount;
            appServer.AS_ApplyUpdates(args[3], Encoding.UTF8.GetBytes("record of " + args[2]), -1, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: ErrorCount " + errorCount);

            object parameters = DBNull.Value;
            int recsOut;
            // The result is cast to byte[], so a result of another type throws
            // InvalidCastException, and null makes GetString throw ArgumentNullException.
            var records = (byte[])appServer.AS_GetRecords(args[3], -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString(records) + ", RecsOut " + recsOut);
            Console.WriteLine("AS_GetProviderNames: " + appServer.AS_GetProviderNames());
            Console.WriteLine("BuscarFechaServidor: " + appServer.BuscarFechaServidor());
            // Calls on appServer after Dispose throw COMException, as the tests check.
            appServer.Dispose();
            return 0;
        }
    }
}
