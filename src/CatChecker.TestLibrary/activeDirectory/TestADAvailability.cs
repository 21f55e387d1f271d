/*
 * Checks whether a host named in the test setup has an entry in the directory, implementing ITest.
 * The owner sets testConfiguration, testSetup, optionally logger, and attaches a testDone handler,
 * then calls run. run logs the configuration, queries ADService.getNameDefinitions for the host,
 * and maps the outcome onto _state and a message. Exceptions thrown in the query step become an
 * error state carrying the exception message, and the finally block builds _testResult and raises
 * testDone.
 */
using System;
using System.Collections;


using CatChecker.Library.StateViewer;
using CatChecker.Library;
using CatChecker.Library.Log;
using CatChecker.ServicesLibrary;


namespace CatChecker.TestLibrary.activeDirectory
{
    public class TestADAvailability : ITest
    {
        #region private attributes
        /// <summary>
        /// Copied from testConfiguration.testID when that property is set; it becomes the id of the
        /// result.
        /// </summary>
        private int _id;

        /// <summary>
        /// Outcome of the last run, exposed through the state property.
        /// </summary>
        private state _state;


        private TestResult _testResult;
        private TestSetup _testSetup;

        #region ITest member variables
        private TestTierConfigurationEntry _testConfiguration = null;
        public int id { get { return _id; } }
        public TestTierConfigurationEntry testConfiguration
        {
            // This also caches testID into _id, so a null value throws here; it must be set before
            // run, whose log lines and catch block both read it.
            set
            {
                _testConfiguration = value;
                _id = value.testID;
            }
        }

        private TestResult _constraintTestResult = null;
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

        /// <summary>
        /// Logging is optional: with no logger set, messages are dropped.
        /// </summary>
        private void log(LoggerLogType.Type t, String msg)
        {
            if (_logger != null)
            {
                _logger.log(t, msg);
            }
        }

        public TestADAvailability()
        {
        }

        #region ITest member methods
        public void run()
        {
            String errText = "";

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
                // The password is never written; a fixed mask is logged in its place.
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# - loginItem.pass:  " + "********");
                log(LoggerLogType.Type.INFO, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID);

                ADService s = new ADService();
                // The host name from testSetup is the only query input, and the number of entries
                // in the returned table decides the outcome below.
                System.Collections.Hashtable ht = s.getNameDefinitions(_testSetup.hostName);

                // lastQueryOK is read after the call; when it is false, the service's status text
                // becomes the message and the table is not examined.
                if (s.lastQueryOK == true)
                {
                    // Any entry at all counts as present: a table with one key gives ok, and an
                    // empty table gives error.
                    if (ht.Count > 0)
                    {
                        errText = "System in AD/ARS existent.";
                        _state = state.ok;
                    }
                    else
                    {
                        errText = "System in AD/ARS NICHT existent.";
                        _state = state.error;
                    }
                }
                else
                {
                    errText = s.lastQueryStatus;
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
                // No data object is attached to this result, only id, state and message.
                _testResult = new TestResult(_id, _state, errText, null, TestResultDataType.hashTable);
                if (_testResult != null)
                {
                    // testDone is invoked without a null check, so a handler must be attached
                    // before run is called.
                    testDone(this, _testResult);
                }
            }
        }

        public state state { get { return _state; } }
        public event testDoneEventHandler testDone;
        public TestResult testResult { get { return _testResult; } }
        public TestSetup testSetup { set { _testSetup = value; } }
        #endregion
    }
}
