/*
 * Looks up a host's distinguished name in the directory and reports it as a readable path,
 * implementing ITest with the same lifecycle as the other directory tests. run first honours an
 * optional constraint test result, then queries ADService.getNameDefinitions. It strips a fixed
 * suffix and the OU= prefixes, then reverses the components so the outermost unit comes first. The
 * formatted path becomes the result message. Failures, including a failed constraint, end in error
 * state with a message, and the finally block builds _testResult and raises testDone.
 */
using System;
using System.Collections;


using CatChecker.Library.StateViewer;
using CatChecker.Library;
using CatChecker.Library.Log;

using CatChecker.ServicesLibrary;


namespace CatChecker.TestLibrary.activeDirectory
{
    public class TestADPfad : ITest
    {
        #region private attributes
        private int _id;

        private state _state;


        private TestResult _testResult;
        private TestSetup _testSetup;

        #region ITest member variables
        private TestTierConfigurationEntry _testConfiguration = null;
        public int id { get { return _id; } }
        public TestTierConfigurationEntry testConfiguration
        {
            set
            {
                _testConfiguration = value;
                _id = value.testID;
            }
        }

        private TestResult _constraintTestResult = null;
        /// <summary>
        /// Result of the test this one depends on, as named by constraintID; it is read at the
        /// start of run.
        /// </summary>
        public TestResult constraintTestResult
        {
            set
            {
                _constraintTestResult = value;
            }
        }

        private ILogger _logger = null;
        public ILogger logger
        {
            set { _logger = value; }
        }
        #endregion


        #endregion

        private void log(LoggerLogType.Type t, String msg)
        {
            if (_logger != null)
            {
                _logger.log(t, msg);
            }
        }

        public TestADPfad()
        {
            
        }


        public void run()
        {
            Hashtable result = new Hashtable();
            string errText = "";

            try
            {
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Starting test ...");
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID:    " + _testConfiguration.testID);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Category:  " + _testConfiguration.category);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Class:     " + _testConfiguration.testClass);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestSetup:");
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - connectRemote:   " + _testSetup.connectRemote);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - hostName:        " + _testSetup.hostName);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.user:  " + _testSetup.loginItem.user);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.domain:" + _testSetup.loginItem.domain);
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.pass:  " + "********");
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID);

                int constraintID = _testConfiguration.constraintID;
                // The constraint is checked only when constraintID is positive and a result was
                // supplied; with a positive id but no result, the test runs unconditionally.
                if (constraintID > 0)
                {
                    if (_constraintTestResult != null)
                    {
                        // if a constraint has been configured.... test it !
                        if (_constraintTestResult.state != state.ok)
                        {
                            // Throwing routes the failed constraint through the catch block, so
                            // this test reports error with the constraint's own message.
                            throw new Exception(_constraintTestResult.message);
                        }
                    }
                }

                ADService s = new ADService();
                // A missing distinguishedname key yields null, which Convert.ToString turns into
                // an empty string, so sADPath is empty rather than null. The suffix removal is
                // exact and case-sensitive, so a name under a different suffix keeps it.
                string sADPath = Convert.ToString(s.getNameDefinitions(_testSetup.hostName)["distinguishedname"]).Replace(",OU=CAT,OU=SAMPLE ORG,DC=corp,DC=example", "").Replace("OU=", "");
                string[] sARPath_Split = sADPath.Split(',');
                // Example: CN=HOST01,OU=Clients,OU=Site,OU=CAT,OU=SAMPLE ORG,DC=corp,DC=example
                // becomes CN=HOST01,Clients,Site, which splits into three parts and reverses to
                // Site, Clients, CN=HOST01.
                Array.Reverse(sARPath_Split);
                // The reversed parts are passed to Functions.implodeArray with a backslash
                // separator, and the outcome is prefixed with a marker for the omitted root.
                string sADPath_Output = "..\\ " + Functions.implodeArray(sARPath_Split, " \\ ");

                // Both conditions are needed, because a successful query that found no
                // distinguished name still leaves sADPath empty.
                if (s.lastQueryOK == true && sADPath.Length > 0)
                {
                    errText = sADPath_Output;
                    _state = state.ok;
                }
                else
                {
                    // This separates not-found (the query succeeded but there is no path) from a
                    // failed query, whose service status becomes the message.
                    errText = s.lastQueryOK ? "System in AD/ARS NICHT existent." : s.lastQueryStatus;
                    _state = state.error;
                }
            }
            catch (Exception e)
            {
                errText = e.Message;
                log(LoggerLogType.Type.ERROR, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + e.ToString());
                _state = state.error;
            }
            finally
            {
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# Test beendet...");
                _testResult = new TestResult(_id, _state, errText, result, TestResultDataType.hashTable);
                if (_testResult != null)
                {
                    // The event is raised from finally without a null check, so a handler must be
                    // attached beforehand.
                    testDone(this, _testResult);
                }
            }
        }

        public state state { get { return _state; } }
        public event testDoneEventHandler testDone;
        public TestResult testResult { get { return _testResult; } }
        public TestSetup testSetup { set { _testSetup = value; } }
    }
}
