using CatChecker;

namespace CatChecker.TestLibrary
{
    public interface ITest
    {
        int id
        {
            get;
        }

        event testDoneEventHandler testDone;

        TestResult testResult
        {
            get;
        }

        TestSetup testSetup
        {
            set;
        }

        TestTierConfigurationEntry testConfiguration
        {
            set;
        }

        TestResult constraintTestResult
        {
            set;
        }

        CatChecker.Library.Log.ILogger logger
        {
            set;
        }

        CatChecker.Library.StateViewer.state state
        {
            get;
        }

        void run();
    }//public interface ITest

    public delegate void testDoneEventHandler(object obj, TestResult testResult);

    public enum TestResultDataType
    {
        text = 0,
        /// <summary>
        /// refers to TestResult.dataGrid
        /// </summary>
        dataGrid = 1,
        /// <summary>
        /// refers to TestResult.hashTable
        /// </summary>
        hashTable = 2,
        /// <summary>
        /// refers to TestResult.arrayList
        /// </summary>
        arrayList = 3
    }//public enum TestResultDataType
}
