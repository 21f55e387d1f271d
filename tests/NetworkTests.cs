using System.Collections;
using System.Net;
using System.Net.Sockets;

using CatChecker.Library.StateViewer;
using CatChecker.TestLibrary;
using Xunit;

namespace CatChecker.TestLibrary.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void dnsLookupResolvesLocalhostToItsIPv4Address()
        {
            TestResult result = new Jobs("localhost").run(TestList.externalDnsLookup, "external", "TestDNSLookup");

            Assert.Equal(state.ok, result.state);
            Hashtable data = (Hashtable)result.resultData;
            Assert.Equal("localhost", data["resolvedHostname"]);
            Assert.Equal("127.0.0.1", data["resolvedAddress"]);
        }

        [Fact]
        public void dnsLookupOfUnknownNameFailsWithResolverMessage()
        {
            TestResult result = new Jobs("nohost.invalid").run(TestList.externalDnsLookup, "external", "TestDNSLookup");

            Assert.Equal(state.error, result.state);
            Assert.Empty((Hashtable)result.resultData);
            Assert.False(string.IsNullOrEmpty(result.message));
        }

        [Fact]
        public void pingUsesAddressResolvedByItsConstraint()
        {
            TestResult result = new Jobs("localhost").runAfter(TestList.externalDnsLookup, "external", "TestDNSLookup", TestList.externalPing, "external", "TestPing");

            Assert.Equal(state.ok, result.state);
            Assert.Equal("127.0.0.1", ((Hashtable)result.resultData)["resolvedAddress"]);
        }

        [Fact]
        public void pingFailsWithMessageOfFailedConstraint()
        {
            Jobs jobs = new Jobs("nohost.invalid");
            TestResult dns = jobs.run(TestList.externalDnsLookup, "external", "TestDNSLookup");
            TestResult result = jobs.run(TestList.externalPing, "external", "TestPing", TestList.externalDnsLookup);

            Assert.Equal(state.error, result.state);
            Assert.Equal(dns.message, result.message);
        }

        [Fact]
        public void socketConnectReachesListenerOnPort139AndFailsWithoutIt()
        {
            Jobs jobs = new Jobs("localhost");
            jobs.run(TestList.externalDnsLookup, "external", "TestDNSLookup");

            TestResult refused = jobs.run(TestList.externalSocketConnect, "external", "TestSocketConnect", TestList.externalDnsLookup);
            Assert.Equal(state.error, refused.state);
            Assert.Equal("Keine Verbindung auf die Ports 137, 138, 139 möglich", refused.message);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 139);
            listener.Start();
            try
            {
                TestResult reached = jobs.run(TestList.externalSocketConnect, "external", "TestSocketConnect", TestList.externalDnsLookup);
                Assert.Equal(state.ok, reached.state);
                Assert.Equal("Verbindung auf Port 139 erfolgreich", reached.message);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void socketConnectWithoutConstraintNeedsAnIPAddress()
        {
            TestResult result = new Jobs("localhost").run(TestList.externalSocketConnect, "external", "TestSocketConnect");

            Assert.Equal(state.error, result.state);
            Assert.Equal("Keine IP-Adresse vorhanden (Wert: localhost)", result.message);
        }
    }
}
