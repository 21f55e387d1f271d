using System;
using System.Collections;

using CatChecker;
using CatChecker.ServicesLibrary;

namespace CatChecker.TestLibrary.wmi
{
    public class TestWmiAvailability : ITest   
    {
        /// <summary>
        /// the connection tier definition
        /// </summary>
        private TestTierConfigurationEntry _testConfiguration = null;

        public int id
        {
            get { return _id; }
        }
        int _id;

        public TestTierConfigurationEntry testConfiguration
        {
            set
            {
                _testConfiguration = value;
                _id = value.testID;
            }
        }

        /// <summary>
        /// the result of the constraint test
        /// </summary>
        TestResult _constraintTestResult = null;
        public TestResult constraintTestResult
        {
            set { _constraintTestResult = value; }
        }

        /// <summary>
        /// the logger for test log entries
        /// </summary>
        Library.Log.ILogger _logger = null;
        public Library.Log.ILogger logger
        {
            set { _logger = value; }
        }
        private void log(Library.Log.LoggerLogType.Type t, string msg)
        {
            if (null != _logger)
            {
                _logger.log(t, msg);
            }
        }

        private Library.StateViewer.state _state;

        /// <summary>
        /// constructor
        /// </summary>
        public TestWmiAvailability()
        {
        }

        public void run()
        {
            System.Collections.Hashtable result = new System.Collections.Hashtable();

            string message = "";
            string remote = _testSetup.hostName;

            try
            {
                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Starting test ...");
                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestID:    " + _testConfiguration.testID);
                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Category:  " + _testConfiguration.category);
                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Class:     " + _testConfiguration.testClass);
                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestSetup:");
                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - connectRemote:   " + _testSetup.connectRemote);
                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - hostName:        " + _testSetup.hostName);
                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.user:  " + _testSetup.loginItem.user);
                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.domain:" + _testSetup.loginItem.domain);
                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# - loginItem.pass:  " + (string.IsNullOrEmpty(_testSetup.loginItem.pass) ? "" : "********"));

                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# TestID: " + _testConfiguration.testID);
                if (_testConfiguration.constraintID > 0)
                {
                    if (null != _constraintTestResult)
                    {
                        if (Library.StateViewer.state.ok != _constraintTestResult.state)
                        // do not start test
                        {
                            throw new Exception(_constraintTestResult.message);
                        }
                    }
                }

                Library.LoginItem li = _testSetup.loginItem;

                WMIService wmi = new WMIService(_testSetup.hostName);
                if (false == string.IsNullOrEmpty(li.user))
                {
                    wmi.loginItem = li;
                }
                if (_testSetup.connectRemote)
                {
                    wmi.connectLocal = false;
                }
                else
                {
                    wmi.connectLocal = true;
                }

                wmi.connect();

                if (wmi.isConnected)
                {
                    message = "WMI Service erreichbar";
                    _state = Library.StateViewer.state.ok;
                }
                else
                {
                    message = wmi.connectionError + " - " + System.Security.Principal.WindowsIdentity.GetCurrent().Name;

                    _state = Library.StateViewer.state.error;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                log(Library.Log.LoggerLogType.Type.ERROR, "#" + _testConfiguration.category + "." + _testConfiguration.testClass + " " + ex.ToString());
                _state = Library.StateViewer.state.error;
            }
            finally
            {
                log(Library.Log.LoggerLogType.Type.DEBUG, "#" + this.GetType().Name + "# Test beendet...");

                _testResult = new TestResult(_id, _state, message, result, TestResultDataType.hashTable);

                if (null != _testResult && null != testDone)
                {
                    testDone(this, _testResult);
                }
            }
        }//public void run()

        public Library.StateViewer.state state
        {
            get { return _state; }
        }

        public event testDoneEventHandler testDone;

        /// <summary>
        /// the test setup
        /// </summary>
        public TestSetup testSetup
        {
            set { _testSetup = value; }
        }

        /// <summary>
        /// the test run result
        /// </summary>
        public TestResult testResult
        {
            get { return _testResult; }
        }

        /// <summary>
        /// the test result
        /// </summary>
        private TestResult _testResult;
        private TestSetup _testSetup; 
    }//public class TestWmiAvailability : ITest

}//namespace CatChecker.TestLibrary.wmi
