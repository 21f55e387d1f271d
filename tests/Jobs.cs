using System.Collections.Generic;

using CatChecker.Example;
using CatChecker.TestLibrary;

namespace CatChecker.TestLibrary.Tests
{
    /// <summary>
    /// führt Tests der Bibliothek so aus, wie der Testprozess (example/) sie anlegt und verkettet
    /// </summary>
    public class Jobs
    {
        private readonly Dictionary<int, TestResult> _results = new Dictionary<int, TestResult>();
        private readonly TestSetup _setup;

        public Jobs(string hostName)
        {
            _setup = TestProcess.createSetup(hostName, "", "", "");
        }

        public Jobs(string hostName, string user, string domain, string pass)
        {
            _setup = TestProcess.createSetup(hostName, user, domain, pass);
        }

        public TestResult run(int testID, string category, string testClass, int constraintID = 0)
        {
            TestTierConfigurationEntry entry = new TestTierConfigurationEntry();
            entry.testID = testID;
            entry.category = category;
            entry.testClass = testClass;
            entry.constraintID = constraintID;
            entry.active = true;
            return TestProcess.runTest(entry, _setup, _results);
        }

        /// <summary>
        /// führt erst den Vorbedingungstest aus, dann den Test auf ihm
        /// </summary>
        public TestResult runAfter(int constraintID, string constraintCategory, string constraintClass, int testID, string category, string testClass)
        {
            run(constraintID, constraintCategory, constraintClass);
            return run(testID, category, testClass, constraintID);
        }
    }
}
