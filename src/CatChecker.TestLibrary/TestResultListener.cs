using System;

namespace CatChecker.TestLibrary
{
    /// <summary>
    /// Listener, der nach Beendigung der Verarbeitung darüber informiert.
    /// </summary>
    [Serializable]
    public class TestResultListener
    {
        TestTierConfigurationEntry _testConfiguration;
        /// <summary>
        /// Konfiguration des Test der den Listener informiert
        /// </summary>
        public TestTierConfigurationEntry testConfiguration
        {
            get { return _testConfiguration; }
            set { _testConfiguration = value; }
        }
        /// <summary>
        /// Delegaten-Haendler der den Listener informiert
        /// </summary>
        /// <param name="testConf"></param>
        /// <param name="testResult"></param>
        public delegate void testResultAvailableEventHandler(TestTierConfigurationEntry testConf, TestResult testResult);
        /// <summary>
        /// Ereignishändler über den der Listener informiert wird
        /// </summary>
        public event testResultAvailableEventHandler testResultAvailable;
        /// <summary>
        /// Listener-CTOR
        /// </summary>
        public TestResultListener() 
        {
        }

        /// <summary>
        /// trigger-Methode, die von einem Test aufgerufen wird, wenn ein Ergebnis eingetroffen ist.
        /// Innerhalb wird ein Status aufgebaut und in einem Thread alles weitere erledigt
        /// </summary>
        /// <param name="testResult">Ergebnis des Tests</param>
        public void trigger(TestResult testResult)
        {
            System.Threading.Thread thrd = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.threadedTrigger));
            thrd.IsBackground = true;
            thrd.Start(testResult);
        }

        /// <summary>
        /// innere Methode der trigger-Aufruf im Thread erfolgt
        /// </summary>
        /// <param name="testResult">Ergebnis des Tests</param>
        public void threadedTrigger(object testResult)
        {
            if (testResultAvailable != null)
                testResultAvailable(_testConfiguration, (TestResult)testResult);
        }
    }
}
