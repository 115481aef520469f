using System;
using System.ServiceModel;
using KNmIccavBD;
using Xunit;

namespace KNmIccavBD.Tests
{
    /// <summary>The stand-in application server, hosted in-process on a port of the tests' own.</summary>
    public class StandIn : IDisposable
    {
        public const string HostPort = "127.0.0.1:18090", Service = "KNmIccavWCF";
        public ServiceHost Host = AppServer.AppServer.Start(HostPort, Service);

        public void Dispose() { Host.Close(); }
    }

    // One class, so that the tests that share the host run one after another.
    public class KNmIccavTests : IClassFixture<StandIn>
    {
        readonly StandIn standIn;

        public KNmIccavTests(StandIn standIn) { this.standIn = standIn; }

        static KNmIccav Connect()
        {
            KNmIccav server = new KNmIccav();
            server.Set_Appserver(StandIn.HostPort, StandIn.Service);
            return server;
        }

        static KNmIccav Login(string user = "ana")
        {
            KNmIccav server = Connect();
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { user, "secreto" }, out dataOut, out error));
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
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario o clave inválidos", error);
            server.Dispose();
        }
    }
}
