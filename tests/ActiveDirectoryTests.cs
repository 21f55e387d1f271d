using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using CatChecker.Library.StateViewer;
using CatChecker.TestLibrary;
using Xunit;

namespace CatChecker.TestLibrary.Tests
{
    /// <summary>
    /// braucht den LDAP-Stand-in aus stubs/start-services.sh
    /// </summary>
    public class ActiveDirectoryTests
    {
        private static TestResult runOnAD(string hostName, int testID, string testClass)
        {
            return new Jobs(hostName).runAfter(TestList.activeDirectoryAvailability, "activeDirectory", "TestADAvailability", testID, "activeDirectory", testClass);
        }

        [Fact]
        public void adAvailabilityFindsTheComputerObject()
        {
            TestResult found = new Jobs(StandInHosts.sample).run(TestList.activeDirectoryAvailability, "activeDirectory", "TestADAvailability");
            Assert.Equal(state.ok, found.state);

            TestResult missing = new Jobs("catsmuc9999").run(TestList.activeDirectoryAvailability, "activeDirectory", "TestADAvailability");
            Assert.Equal(state.error, missing.state);
            Assert.Equal("System in AD/ARS NICHT existent.", missing.message);
        }

        [Fact]
        public void queriesFailWithTheLdapErrorWhenNoServerAnswers()
        {
            Settings.whileReplaced("directory", "value=\"6360\"", "value=\"6361\"", () =>
            {
                TestResult result = new Jobs(StandInHosts.sample).run(TestList.activeDirectoryAvailability, "activeDirectory", "TestADAvailability");
                Assert.Equal(state.error, result.state);
                Assert.Equal("The LDAP server is unavailable.", result.message);

                TestResult path = new Jobs(StandInHosts.sample).run(TestList.activeDirectoryPfad, "activeDirectory", "TestADPfad");
                Assert.Equal(state.error, path.state);
                Assert.Equal("The LDAP server is unavailable.", path.message);
            });
        }

        [Fact]
        public void adPfadShowsThePathBelowOuCat()
        {
            TestResult result = runOnAD(StandInHosts.sample, TestList.activeDirectoryPfad, "TestADPfad");

            Assert.Equal(state.ok, result.state);
            Assert.Equal("..\\ MU \\ Computer \\ CN=CATSMUC4711", result.message);
        }

        [Fact]
        public void groupsAreMarkedAgainstMustHaveGroups()
        {
            TestResult result = runOnAD(StandInHosts.sample, TestList.activeDirectoryGroups, "TestGroups");

            Assert.Equal(state.ok, result.state);
            List<string> rows = new List<string>();
            foreach (DataRow row in ((DataTable)result.resultData).Rows)
            {
                rows.Add(row[0] + "=" + row[1]);
            }
            Assert.Equal(new[] { "CAT-Clients=OK", "SCCM-Clients=OK", "CAT-Software=FEHLT", "BZ-Raumsysteme=", "WLAN-Zugang=" }, rows);
        }

        [Fact]
        public void nameDefinitionsMustAgree()
        {
            TestResult consistent = new Jobs(StandInHosts.sample).run(TestList.activeDirectoryNameDefinitions, "activeDirectory", "TestNameDefinitions");
            Assert.Equal(state.ok, consistent.state);

            TestResult inconsistent = new Jobs("catsmuc0815").run(TestList.activeDirectoryNameDefinitions, "activeDirectory", "TestNameDefinitions");
            Assert.Equal(state.warn, inconsistent.state);
            Assert.Equal("Eingetragene Hostnamen inkonsistent: Fehler bei \"sAMAccountName\"", inconsistent.message);

            TestResult otherDnsName = new Jobs("catsmuc0817").run(TestList.activeDirectoryNameDefinitions, "activeDirectory", "TestNameDefinitions");
            Assert.Equal(state.warn, otherDnsName.state);
            Assert.Equal("Eingetragene Hostnamen inkonsistent: Fehler bei \"dNSHostName\"", otherDnsName.message);
        }

        [Fact]
        public void pwLastSetIsTheDateOfTheLastPasswordChange()
        {
            TestResult result = new Jobs(StandInHosts.sample).run(TestList.activeDirectoryPWLastSet, "activeDirectory", "TestPWLastSet");

            Assert.Equal(state.ok, result.state);
            Assert.Equal(new DateTime(2025, 11, 29, 9, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString(), result.message);
        }

        [Fact]
        public void ouOfACatSystemOrAWarningForOthers()
        {
            TestResult cat = new Jobs(StandInHosts.sample).run(TestList.activeDirectoryOU, "activeDirectory", "TestOU");
            Assert.Equal(state.ok, cat.state);
            Assert.Equal("MU", cat.message);

            TestResult office = new Jobs("offimuc0042").run(TestList.activeDirectoryOU, "activeDirectory", "TestOU");
            Assert.Equal(state.warn, office.state);
            Assert.StartsWith("!!! SYSTEM KEIN CAT GERÄT !!! ", office.message);
        }

        [Fact]
        public void inBZGroupTellsMembership()
        {
            Assert.Equal(state.ok, new Jobs(StandInHosts.sample).run(TestList.activeDirectoryInBZGroup, "activeDirectory", "TestInBZGroup").resultData);
            Assert.Equal(state.warn, new Jobs("catsmuc0815").run(TestList.activeDirectoryInBZGroup, "activeDirectory", "TestInBZGroup").resultData);
        }

        [Fact]
        public void hostnameConsistencyChecksLocationHostIdAndClientType()
        {
            Hashtable unique = (Hashtable)new Jobs(StandInHosts.sample).run(TestList.activeDirectoryHostnameConsistency, "activeDirectory", "TestHostnameConsistency").resultData;
            Assert.Equal(state.ok, unique["standort_state"]);
            Assert.Equal(new List<string> { "CATSMUC4711" }, unique["wcSearchHostID_list"]);
            Assert.Equal(state.ok, unique["clienttyp_state"]);

            Hashtable tail = (Hashtable)new Jobs("catsmuc0711").run(TestList.activeDirectoryHostnameConsistency, "activeDirectory", "TestHostnameConsistency").resultData;
            Assert.Equal("Nur einen Eintrag für die HostID 0711 gefunden!", tail["wcSearchHostID"]);
            Assert.Equal(new List<string> { "CATSMUC0711" }, tail["wcSearchHostID_list"]);

            Hashtable shared = (Hashtable)new Jobs("catsmul4712").run(TestList.activeDirectoryHostnameConsistency, "activeDirectory", "TestHostnameConsistency").resultData;
            Assert.Equal("Mehr als einen Eintrag für die HostID 4712 gefunden!", shared["wcSearchHostID"]);
            Assert.Equal(state.warn, shared["clienttyp_state"]);
        }
    }
}
