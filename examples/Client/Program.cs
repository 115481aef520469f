// Plays the COM client's part: Client.exe HOST:PORT SERVICE USER PASSWORD
using System;
using KNmIccavBD;

class Program
{
    static int Main(string[] args)
    {
        KNmIccav server = new KNmIccav();
        server.Set_Appserver(args[0], args[1]);
        object dataOut;
        string error;
        int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: {0} {1}", login, error);
        // A nonzero result means the login was refused, and error then holds the server's text.
        // The program stops there with exit code 1.
        if (login != 0) return 1;

        int errorCount, recsOut;
        object ownerData = null, parameters = DBNull.Value;
        object delta = new object[] { new object[] { 1, "Uno" }, new object[] { 2, "Dos" } };
        server.AS_ApplyUpdates("clientes", delta, 0, out errorCount, ref ownerData);
        // Count -1 with DBNull parameters asks for every row of the provider. As the tests show,
        // they come back as an array of row arrays, here the two rows just applied.
        object rows = server.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
        foreach (object[] row in (object[])rows)
            Console.WriteLine("Row: {0} {1}", row[0], row[1]);
        Console.WriteLine("BuscarFechaServidor: {0}", server.BuscarFechaServidor());
        server.Dispose();
        return 0;
    }
}
