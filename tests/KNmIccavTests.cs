/*
 * Drives the KNmIccav client against the AppServer service hosted in this same process over
 * net.tcp, checking that arguments and results survive the round trip and that server faults and
 * dropped links reach the client as COMException. The StandIn fixture hosts the service once for
 * the whole class, and Restart aborts that host to cut every open session, which wipes each
 * client's login on the server. LostReply hooks the dispatcher of a second host, so a test can let
 * one call run, lose its reply, and count the requests that arrived. The AppServer tables are
 * static and shared by all sessions, so each test writes to a provider name of its own. Most tests
 * log in through Login first, because the server faults other calls until the session has logged
 * in.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Xunit;

namespace KNmIccavBD.Tests
{
    /// <summary>The stand-in application server, hosted in-process on a port of the tests' own.</summary>
    public class StandIn : IDisposable
    {
        /// <summary>
        /// Connect passes these to Set_Appserver, so they must match the address Start hosts at.
        /// The lost-reply test hosts on 18091, so this port has to stay different.
        /// </summary>
        public const string HostPort = "127.0.0.1:18090", Service = "KNmIccavWCF";
        public ServiceHost Host = AppServer.AppServer.Start(HostPort, Service);

        /// <summary>Drops every client's link, as a restart of the application server would.</summary>
        public void Restart()
        {
            // Abort drops the open sessions at once instead of waiting for them to end, as a crash
            // would. The static tables survive, but each session's logged-in user does not.
            Host.Abort();
            Host = AppServer.AppServer.Start(HostPort, Service);
        }

        public void Dispose() { Host.Close(); }
    }

    /// <summary>Lets the server run the next call once armed, then drops its link before the reply goes out.</summary>
    public class LostReply : IDispatchMessageInspector, IEndpointBehavior
    {
        /// <summary>
        /// BeforeSendReply clears this flag as it fires, so each arming loses exactly one reply.
        /// </summary>
        public bool Armed;
        /// <summary>
        /// Records the action header of every request that reaches the server, so a test can prove
        /// whether a call was sent again.
        /// </summary>
        public readonly List<string> Actions = new List<string>();

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            Actions.Add(request.Headers.Action);
            // WCF hands this return value back to BeforeSendReply as its correlation state, which
            // is how that method gets the session channel to abort.
            return OperationContext.Current.Channel;
        }

        public void BeforeSendReply(ref Message reply, object channel)
        {
            // Aborting here, after the operation has run but before its reply leaves, means the
            // server has applied the call while the client only sees a failure.
            if (Armed) { Armed = false; ((ICommunicationObject)channel).Abort(); }
        }

        /// <summary>
        /// The inspector is added on the dispatch side only; the binding, client and validation
        /// hooks do nothing.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher dispatcher) { dispatcher.DispatchRuntime.MessageInspectors.Add(this); }
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection parameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime runtime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    // One class, so that the tests that share the host run one after another.
    public class KNmIccavTests : IClassFixture<StandIn>
    {
        readonly StandIn standIn;

        public KNmIccavTests(StandIn standIn) { this.standIn = standIn; }

        /// <summary>
        /// Sets the address without logging in. The server then refuses every call except
        /// ProgramLogin and BuscarFechaServidor, as the error test shows.
        /// </summary>
        static KNmIccav Connect()
        {
            KNmIccav server = new KNmIccav();
            server.Set_Appserver(StandIn.HostPort, StandIn.Service);
            return server;
        }

        static KNmIccav Login()
        {
            KNmIccav server = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return server;
        }

        [Fact]
        public void ProgramLogin_GivesTheUserBack_OrTheServersTextForAnEmptyPassword()
        {
            KNmIccav server = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            // An empty password makes the server return 1 with its text, and that text reaches the
            // client unchanged in error.
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario o clave inválidos", error);
            server.Dispose();
        }

        [Fact]
        public void ApplyUpdates_WritesRows_ThatGetRecordsReadsBack()
        {
            KNmIccav server = Login();
            int errorCount, recsOut;
            object ownerData = null, parameters = DBNull.Value;
            object delta = new object[] { new object[] { 1, "Uno" }, new object[] { 2, "Dos" } };
            // The server's AS_ApplyUpdates returns null, which reaches the client as DBNull.Value.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("leer", delta, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            object rows = server.AS_GetRecords("leer", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(delta, rows);
            Assert.Equal(2, recsOut);
            // The server returns every row only when Params[0] is an empty string, because no
            // single key matches both 1 and 2. So the DBNull passed in reached it as "", and
            // parameters comes back as "".
            Assert.Equal("", parameters);

            parameters = 2;
            // Key 2 selects only the rows whose first column equals 2. That is one row here,
            // because no other test writes to "leer".
            rows = server.AS_GetRecords("leer", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 2, "Dos" } }, rows);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ProviderQueries_NameCountAndFindRows()
        {
            KNmIccav server = Login();
            int errorCount;
            object ownerData = null;
            server.AS_ApplyUpdates("proveedores", new object[] { new object[] { "a", 1 }, new object[] { "b", 2 } }, 0, out errorCount, ref ownerData);
            // The names cover every table any test has created so far, in no set order, so only
            // membership is checked.
            Assert.Contains("proveedores", ((string)server.AS_GetProviderNames()).Split(','));
            // On this server AS_GetParams returns the provider's row count.
            Assert.Equal(2, server.AS_GetParams("proveedores", ref ownerData));
            Assert.Equal(new object[] { "b", 2 }, server.AS_RowRequest("proveedores", "b", 0, ref ownerData));
        }

        [Fact]
        public void DataRequest_SendsTheArray_AndExecute_DeletesByKey()
        {
            KNmIccav server = Login();
            // DBNull data arrives at the server as a one-element array holding "", which
            // AS_DataRequest echoes back.
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("datos", DBNull.Value));
            Assert.Equal(new object[] { 7, "x" }, server.AS_DataRequest("datos", new object[] { 7, "x" }));

            int errorCount;
            object ownerData = null, key = "borrar";
            server.AS_ApplyUpdates("ejecutar", new object[] { new object[] { "borrar" }, new object[] { "borrar" }, new object[] { "queda" } }, 0, out errorCount, ref ownerData);
            server.AS_Execute("ejecutar", "DELETE", ref key, ref ownerData);
            // AS_Execute deletes every row whose first column equals the key and returns the
            // number removed in the same ref argument. Two "borrar" rows gives 2 and leaves only
            // "queda", so the count afterwards is 1.
            Assert.Equal(2, key);
            Assert.Equal(1, server.AS_GetParams("ejecutar", ref ownerData));
        }

        [Fact]
        public void Generic_SendsTheArray_OrAnEmptyStringForDBNull()
        {
            KNmIccav server = Login();
            object dataOut;
            Assert.Equal(3, server.Generic(new object[] { 1, "dos", 3.0 }, out dataOut));
            Assert.Equal(new object[] { 1, "dos", 3.0 }, dataOut);
            // Generic echoes the array and returns its length. DBNull travels as { "" }, so the
            // result is 1.
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServersClock()
        {
            // Server and test share one process and clock, so a minute either side is wide enough.
            Assert.InRange(Login().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesPathsUnderTheAssignedCompany()
        {
            KNmIccav server = Login();
            object paths;
            // The company is kept per session, so it must be assigned through the same client that
            // asks for the paths. "EMP01" and "NOMINA" give "EMP01\NOMINA.exe".
            server.AsignaEmpresa(new object[] { "EMP01" });
            server.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTA" }, "", "A", "ana", out paths);
            Assert.Equal(new object[] { "EMP01\\NOMINA.exe", "EMP01\\CONTA.exe" }, paths);
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            Login().ActualizarSalidas("SAL42");
            // Salidas is a static list on the server, readable directly because the host runs in
            // this process.
            Assert.Contains("SAL42", AppServer.AppServer.Salidas);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersCount()
        {
            Assert.Equal(3, Login().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_GivesTheDataBack_OrTheServersTextForAnEmptyStatement()
        {
            KNmIccav server = Login();
            object dataOut;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1", 5 }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1", 5 }, dataOut);
            // The server rejects a first element that is not a non-empty string, returning 1 with
            // its text.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia vacía", error);
        }

        [Fact]
        public void DroppedLink_IsReconnectedAndLoggedInAgain()
        {
            KNmIccav server = Login();
            int recsOut;
            object ownerData = null, parameters = DBNull.Value;
            // The restart drops the session and its login. The server would fault AS_GetRecords
            // with "Sesión no iniciada", so a non-null result shows the client reconnected and
            // logged in again before retrying.
            standIn.Restart();
            Assert.NotNull(server.AS_GetRecords("reconectar", -1, out recsOut, 0, null, ref parameters, ref ownerData));

            // A statement or delta whose reply is lost is not sent again; the next call runs on the new link.
            object dataOut;
            string error;
            standIn.Restart();
            // EjecutarSQL is not retried after the drop: it fails with the inactivity text, and
            // the following call succeeds on the new link.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));

            LostReply lostReply = new LostReply();
            ServiceHost host = new ServiceHost(typeof(AppServer.AppServer));
            // A separate port keeps the fixture's host on 18090 free of the inspector. ApplyTo is
            // applied as Start does, so both sides serialize the same known types.
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(ServiceReference.IKNmIccavWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:18091/" + StandIn.Service);
            KactusDiscovery.KnownTypesBehavior.ApplyTo(endpoint.Contract);
            endpoint.Behaviors.Add(lostReply);
            host.Open();
            // Pointing the live client at the new host means it must log in again there.
            server.Set_Appserver("127.0.0.1:18091", StandIn.Service);
            server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error);
            lostReply.Armed = true;
            Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "INSERT" }, out dataOut, out error));
            // Exactly one EjecutarSQL request arrived, so the client did not resend the INSERT
            // after losing its reply.
            Assert.Single(lostReply.Actions, action => action.EndsWith("/EjecutarSQL"));

            int errorCount;
            lostReply.Armed = true;
            Assert.Throws<COMException>(() => server.AS_ApplyUpdates("perdida", new object[] { new object[] { 1 } }, 0, out errorCount, ref ownerData));
            // The delta was applied once despite the lost reply, so "perdida" holds one row, not
            // two.
            Assert.Equal(1, server.AS_GetParams("perdida", ref ownerData));
            host.Close();
        }

        [Fact]
        public void Errors_ReachTheClientAsCOMException()
        {
            object dataOut;
            string error;
            // Without a login the server's fault text arrives inside the COMException message.
            Assert.Contains("Sesión no iniciada", Assert.Throws<COMException>(() => Connect().GenerarRMT(new object[0])).Message);
            // A client never given an address also throws COMException, even for the one call the
            // server allows without a login.
            Assert.Throws<COMException>(() => new KNmIccav().BuscarFechaServidor());
            // Passing 5, which is not an array, as the data gives a message naming
            // InvalidCastException.
            Assert.Contains("System.InvalidCastException", Assert.Throws<COMException>(() => Login().AS_DataRequest("datos", 5)).Message);

            KNmIccav server = Login();
            standIn.Restart();
            // Like EjecutarSQL, Generic fails after a restart instead of being retried on a new
            // link.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => server.Generic(DBNull.Value, out dataOut)).Message);

            server = Login();
            standIn.Restart();
            // ProgramLogin after a restart does not throw; it returns 1 with a non-empty error
            // text.
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Dispose_ReleasesTheChannel()
        {
            KNmIccav server = Login();
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }
}
