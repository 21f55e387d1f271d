using System.Data;

using CatChecker.Library.StateViewer;
using CatChecker.TestLibrary;
using Xunit;

namespace CatChecker.TestLibrary.Tests
{
    /// <summary>
    /// braucht den MariaDB-Stand-in aus stubs/start-services.sh
    /// </summary>
    public class HaniTests
    {
        private static TestResult runHani(string hostName)
        {
            return new Jobs(hostName).run(TestList.dbHani, "db", "TestHANI");
        }

        [Fact]
        public void oneRecordGivesItsFields()
        {
            TestResult result = runHani(StandInHosts.sample);

            Assert.Equal(state.ok, result.state);
            DataTable table = (DataTable)result.resultData;
            Assert.Equal(new object[] { "Geräte-Modell", "ESPRIMO P958" }, table.Rows[3].ItemArray);
            Assert.Equal(new object[] { "HANI-Status", "in Betrieb" }, table.Rows[7].ItemArray);
            Assert.Equal(21, table.Rows.Count);
        }

        [Fact]
        public void severalOrNoRecordsAreWarnings()
        {
            TestResult several = runHani("catsmuc0815.corp.example");
            Assert.Equal(state.warn, several.state);
            Assert.Equal(42, ((DataTable)several.resultData).Rows.Count);

            TestResult none = runHani("catsmuc9999");
            Assert.Equal(state.warn, none.state);
            Assert.Equal("GeräteID konnte nicht extrahiert werden! Kein Gerät mit dem Namen 'catsmuc9999' gefunden!", none.message);
        }

        private static void noConnectionWhileReplaced(string oldSetting, string newSetting)
        {
            Settings.whileReplaced("basisinfo", oldSetting, newSetting, () =>
            {
                TestResult result = runHani(StandInHosts.sample);
                Assert.Equal(state.warn, result.state);
                Assert.Equal("Datenbankverbindung zu hanidb.example konnte nicht aufgebaut werden!", result.message);
            });
        }

        [Fact]
        public void noDatabaseAnsweringOrAWrongPasswordIsAWarning()
        {
            noConnectionWhileReplaced("value=\"127.0.0.1\"", "value=\"nohost.invalid\"");
            noConnectionWhileReplaced("value=\"&lt;db-password&gt;\"", "value=\"falsch\"");
        }
    }
}
