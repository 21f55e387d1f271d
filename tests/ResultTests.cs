using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using CatChecker.Example;
using CatChecker.TestLibrary;
using Xunit;

namespace CatChecker.TestLibrary.Tests
{
    /// <summary>
    /// führt alle Tests der Beispielkonfiguration (example/tests.xml) auf dem Beispielrechner aus
    /// </summary>
    public class ResultTests
    {
        private readonly List<TestTierConfigurationEntry> _exampleTests = TestProcess.readConfiguration(Path.Combine(AppContext.BaseDirectory, "tests.xml"));
        private readonly TestSetup _setup = TestProcess.createSetup(StandInHosts.sample, "", "", "");
        private readonly Dictionary<int, TestResult> _results = new Dictionary<int, TestResult>();

        [Fact]
        public void dataTablesAreTaggedAsDataGrid()
        {
            foreach (TestTierConfigurationEntry entry in _exampleTests)
            {
                TestResult result = TestProcess.runTest(entry, _setup, _results);
                Assert.True((result.resultData is DataTable ? TestResultDataType.dataGrid : TestResultDataType.hashTable) == result.resultDataType, entry.testClass);
            }
        }

        [Fact]
        public void everyTestReportsItsResultWithoutALogger()
        {
            foreach (TestTierConfigurationEntry entry in _exampleTests)
            {
                ITest test = (ITest)Activator.CreateInstance(typeof(ITest).Assembly.GetType("CatChecker.TestLibrary." + entry.category + "." + entry.testClass));
                test.testSetup = _setup;
                test.testConfiguration = entry;
                if (_results.ContainsKey(entry.constraintID))
                {
                    test.constraintTestResult = _results[entry.constraintID];
                }
                test.testDone += delegate (object sender, TestResult testResult)
                {
                    _results[entry.testID] = testResult;
                };
                test.run();
                Assert.True(_results.ContainsKey(entry.testID), entry.testClass);
            }
        }
    }
}
