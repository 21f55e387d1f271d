using System;
using System.Collections;
using System.Data;
using System.Xml;

using CatChecker.Library.StateViewer;
using CatChecker.TestLibrary;
using Xunit;

namespace CatChecker.TestLibrary.Tests
{
    public class RegistryTests
    {
        private static TestResult runOnRegistry(string hostName, int testID, string testClass)
        {
            return new Jobs(hostName, "admin", "CORP", "geheim").runAfter(TestList.registryRemoteRegistryAvailability, "registry", "TestRemoteRegistryAvailability", testID, "registry", testClass);
        }

        private static void setValue(XmlDocument document, string keyPart, string name, string data)
        {
            StandInHosts.element(document, "//key[contains(@path,'" + keyPart + "')]/value[@name='" + name + "']").SetAttribute("data", data);
        }

        private static void addSecondPlugin(XmlDocument document, string keyName, string secondKeyName)
        {
            XmlElement key = StandInHosts.element(document, "//key[contains(@path,'" + keyName + "')]");
            XmlElement second = (XmlElement)key.CloneNode(true);
            second.SetAttribute("path", key.GetAttribute("path").Replace(keyName, secondKeyName));
            key.ParentNode.AppendChild(second);
        }

        private static string withDatDate(string hostName, int daysOld, string version)
        {
            return StandInHosts.create(hostName, document =>
            {
                setValue(document, "VIRUSCAN", "DatDate", DateTime.Today.AddDays(-daysOld).ToString("yyyyMMdd"));
                setValue(document, "VIRUSCAN", "Version", version);
            });
        }

        [Fact]
        public void remoteRegistryAvailabilityNeedsTheRunningService()
        {
            TestResult available = new Jobs(StandInHosts.sample).run(TestList.registryRemoteRegistryAvailability, "registry", "TestRemoteRegistryAvailability");
            Assert.Equal(state.ok, available.state);
            Assert.Equal("Registry Verbindung <ok>", available.message);

            string stopped = StandInHosts.create("catsmuc0101", document =>
                StandInHosts.element(document, "//Win32_Service[@Name='RemoteRegistry']").SetAttribute("Started", "False"));
            TestResult notStarted = new Jobs(stopped).run(TestList.registryRemoteRegistryAvailability, "registry", "TestRemoteRegistryAvailability");
            Assert.Equal(state.error, notStarted.state);
            Assert.Equal("Fehler: Dienst RemoteRegistry nicht gestartet", notStarted.message);

            string missing = StandInHosts.create("catsmuc0102", document =>
                StandInHosts.element(document, "//Win32_Service[@Name='RemoteRegistry']").SetAttribute("Name", "RemoteAccess"));
            Assert.Equal("Fehler: Dienst RemoteRegistry nicht vorhanden", new Jobs(missing).run(TestList.registryRemoteRegistryAvailability, "registry", "TestRemoteRegistryAvailability").message);

            TestResult noHost = runOnRegistry("nosuchpc", TestList.registryASAPVer, "TestASAPVer");
            Assert.Equal(state.error, noHost.state);
            Assert.StartsWith("Fehler: The RPC server is unavailable.", noHost.message);
        }

        [Fact]
        public void asapVerReadsTheClientVersion()
        {
            TestResult result = runOnRegistry(StandInHosts.sample, TestList.registryASAPVer, "TestASAPVer");
            Assert.Equal(state.ok, result.state);
            Assert.Equal("5.2", result.message);

            string noEnvironment = StandInHosts.create("catsmuc0103", document =>
                StandInHosts.element(document, "//key[contains(@path,'Session Manager')]").SetAttribute("path", @"SYSTEM\Setup"));
            TestResult noData = runOnRegistry(noEnvironment, TestList.registryASAPVer, "TestASAPVer");
            Assert.Equal(state.error, noData.state);
            Assert.Equal("Keine Daten vorhanden", noData.message);

            string noValue = StandInHosts.create("catsmuc0115", document =>
                StandInHosts.element(document, "//value[@name='ASAPVER']").SetAttribute("name", "ASAPVERSION"));
            TestResult noVersion = runOnRegistry(noValue, TestList.registryASAPVer, "TestASAPVer");
            Assert.Equal(state.error, noVersion.state);
            Assert.Equal("Keine Daten vorhanden", noVersion.message);
        }

        [Fact]
        public void mcAfeeEpoVersionTakesTheStateOfItsCriteria()
        {
            TestResult allowed = runOnRegistry(StandInHosts.sample, TestList.registryMcAfeeEPO, "TestMcAfeeEPO");
            Assert.Equal(state.ok, allowed.state);
            Assert.Contains(((DataTable)allowed.resultData).Select("Key = 'Version'"), row => row["Value"].Equals("5.7.4.399"));

            string older = StandInHosts.create("catsmuc0104", document => setValue(document, "EPOAGENT3000", "Version", "5.6.1.300"));
            Assert.Equal(state.warn, runOnRegistry(older, TestList.registryMcAfeeEPO, "TestMcAfeeEPO").state);

            string old = StandInHosts.create("catsmuc0105", document => setValue(document, "EPOAGENT3000", "Version", "4.8.0.1938"));
            TestResult notAllowed = runOnRegistry(old, TestList.registryMcAfeeEPO, "TestMcAfeeEPO");
            Assert.Equal(state.error, notAllowed.state);
            Assert.Equal("Version '4.8.0.1938' des ePO-Agent ist NICHT erlaubt!", notAllowed.message);

            string twoAgents = StandInHosts.create("catsmuc0116", document => addSecondPlugin(document, "EPOAGENT3000", "EPOAGENT3700"));
            TestResult withTwoAgents = runOnRegistry(twoAgents, TestList.registryMcAfeeEPO, "TestMcAfeeEPO");
            Assert.Equal(state.ok, withTwoAgents.state);
            Assert.Equal("Version '5.7.4.399' des ePO-Agent ist erlaubt!", withTwoAgents.message);
        }

        [Fact]
        public void mcAfeeVirusScanChecksVersionAndDatAge()
        {
            TestResult current = runOnRegistry(withDatDate("catsmuc0106", 1, "8.8.0.2024"), TestList.registryMcAfeeVS, "TestMcAfeeVS");
            Assert.Equal(state.ok, current.state);
            DataTable table = (DataTable)current.resultData;
            Assert.Equal(3, table.Rows.Count);
            Assert.Empty(table.Select("Key = 'Uninstall Command'"));

            TestResult outdated = runOnRegistry(withDatDate("catsmuc0107", 30, "8.8.0.2024"), TestList.registryMcAfeeVS, "TestMcAfeeVS");
            Assert.Equal(state.error, outdated.state);
            Assert.StartsWith("Antivir DAT-Datei ist älter als 7", outdated.message);

            TestResult both = runOnRegistry(withDatDate("catsmuc0108", 30, "8.7.0.570"), TestList.registryMcAfeeVS, "TestMcAfeeVS");
            Assert.StartsWith("Antivir Version (8.7.0.570) und DAT-Datei Alter", both.message);

            TestResult notAllowed = runOnRegistry(withDatDate("catsmuc0117", 1, "8.7.0.570"), TestList.registryMcAfeeVS, "TestMcAfeeVS");
            Assert.Equal(state.error, notAllowed.state);
            Assert.Equal("Version '8.7.0.570' des Antivir ist NICHT erlaubt!", notAllowed.message);

            string twoScanners = StandInHosts.create("catsmuc0118", document =>
            {
                setValue(document, "VIRUSCAN", "DatDate", DateTime.Today.AddDays(-1).ToString("yyyyMMdd"));
                addSecondPlugin(document, "VIRUSCAN8800", "VIRUSCAN8700");
            });
            Assert.Equal(state.ok, runOnRegistry(twoScanners, TestList.registryMcAfeeVS, "TestMcAfeeVS").state);

            string noDatDate = StandInHosts.create("catsmuc0113", document =>
                StandInHosts.element(document, "//key[contains(@path,'VIRUSCAN')]/value[@name='DatDate']").SetAttribute("name", "DatVersion"));
            TestResult withoutDate = runOnRegistry(noDatDate, TestList.registryMcAfeeVS, "TestMcAfeeVS");
            Assert.Equal(state.error, withoutDate.state);
            Assert.Equal("Keine Daten vorhanden", withoutDate.message);

            string noPlugin = StandInHosts.create("catsmuc0114", document =>
                StandInHosts.element(document, "//key[contains(@path,'VIRUSCAN')]").SetAttribute("path", "SOFTWARE\\Network Associates\\ePolicy Orchestrator\\Application Plugins\\EPOAGENT"));
            Assert.Equal("Keine Daten vorhanden", runOnRegistry(noPlugin, TestList.registryMcAfeeVS, "TestMcAfeeVS").message);
        }

        [Fact]
        public void mcAfeeHipVersionMustBeAllowed()
        {
            Assert.Equal(state.ok, runOnRegistry(StandInHosts.sample, TestList.registryMcAfeeHIP, "TestMcAfeeHIP").state);

            string old = StandInHosts.create("catsmuc0109", document => setValue(document, "HOSTIPS_8000", "Version", "7.0.0.1200"));
            TestResult notAllowed = runOnRegistry(old, TestList.registryMcAfeeHIP, "TestMcAfeeHIP");
            Assert.Equal(state.error, notAllowed.state);
            Assert.Equal("Version '7.0.0.1200' des HIP ist NICHT erlaubt!", notAllowed.message);

            string twoHips = StandInHosts.create("catsmuc0119", document => addSecondPlugin(document, "HOSTIPS_8000", "HOSTIPS_8001"));
            Assert.Equal(state.ok, runOnRegistry(twoHips, TestList.registryMcAfeeHIP, "TestMcAfeeHIP").state);
        }

        [Fact]
        public void energyPolicyMustBeTheMustHaveOne()
        {
            TestResult current = new Jobs(StandInHosts.sample, "admin", "CORP", "geheim").run(TestList.registryEnergyPolicy, "registry", "TestEnergyPolicy");
            Assert.Equal(state.ok, current.state);

            string other = StandInHosts.create("catsmuc0110", document => setValue(document, "PowerCfg", "CurrentPowerPolicy", "0"));
            TestResult wrong = new Jobs(other).run(TestList.registryEnergyPolicy, "registry", "TestEnergyPolicy");
            Assert.Equal(state.error, wrong.state);
            Assert.Equal("Aktuelle Energie Policy ist NICHT 'Besprechungsraum'", wrong.message);
        }

        [Fact]
        public void userProfilesListUserSidsWithTheirType()
        {
            TestResult result = runOnRegistry(StandInHosts.sample, TestList.registryUserProfile, "TestUserProfile");

            Assert.Equal("2 User Profile gefunden.", result.message);
            DataTable table = (DataTable)result.resultData;
            Assert.Equal(new object[] { "mustermann", "lokal" }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "schmidt", "servergespeichert" }, table.Rows[1].ItemArray);
        }

        private static TestResult runServices(string hostName)
        {
            return new Jobs(hostName).runAfter(TestList.wmiAvailability, "wmi", "TestWmiAvailability", TestList.wmiServices, "wmi", "TestServices");
        }

        [Fact]
        public void servicesAreCheckedAgainstTheSettingsOfTheClientVersion()
        {
            Assert.Equal(state.ok, runServices(StandInHosts.sample).state);

            string manual = StandInHosts.create("catsmuc0111", document =>
                StandInHosts.element(document, "//Win32_Service[@Name='eScript']").SetAttribute("StartMode", "Manual"));
            TestResult off = runServices(manual);
            Assert.Equal(state.error, off.state);
            Assert.Equal("WMI Verbindung <ok> / Dienstestatus stimmt nicht mit der Konfiguration überein!", off.message);
            DataRow escript = ((DataTable)((Hashtable)off.resultData)["servicesData"]).Select("Name = 'eScript'")[0];
            Assert.Equal("Manual (SOLL: auto)", escript["StartMode"]);
            Assert.Equal("NOK", escript["Status"]);
            TestResult withoutConstraint = new Jobs(manual).run(TestList.wmiServices, "wmi", "TestServices");
            Assert.Equal(off.message, withoutConstraint.message);

            string unknownVersion = StandInHosts.create("catsmuc0112", document =>
            {
                StandInHosts.element(document, "//Win32_Service[@Name='eScript']").SetAttribute("StartMode", "Manual");
                setValue(document, "Session Manager", "ASAPVER", "9.9");
            });
            Assert.Equal(state.ok, runServices(unknownVersion).state);
        }

        [Fact]
        public void sccmScheduledInstallationsAreListed()
        {
            TestResult result = new Jobs(StandInHosts.sample, "admin", "CORP", "geheim").runAfter(TestList.wmiAvailability, "wmi", "TestWmiAvailability", TestList.wmiSCCMSchedules, "wmi", "TestSCCMSoftwareScheduledInstallations");

            Assert.Equal("1 Schedules im System gefunden", result.message);
            Assert.Equal(new object[] { "P0120034", "P0100012", "eScript Client", "20261202030000.000000+060", "0", "", "True" }, ((DataTable)result.resultData).Rows[0].ItemArray);
        }
    }
}
