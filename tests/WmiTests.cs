using System;
using System.Collections;
using System.Data;
using System.Xml;

using CatChecker.Library.CatCheckerDataSet;
using CatChecker.Library.StateViewer;
using CatChecker.TestLibrary;
using Xunit;

namespace CatChecker.TestLibrary.Tests
{
    public class WmiTests
    {
        private static TestResult runOnWmi(string hostName, int testID, string testClass)
        {
            return new Jobs(hostName).runAfter(TestList.wmiAvailability, "wmi", "TestWmiAvailability", testID, "wmi", testClass);
        }

        [Fact]
        public void wmiAvailabilityIsGreenForTheSampleHostAndRedWithoutHost()
        {
            Assert.Equal(state.ok, new Jobs(StandInHosts.sample).run(TestList.wmiAvailability, "wmi", "TestWmiAvailability").state);

            TestResult missing = new Jobs("nosuchpc").run(TestList.wmiAvailability, "wmi", "TestWmiAvailability");
            Assert.Equal(state.error, missing.state);
            Assert.Equal("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA) - " + Environment.UserDomainName + "\\" + Environment.UserName, missing.message);
        }

        [Fact]
        public void testsOnWmiStopWithTheMessageOfAFailedAvailabilityCheck()
        {
            TestResult result = runOnWmi("nosuchpc", TestList.wmiHardDiscConf, "TestHardDiscConf");

            Assert.Equal(state.error, result.state);
            Assert.StartsWith("The RPC server is unavailable.", result.message);
        }

        [Fact]
        public void hardDiscConfListsLocalDisksAndRatesSystemPartitionSpace()
        {
            TestResult result = runOnWmi(StandInHosts.sample, TestList.wmiHardDiscConf, "TestHardDiscConf");

            Assert.Equal(state.ok, result.state);
            Hashtable data = (Hashtable)result.resultData;
            Assert.Equal("42 GB", data["freeSystemPartitionSpace"]);
            Assert.Equal(state.ok, data["freeSystemPartitionSpaceState"]);
            DataTable disks = (DataTable)data["computerSystemConfData"];
            Assert.Equal(new object[] { "C:", "D:" }, new object[] { disks.Rows[0]["Key"], disks.Rows[1]["Key"] });
            Assert.Equal(2, disks.Rows.Count);

            string full = StandInHosts.create("catsmuc0005", document =>
                StandInHosts.element(document, "//Win32_LogicalDisk[@DeviceID='C:']").SetAttribute("FreeSpace", "6442450944"));
            Assert.Equal(state.warn, ((Hashtable)runOnWmi(full, TestList.wmiHardDiscConf, "TestHardDiscConf").resultData)["freeSystemPartitionSpaceState"]);
        }

        [Fact]
        public void computerSystemConfListsAllProperties()
        {
            TestResult result = runOnWmi(StandInHosts.sample, TestList.wmiComputerSystemConf, "TestComputerSystemConf");

            Assert.Equal(state.ok, result.state);
            DataTable table = (DataTable)((Hashtable)result.resultData)["computerSystemConfData"];
            Assert.Contains(table.Select("Key = 'Model'"), row => row["Value"].Equals("ESPRIMO P958"));
        }

        [Fact]
        public void computerSystemTypeComparesHostNameWithPCSystemType()
        {
            TestResult desktop = runOnWmi(StandInHosts.sample, TestList.wmiComputerSystemType, "TestComputerSystemType");
            Assert.Equal(state.ok, desktop.state);
            Assert.Equal("Desktop", desktop.message);

            string laptop = StandInHosts.create("catsmul0007", document =>
                StandInHosts.element(document, "//Win32_ComputerSystem").SetAttribute("PCSystemType", "2"));
            Assert.Equal("Laptop", runOnWmi(laptop, TestList.wmiComputerSystemType, "TestComputerSystemType").message);

            string mismatch = StandInHosts.create("catsmul0008", document => { });
            Assert.Equal(state.error, runOnWmi(mismatch, TestList.wmiComputerSystemType, "TestComputerSystemType").state);

            string unknown = StandInHosts.create("catsmuc0009", document =>
                StandInHosts.element(document, "//Win32_ComputerSystem").RemoveAttribute("PCSystemType"));
            TestResult noType = runOnWmi(unknown, TestList.wmiComputerSystemType, "TestComputerSystemType");
            Assert.Equal(state.warn, noType.state);
            Assert.Equal("PCSystemType aus WMI nicht ermittelbar.", noType.message);
        }

        [Fact]
        public void dokukameraAmongUsbDevicesIsAnError()
        {
            Assert.Equal(state.ok, runOnWmi(StandInHosts.sample, TestList.wmiDokukamera, "TestDokukamera").state);

            string withCamera = StandInHosts.create("catsmuc0010", document =>
            {
                XmlElement camera = document.CreateElement("Win32_PnPEntity");
                camera.SetAttribute("DeviceID", @"USB\VID_0AC8&PID_3450\6&1A2B3C&0&4");
                StandInHosts.element(document, "//wmi").AppendChild(camera);
            });
            TestResult result = runOnWmi(withCamera, TestList.wmiDokukamera, "TestDokukamera");
            Assert.Equal(state.error, result.state);
            Assert.Equal("Dokukamera angeschlossen.", result.message);
        }

        private static TestResult runEscript(string hostName)
        {
            return new Jobs(hostName).runAfter(TestList.wmiComputerSystemType, "wmi", "TestComputerSystemType", TestList.wmiEscriptService, "wmi", "TestEscriptService");
        }

        [Fact]
        public void escriptServiceMustRunOnDesktopsOnly()
        {
            TestResult started = runEscript(StandInHosts.sample);
            Assert.Equal(state.ok, started.state);
            Assert.Equal("Dienst verfügbar  und gestartet", started.message);

            string stopped = StandInHosts.create("catsmuc0011", document =>
            {
                StandInHosts.element(document, "//Win32_Service[@Name='eScript']").SetAttribute("Started", "False");
                StandInHosts.element(document, "//Win32_Service[@Name='eScript']").SetAttribute("ProcessId", "0");
            });
            Assert.Equal(state.warn, runEscript(stopped).state);

            string missing = StandInHosts.create("catsmuc0012", document =>
                StandInHosts.element(document, "//Win32_Service[@Name='eScript']").SetAttribute("Name", "eScriptOld"));
            Assert.Equal("eScript Dienst nicht gefunden", runEscript(missing).message);

            string laptop = StandInHosts.create("catsmul0013", document =>
                StandInHosts.element(document, "//Win32_ComputerSystem").SetAttribute("PCSystemType", "2"));
            TestResult onLaptop = runEscript(laptop);
            Assert.Equal(state.error, onLaptop.state);
            Assert.EndsWith("; Dienst auf Laptop <Fehler>", onLaptop.message);
        }

        [Fact]
        public void environmentVariablesAreListed()
        {
            TestResult result = runOnWmi(StandInHosts.sample, TestList.wmiEnvironmentVariables, "TestEnvironmentVariables");

            DataTable table = (DataTable)((Hashtable)result.resultData)["environmentData"];
            Assert.Equal(new object[] { "TEMP", @"CORP\mustermann", @"%USERPROFILE%\AppData\Local\Temp" }, table.Rows[1].ItemArray);
        }

        [Fact]
        public void sccmInstalledSoftwareIsListed()
        {
            TestResult result = runOnWmi(StandInHosts.sample, TestList.wmiSCCMInstalledSoftware, "TestSCCMInstalledSoftware");

            InstalledSoftwareDataTable table = (InstalledSoftwareDataTable)result.resultData;
            Assert.Equal(new object[] { "eScript Client", "{5A1F0C3E-2B7D-4E4B-9C1A-3D2E8F0A4711}", "eScript GmbH", "3.2.1" }, table.Rows[1].ItemArray);
        }

        [Fact]
        public void sccmInstalledPatchesLeaveOutMissingUpdates()
        {
            TestResult result = runOnWmi(StandInHosts.sample, TestList.wmiSCCMInstalledPatches, "TestSCCMInstalledPatches");

            Assert.Equal("2 Updates/Patches im System gefunden", result.message);
            Assert.Equal("5048652", ((DataTable)result.resultData).Rows[0]["Article"]);
        }

        [Fact]
        public void sccmSoftwareAdvertisementsAreListed()
        {
            TestResult result = runOnWmi(StandInHosts.sample, TestList.wmiSCCMSoftwareAdvertisements, "TestSCCMSoftwareAdvertisements");

            Assert.Equal(new object[] { "P0120034", "P0100012", "eScript Client", "eScript GmbH", "3.2.1", "Install", "Installation eScript Client", "msiexec /i escript.msi /qn" },
                ((DataTable)result.resultData).Rows[0].ItemArray);
        }

        [Theory]
        [InlineData("TestEventLogApplications", "Error,Warning")]
        [InlineData("TestEventLogSystem", "Error")]
        [InlineData("TestEventLogSecurity", "Audit Failure")]
        public void eventLogsShowTheTypesTheSettingsPick(string testClass, string types)
        {
            TestResult result = runOnWmi(StandInHosts.sample, TestList.wmiEventLogApplication, testClass);

            Assert.Equal(state.ok, result.state);
            EventLogDataTable table = (EventLogDataTable)result.resultData;
            string[] expected = types.Split(',');
            Assert.Equal(expected.Length, table.Rows.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.Equal(expected[i], table.Rows[i]["Type"]);
                Assert.IsType<DateTime>(table.Rows[i]["TimeGenerated"]);
            }

            string withoutTexts = StandInHosts.create("catsmuc0202", document =>
            {
                foreach (XmlElement logEvent in document.SelectNodes("//Win32_NTLogEvent"))
                {
                    logEvent.RemoveAttribute("Message");
                    logEvent.RemoveAttribute("CategoryString");
                }
            });
            TestResult untranslated = runOnWmi(withoutTexts, TestList.wmiEventLogApplication, testClass);
            Assert.Equal(state.ok, untranslated.state);
            Assert.Equal("", ((EventLogDataTable)untranslated.resultData).Rows[0]["CategoryString"]);
        }
    }
}
