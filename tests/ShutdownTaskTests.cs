using CatChecker.Library.StateViewer;
using CatChecker.TestLibrary;
using Xunit;

namespace CatChecker.TestLibrary.Tests
{
    public class ShutdownTaskTests
    {
        [Fact]
        public void shutdownTaskIsFoundWithAndWithoutLogin()
        {
            TestResult withoutLogin = new Jobs(StandInHosts.sample).run(TestList.externalShutdownTask, "external", "TestShutdownTask");
            Assert.Equal(state.ok, withoutLogin.state);
            Assert.Equal("Task: CAT Shutdown 18 Uhr vorhanden", withoutLogin.message);

            TestResult withLogin = new Jobs(StandInHosts.sample, "admin", "CORP", "geheim").run(TestList.externalShutdownTask, "external", "TestShutdownTask");
            Assert.Equal("Task: CAT Shutdown 18 Uhr vorhanden", withLogin.message);
        }

        [Fact]
        public void missingShutdownTaskOrHostFails()
        {
            string noTask = StandInHosts.create("catsmuc0201", document =>
                StandInHosts.element(document, "//task[@name='CAT Shutdown 18 Uhr']").SetAttribute("folder", @"\CAT"));
            TestResult missing = new Jobs(noTask).run(TestList.externalShutdownTask, "external", "TestShutdownTask");
            Assert.Equal(state.error, missing.state);
            Assert.Equal("Shutdown Task NICHT vorhanden", missing.message);

            TestResult noHost = new Jobs("nosuchpc", "admin", "CORP", "geheim").run(TestList.externalShutdownTask, "external", "TestShutdownTask");
            Assert.Equal(state.error, noHost.state);
            Assert.Equal("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", noHost.message);
        }
    }
}
