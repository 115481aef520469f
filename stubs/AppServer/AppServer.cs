// Stand-in for the application server, which is a whole application with its own database: it hosts
// the library's IKNmIccavWCF contract over net.tcp and keeps its tables in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmIccavBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmIccavWCF
    {
        // Shared by all sessions and kept across a close and reopen of the host.
        public static readonly Dictionary<string, List<object[]>> Tables = new Dictionary<string, List<object[]>>();
        public static readonly List<string> Salidas = new List<string>();

        string user;
        string company;

        /// <summary>Hosts the service at net.tcp://hostPort/service, as Set_Appserver(hostPort, service) reaches it.</summary>
        public static ServiceHost Start(string hostPort, string service)
        {
            ServiceHost host = new ServiceHost(typeof(AppServer));
            KactusDiscovery.KnownTypesBehavior.ApplyTo(host.AddServiceEndpoint(typeof(IKNmIccavWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://" + hostPort + "/" + service).Contract);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Start(args[0], args[1]);
            Console.WriteLine("Listening on net.tcp://{0}/{1}; press Enter to stop.", args[0], args[1]);
            Console.ReadLine();
            host.Close();
        }

        static string Text(object value)
        {
            object[] array = value as object[];
            return array == null ? Convert.ToString(value) : "{" + string.Join(", ", array.Select(Text)) + "}";
        }

        // Prints the call and refuses it until the session has logged in.
        void Call(string name, params object[] args)
        {
            Console.WriteLine("{0}({1})", name, string.Join(", ", args.Select(Text)));
            if (user == null && name != "ProgramLogin" && name != "BuscarFechaServidor")
                throw new FaultException("Sesión no iniciada");
        }

        static List<object[]> Table(string provider)
        {
            List<object[]> rows;
            if (!Tables.TryGetValue(provider, out rows)) Tables[provider] = rows = new List<object[]>();
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (Tables) Table(ProviderName).AddRange(((object[])Delta).Cast<object[]>());
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            object key = Params[0];
            object[] rows;
            lock (Tables)
                rows = Table(ProviderName).Where(row => "".Equals(key) || Equals(row[0], key))
                    .Take(Count == -1 ? int.MaxValue : Count).ToArray<object>();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (Tables) return string.Join(",", Tables.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            lock (Tables) return Table(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType);
            lock (Tables) return Table(ProviderName).FirstOrDefault(row => Equals(row[0], Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params);
            object key = Params;
            lock (Tables) Params = Table(ProviderName).RemoveAll(row => Equals(row[0], key));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("ProgramLogin", pDataIN);
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave inválidos";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            lock (Salidas) Salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(program => (object)(company + "\\" + program + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            pDataOUT = null;
            pStError = "";
            if (string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = pDataIN;
            return 0;
        }
    }
}
